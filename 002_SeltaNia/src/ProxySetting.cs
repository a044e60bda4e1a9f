namespace SeltaNia {
	/// <summary>
	/// Determines which proxy setting should be tried when accessing the devices services.
	/// </summary>
	public enum ProxySetting {
		/// <summary>
		/// No proxy setting.
		/// </summary>
		None,

		/// <summary>
		/// Use the system default setting.
		/// </summary>
		SystemDefault,

		/// <summary>
		/// Use a custom proxy setting.
		/// </summary>
		Custom,
	}
}
