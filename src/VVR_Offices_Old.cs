/*
 * Scene manager subclass that adds no behavior of its own to SceneBehaviorManager.
 */
using UnityEngine;

public class VVR_Offices_Old : SceneBehaviorManager
{
}
