namespace SeltaNia.DeviceFinder
{
	using System;
	using System.Collections.ObjectModel;
	using System.Net;
	using System.Net.NetworkInformation;

	/// <summary>
	/// What a finder reply package tells about a device.
	/// </summary>
	public interface IFinderData
	{
		string Name { get; }
		string Type { get; }
		string Build { get; }
		string Firmware { get; }
		PhysicalAddress Mac { get; }
		IPAddress IPv4Mask { get; }
		IPAddress IPv4Gateway { get; }
		ReadOnlyCollection<IPAddress> Dns { get; }
		int SoapServicePort { get; }
		bool DhcpEnabled { get; }
		ReadOnlyCollection<byte> Other { get; }

		Uri GetWsdlUri(IPAddress iPAddress);
	}

	/// <summary>
	/// Where the finder request is sent: the subnet broadcast address of the NIC or 255.255.255.255.
	/// </summary>
	public enum RequestMethod
	{
		SubnetBroadcast,
		Broadcast,
	}

	/// <summary>
	/// How the devices are asked to answer.
	/// </summary>
	public enum ResponseMethod
	{
		Unicast,
		SubnetBroadcast,
		Broadcast,
	}
}
