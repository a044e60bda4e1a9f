/*
 * Wraps a remote SiLA device as a command client, building on a base class that performs the
 * actual calls. Construction checks the contract name, then queries the device identification, and
 * fails unless a device name comes back. The named commands (Reset, Initialize, Abort, DoContinue,
 * LockDevice, Pause, UnlockDevice, configuration and parameter access) each have public overloads
 * that funnel into one private helper. That helper packs an ordered object array and hands it to
 * __Execute together with the command name, and the BeginInvoke variants run the same helpers
 * through delegates. The DeviceState property tracks the lifecycle: Created in the constructor,
 * ResetInvoked after a Reset call returns, and Disposed at teardown. GetStatus compares
 * identifiers only after a Reset, and two polling monitors are created on first subscription, kept
 * in fields and stopped on dispose.
 */
using SeltaNia.Response;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.Xml;
using System.ServiceModel.Configuration;
using System.Linq;
using SeltaNia.Events;
using System.Threading;
using System.Collections.ObjectModel;
using SeltaNia.API;
using SeltaNia.Monitoring;
using static System.Reflection.IntrospectionExtensions;

namespace SeltaNia
{
    /// <summary>
    /// Only two contract names get past construction (see CheckSupport), so a subclass must pass
    /// one of those exact strings. Subclasses still have to supply the three abstract Execute
    /// members.
    /// </summary>
    public abstract class SiLADevice : SiLACommand, ISiLADevice, ISiLASynchronousCommand, ICommandInvokationInfo, IMandatoryCommands, IAsyncCommands, ICommonCommands, IDisposable, IIMonitoring
    {

        /// <summary>
        /// Raised from GetStatus when the PMSId or DeviceId reported by the device differs from the
        /// local value after a Reset. Handlers run through delegate BeginInvoke, so the caller does
        /// not wait for them.
        /// </summary>
        public event EventHandler<API.GetStatusIdDeviationEventArgs> GetStatusIdDeviation;


        /// <summary>
        /// Status Event
        /// </summary>        
        public event EventHandler<API.StatusEventArgs> StatusEvent
        {
            // Allows a single subscriber. Once a handler is stored, any further add throws until
            // that handler is removed again.
            add
            {
                // A non-null backing field means a handler is already attached. Removing the only
                // handler sets the field back to null, so a new registration is accepted after
                // that.
                if (_statusEventHandle != null)
                    throw new InvalidOperationException("Only one event registration allowed.");

                // The field is null at this point, so += simply stores this one handler.
                _statusEventHandle += value;
            }
            remove
            {
                _statusEventHandle -= value;
            }
        }

        /// <summary>
        /// Data Event
        /// </summary>
        public event EventHandler<API.DataEventArgs> DataEvent
        {
            // Same single-subscriber rule as StatusEvent, applied to the data event field.
            add
            {
                if (_dataEventHandle != null)
                    throw new InvalidOperationException("Only one event registration allowed.");

                _dataEventHandle += value;
            }
            remove
            {
                _dataEventHandle -= value;
            }
        }

        /// <summary>
        /// Generic command entry points left for concrete devices to implement. The named commands
        /// below do not go through these; they call __Execute directly.
        /// </summary>
        public abstract ResponseValue Execute(string commandId, string[] parameter);
        public abstract ResponseValue Execute(string commandId, int? requestId, string lockId, string[] parameter, int responseTimeout);
        public abstract IAsyncResult ExecuteBeginInvoke(string commandId, int? requestId, string lockId, string[] parameters, AsyncCallback callback, int responseTimeout);

        /// <summary>
        /// Set- oder change device lock Id.
        /// </summary>
        public string LockId { get; set; }

        /// <summary>
        /// Get contract (class/interface) name
        /// </summary>
        public string ContractName { get; }

        /// <summary>
        /// Get Device state.
        /// </summary>
        public DeviceState DeviceState { get; private set; }
        public ReadOnlyDictionary<CommandMetaData, List<(string name, Type type)>> GetCommands()
        {
            return base.GetCommands();
        }

        /// <summary>
        /// Get event receiver uri
        /// </summary>
        /// <value>The event receiver URI.</value>
        public string EventReceiverUri
        {
            get
            {
                return EventReceiver.EventReceiverUri;
            }
        }

        /// <summary>
        /// Initial device endpoint uri
        /// </summary>
        public Uri DeviceEndpointUri { get; }

        /// <summary>
        /// Get the PMS identifier
        /// </summary>
        public string PMSId { get; }

        /// <summary>
        /// Get the device identifier.
        /// </summary>
        /// <value>The device identifier.</value>
        public string DeviceId { get; }

        /// <summary>
        /// Filled from the device identification in the constructor. A derived class can overwrite
        /// it later.
        /// </summary>
        public string DeviceName { get; protected set; }
        /// <summary>
        /// Holds the firmware version from the device identification, or null if the identification
        /// lacks it.
        /// </summary>
        public string Version { get; protected set; }
        /// <summary>
        /// Holds the serial number reported by the device identification.
        /// </summary>
        public string SerialNumber { get; protected set; }

