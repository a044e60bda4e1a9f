using System;
using SeltaNia.Response;

namespace SeltaNia
{
	/// <summary>
	/// Generic command access of a SiLACommand: the timeouts of its binding and the command call
	/// by name.
	/// </summary>
	public interface ISiLACommand
	{
		TimeSpan TcpOpenTimeout { get; set; }
		TimeSpan TcpCloseTimeout { get; set; }
		TimeSpan TcpSendTimeout { get; set; }
		TimeSpan TcpReceiveTimeout { get; set; }

		ResponseValue Execute(string commandId, int? requestId, string lockId, object[] parameters, int responseTimeout);

		IAsyncResult ExecuteBeginInvoke(string commandId, int? requestId, string lockId, object[] parameters, AsyncCallback callback, int responseTimeout);
	}

	/// <summary>
	/// Marks a type that answers SiLA synchronous commands (GetStatus, GetDeviceIdentification).
	/// </summary>
	public interface ISiLASynchronousCommand
	{
	}

	/// <summary>
	/// Marks the result of a synchronous SiLA command.
	/// </summary>
	public interface ISynchronousResponse
	{
	}

	/// <summary>
	/// A connected device as PMS and the monitors hold it.
	/// </summary>
	public interface ISiLADevice : IDisposable
	{
		DeviceState DeviceState { get; }
		Uri DeviceEndpointUri { get; }
		string DeviceId { get; }
		string DeviceName { get; }

		SiLAReturnValue GetStatus(out Status status);
		SiLAReturnValue GetDeviceIdentification(string lockId, out DeviceIdentification deviceDescription);

		event EventHandler Disposed;
	}
}
