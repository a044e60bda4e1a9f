// Stand-in for the ODTC SiLA device, for tests and tries: the device and its SOAP/HTTP service.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace SilaDeviceStub
{
	/// <summary>
	/// A SiLA device on HTTP (http://Ip:Port/): answers the SiLA SOAP calls from its settings,
	/// its state and the request. Binds only to the settings' addresses; with FinderIp set it
	/// answers finder requests, with AnnounceTo set it sends UDP 4242 announcements (Finder.cs).
	/// </summary>
	public partial class SilaDevice : IDisposable
	{
		private readonly object _sync = new object();
		private HttpListener _http;
		private Thread _httpThread;
		private FinderResponder _finder;
		private Announcer _announcer;

		public SilaDevice(DeviceSettings settings)
		{
			Settings = settings ?? throw new ArgumentNullException(nameof(settings));
			State = settings.State;
			LockId = settings.LockId;
		}

		public DeviceSettings Settings { get; }

		/// <summary>
		/// SiLA state name: startup, resetting, standby, initializing, idle, busy, paused...
		/// A change is reported by a StatusEvent once an event receiver is known.
		/// </summary>
		public string State
		{
			get
			{
				return _state;
			}
			private set
			{
				if (_state != null && _state != value)
				{
					SendStatusEvent(value, "State changed from " + _state + " to " + value + ".");
				}
				_state = value;
			}
		}
		private string _state;

		/// <summary>Lock id; null when not locked.</summary>
		public string LockId { get; private set; }

		/// <summary>Ids as Reset / LockDevice set them.</summary>
		public string DeviceId { get; private set; }
		public string PMSId { get; private set; }
		public string EventReceiverUri { get; private set; }

		public Uri BaseUri => new Uri(string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/", Settings.Ip, Settings.Port));

		/// <summary>The WSDL address the device reports: /odtc.wsdl, or /scila.wsdl for a SCILA... name.</summary>
		public Uri WsdlUri => new Uri(BaseUri, Settings.Name.StartsWith("SCILA", StringComparison.OrdinalIgnoreCase) ? "scila.wsdl" : "odtc.wsdl");

		public void Start()
		{
			_http = new HttpListener();
			_http.Prefixes.Add(BaseUri.ToString());
			_http.Start();
			_httpThread = new Thread(Serve) { IsBackground = true, Name = "SilaDevice HTTP" };
			_httpThread.Start();
			_worker = new Thread(Work) { IsBackground = true, Name = "SilaDevice commands" };
			_worker.Start();
			if (Settings.FinderIp != null)
			{
				_finder = new FinderResponder(Settings);
			}
			if (Settings.AnnounceTo != null)
			{
				_announcer = new Announcer(Settings, Settings.AnnounceFromIp ?? Settings.FinderIp ?? Settings.Ip);
			}
		}

		public void Stop()
		{
			_announcer?.Dispose();
			_announcer = null;
			_finder?.Dispose();
			_finder = null;
			_http?.Close();
			_http = null;
		}

		public void Dispose()
		{
			Stop();
		}

		private void Serve()
		{
			HttpListener http = _http;
			while (http.IsListening)
			{
				HttpListenerContext ctx;
				try
				{
					ctx = http.GetContext();
				}
				catch (Exception)
				{
					break;
				}
				ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
			}
		}

		private void Handle(HttpListenerContext ctx)
		{
			int status = 200;
			string reply;
			string contentType = "text/xml; charset=utf-8";
			try
			{
				if (ctx.Request.HttpMethod == "POST")
				{
					byte[] body;
					using (MemoryStream ms = new MemoryStream())
					{
						ctx.Request.InputStream.CopyTo(ms);
						body = ms.ToArray();
					}
					XElement op = Soap.ReadOperation(body);
					if (op == null)
					{
						throw new InvalidOperationException("No operation in SOAP body.");
					}
					XElement result = Dispatch(op.Name.LocalName, op);
					if (result == null)
					{
						throw new InvalidOperationException("Unknown operation " + op.Name.LocalName);
					}
					reply = Soap.Envelope(result);
				}
				else if (ctx.Request.HttpMethod == "GET" && IsWsdlPath(ctx.Request.Url.AbsolutePath))
				{
					reply = Wsdl();
				}
				else
				{
					status = 404;
					reply = "";
					contentType = "text/plain";
				}
			}
			catch (Exception ex)
			{
				status = 500;
				reply = Soap.Fault(ex.Message);
			}

			try
			{
				byte[] bytes = Encoding.UTF8.GetBytes(reply);
				ctx.Response.StatusCode = status;
				ctx.Response.ContentType = contentType;
				ctx.Response.ContentLength64 = bytes.Length;
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			}
			catch (Exception)
			{
				// client went away
			}
		}

		/// <summary>Answers one SiLA call; null for an operation the device does not have.</summary>
		private XElement Dispatch(string operation, XElement op)
		{
			lock (_sync)
			{
				switch (operation)
				{
					case "GetStatus":
						return GetStatus();
					case "GetDeviceIdentification":
						return GetDeviceIdentification(Soap.Arg(op, "lockId"));
					default:
						return Command(operation, op);
				}
			}
		}

		private static bool IsWsdlPath(string path)
		{
			return string.Equals(path, "/odtc.wsdl", StringComparison.OrdinalIgnoreCase) || string.Equals(path, "/scila.wsdl", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>odtc.wsdl (embedded beside the code) with this device's endpoint and contract name.</summary>
		private string Wsdl()
		{
			using (Stream s = typeof(SilaDevice).Assembly.GetManifestResourceStream("odtc.wsdl"))
			using (StreamReader reader = new StreamReader(s))
			{
				return reader.ReadToEnd().Replace("http://device-address/", BaseUri.ToString()).Replace("SelnovikSiLAServiceProvider", Settings.Contract);
			}
		}

		/// <summary>
		/// True when locked with another lockId. A lock given with a lockTimeout ends that long
		/// after the last call with its lockId.
		/// </summary>
		private bool LockedAgainst(string lockId)
		{
			if (LockId != null && _lockTimeout.HasValue && DateTime.UtcNow - _lastLockedCall > _lockTimeout.Value)
			{
				LockId = null;
			}
			if (LockId != null && lockId == LockId)
			{
				_lastLockedCall = DateTime.UtcNow;
			}
			return LockId != null && lockId != LockId;
		}
		private TimeSpan? _lockTimeout;
		private DateTime _lastLockedCall;

		private XElement Result(string operation, int code, string message)
		{
			return Soap.ReturnValue(operation + "Result", code, message, TimeSpan.Zero, Settings.DeviceClass);
		}

		private XElement GetStatus()
		{
			return new XElement(Soap.Sila + "GetStatusResponse",
				Result("GetStatus", 1, "Success"),
				Soap.El("deviceId", DeviceId),
				Soap.El("state", State),
				new XElement(Soap.Sila + "subStates", SubStates()),
				Soap.El("locked", LockedAgainst(null)), // locked (after any lock timeout) for a call without lockId
				Soap.El("PMSId", PMSId),
				Soap.El("currentTime", DateTime.UtcNow));
		}

		private XElement GetDeviceIdentification(string lockId)
		{
			XElement response = new XElement(Soap.Sila + "GetDeviceIdentificationResponse");
			if (LockedAgainst(lockId))
			{
				response.Add(Result("GetDeviceIdentification", 5, "Device is locked with another lockId."));
				return response;
			}
			response.Add(Result("GetDeviceIdentification", 1, "Success"),
				new XElement(Soap.Sila + "deviceDescription",
					Soap.El("Wsdl", WsdlUri.ToString()),
					Soap.El("SiLAInterfaceVersion", Settings.SiLAVersion),
					Soap.El("SiLADeviceClass", Settings.DeviceClass),
					Soap.El("SiLADeviceClassVersion", Settings.DeviceClassVersion),
					Soap.El("DeviceManufacturer", Settings.Manufacturer),
					Soap.El("DeviceName", Settings.Name),
					Soap.El("DeviceSerialNumber", Settings.Serial),
					Soap.El("DeviceFirmwareVersion", Settings.Firmware)));
			return response;
		}
	}
}
