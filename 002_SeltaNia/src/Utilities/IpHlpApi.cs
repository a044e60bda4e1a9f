using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using SeltaNia;

namespace Utilities
{
	/// <summary>
	/// The host's ARP lookup: Windows asks the IP helper (SendARP); elsewhere the same answer
	/// comes from the neighbour table /proc/net/arp, after a datagram to the address has made the
	/// kernel resolve it. This machine's own addresses (loopback included) answer with the MAC
	/// of their own NIC.
	/// </summary>
	public static class IpHlpApi
	{
		[DllImport("iphlpapi.dll", ExactSpelling = true)]
		static extern int SendARP(uint destIp, uint srcIp, byte[] macAddr, ref uint macAddrLen);

		const int ResolveTimeout = 3000;

		/// <summary>
		/// True with the MAC ("00-11-22-33-44-55") when the address answers ARP; false with the
		/// reason otherwise.
		/// </summary>
		public static bool SendARP(IPAddress ip, out string macAddress)
		{
			if (ip == null)
			{
				throw new ArgumentNullException(nameof(ip));
			}
			if (ip.AddressFamily != AddressFamily.InterNetwork)
			{
				throw new ArgumentException("Only IPv4 is supported.", nameof(ip));
			}

			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				var mac = new byte[6];
				uint len = (uint)mac.Length;
				int error = SendARP(BitConverter.ToUInt32(ip.GetAddressBytes(), 0), 0, mac, ref len);
				if (error != 0)
				{
					macAddress = new Win32Exception(error).Message;
					return false;
				}
				macAddress = BitConverter.ToString(mac, 0, (int)len);
				return true;
			}

			var nics = NetworkInterface.GetAllNetworkInterfaces();
			foreach (var nic in nics)
			{
				foreach (var address in nic.GetIPProperties().UnicastAddresses)
				{
					if (address.Address.Equals(ip) || (IPAddress.IsLoopback(ip) && nic.NetworkInterfaceType == NetworkInterfaceType.Loopback))
					{
						var bytes = nic.GetPhysicalAddress().GetAddressBytes();
						macAddress = BitConverter.ToString(bytes.Length == 0 ? new byte[6] : bytes);
						return true;
					}
				}
			}

			if (IPAddress.IsLoopback(ip))
			{
				macAddress = "00-00-00-00-00-00";
				return true;
			}

			// ARP reaches only the local segments.
			var onLink = nics.Where(x => x.OperationalStatus == OperationalStatus.Up || x.OperationalStatus == OperationalStatus.Unknown)
				.SelectMany(x => x.GetIPProperties().UnicastAddresses)
				.Any(x => x.Address.AddressFamily == AddressFamily.InterNetwork && x.IPv4Mask != null && ip.IsInSameSubnet(x.Address, x.IPv4Mask));
			if (onLink == false)
			{
				macAddress = "No local network interface reaches " + ip + ".";
				return false;
			}

			if (ReadNeighbour(ip, out macAddress))
			{
				return true;
			}

			using (var udp = new UdpClient(AddressFamily.InterNetwork))
			{
				try
				{
					// Port 9 (discard): the datagram only makes the kernel resolve the address.
					udp.Send(new byte[1], 1, new IPEndPoint(ip, 9));
				}
				catch (SocketException e)
				{
					macAddress = e.Message;
					return false;
				}
			}

			for (int waited = 0; waited < ResolveTimeout; waited += 100)
			{
				Thread.Sleep(100);
				if (ReadNeighbour(ip, out macAddress))
				{
					return true;
				}
			}

			macAddress = "No ARP reply from " + ip + ".";
			return false;
		}

		/// <summary>
		/// Looks the address up in /proc/net/arp ("IP HW-type Flags HW-address Mask Device");
		/// only complete entries (flag 0x2) count.
		/// </summary>
		static bool ReadNeighbour(IPAddress ip, out string macAddress)
		{
			macAddress = null;
			if (File.Exists("/proc/net/arp") == false)
			{
				return false;
			}

			foreach (var line in File.ReadAllLines("/proc/net/arp").Skip(1))
			{
				var columns = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (columns.Length < 4 || columns[0] != ip.ToString())
				{
					continue;
				}

				if ((Convert.ToInt32(columns[2], 16) & 0x2) != 0 && columns[3] != "00:00:00:00:00:00")
				{
					macAddress = columns[3].Replace(':', '-').ToUpperInvariant();
					return true;
				}
			}
			return false;
		}
	}
}
