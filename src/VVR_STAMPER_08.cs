/*
 * When a headset or chaz leg enters the trigger, picks the nearest powered chaz among the three
 * with an active head, other than the entering object, and has it laser the object. With none
 * powered, it remembers the nearest unpowered chaz and activates the headset if there is one.
 * OnTriggerStay then lasers the staying object once that chaz powers up. The fields carry this
 * choice from the enter call to the stay calls.
 */
using UnityEngine;

public class VVR_STAMPER_08 : SceneBehaviorManager
{
	public ChazController chaz1, chaz2, chaz3;
	float bestSqrMag, workingSqrMag, bestOfflineMag;
	ChazController nearChaz, nearChazOffline;
	bool noChazOnline;
	Headset headset;

	// Use this for initialization
	void Start()
	{
	}

	protected override void OnFirstTimeSceneActivated()
	{
		base.OnFirstTimeSceneActivated();
	}

	private void OnTriggerEnter(Collider col)
	{
		headset = col.gameObject.GetComponentInChildren<Headset>();
		if (headset != null || col.gameObject.GetComponentInChildren<ObjectChazLeg>())
		{
			// Starting values for the nearest search; chaz1, checked first, is taken without
			// comparing against them.
			bestSqrMag = 100000000;
			bestOfflineMag = 1000000000000;
			nearChaz = null;
			nearChazOffline = null;
			if (chaz1.head.activeSelf && col.gameObject != chaz1.head)
			{
				workingSqrMag = (col.transform.position - chaz1.head.transform.position).sqrMagnitude;
				if (chaz1.poweredUp)
				{
					nearChaz = chaz1;
					bestSqrMag = workingSqrMag;
				}
				else
				{
					nearChazOffline = chaz1;
					bestOfflineMag = workingSqrMag;
				}
			}
			if (chaz2.head.activeSelf && col.gameObject != chaz2.head)
			{
				workingSqrMag = (col.transform.position - chaz2.head.transform.position).sqrMagnitude;
				if (chaz2.poweredUp)
				{
					if (workingSqrMag < bestSqrMag)
					{
						nearChaz = chaz2;
						bestSqrMag = workingSqrMag;
					}
				}
				else if (workingSqrMag < bestOfflineMag)
				{
					nearChazOffline = chaz2;
					bestOfflineMag = workingSqrMag;
				}
			}
			if (chaz3.head.activeSelf && col.gameObject != chaz3.head)
			{
				workingSqrMag = (col.transform.position - chaz3.head.transform.position).sqrMagnitude;
				if (chaz3.poweredUp)
				{
					if (workingSqrMag < bestSqrMag)
					{
						nearChaz = chaz3;
						bestSqrMag = workingSqrMag;
					}
				}
				else if (workingSqrMag < bestOfflineMag)
				{
					nearChazOffline = chaz3;
					bestOfflineMag = workingSqrMag;
				}
			}
			if (nearChaz != null)
			{
				nearChaz.LazerObject(col.gameObject, false);
				noChazOnline = false;
			}
			else
			{
				// Sets the wait flag that OnTriggerStay clears after it fires once.
				noChazOnline = true;
				if (headset != null)
				{
					headset.isActivated = true;
				}
			}
		}
	}

	private void OnTriggerStay(Collider col)
	{
		if (nearChazOffline != null && noChazOnline && nearChazOffline.poweredUp)
		{
			nearChazOffline.LazerObject(col.gameObject, false);
			noChazOnline = false;
		}
	}
}
