using Edelweiss.Coroutine;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Object that can act as a rotary(not linear) switch with discrete settings
/// Useful for switch-style level loaders and UI control shit
/// </summary>
public class EnumSwitchObject : ObjectBase
{
    [SerializeField]
    float startAngle =  0f, //The number of degrees to the lower bound of the amount the switch will arc around 
    endAngle = 90f; //The number of degrees to the upper bound of the amount the switch will actk around 

    [SerializeField]
    string[] options = new string[]{"Option 1", "Option 2", "Option 3"}; //A list of the per-option text labels to present alongside the switch

    [SerializeField]
    TextMesh labelPrototype; //A per-option label prefab

    [SerializeField] float labelRadius = 0.5f; //How far away from the center of the switch off its object's transform this switch contains its labels
    Dictionary<float, TextMesh> anglesToOptions; //A map between an angle (radians) and its corresponding label text

    [SerializeField]
    HingeJoint switchJoint; //The actual joint object that provides the 'handle' of the switch

    [SerializeField] Color unlitColor = Color.white; //Color of the text labels when not selected
    [SerializeField] Color litColor = Color.red; //Color of the text label when selected and the switch is at its setting

    System.Type enumType; //The type of the enum this switch is supposed to represent
    public delegate void OnSelectionChangedHandler(); //A type for handling a change in this switch's state
    public event OnSelectionChangedHandler onSelectionChanged; //An event for handling a change in this switch's state

    public int currentIndex = -1;
    Vector3 startRight; //Right Vector of this switch recorded as it's initialized
    Quaternion controllerTwistComparision; //A quaternion representing the last non-neglible amount of clockwise/counterclockwise twisting
         

    private void OnDrawGizmos()
    {
        Vector3 startPos = Quaternion.AngleAxis(startAngle, transform.forward) * transform.right;
        Vector3 endPos = Quaternion.AngleAxis(endAngle, transform.forward) * transform.right;
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(transform.position, transform.position + (startPos * labelRadius));
        Gizmos.DrawSphere(transform.position + (startPos * labelRadius), 0.05f);
        Gizmos.color = Color.magenta;
        Gizmos.DrawLine(transform.position, transform.position + (endPos * labelRadius));
        Gizmos.DrawSphere(transform.position + (endPos * labelRadius), 0.05f);
    }


