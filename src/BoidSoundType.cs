/// <summary>
/// Sounds BoidSoundPool plays for a boid; music goes to the layered music emitters.
/// </summary>
public enum BoidSoundType { flying, consuming, on, off, music }
