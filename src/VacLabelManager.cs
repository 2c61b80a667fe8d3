/*
 * Each frame, while the manipulator is in vacuum mode, moves and recolours one shared VacLabel to
 * follow the most attractive consumable near the black hole's mouth. Hover touches refresh the
 * target, placement and colours, and a bottom click hides the label. A top click first checks
 * whether the target needs more than the vacuum holds and, if so, shows an insufficient notice for
 * half a second. Outside vacuum mode the label shrinks away. The label's consumable and collider
 * and the black hole's labelOrigin are the state these methods share.
 */
using UnityEngine;

public class VacLabelManager : MonoBehaviour {

    Transform playerTransform;

    public VacLabel label;

    VacLabel workingLabel;

    Vector3 targetPosition;

    Vector3 scaleTarget = Vector3.one;

    public static VacLabelManager instance;

    VVRConsumer blackHoleConsumer;

    bool preHideTimerActive;
    float preHideTimer;
    float preHideTimerDur;

    void Awake()
    {
        playerTransform = EagerMaster.instance.mainCamera.transform;      
        instance = this;
    }

    void Start()
    {
        // Read in Start, which Unity runs after every Awake in the scene.
        blackHoleConsumer = Manipulator.instance.blackHole.vacConsumer;
    }

    Vector3 labelGone = new Vector3(0, 1, 1);

    void Update()
    {

        // Update the label status depending on what tool we are using:
        // Vacuum mode - track to closest consumable

        if(preHideTimerActive)
        {
            //We're about to hide the label
            PositionLabel();
            HideLabel();
        }
        else if (Manipulator.instance.currentManipulatorMode == Manipulator.manipulatorMode.vacuum)
        {
            switch (EagerTouch.currentTouchStatus)
            {
                case EagerTouch.touchStatus.touchTop:
                case EagerTouch.touchStatus.noTouch:
                case EagerTouch.touchStatus.touchBottom:
                    UpdateLabel();
                    break;
                case EagerTouch.touchStatus.clickBottom:
                    HideLabel();
                    break;
                case EagerTouch.touchStatus.clickTop:
                    CheckForInsufficient();
                    HideLabel();
                    break;
                default:
                    break;
            }
        }
        else if(label.gameObject.activeSelf)
        {
            preHideTimerActive = false;
            HideLabel();
        }
        
    }

    void UpdateLabel()
    {
        CheckNearby();
        PositionLabel();
        label.UpdateLabelColors(EagerTouch.currentTouchStatus);
    }

    void StartPreHideTimer(float duration)
    {
        preHideTimerActive = true;
        preHideTimerDur = duration;
        preHideTimer = 0;
    }

    void HideLabel()
    {
        if(preHideTimerActive)
        {
            // Example: a 0.5 s timer at 60 fps, about 0.0167 s per frame, lasts about 30 frames.
            preHideTimer += Time.deltaTime;
            if(preHideTimer > preHideTimerDur)
            {
                preHideTimerActive = false;
            }
            else
            {
                return;
            }
            
        }

        // Once the width is nearly zero, the label is deactivated and its scale left at labelGone,
        // so its next showing grows in from zero width.
        if(label.transform.localScale.x < 0.01f)
        {
            label.consumable = null;
            label.gameObject.SetActive(false);
            label.transform.localScale = labelGone;

            return;
        }

        // Each frame closes 20 × deltaTime of the gap, a third at 60 fps. Width 1 drops below 0.01
        // after about 12 frames while the label drifts to labelOrigin.
        label.transform.localScale = Vector3.Lerp(label.transform.localScale, labelGone, 20 * Time.deltaTime);
        label.transform.position = Vector3.Lerp(label.gameObject.transform.position, labelOrigin, 20 * Time.deltaTime);
        label.SetStemEndPoint(labelOrigin);
    }

    void CheckForInsufficient()
    {
        // The status check keeps the notice from restarting on every frame the click is held.
        if(label.currentLabelStatus != VacLabel.labelStatus.insufficient)
        {
            if(label.consumable != null)
            {
                // Example: total 50 and current 20 leave 30 missing. With vacuumFill 25 the limit
                // is 25.1, so the insufficient notice shows.
                if(label.consumable.totalVacuumValue - label.consumable.currentVacuumValueCapped > EagerMaster.instance.vacuumFill + 0.1f)
                {
                    if (!label.consumable.dontStartNewTransfer)
                    {
                        label.SetLabelStatus(VacLabel.labelStatus.insufficient);
                        label.SetColor(label.upColor);
                        StartPreHideTimer(0.5f);

                        Manipulator.instance.TriggerFillUIMessage("INSUFFICIENT", 3, 4);
                    }
                }
            }
        }
        
    }


