using UnityEngine;

/// <summary>
/// Mouth talking mechanic.
/// This script animates the opening and closing of a mouth when some audio is playing.
/// It works in a range from 0 - 1.
/// In this case, we are lerping between -30 and 120. Feel free to edit the lerp to
/// get more wild positions.
/// </summary>
public class BoatTalk: MonoBehaviour
{
	// Reference to the audio source.
	public AudioSourceLoudness asl;

	// Keep track of the start scale of the character mouth.
	private Vector3 startScale;
	/// <summary>
	/// Only the mouth's z rotation is animated; the scale values computed in Awake are never
	/// applied.
	/// </summary>
	public Transform mouth;

	private float zLerp;
	public float maxScaleVal = 1.25f;
	private Vector3 maxScale;

	private void Awake()
	{
		startScale = mouth.localScale;
		maxScale = startScale * maxScaleVal;
	
		if ( asl == null ) 
		{	
			asl = GetComponentInParent<AudioSourceLoudness>();
		}
	}
		
	private void Update()
	{
		if ( mouth != null )
		{
			// Loudness 0 to 1 maps to an angle from -30 to 120 (0.5 gives 45), eased at a rate of
			// five times deltaTime per frame.
			zLerp = Mathf.Lerp( zLerp, asl.lerpLoudness * 150 - 30, Time.deltaTime * 5.0f );
			mouth.transform.localEulerAngles = new Vector3( 0f, 0f, zLerp );
		}
	}
}
