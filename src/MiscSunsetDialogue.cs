/// <summary>
/// Index into SunsetDialogue.miscDialogue. JobSunset also plays entries 2 and 8 by number (the
/// lines for grabbing too many things), so those slots are left out here.
/// </summary>
public enum MiscSunsetDialogue
{
	aboutTheSun = 0,
	aboutTheWater = 1,
	restoreOrbitThoughts = 3,
	startFire = 4,
	teleportedOnce = 5
}
