/*
 * Reads a device's identification and then its status straight from IP and port, without creating
 * a device; the port defaults to 8080 and the lockId, args[3], is optional. No exception is caught
 * here.
 */
using System;
using System.Net;
using SeltaNia;

// Example.exe status <ip> [port] [lockId]: a device's identification and status, read before connecting.
static class PreConnectExample
{
	public static int Run(string[] args)
	{
		IPAddress ip = IPAddress.Parse(args[1]);
		int port = args.Length > 2 ? int.Parse(args[2]) : 8080;
		SiLAReturnValue ret = PMS.GetDeviceIdentification(ip, port, args.Length > 3 ? args[3] : null, out DeviceIdentification id);
		Console.WriteLine("GetDeviceIdentification: " + ret.ReturnCode + " " + ret.Message);
		if (id != null)
		{
			Console.WriteLine("  {0} by {1}, serial {2}, firmware {3}, device class {4} {5}, SiLA {6}, WSDL {7}", id.DeviceName, id.DeviceManufacturer,
				id.DeviceSerialNumber, id.DeviceFirmwareVersion, id.SiLADeviceClass, id.SiLADeviceClassVersion, id.SiLAInterfaceVersion, id.Wsdl);
		}
		// Status is read even when no identification came back.
		Status status = PMS.GetStatus(ip, port);
		Console.WriteLine("GetStatus: device {0}, state {1}, locked {2}, PMS {3}, time {4}", status.DeviceId, status.State, status.Locked, status.PMSId, status.CurrentTime);
		return 0;
	}
}
