using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using SeltaNia;
using SeltaNia.API;
using SeltaNia.Factory;
using SeltaNia.Logging;
using SeltaNia.Response;
using SeltaNia.Utilities;
using SilaDeviceStub;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("SettingsReadersFirst", "Zenvatro.Tests")]

/// <summary>
/// One event receiver (it is process-wide) on 127.0.0.1 for all connect tests.
/// </summary>
public sealed class EventReceiverFixture : IDisposable
{
	public readonly PMS Pms = new PMS { EventReceiverBindAdapter = true };

	public EventReceiverFixture()
	{
		// A command waits for its ResponseEvent on a pool thread while the event comes in on
		// another; two CPUs give two pool threads to start with.
		ThreadPool.SetMinThreads(16, 16);
		// The test Post helper sends events to this same address and port, so the two must change
		// together.
		Pms.StartEventReceiver(new Uri("http://127.0.0.1:7071/"));
	}

	public void Dispose()
	{
		Pms.StopEventReceiver();
	}
}

/// <summary>
/// On Mono, System.Web (the library reads WSDL with System.Web.Services, the downloader uses
/// HttpUtility) switches the test AppDomain to System.Web's configuration, which drops the
/// appSettings of the test assembly's config file that the evaluation tests read: they run first,
/// and no two test classes run at once (xunit.runner.json).
/// </summary>
public class SettingsReadersFirst : ITestCollectionOrderer
{
	public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
	{
		// Only collections whose display name ends with " EvaluationTests" (ordinal, with the
		// leading space) go first. OrderBy is stable, so every other collection keeps its incoming
		// order.
		return testCollections.OrderBy(x => x.DisplayName.EndsWith(" EvaluationTests", StringComparison.Ordinal) ? 0 : 1);
	}
}

/// <summary>
/// Connecting to a SiLA device, its commands and events: the library against the device stand-in
/// started in-process on 127.0.0.x.
/// </summary>
public class ConnectTests : IClassFixture<EventReceiverFixture>, IDisposable
{
	/// <summary>
	/// The PMS is shared by every test in the class through the fixture. Dispose therefore has to
	/// leave it with no connected devices, because the tests assert Single or Empty on
	/// ConnectedDevices.
	/// </summary>
	readonly PMS _pms;
	readonly List<SilaDevice> _stubs = new List<SilaDevice>();

	public ConnectTests(EventReceiverFixture fixture)
	{
		_pms = fixture.Pms;
	}

	public void Dispose()
	{
		// Disconnect removes the device from ConnectedDevices (the first test asserts this), so
		// the loop walks a copy.
		foreach (var device in _pms.ConnectedDevices.ToArray())
		{
			_pms.Disconnect(device);
		}
		_stubs.ForEach(x => x.Dispose());
	}

	/// <summary>
	/// Each test gives its devices their own 127.0.0.x address so their HTTP listeners do not
	/// clash. Two devices on one address need different ports.
	/// </summary>
	SilaDevice Stub(string ip, DeviceSettings settings = null)
	{
		settings = settings ?? new DeviceSettings();
		settings.Ip = ip;
		var stub = new SilaDevice(settings);
		stub.Start();
		_stubs.Add(stub);
		return stub;
	}

	SiLADevice Connect(SilaDevice stub, string lockId = null)
	{
		return DeviceFactory.Create(_pms, stub.WsdlUri, TimeSpan.FromSeconds(5), null, lockId);
	}

	/// <summary>
	/// OnError only records the error and sets no event. A waiting test sees an error only once
	/// Next or Completed is set.
	/// </summary>
	class Observer<T> : IObserver<T>
	{
		public readonly ManualResetEvent Next = new ManualResetEvent(false);
		public readonly ManualResetEvent Completed = new ManualResetEvent(false);
		public T Value;
		public Exception Error;

		public void OnNext(T value)
		{
			Value = value;
			Next.Set();
		}

		public void OnError(Exception error)
		{
			Error = error;
		}

		public void OnCompleted()
		{
			Completed.Set();
		}
	}

