namespace SeltaNia
{
	/// <summary>
	/// Life cycle of a SiLADevice object on this side.
	/// </summary>
	public enum DeviceState
	{
		Created,
		ResetInvoked,
		StandstillError,
		Disposed,
	}

	/// <summary>
	/// Return codes as plain numbers, for comparison with SiLAReturnValue.ReturnCode.
	/// </summary>
	internal static class ReturnCode
	{
		public const int Success = (int)SiLAReturnCode.Success;
	}
}
