/*
 * Lists numeric return codes as an enum with explicit values: four negative members, then codes 1
 * through 13.
 */
namespace SeltaNia
{
    /// <summary>
    /// No member equals 0, so a default or uninitialized value of this enum matches no named code.
    /// </summary>
    public enum SiLAReturnCodes
    {
        InvalidReturnCode = -4,
        PreDefinedDeviceManufacturer = -3,
        PreDefinedCommon = -2,
        PreDefinedMandatory = -1,
        Success = 1,
        AsynchronousCommandAccepted = 2,
        AsynchronousCommandHasFinished = 3,
        DeviceIsBusyDueToOtherCommandExecution = 4,
        ErrorOnLockId = 5,
        ErrorOnRequestId = 6,
        ErrorOnDeviceId = 7,
        ErrorOnCertificateCheck = 8,
        CommandIsNotAllowedInThisState = 9,
        ErrorInDataSentToEventReceiver = 10,
        InvalidCommandParameter = 11,
        FinishedWithWarning = 12,
        CommandUnexecutedDequeuedDueToErrorInPreviousCommandExecution = 13
    }
}
