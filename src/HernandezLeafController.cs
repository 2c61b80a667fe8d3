/*
 * Keeps attached leaves in allBodyLeaves and detached ones in freeLeaves, moves leaves between the
 * two through RegisterLeaf, and adjusts the ignored collisions each time. Start builds every leaf
 * and its anchor. Other methods drop leaves by distance, at random or all at once, make leaves
 * pluckable, and report how much of the body remains. When the inner headset's fixed joint breaks,
 * every leaf drops and isDead becomes true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(GvrAudioSource))]
public class HernandezLeafController : MonoBehaviour
{
    [SerializeField] private AudioClip attachSound;
    [SerializeField] private AudioClip detachSound;

    [SerializeField] public HernandezLeaf mouthLeaf;
    [SerializeField] private List<HernandezLeaf> outerLeaves;
    [SerializeField] private List<HernandezLeaf> innerLeaves;
    private List<HernandezLeaf> allBodyLeaves;

    [SerializeField] private ObjectBase innerHeadsetObj;
    [SerializeField] private FixedJoint innerHeadsetFixedJoint;

    private List<HernandezLeaf> freeLeaves;

    private float originalLeafCount;

    public bool acceptReattaching { get; private set; }
    
    private HernandezLeafAnchor[] leafAnchors;
    private GvrAudioSource leafAttachAudioSource;

    public bool isDead { get; private set; }

    // Update is called once per frame
    void Update()
    {
        // The headset joint becomes breakable only while the headset is held. Once it breaks,
        // Unity's null check makes the next block drop every leaf. On later frames the list is
        // already empty.
        if (EagerMaster.instance.leashGrabbed == innerHeadsetObj && innerHeadsetFixedJoint != null)
        {
            innerHeadsetFixedJoint.breakForce = 30;
        }

        if(innerHeadsetFixedJoint == null)
        {
            DropAllLeavesAndDie();
        }


        // Pressing A drops a random leaf.
        if(Input.GetKeyDown(KeyCode.A))
        {
            DropRandomLeaf();
        }
    }

    private void Start()
    {
        leafAttachAudioSource = GetComponent<GvrAudioSource>();
        freeLeaves = new List<HernandezLeaf>();
        constructLeaves();
    }

    /// <summary>
    /// The anchors are stored in the same order as allBodyLeaves: outer leaves first, then inner.
    /// Body leaves and the headset colliders start out ignoring every body leaf. These coroutines
    /// never yield, so they finish inside StartCoroutine.
    /// </summary>
    private void constructLeaves()
    {
        allBodyLeaves = new List<HernandezLeaf>();
        allBodyLeaves.AddRange(outerLeaves);
        allBodyLeaves.AddRange(innerLeaves);

        leafAnchors = new HernandezLeafAnchor[allBodyLeaves.Count];
        for (int i = 0; i < allBodyLeaves.Count; i++)
        {
            leafAnchors[i] = allBodyLeaves[i].Initialize(this);
        }
        originalLeafCount = allBodyLeaves.Count;

        for (int i = 0; i < innerLeaves.Count; i++)
        {
            innerLeaves[i].ungrabbable = true;
        }
        innerHeadsetObj.ungrabbable = true;

        for (int i = 0; i < allBodyLeaves.Count; i++)
        {
            StartCoroutine(setCollideWithBodyLeaves(allBodyLeaves[i].mCollider, false));
        }

        for(int i = 0; i < innerHeadsetObj.colliders.Length; i++)
        {
            StartCoroutine(setCollideWithBodyLeaves(innerHeadsetObj.colliders[i], false));
        }
    }

    public void PlayLeafSfx(bool attach)
    {
        if(attach)
        {
            leafAttachAudioSource.PlayOneShot(attachSound);
        }
        else
        {
            leafAttachAudioSource.PlayOneShot(detachSound);
        }
    }

    /// <summary>
    /// A leaf appears in at most one list and never twice. Attaching makes body leaves ignore its
    /// collider immediately. Detaching stops that only after the delay. Free leaves always ignore
    /// it.
    /// </summary>
    public void RegisterLeaf(bool attachedToBody, HernandezLeaf leafIn, float delay = 0)
    {
        List<HernandezLeaf> registerList = attachedToBody ? allBodyLeaves : freeLeaves;
        List<HernandezLeaf> removeList = attachedToBody ? freeLeaves : allBodyLeaves;

        removeList.Remove(leafIn);
        if(!registerList.Contains(leafIn))
        {
            registerList.Add(leafIn);
        }
        

        GlobalCoroutineContainer.AddThread(setCollideWithBodyLeaves(leafIn.mCollider, !attachedToBody, delay), this);
    }

    private void animateLeafPositionToVolume(float volume)
    {
    }

    /// <summary>
    /// Skips the mouth leaf and any leaf already detached, and returns the dropped leaf or null.
    /// </summary>
    public HernandezLeaf DropClosestLeafToPlayer()
    {
        int closestIndex = 0;
        float closestDistance = 999f;
        for(int i = 0; i < outerLeaves.Count; i++)
        {
            if (outerLeaves[i] == mouthLeaf || !allBodyLeaves.Contains(outerLeaves[i]))
            {
                continue;
            }
            float distanceFromPlayer = Vector3.Distance(outerLeaves[i].transform.position, Camera.main.transform.position);
            if(distanceFromPlayer < closestDistance)
            {
                closestDistance = distanceFromPlayer;
                closestIndex = i;
            }
        }

        if(closestIndex < outerLeaves.Count && allBodyLeaves.Contains(outerLeaves[closestIndex]))
        {
            HernandezLeaf chosenLeaf = outerLeaves[closestIndex];
            chosenLeaf.DropFromBody();
            return chosenLeaf;
        }

        return null;
    }

    /// <summary>
    /// The first scan proves a valid leaf exists, so the retry loop below cannot spin forever.
    /// </summary>
    public void DropRandomLeaf()
    {
        bool hasNonInnerLeaf = false;

        for (int i = 0; i < allBodyLeaves.Count; i++)
        {
            if(allBodyLeaves[i] != mouthLeaf && !innerLeaves.Contains(allBodyLeaves[i]))
            {
                hasNonInnerLeaf = true;
                break;
            }
        }

        if(hasNonInnerLeaf)
        {
            int leafToPluck = Random.Range(0, allBodyLeaves.Count);
            while (allBodyLeaves[leafToPluck] == mouthLeaf || innerLeaves.Contains(allBodyLeaves[leafToPluck]))
            {
                leafToPluck = Random.Range(0, allBodyLeaves.Count);
            }

            allBodyLeaves[leafToPluck].DropFromBody();
        }
    }

    /// <summary>
    /// The loop runs backward because each DropFromBody removes that leaf from allBodyLeaves
    /// through RegisterLeaf.
    /// </summary>
    public void DropAllLeavesAndDie()
    {
        for(int i = allBodyLeaves.Count - 1; i >= 0; i--)
        {
            allBodyLeaves[i].DropFromBody();
        }
        isDead = true;
    }

    public void SetAcceptReattaching(bool newValue)
    {
        acceptReattaching = newValue;
    }

    /// <summary>
    /// A delay of 0 applies the change in the same call.
    /// </summary>
    private IEnumerator setCollideWithBodyLeaves(Collider colliderIn, bool collideWithBody, float delay = 0f)
    {
        if(delay > 0f)
        {
            yield return new WaitForSeconds(delay);
            // A leaf put back on the body during the delay keeps ignoring the body leaves.
            if (collideWithBody && !freeLeaves.Exists(l => l.mCollider == colliderIn)) { yield break; }
        }

        for (int i=0; i<allBodyLeaves.Count; i++)
        {
            if(allBodyLeaves[i] != null && allBodyLeaves[i].mCollider != null)
            {
                allBodyLeaves[i].mCollisionIgnorer.SetIgnoreCollision(new Collider[] { colliderIn }, !collideWithBody);
            }
        }

        for (int i = 0; i < freeLeaves.Count; i++)
        {
            if (freeLeaves[i] != null && freeLeaves[i].mCollider != null)
            {
                freeLeaves[i].mCollisionIgnorer.SetIgnoreCollision(new Collider[] { colliderIn }, true);
            }
        }
    }

    public void MakeOuterLeavesPluckable()
    {
        for(int i = 0; i < outerLeaves.Count; i++)
        {
            if(outerLeaves[i] != mouthLeaf)
            {
                outerLeaves[i].MakePluckable();
            }
        }
    }

    public void MakeInnerLeavesPluckable()
    {
        mouthLeaf.MakePluckable();

        for (int i = 0; i < innerLeaves.Count; i++)
        {
            innerLeaves[i].MakePluckable();
            innerLeaves[i].ungrabbable = false;
        }

        innerHeadsetObj.ungrabbable = false;
    }

    /// <summary>
    /// Inner leaves are left out of both counts. For example, with 10 leaves at start, 3 of them
    /// inner, and 5 still attached, the result is (5-3)/(10-3) ≈ 0.29.
    /// </summary>
    public float GetRemainingLeafPercentage()
    {
        float percentage = ((float)allBodyLeaves.Count - innerLeaves.Count) / (originalLeafCount - innerLeaves.Count);
        return percentage;
    }

    /// <summary>
    /// Only leaves currently on the body are affected.
    /// </summary>
    public void IgnoreCollisionWithObjects(Collider[] objectsIn, bool ignoreCollision)
    {
        for(int i=0; i<allBodyLeaves.Count; i++)
        {
            allBodyLeaves[i].mCollisionIgnorer.SetIgnoreCollision(objectsIn, ignoreCollision);
        }
    }
}
