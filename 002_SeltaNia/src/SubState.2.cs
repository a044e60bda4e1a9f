using System.ServiceModel;
using System.Xml.Serialization;

/// <summary>
/// An enumeration of values for the subState attribute of a device.
/// </summary>
public enum SubState
{

    /// <summary>
    /// Each lower-case member aliases the capitalised member of the same value, so parsing either
    /// spelling yields an equal value.
    /// </summary>
    AsynchPaused = 0,

    PauseRequested = 1,

    Processing = 2,

    ResponseWaiting = 3,

    asynchPaused = AsynchPaused,

    pauseRequested = PauseRequested,

    processing = Processing,

    responseWaiting = ResponseWaiting,
    
}
