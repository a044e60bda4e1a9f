using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SeltaNia.Response;

namespace SeltaNia.Events
{
	/// <summary>
	/// Hands the events the receiver gets to the command waiting for them: a command registers its
	/// requestId before sending, waits on the handle it got and unregisters to take what arrived.
	/// Events of requests nobody registered go out through the Unregistered* events.
	/// </summary>
	public sealed class EventBridge
	{
		static readonly EventBridge _instance = new EventBridge();
		readonly Dictionary<int, Entry> _entries = new Dictionary<int, Entry>();

		public event Action<int, SiLAReturnValue, ResponseData> UnregisteredResponseEvent;

		public event Action<int, ResponseData> UnregisteredDataEvent;

		EventBridge()
		{
		}

		public static EventBridge GetInstance()
		{
			return _instance;
		}

		/// <summary>
		/// The handle is set when the ResponseEvent of the request arrives (or an Abort/Reset of
		/// the same device has finished).
		/// </summary>
		public WaitHandle Register(int requestId, string commandId, SiLACommand command)
		{
			var entry = new Entry { CommandId = commandId, Command = command };
			lock (_entries)
			{
				_entries.Add(requestId, entry);
			}
			return entry.Received;
		}

		/// <summary>
		/// Ends the registration and gives what arrived: nulls when nothing did; cancelInvoked when
		/// an Abort or Reset ended the request.
		/// </summary>
		public void UnRegister(int requestId, out ResponseData responseData, out SiLAReturnValue returnValue, out Exception exception, out bool cancelInvoked)
		{
			Entry entry;
			lock (_entries)
			{
				if (_entries.TryGetValue(requestId, out entry))
				{
					_entries.Remove(requestId);
					entry.Received.Close();
				}
			}

			responseData = entry?.ResponseData;
			returnValue = entry?.ReturnValue;
			exception = entry?.Exception;
			cancelInvoked = entry?.Cancelled ?? false;
		}

		public string GetCommandId(int requestId)
		{
			lock (_entries)
			{
				return _entries.TryGetValue(requestId, out var entry) ? entry.CommandId : null;
			}
		}

		/// <summary>
		/// A ResponseEvent arrived; returns the error reading its responseData, if any.
		/// </summary>
		internal Exception OnResponseEvent(int requestId, SiLAReturnValue returnValue, string responseData)
		{
			var data = ReadResponseData(responseData, out var error);
			lock (_entries)
			{
				if (_entries.TryGetValue(requestId, out var entry) && entry.ReturnValue == null && entry.Cancelled == false)
				{
					entry.ReturnValue = returnValue;
					entry.ResponseData = data;
					entry.Exception = error;
					entry.Received.Set();

					// A finished Abort or Reset ends the other requests of its device.
					if ((returnValue.ReturnCode == 3 || returnValue.ReturnCode == 12) &&
						(string.Equals(entry.CommandId, "Abort", StringComparison.OrdinalIgnoreCase) || string.Equals(entry.CommandId, "Reset", StringComparison.OrdinalIgnoreCase)))
					{
						foreach (var other in _entries.Values.Where(x => x.Command == entry.Command && x.ReturnValue == null))
						{
							other.Cancelled = true;
							other.Received.Set();
						}
					}
					return error;
				}
			}

			UnregisteredResponseEvent?.Invoke(requestId, returnValue, data);
			return error;
		}

		/// <summary>
		/// A DataEvent arrived: it goes to the DataEvent of the device that sent the request.
		/// </summary>
		internal Exception OnDataEvent(int requestId, string dataValue)
		{
			var data = ReadResponseData(dataValue, out var error);
			Entry entry;
			lock (_entries)
			{
				_entries.TryGetValue(requestId, out entry);
			}

			if (entry?.Command is SiLADevice device)
			{
				device.InvokeDataEvent(requestId, entry.CommandId, data);
			}
			else
			{
				UnregisteredDataEvent?.Invoke(requestId, data);
			}
			return error;
		}

		static ResponseData ReadResponseData(string xml, out Exception error)
		{
			error = null;
			ResponseData data = null;
			if (string.IsNullOrWhiteSpace(xml) == false)
			{
				try
				{
					data = ResponseData.Deserialize(xml);
				}
				catch (Exception e)
				{
					error = e;
				}
			}

			data = data ?? new ResponseData();
			data.Raw = xml;
			return data;
		}

		sealed class Entry
		{
			public string CommandId;
			public SiLACommand Command;
			public readonly ManualResetEvent Received = new ManualResetEvent(false);
			public SiLAReturnValue ReturnValue;
			public ResponseData ResponseData;
			public Exception Exception;
			public bool Cancelled;
		}
	}
}
