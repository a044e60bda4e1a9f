using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WELNENIX_PMS_Wrapper.PMS_WCF;
using System.ServiceModel;
using System.Net;
using TropicalRainForest;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.ServiceModel.Description;
using WELNENIX_LibTools;
using System.CodeDom.Compiler;
using System.CodeDom;
using System.Xml.Serialization;
using SeltaNia.Response;
using System.Net.NetworkInformation;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;

namespace SeltaNia
{
    /// <summary>
    /// Interface definition of the mandatory configuration commands.
    /// </summary>
    public interface ICommonCommands
    {
        /// <summary>
        /// Delays a device for a defined period.
        /// </summary>
        /// <param name="duration">The duration of the delay.</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData Delay(TimeSpan duration, int responseTimeout = -1);

        /// <summary>
        /// Delays a device for a defined period.
        /// </summary>
        /// <param name="requestId">The request ID assiged to the request.</param>
        /// <param name="lockId">Optional: The lock ID acquired by a client. If the device is locked 
        /// but this locking ID does not match, the request will be rejected.</param>
        /// <param name="duration">The duration of the delay.</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData Delay(int? requestId, string lockId, TimeSpan duration, int responseTimeout = -1);

        /// <summary>
        /// Gets the devices configuration as XML string.
        /// This variant only produces utf-8 encoded xml strings! 
        /// If you are interested in strings in other encodings, 
        /// please use Execute(string json) or <see cref="GetConfiguration(int?, string, int?, string, int)"/>.
        /// </summary>
        /// <param name="configLevel">The requested config level:
        /// <para/>level 1(one) specifies the configuration settings of a device.
        /// <para/>level 0(zero) specifies maintenance parameters to be configured with the Set Parameters command.
        /// <param name="password">The password to access the service.</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData GetConfiguration(int? configLevel, string password, int responseTimeout = -1);

        /// <summary>
        /// Gets the devices configuration as XML string.
        /// This variant only produces utf-8 encoded xml strings! 
        /// If you are interested in strings in other encodings, 
        /// please use Execute(string json).
        /// </summary>
        /// <param name="requestId">The request ID assiged to the request.</param>
        /// <param name="lockId">Optional: The lock ID acquired by a client. If the device is locked 
        /// but this locking ID does not match, the request will be rejected.</param>
        /// <param name="configLevel">The requested config level:
        /// <para/>level 1(one) specifies the configuration settings of a device.
        /// <para/>level 0(zero) specifies maintenance parameters to be configured with the Set Parameters command.
        /// <param name="password">The password to access the service.</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData GetConfiguration(int? requestId, string lockId, int? configLevel, string password, int responseTimeout = -1);

        /// <summary>
        /// Sets the devices configuration from a xml string.
        /// </summary>
        /// <param name="configLevel">The config level:
        /// <para/>level 1(one) specifies the configuration settings of a device.
        /// <para/>level 0(zero) specifies maintenance parameters to be configured with the Set Parameters command.
        /// <param name="password">The password to access the service.</param>
        /// <param name="configXML">The device configuration as XML string</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData SetConfiguration(int? configLevel, string password, string configXML,  int responseTimeout = -1);

        /// <summary>
        /// Sets the devices configuration from a xml string.
        /// </summary>
        /// <param name="requestId">The request ID assiged to the request.</param>
        /// <param name="lockId">Optional: The lock ID acquired by a client. If the device is locked 
        /// but this locking ID does not match, the request will be rejected.</param>
        /// <param name="configLevel">The requested config level:
        /// <para/>level 1(one) specifies the configuration settings of a device.
        /// <para/>level 0(zero) specifies maintenance parameters to be configured with the Set Parameters command.
        /// <param name="password">The password to access the service.</param>
        /// <param name="configXML">The device configuration as XML string</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData SetConfiguration(int? requestId, string lockId, int? configLevel, string password, string configXML, int responseTimeout = -1);

        /// <summary>
        /// Sets the devices configuration from a SeltaNia.Response.Value>.
        /// </summary>
        /// <param name="configLevel">The config level:
        /// <para/>level 1(one) specifies the configuration settings of a device.
        /// <para/>level 0(zero) specifies maintenance parameters to be configured with the Set Parameters command.
        /// <param name="password">The password to access the service.</param>
        /// <param name="value">The SeltaNia.Response.Value.</param>
        /// <returns>A device response object.</returns>
        ResponseData SetConfiguration(int? configLevel, string password, Value value, int responseTimeout = -1);

