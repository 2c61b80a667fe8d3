using UnityEngine;

/** 
 *  Attach this to a ObjectButton that has a "reviewTile" tag.  This is the script for one tile that is flippable
 *  and lerpable (with rigidbodies disabled)  that spins in place.
 *  
 *  Note:  This is an odd setup where each question mark is its own button, rather than one button triggering
 *         all question marks.  This creates some idiosyncracies that have to be handled elsewhere.
 */
public class ReviewTile : MonoBehaviour
{
	/// <summary>
	/// questionMark and aiMesh are toggled as opposites, so exactly one of them is visible at a
	/// time.
	/// </summary>
	[SerializeField] public Transform questionMark;
    [SerializeField] public Transform aiMesh;
    private ObjectButton mButton;
    private int tileIndex;

    public delegate void ButtonClickedHandler(int index);
    private event ButtonClickedHandler onButtonClickedEvent;

    // Use this for initialization
    void Start()
    {
        mButton = GetComponent<ObjectButton>();
        mButton.onClickEvent.AddListener(HandleOnClicked);
    }

    public void SetUnlocked(bool unlocked)
    {
        if (unlocked)
        {
            questionMark.gameObject.SetActive(true);
            aiMesh.gameObject.SetActive(false);
        }
        else
        {
            questionMark.gameObject.SetActive(false);
            aiMesh.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Setting the handler replaces any previous one rather than adding to it. tileIndex is what
    /// the handler receives on each click.
    /// </summary>
    public void HookUpToReviewSystem(int index, ButtonClickedHandler buttonClickEventIn)
    {
        tileIndex = index;
        onButtonClickedEvent = buttonClickEventIn;
    }

    void Update()
    {
        aiMesh.Rotate(Vector3.up, Time.deltaTime * 50f );   // This looks cooler than LookAt.
    }

    /// <summary>
    /// The handler runs only after HookUpToReviewSystem has been called. Clicks before that are
    /// ignored.
    /// </summary>
    public void HandleOnClicked()
    {
        if (onButtonClickedEvent != null)
        {
            onButtonClickedEvent(tileIndex);
        }
    }
}