        // tcp
        internal TimeSpan TcpOpenTimeout { get { return ((ISiLACommand)this).TcpOpenTimeout; } set { ((ISiLACommand)this).TcpOpenTimeout = value; } }
        /// <summary>
        /// Each TCP timeout property reads and writes through the ISiLACommand interface view of
        /// this object. The value lives wherever that interface member stores it, not in a field of
        /// this class.
        /// </summary>
        internal TimeSpan TcpCloseTimeout { get { return ((ISiLACommand)this).TcpCloseTimeout; } set { ((ISiLACommand)this).TcpCloseTimeout = value; } }
        internal TimeSpan TcpSendTimeout { get { return ((ISiLACommand)this).TcpSendTimeout; } set { ((ISiLACommand)this).TcpSendTimeout = value; } }
        internal TimeSpan TcpReceiveTimeout { get { return ((ISiLACommand)this).TcpReceiveTimeout; } set { ((ISiLACommand)this).TcpReceiveTimeout = value; } }
        /// <summary>
        /// Default response timeout used by every parameterless overload. It starts at -1 and is
        /// passed on unchanged when not set.
        /// </summary>
        public int ResponseTimeout { get; set; } = -1;

        #region private fields
        /// <summary>
        /// Shared GetStatus monitor, created by the first
        /// SubscribeMonitoring(IObserver&lt;Status&gt;) call and reused by every later subscriber.
        /// </summary>
        IObservable<Status> _getStatusMonitor;
        /// <summary>
        /// Shared device identification monitor. The lockId and interval of the first subscription
        /// are fixed into it.
        /// </summary>
        IObservable<DeviceIdentification> _getDeviceIdentificationMonitor;

        /// <summary>
        /// Backing store for StatusEvent. It is read on a worker thread in InvokeStatusEvent and
        /// cleared in Dispose.
        /// </summary>
        private EventHandler<API.StatusEventArgs> _statusEventHandle;
        /// <summary>
        /// Backing store for DataEvent. It is read on a worker thread in InvokeDataEvent and
        /// cleared in Dispose.
        /// </summary>
        private EventHandler<API.DataEventArgs> _dataEventHandle;
        #endregion

        #region construction

        /// <summary>
        /// The base constructor runs first, then the contract check, the identity fields and a
        /// synchronous identification request. Any failure throws, so a constructed instance always
        /// has a non-null DeviceName.
        /// </summary>
        private protected SiLADevice(Assembly device, string contractName, OperationDescriptionCollection operations, ServiceEndpoint endPoint, TimeSpan extraTimeout,
            string pmsId,
            string customDeviceId,
            string lockId) : base(device, contractName, endPoint, operations, extraTimeout)
        {
            // Runs before any field is set or any call is made, so an unknown contract fails with
            // NotSupportedException straight away.
            CheckSupport(contractName);
            this.LockId = lockId;
            this.PMSId = pmsId;
            // If no custom id is given, a new GUID string is used. Example: null gives something
            // like "3f2504e0-4f89-11d3-9a0c-0305e82c3301". That same id is later sent by the
            // parameterless Reset.
            this.DeviceId = customDeviceId ?? Guid.NewGuid().ToString();

            DeviceState = DeviceState.Created;
            // Address may be null, in which case DeviceEndpointUri stays null instead of throwing.
            DeviceEndpointUri = endPoint.Address?.Uri;
            this.ContractName = contractName;

            // Declared outside the try block so the out value can still be read after the
            // exception handling.
            DeviceIdentification deviceIdentification;
            try
            {
                // The lockId argument is passed here rather than the LockId property, although
                // both hold the same value at this point.
                var result = GetDeviceIdentification(lockId, out deviceIdentification);

                // A non-success code is turned into a DeviceException, so construction never
                // completes against a device that refused identification.
                if (result.ReturnCode != ReturnCode.Success)
                {
                    // One specific return code gets the fixed "Invalid lockId." message. Every
                    // other failure code is reported as the code followed by the device message.
                    if (result.ReturnCode == 5)
                    {
                        throw new DeviceException("Invalid lockId.");
                    }
                    else
                    {
                        throw new DeviceException(result.ReturnCode + " " + result.Message);
                    }
                }
            }
            catch (CommandException ex)
            {
                // A CommandException from the call is rewrapped as a DeviceException with the
                // original kept as the inner exception. Callers of the constructor therefore only
                // need to catch DeviceException for command failures.
                throw new DeviceException(ex.Message, ex);
            }
            catch (Exception)
            {
                // Any other exception is rethrown unchanged, with its stack trace kept.
                throw;
            }

            // A null identification leaves all three properties null, and the DeviceName check
            // below then rejects it.
            this.DeviceName = deviceIdentification?.DeviceName;
            this.Version = deviceIdentification?.DeviceFirmwareVersion;
            this.SerialNumber = deviceIdentification?.DeviceSerialNumber;

            // A device that reports success but no name is still rejected, which is why DeviceName
            // can be relied on to be non-null afterwards.
            if (this.DeviceName == null)
                throw new DeviceException("Invalid DeviceName NULL.");
        }

        /// <summary>
        /// The check uses exact ordinal comparison, so case or whitespace differences in the
        /// contract name are rejected. Example: "selnovikscila" throws NotSupportedException.
        /// </summary>
        private static void CheckSupport(string contractName)
        {
            bool supported = false;
            if (string.Equals("SelnovikSCILA", contractName, StringComparison.Ordinal))
                supported = true;
            if (string.Equals("SelnovikSiLAServiceProvider", contractName, StringComparison.Ordinal))
                supported = true;
            if (!supported)
            {
                throw new NotSupportedException("Not supported.");
            }
        }

