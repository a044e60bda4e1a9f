/*
 * Wraps a WCF client proxy, loaded from an assembly, and runs a device's commands on it through
 * reflection. The constructor finds the proxy class for the contract, indexes its methods, and
 * builds the client. An asynchronous command runs in two steps. _BeginExecute registers the
 * request id with the shared EventBridge, calls the proxy method, and accepts only a synchronous
 * reply with return code 2. _EndExecute then waits on the bridge's handle for a response event, a
 * timeout, or a cancel or reset. GetStatus and GetDeviceIdentification skip the bridge and read
 * the proxy's out parameters directly.
 */
using SeltaNia.API;
using SeltaNia.Connection;
using SeltaNia.Events;
using SeltaNia.Response;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using System.Xml;

namespace SeltaNia
{
    public class SiLACommand : ISiLACommand, IAsyncCommands, ICommandInvokationInfo, IDisposable, ISiLASynchronousCommand
    {
        /// <summary>
        /// Assembly holding the proxy class; PrepareInstance searches its types, and the
        /// constructor instantiates one of them.
        /// </summary>
        private readonly Assembly _device;
        /// <summary>
        /// Interface name that the proxy class must implement; it is matched through
        /// Type.GetInterface.
        /// </summary>
        private readonly string _contractName;
        private readonly ServiceEndpoint _endPoint;
        /// <summary>
        /// Operation descriptions; the j-th entry supplies the WSDL documentation for the j-th
        /// proxy method found in PrepareInstance.
        /// </summary>
        private readonly OperationDescriptionCollection _operations;
        /// <summary>
        /// Margin added to every response wait in WaitForResponseEvent, both to an explicit timeout
        /// and to the device's estimated duration.
        /// </summary>
        private readonly TimeSpan _extraTimeout;
        /// <summary>
        /// The proxy client built in the constructor; every command is invoked on this object, and
        /// Dispose closes it.
        /// </summary>
        private readonly object _clientInstance;
        /// <summary>
        /// Proxy methods keyed by name, ignoring case, so "getstatus" and "GetStatus" find the same
        /// MethodInfo.
        /// </summary>
        private ReadOnlyDictionary<string, MethodInfo> _commands;
        /// <summary>
        /// Shared bridge that pairs request ids with wait handles and later hands back the response
        /// data for each id.
        /// </summary>
        private readonly EventBridge _bridge = EventBridge.GetInstance();
        /// <summary>
        /// At most one subscriber is allowed; the event accessors below enforce this.
        /// </summary>
        private EventHandler<SynchronousCommandEventArgs> _synchronousCommandInvokationInfoHandle;
        private EventHandler<AsynchronousCommandEventArgs> _asynchronousCommandInvokationInfoHandle;
        private bool disposedValue;
        /// <summary>
        /// Built once in PrepareInstance; each entry holds the metadata of one command and its list
        /// of input parameters.
        /// </summary>
        private Dictionary<CommandMetaData, List<(string, Type)>> _commandParamsDict = new Dictionary<CommandMetaData, List<(string, Type)>>();