        /// <summary>
        /// Sets the devices configuration from a IList<Parameter>.
        /// </summary>
        /// <param name="configLevel">The requested config level:
        /// <para/>level 1(one) specifies the configuration settings of a device.
        /// <para/>level 0(zero) specifies maintenance parameters to be configured with the Set Parameters command.
        /// <param name="password">The password to access the service.</param>
        /// <param name="parameterList">An IList<Parameter>.</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData SetConfiguration(int? configLevel, string password, IList<Parameter> parameterList, int responseTimeout = -1);

        /// <summary>
        /// GetParameters Returns the current parameters of a device. The return is an xml string or an json file depending on the web service used.
        /// </summary>
        /// <param name="reponseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>>A device response object.</returns>
        ResponseData GetParameters(int reponseTimeout = -1);

        /// <summary>
        /// GetParameters Returns the current parameters of a device. The return is an xml string or an json file depending on the web service used.
        /// </summary>
        /// <param name="requestId">The request ID assiged to the request.</param>
        /// <param name="lockId">Optional: The lock ID acquired by a client. If the device is locked 
        /// but this locking ID does not match, the request will be rejected.</param>
        /// <param name="responseTimeout">The timeout in milliseconds 
        /// the client should wait for a response. The default value is -1.</param>
        /// <returns>A device response object.</returns>
        ResponseData GetParameters(int? requestId, string lockId, int responseTimeout = -1);

        /// <summary>
        /// SetParameters Sets the parameters of a device form an xml string.
        /// </summary>
        /// <param name="paramsXML">The parameters as XML string.</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData SetParameters(string paramsXML, int responseTimeout = -1);

        /// <summary>
        /// SetParameters Sets the parameters of a device form an xml string.
        /// </summary>
        /// <param name="requestId">The request ID assiged to the request.</param>
        /// <param name="lockId">Optional: The lock ID acquired by a client. If the device is locked 
        /// but this locking ID does not match, the request will be rejected.</param>
        /// <param name="paramsXML">The parameters as XML string.</param>
        /// <param name="responseTimeout">Optional: The timeout in milliseconds 
        /// the client should wait for a response. The default value is -1.</param>
        /// <returns>A device response object.</returns>
        ResponseData SetParameters(int? requestId, string lockId, string paramsXML, int responseTimeout = -1);

        /// <summary>
        /// SetParameters method for setting the parameters of a device form a <see cref="SeltaNia.Response.Value"/>.
        /// </summary>
        /// <param name="value">The <see cref="SeltaNia.Response.Value"/>.</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData SetParameters(Value value, int responseTimeout = -1);

        /// <summary>
        /// SetParameters method for setting the parameters of a device form a List<Parameter>.
        /// </summary>
        /// <param name="parameterList">The <see cref="IList<Parameter>"/>.</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData SetParameters(IList<Parameter> parameterList, int responseTimeout = -1);

    }


    /// <summary>
    /// Interface defining the available mandatory commands.
    /// </summary>
    public interface IMandatoryCommands
    {

        /// <summary>
        /// Resets the instrument device.
        /// </summary>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData Reset(int responseTimeout = -1);

        /// <summary>
        /// Resets the instrument device.
        /// <para/>Standard mode.
        /// </summary>
        /// <param name="errorHandlingTimeout">The time the device shall stay in error handling state 
        /// between shutdown and startup.
        /// <para/>If NULL, the default error handling time will be used. If not NULL the value must 
        /// be 0 <= value <= 100 ms</param>
        /// <param name="simulationMode">True if Reset method shall be in simulation mode. Otherwise false.</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        ResponseData Reset(TimeSpan? errorHandlingTimeout, bool simulationMode, int responseTimeout = -1);

        /// <summary>
        /// Resets the Service Product.
        /// <para/>Event mode.
        /// </summary>
        /// <param name="deviceId">The unique device ID the device should send events.</param>
        /// <param name="eventReceiverURI">The URI of the event receiver the device should send events.</param>
        /// <param name="pmsId">The unique PMS ID the device should use to identify the 
        /// source of the sent events.</param>
        /// <param name="errorHandlingTimeout">The time the device shall stay in error handling state 
        /// between shutdown and startup.
        /// <para/>If NULL, the default error handling time will be used. If not NULL the value must 
        /// be 0 <= value <= 100 ms</param>
        /// <param name="simulationMode">True if Reset method shall be in simulation mode. Otherwise false.</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        ResponseData Reset(string deviceId, string eventReceiverURI, string pmsId, TimeSpan? errorHandlingTimeout, bool simulationMode, int responseTimeout = -1);

