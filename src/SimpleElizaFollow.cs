/*
 * Turns the object toward the main camera's transform while lookEnabled is true. ReevaluateTarget,
 * run on Start and after each teleport, decides whether the target lies within sideEyeAngleMax of
 * the current facing; if so only eyeTarget shifts sideways and the body keeps its yaw, otherwise
 * the body eases round. Each Update computes the full facing with LookAt plus extraTurn, then
 * overrides its yaw.
 */
using UnityEngine;

public class SimpleElizaFollow : MonoBehaviour
{
    private Vector3 lookPosition;
    private Vector3 lookRotation;
    private float lookStartY;
    private Transform _lookTarget;
    public Vector3 extraTurn = new Vector3(0, 180, 0);
    public Transform lookTarget
    {
        get { return _lookTarget; }
    }
    public bool lookEnabled;
    public float sideEyeAngleMax = 45.0f;
    public float sideEyeXRange = 0.2f;
    public float lookEasing = 0.1f;
    public float slowLookEasing = 0.04f;
    public float eyeEasing = 0.5f;

    public GameObject eyeTarget;
    private Vector3 eyeStartPosition;
    private Vector3 eyeLookPosition;
    private float eyeXOffset;
    private Vector3 savedTargetPosition;
    private bool doEyeLookOnly;

    private void Start()
    {
        eyeStartPosition = eyeTarget.transform.localPosition;
        ReevaluateTarget();
    }

    private void OnEnable()
    {
        Teleporter.OnFinishTeleportEvent += playerTeleported;
    }

    private void OnDisable()
    {
        Teleporter.OnFinishTeleportEvent -= playerTeleported;
    }

    private void Update()
    {
        if (lookEnabled)
        {
            // The target is flattened to this object's height so LookAt yields a level facing;
            // lookStartY is read first so the starting yaw survives the LookAt.
            lookPosition = _lookTarget.position;
            lookPosition.y = transform.position.y;
            lookStartY = transform.rotation.eulerAngles.y;
            transform.LookAt(lookPosition);
            transform.Rotate(extraTurn);
            lookRotation = transform.rotation.eulerAngles;
            eyeLookPosition = eyeStartPosition;
            
            //If the target is only slightly to the side, move the eyes instead of turning
            if (doEyeLookOnly)
            {
                // Unwrapping keeps the yaw gap under 180°: starting at 350° with the target at
                // 10°, lookStartY becomes -10, giving 20° instead of 340°.
                if (lookStartY - lookRotation.y > 180.0f)
                {
                    lookStartY -= 360.0f;
                }
                else if (lookRotation.y - lookStartY > 180.0f)
                {
                    lookStartY += 360.0f;
                }
                // The offset scales with the angle and is eased: at 22.5° of a 45° maximum with
                // range 0.2 the goal is 0.1, and eyeEasing 0.5 covers half the remaining gap each
                // frame.
                eyeXOffset = (1 - eyeEasing) * eyeXOffset + eyeEasing * (Mathf.Abs(lookRotation.y - lookStartY) / sideEyeAngleMax * sideEyeXRange);
                if (eyeXOffset > sideEyeXRange)
                    eyeXOffset = sideEyeXRange;
                if (eyeXOffset < -sideEyeXRange)
                    eyeXOffset = -sideEyeXRange;
            }
            else
            {
                eyeXOffset = 0;
            }

            // The side comes from this comparison, since the offset itself is never negative.
            if (lookRotation.y > lookStartY)
            {
                eyeLookPosition.x -= eyeXOffset;
            }
            else
            {
                eyeLookPosition.x += eyeXOffset;
            }
            eyeTarget.transform.localPosition = eyeLookPosition;

            //Keep the body still for eye-only looks, otherwise turn slowly towards the target
            if (doEyeLookOnly)
            {
                lookRotation.y = lookStartY;
            }
            else
            {
                if (lookStartY - lookRotation.y > 180.0f)
                {
                    lookStartY -= 360.0f;
                }
                else if (lookRotation.y - lookStartY > 180.0f)
                {
                    lookStartY += 360.0f;
                }
                // Each frame closes slowLookEasing of the remaining gap; at 0.04 a 90° gap shrinks
                // by 3.6° in the first frame, a per-frame rate rather than per second.
                lookRotation.y = (1 - slowLookEasing) * lookStartY + slowLookEasing * lookRotation.y;
            }


            transform.rotation = Quaternion.Euler(lookRotation);
        }
    }

    private void playerTeleported(Vector3 startpos, Vector3 endpos)
    {
        ReevaluateTarget();
    }

    /// <summary>
    /// doEyeLookOnly is decided only here, with DeltaAngle handling the wrap, so a target that
    /// later moves farther round still moves only the eyes, clamped to sideEyeXRange.
    /// </summary>
    public void ReevaluateTarget(bool doAnyway = false)
    {
        if (_lookTarget == null) {
            _lookTarget = Camera.main.transform;
        }
        lookPosition = _lookTarget.position;
        lookPosition.y = transform.position.y;

        lookStartY = transform.rotation.eulerAngles.y;
        transform.LookAt(lookPosition);
        transform.Rotate(extraTurn);
        lookRotation = transform.rotation.eulerAngles;

        if (Mathf.Abs(Mathf.DeltaAngle(lookStartY, lookRotation.y)) < sideEyeAngleMax)
            doEyeLookOnly = true;
        else
        {
            doEyeLookOnly = false;

            if (lookStartY - lookRotation.y > 180.0f)
            {
                lookStartY -= 360.0f;
            }
            else if (lookRotation.y - lookStartY > 180.0f)
            {
                lookStartY += 360.0f;
            }
        }

        savedTargetPosition = _lookTarget.position;
        // The computed rotation only measures the angle; the yaw is put back where it started so
        // Update turns from there.
        lookRotation.y = lookStartY;
        transform.rotation = Quaternion.Euler(lookRotation);
    }
}
