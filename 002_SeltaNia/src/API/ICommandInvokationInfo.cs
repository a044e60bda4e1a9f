using System;

namespace SeltaNia.API {
	/// <summary>
	/// Used for:<para/>•	temporarily disabling the sending of events, e.g. to prevent logging<para/>•	Acquire/log sent command messages<para/>•	Control synchronous command invokation by mimicking asynchronous command invokation which includes its specific events
	/// </summary>
	public interface ICommandInvokationInfo {

		/// <summary>
		/// Occurs when a synchronous command has been invoked.
		/// </summary>
		event EventHandler<SynchronousCommandEventArgs> SynchronousCommandInvokationInfo;

		/// <summary>
		/// Occurs when an asynchronous command has been invoked.
		/// </summary>
		event EventHandler<AsynchronousCommandEventArgs> AsynchronousCommandInvokationInfo;
	}
}
