/*
 * Spawns the words of a lowercased sentence one at a time at spawnPoint. Each word appears at zero
 * scale with physics off and grows until its scale reaches that of (1,1,1). It is then given a
 * live rigidbody and a breakable FixedJoint. When the joint is gone, the word is added to
 * deadWords and the next one spawns. Every word after the first gets a new colour and shifts the
 * ground hue.
 */
using UnityEngine;
using System.Collections.Generic;

public class WordsSceneManager : MonoBehaviour
{
	public string sentence1 = "Where";
	public List<string> sentence1List;
	public List<GameObject> deadWords;
	public Transform spawnPoint;
	public Material groundMat;
	public ObjectSpawner objSpawn;
	/// <summary>
	/// Index of the next word to spawn. It also selects which recolouring branch a word gets.
	/// </summary>
	int stringIndex;
	Vector3 randomScale;
	private GameObject newText;
	private GameObject spawnedText;
	private Material textMaterial;
	Color tColor;
	float startHue, startSaturation, startValue;
	float hue;
	// Use this for initialization
	void Start ()
	{
		this.sentence1 = this.sentence1.ToLower ();
		this.sentence1List = new List<string> (this.sentence1.Split (' '));
		CreateNewWord ();
	}

	void Update ()
	{
		
		// Grows the word while its scale magnitude is below about 1.732, the magnitude of (1,1,1).
		// The per-axis target of 1.1 lies past that, so growth ends.
		if (spawnedText.transform.localScale.magnitude < Vector3.one.magnitude) {
			spawnedText.transform.localScale = Utility.TCVRLerp (spawnedText.transform.localScale, Vector3.one * 1.1f, 5);
		} else if (!spawnedText.GetComponent<Collider> ().enabled) {
			spawnedText.GetComponent<Collider> ().enabled = true;
			spawnedText.GetComponent<Rigidbody> ().isKinematic = false;
			spawnedText.AddComponent<ObjectBase> ();
			spawnedText.AddComponent<FixedJoint> ();
			spawnedText.GetComponent<FixedJoint> ().breakForce = 30;
			spawnedText.GetComponent<FixedJoint> ().breakTorque = 30;
		} else if (!spawnedText.GetComponent<FixedJoint> ()) {
			deadWords.Add (spawnedText);
			CreateNewWord ();
		}

	}

	void UpdateDeadWords ()
	{
		foreach (GameObject go in deadWords) {
			randomScale = new Vector3 (Random.Range (0.0f, 2.0f), Random.Range (0.0f, 2.0f), Random.Range (0.0f, 2.0f));
			go.transform.localScale = randomScale;
		}
	}

	void CreateNewWord ()
	{
		
		// Once every word has been spawned, no further word is created.
		if (stringIndex >= sentence1List.Count)
			return;

		newText = FlyingText.GetObject (sentence1List [stringIndex]);
		spawnedText = newText;
		spawnedText.transform.position = spawnPoint.position;
		spawnedText.transform.rotation = spawnPoint.rotation;
		spawnedText.transform.localScale = Vector3.zero;
		spawnedText.GetComponent<Rigidbody>().isKinematic = true;
		spawnedText.GetComponent<Collider>().enabled = false;
		// Words 1 to 4 get a hue shift. From word 5 on, a word takes the shared material of one of
		// words 0 to 3 (the integer Range excludes 4) and recolours it with a random fully
		// saturated hue.
		if (stringIndex > 0) {
			if (stringIndex < 5) {
				RandomChangeHue (spawnedText.GetComponent<Renderer> ().material);

			} else {
				int wordIndex = Random.Range (0, 4);

				Color c = Random.ColorHSV (0, 1, 1, 1, 1, 1);
				// Spawned only to borrow its material, then destroyed.
				GameObject materialSource = FlyingText.GetObject(sentence1List[wordIndex]);
				spawnedText.GetComponent<Renderer> ().sharedMaterial = materialSource.GetComponent<Renderer> ().sharedMaterial;
				Destroy (materialSource);
				spawnedText.GetComponent<Renderer> ().sharedMaterial.color = c;
			}

			groundMat.SetFloat ("_Hue", RandomChangeHue (groundMat.GetFloat ("_Hue")));
			objSpawn.ChangeObjects ();     
		}
		stringIndex++;
	}

	/// <summary>
	/// Adds a random 0..1 to the hue and wraps it, keeping saturation and value: 0.7 + 0.5 = 1.2
	/// becomes 0.2.
	/// </summary>
	void RandomChangeHue (Material mat)
	{
		textMaterial = mat;            
		tColor = textMaterial.color;


		startHue = 0;
		startSaturation = 0;
		startValue = 0;
		Color.RGBToHSV (tColor, out startHue, out startSaturation, out startValue);
		hue = Random.Range (0f, 1f);
		hue = startHue + hue;
		if (hue > 1.0f) {
			hue = hue - 1f;
		}        
		textMaterial.color = Color.HSVToRGB (hue, startSaturation, startValue);
	}

	void RandomChangeHue (Material mat, string colorProperty)
	{
		textMaterial = mat;            
		tColor = textMaterial.GetColor (colorProperty);


		startHue = 0;
		startSaturation = 0;
		startValue = 0;
		Color.RGBToHSV (tColor, out startHue, out startSaturation, out startValue);
		hue = Random.Range (0f, 1f);
		hue = startHue + hue;
		if (hue > 1.0f) {
			hue = hue - 1f;
		}
		textMaterial.SetColor (colorProperty, Color.HSVToRGB (hue, startSaturation, startValue));
	}

	/// <summary>
	/// Same wrap on a bare hue value, used for the ground material's "_Hue" float.
	/// </summary>
	float RandomChangeHue (float _startHue)
	{
		hue = Random.Range (0f, 1f);
		hue = _startHue + hue;
		if (hue > 1.0f) {
			hue = hue - 1f;
		}
		return hue;
	}
}
