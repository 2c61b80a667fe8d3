/// <summary>
/// Stages of the HR murder ending, in the order HRMurder walks them.
/// </summary>
public enum HRMurderState { intro, holeOpen, outside, chazDoneTalking }