        #endregion

        #region Status

        /// <summary>
        /// Requests the from the device current status.
        /// </summary>
        /// <param name="status">The current status</param>
        public new SiLAReturnValue GetStatus(out Status status)
        {
            // The base call runs first, and its result is returned unchanged whatever the
            // identifier checks below find.
            SiLAReturnValue result = base.GetStatus(out status);

            // Identifiers are compared only after Reset has run through this object, because Reset
            // is the call that sends PMSId and DeviceId to the device. Before that, a mismatch is
            // not reported.
            if (DeviceState == DeviceState.ResetInvoked)
            {
                // The comparison is ordinal string inequality, so a null on one side and a value
                // on the other also counts as a deviation.
                if (this.PMSId != status.PMSId)
                {
                    // The event is raised asynchronously with no callback, so GetStatus does not
                    // wait for handlers or see their exceptions. A mismatch in both identifiers
                    // raises two separate events.
                    GetStatusIdDeviation?.BeginInvoke(this, new API.GetStatusIdDeviationEventArgs()
                    {
                        Message = $"PMSId of device '{status.PMSId}' doesn't match local '{this.PMSId}'."
                    }, null, null);
                }

                // Checked independently of the PMSId test above, so either or both deviations can
                // be reported in one call.
                if (this.DeviceId != status.DeviceId)
                {
                    GetStatusIdDeviation?.BeginInvoke(this, new API.GetStatusIdDeviationEventArgs()
                    {
                        Message = $"DeviceId of device '{status.DeviceId}' doesn't match local '{this.DeviceId}'."
                    }, null, null);
                }


            }


            return result;
        }

        /// <summary>
        /// Requests the from the device current status synchronously.
        /// </summary>
        /// <param name="requestId"></param>
        /// <param name="status">The current status</param>
        /// <returns>The `GetStatus` response value.</returns>
        public new SiLAReturnValue GetStatus(int requestId, out Status status)
        {
            // This overload passes requestId to the base call and then performs the same
            // post-Reset identifier checks as the overload above.
            SiLAReturnValue result = base.GetStatus(requestId, out status);

            // Same ResetInvoked gate as the first GetStatus overload.
            if (DeviceState == DeviceState.ResetInvoked)
            {
                if (this.PMSId != status.PMSId)
                {
                    GetStatusIdDeviation?.BeginInvoke(this, new API.GetStatusIdDeviationEventArgs()
                    {
                        Message = $"PMSId of device '{status.PMSId}' doesn't match local '{this.PMSId}'."
                    }, null, null);
                }

                if (this.DeviceId != status.DeviceId)
                {
                    GetStatusIdDeviation?.BeginInvoke(this, new API.GetStatusIdDeviationEventArgs()
                    {
                        Message = $"DeviceId of device '{status.DeviceId}' doesn't match local '{this.DeviceId}'."
                    }, null, null);
                }


            }


            return result;
        }
        #endregion
        #region GetDeviceIdentification

        /// <summary>
        /// Uses the current LockId property, so changing LockId after construction changes which
        /// lock id this call sends.
        /// </summary>
        public SiLAReturnValue GetDeviceIdentification(out DeviceIdentification deviceDescription)
        {
            return GetDeviceIdentification(LockId, out deviceDescription);
        }
        #endregion


        #region Reset



        /// <summary>
        /// The command acknowledges every command, clears all async errors,
        /// sets the PMSId, DeviceId and resets the state to state=standby.
        /// The Reset Command can be invoked even when an Error or a UserAction is
        /// requested. After every power-on the SiLA Server(PCU) is in state
        /// “initialized”, i.e. only Reset and LockDevice and UnlockDevice with
        /// the right lockId are acknowledged and possible. Reset transfers the
        /// status to “standby”. Uses the lock id, device id, event receiver uri
        /// and PMS id of this device.
        /// </summary>
        /// <returns>The `Reset` response value.</returns>
        public ResponseValue Reset()
        {
            // Sends the stored LockId, DeviceId, EventReceiverUri and PMSId, with no
            // error-handling timeout and simulation off. EventReceiverUri must be non-null or
            // _Reset throws.
            return _Reset(default(int?), this.LockId, this.DeviceId, this.EventReceiverUri, this.PMSId, default(TimeSpan?), false, this.ResponseTimeout);
        }

