/*
 * Makes the butter sticky: toast, and any object listed in stuckObj, that enters its trigger is
 * attached, reparented, stripped of its rigidbody and trigger colliders, and then pulled toward
 * the butter's center each frame until it has moved a set distance, when it is destroyed.
 * Attaching plays a splat sound and impact particles, calls Manipulator's Drop when EagerMaster
 * reports the object as leashGrabbed, and either reports toast to the kitchen or snack job or, for
 * other objects, plays a one-time dialogue reaction. Toast is also moved from the kitchen list to
 * the butter list in KitchenToastManager.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

// The butter's 'stickiness'
public class ObjectButter : ObjectBase {

    /// <summary>
    /// Pairs a stuck object with its distance from the butter's center at the moment it attached;
    /// Update measures progress against that starting distance.
    /// </summary>
    private class ObjDistPair {
        public ObjectBase obj;
        public float originalDistanceFromButterCenter;

        public ObjDistPair(ObjectBase objIn, float originalDistanceIn) {
            obj = objIn;
            originalDistanceFromButterCenter = originalDistanceIn;
        }
    }

    public GameObject            objParent;
    public GameObject            objMouthParent;

    private FixedJoint           fj;
    public bool                  isOutOfFridge = false;
    public GameObject            meltingButter;
    public ParticleSystem        impactParticles;

    public GameObject            plateTrigger;

    // SNACK SPECIFIC COMMENTS ARE MARKED THUSLY
    //
    // SNACK SPECIFIC
    public bool                  objReactions;
    /// <summary>
    /// Non-toast objects stick only if they appear in this list; toast sticks whenever sticky is
    /// true.
    /// </summary>
    public List<ObjectBase>      stuckObj;
    // EVERYTHING BELOW NOT SNACK SPECIFIC
    public KitchenSequenceScriptableObject tweakables;
    [SerializeField]
    private Kitchen                         kitchen;
    [SerializeField]
    private VVR_JobSnack                    snack; // SNACK SPECIFIC

    public AudioEvent            splatSound;

    public VVRConsumable         mouth;

    // Ensures the same dialogue is not played twice.
    // SNACK SPECIFIC
    bool                         carrotLine    = false;
    bool                         frogLine      = false;
    bool                         houseplantLine= false;
    bool                         mugLine       = false;
    bool                         toasterLine   = false;
    /// <summary>
    /// Index of the next clip in the oOther dialogue array; it only grows, so each generic line
    /// plays once.
    /// </summary>
    int                          otherLine     = 0;

    //
    // Toast will grow towards the middle of the
    // butter then stick to it.
    //
    public   bool absorbingToast = true;

    /// <summary>
    /// Objects currently being pulled in; Start replaces it with an empty list, and Update drops
    /// entries once they are destroyed.
    /// </summary>
    List<ObjDistPair>   objStuckToMe        = new List<ObjDistPair>();

    //
    // Magic Numbers
    //
    [SerializeField]
    private float            toastSchlupSpeed       = 0.1f;
    /// <summary>
    /// toastSchlupSpeed is in world units per second; an object is destroyed once it is this much
    /// closer to the center than where it attached. With both at 0.1, a slice that attached 0.3
    /// away is destroyed after about one second, at 0.2.
    /// </summary>
    [SerializeField]
    private float            maxToastDisplacement   = 0.1f;
    /// <summary>
    /// sticky gates only OnTriggerEnter; objects already attached keep being pulled in when it is
    /// false.
    /// </summary>
    [HideInInspector]
    public  bool             sticky                 = true;

    //                                               //
    //                                               //
    // PUBLIC METHODS                                //
    //                                               //
    //                                               //

    protected override void Start() {
        objStuckToMe = new List<ObjDistPair>();
    }

    void OnTriggerEnter(Collider trigger) {
        if (sticky) {
            // Toast is checked first, so a toast slice attaches regardless of stuckObj.
            ObjectToast objIn = trigger.gameObject.GetComponent<ObjectToast>();
            if (objIn != null) {
                AttachObj(objIn.GetComponent<ObjectBase>());
                KitchenToastManager.AddButterToast(objIn);
            } else if (trigger.gameObject.GetComponent<ObjectBase>() != null) { // SNACK SPECIFIC
                ObjectBase obj = trigger.gameObject.GetComponent<ObjectBase>();
                // Contains compares object references, so only the exact scene objects listed in
                // stuckObj stick.
                if (stuckObj.Contains(obj)) {
                    AttachObj(obj);
                }
            }
        }
    }

    // For absorbing both toast and bases
    void Update() {
        // With absorbingToast off, stuck objects stay where they are and are never destroyed here.
        if (absorbingToast) {
            for (int i = 0; i < objStuckToMe.Count; i++) {
                if (objStuckToMe[i].obj != null) {
                    float distanceAsOfNow   = Vector3.Distance(objStuckToMe[i].obj.transform.position, transform.position);
                    // Positive once the object has moved inward from where it attached.
                    float displacedDistance = objStuckToMe[i].originalDistanceFromButterCenter - distanceAsOfNow;

                    if (displacedDistance < maxToastDisplacement) {

                        Vector3 toButter = (transform.position - objStuckToMe[i].obj.transform.position).normalized;
                        Vector3 translation = toButter * toastSchlupSpeed * Time.deltaTime;
                        objStuckToMe[i].obj.transform.position += translation;

                    } else {
                        // KitchenToastManager drops the now-null entry from its butter list on its
                        // next Update.
                        Destroy(objStuckToMe[i].obj.gameObject);

                        objStuckToMe.RemoveAt(i);
                        i--;
                    }
                } else {
                    // The object was destroyed elsewhere, so its entry is dropped; i-- keeps the
                    // next entry from being skipped.
                    objStuckToMe.RemoveAt(i);
                    i--;
                }
            }
        }
    }

    //                                               //
    //                                               //
    // PRIVATE METHODS                               //
    //                                               //
    //                                               //

    private void AttachObj(ObjectBase objIn) {
        // The starting distance is measured before reparenting; setting transform.parent keeps the
        // world position, so the value stays valid.
        objStuckToMe.Add(new ObjDistPair(objIn, Vector3.Distance(objIn.transform.position, transform.position)));

        splatSound.Play();
        impactParticles.transform.position = objIn.transform.position;
        impactParticles.Play();

        // The object is released before it is fixed to the butter.
        if (EagerMaster.instance.leashGrabbed == objIn) {
            Manipulator.instance.Drop(false);
        }

        // For SNAX only
        if (objIn.transform.position.x > 0.26f)
        {
            // Objects right of world x 0.26 go under objMouthParent and all others under
            // objParent; for example x 0.3 picks objMouthParent.
            objIn.transform.parent = objMouthParent.transform;
        }
        else
        {
            objIn.transform.parent = objParent.transform;
        }


        objIn.ungrabbable   = true;

        // destroy rigidbody if possible
        Rigidbody rb        = objIn.GetComponent<Rigidbody>();
        // Without a rigidbody, physics no longer moves the object, so only the pull in Update
        // changes its position.
        if (rb != null) { Destroy(rb); }

        // disable all trigger colliders
        Collider[] colliders    = objIn.GetComponents<Collider>();
        if (colliders != null) {
            // Only trigger colliders are disabled, so the object raises no further trigger events
            // through them, while its solid colliders stay on.
            for (int i = 0; i < colliders.Length; i++) {
                if (colliders[i].isTrigger) {
                    colliders[i].enabled = false;
                }
            }
        }

        ObjectToast       objAsToast        = objIn.GetComponent<ObjectToast>();
        // Toast goes to AttachToast and never triggers a dialogue line; reactions play only for
        // other objects and only when objReactions is true.
        if      (objAsToast != null) { 
            AttachToast(objAsToast); 
        } else if (objReactions) { // SNACK SPECIFIC
            // Branches are checked in order and at most one clip plays per attach. A named object
            // whose line has already played falls through to the later checks, so a second carrot
            // can play the next oOther clip.
            if        (!carrotLine        && objIn.name.Contains("Carrot"))     {
                carrotLine      = true;

                GetComponent<VVRDialogueSource>().PlayClip(tweakables.dialogue.oCarrot);
            } else if (!frogLine          && objIn.name.Contains("Toad"))       {
                frogLine        = true;

                GetComponent<VVRDialogueSource>().PlayClip(tweakables.dialogue.oFrog);
            } else if (!houseplantLine    && objIn.name.Contains("Succulent"))  {
                houseplantLine  = true;

                GetComponent<VVRDialogueSource>().PlayClip(tweakables.dialogue.oHouesplant);
            } else if (!mugLine           && objIn.name.Contains("Mug"))        {
                mugLine         = true;

                GetComponent<VVRDialogueSource>().PlayClip(tweakables.dialogue.oMug);
            } else if (!toasterLine       && objIn.name.Contains("Toaster"))    {
                toasterLine     = true;

                GetComponent<VVRDialogueSource>().PlayClip(tweakables.dialogue.oToaster);
            } else if (otherLine          < tweakables.dialogue.oOther.Length) {
                GetComponent<VVRDialogueSource>().PlayClip(tweakables.dialogue.oOther[otherLine]);
                otherLine++;
            }
        }
    }

    /// <summary>
    /// The kitchen takes priority; the snack job is told only when no kitchen is assigned, and with
    /// neither set the toast is not reported.
    /// </summary>
    private void AttachToast(ObjectToast toastIn) {
        if (kitchen != null) {
            kitchen.NewToastAttachedToButter(toastIn);
        } else if (snack != null) {
            snack.NewToastAttachedToButter(toastIn);
        }
    }

}
