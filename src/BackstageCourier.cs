/*
 * Moves a courier up and down between minY and maxY, pausing for a random time at each end. While
 * it waits, its audio source is paused; while it moves, the source is resumed. Start picks a
 * random end to begin at and sets the first wait.
 */
using UnityEngine;

public class BackstageCourier : MonoBehaviour
{
    public GvrAudioSource audioSource;

    private float timeCount;
    private bool movingUp;
    private float newY;

    public float maxY = 200f;
    public float minY = -200f;
    public float speed = 100f;
    public float minTime = 5f;
    public float maxTime = 20f;

	// Use this for initialization
	void Start () {
        // Roughly half of the couriers start at the top going down and the rest at the bottom
        // going up.
        if (Random.Range(0f, 1f) >= 0.5f)
        {
            movingUp = false;
            transform.position = new Vector3(transform.position.x, maxY, transform.position.z);
        }
        else
        {
            transform.position = new Vector3(transform.position.x, minY, transform.position.z);
            movingUp = true;
        }

        timeCount = Random.Range(minTime, maxTime);

        // A GvrAudioSource on the same object is used only when none was assigned in the
        // inspector.
        GvrAudioSource localSource = GetComponent<GvrAudioSource>();
        if (audioSource == null && localSource != null)
        {
            audioSource = localSource;
        }
	}
	
	// Update is called once per frame
	void Update () {
        timeCount -= Time.deltaTime;

        if (timeCount < 0f)
        {
            if (audioSource != null && !audioSource.isPlaying)
            {
                audioSource.UnPause();
            }

            // The step is speed times frame time: at 100 units per second the default 400-unit
            // span from -200 to 200 takes about 4 seconds.
            newY = speed * Time.deltaTime;

            if (!movingUp)
            {
                newY *= -1;
            }

            transform.position = new Vector3(transform.position.x, transform.position.y + newY, transform.position.z);
            if (movingUp)
            {
                // The courier reverses only after it has gone past a limit, so it can stop
                // slightly beyond maxY or minY; it then waits a new random 5 to 20 seconds with
                // the default values.
                if (transform.position.y > maxY)
                {
                    movingUp = false;
                    timeCount = Random.Range(minTime, maxTime);
                }
            }
            else
            {
                if (transform.position.y < minY)
                {
                    movingUp = true;
                    timeCount = Random.Range(minTime, maxTime);
                }
            }
        }
        else
        {
            if (audioSource != null && audioSource.isPlaying)
            {
                audioSource.Pause();
            }
        }
	}
}
