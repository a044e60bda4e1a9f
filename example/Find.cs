/*
 * Turns the seconds argument (default 2) into milliseconds and uses it as listen or search time.
 * "legacy" only listens with a LegacyFinder for that time; "global" makes one static search; every
 * other choice runs once per adapter that is up and prints each FinderResult. An unknown choice
 * prints the usage and returns 2 at the first adapter, so with no adapter up it returns 0 without
 * a message.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using SeltaNia.DeviceFinder;
using SeltaNia.DeviceFinder.Legacy;

// Example.exe find [seconds] [search|methods|static|extended|global|listen|labview]: asks the SiLA
// devices on every adapter that is up (global: one broadcast through any adapter) and prints each answer.
// Example.exe legacy [seconds]: prints the ODTC announcements heard on UDP 4242.
static class FindExample
{
	public static int Run(string[] args)
	{
		// Parsed with the invariant culture, e.g. "5" gives 5000 ms; a value that is not an
		// integer throws.
		int ms = (args.Length > 1 ? int.Parse(args[1], CultureInfo.InvariantCulture) : 2) * 1000;
		string how = args.Length > 2 ? args[2] : "search";
		// The legacy branch ignores args[2].
		if (args[0] == "legacy")
		{
			using (LegacyFinder legacy = new LegacyFinder())
			{
				legacy.OnFound += (s, e) => Console.WriteLine("{0} {1} {2}", e.DeviceName, e.IPAddress, e.MAC);
				Thread.Sleep(ms);
			}
			return 0;
		}
		if (how == "global")
		{
#pragma warning disable CS0612
			Finder.SearchDevices(ms).ToList().ForEach(Print);
#pragma warning restore CS0612
			return 0;
		}
		foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up))
		{
			switch (how)
			{
				case "search":
					using (Finder finder = new Finder(nic))
					{
						finder.Search(ms).ToList().ForEach(Print);
					}
					break;
				case "methods":
					using (Finder finder = new Finder(nic))
					{
						finder.Search(RequestMethod.Broadcast, ResponseMethod.SubnetBroadcast, ms).ToList().ForEach(Print);
					}
					break;
				case "static":
					Finder.SearchDevices(nic, ms).ToList().ForEach(Print);
					break;
				case "extended":
					Finder.SearchDevicesExtended(nic, ms).ToList().ForEach(Print);
					break;
				case "listen":
					// Built without an adapter; Restart binds it to nic before the broadcast, and
					// answers arrive through OnFound until StopListener.
					using (Finder finder = new Finder())
					{
						finder.OnFound += (s, e) => Print(e.FinderResult);
						finder.Restart(nic);
						finder.BroadcastRequest();
						Thread.Sleep(ms);
						finder.StopListener();
					}
					break;
				case "labview":
					using (FinderLabViewWrapper finder = new FinderLabViewWrapper(nic))
					{
						finder.StartListener();
						finder.BroadcastRequest(RequestMethod.SubnetBroadcast, ResponseMethod.Broadcast);
						Thread.Sleep(ms);
						finder.StopListener();
						// The wrapper keeps the answers, which are taken out one by one after the
						// listener has stopped.
						while (finder.HasFound)
						{
							Print(finder.GetFinderResult().FinderResult);
						}
					}
					break;
				default:
					Console.Error.WriteLine("usage: Example.exe find [seconds] [search|methods|static|extended|global|listen|labview]");
					return 2;
			}
		}
		return 0;
	}

	private static void Print(FinderResult r)
	{
		Console.WriteLine("{0} {1} port {2} type {3} build {4} firmware {5} mac {6} mask {7} gateway {8} dns {9} dhcp {10} {11}",
			r.Name, r.IPv4Address, r.SoapServicePort, r.Type, r.Build, r.Firmware, r.Mac, r.IPv4Mask, r.IPv4Gateway,
			string.Join(",", r.Dns), r.DhcpEnabled, r.WsdlUri);
	}
}
