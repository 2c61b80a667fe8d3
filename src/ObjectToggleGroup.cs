using UnityEngine;

public class ObjectToggleGroup : MonoBehaviour
{

	public ObjectToggle currentToggled
	{
		get;
		private set;
	}

	[SerializeField]
	private ObjectToggle[] groupToggles;

	public void Start()
	{
		for (int i = 0; i < groupToggles.Length; i++)
		{
			// Each toggle reports to the group, which keeps at most one on.
			groupToggles[i].onToggled += reactToGroupObjectToggled;
		}
	}

	public void ToggleAtIndex(int index)
	{
		if (index >= 0 && index < groupToggles.Length &&
		    groupToggles[index] != null)
		{
			// The toggle's event already sets currentToggled; setting it again here keeps the same
			// value.
			groupToggles[index].Toggle(true);
			currentToggled = groupToggles[index];
		}
		else
		{
			Debug.LogError("Error! Trying to toggle nonexistent index!");
		}
	}

	public void ClearState()
	{
		for (int i = 0; i < groupToggles.Length; i++)
		{
			// Clearing is not player-triggered, so the group allows every toggle to be off.
			groupToggles[i].Toggle(false);
		}
	}

	void reactToGroupObjectToggled(ObjectToggle toggledObj, bool toggleValue, bool playerTriggered)
	{
		//This becomes true. All other toggles must become false to match
		if (toggleValue)
		{
			currentToggled = toggledObj;
			for (int i = 0; i < groupToggles.Length; i++)
			{
				if (groupToggles[i] != toggledObj)
				{
					if (groupToggles[i].toggleState)
					{
						groupToggles[i].Toggle(false);
					}
				}
			}
		}

		//This becomes false. If no other state is true, this one must stay true.
		if (!toggleValue && playerTriggered)
		{
			bool anyStatesAreTrue = false;
			//Change state back to true
			for (int i = 0; i < groupToggles.Length; i++)
			{
				if (groupToggles[i].toggleState)
				{
					anyStatesAreTrue = true;
				}
			}

			if (!anyStatesAreTrue)
			{
				toggledObj.Toggle(true, playerTriggered);
			}
		}
	}
}
