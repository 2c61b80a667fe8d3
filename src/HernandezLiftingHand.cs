/*
 * Moves this hand on an arc around hernandezCenter while it holds a weight. GrabWeight must set
 * the weight before BeginLifting starts the coroutine. grabWeights first moves the kinematic
 * weight to the low lift point and then joins it to the hand with a FixedJoint. Each
 * singleLiftSequence then swings the hand between the low and high directions along the lift
 * curve. QuitLifting releases the weight and stops the coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Edelweiss.Coroutine;

public class HernandezLiftingHand : MonoBehaviour
{
    [SerializeField] private AnimationCurve lift;
    [SerializeField] private float liftDuration = 1f;
    [SerializeField] private float minLiftAngle = -45f;
    [SerializeField] private float maxLiftAngle = 45f;
    [SerializeField] private float lateralAngle = -30f;
    [SerializeField] private float liftDist = 0.5f;
    [SerializeField] private float smoothWeightsToHandTime = 0.5f;

    [SerializeField] private Transform hernandezCenter;

    private Rigidbody heldWeight;

    private SafeCoroutine liftThread;
    private FixedJoint mJoint;

    public void GrabWeight(Rigidbody weightIn)
    {
        heldWeight = weightIn;
    }

    public void BeginLifting()
    {
        liftThread = GlobalCoroutineContainer.AddThread(liftIndefinitely(), this);
    }

    /// <summary>
    /// The weight is set back to non-kinematic because the stop may come during grabWeights, while
    /// it is still kinematic.
    /// </summary>
    public void QuitLifting ()
    {
        heldWeight.isKinematic = false;
        if(mJoint != null)
        {
            Destroy(mJoint);
        }
        
        if(liftThread != null && liftThread.IsRunning)
        {
            liftThread.Stop();
        }
    }

    /// <summary>
    /// Loops until QuitLifting stops it.
    /// </summary>
    private IEnumerator liftIndefinitely()
    {
        yield return grabWeights();

        while (true)
        {
            yield return singleLiftSequence();
        }
    }
    private IEnumerator liftNumberOfTimes(int liftCount)
    {
        yield return grabWeights();

        for(int i=0; i< liftCount; i++)
        {
            yield return singleLiftSequence();
        }
    }

    /// <summary>
    /// The directions are recomputed every frame, so the target follows the center as it moves.
    /// liftForward is the center's forward turned lateralAngle about its up, and it is then pitched
    /// by minLiftAngle. The weight becomes dynamic again only once the joint is about to hold it.
    /// </summary>
    private IEnumerator grabWeights()
    {
        float timer = 0f;
        Vector3 originalPosition = heldWeight.position;
        Quaternion originalRotation = heldWeight.rotation;
        heldWeight.isKinematic = true;
        while (timer < smoothWeightsToHandTime)
        {
            timer += Time.deltaTime;

            Vector3 liftForward = Quaternion.AngleAxis(lateralAngle, hernandezCenter.up) * hernandezCenter.forward;
            Vector3 liftPerpendicular = Vector3.Cross(liftForward, hernandezCenter.up);

            Vector3 loLiftDir = Quaternion.AngleAxis(minLiftAngle, liftPerpendicular) * liftForward;

            Vector3 targetPosition = hernandezCenter.transform.position + (loLiftDir * liftDist);
            Vector3 lerpedPosition = Vector3.Lerp(originalPosition, targetPosition, timer / smoothWeightsToHandTime);

            Quaternion targetRotation = Quaternion.LookRotation(loLiftDir, Vector3.Cross(loLiftDir, liftPerpendicular));
            Quaternion slerpedRotation = Quaternion.Slerp(originalRotation, targetRotation, timer / smoothWeightsToHandTime);

            heldWeight.transform.position = lerpedPosition;
            heldWeight.transform.rotation = slerpedRotation;

            transform.rotation = slerpedRotation;

            yield return null;
        }

        heldWeight.isKinematic = false;

        mJoint = gameObject.AddComponent<FixedJoint>();
        mJoint.autoConfigureConnectedAnchor = false;
        mJoint.connectedBody = heldWeight;
        mJoint.anchor = Vector3.zero;
        mJoint.connectedAnchor = Vector3.zero;
    }

    /// <summary>
    /// The curve value picks the direction. At 0 it is the low one (-45°), at 1 the high one
    /// (+45°), and at 0.5 it is liftForward itself. Waiting for the fixed step keeps the hand
    /// moving in step with the joint that drags the weight.
    /// </summary>
    private IEnumerator singleLiftSequence()
    {
        float timer = 0f;
        Vector3 originalPosition = heldWeight.position;
        while (timer < liftDuration)
        {
            timer += Time.deltaTime;


            Vector3 liftForward = Quaternion.AngleAxis(lateralAngle, hernandezCenter.up) * hernandezCenter.forward;
            Vector3 liftPerpendicular = Vector3.Cross(liftForward, hernandezCenter.up);

            Vector3 loLiftDir = Quaternion.AngleAxis(minLiftAngle, liftPerpendicular) * liftForward;
            Vector3 hiLiftDir = Quaternion.AngleAxis(maxLiftAngle, liftPerpendicular) * liftForward;

            float liftT = lift.Evaluate(timer / liftDuration);
            Vector3 liftDir = Vector3.Slerp(loLiftDir, hiLiftDir, liftT);

            transform.position = hernandezCenter.transform.position + (liftDir * liftDist);
            transform.rotation = Quaternion.LookRotation(liftDir, Vector3.Cross(liftDir, liftPerpendicular));
            yield return new WaitForFixedUpdate();
        }
    }
}
