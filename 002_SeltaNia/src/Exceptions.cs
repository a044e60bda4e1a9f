using System;

namespace SeltaNia
{
	/// <summary>
	/// Connecting to a device or querying it before connecting failed.
	/// </summary>
	[Serializable]
	public class ConnectException : Exception
	{
		public ConnectException(string message) : base(message) { }
		public ConnectException(string message, Exception inner) : base(message, inner) { }
	}

	/// <summary>
	/// Starting or stopping the event receiver failed.
	/// </summary>
	[Serializable]
	public class EventReceiverException : Exception
	{
		public EventReceiverException(string message) : base(message) { }
		public EventReceiverException(string message, Exception inner) : base(message, inner) { }
	}

	/// <summary>
	/// The device could not be created or answered unexpectedly.
	/// </summary>
	[Serializable]
	public class DeviceException : Exception
	{
		public DeviceException(string message) : base(message) { }
		public DeviceException(string message, Exception inner) : base(message, inner) { }
	}

	/// <summary>
	/// A command could not be sent or its synchronous call failed.
	/// </summary>
	[Serializable]
	public class CommandException : Exception
	{
		public string CommandId { get; }

		public CommandException(string commandId, string message, Exception inner) : base(message, inner)
		{
			CommandId = commandId;
		}
	}

	/// <summary>
	/// The asynchronous response of a command was missing, late or not a success.
	/// </summary>
	[Serializable]
	public class SiLAResponseException : Exception
	{
		public int RequestId { get; }
		public string CommandId { get; }
		public SiLAReturnValue ReturnValue { get; }

		public SiLAResponseException(int requestId, string commandId, string message) : base(message)
		{
			RequestId = requestId;
			CommandId = commandId;
		}

		public SiLAResponseException(int requestId, string commandId, string message, Exception inner) : base(message, inner)
		{
			RequestId = requestId;
			CommandId = commandId;
		}

		public SiLAResponseException(int requestId, string commandId, string message, SiLAReturnValue returnValue) : base(message)
		{
			RequestId = requestId;
			CommandId = commandId;
			ReturnValue = returnValue;
		}
	}
}