    Vector3 labelOrigin;
    Vector3 labelLinePos;

    public void PositionLabel()
    {
        if (label.consumable == null)
        {
            Manipulator.instance.blackHole.labelOrigin = null;
            return;
        }


        label.gameObject.SetActive(true);

        Vector3 closestPoint = label.col.ClosestPointOnBounds(blackHoleConsumer.mouthTransform.position);
        // The target starts 0.25 above that point and 0.15 to the label's left, then moves up to
        // 0.2 toward the camera.
        Vector3 labelTarget = Vector3.MoveTowards(closestPoint + (Vector3.up * 0.25f) + (label.transform.right * -0.15f), Camera.main.transform.position, 0.2f);

        Vector3 meshCenter = label.consumable.gameObject.GetComponentInChildren<MeshRenderer>().bounds.center;

        // ClosestPointOnBounds gives a point on the bounding box, which may lie off the surface.
        // Casting toward the mesh centre finds the collider surface, and a miss falls back to the
        // box point.
        Ray ray = new Ray(closestPoint, meshCenter - closestPoint);
        RaycastHit hit;
        if(label.col.Raycast(ray, out hit, 10f))
        {
            labelOrigin = hit.point;
        }
        else
        {
            labelOrigin = closestPoint;
        }

        Manipulator.instance.blackHole.labelOrigin = labelOrigin;


        // An unconsumable label's backing shrinks to a fifth of its width.
        scaleTarget = (label.unconsumableGO.activeSelf) ? new Vector3(0.2f, 1, 1) : Vector3.one;

        label.transform.position = Vector3.Lerp(label.gameObject.transform.position, labelTarget, 16 * Time.deltaTime);
        label.transform.localScale = Vector3.Lerp(label.transform.localScale, Vector3.one, 20 * Time.deltaTime);
        label.labelBack.transform.localScale = Vector3.Lerp(label.labelBack.transform.localScale, scaleTarget, 20 * Time.deltaTime);

        label.SetStemEndPoint(labelOrigin);


        targetPosition = playerTransform.position;

        label.transform.LookAt(targetPosition);

    }

    VVRConsumable tastiest, consumable;
    Collider[] consumableColliders;
    float lowestSquareToMouth;
    float squareToMouth;
    VacLabel testLabel;
    int cnt;
    Vector3 closestPoint;
    [HideInInspector]
    public Collider closestCol;
    float roundedValue;

    void CheckNearby()
    {
        tastiest = blackHoleConsumer.FindTastiest();

        if (tastiest != null && !tastiest.unconsumable)
        {
            // A label showing insufficient is rebuilt even for the same target, which restores the
            // value display.
            if (label.consumable == null || tastiest != label.consumable || label.currentLabelStatus == VacLabel.labelStatus.insufficient)
            {
                RemakeLabel(tastiest, closestCol);
            }
            else
            {
                //The tastiest object is already the consumable in the label
            }
        }
        else
        {
            if (label.gameObject.activeSelf)
            {
                label.col = null;
                label.consumable = null;

                HideLabel();
            }

        }

    }

    void RemakeLabel(VVRConsumable newConsumable, Collider newCol)
    {
        label.consumable = newConsumable;
        label.col = newCol;

        if (newConsumable.unconsumable)
        {
            label.SetLabelStatus(VacLabel.labelStatus.unconsumable);
        }
        else if (newConsumable.currentVacuumValueCapped < 0.01f)
        {
            label.SetLabelStatus(VacLabel.labelStatus.fillValue);
        }
        else if (newConsumable.currentVacuumValueCapped == newConsumable.totalVacuumValue)
        {
            label.SetLabelStatus(VacLabel.labelStatus.consumeValue);
        }
        else
        {
            label.SetLabelStatus(VacLabel.labelStatus.fillOrConsume);
        }

        // Forced because the touch may be unchanged while the status has just changed.
        label.UpdateLabelColors(EagerTouch.currentTouchStatus, true);
        if(!label.gameObject.activeSelf)
        {
            // A hidden label is snapped to 0.2 above the collider's nearest bounds point, so it
            // does not glide in from its last position.
            closestPoint = label.col.ClosestPointOnBounds(blackHoleConsumer.mouthTransform.position);
            label.gameObject.transform.position = closestPoint + Vector3.up * 0.2f;
        }
        label.gameObject.SetActive(true);
    }

}
