/*
 * Runs the finder calls of Example.exe against two SilaDevice processes in their own network
 * namespaces, so the test needs the ip tool and the right to create namespaces. The
 * FinderNamespaces fixture is built once for the test class and torn down afterwards. Two further
 * tests work on loopback only: one drives a Finder listener with hand-sent replies, and one checks
 * the port filter of LegacyFinder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using SeltaNia.DeviceFinder;
using SeltaNia.DeviceFinder.Legacy;
using SilaDeviceStub;
using Xunit;

/// <summary>
/// Two namespaces joined by a veth pair: zf-find (10.77.0.1/24) for the finder, zf-dev for two
/// stand-in devices (ODTC_1234 on 10.77.0.2, SCILA_5678 on 10.77.0.3, which answers after the
/// finder's first 500 ms wait). Finder broadcasts stay there.
/// </summary>
public sealed class FinderNamespaces : IDisposable
{
	/// <summary>
	/// The directory where SilaDevice.exe and Example.exe are looked up.
	/// </summary>
	public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
	private readonly List<Process> _devices = new List<Process>();

	public FinderNamespaces()
	{
		// Clears namespaces and processes left over from an earlier run so that the "netns add"
		// steps below do not fail; Run ignores the exit codes there.
		Dispose();
		foreach (string args in new[] { "netns add zf-find", "netns add zf-dev", "link add zf0 netns zf-find type veth peer name zf1 netns zf-dev",
			"-n zf-find addr add 10.77.0.1/24 dev zf0", "-n zf-dev addr add 10.77.0.2/24 dev zf1", "-n zf-dev addr add 10.77.0.3/24 dev zf1",
			"-n zf-find link set zf0 up", "-n zf-dev link set zf1 up", "-n zf-find route add default dev zf0" })
		{
			Assert.Equal(0, Run("ip", args).ExitCode);
		}
		// The first device passes "--dhcp true" and the second omits it, which is why the expected
		// output shows dhcp True and dhcp False.
		Start("10.77.0.2", "--name ODTC_1234 --port 8080 --article 77 --build 17 --firmware 2.1 --mac 02-00-00-00-12-34 --gateway 10.77.0.254 --dns1 10.77.0.53 --dns2 10.77.0.54 --dhcp true");
		Start("10.77.0.3", "--name SCILA_5678 --port 8081 --article 88 --build 9 --firmware 3.0 --mac 02-00-00-00-56-78 --gateway 10.77.0.253 --dns1 10.77.0.55 --dns2 10.77.0.56 --finder-delay-ms 700");
	}

	private void Start(string ip, string args)
	{
		// The address is passed both as --ip and as --finder-ip, so the device binds its HTTP
		// service there and answers finder requests on it inside zf-dev.
		Process p = Process.Start(new ProcessStartInfo("ip", "netns exec zf-dev mono " + Path.Combine(Bin, "SilaDevice.exe") + " --mask 255.255.255.0 --ip " + ip + " --finder-ip " + ip + " " + args) { UseShellExecute = false, RedirectStandardOutput = true });
		_devices.Add(p);
		// Program prints its first line only after Start, so reading that line waits until the
		// device is listening.
		p.StandardOutput.ReadLine();
	}

	public static Process Run(string file, string args)
	{
		// Output and error are redirected so that callers can read StandardOutput after the exit.
		Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
		p.WaitForExit();
		return p;
	}

	public void Dispose()
	{
		_devices.ForEach(p => { if (!p.HasExited) p.Kill(); p.WaitForExit(); });
		_devices.Clear();
		Run("ip", "netns del zf-find");
		Run("ip", "netns del zf-dev");
	}
}

public class FinderTests : IClassFixture<FinderNamespaces>
{
	[Theory]
	[InlineData("search")]
	[InlineData("methods")]
	[InlineData("static")]
	[InlineData("extended")]
	[InlineData("global")]
	[InlineData("listen")]
	[InlineData("labview")]
	public void EachFinderCallFindsBothDevicesWithTheirSettings(string call)
	{
		// Example.exe prints one line per found device; the "1" is passed as given.
		Process p = FinderNamespaces.Run("ip", "netns exec zf-find mono " + Path.Combine(FinderNamespaces.Bin, "Example.exe") + " find 1 " + call);
		string[] lines = p.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

		// The lines are sorted because the answer order is not fixed. The MAC appears without
		// dashes, and the WSDL name follows the device name prefix.
		Assert.Equal(new[] {
			"ODTC_1234 10.77.0.2 port 8080 type 77 build 17 firmware 2.1 mac 020000001234 mask 255.255.255.0 gateway 10.77.0.254 dns 10.77.0.53,10.77.0.54 dhcp True http://10.77.0.2/odtc.wsdl",
			"SCILA_5678 10.77.0.3 port 8081 type 88 build 9 firmware 3.0 mac 020000005678 mask 255.255.255.0 gateway 10.77.0.253 dns 10.77.0.55,10.77.0.56 dhcp False http://10.77.0.3/scila.wsdl",
		}, lines.OrderBy(l => l));
	}

	[Fact]
	public void ListenerTakesTheNextFreePortKeepsItThroughASearchAndIgnoresRepliesOfWrongSize()
	{
		// `taken` holds a port, and the Finder is asked for that same port, so StartListener has
		// to move on to another one.
		using (UdpClient taken = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
		using (UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
		using (Finder finder = new Finder(NetworkInterface.GetAllNetworkInterfaces().First(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback), ((IPEndPoint)taken.Client.LocalEndPoint).Port))
		{
			var found = new BlockingCollection<FinderResult>();
			finder.OnFound += (s, e) => found.Add(e.FinderResult);
			finder.StartListener();
			Assert.NotEqual(((IPEndPoint)taken.Client.LocalEndPoint).Port, finder.PortLocal);
			// on loopback the search sends nothing (no address of its own to broadcast from)
			finder.Search(100);

			var to = new IPEndPoint(IPAddress.Loopback, finder.PortLocal);
			// `wrong` is a valid package plus two extra bytes and must be dropped for its size.
			// The reply with Port 0 is expected as port 8080, with its WSDL address built from the
			// sender address 127.0.0.1.
			byte[] wrong = Packages.BPackage(new DeviceSettings { Name = "ODTC_WRONG" }).Concat(new byte[2]).ToArray();
			byte[] reply = Packages.BPackage(new DeviceSettings { Name = "SCILA_1", Port = 0 });
			device.Send(wrong, wrong.Length, to);
			device.Send(reply, reply.Length, to);

			// The first result to arrive within 5 s must be the right-sized reply.
			Assert.True(found.TryTake(out FinderResult r, 5000));
			Assert.Equal(("SCILA_1", 8080, "http://127.0.0.1/scila.wsdl"), (r.Name, r.SoapServicePort, r.WsdlUri.ToString()));
		}
	}

	[Fact]
	public void LegacyFinderReportsAnnouncementsFromPort49152Only()
	{
		var found = new BlockingCollection<LegacyFinderFoundEventArgs>();
		using (LegacyFinder legacy = new LegacyFinder())
		using (UdpClient otherPort = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.3"), 0)))
		using (SilaDevice device = new SilaDevice(new DeviceSettings { Name = "ODTC_4242", Ip = "127.0.0.2", Port = 47242, Mac = "02-00-00-00-42-42", AnnounceTo = "127.0.0.1" }))
		{
			legacy.OnFound += (s, e) => found.Add(e);
			byte[] announcement = Packages.Announcement(new DeviceSettings { Name = "ODTC_OTHERPORT" });
			otherPort.Send(announcement, announcement.Length, new IPEndPoint(IPAddress.Loopback, 4242));
			device.Start();

			var seen = new List<string>();
			LegacyFinderFoundEventArgs e;
			// Takes events until ODTC_4242 appears or 5 s pass without one, and records every
			// other name seen on the way.
			while (found.TryTake(out e, 5000) && e.DeviceName != "ODTC_4242")
			{
				seen.Add(e.DeviceName);
			}
			// After a timeout e is null, so the null-conditional reads make the assert fail
			// instead of throwing.
			Assert.Equal(("ODTC_4242", "127.0.0.2", "020000004242"), (e?.DeviceName, e?.IPAddress.ToString(), e?.MAC.ToString()));
			Assert.DoesNotContain("ODTC_OTHERPORT", seen);
		}
	}
}
