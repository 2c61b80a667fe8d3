/*
 * Plays spatial sound for boids around the main camera. A fixed pool of emitters handles one-shot
 * and looping effects, and three music emitters play layered loops that follow the nearest tracked
 * boid. Each frame, Update prunes disabled boids, then refreshes and partly sorts the nearby list
 * by squared camera distance. It then fills or swaps that list from every registered controller
 * and stops the music once no boid is engaged. Init runs from Awake and must come before any
 * playback call, since it builds both emitter lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Tracks one boid in the nearby list; distance holds the squared distance to the main camera,
/// refreshed by the sorting pass, not a plain distance.
/// </summary>
[System.Serializable]
public class BoidSoundObject
{
    public ObjectBoid boid;
    public float distance;
    public bool playingMusic;
    public bool playingFlying;
    public BoidSoundEmitter attachedEmitter;
    public BoidSoundObject(float d, ObjectBoid b)
    {
        this.boid = b;
        this.distance = d;
        this.playingMusic = false;
        this.playingFlying = false;
        this.attachedEmitter = null;
    }
}


/// <summary>
/// Acts as a scene singleton through the static instance set in Init.
/// </summary>
public class BoidSoundPool : MonoBehaviour
{
    
    
    public static BoidSoundPool instance;
    /// <summary>
    /// boidMusic is indexed in step with musicEmitter, so it needs at least three entries, one per
    /// music layer.
    /// </summary>
    [Header("Audio Events")]
    [SerializeField]
    private AudioLoop[] boidMusic;

    [SerializeField]
    private AudioLoop boidFlying;

    [SerializeField]
    private AudioLoop boidConsuming;

    [SerializeField]
    private AudioEvent boidOn;

    [SerializeField]
    private AudioEvent boidOff;

    [Header("Settings")]

    [SerializeField]
    private GvrAudioSource audioSettingsSource;

    [SerializeField]
    private GvrAudioSource musicSettingsSource;

    /// <summary>
    /// Init creates one more emitter than this number because its loop runs through poolSize
    /// inclusive, so 15 gives a pool of 16.
    /// </summary>
    [SerializeField]
    private int poolSize = 15;

    /// <summary>
    /// Caps nearbyBoids; once full, a new boid gets in only by replacing a farther entry.
    /// </summary>
    [SerializeField]
    private int maxNearbyBoids = 6;

    /// <summary>
    /// Added to a squared distance, so it is in squared units: a newcomer at squared distance 10
    /// only replaces an entry farther than 13.
    /// </summary>
    [SerializeField]
    private float distanceBuffer = 3;


    [Header("Debug")]
    public List<BoidController> boidControllers;
    protected List<BoidSoundEmitter> pool;
    /// <summary>
    /// Kept roughly nearest-first by the sorting pass; index 0 is the boid the music follows.
    /// </summary>
    public List<BoidSoundObject> nearbyBoids;
    public List<BoidSoundObject> flyingBoids;
    [HideInInspector]
    public List<BoidSoundEmitter> musicEmitter;

    /// <summary>
    /// Index of the highest music layer played at full loop volume; layers above it run muted.
    /// </summary>
    int musicState;


    private void Awake()
    {
        Init();
    }

    private void Update()
    {
        // Pruning runs first so the sort and the scan never read a destroyed boid, and the sort
        // runs before the scan so replacement compares fresh distances.
        deleteNullBoids();
        sortAndUpdateDistance();
        determineActiveBoids();
    }

    public void PlayBoidSound(BoidSoundType type, ObjectBoid emitter)
    {
        if(type == BoidSoundType.music)
        {
   
            // Music needs a nearby boid to attach to; with an empty list the call does nothing.
            if (nearbyBoids.Count > 0)
            {
                for(int i = 0; i < musicEmitter.Count; i++)
                {
                    // Only idle emitters restart, so calling again while the music plays just
                    // adjusts the volumes.
                    if (!musicEmitter[i].isPlaying)
                    {
                        musicEmitter[i].gameObject.SetActive(true);
                        musicEmitter[i].SetAttachedObject(nearbyBoids[0].boid);
                        musicEmitter[i].PlaySound(boidMusic[i]);

                        // Layers above musicState start at zero volume so that all layers run in
                        // step and can be unmuted later without restarting.
                        if(i > musicState)
                        {
                            musicEmitter[i].mAudioSource.volume = 0;
                        }
                        
                    }
                }
                // Raises layers 0 through musicState to their loop volume; with musicState 1,
                // layers 0 and 1 are audible and layer 2 stays silent. musicState above 2 would
                // index past the three emitters.
                for(int i = 0; i <= musicState; i++)
                {
                    musicEmitter[i].mAudioSource.volume = boidMusic[i].loop.volume;
                }
            }
            return;
        }


        // Takes the first inactive pooled emitter; when every emitter is active, the sound is
        // dropped.
        for (int i = 0; i < pool.Count; i++)
        {
            // If bank has an inactive play, use it
            if (!pool[i].gameObject.activeInHierarchy)
            {
                pool[i].gameObject.SetActive(true);
                pool[i].SetAttachedObject(emitter);
                switch (type)
                {
                    case BoidSoundType.flying:
                      
                        pool[i].PlaySound(boidFlying);
                        break;
                    case BoidSoundType.consuming:

                        pool[i].PlaySound(boidConsuming);
                        break;
                    case BoidSoundType.on:

                        pool[i].PlaySound(boidOn);
                        break;
                    case BoidSoundType.off:

                        pool[i].PlaySound(boidOff);
                        break;
                    default:
                        break;
                }
                return;
            }
        }

    }

    /// <summary>
    /// Does nothing when no pooled emitter follows this boid; music emitters are never searched,
    /// and time is passed straight to StopSound.
    /// </summary>
    public void StopBoidSound(ObjectBoid emitter, float time = 0)
    {
        BoidSoundEmitter temp = getAttachedEmitter(emitter);

        if(temp != null)
        {
            temp.StopSound(time);   
        }

        
    }

    /// <summary>
    /// Leaves the music running while any boid of any controller searches, chases or hugs. Only
    /// when none does are all three layers stopped and musicState reset to 0, so the next start
    /// plays only layer 0 audibly.
    /// </summary>
    public void StopBoidMusic(float time = 0.5f)
    {
        for(int i = 0; i < boidControllers.Count; i++)
        {
            for(int j = 0; j < boidControllers[i].boidList.Count; j++)
            {
                if(boidControllers[i].boidList[j].currentBehavior == ObjectBoid.behaviorMode.search)
                {
                    return;
                }
                else if(boidControllers[i].boidList[j].currentBehavior == ObjectBoid.behaviorMode.chase)
                {
                    return;
                }
                else if(boidControllers[i].boidList[j].currentAction == ObjectBoid.actionMode.hugging)
                {
                    return;
                }
            }
        }

        
        // Hard-codes the three music emitters built in Init.
        bool isPlaying = musicEmitter[0].isPlaying || musicEmitter[1].isPlaying || musicEmitter[2].isPlaying;
        if (isPlaying)
        {
            for(int i = 0; i < 3; i++)
            {
                musicEmitter[i].StopSound(time);
            }
            musicState = 0;
        }
    }

    private void determineActiveBoids()
    {
        
        // boidEngaged is overwritten for every boid, so after the loops it reflects only the last
        // boid of the last controller, and it is false when there are no controllers.
        bool boidEngaged = false;
        // For each boid controller
        if (boidControllers.Count > 0)
        {
            for (int i = 0; i < boidControllers.Count; i++)
            {
                // For each boid in each controller
                for (int j = 0; j < boidControllers[i].boidList.Count; j++)
                {
                    // If the number of nearby boids is less than the max, add the boid to the list
                    ObjectBoid tempObject = boidControllers[i].boidList[j];

                    // Check if this boid is hugging, chasing or searching
                    boidEngaged = tempObject.currentAction == ObjectBoid.actionMode.hugging || tempObject.currentBehavior == ObjectBoid.behaviorMode.chase || tempObject.currentBehavior == ObjectBoid.behaviorMode.search;

                    // Squared distance to Camera.main, which must exist while boids are
                    // registered.
                    float sqrDistance = (SqDistance(Camera.main.transform.position, tempObject.transform.position));


                    // Boids already tracked are skipped, so the list holds no duplicates.
                    if (!nearbyBoidsContains(tempObject))
                    {
                        BoidSoundObject nearbyBoid;
                        if (nearbyBoids.Count < maxNearbyBoids)
                        {

                            nearbyBoid = new BoidSoundObject(sqrDistance, tempObject);
                            nearbyBoids.Add(nearbyBoid);
                        }
                        else
                        {
                            // Looks for the farthest entry that lies beyond the newcomer by more
                            // than distanceBuffer. With the newcomer at 10, buffer 3 and entries
                            // at 20 and 15, both qualify and 20 is replaced.
                            int playerBufferIndex = -1;
                            for (int k = 0; k < nearbyBoids.Count; k++)
                            {
                                float tempDist = nearbyBoids[k].distance;
                                // The boid must be further away by the distance buffer to be switched out
                                if ((sqrDistance + distanceBuffer) < tempDist)
                                {
                                    if (playerBufferIndex == -1)
                                    {
                                        playerBufferIndex = k;
                                    }
                                    else
                                    {
                                        if (tempDist > nearbyBoids[playerBufferIndex].distance)
                                        {
                                            playerBufferIndex = k;
                                        }
                                    }
                                }
                            }
                            if (playerBufferIndex != -1)
                            {
                                // Clears the flag on the dropped entry before it leaves the list.
                                nearbyBoids[playerBufferIndex].playingFlying = false;
                                nearbyBoids.RemoveAt(playerBufferIndex);

                                nearbyBoid = new BoidSoundObject(sqrDistance, tempObject);
                                // The newcomer is appended at the end; the sorting pass moves it
                                // forward over the following frames.
                                nearbyBoids.Add(nearbyBoid);
                            }
                        }
                    }
                }
            }
        }

        // StopBoidMusic rescans every boid itself, so music stops only when no boid at all is
        // engaged.
        if(!boidEngaged)
        {
            StopBoidMusic(0.5f);
        }
    }

    /// <summary>
    /// A single pass fixes only neighbouring pairs: the farthest entry reaches the end in one
    /// frame, but a near entry climbs one slot per frame. For example, [5, 9, 2] becomes [5, 2, 9],
    /// then [2, 5, 9] the next frame, so index 0 can lag briefly.
    /// </summary>
    private void sortAndUpdateDistance()
    {
        // One bubble-sort pass per frame
        for (int i = 0; i < nearbyBoids.Count - 1; i++)
        {
            nearbyBoids[i].distance = SqDistance(Camera.main.transform.position, nearbyBoids[i].boid.transform.position);
            nearbyBoids[i + 1].distance = SqDistance(Camera.main.transform.position, nearbyBoids[i + 1].boid.transform.position);
            if (nearbyBoids[i].distance > nearbyBoids[i + 1].distance)
            {
                BoidSoundObject temp = nearbyBoids[i];
                nearbyBoids[i] = nearbyBoids[i + 1];
                nearbyBoids[i + 1] = temp;
            }
        }

        // Set the music attachment to the closest boid
        if(nearbyBoids.Count > 0)
        {
            for(int i = 0; i < musicEmitter.Count; i++)
            {
                // All three music layers follow the current head of the list.
                musicEmitter[i].SetAttachedObject(nearbyBoids[0].boid);
            }
            // With no controllers registered, the music is stopped and the layer state reset to 0.
            if(boidControllers.Count == 0)
            {
                for (int i = 0; i < musicEmitter.Count; i++)
                {
                    StopBoidMusic(0.5f);
                    SetMusicState(0);
                }
            }
        }
    }

    /// <summary>
    /// Needs a non-empty nearbyBoids. The search starts from a squared threshold of 1000 (about
    /// 31.6 units), so if nothing is closer than that, nearbyBoids[0] is returned.
    /// </summary>
    private ObjectBoid findNearestBoid(Transform emitter)
    {
        ObjectBoid closestBoid = nearbyBoids[0].boid;
        float temp = 1000;
        for(int i = 0; i < nearbyBoids.Count; i++)
        {
            float distance = SqDistance(nearbyBoids[i].boid.transform.position, emitter.position);
            if(distance < temp)
            {
                temp = distance;
                closestBoid = nearbyBoids[i].boid;
            }
        }
        return closestBoid;
    }

    // Finds the regular boid emitter that is attached to an object boid
    // Needed because flying boids have a unique emitter
    public void ChangeAttachedObject(ObjectBoid oldBoid, ObjectBoid newBoid)
    {
        BoidSoundEmitter temp = getAttachedEmitter(oldBoid);
        if(temp != null)
        {
            temp.SetAttachedObject(newBoid);
        }
    }
   
    /// <summary>
    /// Linear search of the pool that returns the first emitter whose attached object is this boid,
    /// or null.
    /// </summary>
    public BoidSoundEmitter getAttachedEmitter(ObjectBoid b)
    {
        for(int i = 0; i < pool.Count; i++)
        {
            if(pool[i].GetAttachedObject() == b)
            {
                return pool[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Compares by reference against each tracked entry.
    /// </summary>
    private bool nearbyBoidsContains(ObjectBoid boid)
    {
        for(int i = 0; i < nearbyBoids.Count; i++)
        {
            if(nearbyBoids[i].boid == boid)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The first loop stops pooled sounds on boids that are disabled or inactive; Unity's null
    /// check treats destroyed boids as null, so they are skipped there. The second loop drops
    /// nearby entries whose boid is destroyed or inactive.
    /// </summary>
    private void deleteNullBoids()
    {
        for (int i = 0; i < pool.Count; i++)
        {
            if(pool[i].GetAttachedObject() != null && !pool[i].GetAttachedObject().isActiveAndEnabled)
            {
                StopBoidSound(pool[i].GetAttachedObject(), 0);
            }
        }
        for (int i = 0; i < nearbyBoids.Count; i++)
        {
            if (nearbyBoids[i].boid == null || !nearbyBoids[i].boid.isActiveAndEnabled)
            {
                nearbyBoids.RemoveAt(i);
                // Steps back so the element shifted into slot i by RemoveAt is checked too.
                i--;
            }
        }
    }

    /// <summary>
    /// Takes effect on the next PlayBoidSound(music) call; keep it between 0 and 2.
    /// </summary>
    public void SetMusicState(int s)
    {
        musicState = s;
    }

    /// <summary>
    /// Squared length avoids a square root, so every distance in this class is squared.
    /// </summary>
    private float SqDistance(Vector3 a, Vector3 b)
    {
        return (b - a).sqrMagnitude;
    }

    /// <summary>
    /// Reports only layer 0, which PlayBoidSound starts along with the other layers.
    /// </summary>
    public bool IsPlayingMusic()
    {
        if(musicEmitter[0].isPlaying)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    protected void Init() // Make it so that a second object won't destroy our singleton instance
    {
        if (instance == null)
        {
            instance = this;

        }
        else
        {
            Debug.LogWarning("Boid Sound Pool already exists. Deleting myself");
            // Destroy is deferred to the end of the frame, so a duplicate still runs the rest of
            // Init.
            Destroy(this.gameObject);
        }

        // Falls back to a source on this object, then to a new one with default settings.
        if (audioSettingsSource == null)
        {
            audioSettingsSource = this.GetComponent<GvrAudioSource>();
            if (audioSettingsSource == null)
            {
                Debug.LogWarning("You are missing your settings source. Fix the reference in the scene");
                audioSettingsSource = this.gameObject.AddComponent<GvrAudioSource>();
            }
        }

        // Creates the sound emitters as children of this object
        pool = new List<BoidSoundEmitter>();
        musicEmitter = new List<BoidSoundEmitter>();
        for (int i = 0; i <= poolSize; i++)
        {
            // Add the component and create a reference to the object plugin component
            GameObject o = new GameObject();
            GvrAudioSource temp = o.AddComponent<GvrAudioSource>();
            // Each pooled emitter inherits the shared settings source's configuration.
            CopyGVRAudioSource(ref temp, audioSettingsSource);
            
            BoidSoundEmitter s = o.AddComponent<BoidSoundEmitter>();

            o.transform.SetParent(this.transform);
            o.gameObject.SetActive(false); // Reactivated in PlayBoidSound
            o.name = "BoidSoundPool" + i;

            s.owner = this;
            pool.Add(s);

        }

        for (int i = 0; i < 3; i++)
        {
            // Add the component and create a reference to the object plugin component
            GameObject o = new GameObject();
            GvrAudioSource temp = o.AddComponent<GvrAudioSource>();
            CopyGVRAudioSource(ref temp, musicSettingsSource);
            // Set after the copy so the music ignores Doppler pitch shift whatever the settings
            // source says.
            temp.dopplerLevel = 0;
            BoidSoundEmitter s = o.AddComponent<BoidSoundEmitter>();

            o.transform.SetParent(this.transform);
            o.SetActive(false); // Reactivated in PlayBoidSound
            o.name = "Music Emitter: " + i;


            s.owner = this;
            musicEmitter.Add(s);

        }

        // Replaces any list assigned in the Inspector with an empty one.
        boidControllers = new List<BoidController>();
        nearbyBoids = new List<BoidSoundObject>();

        CheckReferences();
    }

    /// <summary>
    /// Only these listed properties carry over; anything else on the new source keeps its default.
    /// </summary>
    private void CopyGVRAudioSource(ref GvrAudioSource newSource, GvrAudioSource originalSource)
    {
        newSource.volume = originalSource.volume;
        newSource.mute = originalSource.mute;
        newSource.playOnAwake = originalSource.playOnAwake;
        newSource.bypassRoomEffects = originalSource.bypassRoomEffects;
        newSource.gainDb = originalSource.gainDb;
        newSource.dopplerLevel = originalSource.dopplerLevel;
        newSource.spread = originalSource.spread;
        newSource.rolloffMode = originalSource.rolloffMode;
        newSource.minDistance = originalSource.minDistance;
        newSource.maxDistance = originalSource.maxDistance;
        newSource.directivityAlpha = originalSource.directivityAlpha;
        newSource.directivitySharpness = originalSource.directivitySharpness;
        newSource.listenerDirectivityAlpha = originalSource.listenerDirectivityAlpha;
        newSource.listenerDirectivitySharpness = originalSource.listenerDirectivitySharpness;
        newSource.priority = originalSource.priority;
    }

    /// <summary>
    /// Only logs; playback calls still proceed with the missing references.
    /// </summary>
    private void CheckReferences()
    {
        if (boidMusic == null)
        {
            Debug.LogWarning("You haven't assigned the boidMusic audio event in the scene. This will not work.");
        }
        if (boidFlying == null)
        {
            Debug.LogWarning("You haven't assigned the boidFlying aduio even in the scene. This will not work");
        }
        if (boidConsuming == null)
        {
            Debug.LogWarning("You haven't assigned the boidConsuming audio event in the scene. This will not work");
        }
        
    }
    
}
