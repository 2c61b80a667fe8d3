/*
 * A two-state switch driven by ObjectButton clicks. PlayerToggle flips the state and marks the
 * change as player-triggered, while Toggle can set any state. Every change raises onToggled and
 * then swaps the MeshFilter's mesh.
 */
using UnityEngine;

[RequireComponent(typeof(ObjectButton))]
public class ObjectToggle : MonoBehaviour
{

	public delegate void ToggleEventHandler(ObjectToggle toggledObject, bool newValue, bool playerTriggered);
	public event ToggleEventHandler onToggled;


	[SerializeField]
	private MeshFilter onMesh;
	[SerializeField]
	private MeshFilter offMesh;

	private ObjectButton mButton;
	private MeshFilter mFilter;

	public bool toggleState
	{
		get;
		private set;
	}

	protected virtual void Awake()
	{
		toggleState = false;
		mFilter = GetComponent<MeshFilter>();
		updateMat();
		mButton = GetComponent<ObjectButton>();
		// Each button click calls PlayerToggle.
		mButton.onClickEvent.AddListener(PlayerToggle);
	}

	public void Toggle()
	{
		Toggle(!toggleState, false);
	}

	public void PlayerToggle()
	{
		Toggle(!toggleState, true);
	}

	public void Toggle(bool newState, bool playerToggled = false)
	{
		// Setting the current value again still raises onToggled.
		toggleState = newState;

		if (onToggled != null)
		{
			onToggled(this, toggleState, playerToggled);
		}

		updateMat();
	}

	private void updateMat()
	{
		if (mFilter != null)
		{
			// When a MeshFilter exists, both onMesh and offMesh must be assigned.
			mFilter.mesh = toggleState ? onMesh.mesh : offMesh.mesh;
		}
	}
}