	[Fact]
	public void ConnectResetInitializeLockRunCommandByEventMonitorAndDisconnect()
	{
		var stub = Stub("127.0.0.21");
		var device = Connect(stub);
		Assert.Same(device, _pms.ConnectedDevices.Single());
		Assert.Equal("ODTC_0000", device.DeviceName);

		device.Reset();
		device.Initialize();
		Assert.Equal("idle", stub.State);
		Assert.Equal(device.DeviceId, stub.DeviceId);

		device.LockId = "lock-a";
		device.LockDevice();
		// The device is locked with "lock-a", so a call made with "lock-b" is refused with return
		// code 5.
		var refused = Assert.Throws<SiLARequestException>(() => device.Pause(null, "lock-b", -1));
		Assert.Equal(5, refused.ReturnValue.ReturnCode);

		var arrived = new Observer<AsynchronousCommandEventArgs>();
		var data = new Observer<DataEventArgs>();
		var status = new Observer<StatusEventArgs>();
		device.AsynchronousCommandInvokationInfo += (s, e) => arrived.OnNext(e);
		device.DataEvent += (s, e) => data.OnNext(e);
		device.StatusEvent += (s, e) => status.OnNext(e);
		// Both parameters are passed as text, yet the response carries the priority as the int 2.
		var response = device.Execute("ExecuteMethod", new[] { "PCR-30", "2" });
		Assert.Equal(new object[] { "PCR-30", 2 }, response.ResponseData.ParameterList.Take(2).Select(x => x.ParamChoice));
		Assert.True(arrived.Next.WaitOne(5000));
		Assert.Equal("ExecuteMethod", arrived.Value.CommandId);
		Assert.Same(response, arrived.Value.Response);
		Assert.True(data.Next.WaitOne(5000));
		Assert.Equal(response.RequestId, data.Value.RequestId);
		Assert.True(status.Next.WaitOne(5000));
		Assert.Same(device, status.Value.Device);

		var monitored = new Observer<Status>();
		var identified = new Observer<DeviceIdentification>();
		// Both monitors poll every 50 ms and are stopped when the using block ends. Value then
		// holds the last poll received.
		using (device.SubscribeMonitoring(monitored, 50))
		using (device.SubscribeMonitoring(identified, 50, "lock-a"))
		{
			Assert.True(monitored.Next.WaitOne(5000));
			Assert.True(identified.Next.WaitOne(5000));
		}
		Assert.Equal(State.Idle, monitored.Value.State);
		// Locked is true because GetStatus is polled without a lockId while "lock-a" holds the
		// lock.
		Assert.True(monitored.Value.Locked);
		Assert.Equal(stub.WsdlUri.ToString(), identified.Value.Wsdl);

		_pms.Disconnect(device);
		Assert.Empty(_pms.ConnectedDevices);
		// A disconnected device refuses further calls with CommandException.
		Assert.Throws<CommandException>(() => device.GetStatus(out _));
	}

	[Fact]
	public void DisconnectBetweenPollsLongerThanASecondCompletesTheMonitor()
	{
		var device = Connect(Stub("127.0.0.28"));
		var monitored = new Observer<Status>();
		// The poll interval is 5 s, so the next poll falls outside the wait below. Disconnect has
		// to complete the monitor on its own, with no error.
		device.SubscribeMonitoring(monitored, 5000);
		Assert.True(monitored.Next.WaitOne(5000));
		_pms.Disconnect(device);
		Assert.True(monitored.Completed.WaitOne(5000));
		Assert.Null(monitored.Error);
	}

	[Fact]
	public void ConnectRefusesUnsupportedContractSameEndpointAndForeignLock()
	{
		var other = Stub("127.0.0.22", new DeviceSettings { Contract = "OtherServiceProvider" });
		Assert.Throws<ConnectException>(() => Connect(other));

		var stub = Stub("127.0.0.23");
		Connect(stub);
		// A second connect to an endpoint that is already connected is refused.
		Assert.Throws<ConnectException>(() => Connect(stub));

		var locked = Stub("127.0.0.24", new DeviceSettings { LockId = "theirs" });
		Assert.Equal("Invalid lockId.", Assert.Throws<DeviceException>(() => Connect(locked, "mine")).Message);
		Assert.Single(_pms.ConnectedDevices);
	}

	[Fact]
	public void CachedDescriptionsOfTwoServicesOnOneHostStayApart()
	{
		// CacheAssembly is set on the shared PMS, so it is reset in finally to keep it from
		// affecting other tests.
		_pms.CacheAssembly = true;
		try
		{
			Connect(Stub("127.0.0.29"));
			// The second service differs from the first only by port. It must get its own
			// endpoint, not the cached description of the first.
			Assert.Equal(8081, Connect(Stub("127.0.0.29", new DeviceSettings { Port = 8081 })).DeviceEndpointUri.Port);
		}
		finally
		{
			_pms.CacheAssembly = false;
		}
	}

