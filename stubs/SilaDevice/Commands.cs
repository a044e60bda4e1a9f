// Stand-in for the ODTC SiLA device, for tests and tries: the asynchronous SiLA commands and the events it sends (ResponseEvent, StatusEvent, DataEvent).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace SilaDeviceStub
{
	public partial class SilaDevice
	{
		/// <summary>One accepted asynchronous command, running until its time is used up.</summary>
		private class Running
		{
			public int RequestId;
			public string Name;
			public DateTime StartedAt;
			public int RemainingMs;
			public bool Pausable;
			public bool DataSent;
			public Func<XElement> Finish;
		}

		private readonly List<Running> _running = new List<Running>();
		private readonly Dictionary<int, string> _configuration = new Dictionary<int, string>();
		private readonly List<XElement> _parameters = new List<XElement>();
		private string _stateBeforePause;
		private Thread _worker;

		/// <summary>Return code for a command ended by Abort or Reset (device-specific range).</summary>
		public const int AbortedCode = 1001;

		private static readonly string[] AnyState = { "Reset", "LockDevice", "UnlockDevice" };

		private static readonly string[] Asynchronous = { "Reset", "Initialize", "LockDevice", "UnlockDevice", "Pause", "DoContinue", "Abort",
			"GetConfiguration", "SetConfiguration", "GetParameters", "SetParameters", "ExecuteMethod" };

		/// <summary>
		/// Accepts (2) or refuses an asynchronous command: wrong lockId 5, used requestId 6,
		/// wrong state 9, busy 4, bad parameter 11. Null for an operation the device does not have.
		/// </summary>
		private XElement Command(string name, XElement op)
		{
			if (!Asynchronous.Contains(name))
			{
				return null;
			}
			string lockId = Soap.Arg(op, "lockId");
			int requestId = int.Parse(Soap.Arg(op, "requestId"), CultureInfo.InvariantCulture);
			XElement response = new XElement(Soap.Sila + name + "Response");

			int code;
			string message;
			Running cmd = new Running { RequestId = requestId, Name = name, StartedAt = DateTime.UtcNow, RemainingMs = Settings.CommandMilliseconds };
			if (LockedAgainst(lockId))
			{
				code = 5;
				message = "Device is locked with another lockId.";
			}
			else if (_running.Any(r => r.RequestId == requestId))
			{
				code = 6;
				message = "requestId " + requestId + " is already running.";
			}
			else if ((State == "startup" || State == "inError") && !AnyState.Contains(name))
			{
				code = 9;
				message = name + " is not allowed in state " + State + ".";
			}
			else
			{
				message = Accept(cmd, op, out code);
			}

			if (code == 2)
			{
				_running.Add(cmd);
				response.Add(Soap.ReturnValue(name + "Result", 2, message, TimeSpan.FromMilliseconds(cmd.RemainingMs), Settings.DeviceClass));
			}
			else
			{
				response.Add(Result(name, code, message));
			}
			return response;
		}

		/// <summary>Checks one command against state and parameters and, when accepted, applies it.</summary>
		private string Accept(Running cmd, XElement op, out int code)
		{
			code = 2;
			switch (cmd.Name)
			{
				case "Reset":
					if (Soap.Arg(op, "deviceId") == null || Soap.Arg(op, "eventReceiverURI") == null)
					{
						code = 11;
						return "deviceId and eventReceiverURI are required.";
					}
					AbortRunning();
					DeviceId = Soap.Arg(op, "deviceId");
					EventReceiverUri = Soap.Arg(op, "eventReceiverURI");
					PMSId = Soap.Arg(op, "PMSId");
					State = "resetting";
					cmd.Finish = () => { State = "standby"; return Data(); };
					break;
				case "LockDevice":
					if (Soap.Arg(op, "lockId") == null)
					{
						code = 11;
						return "lockId is required.";
					}
					try
					{
						_lockTimeout = Soap.Arg(op, "lockTimeout") == null ? (TimeSpan?)null : XmlConvert.ToTimeSpan(Soap.Arg(op, "lockTimeout"));
					}
					catch (FormatException)
					{
						code = 11;
						return "lockTimeout is no xs:duration.";
					}
					LockId = Soap.Arg(op, "lockId");
					_lastLockedCall = DateTime.UtcNow;
					EventReceiverUri = Soap.Arg(op, "eventReceiverURI") ?? EventReceiverUri;
					PMSId = Soap.Arg(op, "PMSId") ?? PMSId;
					cmd.Finish = Data;
					break;
				case "UnlockDevice":
					LockId = null;
					cmd.Finish = Data;
					break;
				case "Initialize":
					if (State != "standby" && State != "idle")
					{
						code = 9;
						return "Initialize is not allowed in state " + State + ".";
					}
					State = "initializing";
					cmd.Pausable = true;
					cmd.Finish = () => { State = "idle"; return Data(); };
					break;
				case "ExecuteMethod":
					string method = Soap.Arg(op, "methodName");
					string priority = Soap.Arg(op, "priority");
					if (State == "busy" || State == "paused")
					{
						code = 4;
						return "Device is busy.";
					}
					if (State != "idle")
					{
						code = 9;
						return "ExecuteMethod is not allowed in state " + State + ".";
					}
					if (string.IsNullOrEmpty(method))
					{
						code = 11;
						return "methodName is empty.";
					}
					State = "busy";
					cmd.Pausable = true;
					cmd.Finish = () =>
					{
						State = "idle";
						return Data(Parameter("methodName", "String", method),
							Parameter("priority", "Int32", priority),
							Parameter("duration", "Duration", XmlConvert.ToString(DateTime.UtcNow - cmd.StartedAt)));
					};
					break;
				case "Pause":
					if (State != "busy" && State != "initializing")
					{
						code = 9;
						return "Nothing to pause in state " + State + ".";
					}
					_stateBeforePause = State;
					State = "paused";
					cmd.Finish = Data;
					break;
				case "DoContinue":
					if (State != "paused")
					{
						code = 9;
						return "DoContinue is not allowed in state " + State + ".";
					}
					State = _stateBeforePause;
					cmd.Finish = Data;
					break;
				case "Abort":
					if (State != "busy" && State != "paused" && State != "initializing")
					{
						code = 9;
						return "Nothing to abort in state " + State + ".";
					}
					string was = State == "paused" ? _stateBeforePause : State;
					AbortRunning();
					State = was == "initializing" ? "standby" : "idle";
					cmd.Finish = Data;
					break;
				case "GetConfiguration":
				{
					int level = ConfigLevel(op);
					cmd.Finish = () => Data(Parameter("configLevel", "Int32", level.ToString(CultureInfo.InvariantCulture)),
						Parameter("configXML", "String", _configuration.TryGetValue(level, out string xml) ? xml : ""));
					break;
				}
				case "SetConfiguration":
					_configuration[ConfigLevel(op)] = Soap.Arg(op, "configXML") ?? "";
					cmd.Finish = Data;
					break;
				case "GetParameters":
					cmd.Finish = () => Data(_parameters.Select(p => new XElement(p)).ToArray());
					break;
				case "SetParameters":
					List<XElement> given;
					try
					{
						given = XElement.Parse(Soap.Arg(op, "paramsXML") ?? "").Elements().Where(e => e.Name.LocalName == "Parameter").ToList();
					}
					catch (XmlException ex)
					{
						code = 11;
						return "paramsXML: " + ex.Message;
					}
					foreach (XElement p in given)
					{
						_parameters.RemoveAll(x => (string)x.Attribute("name") == (string)p.Attribute("name"));
						_parameters.Add(new XElement(p));
					}
					cmd.Finish = Data;
					break;
			}
			return "Accepted.";
		}

		private static int ConfigLevel(XElement op)
		{
			string level = Soap.Arg(op, "configLevel");
			return level == null ? 0 : int.Parse(level, CultureInfo.InvariantCulture);
		}

		/// <summary>SiLA ResponseData: the parameters as a ParameterSet, or empty.</summary>
		private static XElement Data(params XElement[] parameters)
		{
			XElement data = new XElement("ResponseData");
			if (parameters.Length > 0)
			{
				data.Add(new XElement("ParameterSet", parameters));
			}
			return data;
		}

		private static XElement Data()
		{
			return Data(new XElement[0]);
		}

		private static XElement Parameter(string name, string type, string value)
		{
			return new XElement("Parameter", new XAttribute("name", name), new XAttribute("parameterType", type), new XElement(type, value));
		}

		/// <summary>Ends every running command with AbortedCode (Abort, Reset).</summary>
		private void AbortRunning()
		{
			foreach (Running r in _running)
			{
				SendResponseEvent(r.RequestId, AbortedCode, r.Name + " aborted.", DateTime.UtcNow - r.StartedAt, Data());
			}
			_running.Clear();
		}

		private IEnumerable<XElement> SubStates()
		{
			return _running.Select((r, i) => new XElement(Soap.Sila + "CommandDescription",
				Soap.El("requestId", r.RequestId),
				Soap.El("commandName", r.Name),
				Soap.El("queuePosition", i),
				Soap.El("startedAt", r.StartedAt),
				Soap.El("currentState", State == "paused" && r.Pausable ? "asynchPaused" : "processing"),
				Soap.El("dataWaiting", null)));
		}

		/// <summary>
		/// Counts the running commands down; ExecuteMethod sends a DataEvent halfway, a finished
		/// command its ResponseEvent (3).
		/// </summary>
		private void Work()
		{
			const int tick = 20;
			while (_http != null)
			{
				Thread.Sleep(tick);
				lock (_sync)
				{
					foreach (Running r in _running.ToArray())
					{
						if (State == "paused" && r.Pausable)
						{
							continue;
						}
						r.RemainingMs -= tick;
						if (r.Name == "ExecuteMethod" && !r.DataSent && r.RemainingMs <= Settings.CommandMilliseconds / 2)
						{
							r.DataSent = true;
							SendDataEvent(r);
						}
						if (r.RemainingMs <= 0)
						{
							_running.Remove(r);
							XElement data = r.Finish();
							SendResponseEvent(r.RequestId, 3, r.Name + " finished.", DateTime.UtcNow - r.StartedAt, data);
						}
					}
				}
			}
		}

		private void SendResponseEvent(int requestId, int code, string message, TimeSpan duration, XElement responseData)
		{
			SendEvent(new XElement(Soap.Sila + "ResponseEvent",
				Soap.El("requestId", requestId),
				Soap.ReturnValue("returnValue", code, message, duration, Settings.DeviceClass),
				Soap.El("responseData", responseData.ToString(SaveOptions.DisableFormatting))));
		}

		/// <summary>StatusEvent(deviceId, returnValue, eventDescription) with the new state.</summary>
		private void SendStatusEvent(string state, string message)
		{
			XElement description = new XElement("StatusEvent",
				new XElement("DeviceId", DeviceId),
				new XElement("DeviceURI", BaseUri.ToString()),
				new XElement("DeviceState", state),
				new XElement("StateChangeTime", XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc)),
				new XElement("StatusMessage", message));
			SendEvent(new XElement(Soap.Sila + "StatusEvent",
				Soap.El("deviceId", DeviceId),
				Soap.ReturnValue("returnValue", 1, message, TimeSpan.Zero, Settings.DeviceClass),
				Soap.El("eventDescription", description.ToString(SaveOptions.DisableFormatting))));
		}

		/// <summary>DataEvent(requestId, dataValue): the progress of a running command.</summary>
		private void SendDataEvent(Running r)
		{
			XElement data = Data(Parameter("commandName", "String", r.Name),
				Parameter("elapsed", "Duration", XmlConvert.ToString(DateTime.UtcNow - r.StartedAt)));
			SendEvent(new XElement(Soap.Sila + "DataEvent",
				Soap.El("requestId", r.RequestId),
				Soap.El("dataValue", data.ToString(SaveOptions.DisableFormatting))));
		}

		/// <summary>
		/// POSTs a SiLA event (SOAPAction http://sila.coop/{name}) to the event receiver given at
		/// Reset/LockDevice, on a thread of its own.
		/// </summary>
		private void SendEvent(XElement ev)
		{
			string to = EventReceiverUri;
			if (to == null)
			{
				return;
			}
			string action = "http://sila.coop/" + ev.Name.LocalName;
			string body = Soap.Envelope(ev);
			ThreadPool.QueueUserWorkItem(_ =>
			{
				try
				{
					using (WebClient client = new WebClient())
					{
						client.Headers.Add("SOAPAction", action);
						client.Headers.Add("Content-Type", "text/xml; charset=utf-8");
						client.UploadData(to, "POST", Encoding.UTF8.GetBytes(body));
					}
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("{0} to {1} failed: {2}", action, to, ex.Message);
				}
			});
		}
	}
}