        /// <summary>
        /// The command acknowledges every command, clears all async errors,
        /// sets the PMSId, DeviceId and resets the state to state=standby.
        /// The Reset Command can be invoked even when an Error or a UserAction is
        /// requested. After every power-on the SiLA Server(PCU) is in state
        /// “initialized”, i.e. only Reset and LockDevice and UnlockDevice with
        /// the right lockId are acknowledged and possible. Reset transfers the
        /// status to “standby”.
        /// </summary>
        /// <param name="requestId">Moniker associated with the request. The same requestId is returned by the related response</param>
        /// <param name="lockId">
        /// In order to prevent 3rd parties to interfere with this PMS, a device
        /// can be locked via lockdevice command.
        /// </param>
        /// <param name="deviceId">Identifier of the device. This is a string with a max. length of 256 characters.</param>
        /// <param name="eventReceiverURI"> This is the URI of the Event Receiver subscribing to the associated events.
        /// Event Receiver is a String with a max. length of 256 characters.</param>
        /// <param name="pmsId">
        /// Identifier of the PMS. This is a string with a max. length of 256 characters
        /// </param>
        /// <param name="errorHandlingTimeout">Optional error handling timeout.</param>
        /// <param name="simulationMode">This parameter defines, whether the PMS should run
        /// in simulation( true) or in real mode(false)
        /// </param>
        /// <param name="responseTimeout">Response timeout.</param>
        /// <returns>The `Reset` response value.</returns>
        public ResponseValue Reset(int? requestId, string lockId, string deviceId, string eventReceiverURI, string pmsId, TimeSpan? errorHandlingTimeout, bool simulationMode, int responseTimeout)
        {
            // Passes all arguments straight through, so the caller supplies identifiers that may
            // differ from the ones stored on this object.
            return _Reset(requestId, lockId, deviceId, eventReceiverURI, pmsId, errorHandlingTimeout, simulationMode, responseTimeout);
        }
        #endregion
        /// <summary>
        /// Shared by the synchronous and asynchronous Reset calls. A null deviceId or
        /// eventReceiverURI is rejected before anything is sent, while lockId and PMSId may be
        /// null.
        /// </summary>
        ResponseValue _Reset(int? requestId, string lockId, string deviceId, string eventReceiverURI, string PMSId, TimeSpan? errorHandlingTimeout, bool simulationMode, int responseTimeout)
        {
            if (deviceId == null)
            {
                throw new ArgumentNullException("deviceId");
            }
            if (eventReceiverURI == null)
            {
                throw new ArgumentNullException("eventReceiverURI");
            }


            // The array order is the order handed to __Execute for "Reset", so moving an element
            // changes which value lands in which slot. A null requestId stays null.
            object[] parameters =
            {
                    requestId ?? default(int?),
                    lockId,
                    deviceId,
                    eventReceiverURI,
                    PMSId,
                    errorHandlingTimeout.HasValue ? XmlConvert.ToString(errorHandlingTimeout.Value) : null,
                    simulationMode,
                };

            // If __Execute throws, the next line is skipped and DeviceState keeps its previous
            // value.
            var result = __Execute("Reset", parameters, responseTimeout);

            // Set whenever __Execute returns, whatever return code the result carries. From here
            // on, GetStatus starts comparing identifiers.
            DeviceState = DeviceState.ResetInvoked;

            return result;
        }

        #region Initialize
        /// <summary>
        /// Set device to initial state
        /// </summary>
        /// <returns>The `Initialize` response value.</returns>
        public ResponseValue Initialize()
        {
            // Uses the stored LockId and ResponseTimeout with no request id.
            return _Initialize(default(int?), this.LockId, this.ResponseTimeout);
        }
        public ResponseValue Initialize(int? requestId, string lockId, int responseTimeout)
        {
            return _Initialize(requestId, lockId, responseTimeout);
        }
        /// <summary>
        /// Sends only the request id and lock id. Unlike LockDevice and UnlockDevice, no null check
        /// is made here.
        /// </summary>
        ResponseValue _Initialize(int? requestId, string lockId, int responseTimeout)
        {
            object[] parameters =
            {
                    requestId ?? default(int?),
                    lockId,
                };

            return __Execute("Initialize", parameters, responseTimeout);
        }
        #endregion

        #region Abort
        /// <summary>
        /// Uses the stored LockId and ResponseTimeout.
        /// </summary>
        public ResponseValue Abort()
        {
            return _Abort(null, this.LockId, this.ResponseTimeout);
        }
        public ResponseValue Abort(int? requestId, string lockId, int responseTimeout)
        {
            return _Abort(requestId, lockId, responseTimeout);
        }
        /// <summary>
        /// Passes the request id and lock id to __Execute under the name "Abort".
        /// </summary>
        ResponseValue _Abort(int? requestId, string lockId, int responseTimeout)
        {
            object[] parameters =
            {
                    requestId ?? default(int?),
                    lockId,
                };

            return __Execute("Abort", parameters, responseTimeout);
        }
        #endregion

        #region Continue

        /// <summary>
        /// Uses the stored LockId and ResponseTimeout.
        /// </summary>
        public ResponseValue DoContinue()
        {
            return _DoContinue(default(int?), this.LockId, this.ResponseTimeout);
        }
        public ResponseValue DoContinue(int? requestId, string lockId, int responseTimeout)
        {
            return _DoContinue(requestId, lockId, responseTimeout);
        }
        /// <summary>
        /// Packs the request id and lock id and executes "DoContinue".
        /// </summary>
        ResponseValue _DoContinue(int? requestId, string lockId, int responseTimeout)
        {
            object[] parameters =
            {
                    requestId ?? default(int?),
                    lockId,
                };

            return __Execute("DoContinue", parameters, responseTimeout);
        }
        #endregion

        #region LockDevice

        /// <summary>
        /// Sends the stored LockId with no lock timeout. LockId and EventReceiverUri must both be
        /// non-null, otherwise _LockDevice throws ArgumentNullException.
        /// </summary>
        public ResponseValue LockDevice()
        {
            return _LockDevice(default(int?), this.LockId, default(TimeSpan?), this.EventReceiverUri, this.PMSId, this.ResponseTimeout);
        }