	[Fact]
	public void ADescriptionWhoseClientDoesNotCompileGivesConnectException()
	{
		// Without GetStatus (here named GetState) the client code fixed up for Mono does not compile.
		var wsdl = Path.GetTempFileName();
		using (var client = new WebClient())
		{
			File.WriteAllText(wsdl, client.DownloadString(Stub("127.0.0.30").WsdlUri).Replace("GetStatus", "GetState"));
		}
		Assert.Throws<ConnectException>(() => DeviceFactory.Create(_pms, new Uri(wsdl), TimeSpan.FromSeconds(5), null, null));
		File.Delete(wsdl);
	}

	[Fact]
	public void ScilaContractConnectsAsLabViewWrapper()
	{
		var stub = Stub("127.0.0.25", new DeviceSettings { Name = "SCILA_0001", Contract = "SelnovikSCILA" });
		var device = DeviceFactory.CreateLabViewWrapper(_pms, stub.WsdlUri, TimeSpan.FromSeconds(5), null, null);
		Assert.Equal("SelnovikSCILA", device.ContractName);
		Assert.Equal(3, device.Reset().ReturnValue.ReturnCode);
	}

	[Fact]
	public void PauseContinueAndAbortThroughBeginInvokeEndARunningCommand()
	{
		// Starting in idle needs no Reset or Initialize first. 1000 ms per command keeps the run
		// busy long enough to pause it.
		var stub = Stub("127.0.0.26", new DeviceSettings { State = "idle", CommandMilliseconds = 1000 });
		var device = Connect(stub, "p");
		device.LockDevice();

		var run = device.ExecuteBeginInvoke("ExecuteMethod", null, "p", new[] { "PCR-30", "1" }, null, -1);
		// ExecuteBeginInvoke returns before the device turns busy, so the test waits for that
		// state.
		Assert.True(SpinWait.SpinUntil(() => stub.State == "busy", 10000));
		device.Pause();
		Assert.Equal("paused", stub.State);
		device.AsyncCommandEndInvoke(device.DoContinueBeginInvoke(null), out var commandId);
		Assert.Equal("DoContinue", commandId);
		// After DoContinue, the paused run finishes normally with code 3.
		Assert.Equal(3, device.AsyncCommandEndInvoke(run, out commandId).ReturnValue.ReturnCode);
		Assert.Equal("ExecuteMethod", commandId);

		run = device.ExecuteBeginInvoke("ExecuteMethod", null, "p", new[] { "PCR-30", "1" }, null, -1);
		Assert.True(SpinWait.SpinUntil(() => stub.State == "busy", 10000));
		device.Pause();
		device.AsyncCommandEndInvoke(device.AbortBeginInvoke(null), out _);
		// An aborted run ends in SiLAResponseException carrying AbortedCode, and the device goes
		// back to idle.
		var aborted = Assert.Throws<SiLAResponseException>(() => device.AsyncCommandEndInvoke(run, out _));
		Assert.Equal(SilaDevice.AbortedCode, aborted.ReturnValue.ReturnCode);
		Assert.Equal("idle", stub.State);
	}

	[Fact]
	public void CommandTableParametersConfigurationAndMessageLog()
	{
		var device = Connect(Stub("127.0.0.27"));
		device.Reset();

		var commands = device.GetCommands();
		Assert.Equal(14, commands.Count);
		var execute = commands.Single(x => x.Key.CommandId == "ExecuteMethod");
		Assert.Equal("Runs a method by name with a priority.", execute.Key.WsdlDocumentation);
		Assert.False(execute.Key.IsMandatory);
		// The first two parameter entries are skipped. The two after them are the method name and
		// its priority.
		Assert.Equal(new[] { typeof(string), typeof(int) }, execute.Value.Skip(2).Select(x => x.type));
		Assert.False(commands.Single(x => x.Key.CommandId == "GetStatus").Key.IsAsynchronous);

		var set = new ParameterSet { ParameterList = new List<Parameter> { new Parameter("lidTemperature", 110, ParameterType.Int32) } };
		device.SetParameters(set.GetXML());
		var parameter = device.GetParameters().ResponseData.ParameterList.Single();
		Assert.Equal("lidTemperature", parameter.AttributeName);
		Assert.Equal(110, parameter.ParamChoice);

		device.SetConfiguration(NullHelper.IntNull(), NullHelper.StringNull(), "<config level=\"0\"/>");
		Assert.Equal("<config level=\"0\"/>", device.GetConfiguration(0, null).ResponseData.ParameterList.Single(x => x.AttributeName == "configXML").ParamChoice);

		var log = Path.GetTempFileName();
		// LoggerSettings.Instance is process-wide, so Enabled is switched off again in finally.
		// Path is left pointing at the deleted temp file.
		LoggerSettings.Instance.Path = log;
		LoggerSettings.Instance.Enabled = true;
		try
		{
			device.GetStatus(out _);
		}
		finally
		{
			LoggerSettings.Instance.Enabled = false;
		}
		var text = File.ReadAllText(log);
		File.Delete(log);
		Assert.Contains("Synchronous Request http://sila.coop/GetStatus", text);
		Assert.Contains("GetStatusResponse", text);
	}

