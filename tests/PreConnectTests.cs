/*
 * Runs stub SiLA devices on separate loopback addresses and checks what PMS reads from them before
 * connecting: identification, status and lock handling, a quick ConnectException where nothing
 * listens, and which announcements the discovery listener keeps. Parallel runs are turned off for
 * the assembly, since these tests reuse ports 18080 and 18081 and the installer tests share the
 * temp folder.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using SeltaNia;
using SilaDeviceStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Reading a SiLA device's identification and status before connecting, as ZENVATRO does.
public class PreConnectTests
{
	[Fact]
	public void IdentificationAndStatusAreWhatEachDeviceAnswers()
	{
		using (var idle = new SilaDevice(new DeviceSettings { Ip = "127.0.0.2", Port = 18080, Name = "ODTC_1001", Serial = "1001", Firmware = "1.1", State = "idle" }))
		using (var locked = new SilaDevice(new DeviceSettings { Ip = "127.0.0.3", Port = 18080, Name = "ODTC_2002", Serial = "2002", Firmware = "2.2", LockId = "L1" }))
		{
			idle.Start();
			locked.Start();

			// An unlocked device answers when the lock id is null.
			SiLAReturnValue ret = PMS.GetDeviceIdentification(IPAddress.Parse("127.0.0.2"), 18080, null, out DeviceIdentification id);
			Assert.Equal((int)SiLAReturnCode.Success, ret.ReturnCode);
			Assert.Equal(new[] { "ODTC_1001", "1001", "1.1" }, new[] { id.DeviceName, id.DeviceSerialNumber, id.DeviceFirmwareVersion });
			Status status = new PMS().PreConnectGetStatus(IPAddress.Parse("127.0.0.2"), 18080);
			Assert.Equal(State.Idle, status.State);
			Assert.False(status.Locked);

			Assert.True(PMS.GetStatus(IPAddress.Parse("127.0.0.3"), 18080).Locked);
			// A locked device rejects a wrong lock id with ErrorOnLockId and gives no
			// identification, while the matching id "L1" succeeds below.
			ret = PMS.GetDeviceIdentification(IPAddress.Parse("127.0.0.3"), 18080, "other", out id);
			Assert.Equal((int)SiLAReturnCode.ErrorOnLockId, ret.ReturnCode);
			Assert.Null(id);
			PMS.GetDeviceIdentification(IPAddress.Parse("127.0.0.3"), 18080, "L1", out id);
			Assert.Equal("2002", id.DeviceSerialNumber);
		}
	}

	[Fact]
	public void AnAddressWhereNothingListensGivesConnectException()
	{
		var watch = Stopwatch.StartNew();
		Assert.Throws<ConnectException>(() => PMS.GetStatus(IPAddress.Parse("127.0.0.4"), 18080));
		Assert.Throws<ConnectException>(() => PMS.GetDeviceIdentification(IPAddress.Parse("127.0.0.4"), 18080, null, out _));
		// Both failed attempts together must finish within 10 seconds.
		Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
	}

	[Fact]
	public void ZenvatroListsOnlyOdtcAnnouncements()
	{
		// The listener is reached by reflection, looking the type up by name in the assembly that
		// holds ZENVATROForm.
		Type listenerType = typeof(ZENVATRO.ZENVATROForm).Assembly.GetType("DeviceFinder.DeviceIpListener");
		object listener = Activator.CreateInstance(listenerType);
		try
		{
			using (var odtc = new SilaDevice(new DeviceSettings { Ip = "127.0.0.2", Port = 18081, Name = "ODTC_1001", Mac = "02-00-00-00-10-01", AnnounceTo = "127.0.0.1", AnnounceFromIp = "127.0.0.2", AnnounceMilliseconds = 100 }))
			using (var scila = new SilaDevice(new DeviceSettings { Ip = "127.0.0.3", Port = 18081, Name = "SCILA_2002", AnnounceTo = "127.0.0.1", AnnounceFromIp = "127.0.0.3", AnnounceMilliseconds = 100 }))
			{
				odtc.Start();
				scila.Start();
				// At one announcement every 100 ms, 1.5 seconds gives each device about 15 chances
				// to be heard.
				Thread.Sleep(1500);
			}
			var devices = ((DeviceFinder.DeviceList)listenerType.GetField("DevList").GetValue(listener)).DevList;
			Assert.Single(devices);
			Assert.Equal("ODTC_1001", devices["127.0.0.2"].DevId);
			// The announced MAC 02-00-00-00-10-01 is stored with its dashes removed.
			Assert.Equal("020000001001", devices["127.0.0.2"].MAC);
		}
		finally
		{
			// Close is invoked even when an assertion fails.
			listenerType.GetMethod("Close").Invoke(listener, null);
		}
	}
}
