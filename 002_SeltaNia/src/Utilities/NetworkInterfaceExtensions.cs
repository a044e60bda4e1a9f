using System;
using System.IO;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace Utilities
{
	public static class NetworkInterfaceExtensions
	{
		/// <summary>
		/// True when the NIC is a hardware adapter (it has a connector), false for a software one
		/// (virtual switch, VPN, tunnel, veth). Windows: the adapter's PnP instance is not
		/// enumerated under ROOT\; elsewhere: /sys/class/net/NAME/device exists.
		/// </summary>
		public static bool ConnectorPresent(this NetworkInterface nic)
		{
			if (nic == null)
			{
				throw new ArgumentNullException(nameof(nic));
			}

			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				return Directory.Exists(Path.Combine("/sys/class/net", nic.Id, "device"));
			}

			using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" + nic.Id + @"\Connection"))
			{
				var pnp = key?.GetValue("PnPInstanceId") as string;
				return pnp != null && pnp.StartsWith(@"ROOT\", StringComparison.OrdinalIgnoreCase) == false;
			}
		}
	}
}
