/*
 * Byte-wise subnet broadcast and subnet membership for IPv4 or IPv6 addresses, plus an
 * invariant-culture integer check.
 */
using System;
using System.Globalization;
using System.Net;

namespace SeltaNia
{
	internal static class Extensions
	{
		/// <summary>
		/// The directed broadcast address of the subnet: e.g. 192.168.1.17 / 255.255.255.0 gives
		/// 192.168.1.255.
		/// </summary>
		public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask)
		{
			byte[] ip = address.GetAddressBytes();
			byte[] mask = subnetMask.GetAddressBytes();
			if (ip.Length != mask.Length)
			{
				throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
			}

			var broadcast = new byte[ip.Length];
			for (int i = 0; i < ip.Length; i++)
			{
				broadcast[i] = (byte)(ip[i] | (mask[i] ^ 255));
			}
			return new IPAddress(broadcast);
		}

		/// <summary>
		/// True when both addresses lie in the same subnet under the mask.
		/// </summary>
		public static bool IsInSameSubnet(this IPAddress address2, IPAddress address, IPAddress subnetMask)
		{
			byte[] a = address.GetAddressBytes();
			byte[] b = address2.GetAddressBytes();
			byte[] mask = subnetMask.GetAddressBytes();
			// Mixing IPv4 and IPv6 returns false here instead of throwing as GetBroadcastAddress
			// does.
			if (a.Length != mask.Length || b.Length != mask.Length)
			{
				return false;
			}

			for (int i = 0; i < mask.Length; i++)
			{
				if ((a[i] & mask[i]) != (b[i] & mask[i]))
				{
					return false;
				}
			}
			return true;
		}

		public static bool IsInt32(this string value)
		{
			// Surrounding whitespace and a leading sign are allowed; 2147483648 overflows and
			// gives false.
			return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _);
		}
	}
}
