/// <summary>
/// How a dialogue line takes interruptions (see DialoguePlaybackInstance.TryInterruptClip).
/// None marks lines that feedback lines never cut into; TryInterruptClip refuses them too.
/// </summary>
public enum Interruptability
{
	uninterruptable,         // Can not be interrupted.
	limitedInterruptions,    // Can be interrupted once.
	unlimitedInterruptions,  // Can always be interrupted.
	None
}
