// Stand-in for the ODTC SiLA device, for tests and tries: UDP discovery (finder replies on 4711, announcements on 4242).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SilaDeviceStub
{
	/// <summary>The two datagrams the device sends, built from its settings.</summary>
	public static class Packages
	{
		public const int FinderPort = 4711;
		public const int AnnouncePort = 4242;
		public const int AnnounceSourcePort = 49152;

		/// <summary>
		/// The 134-byte finder reply (SeltaNia BPackage): preamble 16, name 16, build 16, firmware 32,
		/// article number (uint32, little endian), SOAP port (uint16, little endian), other 24,
		/// DHCP 2 (second byte), mask, gateway, DNS1, DNS2 (4 each), MAC 6.
		/// </summary>
		public static byte[] BPackage(DeviceSettings s)
		{
			byte[] p = new byte[134];
			Ascii(p, 16, 16, s.Name);
			Ascii(p, 32, 16, s.Build);
			Ascii(p, 48, 32, s.Firmware);
			BitConverter.GetBytes(s.ArticleNumber).CopyTo(p, 80);
			BitConverter.GetBytes((ushort)s.Port).CopyTo(p, 84);
			p[111] = (byte)(s.Dhcp ? 1 : 0);
			IPAddress.Parse(s.Mask).GetAddressBytes().CopyTo(p, 112);
			IPAddress.Parse(s.Gateway).GetAddressBytes().CopyTo(p, 116);
			IPAddress.Parse(s.Dns1).GetAddressBytes().CopyTo(p, 120);
			IPAddress.Parse(s.Dns2).GetAddressBytes().CopyTo(p, 124);
			Mac(s).CopyTo(p, 128);
			return p;
		}

		/// <summary>The 198-byte UDP 4242 announcement: name ASCII at 128 (64 bytes), MAC at 192.</summary>
		public static byte[] Announcement(DeviceSettings s)
		{
			byte[] p = new byte[198];
			Ascii(p, 128, 64, s.Name);
			Mac(s).CopyTo(p, 192);
			return p;
		}

		private static byte[] Mac(DeviceSettings s)
		{
			return PhysicalAddress.Parse(s.Mac.Replace(':', '-').ToUpperInvariant()).GetAddressBytes();
		}

		/// <summary>ASCII text, cut to leave room for the terminating zero.</summary>
		private static void Ascii(byte[] p, int offset, int size, string text)
		{
			byte[] b = Encoding.ASCII.GetBytes(text ?? "");
			Array.Copy(b, 0, p, offset, Math.Min(b.Length, size - 1));
		}

		internal static IPAddress SubnetBroadcast(IPAddress ip, IPAddress mask)
		{
			byte[] a = ip.GetAddressBytes();
			byte[] m = mask.GetAddressBytes();
			for (int i = 0; i < 4; i++)
			{
				a[i] = (byte)(a[i] | ~m[i]);
			}
			return new IPAddress(a);
		}
	}

	/// <summary>
	/// Answers SiLA finder requests on UDP 4711 of the device's finder address:
	/// "SiLA_Finder_Request" by unicast to the sender, "SiLA_Finder_Request_SBc" by the subnet
	/// broadcast of that address, "SiLA_Finder_Request_Bc" by broadcast (255.255.255.255; on a
	/// loopback address the loopback subnet broadcast), each to the sender's port.
	/// Broadcast requests are heard on the subnet broadcast address and, off loopback, on
	/// 255.255.255.255 (Linux hands broadcasts only to sockets bound to them or to any).
	/// Each reply is sent FinderDelayMilliseconds after its request.
	/// </summary>
	internal sealed class FinderResponder : IDisposable
	{
		private readonly DeviceSettings _settings;
		private readonly IPAddress _ip;
		private readonly IPAddress _subnetBroadcast;
		private readonly UdpClient _unicast;
		private readonly List<UdpClient> _sockets = new List<UdpClient>();

		internal FinderResponder(DeviceSettings settings)
		{
			_settings = settings;
			_ip = IPAddress.Parse(settings.FinderIp);
			_subnetBroadcast = Packages.SubnetBroadcast(_ip, IPAddress.Parse(settings.Mask));
			_unicast = Bind(_ip);
			_unicast.EnableBroadcast = true;
			Bind(_subnetBroadcast);
			if (!IPAddress.IsLoopback(_ip))
			{
				Bind(IPAddress.Broadcast);
			}
		}

		private UdpClient Bind(IPAddress address)
		{
			UdpClient c = new UdpClient();
			c.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			c.Client.Bind(new IPEndPoint(address, Packages.FinderPort));
			_sockets.Add(c);
			new Thread(() => Listen(c)) { IsBackground = true, Name = "SilaDevice finder " + address }.Start();
			return c;
		}

		private void Listen(UdpClient c)
		{
			while (true)
			{
				IPEndPoint sender = null;
				byte[] request;
				try
				{
					request = c.Receive(ref sender);
				}
				catch (SocketException)
				{
					continue;
				}
				catch (ObjectDisposedException)
				{
					return;
				}

				IPEndPoint to;
				switch (Encoding.ASCII.GetString(request).TrimEnd('\0'))
				{
					case "SiLA_Finder_Request":
						to = sender;
						break;
					case "SiLA_Finder_Request_SBc":
						to = new IPEndPoint(_subnetBroadcast, sender.Port);
						break;
					case "SiLA_Finder_Request_Bc":
						to = new IPEndPoint(IPAddress.IsLoopback(_ip) ? _subnetBroadcast : IPAddress.Broadcast, sender.Port);
						break;
					default:
						continue;
				}

				byte[] reply = Packages.BPackage(_settings);
				Thread.Sleep(_settings.FinderDelayMilliseconds);
				try
				{
					_unicast.Send(reply, reply.Length, to);
				}
				catch (Exception)
				{
					// unreachable sender: nothing to do
				}
			}
		}

		public void Dispose()
		{
			foreach (UdpClient c in _sockets)
			{
				c.Close();
			}
		}
	}

	/// <summary>
	/// Sends the 198-byte announcement from AnnounceFromIp:49152 to AnnounceTo:4242 every
	/// AnnounceMilliseconds.
	/// </summary>
	internal sealed class Announcer : IDisposable
	{
		private readonly UdpClient _client;
		private readonly Timer _timer;
		private readonly IPEndPoint _to;
		private readonly byte[] _package;

		internal Announcer(DeviceSettings settings, string fromIp)
		{
			_package = Packages.Announcement(settings);
			_to = new IPEndPoint(IPAddress.Parse(settings.AnnounceTo), Packages.AnnouncePort);
			_client = new UdpClient();
			_client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			_client.Client.Bind(new IPEndPoint(IPAddress.Parse(fromIp), Packages.AnnounceSourcePort));
			_client.EnableBroadcast = true;
			_timer = new Timer(_ => Send(), null, 0, settings.AnnounceMilliseconds);
		}

		private void Send()
		{
			try
			{
				_client.Send(_package, _package.Length, _to);
			}
			catch (Exception)
			{
				// nothing listening / closed
			}
		}

		public void Dispose()
		{
			_timer.Dispose();
			_client.Close();
		}
	}
}
