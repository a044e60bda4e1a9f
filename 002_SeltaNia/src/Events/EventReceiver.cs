/*
 * Runs one process-wide HttpListener that takes SOAP event posts from devices, reads the first
 * element of the SOAP body, deserializes it with XmlSerializer into an event message type and
 * passes it on by its local name. Start and Stop swap the shared listener and URI under one lock.
 * Accept keeps one BeginGetContext pending, and each accepted call goes to Serve, which reads the
 * body, dispatches it and writes a SOAP reply whose returnCode tells the device whether the event
 * was taken.
 */
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using SeltaNia.Response;

namespace SeltaNia.Events
{
	/// <summary>
	/// The HTTP endpoint devices send their SiLA events to (SOAP 1.1 POST: ResponseEvent,
	/// StatusEvent, DataEvent). Response and data events go through the EventBridge to the
	/// waiting command, status events to StatusEventInvoked. Each call is answered with a
	/// SiLAReturnValue: 1 when taken, 10 when its data could not be read.
	/// </summary>
	public static class EventReceiver
	{
		/// <summary>
		/// Guards _listener and EventReceiverUri across Start, Stop and IsStarted.
		/// </summary>
		static readonly object _lock = new object();
		static HttpListener _listener;
		/// <summary>
		/// Start sets this each time; null there gives long.MaxValue, which no message reaches.
		/// </summary>
		static long _maxReceivedMessageSize = long.MaxValue;

		/// <summary>
		/// A device's StatusEvent: deviceId, return value, event description.
		/// </summary>
		public static event Func<string, SiLAReturnValue, EventDescription, bool?> StatusEventInvoked;

		public static string EventReceiverUri { get; private set; }

		public static bool IsStarted
		{
			get
			{
				lock (_lock)
				{
					return _listener != null;
				}
			}
		}

		/// <summary>
		/// Listens at the URI; bindAdapter listens on its host only, else on every address at its
		/// port and path.
		/// </summary>
		public static void Start(Uri eventReceiverUri, int? maxReceivedMessageSize, bool bindAdapter)
		{
			if (eventReceiverUri == null)
			{
				throw new ArgumentNullException(nameof(eventReceiverUri));
			}

			lock (_lock)
			{
				// Only one listener per process, so a second Start without a Stop fails.
				if (_listener != null)
				{
					throw new InvalidOperationException("Event receiver already started at " + EventReceiverUri + ".");
				}

				var path = eventReceiverUri.AbsolutePath.EndsWith("/", StringComparison.Ordinal) ? eventReceiverUri.AbsolutePath : eventReceiverUri.AbsolutePath + "/";
				var listener = new HttpListener();
				listener.Prefixes.Add("http://" + (bindAdapter ? eventReceiverUri.Host : "+") + ":" + eventReceiverUri.Port + path);
				// If this throws, nothing has been assigned yet, so the receiver stays stopped.
				listener.Start();

				_maxReceivedMessageSize = maxReceivedMessageSize ?? long.MaxValue;
				_listener = listener;
				EventReceiverUri = eventReceiverUri.ToString();
				// Runs under the lock, so the first pending accept belongs to the listener just
				// stored.
				Accept(listener);
			}
		}

		public static void Stop()
		{
			lock (_lock)
			{
				if (_listener == null)
				{
					return;
				}

				// Closing makes the pending EndGetContext throw; IsListening is then false, so
				// Accept does not re-arm.
				_listener.Close();
				_listener = null;
				EventReceiverUri = null;
			}
		}

		/// <summary>
		/// Takes the next call; each one is served on the thread pool.
		/// </summary>
		static void Accept(HttpListener listener)
		{
			try
			{
				// BeginGetContext throws once the listener is closed, and the catch below ends the
				// chain there.
				listener.BeginGetContext(ar =>
				{
					HttpListenerContext context;
					try
					{
						context = listener.EndGetContext(ar);
					}
					catch (Exception)
					{
						// A failed accept re-arms only while still listening; after Close the
						// chain ends.
						if (listener.IsListening)
						{
							Accept(listener);
						}
						return;
					}

					// Re-arming before Serve lets the next device connect while this call is still
					// handled, so calls are served concurrently on pool threads.
					Accept(listener);
					Serve(context);
				}, null);
			}
			catch (Exception)
			{
				// Stopped meanwhile.
			}
		}

