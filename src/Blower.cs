/*
 * Simulates a wind tunnel for the rigidbodies under this object. Start gives each body a random
 * spin. Each physics step reads a gust strength from the rotator's z angular velocity and pushes
 * every body along world z by it. Bodies that leave the z range between backSpawn and frontSpawn
 * wrap to the opposite end, at a random x and y within zoneSize of this object. The audio volumes
 * ease toward the gust.
 */
using UnityEngine;

public class Blower : MonoBehaviour {
    public Rigidbody rotator;
    public float beginningTorque;
    private Rigidbody[] headsetRb;
    public float zoneSize = 3;
    public float gustForce = 0.25f;
    private float gust;
    public float frontSpawn;
    public float backSpawn;
    public GvrAudioSource[] audio;

	private void Start () {
        headsetRb = GetComponentsInChildren<Rigidbody>();
        for (int i = 0; i < headsetRb.Length; i++)
        {
            headsetRb[i].AddTorque(new Vector3(Random.Range(0,beginningTorque), Random.Range(0, beginningTorque), Random.Range(0, beginningTorque)));
        }
	}
	
	// Update is called once per frame
	private void FixedUpdate () {
        gust = rotator.angularVelocity.z;
        for (int i = 0; i < headsetRb.Length; i++)
        {
            if(headsetRb[i].transform.position.z > frontSpawn)
            {
                // Placing it 0.1 inside backSpawn keeps the following check from sending it
                // straight back.
                headsetRb[i].transform.position = new Vector3(Random.Range(transform.position.x - zoneSize, transform.position.x + zoneSize),
                                                          Random.Range(transform.position.y - zoneSize, transform.position.y + zoneSize),
                                                          backSpawn + 0.1f);
            }
            if(headsetRb[i].transform.position.z < backSpawn)
            {
                headsetRb[i].transform.position = new Vector3(Random.Range(transform.position.x - zoneSize, transform.position.x + zoneSize),
                                                          Random.Range(transform.position.y - zoneSize, transform.position.y + zoneSize),
                                                          frontSpawn - 0.1f);
            }
            headsetRb[i].AddForce(Vector3.forward * gust * gustForce);
        }
        if(audio != null && audio.Length > 0)
        {
            for (int i = 0; i < audio.Length; i++)
            {
                // Moves 1% of the way toward the gust's magnitude per step, kept between 0.1 and
                // 0.8.
                audio[i].volume = Mathf.Clamp(Mathf.Lerp(audio[i].volume, Mathf.Abs(gust), 0.01f), 0.1f, 0.8f);
            }
        }
	}
}
