/*
 * Runs one session against a device in a fixed order: event receiver, connection through
 * DeviceFactory, Reset and Initialize, lock, a Pause with a foreign lockId, an asynchronous
 * command, parameters, monitoring, unlock and disconnect. The event receiver is stopped in
 * finally, so also when a step throws, and the exception then leaves Run. Returns 2 on too few
 * arguments and 0 after the whole sequence.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SeltaNia;
using SeltaNia.Factory;
using SeltaNia.Response;

// connect <wsdlUri> [eventReceiverUri]: the device at the WSDL through the library, its events to
// an event receiver on this machine (default http://127.0.0.1:7071/, the loopback address only).
static class ConnectExample
{
	public static int Run(string[] args)
	{
		// args[0] is "connect", so the WSDL URI is args[1] and the optional receiver URI args[2].
		if (args.Length < 2)
		{
			Console.Error.WriteLine("usage: Example.exe connect <wsdlUri> [eventReceiverUri]");
			return 2;
		}

		var pms = new PMS { EventReceiverBindAdapter = true };
		Console.WriteLine("event receiver: " + pms.StartEventReceiver(new Uri(args.Length > 2 ? args[2] : "http://127.0.0.1:7071/")));
		try
		{
			var device = DeviceFactory.Create(pms, new Uri(args[1]), TimeSpan.FromSeconds(10), null, null);
			Console.WriteLine("connected: {0} serial {1} firmware {2} at {3} ({4} connected)", device.DeviceName, device.SerialNumber, device.Version, device.DeviceEndpointUri, pms.ConnectedDevices.Count);
			device.StatusEvent += (s, e) => Console.WriteLine("status event: " + e.EventDescription?.StatusMessage);
			Console.WriteLine("Reset: " + device.Reset().ReturnValue.Message);
			Console.WriteLine("Initialize: " + device.Initialize().ReturnValue.Message);
			// Set before LockDevice; the asynchronous command below passes it explicitly.
			device.LockId = "example-lock";
			Console.WriteLine("LockDevice: " + device.LockDevice().ReturnValue.Message);
			try
			{
				// Meant to be refused with a SiLARequestException; any other exception ends the
				// run through the finally.
				device.Pause(null, "other-lock", -1);
			}
			catch (SiLARequestException e)
			{
				Console.WriteLine("Pause with another lockId refused: " + e.Message);
			}

			// A device command with parameters: its ResponseEvent reaches the event receiver, which
			// hands it to the waiting call; the invocation info shows it arriving.
			device.AsynchronousCommandInvokationInfo += (s, e) => Console.WriteLine("response event of {0} ({1}): {2}", e.CommandId, e.RequestId, e.Response.ResponseData.Raw);
			device.DataEvent += (s, e) => Console.WriteLine("data event of {0}: {1}", e.CommandId, e.DataValue.Raw);
			// The parameters go as strings with a null callback and -1 as the timeout;
			// AsyncCommandEndInvoke waits for the result and gives back the command id.
			var done = device.ExecuteBeginInvoke("ExecuteMethod", null, device.LockId, new[] { "PCR-30", "1" }, null, -1);
			var response = device.AsyncCommandEndInvoke(done, out var commandId);
			foreach (var p in response.ResponseData.ParameterList)
			{
				Console.WriteLine("{0} {1} = {2}", commandId, p.AttributeName, p.ParamChoice);
			}

			var set = new ParameterSet { ParameterList = new List<Parameter> { new Parameter("lidTemperature", 110, ParameterType.Int32) } };
			Console.WriteLine("SetParameters: " + device.SetParameters(set.GetXML()).ReturnValue.Message);
			Console.WriteLine("GetParameters: " + device.GetParameters().ResponseData.Raw);

			var status = new StatusObserver();
			// Disposing the subscription ends the monitoring; the wait ends at the first status or
			// after 5000 ms, and its result is not checked.
			using (device.SubscribeMonitoring(status, 100))
			{
				status.First.WaitOne(5000);
			}
			Console.WriteLine("monitored status: {0}, locked {1}, PMSId {2}", status.Last.State, status.Last.Locked, status.Last.PMSId);

			Console.WriteLine("UnlockDevice: " + device.UnlockDevice().ReturnValue.Message);
			pms.Disconnect(device);
			Console.WriteLine("disconnected ({0} connected)", pms.ConnectedDevices.Count);
		}
		finally
		{
			pms.StopEventReceiver();
		}
		return 0;
	}

	class StatusObserver : IObserver<Status>
	{
		/// <summary>
		/// Set by the first OnNext and left set; Last is overwritten by every status.
		/// </summary>
		public readonly ManualResetEvent First = new ManualResetEvent(false);
		public Status Last;

		public void OnNext(Status value)
		{
			Last = value;
			First.Set();
		}

		public void OnError(Exception error)
		{
			Console.Error.WriteLine("monitor: " + error.Message);
		}

		public void OnCompleted()
		{
		}
	}
}
