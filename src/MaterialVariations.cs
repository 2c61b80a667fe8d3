/// <summary>
/// Variants MaterialManager makes of an object's static material.
/// </summary>
public enum MaterialVariations { Static, Ghost, Vacuum }
