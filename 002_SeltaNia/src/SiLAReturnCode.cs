namespace SeltaNia {
	/// <summary>
	/// These are the different return codes the arising commands tied to the <c>MandatoryCommands</c> can return.
	/// <para>Most of these are defined in the SiLA specification, but some are added for additional purposes, the last ones are PMS/device specific.</para>
	/// <para>When returning a success code, the number written in the example return code in the Specs needs to be added.</para>
	/// </summary>
	public enum SiLAReturnCode {
		/// <summary>
		/// Negative members lie outside the protocol's own numbering and mark internal or
		/// predefined code groups.
		/// </summary>
		InvalidReturnCode = -4,

		PreDefinedDeviceManufacturer = -3,
		/// <summary>
		/// <para>Use an internal return code, with internal number <c>-2</c>.</para>
		/// For normal usages, use the <c>Other</c> PMS/device-specific code.
		/// </summary>
		PreDefinedCommon = -2,
		PreDefinedMandatory = -1,

		/// <summary>
		/// Protocol codes run from 1 to 13 with no zero, so default(SiLAReturnCode) matches no
		/// named member.
		/// </summary>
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
		CommandUnexecutedDequeuedDueToErrorInPreviousCommandExecution = 13,
	}
}
