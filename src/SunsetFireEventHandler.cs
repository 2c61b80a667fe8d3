/// <summary>
/// Raised by SunsetCombustable when it catches fire.
/// </summary>
public delegate void SunsetFireEventHandler();
