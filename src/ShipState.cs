/// <summary>
/// Stages of the sunset job, in the order JobSunset walks them.
/// </summary>
public enum ShipState { uninitialized, starting, preMonologue1, monologue1, monologue2, crazyMad, completed }
