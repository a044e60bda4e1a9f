using System;
using System.Runtime.Serialization;

namespace SeltaNia
{
	/// <summary>
	/// The status a device reports; read from the body of the GetStatus reply, whose
	/// GetStatusResult element is skipped here.
	/// </summary>
	[DataContract(Name = "GetStatusResponse", Namespace = "http://sila.coop")]
	public class Status
	{
		[DataMember(Name = "deviceId", Order = 1)]
		public string DeviceId { get; internal set; }

		[DataMember(Name = "state", Order = 2)]
		public State State { get; internal set; }

		[DataMember(Name = "subStates", Order = 3)]
		public CommandDescription[] SubStates { get; internal set; }

		[DataMember(Name = "locked", Order = 4)]
		public bool Locked { get; internal set; }

		[DataMember(Name = "PMSId", Order = 5)]
		public string PMSId { get; internal set; }

		[DataMember(Name = "currentTime", Order = 6)]
		public DateTime CurrentTime { get; internal set; }
	}
}