        /// <summary>
        /// Arguments are checked in order, so the first null one decides which
        /// ArgumentNullException is thrown. A MissingMethodException, NotSupportedException or
        /// BadImageFormatException during setup becomes a DeviceException; every other exception
        /// passes through unchanged.
        /// </summary>
        internal SiLACommand(Assembly device, string contractName, ServiceEndpoint endPoint, OperationDescriptionCollection operations, TimeSpan extraTimeout)
        {
            _device = device ?? throw new ArgumentNullException(nameof(device));
            _contractName = contractName ?? throw new ArgumentNullException(nameof(contractName));
            _endPoint = endPoint ?? throw new ArgumentNullException(nameof(endPoint));
            _operations = operations ?? throw new ArgumentNullException(nameof(operations));
            _extraTimeout = extraTimeout;

            try
            {
                // Must run first: it fills _commands and _commandParamsDict and returns the proxy
                // type that is instantiated below.
                Type serviceContract = PrepareInstance();
                BindingElementCollection bindingElements = _endPoint.Binding.CreateBindingElements();

                // Turn decompression off
                bindingElements.Find<HttpTransportBindingElement>().DecompressionEnabled = false;
                // A CustomBinding is built from the modified element collection so that the
                // decompression change takes effect on the client.
                CustomBinding serverBinding = new CustomBinding(bindingElements);
                // Creates the proxy through its (Binding, EndpointAddress) constructor, choosing
                // the type by its simple name.
                _clientInstance = _device.CreateInstance(serviceContract.Name, false, BindingFlags.CreateInstance, null, new object[] { serverBinding, _endPoint.Address }, CultureInfo.CurrentCulture, null);

                // The proxy's own Endpoint is read back through reflection, because the logging
                // behaviour has to go on the client's endpoint and not on _endPoint.
                var clientEndPoint = (ServiceEndpoint)_clientInstance.GetType().GetProperty("Endpoint").GetValue(_clientInstance);
                IEndpointBehavior logger = new Logging.LoggingBehaviour();
                clientEndPoint.EndpointBehaviors.Add(logger);



            }
            catch (MissingMethodException ex)
            {
                throw new DeviceException(ex.Message, ex);
            }
            catch (NotSupportedException ex)
            {
                throw new DeviceException(ex.Message, ex);
            }
            catch (BadImageFormatException ex)
            {
                throw new DeviceException(ex.Message, ex);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Picks the first class in the assembly that implements the contract, then records every
        /// command's metadata. A missing class throws NotSupportedException, which the constructor
        /// wraps in a DeviceException.
        /// </summary>
        private Type PrepareInstance()
        {
            Type serviceContract = _device.GetTypes().FirstOrDefault(
                                       delegate (Type t)
                                       {
                                           return t.IsClass && t.GetInterface(_contractName) != null;
                                       });

            if (serviceContract == null)
            {
                throw new NotSupportedException("Not supported.");
            }
            // The proxy's own public methods are its commands; the members it inherits are left out.
            MethodInfo[] commands = serviceContract.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            int length = commands.Length;
            MethodInfo[] target = new MethodInfo[length];
            // Commands are indexed below, and the index j must stay aligned with _operations[j].
            Array.Copy(commands, target, length);

            // ToDictionary throws ArgumentException if two methods share a name when case is
            // ignored, so overloaded proxy methods would stop construction.
            _commands = new ReadOnlyDictionary<string, MethodInfo>
            (
                target.ToDictionary(
                   item => item.Name,
                   item => item,
                   StringComparer.OrdinalIgnoreCase
                )
            );

            for (int j = 0; j < length; j++)
            {
                var commandParams = target[j].GetParameters();
                var noLockList = new List<(string name, Type type)>();

                var paramsLength = commandParams.Length;
                for (int k = 0; k < paramsLength; k++)
                {
                    // Only parameters without attribute flags are kept. Out parameters carry the
                    // Out flag and are left out, so the list holds the values a caller supplies,
                    // including the request id and lock id.
                    if (commandParams[k].Attributes == ParameterAttributes.None)
                    {
                        var type = commandParams[k].ParameterType;
                        var name = commandParams[k].Name.ToString(CultureInfo.InvariantCulture);
                        noLockList.Add((name, type));
                    }
                }

                var cmdId = target[j].Name;

                string wsdlDoc = string.Empty;
                try
                {
                    // A missing importer behaviour makes Find return null; the
                    // NullReferenceException is caught and the documentation stays empty.
                    wsdlDoc = _operations[j].Behaviors.Find<WsdlDocumentationImporter>().Text;
                }
                catch (NullReferenceException)
                {

                }

                // Three groups result. The seven control commands are mandatory and asynchronous.
                // GetStatus and GetDeviceIdentification are mandatory and synchronous. Every other
                // name is optional, and isAsynchronous keeps its initial true.
                var isMandatory = true;
                var isAsynchronous = true;
                if (string.Equals(cmdId, "Reset", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(cmdId, "Initialize", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(cmdId, "Abort", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(cmdId, "Pause", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(cmdId, "DoContinue", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(cmdId, "LockDevice", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(cmdId, "UnlockDevice", StringComparison.OrdinalIgnoreCase))
                {
                    isAsynchronous = true;
                }
                else if (string.Equals(cmdId, "GetStatus", StringComparison.OrdinalIgnoreCase))
                {
                    isAsynchronous = false;
                }
                else if (string.Equals(cmdId, "GetDeviceIdentification", StringComparison.OrdinalIgnoreCase))
                {
                    isAsynchronous = false;
                }
                else
                {
                    isMandatory = false;
                }

                var cmd = new CommandMetaData
                {
                    CommandId = cmdId,
                    WsdlDocumentation = wsdlDoc,
                    IsMandatory = isMandatory,
                    IsAsynchronous = isAsynchronous
                };


                // CommandMetaData serves as the key, so adding an entry whose key is equal to an
                // existing one would throw.
                _commandParamsDict.Add(cmd, noLockList);

            }

            return serviceContract;

        }

        /// <summary>
        /// Completes a call started by ExecuteBeginInvoke. AsyncState must be the two-element array
        /// built there: the EndInvoke delegate first and the command id second. EndInvoke rethrows
        /// any exception that _Execute raised on the worker thread.
        /// </summary>
        public ResponseValue AsyncCommandEndInvoke(IAsyncResult ar, out string commandId)
        {
            if (ar == null)
            {
                throw new ArgumentNullException(nameof(ar));
            }

            object[] data = (object[])ar.AsyncState;
            EndInvokeDelegate<ResponseData> del = (EndInvokeDelegate<ResponseData>)data[0];
            commandId = data[1] as string;
            return del.Invoke(ar) as ResponseValue;
        }

        /// <summary>
        /// Returns a read-only view over the live dictionary, not a copy; the parameter lists
        /// inside it are the same List instances and can still be changed.
        /// </summary>
        public ReadOnlyDictionary<CommandMetaData, List<(string name, Type type)>> GetCommands()
        {
            return new ReadOnlyDictionary<CommandMetaData, List<(string, Type)>>(_commandParamsDict);
        }


        /// <summary>
        /// These four timeouts read and write the binding of the endpoint passed to the
        /// constructor.
        /// </summary>
        TimeSpan ISiLACommand.TcpOpenTimeout { get => _endPoint.Binding.OpenTimeout; set => _endPoint.Binding.OpenTimeout = value; }
        TimeSpan ISiLACommand.TcpCloseTimeout { get => _endPoint.Binding.CloseTimeout; set => _endPoint.Binding.CloseTimeout = value; }
        TimeSpan ISiLACommand.TcpSendTimeout { get => _endPoint.Binding.SendTimeout; set => _endPoint.Binding.SendTimeout = value; }
        TimeSpan ISiLACommand.TcpReceiveTimeout { get => _endPoint.Binding.ReceiveTimeout; set => _endPoint.Binding.ReceiveTimeout = value; }

        /// <summary>
        /// Blocking call that runs both the synchronous request and the wait for its response event
        /// on the caller's thread.
        /// </summary>
        ResponseValue ISiLACommand.Execute(string commandId, int? requestId, string lockId, object[] parameters, int responseTimeout)
        {
            return _Execute(commandId, requestId, lockId, parameters, responseTimeout);
        }

        IAsyncResult ISiLACommand.ExecuteBeginInvoke(string commandId, int? requestId, string lockId, object[] parameters, AsyncCallback callback, int responseTimeout)
        {
            // The delegate runs _Execute on a thread pool thread. Its EndInvoke, together with the
            // command id, travels in AsyncState so that AsyncCommandEndInvoke can finish the call.
            var del = new Func<string, int?, string, object[], int, ResponseValue>(_Execute);
            return del.BeginInvoke(commandId, requestId, lockId, parameters, responseTimeout, callback, new object[] { new EndInvokeDelegate<ResponseData>(del.EndInvoke), commandId });
        }

        /// <summary>
        /// Prepends the request id and lock id to the command's own arguments, matching the proxy
        /// signatures. For example, parameters {a, b} with requestId 7 and lockId "L" become {7,
        /// "L", a, b}. A null parameters array is treated as empty.
        /// </summary>
        private ResponseValue _Execute(string commandId, int? requestId, string lockId, object[] parameters, int responseTimeout)
        {
            if (parameters == null)
            {
                parameters = new object[0];
            }

            object[] commandParameters = new object[parameters.Length + 2];
            commandParameters[0] = requestId;
            commandParameters[1] = lockId;

            Array.Copy(parameters, 0, commandParameters, 2, parameters.Length);

            return __Execute(commandId, commandParameters, responseTimeout);
        }

        /// <summary>
        /// Runs the two phases back to back. The bridge registration made in _BeginExecute is
        /// released either in _EndExecute or on a failure path in _BeginExecute.
        /// </summary>
        internal ResponseValue __Execute(string commandId, object[] commandParameters, int responseTimeout)
        {
            try
            {
                BeginExecuteResult beginExecuteResult = _BeginExecute(commandId, commandParameters);
                return _EndExecute(beginExecuteResult, responseTimeout);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Validates arguments, sends the command and checks the synchronous reply. It returns the
        /// state _EndExecute needs: the request id, the reply, the wait handle and the running
        /// stopwatch. Index 0 holds the request id and index 1 the lock id; for Reset and
        /// LockDevice, indexes 2 and 3 hold the command-specific values named in the messages.
        /// </summary>
        private protected BeginExecuteResult _BeginExecute(string commandId, object[] commandParameters)
        {
            if (disposedValue)
            {
                var ex = new ObjectDisposedException(this.GetType().FullName);
                throw new CommandException(commandId, ex.Message, ex);
            }

            if (commandId == null)
            {
                throw new ArgumentNullException(nameof(commandId));
            }

            if (commandParameters == null)
            {
                throw new ArgumentNullException(nameof(commandParameters));
            }
            if (commandParameters.Length < 2)
            {
                throw new ArgumentException("Invalid length.", nameof(commandParameters));
            }

            if (commandParameters[0] == null)
            {
                // A missing request id is replaced in the caller's array, so the generated id also
                // reaches the proxy call and the SynchronousCommandInvokationInfo event. The value
                // always lies between 1 and int.MaxValue - 1.
                commandParameters[0] = RandomRequestId.Next();
            }

            if (string.Equals(commandId, "Reset", StringComparison.OrdinalIgnoreCase))
            {
                if (commandParameters[2] == null)
                {
                    var ex = new InvalidOperationException("deviceId value cannot be null.");
                    throw new CommandException(commandId, ex.Message, ex);
                }

                if (commandParameters[3] == null)
                {
                    var ex = new InvalidOperationException("eventReceiverURI value cannot be null.");
                    throw new CommandException(commandId, ex.Message, ex);
                }
            }
            else if (string.Equals(commandId, "LockDevice", StringComparison.OrdinalIgnoreCase))
            {
                if (commandParameters[1] == null)
                {
                    var ex = new InvalidOperationException("lockId value cannot be null.");
                    throw new CommandException(commandId, ex.Message, ex);
                }
                if (commandParameters[3] == null)
                {
                    var ex = new InvalidOperationException("eventReceiverURI value cannot be null.");
                    throw new CommandException(commandId, ex.Message, ex);
                }
            }
            else if (string.Equals(commandId, "UnlockDevice", StringComparison.OrdinalIgnoreCase))
            {
                if (commandParameters[1] == null)
                {
                    var ex = new InvalidOperationException("lockId value cannot be null.");
                    throw new CommandException(commandId, ex.Message, ex);
                }

            }
            else if (string.Equals(commandId, "GetStatus", StringComparison.OrdinalIgnoreCase))
            {
                // GetStatus and GetDeviceIdentification have no response event; they must be
                // called through the public methods of the same names.
                var ex = new ArgumentException("only asynchronous commands are supported.", nameof(commandId));
                throw new CommandException(commandId, ex.Message, ex);
            }
            else if (string.Equals(commandId, "GetDeviceIdentification", StringComparison.OrdinalIgnoreCase))
            {
                var ex = new ArgumentException("only asynchronous commands are supported.", nameof(commandId));
                throw new CommandException(commandId, ex.Message, ex);
            }

            int requestId = Convert.ToInt32(commandParameters[0], CultureInfo.InvariantCulture);

            // The id is registered before the proxy call. Each failure below unregisters it again,
            // so no entry stays behind in the bridge.
            WaitHandle wh = _bridge.Register(requestId, commandId, this);
            // The stopwatch runs from before the request until _EndExecute ends. Its elapsed time
            // at this point becomes the synchronous round-trip time.
            var stopwatch = Stopwatch.StartNew();
            TimeSpan syncResponseDuration;
            object syncResponse;

            try
            {
                // Invoke may write by-reference results back into commandParameters. A
                // TargetInvocationException is unwrapped so that the CommandException carries the
                // proxy's own error.
                syncResponse = _commands[commandId].Invoke(_clientInstance, commandParameters);
                syncResponseDuration = stopwatch.Elapsed;
            }
            catch (TargetInvocationException ex)
            {
                _bridge.UnRegister(requestId, out ResponseData responseData, out SiLAReturnValue syncResp, out Exception exception, out bool cancelInvoked);
                throw new CommandException(commandId, ex.InnerException.Message, ex.InnerException);
            }
            catch (Exception ex)
            {
                _bridge.UnRegister(requestId, out ResponseData responseData, out SiLAReturnValue syncResp, out Exception exception, out bool cancelInvoked);
                throw new CommandException(commandId, ex.Message, ex);
            }

            SiLAReturnValue syncReturnValue = GetSiLAReturnValue(syncResponse);
            // The handler is started asynchronously and not awaited, so a slow subscriber does not
            // delay the command.
            _synchronousCommandInvokationInfoHandle?.BeginInvoke(this, new SynchronousCommandEventArgs(requestId, commandId, commandParameters, syncResponseDuration, syncReturnValue), null, null);

            if (syncReturnValue.ReturnCode != 2)
            {
                //nur rv mit commandAccepted sind hier ok alle anderen sind error die ein exception werfen müssen.
                _bridge.UnRegister(requestId, out ResponseData responseData, out SiLAReturnValue unRegisTrationSilaReturnValue, out Exception exception, out bool cancelInvoked);
                throw new SiLARequestException(requestId, commandId, syncReturnValue);
            }

            // The wait handle and the stopwatch are handed over to _EndExecute, which still has to
            // wait on the handle and stop the watch.
            return new BeginExecuteResult(requestId, syncReturnValue, wh, stopwatch, syncResponseDuration);
        }

        /// <summary>
        /// Waits for the response event of a command accepted by _BeginExecute and turns it into a
        /// ResponseValue. A responseTimeout of -1 means use the device's estimated duration; values
        /// below -1 are rejected.
        /// </summary>
        private protected ResponseValue _EndExecute(BeginExecuteResult beginExecuteResult, int responseTimeout)
        {
            if (beginExecuteResult == null)
            {
                throw new ArgumentNullException(nameof(beginExecuteResult));
            }

            // The command id is looked up before anything unregisters the request, because the
            // lookup depends on the entry still being there.
            string commandId = _bridge.GetCommandId(beginExecuteResult.RequestId);

            if (disposedValue)
            {
                _bridge.UnRegister(beginExecuteResult.RequestId, out ResponseData unRegisteredData, out SiLAReturnValue unRegisTrationSilaReturnValue, out Exception exception, out bool cancelInvoked);
                var ex = new ObjectDisposedException(this.GetType().FullName);
                throw new CommandException(commandId, ex.Message, ex);
            }

            if (responseTimeout < -1)
            {
                _bridge.UnRegister(beginExecuteResult.RequestId, out ResponseData unRegisteredData, out SiLAReturnValue unRegisTrationSilaReturnValue, out Exception exception, out bool cancelInvoked);
                var ex = new ArgumentException("Invalid timeout value.", nameof(responseTimeout));
                throw new CommandException(commandId, ex.Message, ex);
            }

            // WaitForResponseEvent always unregisters the request, whether it returns or throws,
            // so the branches below do not unregister it again.
            WaitForResponseEvent(beginExecuteResult.WaitHandle, beginExecuteResult.RequestId, commandId, beginExecuteResult.ReturnValue._Duration, responseTimeout, out SiLAReturnValue responseRV, out ResponseData responseData, out bool cancelOrResetInvoked);

            // A cancel or reset returns a result marked Aborted instead of throwing. No response
            // data comes from the bridge in this case, so a new ResponseData is created, and no
            // asynchronous event is raised.
            if (cancelOrResetInvoked == true)
            {
                responseData = new ResponseData();
                responseData.CommandTrace.SynchronousRequestRTT = beginExecuteResult.SynchronousResponseDuration;
                responseData.CommandTrace.AsynchronousResponseDuration = beginExecuteResult.Stopwatch.Elapsed;
                var lastResponseEvent = new ResponseValue(responseRV, responseData)
                {
                    RequestId = beginExecuteResult.RequestId,
                    Aborted = true,
                    SynchronousDuration = beginExecuteResult.SynchronousResponseDuration,
                    ExpectedDuration = beginExecuteResult.ReturnValue._Duration,
                    ResponseDuration = beginExecuteResult.Stopwatch.Elapsed.Subtract(beginExecuteResult.SynchronousResponseDuration)
                };

                beginExecuteResult.Stopwatch.Stop();
                return lastResponseEvent;
            }

            else
            {
                // ResponseDuration counts only the time after the synchronous reply. For example,
                // a 120 ms synchronous call and 3120 ms elapsed in total give 3000 ms.
                var lastResponseEvent = new ResponseValue(responseRV, responseData)
                {
                    RequestId = beginExecuteResult.RequestId,
                    SynchronousDuration = beginExecuteResult.SynchronousResponseDuration,
                    ExpectedDuration = beginExecuteResult.ReturnValue._Duration,
                    ResponseDuration = beginExecuteResult.Stopwatch.Elapsed.Subtract(beginExecuteResult.SynchronousResponseDuration)
                };

                responseData.CommandTrace.SynchronousRequestRTT = beginExecuteResult.SynchronousResponseDuration;
                responseData.CommandTrace.AsynchronousResponseDuration = beginExecuteResult.Stopwatch.Elapsed;

                // Return codes 3 and 12 count as completed responses; any other code raises the
                // event and then throws SiLAResponseException carrying the device's message.
                if (responseRV.ReturnCode == 3 || responseRV.ReturnCode == 12)
                {
                    _asynchronousCommandInvokationInfoHandle?.BeginInvoke(this, new AsynchronousCommandEventArgs(beginExecuteResult.RequestId, commandId, lastResponseEvent), null, null);
                    beginExecuteResult.Stopwatch.Stop();
                    return lastResponseEvent;
                }
                else
                {
                    _asynchronousCommandInvokationInfoHandle?.BeginInvoke(this, new AsynchronousCommandEventArgs(beginExecuteResult.RequestId, commandId, lastResponseEvent), null, null);
                    throw new SiLAResponseException(beginExecuteResult.RequestId, commandId, responseRV.Message, responseRV);
                }
            }
        }

        /// <summary>
        /// Chooses the wait time in milliseconds. With responseTimeout -1, a nonzero estimate waits
        /// the estimate plus _extraTimeout, and a zero estimate waits int.MaxValue. A timeout of 0
        /// or more waits that value plus _extraTimeout, so 5000 with a 2000 ms margin waits 7000
        /// ms. A sum above int.MaxValue, such as an estimate of 30 days, overflows the checked
        /// cast, and the code falls back to int.MaxValue.
        /// </summary>
        private void WaitForResponseEvent(WaitHandle wh, int requestId, string commandId, TimeSpan estimatedDuration, int responseTimeout, out SiLAReturnValue responseRV, out ResponseData responseData, out bool cancelOrResetInvoked)
        {
            // WaitOne returns true when the handle was signalled, so this flag is true when a
            // response arrived.
            bool timedout;

            try
            {
                if (responseTimeout <= -1)
                {
                    if (estimatedDuration != TimeSpan.Zero)
                    {
                        try
                        {
                            timedout = wh.WaitOne(checked((int)(estimatedDuration.TotalMilliseconds + _extraTimeout.TotalMilliseconds)));
                        }
                        catch (OverflowException)
                        {
                            timedout = wh.WaitOne(int.MaxValue);
                        }
                    }
                    else
                    {
                        timedout = wh.WaitOne(int.MaxValue);
                    }
                }
                else
                {
                    try
                    {
                        timedout = wh.WaitOne(checked((int)(responseTimeout + _extraTimeout.TotalMilliseconds)));
                    }
                    catch (OverflowException)
                    {
                        timedout = wh.WaitOne(int.MaxValue);
                    }
                }
            }
            catch (Exception ex)
            {
                _bridge.UnRegister(requestId, out ResponseData responseData1, out SiLAReturnValue unRegisTrationSilaReturnValue, out Exception exception, out bool abortOrResetInvoked);
                throw new SiLAResponseException(requestId, commandId, ex.Message, ex);
            }

            // Unregistering yields the response data, the return value, any error recorded for the
            // request, and whether a cancel or reset occurred. It runs before the timeout check so
            // the entry is removed in every outcome.
            _bridge.UnRegister(requestId, out responseData, out responseRV, out Exception ex2, out cancelOrResetInvoked);

            if (!timedout)
            {
                // The message names the estimate whenever one exists, even when an explicit
                // responseTimeout set the wait.
                if (estimatedDuration != TimeSpan.Zero)
                {
                    throw new SiLAResponseException(requestId, commandId, string.Format(CultureInfo.InvariantCulture, "ResponseEvent {0} not received within expected duration: {1}ms + extraTimeout: {2}ms", requestId, estimatedDuration.TotalMilliseconds, _extraTimeout.TotalMilliseconds));
                }
                else
                {
                    throw new SiLAResponseException(requestId, commandId, string.Format(CultureInfo.InvariantCulture, "ResponseEvent {0} not received within specified responseTimeout: {1}ms", requestId, responseTimeout));
                }
            }
            // An error stored by the bridge for this request takes effect only after a successful
            // wait.
            if (ex2 != null)
            {
                throw new SiLAResponseException(requestId, commandId, ex2.Message, ex2);
            }
        }

        /// <summary>
        /// Calls the proxy's GetStatus synchronously, without the bridge. Index 0 holds the request
        /// id, and indexes 1 to 6 receive, in order, the device id, state, substates, lock flag,
        /// PMS id and current time.
        /// </summary>
        private SiLAReturnValue _GetStatus(int? requestId, out string deviceId, out State state, out CommandDescription[] subStates, out bool locked, out string pmsId, out DateTime currentTime)
        {
            if (disposedValue)
            {
                var ex = new ObjectDisposedException(this.GetType().FullName);
                throw new CommandException("GetStatus", ex.Message, ex);
            }

            int id = requestId ?? RandomRequestId.Next();

            object[] p = new object[] { id, null, null, null, null, null, null };
            object response;

            try
            {
                // Reflection writes the out parameters back into p, which is why they are read
                // from p after the call.
                response = _commands["GetStatus"].Invoke(_clientInstance, p);
            }
            catch (TargetInvocationException ex)
            {
                throw new CommandException("GetStatus", ex.InnerException.Message, ex.InnerException);
            }
            catch (Exception ex)
            {
                throw new CommandException("GetStatus", ex.Message, ex);
            }

            Trace.Assert(response != null);
            deviceId = (string)p[1];
            try
            {
                state = (State)p[2];
            }
            catch (InvalidCastException)
            {
                // If the proxy uses its own State enum, the direct cast fails, and the value is
                // matched by its name instead.
                state = (State)Enum.Parse(typeof(State), p[2].ToString());
            }

            // Each substate comes from an object of the proxy's type and is copied field by field,
            // matching the private backing field names. Unknown fields are ignored, and any value
            // not found keeps its default.
            Array cmdDescr = (Array)p[3];
            List<CommandDescription> list = null;

            if (cmdDescr != null)
            {
                list = new List<CommandDescription>();
                foreach (object obj in cmdDescr)
                {
                    CommandDescription desc = default(CommandDescription);
                    foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                    {
                        if (field.Name == "requestIdField")
                        {
                            desc.RequestId = (int)field.GetValue(obj);
                        }
                        else if (field.Name == "commandNameField")
                        {
                            desc.CommandName = (string)field.GetValue(obj);
                        }
                        else if (field.Name == "queuePositionField")
                        {
                            desc.QueuePosition = (int)field.GetValue(obj);
                        }
                        else if (field.Name == "startedAtField")
                        {
                            desc.StartedAt = (DateTime?)field.GetValue(obj);
                        }
                        else if (field.Name == "currentStateField")
                        {
                            Enum e = (Enum)field.GetValue(obj);
                            if (e != null)
                            {
                                desc.CurrentState = e.ToString();
                            }
                        }
                        else if (field.Name == "dataWaitingField")
                        {
                            desc.DataWaiting = (int?)field.GetValue(obj);
                        }
                    }
                    list.Add(desc);
                }
            }

            // A null array from the device gives null substates, not an empty array.
            if (list != null)
            {
                subStates = list.ToArray();
            }
            else
            {
                subStates = null;
            }

            // Convert.ToBoolean returns false for a null value.
            locked = Convert.ToBoolean(p[4], CultureInfo.InvariantCulture);
            pmsId = (string)p[5];
            currentTime = (DateTime)p[6];

            return GetSiLAReturnValue(response);
        }
        /// <summary>
        /// Index 2 of data receives the proxy's identification object as an out parameter. Each
        /// property is read by name and cast to the DeviceIdentification field type.
        /// </summary>
        private SiLAReturnValue _GetDeviceIdentification(int? requestId, string lockId, out DeviceIdentification deviceDescription)
        {
            if (disposedValue)
            {
                var ex = new ObjectDisposedException(this.GetType().FullName);
                throw new CommandException("GetDeviceIdentification", ex.Message, ex);
            }

            if (requestId == null)
            {
                requestId = RandomRequestId.Next();
            }

            object[] data = new object[] { requestId, lockId, null };
            Object response;
            try
            {
                response = _commands["GetDeviceIdentification"].Invoke(_clientInstance, data);
            }
            catch (TargetInvocationException ex)
            {
                throw new CommandException("GetDeviceIdentification", ex.InnerException.Message, ex.InnerException);
            }
            catch (Exception ex)
            {
                throw new CommandException("GetDeviceIdentification", ex.Message, ex);
            }

            Trace.Assert(response != null);

            // A refusal (e.g. return code 5) may come without identification.
            if (data[2] == null)
            {
                deviceDescription = null;
                return GetSiLAReturnValue(response);
            }

            // Identification properties are read by name, ignoring case, from the proxy's out
            // object.
            object wsdl = data[2].GetType().GetProperty("Wsdl", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).GetValue(data[2], null);
            object siLAInterfaceVersion = data[2].GetType().GetProperty("SiLAInterfaceVersion", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).GetValue(data[2], null);
            object siLADeviceClass = data[2].GetType().GetProperty("SiLADeviceClass", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).GetValue(data[2], null);
            object siLADeviceClassVersion = data[2].GetType().GetProperty("SiLADeviceClassVersion", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).GetValue(data[2], null);
            object siLASubDeviceClass = data[2].GetType().GetProperty("SiLASubDeviceClass", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).GetValue(data[2], null);
            object deviceManufacturer = data[2].GetType().GetProperty("DeviceManufacturer", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).GetValue(data[2], null);
            object deviceName = data[2].GetType().GetProperty("DeviceName", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).GetValue(data[2], null);
            object deviceSerialNumber = data[2].GetType().GetProperty("DeviceSerialNumber", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).GetValue(data[2], null);
            object deviceFirmwareVersion = data[2].GetType().GetProperty("DeviceFirmwareVersion", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).GetValue(data[2], null);

            deviceDescription = new DeviceIdentification();
            deviceDescription.Wsdl = (string)wsdl;
            deviceDescription.SiLAInterfaceVersion = (string)siLAInterfaceVersion;
            deviceDescription.SiLADeviceClass = (int)siLADeviceClass;
            deviceDescription.SiLADeviceClassVersion = (string)siLADeviceClassVersion;
            // The safe cast leaves the subdevice classes null if the proxy returns another type;
            // the other fields use direct casts, which throw on a type mismatch.
            deviceDescription.SiLASubDeviceClass = siLASubDeviceClass as int[];
            deviceDescription.DeviceManufacturer = (string)deviceManufacturer;
            deviceDescription.DeviceName = (string)deviceName;
            deviceDescription.DeviceSerialNumber = (string)deviceSerialNumber;
            deviceDescription.DeviceFirmwareVersion = (string)deviceFirmwareVersion;

            return GetSiLAReturnValue(response);
        }

        /// <summary>
        /// A second add throws even when the handler is the same one. After remove clears the
        /// field, a new handler can be added.
        /// </summary>
        public event EventHandler<SynchronousCommandEventArgs> SynchronousCommandInvokationInfo
        {
            add
            {
                if (_synchronousCommandInvokationInfoHandle != null)
                {
                    throw new InvalidOperationException("Only one event registration allowed.");
                }
                _synchronousCommandInvokationInfoHandle += value;
            }
            remove
            {
                _synchronousCommandInvokationInfoHandle -= value;
            }
        }
        public event EventHandler<AsynchronousCommandEventArgs> AsynchronousCommandInvokationInfo
        {
            add
            {
                if (_asynchronousCommandInvokationInfoHandle != null)
                {
                    throw new InvalidOperationException("Only one event registration allowed.");
                }
                _asynchronousCommandInvokationInfoHandle += value;
            }
            remove
            {
                _asynchronousCommandInvokationInfoHandle -= value;
            }

        }
        /// <summary>
        /// Builds a SiLAReturnValue from any proxy response through four properties read by name,
        /// ignoring case. Each value is copied only if it has the expected type; otherwise the
        /// default stays.
        /// </summary>
        private protected static SiLAReturnValue GetSiLAReturnValue(object answer)
        {
            if (answer == null)
            {
                throw new ArgumentNullException(nameof(answer));
            }

            object returnCode = answer.GetType().GetProperty("returnCode", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).GetValue(answer, null);
            object message = answer.GetType().GetProperty("message", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).GetValue(answer, null);
            object duration = answer.GetType().GetProperty("duration", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).GetValue(answer, null);
            object deviceClass = answer.GetType().GetProperty("deviceClass", BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).GetValue(answer, null);
            SiLAReturnValue rv = new SiLAReturnValue();

            if (returnCode != null && returnCode is int)
            {
                rv.ReturnCode = (int)returnCode;
            }

            if (message != null && message is string)
            {
                rv.Message = (string)message;
            }

            if (duration != null)
            {
                if (duration is TimeSpan)
                {
                    rv._Duration = (TimeSpan)duration;
                }
                else if (duration is string)
                {
                    try
                    {
                        rv._Duration = XmlConvert.ToTimeSpan((string)duration);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            if (deviceClass != null && deviceClass is int)
            {
                rv.DeviceClass = (int)deviceClass;
            }

            return rv;
        }

        /// <summary>
        /// A random request id is generated; the overload below lets the caller supply one.
        /// </summary>
        public SiLAReturnValue GetStatus(out Status status)
        {
            status = new Status();
            SiLAReturnValue result = _GetStatus(null, out string deviceId, out State state, out CommandDescription[] substates, out bool locked, out string pmsId, out DateTime currentTime);
            status.DeviceId = deviceId;
            status.State = state;
            status.SubStates = substates;
            status.Locked = locked;
            status.PMSId = pmsId;
            status.CurrentTime = currentTime;
            return result;
        }

        public SiLAReturnValue GetStatus(int requestId, out Status status)
        {
            status = new Status();
            SiLAReturnValue result = _GetStatus(requestId, out string deviceId, out State state, out CommandDescription[] substates, out bool locked, out string pmsId, out DateTime currentTime);
            status.DeviceId = deviceId;
            status.State = state;
            status.SubStates = substates;
            status.Locked = locked;
            status.PMSId = pmsId;
            status.CurrentTime = currentTime;
            return result;
        }

        /// <summary>
        /// Passing no request id lets _GetDeviceIdentification generate a random one.
        /// </summary>
        public SiLAReturnValue GetDeviceIdentification(string lockId, out DeviceIdentification deviceDescription)
        {
            return _GetDeviceIdentification(null, lockId, out deviceDescription);
        }

        public SiLAReturnValue GetDeviceIdentification(int requestId, string lockId, out DeviceIdentification deviceDescription)
        {
            return _GetDeviceIdentification(requestId, lockId, out deviceDescription);
        }

        /// <summary>
        /// Returns true exactly for the nine mandatory names, ignoring case: the seven control
        /// commands, GetStatus and GetDeviceIdentification. For example, "getstatus" gives true and
        /// "Dispense" gives false. Null throws ArgumentNullException, and empty or whitespace text
        /// throws ArgumentException.
        /// </summary>
        public static bool IsMandatory(string commandId)
        {
            if (commandId == null)
            {
                throw new ArgumentNullException(nameof(commandId));
            }
            if (string.IsNullOrWhiteSpace(commandId))
            {
                throw new ArgumentException("Empty or whitespace.", nameof(commandId));
            }

            bool retVal = true;
            if (!string.Equals(commandId, "Reset", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(commandId, "Initialize", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(commandId, "Abort", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(commandId, "Pause", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(commandId, "DoContinue", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(commandId, "LockDevice", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(commandId, "UnlockDevice", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(commandId, "GetStatus", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(commandId, "GetDeviceIdentification", StringComparison.OrdinalIgnoreCase))
            {
                retVal = false;
            }
            return retVal;
        }
        /// <summary>
        /// Each thread has its own Random. Seeds come from a shared counter that starts at the tick
        /// count and is raised atomically, so threads started together do not get the same
        /// sequence.
        /// </summary>
        private static class RandomRequestId
        {
            private static int seed = Environment.TickCount;
            private static readonly ThreadLocal<Random> random = new ThreadLocal<Random>(() => new Random(Interlocked.Increment(ref seed)));
            public static int Next()
            {
                // The upper bound is exclusive, so ids range from 1 to int.MaxValue - 1 and are
                // never zero or negative.
                return random.Value.Next(1, int.MaxValue);
            }
        }

        /// <summary>
        /// Clearing the handlers stops pending notifications from being started. A client that cannot
        /// be closed (e.g. faulted) is aborted.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _synchronousCommandInvokationInfoHandle = null;
                    _asynchronousCommandInvokationInfoHandle = null;
                    try
                    {
                        (_clientInstance as ICommunicationObject)?.Close();
                    }
                    catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException)
                    {
                        (_clientInstance as ICommunicationObject).Abort();
                    }
                }

                // The flag is set whether or not disposing is true. Any later command throws a
                // CommandException that wraps ObjectDisposedException, and further Dispose calls
                // do nothing.
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Carries the state of one accepted command from _BeginExecute to _EndExecute. The
        /// stopwatch is still running when this object is created.
        /// </summary>
        private protected class BeginExecuteResult
        {
            public int RequestId { get; }
            public SiLAReturnValue ReturnValue { get; }
            public WaitHandle WaitHandle { get; }
            public Stopwatch Stopwatch { get; }
            public TimeSpan SynchronousResponseDuration { get; }

            internal BeginExecuteResult(int requestId, SiLAReturnValue rv, WaitHandle wh, Stopwatch sw, TimeSpan srd)
            {
                RequestId = requestId;
                ReturnValue = rv;
                WaitHandle = wh;
                Stopwatch = sw;
                SynchronousResponseDuration = srd;
            }
        }
    }
}
