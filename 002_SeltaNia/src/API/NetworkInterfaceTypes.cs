using System;

namespace SeltaNia.API
{
	/// <summary>
	/// Kinds of network interface PMS.SupportedNICs may return; combine them as flags.
	/// </summary>
	[Flags]
	public enum NetworkInterfaceTypes
	{
		WiredEthernet = 1,
		VirtualEthernet = 2,
		WiFi = 4,
		Vpn = 8,
	}
}
