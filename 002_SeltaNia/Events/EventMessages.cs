using System.Xml.Serialization;

namespace SeltaNia.Events
{
	/// <summary>
	/// The SOAP body elements a device sends to the event receiver (namespace http://sila.coop);
	/// XML documents inside them travel as strings.
	/// </summary>
	[XmlType(Namespace = ReturnValueMessage.Namespace)]
	[XmlRoot("ResponseEvent", Namespace = ReturnValueMessage.Namespace)]
	public class ResponseEventMessage
	{
		[XmlElement("requestId")]
		public int RequestId { get; set; }

		[XmlElement("returnValue")]
		public ReturnValueMessage ReturnValue { get; set; }

		[XmlElement("responseData")]
		public string ResponseData { get; set; }
	}

	[XmlType(Namespace = ReturnValueMessage.Namespace)]
	[XmlRoot("StatusEvent", Namespace = ReturnValueMessage.Namespace)]
	public class StatusEventMessage
	{
		[XmlElement("deviceId")]
		public string DeviceId { get; set; }

		/// <summary>
		/// Some devices name the first parameter lockId.
		/// </summary>
		[XmlElement("lockId")]
		public string LockId { get; set; }

		[XmlElement("returnValue")]
		public ReturnValueMessage ReturnValue { get; set; }

		[XmlElement("eventDescription")]
		public string EventDescription { get; set; }
	}

	[XmlType(Namespace = ReturnValueMessage.Namespace)]
	[XmlRoot("DataEvent", Namespace = ReturnValueMessage.Namespace)]
	public class DataEventMessage
	{
		[XmlElement("requestId")]
		public int RequestId { get; set; }

		[XmlElement("dataValue")]
		public string DataValue { get; set; }
	}

	/// <summary>
	/// SiLAReturnValue as it travels; duration is an xs:duration.
	/// </summary>
	[XmlType(Namespace = ReturnValueMessage.Namespace)]
	public class ReturnValueMessage
	{
		public const string Namespace = "http://sila.coop";

		[XmlElement("returnCode")]
		public int ReturnCode { get; set; }

		[XmlElement("message")]
		public string Message { get; set; }

		[XmlElement("duration")]
		public string Duration { get; set; }

		[XmlElement("deviceClass")]
		public int DeviceClass { get; set; }
	}
}
