/*
 * Scrolls every slat along -z at slatSpeed per second. Any collider entering this trigger is sent
 * back to the first slat's starting position.
 */
using UnityEngine;

public class ConveyorSlat : MonoBehaviour {

    public GameObject[] slats;
    public float slatSpeed = 2f;
    private Vector3 startPos;
    private int i;

    // Use this for initialization
    void Start ()
    {
        startPos = slats[0].transform.position;
    }
	
	// Update is called once per frame
	void Update ()
    {
        i = 0;
        for (i = 0; i < slats.Length; i++)
        {
            slats[i].transform.position += Vector3.forward * -slatSpeed * Time.deltaTime;
        }
	}

    void OnTriggerEnter(Collider other)
    {
        other.transform.position = startPos;
    }
}