    /// <summary>
    /// startRight must be captured and the labels built before the first selection, since
    /// setSelectedOption reads anglesToOptions.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        startRight = transform.right;
        setUpOptions();
        // An index set in the inspector is selected; the -1 default falls back to option 0.
        if (currentIndex == -1)
        {
            setSelectedOption(0);
        }
        else
        {
            setSelectedOption(currentIndex);
        }
    }

    private void setUpOptions()
    {
        anglesToOptions = new Dictionary<float, TextMesh>();
        // Span of the arc in radians. With startAngle 0 and endAngle 90, a is less than b, so the
        // result is (0 - pi/2) % 2pi = -pi/2.
        float startEndAngle = clockwiseDeltaAngle((Mathf.PI/180f)*startAngle, (Mathf.PI/180f) * endAngle);
        for (int i = 0; i < options.Length; i++)
        {
            // Labels are parented to the switch's parent, not the switch, so they stay put while
            // the hinge turns the handle.
            TextMesh optionLabel = GameObject.Instantiate(labelPrototype.gameObject).GetComponent<TextMesh>();
            optionLabel.transform.parent = transform.parent;
            optionLabel.text = options[i];
            optionLabel.name = "Option " + i + ": " + optionLabel.text;

            //yada yada calcs for how far around we are, sin = y, cos = x 
            float ang;
            // Options are spread evenly from startAngle across the span. With three options and
            // the 0..90 setup, i = 1 gives 0 + (-pi/2)(1/2) = -pi/4.
            if (options.Length > 1)
                ang = (Mathf.PI / 180f) * startAngle + startEndAngle * ((float)i / (options.Length - 1));
            else
                ang = (Mathf.PI / 180f) * startAngle;
            Vector3 normalizedOffset = (transform.right * Mathf.Cos(ang) + transform.up * Mathf.Sin(ang)).normalized;
            Vector3 offsetPos = labelRadius * normalizedOffset;

            optionLabel.transform.position = transform.position + offsetPos;
                
            optionLabel.transform.rotation = transform.rotation;
            // The anchor makes the text grow away from the centre whatever side of the dial the
            // label is on.
            optionLabel.anchor = getTextAnchorByAngle(ang);
   
            // The float angle is the dictionary key, so two options on the same angle would throw
            // on Add.
            anglesToOptions.Add(ang, optionLabel);
        }
        // The prototype is hidden once it has been cloned; the clones stay active.
        labelPrototype.gameObject.SetActive(false);
    }

    /// <summary>
    /// There's a better way of doing this, but over a 4 hour planning session we decided to commit to using 
    /// eight directions rather than four, and sin and cos by themselves can only really ensure four per pass (plus or minus)
    /// </summary>
    /// <param name="ang"></param>
    /// <returns></returns>
    private TextAnchor getTextAnchorByAngle(float ang)
    {
        float emInAng = Mathf.Sin(ang), emCosAng = Mathf.Cos(ang);

        // Sine splits the circle into top, middle and bottom bands at plus or minus 0.33, and
        // cosine picks the left or right side, which gives eight anchors.
        if (emInAng >= 0.33)
        {
            if(emCosAng >= 0f)
            {
                return TextAnchor.LowerLeft;
            } else {
                return TextAnchor.LowerRight;
            }
        } else if(emInAng < 0.33 && emInAng > -0.33)
        {
            if(emCosAng >= 0f)
            {
                return TextAnchor.MiddleLeft;
            } else
            {
                return TextAnchor.MiddleRight;
            }
        } else
        {
            if (emCosAng >= 0f)
            {
                return TextAnchor.UpperLeft;
            }
            else
            {
                return TextAnchor.UpperRight;
            }
        }

    }

    public override void GrabInitialize()
    {
        base.GrabInitialize();
        // The twist baseline is taken when the grab starts, so only rotation made during the grab
        // counts.
        controllerTwistComparision = GvrController.Orientation;
    }



    /// <summary>
    /// Rotates the switch based upon player input + enums!
    /// </summary>
    public override void GrabUpdate()
    {
        base.GrabUpdate();

        //Determine how far away from being subject to a next or previous toggle we have to be
        float min = Mathf.Abs(this.clockwiseDeltaAngle((Mathf.PI / 180f) * startAngle, (Mathf.PI / 180f) * endAngle) / (options.Length - 1));

        Vector3 previousOrientationStableHandle = controllerTwistComparision * Vector3.right;
        Vector3 currentOrientationStableHandle = GvrController.Orientation * Vector3.right;
        Vector3 forwardPOVHandle = GvrController.Orientation * Vector3.forward.normalized;
        // The angle between the old and new controller right vectors. The dot product is not
        // clamped before Acos.
        float radians = Mathf.Acos(Vector3.Dot(previousOrientationStableHandle, currentOrientationStableHandle));

        // The sign of the cross product projected on the controller's forward axis gives the twist
        // direction; negating it makes clockwise positive.
        radians = -Mathf.Sign(Vector3.Dot(forwardPOVHandle, Vector3.Cross(previousOrientationStableHandle, currentOrientationStableHandle))) * radians;
        
        
        // At most one step is taken per frame, and setSelectedOption resets the baseline, so a
        // larger twist moves the selection over several frames.
        if ( radians > min)
        {
            setSelectedOption(currentIndex + 1);
        } else if(radians < -min)
        {
            setSelectedOption(currentIndex - 1);
        }
    }

    /// <summary>
    /// Sets the switch to a specific index to a switch
    /// </summary>
    /// <param name="index"></param>
    private void setSelectedOption(int index)
    {
        // Indices outside the option range are ignored and leave the state, colours and the event
        // unchanged.
        if(index < 0 || index >= options.Length) //Just in case while testing something is out of bounds!
        {
            return;
        }
        int previousIndex = currentIndex;
        currentIndex = index;

        // Rebasing the twist reference means the next step needs another full min of rotation.
        controllerTwistComparision = GvrController.Orientation;

        float[] thetas = new float[options.Length];
        // This relies on Keys coming back in insertion order, so that thetas[i] lines up with
        // options[i].
        anglesToOptions.Keys.CopyTo(thetas, 0);

        for(int i = 0; i < thetas.Length; i++)
        {
            anglesToOptions[thetas[i]].color = unlitColor;
        }

        anglesToOptions[thetas[index]].color = litColor;


        JointSpring refSpring = switchJoint.spring;
        float tPos = thetas[index] * (180f / Mathf.PI); 
        // Wraps the target into the hinge spring's range at or below 180. For example, 270 becomes
        // -90.
        for(;tPos > 180; tPos -= 360)
        {
        }
        refSpring.targetPosition = tPos;
              
        switchJoint.spring = refSpring;
        
        // The event fires only on a real change, so re-selecting the current index stays silent.
        if(previousIndex != index && onSelectionChanged != null)
        {
            onSelectionChanged();
        }

    }

    /// <summary>
    /// A less random way of doing things
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    private float clockwiseDeltaAngle(float a, float b)
    {
        if(a < b)
        {
            // Clockwise (negative) by the size of the arc, as in the branch below; the label
            // spread and step size are both built on this value.
            float diff = (a - b) % (Mathf.PI * 2f);
            return diff;
        } else
        {
            float delta = -1*((a - b) % (Mathf.PI*2f));
            return delta;
        }
    }

    /// <summary>
    /// Overwrite the index based on an outside script (such as a deserializer, or from the inspector script)
    /// </summary>
    /// <param name="newIndex">The proposed new index of the switch. Based on the number of options this switch has.</param>
    public void OverwriteIndex(int newIndex)
    {
        // Clamping, where the private setter ignores, lets outside callers force an edge option.
        setSelectedOption(Mathf.Clamp(newIndex, 0, options.Length - 1));
    }
}
