/// <summary>
/// An enumeration of values for the state attribute of a device.
/// </summary>
public enum State
{

    /// <summary>
    /// Both casings share one numeric value, so comparisons and switches treat Startup and startup
    /// as the same state; Enum.ToString returns only one of the two names.
    /// </summary>
    Startup = 0,

    Resetting = 1,

    Standby = 2,

    Initializing = 3,

    Idle = 4,

    Busy = 5,

    Paused = 6,

    ErrorHandling = 7,

    InError = 8,

    startup = Startup,

    resetting = Resetting,

    standby = Standby,

    initializing = Initializing,

    idle = Idle,

    busy = Busy,

    paused = Paused,

    errorHandling = ErrorHandling,

    inError = InError,
}
