// Stand-in for the ODTC SiLA device, for tests and tries: command-line start (mono SilaDevice.exe --help).
using System;
using System.Threading;

namespace SilaDeviceStub
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			DeviceSettings settings;
			try
			{
				settings = DeviceSettings.Parse(args);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.Message);
				Console.Error.WriteLine(DeviceSettings.Usage);
				return 2;
			}

			using (SilaDevice device = new SilaDevice(settings))
			{
				device.Start();
				Console.WriteLine("{0} (serial {1}) on {2}, WSDL {3}", settings.Name, settings.Serial, device.BaseUri, device.WsdlUri);
				// Runs until killed.
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}
	}
}