        /// <summary>
        /// Only the request id and response timeout fall back to defaults here. The lock id is
        /// still taken from the LockId property.
        /// </summary>
        public ResponseValue LockDevice(TimeSpan? lockTimeout, string eventReceiverURI, string pmsId)
        {
            return _LockDevice(default(int?), this.LockId, lockTimeout, eventReceiverURI, pmsId, this.ResponseTimeout);
        }

        /// <summary>
        /// Locks the device.
        /// </summary>
        /// <param name="requestId">Moniker associated with the request. The same requestId is returned by the related response</param>
        /// <param name="lockId">
        /// In order to prevent 3rd parties to interfere with this PMS, a device
        /// can be locked via lockdevice command.
        /// </param>
        /// <returns>The `LockDevice` response value.</returns>
        public ResponseValue LockDevice(int? requestId, string lockId, TimeSpan? lockTimeout, string eventReceiverURI, string pmsId, int responseTimeout)
        {
            return _LockDevice(requestId, lockId, lockTimeout, eventReceiverURI, pmsId, responseTimeout);
        }
        /// <summary>
        /// Rejects a null lockId or eventReceiverURI before building the request, because locking
        /// has no meaning without both. PMSId may be null.
        /// </summary>
        ResponseValue _LockDevice(int? requestId, string lockId, TimeSpan? lockTimeout, string eventReceiverURI, string PMSId, int responseTimeout)
        {
            if (lockId == null)
            {
                throw new ArgumentNullException("lockId");
            }
            if (eventReceiverURI == null)
            {
                throw new ArgumentNullException("eventReceiverURI");
            }


            // A missing lockTimeout is sent as null. A value is formatted as an XML duration, for
            // example 5 minutes becomes "PT5M".
            string lockTimeoutString = null;
            if (lockTimeout.HasValue)
            {
                lockTimeoutString = XmlConvert.ToString(lockTimeout.Value);
            }

            // Element order is what __Execute receives for "LockDevice". Unlike Reset, there is no
            // simulation flag here.
            object[] parameters =
            {
                    requestId ?? default(int?),
                    lockId,                
                    lockTimeoutString,              
                    eventReceiverURI,                
                    PMSId              
                };

            return __Execute("LockDevice", parameters, responseTimeout);
        }
        #endregion

        #region Pause
        /// <summary>
        /// default here is default(int?), so no request id is sent, the same as in the other
        /// parameterless overloads.
        /// </summary>
        public ResponseValue Pause()
        {
            return _Pause(default, this.LockId, this.ResponseTimeout);
        }
        public ResponseValue Pause(int? requestId, string lockId, int responseTimeout)
        {
            return _Pause(requestId, lockId, responseTimeout);
        }
        /// <summary>
        /// Packs the request id and lock id and executes "Pause".
        /// </summary>
        ResponseValue _Pause(int? requestId, string lockId, int responseTimeout)
        {
            object[] parameters =
            {
                    requestId ?? default(int?),
                    lockId,
                };

            return __Execute("Pause", parameters, responseTimeout);
        }
        #endregion

        #region UnlockDevice

        /// <summary>
        /// Uses the stored LockId, which must be non-null or _UnlockDevice throws.
        /// </summary>
        public ResponseValue UnlockDevice()
        {
            return _UnlockDevice(default(int?), this.LockId, this.ResponseTimeout);
        }

        public ResponseValue UnlockDevice(int? requestId, string lockId, int responseTimeout)
        {
            return _UnlockDevice(requestId, lockId, responseTimeout);
        }
        /// <summary>
        /// Rejects a null lockId before sending, since unlocking needs the id that was used to
        /// lock.
        /// </summary>
        ResponseValue _UnlockDevice(int? requestId, string lockId, int responseTimeout)
        {
            if (lockId == null)
            {
                throw new ArgumentNullException("lockId");
            }

            object[] parameters =
            {
                        requestId ?? default(int?),
                        lockId
                    };

            return __Execute("UnlockDevice", parameters, responseTimeout);
        }
        #endregion
        #region Async

        /// <summary>
        /// Runs _Reset on a delegate BeginInvoke. The AsyncState is a two-element array holding an
        /// EndInvokeDelegate wrapping dlg.EndInvoke and the command name, so a callback can finish
        /// the call and tell which command it was.
        /// </summary>
        public IAsyncResult ResetBeginInvoke(string deviceId, string eventReceiverUri, string pmsId, TimeSpan? errorHandlingTimeout, bool simulationMode, AsyncCallback callback, int responseTimeout = -1)
        {
            Func<int?, string, string, string, string, TimeSpan?, bool, int, ResponseValue> dlg = _Reset;
            // Uses the stored LockId and no request id. The deviceId, eventReceiverUri and pmsId
            // values come from the caller, not from the object's own properties.
            return dlg.BeginInvoke(default(int?), this.LockId, deviceId, eventReceiverUri, pmsId, errorHandlingTimeout, simulationMode, responseTimeout, callback, new object[] { new EndInvokeDelegate<ResponseData>(dlg.EndInvoke), "Reset" });
        }
        /// <summary>
        /// Same as above, but with a caller-supplied request id and lock id.
        /// </summary>
        public IAsyncResult ResetBeginInvoke(int? requestId, string lockId, string deviceId, string eventReceiverUri, string pmsId, TimeSpan? errorHandlingTimeout, bool simulationMode, AsyncCallback callback, int responseTimeout = -1)
        {
            Func<int?, string, string, string, string, TimeSpan?, bool, int, ResponseValue> dlg = _Reset;
            return dlg.BeginInvoke(requestId, lockId, deviceId, eventReceiverUri, pmsId, errorHandlingTimeout, simulationMode, responseTimeout, callback, new object[] { new EndInvokeDelegate<ResponseData>(dlg.EndInvoke), "Reset" });
        }


