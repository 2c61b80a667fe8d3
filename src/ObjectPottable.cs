/*
 * Tracks whether an object sits in a Pot, breaks that pot on hard collisions, and calls
 * Satisfaction both when the object is potted and when its pot breaks.
 */
using UnityEngine;

public class ObjectPottable : ObjectBase {

	[HideInInspector]
	public bool		isPotted;
	public bool		isPottable = true;
	[HideInInspector]
	public bool		potHasBroken;

	[HideInInspector]
	public Pot		myPot;

	[HideInInspector]
	public	bool	canBeSmashed;
	public	Vector3 potOffset = Vector3.zero;

	public override void GrabInitialize()
	{	
		base.GrabInitialize();
		// Grabbing always makes the body non-kinematic.
		rb.isKinematic = false;

		if (isPotted)
		{
		}
	}

	public void OnPotted()
	{
		isPotted = true;
		Satisfaction();
	}

	public void OnPottedBreak()
	{
		isPotted = false;
		Satisfaction();
		potHasBroken = true;
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		// Marks the potOffset point in the editor.
		Gizmos.DrawSphere(transform.position + potOffset, 0.01f);
	}

	protected override void OnCollisionEnter(Collision collision)
	{
		base.OnCollisionEnter(collision);

		// Collisions are ignored while the Teleporter is lerping.
		if (!Teleporter.instance.isLerpingToPosition)
		{
			if (isPotted && myPot)
			{
				// Relative speed above the pot's smashVelocityMin breaks it, unless the other
				// GameObject is in the pot's dontBreakOnColliders list.
				if (collision.relativeVelocity.magnitude > myPot.smashVelocityMin)
				{
					if (myPot.dontBreakOnColliders.Count > 0)
					{
						bool canBreak = true;

						if (myPot.dontBreakOnColliders.Contains(collision.gameObject))
						{
							canBreak = false;
						}
						
						if (canBreak)
						{
							myPot.BreakPot();
						}
					}
					else
					{
						myPot.BreakPot();
					}
				}
			}

			// A smashable object that is not potted and is hit harder than its inherited
			// smashVelocityMin can no longer be potted.
			if (canBeSmashed)
			{
				if (collision.relativeVelocity.magnitude > smashVelocityMin && !isPotted)
				{
					isPottable = false;
					potHasBroken = true;
				}
			}
		}
	}
}
