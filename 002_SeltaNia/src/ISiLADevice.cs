using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using SeltaNia.Response;

namespace SeltaNia
{
    /// <summary>
    /// A device is both a command client and a monitor; Dispose and Close are separate members, and
    /// the Disposed event lets holders drop their reference.
    /// </summary>
    public interface ISiLADevice : IMandatoryCommands, IMandatoryCommandsAsync, ICommonCommands, IMonitoring, IDisposable
    {
        void Close();

        DeviceMetaData GetDeviceMetaData();
        DeviceState DeviceState { get; }
        /// <summary>
        /// Each command's metadata maps to its parameter names and their types, so callers can
        /// build the object array for Execute in the expected order.
        /// </summary>
        Dictionary<CommandMetaData, Dictionary<string, Type>> GetCommands();
        /// <summary>
        /// Same shape as GetCommands, limited to commands outside the mandatory set.
        /// </summary>
        Dictionary<CommandMetaData, Dictionary<string, Type>> GetNonMandatoryCommands();

        string EventReceiverUri { get; }
        Uri DeviceEndpointUri { get; }
        string PMSId { get; }
        string DeviceId { get; }
        string DeviceName { get; }

        /// <summary>
        /// The four TCP timeouts are settable, so callers can tune connection behaviour per device.
        /// </summary>
        TimeSpan TcpOpenTimeout { get; set; }

        TimeSpan TcpCloseTimeout { get; set; }

        TimeSpan TcpSendTimeout { get; set; }

        TimeSpan TcpReceiveTimeout { get; set; }

        /// <summary>
        /// This function calls a command object.
        /// responseTimeout = -1 stands for an infinite value
        /// </summary>
        /// <param name="commandId">Name of Command</param>
        /// <param name="requestId">RequestID. Recommended for asynchronous Commands.</param>
        /// <param name="lockId">This LockId is given to the responding component when SiLA_LockDevice was called.</param>
        /// <param name="parameters">Parameters for the command. The Parameters may not be from an inherited object.</param>
        /// <param name="responseTimeout">Timeout for a response from Server in milliseconds.</param>
        /// <returns></returns>
        ResponseData Execute(string commandId, int requestId, string lockId, object[] parameters, int responseTimeout = -1);

        /// <summary>
        /// This function calls a command object (RequestId = -1, LockId = null).
        /// For more options use Execute(string commandId, int requestId, string lockId, object[] parameters, int responseTimeout = -1)
        /// </summary>
        /// <param name="commandId">Name of command</param>
        /// <param name="parameters">Parameters for the command. The Parameters may not be from an inherited object.</param>
        /// <param name="responseTimeout">Timeout for a response from Server in milliseconds.</param>
        /// <returns></returns>
        ResponseData Execute(string commandId, object[] parameters, int responseTimeout = -1);

        /// <summary>
        /// Starts a thread for executing a command/function (the call doesn't hang). After finishing it calls the callback-function.
        /// Difference to ExecuteAsync: ExecuteAsync doesn't use any thread pool (has its disadvantages e.g. more memory usage because of more threads)
        /// </summary>
        /// <param name="commandId">Name of command</param>
        /// <param name="parameters">Parameters for the command. The Parameters may not be from an inherited object.</param>
        /// <param name="callback">A asynchronous callback to be called, when the async method completes.</param>
        /// <param name="object">A user-provided object that distinguishes this particular asynchronous request from other requests.</param>
        /// <param name="responseTimeout">Timeout for a response from Server in milliseconds.</param>
        /// <returns>An <see cref="T:System.IAsyncResult"/> that represents the asynchronous operation, which may still be pending.</returns>
        IAsyncResult ExecuteBeginInvoke(string commandId, object[] parameters, AsyncCallback callback, object @object, int responseTimeout = -1);

        /// <summary>
        /// Pass the IAsyncResult returned by ExecuteBeginInvoke; it yields the ResponseData of that
        /// call.
        /// </summary>
        ResponseData ExecuteEndInvoke(IAsyncResult ar);

        /// <summary>
        /// Passing a requestId lets the reply be matched to this call; a mismatch can surface
        /// through GetStatusIdDeviation.
        /// </summary>
        SiLAReturnValue GetStatus(int requestId, out string deviceId, out State state, out CommandDescription[] subStates, out bool locked, out string PMSId, out DateTime currentTime);

        SiLAReturnValue GetStatus(out string deviceId, out State state, out CommandDescription[] subStates, out bool locked, out string PMSId, out DateTime currentTime);

        /// <summary>
        /// Same query as the out-parameter overloads, bundled into one Status object.
        /// </summary>
        SiLAReturnValue GetStatus(int requestId, out Status status);

        SiLAReturnValue GetStatus(out Status status);

        /// <summary>
        /// The requested result type is passed as a Type and the value comes back untyped in
        /// output, so callers must cast it.
        /// </summary>
        SiLAReturnValue Get(Type input, out object output);

        SiLAReturnValue GetDeviceIdentification(int requestId, string lockId, out DeviceIdentification deviceDescription);

        SiLAReturnValue GetDeviceIdentification(out DeviceIdentification deviceDescription);

        /// <summary>
        /// Provides information about the synchronous command
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly")]
        event Action<ISiLADevice, int, string, object[], TimeSpan, SiLAReturnValue> SynchronousCommandInvokationInfo;

        /// <summary>
        /// Provides information about the asynchronous command
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly")]
        event Action<ISiLADevice, int, string, ResponseData, SiLAReturnValue> AsynchronousCommandInvokationInfo;

        /// <summary>
        /// Carries the device and a message when a status reply does not match the expected
        /// identifier.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly")]
        event Action<ISiLADevice, string> GetStatusIdDeviation;

        /// <summary>
        /// StatusEvent and DataEvent deliver pushed messages, which likely arrive on the address
        /// given by EventReceiverUri.
        /// </summary>
        event EventHandler<StatusEventArgs> StatusEvent;

        event EventHandler<DataEventArgs> DataEvent;

        event EventHandler Disposed;
    }

    /// <summary>
    /// Selects no proxy, the system proxy, or a custom proxy for the device connection.
    /// </summary>
    public enum ProxySettings
    {
        None,
        SystemDefault,
        Custom
    }
}
