/*
 * Resets the renderer's shared material to hue 0 and saturation, brightness and contrast 0.5 at
 * start. It repeats the reset every frame while alwaysFix is set. If celestialBodies is assigned,
 * its rotation follows the material's current hue each frame.
 */
using UnityEngine;

public class hsbglitchfix : MonoBehaviour 
{
	private Material myMaterial;  
	private int huePropertyID; 
	private int satPropertyID; 
	private int brightPropertyID; 
	private int contrastPropertyID; 

	public GameObject celestialBodies;

	public bool alwaysFix;

	// Use this for initialization
	void Start () 
	{
		// Because this is sharedMaterial, the reset reaches every renderer using the material, and
		// in the editor it persists in the material asset.
		myMaterial = gameObject.GetComponent<Renderer>().sharedMaterial;
		huePropertyID = Shader.PropertyToID("_Hue");
		satPropertyID = Shader.PropertyToID("_Saturation");
		brightPropertyID = Shader.PropertyToID("_Brightness");
		contrastPropertyID = Shader.PropertyToID("_Contrast");

		myMaterial.SetFloat(huePropertyID, 0.0f);
		myMaterial.SetFloat(satPropertyID, 0.5f);
		myMaterial.SetFloat(brightPropertyID, 0.5f);
		myMaterial.SetFloat(contrastPropertyID, 0.5f);
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(alwaysFix)
		{
			myMaterial.SetFloat(huePropertyID, 0.0f);
			myMaterial.SetFloat(satPropertyID, 0.5f);
			myMaterial.SetFloat(brightPropertyID, 0.5f);
			myMaterial.SetFloat(contrastPropertyID, 0.5f);
		}
		if(celestialBodies != null)
			celestialBodies.transform.localEulerAngles = new Vector3(360.0f * myMaterial.GetFloat("_Hue") + 70, -76f, 0);
	}
}
