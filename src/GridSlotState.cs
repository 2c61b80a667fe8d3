/// <summary>
/// Active is the first member, so its value is 0 and any unset field defaults to it.
/// </summary>
public enum GridSlotState { active, inactive }