		static void Serve(HttpListenerContext context)
		{
			var response = context.Response;
			try
			{
				if (context.Request.HttpMethod != "POST")
				{
					response.StatusCode = 405;
					return;
				}
				// ContentLength64 is -1 when no length is sent, which passes here; ReadBody then
				// checks the size while reading.
				if (context.Request.ContentLength64 > _maxReceivedMessageSize)
				{
					response.StatusCode = 413;
					return;
				}

				// These defaults apply when the body can't be read: the reply is then an
				// EventResponse with code 10 and the exception's message.
				string operation = "Event";
				int code = 1;
				string message = "Success";
				try
				{
					var body = ReadBody(context.Request);
					operation = body.LocalName;
					// A non-null error means the event was handed on but its responseData or
					// dataValue could not be parsed; the device still gets code 10.
					var error = Dispatch(body);
					if (error != null)
					{
						code = 10;
						message = error.Message;
					}
				}
				catch (Exception e)
				{
					code = 10;
					message = e.Message;
				}

				// The reply mirrors the request: a ResponseEvent body is answered with
				// ResponseEventResponse/ResponseEventResult. The message is XML-escaped because it
				// may hold exception text.
				var reply = Encoding.UTF8.GetBytes(string.Format(
					"<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
					"<{0}Response xmlns=\"http://sila.coop\"><{0}Result><returnCode>{1}</returnCode><message>{2}</message><duration>PT0S</duration><deviceClass>0</deviceClass></{0}Result></{0}Response>" +
					"</s:Body></s:Envelope>", operation, code, SecurityElement.Escape(message)));
				response.ContentType = "text/xml; charset=utf-8";
				response.ContentLength64 = reply.Length;
				response.OutputStream.Write(reply, 0, reply.Length);
			}
			catch (Exception)
			{
				// The device went away before the answer.
			}
			finally
			{
				try
				{
					// Close sends the reply or the status code set above; it can throw if the
					// connection is gone.
					response.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// The first element in the SOAP body, its namespace made http://sila.coop as PreConnect
		/// does for replies.
		/// </summary>
		static XmlElement ReadBody(HttpListenerRequest request)
		{
			string text;
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				var buffer = new char[8192];
				var builder = new StringBuilder();
				int read;
				while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
				{
					builder.Append(buffer, 0, read);
					// Checked after each chunk of up to 8192 chars against the same limit, counted
					// here in characters, for bodies with no declared length.
					if (builder.Length > _maxReceivedMessageSize)
					{
						throw new InvalidDataException("Message larger than " + _maxReceivedMessageSize + ".");
					}
				}
				text = builder.ToString();
			}

			// With no resolver and DTDs prohibited, the posted XML cannot pull in external
			// entities or documents.
			var doc = new XmlDocument { XmlResolver = null };
			using (var reader = XmlReader.Create(new StringReader(text), new XmlReaderSettings { XmlResolver = null, DtdProcessing = DtdProcessing.Prohibit }))
			{
				doc.Load(reader);
			}

			XmlElement body = null;
			// Takes the last child element named Body, whatever its namespace prefix.
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				if (node is XmlElement e && e.LocalName == "Body")
				{
					body = e;
				}
			}
			foreach (XmlNode node in body?.ChildNodes ?? throw new InvalidDataException("No SOAP body."))
			{
				if (node is XmlElement e)
				{
					var xml = e.OuterXml
						.Replace("\"http://sila-standard.org\"", "\"http://sila.coop\"")
						.Replace("\"http://coop.sila\"", "\"http://sila.coop\"");
					var element = new XmlDocument { XmlResolver = null };
					element.LoadXml(xml);
					return element.DocumentElement;
				}
			}
			throw new InvalidDataException("Empty SOAP body.");
		}

		static Exception Dispatch(XmlElement body)
		{
			switch (body.LocalName)
			{
			case "ResponseEvent":
				var responseEvent = Read<ResponseEventMessage>(body);
				return EventBridge.GetInstance().OnResponseEvent(responseEvent.RequestId, ToReturnValue(responseEvent.ReturnValue), responseEvent.ResponseData);
			case "DataEvent":
				var dataEvent = Read<DataEventMessage>(body);
				return EventBridge.GetInstance().OnDataEvent(dataEvent.RequestId, dataEvent.DataValue);
			case "StatusEvent":
				var statusEvent = Read<StatusEventMessage>(body);
				var returnValue = ToReturnValue(statusEvent.ReturnValue);
				var description = EventDescription.Deserialize(statusEvent.EventDescription);
				description.Raw = statusEvent.EventDescription;
				// Devices that send lockId instead of deviceId are named by their lockId. The
				// handler's bool? result is ignored, and an exception from
				// EventDescription.Deserialize reaches Serve as code 10.
				StatusEventInvoked?.Invoke(statusEvent.DeviceId ?? statusEvent.LockId, returnValue, description);
				return null;
			default:
				// An unknown element name becomes code 10 in the reply.
				throw new NotSupportedException("Unknown event " + body.LocalName + ".");
			}
		}

		static T Read<T>(XmlElement element)
		{
			using (var reader = new XmlNodeReader(element))
			{
				// A new serializer is built per call; a root element or namespace that doesn't
				// match T's XmlRoot throws here.
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
			}
		}

		static SiLAReturnValue ToReturnValue(ReturnValueMessage message)
		{
			if (message == null)
			{
				// A missing returnValue fails the whole event, so neither the bridge nor
				// StatusEventInvoked sees it.
				throw new InvalidDataException("returnValue missing.");
			}

			// Duration is an xs:duration: PT1M30S becomes 90 seconds, empty or missing gives zero,
			// and a malformed value throws.
			return new SiLAReturnValue
			{
				ReturnCode = message.ReturnCode,
				Message = message.Message,
				_Duration = string.IsNullOrEmpty(message.Duration) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(message.Duration),
				DeviceClass = message.DeviceClass,
			};
		}
	}
}