        /// <summary>
        /// Resets the Service Product.
        /// <para/>Event mode.
        /// </summary>
        /// <param name="requestId">The request ID assiged to the request.</param>
        /// <param name="lockId">Optional: The lock ID acquired by a client. If the device is locked 
        /// but this locking ID does not match, the request will be rejected.</param>
        /// <param name="deviceId">The unique device ID the device should send events.</param>
        /// <param name="eventReceiverURI">The URI of the event receiver the device should send events.</param>
        /// <param name="pmsId">The unique PMS ID the device should use to identify the 
        /// source of the sent events.</param>
        /// <param name="errorHandlingTimeout">The time the device shall stay in error handling state 
        /// between shutdown and startup.
        /// <para/>If NULL, the default error handling time will be used. If not NULL the value must 
        /// be 0 <= value <= 100 ms</param>
        /// <param name="simulationMode">True if Reset method shall be in simulation mode. Otherwise false.</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        ResponseData Reset(int requestId, string lockId, string deviceId, string eventReceiverURI, 
            string pmsId, TimeSpan? errorHandlingTimeout, bool simulationMode, int responseTimeout = -1);

        /// <summary>
        /// Initializes the instrument device after a reset, or after an instrument was aborted.
        /// </summary>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData Initialize(int responseTimeout = -1);

        /// <summary>
        /// Initializes the instrument device after a reset, or after an instrument was aborted.
        /// </summary>
        /// <param name="requestId">The request ID assiged to the request.</param>
        /// <param name="lockId">Optional: The lock ID acquired by a client. If the device is locked 
        /// but this locking ID does not match, the request will be rejected.</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData Initialize(int requestId, string lockId, int responseTimeout = -1);

        /// <summary>
        /// Aborts a running execution, when an device is in BUSY or PAUSED state. 
        /// <para/>If device does not support asynchronous execution, the device execution 
        /// will be aborted immediately. Otherwise the device will be aborted 
        /// not before the executed and acknowledged command has been completed.
        /// </summary>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData Abort(int responseTimeout = -1);

        /// <summary>
        /// Aborts a running execution, when an device is in BUSY or PAUSED state. 
        /// <para/>If device does not support asynchronous execution, the device execution 
        /// will be aborted immediately. Otherwise the device will be aborted 
        /// not before the executed and acknowledged command has been completed.
        /// </summary>
        /// <param name="requestId">The request ID assiged to the request.</param>
        /// <param name="lockId">Optional: The lock ID acquired by a client. If the device is locked 
        /// but this locking ID does not match, the request will be rejected.</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData Abort(int requestId, string lockId, int responseTimeout = -1);

        /// <summary>
        /// Continues a paused execution: The device must be in PAUSED state.
        /// </summary>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData DoContinue(int responseTimeout = -1);

        /// <summary>
        /// Continues a paused execution: The device must be in PAUSED state.
        /// </summary>
        /// <param name="requestId">The request ID assiged to the request.</param>
        /// <param name="lockId">Optional: The lock ID acquired by a client. If the device is locked 
        /// but this locking ID does not match, the request will be rejected.</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData DoContinue(int requestId, string lockId, int responseTimeout = -1);

        /// <summary>
        /// The device will be locked for exclusive use by a client. The lock remains valid 
        /// until the lock is released by the client or if it expires. @See lockTimeout 
        /// and possibly @See exclusionOptions.
        /// <para/>The device remains in the same state as before.If the device is already
        /// locked, the device will return a recoverable error.
        /// </summary>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData LockDevice(int responseTimeout = -1);

        /// <summary>
        /// The device will be locked for exclusive use by a client. The lock remains valid 
        /// until the lock is released by the client or if it expires. @See lockTimeout 
        /// and possibly @See exclusionOptions.
        /// <para/>The device remains in the same state as before.If the device is already
        /// locked, the device will return a recoverable error.
        /// </summary>
        /// <param name="lockTimeout">Optional: The timeout when the device unlocks itself 
        /// (this works as a watch dog in case the system is running in a locked state). 
        /// If not set, the device will remain in locked state until unlock command.</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData LockDevice(TimeSpan? lockTimeout, int responseTimeout = -1);


