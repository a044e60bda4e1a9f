using System;
using System.Runtime.Serialization;

namespace SeltaNia
{
	/// <summary>
	/// The return value every SiLA command answers with (SOAP type SiLAReturnValue of http://sila.coop).
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "http://sila.coop")]
	public class SiLAReturnValue
	{
		[DataMember(Name = "returnCode", Order = 1)]
		public int ReturnCode { get; set; }

		[DataMember(Name = "message", Order = 2)]
		public string Message { get; set; }

		/// <summary>
		/// The expected duration of the command (xs:duration on the wire).
		/// </summary>
		[DataMember(Name = "duration", Order = 3)]
		public TimeSpan _Duration { get; set; }

		[DataMember(Name = "deviceClass", Order = 4)]
		public int DeviceClass { get; set; }

		public override string ToString()
		{
			return ReturnCode + " " + Message;
		}
	}

	/// <summary>
	/// The body of the GetDeviceIdentification reply.
	/// </summary>
	[DataContract(Namespace = "http://sila.coop")]
	public class GetDeviceIdentificationResponse
	{
		[DataMember(Name = "GetDeviceIdentificationResult", Order = 0)]
		public SiLAReturnValue SiLAReturnValue { get; set; }

		[DataMember(Name = "deviceDescription", Order = 1)]
		public DeviceIdentification DeviceDescription { get; set; }
	}
}