        /// <summary>
        /// Every BeginInvoke method below follows the same pattern: bind the private helper to a
        /// Func, start it, and pass the end delegate plus the command name as state.
        /// </summary>
        public IAsyncResult InitializeBeginInvoke(AsyncCallback callback, int responseTimeout = -1)
        {
            Func<int?, string, int, ResponseValue> dlg = _Initialize;
            return dlg.BeginInvoke(default(int?), this.LockId, responseTimeout, callback, new object[] { new EndInvokeDelegate<ResponseData>(dlg.EndInvoke), "Initialize" });
        }
        public IAsyncResult InitializeBeginInvoke(int? requestId, string lockId, AsyncCallback callback, int responseTimeout = -1)
        {
            Func<int?, string, int, ResponseValue> dlg = _Initialize;
            return dlg.BeginInvoke(requestId, lockId, responseTimeout, callback, new object[] { new EndInvokeDelegate<ResponseData>(dlg.EndInvoke), "Initialize" });
        }


        public IAsyncResult AbortBeginInvoke(AsyncCallback callback, int responseTimeout = -1)
        {
            Func<int?, string, int, ResponseValue> dlg = _Abort;
            return dlg.BeginInvoke(default(int?), this.LockId, responseTimeout, callback, new object[] { new EndInvokeDelegate<ResponseData>(dlg.EndInvoke), "Abort" });
        }
        public IAsyncResult AbortBeginInvoke(int? requestId, string lockId, AsyncCallback callback, int responseTimeout = -1)
        {
            Func<int?, string, int, ResponseValue> dlg = _Abort;
            return dlg.BeginInvoke(requestId, lockId, responseTimeout, callback, new object[] { new EndInvokeDelegate<ResponseData>(dlg.EndInvoke), "Abort" });
        }


        public IAsyncResult DoContinueBeginInvoke(AsyncCallback callback, int responseTimeout = -1)
        {
            Func<int?, string, int, ResponseValue> dlg = _DoContinue;
            return dlg.BeginInvoke(default(int?), this.LockId, responseTimeout, callback, new object[] { new EndInvokeDelegate<ResponseData>(dlg.EndInvoke), "DoContinue" });
        }
        public IAsyncResult DoContinueBeginInvoke(int? requestId, string lockId, AsyncCallback callback, int responseTimeout = -1)
        {
            Func<int?, string, int, ResponseValue> dlg = _DoContinue;
            return dlg.BeginInvoke(requestId, lockId, responseTimeout, callback, new object[] { new EndInvokeDelegate<ResponseData>(dlg.EndInvoke), "DoContinue" });
        }

        /// <summary>
        /// The argument checks in _LockDevice run on the delegate's worker, so a null lockId
        /// surfaces when the call is ended, not when it is started.
        /// </summary>
        public IAsyncResult LockDeviceBeginInvoke(int? requestId, string lockId, TimeSpan? lockTimeout, string eventReceiverURI, string PMSId, AsyncCallback callback, int responseTimeout = -1)
        {
            Func<int?, string, TimeSpan?, string, string, int, ResponseValue> dlg = _LockDevice;
            return dlg.BeginInvoke(requestId, lockId, lockTimeout, eventReceiverURI, PMSId, responseTimeout, callback, new object[] { new EndInvokeDelegate<ResponseData>(dlg.EndInvoke), "LockDevice" });
        }
        /// <summary>
        /// Same as the overload above, but without a request id.
        /// </summary>
        public IAsyncResult LockDeviceBeginInvoke(string lockId, TimeSpan? lockTimeout, string eventReceiverURI, string PMSId, AsyncCallback callback, int responseTimeout = -1)
        {
            Func<int?, string, TimeSpan?, string, string, int, ResponseValue> dlg = _LockDevice;
            return dlg.BeginInvoke(default(int?), lockId, lockTimeout, eventReceiverURI, PMSId, responseTimeout, callback, new object[] { new EndInvokeDelegate<ResponseData>(dlg.EndInvoke), "LockDevice" });
        }


        public IAsyncResult PauseBeginInvoke(AsyncCallback callback, int responseTimeout = -1)
        {
            Func<int?, string, int, ResponseValue> dlg = _Pause;
            return dlg.BeginInvoke(default(int?), this.LockId, responseTimeout, callback, new object[] { new EndInvokeDelegate<ResponseData>(dlg.EndInvoke), "Pause" });
        }
        public IAsyncResult PauseBeginInvoke(int? requestId, string lockId, AsyncCallback callback, int responseTimeout = -1)
        {
            Func<int?, string, int, ResponseValue> dlg = _Pause;
            return dlg.BeginInvoke(requestId, lockId, responseTimeout, callback, new object[] { new EndInvokeDelegate<ResponseData>(dlg.EndInvoke), "Pause" });
        }

