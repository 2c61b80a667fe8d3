using UnityEngine;

public class RadioHallway : MonoBehaviour {

	Transform t;
	public float speed = 1f;

	// Use this for initialization
	void Start () {
		t = transform;
	}
	
	// Update is called once per frame
	void Update () {
		t.position -= new Vector3(0, 0, 1f*Time.deltaTime*speed*2f);
		t.localScale -= new Vector3(0, 0, 1f*Time.deltaTime*speed*0.5f);
		// Depth shrinks 6 to 2 in 8/speed seconds, while z moves 16 units, from 3 to -13.
		if(t.localScale.z<2)
		{
			t.localScale = new Vector3(t.localScale.x,t.localScale.y,6f);
			t.position = new Vector3(t.position.x,t.position.y,3f);
		}
	}
}
