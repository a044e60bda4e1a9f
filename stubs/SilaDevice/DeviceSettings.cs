// Stand-in for the ODTC SiLA device, for tests and tries: the settings the stand-in answers from.
using System;
using System.Globalization;

namespace SilaDeviceStub
{
	/// <summary>
	/// What the stand-in device is: its identity, its network settings and its start state.
	/// Every answer the device gives is computed from these and from the request.
	/// </summary>
	public class DeviceSettings
	{
		// SOAP/HTTP
		public string Ip { get; set; } = "127.0.0.1";
		public int Port { get; set; } = 8080;

		// Identification
		public string Name { get; set; } = "ODTC_0000";
		public string Serial { get; set; } = "0000";
		public string Manufacturer { get; set; } = "Stand-in";
		public string Firmware { get; set; } = "1.0";
		public string Build { get; set; } = "1";
		public int DeviceClass { get; set; } = 0;
		public string DeviceClassVersion { get; set; } = "1.0";
		public string SiLAVersion { get; set; } = "1.3";

		// State at start: SiLA state name (startup, standby, idle, ...) and lock id (null: not locked)
		public string State { get; set; } = "startup";
		public string LockId { get; set; }

		/// <summary>portType (contract) name in the served WSDL.</summary>
		public string Contract { get; set; } = "SelnovikSiLAServiceProvider";

		/// <summary>How long an asynchronous command runs before its ResponseEvent is sent.</summary>
		public int CommandMilliseconds { get; set; } = 200;

		// BPackage fields (finder reply)
		public string Mac { get; set; } = "02-00-00-00-00-01";
		public uint ArticleNumber { get; set; } = 0;
		public string Mask { get; set; } = "255.0.0.0";
		public string Gateway { get; set; } = "0.0.0.0";
		public string Dns1 { get; set; } = "0.0.0.0";
		public string Dns2 { get; set; } = "0.0.0.0";
		public bool Dhcp { get; set; }

		/// <summary>Address the UDP 4711 finder listener binds (null: no finder replies).</summary>
		public string FinderIp { get; set; }

		/// <summary>How long the device waits before it sends a finder reply.</summary>
		public int FinderDelayMilliseconds { get; set; }

		/// <summary>Where the UDP 4242 announcements go (null: none); sent from AnnounceFromIp:49152.</summary>
		public string AnnounceTo { get; set; }
		public string AnnounceFromIp { get; set; }
		public int AnnounceMilliseconds { get; set; } = 1000;

		/// <summary>
		/// Reads command-line options of the form --name value (see Usage).
		/// </summary>
		public static DeviceSettings Parse(string[] args)
		{
			DeviceSettings s = new DeviceSettings();
			for (int i = 0; i < args.Length; i++)
			{
				string key = args[i];
				if (i + 1 >= args.Length)
				{
					throw new ArgumentException("Missing value for " + key);
				}
				string v = args[++i];
				switch (key)
				{
					case "--ip": s.Ip = v; break;
					case "--port": s.Port = int.Parse(v, CultureInfo.InvariantCulture); break;
					case "--name": s.Name = v; break;
					case "--serial": s.Serial = v; break;
					case "--manufacturer": s.Manufacturer = v; break;
					case "--firmware": s.Firmware = v; break;
					case "--build": s.Build = v; break;
					case "--device-class": s.DeviceClass = int.Parse(v, CultureInfo.InvariantCulture); break;
					case "--device-class-version": s.DeviceClassVersion = v; break;
					case "--sila-version": s.SiLAVersion = v; break;
					case "--state": s.State = v; break;
					case "--locked": s.LockId = v; break;
					case "--contract": s.Contract = v; break;
					case "--command-ms": s.CommandMilliseconds = int.Parse(v, CultureInfo.InvariantCulture); break;
					case "--mac": s.Mac = v; break;
					case "--article": s.ArticleNumber = uint.Parse(v, CultureInfo.InvariantCulture); break;
					case "--mask": s.Mask = v; break;
					case "--gateway": s.Gateway = v; break;
					case "--dns1": s.Dns1 = v; break;
					case "--dns2": s.Dns2 = v; break;
					case "--dhcp": s.Dhcp = bool.Parse(v); break;
					case "--finder-ip": s.FinderIp = v; break;
					case "--finder-delay-ms": s.FinderDelayMilliseconds = int.Parse(v, CultureInfo.InvariantCulture); break;
					case "--announce-to": s.AnnounceTo = v; break;
					case "--announce-from": s.AnnounceFromIp = v; break;
					case "--announce-ms": s.AnnounceMilliseconds = int.Parse(v, CultureInfo.InvariantCulture); break;
					default: throw new ArgumentException("Unknown option " + key);
				}
			}
			return s;
		}

		public const string Usage =
			"mono SilaDevice.exe [--ip 127.0.0.1] [--port 8080] [--name ODTC_0000] [--serial 0000] [--manufacturer M]\n" +
			"  [--firmware 1.0] [--build 1] [--device-class 0] [--device-class-version 1.0] [--sila-version 1.3]\n" +
			"  [--state startup] [--locked LOCKID] [--command-ms 200] [--contract SelnovikSiLAServiceProvider]\n" +
			"  [--mac 02-00-00-00-00-01] [--article 0] [--mask 255.0.0.0] [--gateway G] [--dns1 D] [--dns2 D] [--dhcp false]\n" +
			"  [--finder-ip IP (UDP 4711 replies)] [--finder-delay-ms 0] [--announce-to IP (UDP 4242)] [--announce-from IP] [--announce-ms 1000]";
	}
}