        /// <summary>
        /// Runs _UnlockDevice asynchronously, with the same state array layout as the other
        /// BeginInvoke methods.
        /// </summary>
        public IAsyncResult UnlockDeviceBeginInvoke(int? requestId, string lockId, AsyncCallback callback, int responseTimeout = -1)
        {
            Func<int?, string, int, ResponseValue> dlg = _UnlockDevice;
            return dlg.BeginInvoke(requestId, lockId, responseTimeout, callback, new object[] { new EndInvokeDelegate<ResponseData>(dlg.EndInvoke), "UnlockDevice" });
        }

        public IAsyncResult UnlockDeviceBeginInvoke(string lockId, AsyncCallback callback, int responseTimeout = -1)
        {
            Func<int?, string, int, ResponseValue> dlg = _UnlockDevice;
            return dlg.BeginInvoke(default(int?), lockId, responseTimeout, callback, new object[] { new EndInvokeDelegate<ResponseData>(dlg.EndInvoke), "UnlockDevice" });
        }
        #endregion

        /// <summary>
        /// Uses the stored LockId and ResponseTimeout with no request id.
        /// </summary>
        public ResponseValue GetConfiguration(int? configLevel, string password)
        {
            return _GetConfiguration(default(int?), this.LockId, configLevel, password, this.ResponseTimeout);
        }

        public ResponseValue GetConfiguration(int? requestId, string lockId, int? configLevel, string password, int responseTimeout)
        {
            return _GetConfiguration(requestId, lockId, configLevel, password, responseTimeout);
        }
        /// <summary>
        /// The array carries the request id, lock id, optional config level and password, in that
        /// order, for "GetConfiguration".
        /// </summary>
        ResponseValue _GetConfiguration(int? requestId, string lockId, int? configLevel, string password, int responseTimeout)
        {
            object[] parameters =
           {
                requestId ?? default(int?),
                lockId,
                configLevel ?? default(int?),
                password
            };

            return __Execute("GetConfiguration", parameters, responseTimeout);
        }
        /// <summary>
        /// Uses the stored LockId and ResponseTimeout.
        /// </summary>
        public ResponseValue SetConfiguration(int? configLevel, string password, string configXML)
        {
            return _SetConfiguration(default(int?), this.LockId, configLevel, password, configXML, this.ResponseTimeout);
        }

        public ResponseValue SetConfiguration(int? requestId, string lockId, int? configLevel, string password, string configXML, int responseTimeout)
        {
            return _SetConfiguration(requestId, lockId, configLevel, password, configXML, responseTimeout);
        }
        /// <summary>
        /// Same layout as _GetConfiguration, with the configuration XML appended as the last
        /// element.
        /// </summary>
        ResponseValue _SetConfiguration(int? requestId, string lockId, int? configLevel, string password, string configXML, int responseTimeout)
        {
            object[] parameters =
            {
                requestId ?? default(int?),
                lockId,
                configLevel ?? default(int?),
                password,
                configXML
            };

            return __Execute("SetConfiguration", parameters, responseTimeout);
        }

        /// <summary>
        /// Uses the stored LockId and ResponseTimeout.
        /// </summary>
        public ResponseValue GetParameters()
        {
            return _GetParameters(default(int?), this.LockId, this.ResponseTimeout);
        }
        public ResponseValue GetParameters(int? requestId, string lockId, int responseTimeout)
        {
            return _GetParameters(requestId, lockId, responseTimeout);
        }
        /// <summary>
        /// Packs the request id and lock id and executes "GetParameters".
        /// </summary>
        ResponseValue _GetParameters(int? requestId, string lockId, int responseTimeout)
        {
            object[] parameters =
            {
                requestId ?? default(int?),            
                lockId,
            };

            return __Execute("GetParameters", parameters, responseTimeout);
        }

        /// <summary>
        /// Uses the stored LockId and ResponseTimeout.
        /// </summary>
        public ResponseValue SetParameters(string paramsXML)
        {
            return _SetParameters(default(int?), this.LockId, paramsXML, this.ResponseTimeout);
        }
        public ResponseValue SetParameters(int? requestId, string lockId, string paramsXML, int responseTimeout)
        {
            return _SetParameters(requestId, lockId, paramsXML, responseTimeout);
        }
        /// <summary>
        /// The parameter XML string is passed as the third element, after the request id and lock
        /// id.
        /// </summary>
        ResponseValue _SetParameters(int? requestId, string lockId, string paramsXML, int responseTimeout)
        {
            object[] parameters =
            {
                requestId ?? default(int?),            
                lockId,
                paramsXML
            };

            return __Execute("SetParameters", parameters, responseTimeout);
        }


        #region Generic Monitoring

        /// <summary>
        /// Use this function to request the generic monitoring interface.
        /// </summary>
        /// <param name="lockId"></param>
        /// <returns></returns>
        IDisposable IIMonitoring.SubsribeMonitoring(IObserver<ResponseData> observer, int interval, string lockId, string commandId, object[] parameter)
        {
            // ueber diese Prozedur werden alle Monitoring-Anfragen gestellt
            var monitor = new AnyCommandMonitor(this, commandId, lockId, parameter);
            // The observer is attached before Start is called. Each call creates its own monitor,
            // not shared with any other, and the returned handle is the subscription.
            var subscribeDisposable = monitor.Subscribe(observer);
            // The interval is handed to the monitor's Start as given.
            monitor.Start(interval);
            return subscribeDisposable;
        }
        #endregion

        #region Monitoring-Support

