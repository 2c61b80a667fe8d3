/*
 * A waterable plant that grows while watered: a carrot rises out of the ground, and any other
 * plant scales up from 15% while its sapling shrinks away. When growth passes growthLength it
 * finishes, calls Satisfaction, and can hand control over to ObjectPottable. With dontStopGrow
 * set, Update keeps it growing after the first watering.
 */
using UnityEngine;

public class ObjectPlant : ObjectWater
{
	float				growthCount;
	public  float 		growthSpeed = 0.1f;
	public 	float 		growthLength = 0.2f;

	public	bool		isCarrot;
	public	AudioClip	pop;

	Vector3				newPos;
	Vector3				originalScale;
	Vector3				originalSmallScale;
	Vector3				originalPos;

	[SerializeField]
	ParticleSystem		dirt;
	[SerializeField]
	GameObject			sapling;

	[HideInInspector]
	public bool			dontStopGrow;
	bool 				autoGrowStarted;
	float				growLerp;

 	protected override void Awake()
	{
		base.Awake();

		// Kinematic until growth finishes, so the plant stays fixed in the ground.
		rb.isKinematic = true;

		if (!isCarrot)
		{
			originalScale = transform.localScale;
			// A plant with a scale of 1 starts at 0.15.
			originalSmallScale = originalScale * 0.15f;
			transform.localScale = originalSmallScale;
		}
		else
		{
			originalPos = transform.position;
			newPos = originalPos;
		}
	}

	void Update()
	{
		if (dontStopGrow && growthCount > 0 && !isSatisfied)
		{
			WaterPlant(true);
		}
	}

	public override void WaterObject()
	{
		base.WaterObject();
		WaterPlant();		
	}

	public void WaterPlant(bool inUpdate = false)
	{
		if (!isSatisfied)
		{
			if (!dirt.isPlaying)
			{
				dirt.Play();
			}

			// Without dontStopGrow, only direct waterings add growth. With it, the first direct
			// watering starts auto-growth, and after that only Update calls add growth, so
			// watering during auto-growth does not double the rate.
			if ((!inUpdate && !dontStopGrow) || 
				((dontStopGrow && inUpdate && autoGrowStarted) ||
				(dontStopGrow && !inUpdate && !autoGrowStarted)))
			{
				// With growthSpeed 0.1 and growthLength 0.2, a plant needs about 2 seconds of
				// growth.
				growthCount += growthSpeed*Time.deltaTime;

				if (dontStopGrow)
				{
					autoGrowStarted = true;
				}
			}

			if (isCarrot)
			{
				newPos.y = originalPos.y + growthCount;
				transform.position = newPos;
			}
			else
			{
				growLerp = growthCount/growthLength;
				// At growLerp 1 the scale is original*0.15 + original, so 1.15 times the original,
				// and the sapling scale reaches 0.
				transform.localScale = originalSmallScale + originalScale * growLerp;
				sapling.transform.localScale = Vector3.one * (1 - growLerp);
			}

			if (growthCount > growthLength)
			{
				DoneWatering();
			}
		}
	}

	void DoneWatering()
	{
		if (isCarrot)
		{
			rb.isKinematic = false;
			rb.AddForce(Vector3.up * 25f);
			rb.AddTorque(Random.insideUnitSphere * 1f);
		}
		else
		{
			Destroy(sapling);
		}

		Satisfaction();

		AudioSource.PlayClipAtPoint(pop, transform.position);

		// When an ObjectPottable exists, it is enabled and this component is destroyed, which ends
		// growth.
		if (GetComponent<ObjectPottable>())
		{
			GetComponent<ObjectPottable>().enabled = true;
			Destroy(this);
		}
	}

	/// <summary>
	/// Auto-growth can only be armed before any growth has built up.
	/// </summary>
	public void TriggerDontStop()
	{
		if (growthCount <= 0)
		{
			dontStopGrow = true;
		}
	}
}
