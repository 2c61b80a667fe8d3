/*
 * Runs a small state machine: while grappling, it grows every tentacle from its own position
 * toward the main camera over a randomly chosen duration. A grapple starts in Start and again
 * whenever the 1 key is pressed. The searching and disabled states do nothing per frame.
 */
using UnityEngine;

public class HeadsetFaceGrappleModule : MonoBehaviour
{
    [SerializeField]
    private Vector3 faceGrappleTargetOffset;

    [SerializeField]
    private FaceGrappleTentacle[] tentacles;

    private float grappleProgress;
    private float targetGrappleProgress;

    [SerializeField]
    private float minFaceGrappleTime = 1.0f;
    [SerializeField]
    private float maxFaceGrappleTime = 3.0f;

    private FaceGrapplerState brainState = FaceGrapplerState.searching;


    void Start()
    {
        StartGrapple();
    }
    void Update()
    {
        checkDebugKeys();
        switch(brainState)
        {
            case FaceGrapplerState.grappling:
                updateGrapple();
                break;
            case FaceGrapplerState.searching:
                break;
            case FaceGrapplerState.disabled:
                break;
        }

    }
    void checkDebugKeys()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            StartGrapple();
        }
    }

    void StartGrapple()
    {
        brainState = FaceGrapplerState.grappling;
        // The duration falls between minFaceGrappleTime and maxFaceGrappleTime, 1 to 3 seconds by
        // default.
        targetGrappleProgress = Random.Range(minFaceGrappleTime, maxFaceGrappleTime);
        grappleProgress = 0;
    }
    void updateGrapple()
    {
        grappleProgress += Time.deltaTime;
        grappleProgress = Mathf.Clamp(grappleProgress, 0, targetGrappleProgress);
        // Elapsed time is clamped to the duration, so lerpT rises from 0 to 1 and then holds; with
        // a 2 s target, 1 s elapsed gives 0.5.
        float lerpT = grappleProgress / targetGrappleProgress;

        Vector3 targetPosition = EagerMaster.instance.mainCamera.transform.position;

        for(int i = 0; i < tentacles.Length; i++)
        {
            tentacles[i].UpdateTentaclePositions(targetPosition, lerpT);
        }
    }
}
