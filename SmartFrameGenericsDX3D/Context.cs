using Microsoft.DirectX.DirectSound;

/// <summary>   Values that represent DirectXTimer.   </summary>
public enum DirectXTimer
{
#pragma warning disable 1591
    Reset,
    Start,
    Stop,
    Advance,
    GetAbsoluteTime,
    GetApplicationTime,
    GetElapsedTime
#pragma warning restore 1591
}

/// <summary>   Values that represent VertexProcessingType.   </summary>
public enum VertexProcessingType
{
    /// <summary>   An enum constant representing the software option.   </summary>
    Software,

    /// <summary>   An enum constant representing the mixed option.   </summary>
    Mixed,

    /// <summary>   An enum constant representing the hardware option.   </summary>
    Hardware,

    /// <summary>   An enum constant representing the pure hardware option.   </summary>
    PureHardware
}
