/*
 * Spawns a swarm of ObjectBoid instances around this object and pushes one shared behavior mode to
 * every boid in boidList. It can also widen the swarm for a while, and power its boids up or down
 * one at a time. It keeps two queues of consumable lists and moves the next queued list into
 * toConstruct or toDeconstruct whenever the current one is empty, both on enable and when the
 * update methods are polled. Boids spawn a quarter second after Start under a parent object in the
 * active scene. While enabled, the controller is registered with the shared boid sound pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class BoidController : MonoBehaviour
{
	[Header("Audio Settings")]
	public bool playsMusic = true;
	public bool playsSound = true;
	private int flyingSoundCount = 1;
	public List<ObjectBoid> flyingSoundBoids;

    public RoostController roostController;
	public List<ObjectBoid> boidList;

	public GameObject boidPrefab;

	public ObjectBoid.behaviorMode swarmBehavior;


	public int spawnCount = 10;

	public float spawnRadius = 4f;

	[Range(0.1f, 20f)]
	public float velocity = 2.5f;

	[Range(0f, 0.9f)]
	public float velocityVariation = 0.5f;

	[Range(0.1f, 20f)]
	public float rotationCoeff = 5.4f;

	[Range(0.1f, 20f)]
	public float neighborDist = 2f;

	public bool canAttack;

	public LayerMask searchLayer;
	public bool ambientRoostAlternate;
	public bool physicsBoids;

	/// <summary>
	/// The list being worked through now; the queued lists below feed it one at a time, first in,
	/// first out.
	/// </summary>
	public List<VVRConsumable> toDeconstruct;
    public List<ConsumableList> deconstructLists = new List<ConsumableList>();
    public List<VVRConsumable> toConstruct;
    public List<ConsumableList> constructLists = new List<ConsumableList>();

    /// <summary>
    /// Cached in Awake and used as the centre and base rotation for every spawned boid.
    /// </summary>
    [HideInInspector] public Transform t;

	int boidNumber = 0;
	/// <summary>
	/// Holds the component of the most recently spawned boid; it is only read inside Spawn.
	/// </summary>
	ObjectBoid objecctBoid;

	public Material alertMaterial;
	public Material calmMaterial;

	GameObject boidParent;

	public int GetFlyingSoundCount()
    {
        return flyingSoundCount;
    }

    //could call this hte levelupdate function in a sense
    //this gets called by the roost boss, a good way to queue up objects to deconstruct
    public bool deconstructUpdate()
    {
        // Returns true whenever the current list still has entries. When it is empty, the first
        // queued list replaces it and is dequeued. False comes back only when both are empty. The
        // list is assigned by reference, so the queued ConsumableList and toDeconstruct share one
        // List object.
        if(toDeconstruct.Count == 0)
        {
            if(deconstructLists.Count == 0)
            {
                return false;
            }
            toDeconstruct = deconstructLists[0].Consumables;
            deconstructLists.RemoveAt(0);
            return true;
        }
        return true;
    }
    public bool constructUpdate()
    {
        // Same dequeue rule as deconstructUpdate, applied to the construct queue.
        if (toConstruct.Count == 0)
        {
            if(constructLists.Count == 0)
            {
                return false;
            }

            toConstruct = constructLists[0].Consumables;
            constructLists.RemoveAt(0);

            return true;
        }
        return true;
    }
    private void OnEnable()
    {
        // Primes each current list from its queue at enable, the same way as the update methods
        // but with no return value.
        if(toDeconstruct.Count == 0 && deconstructLists.Count > 0)
        {
            toDeconstruct = deconstructLists[0].Consumables;
            deconstructLists.RemoveAt(0);
        }

        if(toConstruct.Count == 0 && constructLists.Count > 0)
        {
            toConstruct = constructLists[0].Consumables;
            constructLists.RemoveAt(0);
        }
        SendReferencesToAudioPool();
    }
    private void OnDisable()
    {
        RemoveReferenceToAudioPool();
    }


    private void Awake()
    {
        t = transform;//Reference what transform this is attached to

        flyingSoundBoids   = new List<ObjectBoid>();


    }

    void Start () {
		// SpawnAllBoids replaces boidList with a new list, so boids already in the list are no
		// longer tracked after it runs.
		if(boidList == null || boidList.Count < spawnCount)
			Invoke("SpawnAllBoids", 0.25f);//provide a little time for other stuff to get set up
    }
	
	public void SpawnAllBoids()
    {
        boidParent = Instantiate(new GameObject());
        boidParent.transform.parent = EagerScenes.instance.activeScene.transform;
        boidParent.name = "BOIDSWARM";
        boidList = new List<ObjectBoid>(spawnCount);

        for (int i = 0; i < spawnCount; i++)
        {
            Spawn();
        }
    }
	
	public GameObject Spawn()
	{
		// A random point inside a sphere of spawnRadius around the controller; with the default 4,
		// each boid starts within 4 units.
		return Spawn(t.position + (Random.insideUnitSphere * spawnRadius));
	}

	// Instantiates a new boid.
	public GameObject Spawn(Vector3 position)
	{
		// The rotation lies 30% of the way from the controller's rotation toward a random one, so
		// boids start facing roughly the same way.
		Quaternion rot = Quaternion.Slerp(t.rotation, Random.rotation, 0.3f);

		GameObject boid = Instantiate(boidPrefab, position, rot);

        
		boid.name = "boid__";
		boid.name += boidNumber;
		// boidParent and boidList are created in SpawnAllBoids, so that method must run before any
		// direct call to Spawn.
		boid.transform.parent = this.boidParent.transform;
		boidNumber ++;


		objecctBoid = boid.GetComponent<ObjectBoid>();
		objecctBoid.controller = this;
		objecctBoid.startBehavior = swarmBehavior;
		objecctBoid.SetBehaviorMode(swarmBehavior);

        boidList.Add(objecctBoid);
		return boid;
	}

    //set the behavior for all boids in the list
	public void SetSwarmBehavior(ObjectBoid.behaviorMode newBehavior)
    {
        if (newBehavior == swarmBehavior) //dont do it again, waste of time
            return;

        swarmBehavior = newBehavior;
        for (int i = 0; i < boidList.Count; i++)//set behavior for all in the list
        {
            if (boidList[i] != null)
            {
                boidList[i].SetBehaviorMode(swarmBehavior);
            }
            else
            { //if the boid doesnt exists, dont bother
                // Removing shifts later entries down by one, so i steps back to check the entry
                // that moved into this slot.
                boidList.RemoveAt(i);
                i--;
            }
        }

    }

    public IEnumerator ScatterSwarm(float scale, float duration)
    {
        // The curve eases from the original distance at time 0 to the scaled distance at half the
        // duration. It is read backwards in the second half. With neighborDist 2, scale 3 and
        // duration 4, the distance jumps to 6, holds until t=2, then eases back to 2 at t=4.
        AnimationCurve distCurve = AnimationCurve.EaseInOut(0, neighborDist, duration / 2, neighborDist * scale);
        float t = 0;
        float origVelVar = velocityVariation;
        // Spread is tied to velocity during the scatter; the default 2.5 gives 1.0, and the
        // original value is restored at the end.
        velocityVariation = velocity * 0.4f;

        bool hasShaker = false;
        bool hasFollow = false;

        // Shaker and follow components are paused for the scatter and re-enabled afterwards only
        // if they were active when it began.
        if(GetComponent<TransformShaker>() != null && GetComponent<TransformShaker>().isActiveAndEnabled)
        {
            GetComponent<TransformShaker>().enabled = false;
            hasShaker = true;
        }

        if (GetComponent<TransformFollow>() != null && GetComponent<TransformFollow>().isActiveAndEnabled)
        {
            GetComponent<TransformFollow>().enabled = false;
            hasFollow = true;
        }


        neighborDist = neighborDist * scale;
        while (t < duration)
        {
            if (t > duration / 2)
            {
                neighborDist = distCurve.Evaluate(duration - t);
            }

            t += Time.deltaTime;
            yield return null;
        }
        if(hasShaker == true)
        {
            GetComponent<TransformShaker>().enabled = true;
        }
        if(hasFollow == true)
        {
            GetComponent<TransformFollow>().enabled = true;
        }
        // Evaluate(0) is the distance captured before scaling, so the swarm ends at its original
        // neighbour distance.
        neighborDist = distCurve.Evaluate(0); //return to norm
        velocityVariation = origVelVar;
        yield return null;
    }

    public void AddToConsumableList(bool toConstruct, List<VVRConsumable> list, string listName)
    {
        ConsumableList newList = new ConsumableList();
        newList.Label = listName;
        newList.Consumables = list;
        if (toConstruct == true)
        {
            constructLists.Add(newList);
        }
        else
        {
            deconstructLists.Add(newList);
        }
    }

    public void PowerUpAll()
    {
        GlobalCoroutineContainer.AddThread(PowerAll(true), this);
    }
    public void PowerDownAll()
    {
        GlobalCoroutineContainer.AddThread(PowerAll(false), this);
    }
    IEnumerator PowerAll(bool power)
    {
        for(int i = 0; i < boidList.Count; i++)
        {
            if(boidList[i] != null)
            {
                Vector3 pos1 = boidList[i].transform.position;
                // Two positions are sampled 0.06 s apart, and the displacement is scaled by 20 to
                // set a velocity. A boid that moved 0.1 units gets 2 units per second, so it keeps
                // its motion when its power changes.
                yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.06f, this);
                Vector3 pos2 = boidList[i].transform.position;
                boidList[i].rb.velocity = (pos2-pos1) * 20;
                boidList[i].Power = power;
                // A random 0.1 to 0.3 second gap staggers the power change across the swarm; null
                // entries are skipped without a wait.
                yield return GlobalCoroutineContainer.SafeWaitForSeconds(Random.Range(0.1f, 0.3f), this);
            }
        }
    }

    //trying to avoid writing unique triggers for every object, so using a singleton to centralize audio playback of boid flying sound
    void SendReferencesToAudioPool()
    {
        // Registers only while active in the hierarchy and never adds the same controller twice.
        if(BoidSoundPool.instance != null && BoidSoundPool.instance.boidControllers.Contains(this) == false && gameObject.activeInHierarchy == true)
        {
            BoidSoundPool.instance.boidControllers.Add(this);
        }
    }
    void RemoveReferenceToAudioPool()
    {
        if (BoidSoundPool.instance != null && BoidSoundPool.instance.boidControllers.Contains(this) == true)
        {
            BoidSoundPool.instance.boidControllers.Remove(this);
        }
    }


    private void Update()
    {
        // Debug keys: O powers the whole swarm down and P powers it up.
        if (Input.GetKeyDown(KeyCode.O))
            PowerDownAll();
        if (Input.GetKeyDown(KeyCode.P))
            PowerUpAll();
    }
}

[System.Serializable]
public class ConsumableList
{
    public string Label;
    public List<VVRConsumable> Consumables;
}