        /// <summary>
        /// The device will be locked for exclusive use by a client. The lock remains valid 
        /// until the lock is released by the client or if it expires. @See lockTimeout 
        /// and possibly @See exclusionOptions.
        /// <para/>The device remains in the same state as before.If the device is already
        /// locked, the device will return a recoverable error.
        /// </summary>
        /// <param name="lockTimeout">Optional: The timeout when the device unlocks itself 
        /// (this works as a watch dog in case the system is running in a locked state). 
        /// If not set, the device will remain in locked state until unlock command.</param>
        /// <param name="eventReceiverURI">The URI of the event receiver the device 
        /// should send events in case that the Lock timer run down and the device returns to idle state.
        /// <para/>Notice: ifdefined the URI must differ from the URI used with Reset command.</param>
        /// <param name="PMSId">The unique PMS ID the device should use to identify 
        /// the source of the sent events. This ID must be 
        /// the same as the one used with Reset command.</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData LockDevice(TimeSpan? lockTimeout, string eventReceiverURI, string PMSId, int responseTimeout = -1);

        /// <summary>
        /// The device will be locked for exclusive use by a client. The lock remains valid 
        /// until the lock is released by the client or if it expires. @See lockTimeout 
        /// and possibly @See exclusionOptions.
        /// <para/>The device remains in the same state as before.If the device is already
        /// locked, the device will return a recoverable error.
        /// </summary>
        /// <param name="requestId">The request ID assiged to the request.</param>
        /// <param name="lockId">Optional: The lock ID acquired by a client. If the device is locked 
        /// but this locking ID does not match, the request will be rejected.</param>
        /// <param name="lockTimeout">Optional: The timeout when the device unlocks itself 
        /// (this works as a watch dog in case the system is running in a locked state). 
        /// If not set, the device will remain in locked state until unlock command.</param>
        /// <param name="eventReceiverURI">The URI of the event receiver the device 
        /// should send events in case that the Lock timer run down and the device returns to idle state.
        /// <para/>Notice: ifdefined the URI must differ from the URI used with Reset command.</param>
        /// <param name="PMSId">The unique PMS ID the device should use to identify
        /// the source of the sent events. This ID must be 
        /// the same as the one used with Reset command.</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData LockDevice(int requestId, string lockId, TimeSpan? lockTimeout, 
            string eventReceiverURI, string PMSId, int responseTimeout = -1);

        /// <summary>
        /// Pauses a running execution: The device must be in BUSY state.
        /// </summary>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData Pause(int responseTimeout = -1);

        /// <summary>
        /// Pauses a running execution: The device must be in BUSY state.
        /// </summary>
        /// <param name="requestId">The request ID assiged to the request.</param>
        /// <param name="lockId">Optional: The lock ID acquired by a client. If the device is locked 
        /// but this locking ID does not match, the request will be rejected.</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData Pause(int requestId, string lockId, int responseTimeout = -1);

        /// <summary>
        /// Releases the lock from a device.
        /// </summary>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData UnlockDevice(int responseTimeout = -1);

        /// <summary>
        /// Releases the lock from a device.
        /// </summary>
        /// <param name="requestId">The request ID assiged to the request.</param>
        /// <param name="lockId">Optional: The lock ID acquired by a client. If the device is locked 
        /// but this locking ID does not match, the request will be rejected.</param>
        /// <param name="responseTimeout">Optional: The timout in milliseconds 
        /// the web service client should wait for a response.</param>
        /// <returns>A device response object.</returns>
        ResponseData UnlockDevice(int requestId, string lockId, int responseTimeout = -1);


    }

    /// <summary>
    /// Offers Begin/End pairs in the IAsyncResult pattern for the mandatory commands, plus a Task
    /// form of Reset.
    /// </summary>
    public interface IMandatoryCommandsAsync
    {

        /// <summary>
        /// The callback and state object are passed on to the Begin/End pattern; a later
        /// ResetEndInvoke call with the returned IAsyncResult yields the device response.
        /// </summary>
        IAsyncResult ResetBeginInvoke(string deviceId, string eventReceiverUri, string pmsId,
            TimeSpan? errorHandlingTimeout, bool simulationMode,
            AsyncCallback callback, object @object, int responseTimeout = -1);

        /// <summary>
        /// Must be given the IAsyncResult that ResetBeginInvoke returned.
        /// </summary>
        ResponseData ResetEndInvoke(IAsyncResult ar);

        /// <summary>
        /// Each tuple pairs a value with a flag that tells whether it is present, so an absent
        /// request ID or lock ID can be told apart from zero or an empty string.
        /// </summary>
        Task<ResponseData> ResetAsync((int requestId, bool lockIdPressent) requestId,
            (string lockId, bool lockIdPressent) lockId, string deviceId, string eventReceiverUri, string pmsId,
            TimeSpan? errorHandlingTimeout, bool simulationMode, int responseTimeout = -1);

        /// <summary>
        /// Starts Initialize without blocking; pair it with InitializeEndInvoke on the returned
        /// IAsyncResult.
        /// </summary>
        IAsyncResult InitializeBeginInvoke(AsyncCallback callback, object @object, int responseTimeout = -1);

        /// <summary>
        /// Gives the device response for an Initialize started by InitializeBeginInvoke.
        /// </summary>
        ResponseData InitializeEndInvoke(IAsyncResult ar);

        /// <summary>
        /// Starts Abort without blocking; the device must be in BUSY or PAUSED state, as for the
        /// synchronous Abort.
        /// </summary>
        IAsyncResult AbortBeginInvoke(AsyncCallback callback, object @object, int responseTimeout = -1);

        /// <summary>
        /// Gives the device response for an Abort started by AbortBeginInvoke.
        /// </summary>
        ResponseData AbortEndInvoke(IAsyncResult ar);

        /// <summary>
        /// Starts DoContinue without blocking; the device must be in PAUSED state.
        /// </summary>
        IAsyncResult DoContinueBeginInvoke(AsyncCallback callback, object @object, int responseTimeout = -1);

        /// <summary>
        /// Gives the device response for a DoContinue started by DoContinueBeginInvoke.
        /// </summary>
        ResponseData DoContinueEndInvoke(IAsyncResult ar);

        /// <summary>
        /// Same arguments as the synchronous LockDevice: a null lockTimeout keeps the lock until an
        /// unlock, and PMSId must match the one used with Reset.
        /// </summary>
        IAsyncResult LockDeviceBeginInvoke(TimeSpan? lockTimeout, string eventReceiverURI, string PMSId, AsyncCallback callback, object @object, int responseTimeout = -1);

        /// <summary>
        /// Gives the device response for a lock started by LockDeviceBeginInvoke.
        /// </summary>
        ResponseData LockDeviceEndInvoke(IAsyncResult ar);

        /// <summary>
        /// Starts Pause without blocking; the device must be in BUSY state.
        /// </summary>
        IAsyncResult PauseBeginInvoke(AsyncCallback callback, object @object, int responseTimeout = -1);

        /// <summary>
        /// Gives the device response for a Pause started by PauseBeginInvoke.
        /// </summary>
        ResponseData PauseEndInvoke(IAsyncResult ar);

        /// <summary>
        /// Starts UnlockDevice without blocking; pair it with UnlockDeviceEndInvoke.
        /// </summary>
        IAsyncResult UnlockDeviceBeginInvoke(AsyncCallback callback, object @object, int responseTimeout = -1);

        /// <summary>
        /// Gives the device response for an unlock started by UnlockDeviceBeginInvoke.
        /// </summary>
        ResponseData UnlockDeviceEndInvoke(IAsyncResult ar);

    }

    /// <summary>
    /// Periodic polling exposed as observables; the interval is an int and its unit is not fixed by
    /// this interface.
    /// </summary>
    public interface IMonitoring
    {
        /// <summary>
        /// The observable returned here is the handle that StopMonitor and RestartMonitor expect.
        /// </summary>
        IObservable<T> StartMonitor<T>(int interval);

        /// <summary>
        /// Pass the same observable instance that StartMonitor returned.
        /// </summary>
        void StopMonitor<T>(IObservable<T> monitor);

        /// <summary>
        /// Resumes polling on an existing monitor with a new interval instead of creating a new
        /// observable.
        /// </summary>
        void RestartMonitor<T>(IObservable<T> monitor, int interval);
    }

    /// <summary>
    /// Client-side process management: it holds the event receiver, connects to devices, and can
    /// query a device before connecting.
    /// </summary>
    public interface IPMS
    {
        /// <summary>
        /// Action-typed events do not follow the sender/EventArgs pattern, so the design warning is
        /// suppressed on purpose; the int argument identifies the request the response belongs to.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly")]
        event Action<int, SiLAReturnValue, ResponseData> UncertainResponseEvent;

        /// <summary>
        /// The string argument carries the identifier of the event source.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly")]
        event Action<string, SiLAReturnValue, EventDescription> UncertainStatusEvent;

        /// <summary>
        /// The int argument identifies the request whose data arrived.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly")]
        event Action<int, ResponseData> UncertainDataEvent;

        /// <summary>
        /// Sent to devices as the source ID for their events; Reset and LockDevice must use the
        /// same value.
        /// </summary>
        string PMSId { get; set; }

        /// <summary>
        /// Wi-Fi adapters are left out unless includeWiFi is true.
        /// </summary>
        NetworkInterface[] GetSupportedNICs(bool includeWiFi = false);

        /// <summary>
        /// A null value leaves the receiver's maximum message size at its default; set this before
        /// the receiver is started.
        /// </summary>
        int? EventReceiverMaxReceivedMessageSize { get; set; }

        /// <summary>
        /// Set this before the event receiver is started.
        /// </summary>
        bool EventReceiverBindAdapter { get; set; }

        /// <summary>
        /// A null port lets the receiver pick one; the returned Uri is the address to give devices
        /// as eventReceiverURI.
        /// </summary>
        Uri StartEventReceiver(NetworkInterface nic, short? port, string absolutePath);

        /// <summary>
        /// Same as the NetworkInterface overload, but the adapter is chosen by its ID string.
        /// </summary>
        Uri StartEventReceiver(string networkInterfaceId, short? port, string absolutePath);

        /// <summary>
        /// Raised when the event receiver's address changes; devices that were given the old URI
        /// will need the new one.
        /// </summary>
        event EventHandler<AddressChangedEventArgs> OnEventReceiverAddressChanged;

        /// <summary>
        /// Starts the receiver on an address chosen by the caller rather than one built from an
        /// adapter.
        /// </summary>
        void StartEventReceiver(Uri eventReceiverURI);

        /// <summary>
        /// Reports whether the event receiver is running.
        /// </summary>
        bool EventReceiverStatus { get; }

        void StopEventReceiver();

        /// <summary>
        /// Attaches a device object that already exists instead of building one from a WSDL.
        /// </summary>
        void Connect(ISiLADevice device);

        /// <summary>
        /// Returns the compiler results, contract and endpoint produced from the WSDL instead of a
        /// device object.
        /// </summary>
        void Connect(string wsdlURI, out CompilerResults cResults, out ContractDescription contract,
            out ServiceEndpoint endPoint);

        /// <summary>
        /// customDeviceId replaces the device ID used to identify this device; null leaves it
        /// unset.
        /// </summary>
        ISiLADevice Connect(Uri wsdlURI, string customDeviceId = null);

        /// <summary>
        /// extraTimeout is a span of time added to the timeouts used for this connection.
        /// </summary>
        ISiLADevice Connect(Uri wsdlURI, TimeSpan extraTimeout, string customDeviceId = null);

        ISiLADevice Connect(string wsdlURI, string customDeviceId = null);

        ISiLADevice Connect(string wsdlURI, TimeSpan extraTimeout, string customDeviceId = null);

        /// <summary>
        /// Releases a device obtained through one of the Connect overloads.
        /// </summary>
        void Disconnect(ISiLADevice device);

        /// <summary>
        /// Queries the device at ip and port directly, without a connection; the timeout is in
        /// milliseconds and defaults to 100000, which is 100 seconds.
        /// </summary>
        Status PreConnectGetStatus(IPAddress ip, int webServicePort, int webRequestTimeout = 100000);

        /// <summary>
        /// Same as PreConnectGetStatus, but it also takes the lockId needed when the device is
        /// locked.
        /// </summary>
        GetDeviceIdentificationResponse PreConnectGetDeviceIdentification(IPAddress ip, int webServicePort,
             string lockId, int webRequestTimeout = 100000);

        /// <summary>
        /// The web proxy used for outgoing requests; null means no proxy is set here.
        /// </summary>
        IWebProxy Proxy { get; set; }

        /// <summary>
        /// Proxy settings as a configuration object, next to the Proxy property above.
        /// </summary>
        ProxySettings ProxyConfiguration { get; set; }
    }
}
