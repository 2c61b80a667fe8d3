/// <summary>
/// What an object is made of, for its impact sound. The value indexes ImpactSoundPool.audioEvents,
/// so that array keeps the enum's order; none makes no sound.
/// </summary>
public enum ObjectSoundType { none }