        /// <summary>
        /// Monitoring via GetStatus. 
        /// </summary>
        /// <param name="observer">The object that is to receive notifications.</param>
        /// <param name="lockId">Set the lockId.</param>
        /// <param name="interval">Interval.</param>
        /// <returns>An object that stops notifications when <see cref="IDisposable.Dispose"/> is invoked.</returns>
        public IDisposable SubscribeMonitoring(IObserver<Status> observer, int interval, string lockId = null)
        {
            // The first caller creates and starts the shared monitor with its interval. Later
            // callers join that monitor, and their interval is used only if a restart is needed.
            if (_getStatusMonitor == null)
            {
                // This monitor is built from this device alone. The lockId parameter is not passed
                // to it.
                _getStatusMonitor = new GetStatusMonitor(this);
                (_getStatusMonitor as AMonitorBase).Start(interval);
            }

            // Subscribing to an existing monitor can throw InvalidOperationException. In that case
            // the monitor is restarted with the caller's interval and subscription is tried once
            // more. A second failure propagates to the caller.
            try
            {
                return _getStatusMonitor.Subscribe(observer);
            }
            catch (InvalidOperationException)
            {
                (_getStatusMonitor as AMonitorBase).Restart(interval);
                // This retry is not wrapped in another catch, so an exception here reaches the
                // caller.
                return _getStatusMonitor.Subscribe(observer);
            }

        }
        /// <summary>
        /// Monitoring via GetDeviceIdentification. 
        /// </summary>
        /// <param name="observer">The object that is to receive notifications.</param>
        /// <param name="lockId">Set the lockId.</param>
        /// <param name="interval">Interval.</param>
        /// <returns>An object that stops notifications when <see cref="IDisposable.Dispose"/> is invoked.</returns>
        public IDisposable SubscribeMonitoring(IObserver<DeviceIdentification> observer, int interval, string lockId = null)
        {
            // Created once. Later calls ignore both interval and lockId and just add an observer
            // to the existing monitor.
            if (_getDeviceIdentificationMonitor == null)
            {
                // The lockId of the first subscriber is fixed into the monitor.
                _getDeviceIdentificationMonitor = new GetDeviceIdentificationMonitor(this, lockId);
                (_getDeviceIdentificationMonitor as AMonitorBase).Start(interval);
            }

            // No restart handling here, unlike the Status overload.
            return _getDeviceIdentificationMonitor.Subscribe(observer);
        }


        #endregion

        #region Dispose support 
        /// <summary>
        /// Guards Dispose so its body runs only once per instance.
        /// </summary>
        private bool disposedValue = false;
        /// <summary>
        /// Raised once at the end of the first Dispose, then cleared.
        /// </summary>
        public event EventHandler Disposed;

        /// <summary>
        /// Throwing the connection to the device.
        /// </summary>
        public void Close()
        {
            // Close and Dispose have the same effect.
            this.Dispose();
        }

        /// <summary>
        /// Clears handlers, stops both monitors, marks the object Disposed, runs the base dispose,
        /// and then notifies Disposed subscribers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first one.
            if (!disposedValue)
            {
                // Event handlers are cleared only on an explicit dispose. The monitors below are
                // stopped in either case.
                if (disposing)
                {
                    this._statusEventHandle = null;
                    this._dataEventHandle = null;
                }

                (_getStatusMonitor as AMonitorBase)?.Stop();
                (_getDeviceIdentificationMonitor as AMonitorBase)?.Stop();

                // Set before the base dispose runs, so a reentrant call does nothing even if later
                // steps throw.
                disposedValue = true;
                DeviceState = DeviceState.Disposed;

                // The base dispose runs before the Disposed event, so handlers see an
                // already-disposed device.
                base.Dispose(disposing);
                // This is the last step, so an exception thrown by a handler skips only the
                // clearing of the event on the next line.
                Disposed?.Invoke(this, EventArgs.Empty);
                // Clearing the event drops subscriber references, and a repeat Dispose would not
                // fire it anyway.
                Disposed = null;
            }
        }
        #endregion

        #region InvokeEvents

        /// <summary>
        /// Each status event gets its own new thread, so the caller never blocks on the handler.
        /// Events raised close together may reach the handler in any order.
        /// </summary>
        internal void InvokeStatusEvent(SiLAReturnValue returnValue, EventDescription eventDescription)
        {
            new Thread(delegate ()
                {
                    // The handler field is read when the thread runs, not when it is started. If
                    // Dispose clears it in between, the event is silently dropped.
                    _statusEventHandle?.Invoke(this, new API.StatusEventArgs()
                    {
                        ReturnValue = returnValue,
                        EventDescription = eventDescription,
                        Device = this,
                    });
                }).Start();
        }
        /// <summary>
        /// Same one-thread-per-event delivery as InvokeStatusEvent, carrying the request id,
        /// command id and data to the single DataEvent handler.
        /// </summary>
        internal void InvokeDataEvent(int requestId, string commandId, ResponseData dataValue)
        {
            new Thread(delegate ()
                {

                    // The field is read on the worker thread, so a handler removed after the call
                    // but before the thread runs is not invoked.
                    _dataEventHandle?.Invoke(this, new API.DataEventArgs()
                    {
                        Device = this,
                        RequestId = requestId,
                        CommandId = commandId,
                        DataValue = dataValue,
                    });

                }).Start();
        }
        #endregion
    }
}