	[Fact]
	public void EventsOfNoRegisteredRequestOrDeviceReachUncertainEvents()
	{
		var response = new Observer<UncertainResponseEventArgs>();
		var data = new Observer<UncertainDataEventArgs>();
		var status = new Observer<UncertainStatusEventArgs>();
		// The event receiver is process-wide, so the handlers filter on ids that no connected
		// device or request uses. They stay subscribed after the test.
		_pms.UncertainResponseEvent += (s, e) => { if (e.RequestID == 77) response.OnNext(e); };
		_pms.UncertainDataEvent += (s, e) => { if (e.RequestID == 78) data.OnNext(e); };
		_pms.UncertainStatusEvent += (s, e) => { if (e.DeviceId == "nobody") status.OnNext(e); };
		// A second handler of each event is called as well.
		var second = new CountdownEvent(3);
		_pms.UncertainResponseEvent += (s, e) => { if (e.RequestID == 77) second.Signal(); };
		_pms.UncertainDataEvent += (s, e) => { if (e.RequestID == 78) second.Signal(); };
		_pms.UncertainStatusEvent += (s, e) => { if (e.DeviceId == "nobody") second.Signal(); };

		// responseData, dataValue and eventDescription carry XML as escaped text, not as child
		// elements.
		Post("ResponseEvent", "<requestId>77</requestId><returnValue><returnCode>3</returnCode><message>done</message><duration>PT1S</duration><deviceClass>0</deviceClass></returnValue><responseData>&lt;ResponseData/&gt;</responseData>");
		Post("DataEvent", "<requestId>78</requestId><dataValue>&lt;ResponseData/&gt;</dataValue>");
		Post("StatusEvent", "<deviceId>nobody</deviceId><returnValue><returnCode>1</returnCode><message>m</message><duration>PT0S</duration><deviceClass>0</deviceClass></returnValue><eventDescription>&lt;StatusEvent&gt;&lt;DeviceState&gt;idle&lt;/DeviceState&gt;&lt;StatusMessage&gt;hi&lt;/StatusMessage&gt;&lt;/StatusEvent&gt;</eventDescription>");

		Assert.True(response.Next.WaitOne(5000));
		Assert.Equal(3, response.Value.ReturnValue.ReturnCode);
		Assert.True(data.Next.WaitOne(5000));
		Assert.True(status.Next.WaitOne(5000));
		Assert.Equal("hi", status.Value.EventDescription.StatusMessage);
		Assert.True(second.Wait(5000));
	}

	static void Post(string name, string inner)
	{
		using (var client = new WebClient())
		{
			client.Headers.Add("SOAPAction", "http://sila.coop/" + name);
			client.Headers.Add("Content-Type", "text/xml; charset=utf-8");
			var reply = client.UploadString("http://127.0.0.1:7071/", "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><" + name + " xmlns=\"http://sila.coop\">" + inner + "</" + name + "></s:Body></s:Envelope>");
			// The receiver acknowledges every event with returnCode 1.
			Assert.Contains("<returnCode>1</returnCode>", reply);
		}
	}

	[Fact]
	public void FactorySearchSkipsADllWhoseDependencyIsMissing()
	{
		// ZfBad.dll is written beside the library's assembly, where the factory search looks. Its
		// dependency ZfMissing.dll stays in the temp folder, so loading ZfBad fails.
		string missing = Path.Combine(Path.GetTempPath(), "ZfMissing.dll"), bad = Path.Combine(Path.GetDirectoryName(typeof(DeviceFactory).Assembly.Location), "ZfBad.dll");
		var compiler = new Microsoft.CSharp.CSharpCodeProvider();
		compiler.CompileAssemblyFromSource(new System.CodeDom.Compiler.CompilerParameters(new string[0], missing), "public class Base { }");
		try
		{
			Assert.False(compiler.CompileAssemblyFromSource(new System.CodeDom.Compiler.CompilerParameters(new[] { missing }, bad), "public class Derived : Base { }").Errors.HasErrors);
			// no factory takes https, so every DLL beside SeltaNia.dll is searched
			Assert.Throws<InvalidOperationException>(() => DeviceFactory.Create(_pms, new Uri("https://127.0.0.1/odtc.wsdl"), TimeSpan.Zero, null, null));
		}
		finally
		{
			File.Delete(bad);
			File.Delete(missing);
		}
	}
}
