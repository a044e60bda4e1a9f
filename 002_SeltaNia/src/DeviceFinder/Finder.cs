/*
 * Finds network devices over UDP by broadcasting a fixed ASCII request and decoding fixed-size
 * binary replies into FinderResult objects. There are two paths. StartListener runs a background
 * thread on a bound socket and raises OnFound for each reply. The Search and SearchDevices methods
 * bind a temporary reply socket, broadcast, collect replies until a timeout and return them as an
 * array. Both paths pick a free local UDP port through GetServer, keep only datagrams whose length
 * equals the marshalled size of the package type and whose first bytes match the preamble when one
 * is set, and turn the bytes into a structure through GenericDeserializeMsg. StartListener,
 * StopListener, Restart, Search and BroadcastRequest throw ObjectDisposedException after Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
namespace SeltaNia.DeviceFinder {
    /// <summary>
    /// Holds at most one listener thread with its socket, plus the settings that searches and
    /// broadcasts read: NIC id, ports, package type and preamble. Derived classes can replace
    /// PackageType and Preamble to accept another reply format.
    /// </summary>
    public class Finder : IDisposable {
        #region Variables and Properties
        /// <summary>
        /// AS UDP_SERVER
        /// </summary>
        private UdpClient _server;

        /// <summary>
        /// Set by StartListener and cleared by StopListener. While it is non-null, StartListener
        /// returns false instead of starting a second thread.
        /// </summary>
        private Thread _thread;

        /// <summary>
        /// The requested local port. StartListener overwrites it through GetServer with the port
        /// actually bound, so PortLocal afterwards reports the bound port.
        /// </summary>
        private int _port;

        /// <summary>
        /// Id of the adapter that broadcasts are restricted to. It is null when the finder is built
        /// without a NIC, and the SubnetBroadcast request method then throws ArgumentNullException.
        /// </summary>
        private string _nicId;

        /// <summary>
        /// Default port from which the reply socket starts its free-port search.
        /// </summary>
        private protected const int LOCAL_PORT = 4711;

        /// <summary>
        /// Default destination port for requests. It initialises PortRemote and is used by the
        /// static SearchDevices overloads that take no ports.
        /// </summary>
        private protected const int REMOTE_PORT = 4711;

        #endregion

        #region Public properties
        /// <summary>
        /// Checks if thread stopped
        /// </summary>
        private bool _stopped;
        /// <summary>
        /// The local port to bind to.
        /// </summary>
        public int PortLocal {
            get {
                return _port;
            }
            private set {
                _port = value;
            }
        }

        /// <summary>
        /// Gets the network interface card id the finder is restricted to use. If null, will search on all adapters.
        /// </summary>
        public string NicId {
            get {
                return _nicId;
            }
        }
        #endregion

        /// <summary>
        /// The remote port to send requests to and receive replies from.
        /// devices use this port depending on firmware version.
        /// default value is 4711.
        /// change value if finder does not work (change to 4710 etc).
        /// </summary>
        public int PortRemote { get; set; } = REMOTE_PORT;

        /// <summary>
        /// Structure type that replies are marshalled into. Its marshalled size is the only
        /// datagram length accepted. GenericDeserializeMsg is closed over it through reflection, so
        /// it must implement IFinderData and have a layout that Marshal can size.
        /// </summary>
        private protected Type PackageType { get; set; } = typeof(BPackage);

        /// <summary>
        /// Optional leading bytes that a reply must start with; null turns the check off.
        /// </summary>
        private protected byte[] Preamble { get; set; }

        /// <summary>
        /// Raised on the listener thread, not on the caller's thread, once for each accepted reply.
        /// Nothing removes duplicates, so repeated replies from one device raise it again.
        /// </summary>
        public event EventHandler<FinderFoundEventArgs> OnFound;
        #region CONSTRUCTORS
        public Finder() : this(LOCAL_PORT) {

        }

        /// <summary>
        /// Only checks the port range. Nothing is bound until StartListener or a search runs, and
        /// no NIC restriction is set.
        /// </summary>
        public Finder(int localPort) {
            if(localPort < 0 || localPort > 65535) {
                throw new ArgumentOutOfRangeException(nameof(localPort));
            }
            PortLocal = localPort;
        }

        public Finder(NetworkInterface nic) : this(nic, LOCAL_PORT) {

        }

        /// <summary>
        /// Keeps the NIC id rather than the NetworkInterface, so the adapter is looked up again by
        /// id on each broadcast.
        /// </summary>
        public Finder(NetworkInterface nic, int localPort) {
            if(nic == null) {
                throw new ArgumentNullException(nameof(nic));
            }
            _nicId = nic.Id;

            if(localPort < 0 || localPort > 65535) {
                throw new ArgumentOutOfRangeException(nameof(localPort));
            }
            PortLocal = localPort;

        }

        #endregion CONSTRUCTORS

        #region Listener Methods

        /// <summary>
        /// StartListening: Server will start listening for responses on desired port
        /// </summary>
        /// <returns>Returns true if listening otherwise false if already listening.</returns>
        public bool StartListener() {
            if(disposedValue) {
                throw new ObjectDisposedException(GetType().Name);
            }

            //if not already listening, Start looking for response
            if(_thread == null) {
                // Bound before the thread starts so that Listener finds a non-null socket. If
                // GetServer throws here, _thread stays null and a later call can retry.
                _server = GetServer(ref _port);
                // Reset so that a listener restarted after StopListener doesn't exit at once.
                _stopped = false;
                // A background thread, so a listener that is never stopped doesn't keep the
                // process alive.
                _thread = new Thread(() => Listener()) {
                    IsBackground = true,
                    Name = "Finder_Thread"
                };
                _thread.Start();
                return true;
            }
            return false;
        }

        /// <summary>
        /// StopListening
        /// </summary>
        public void StopListener() {
            if(disposedValue) {
                throw new ObjectDisposedException(GetType().Name);
            }

            // The socket is closed first to unblock the listener's Receive. Joining before closing
            // would wait indefinitely on a quiet network.
            _server?.Close();
            if(_thread != null) {
                _stopped = true;
                // Waits for Listener to return, so once StopListener returns this thread raises no
                // more OnFound events.
                _thread.Join();
                _thread = null;
            }
        }

        /// <summary>
        /// Restarts the listener restricted to the given network interface and local port.
        /// </summary>
        /// <param name="nic">The network interface card to use.</param>
        /// <param name="port">The local port to bind to.</param>
        public void Restart(NetworkInterface nic, int port = LOCAL_PORT) {
            if(disposedValue) {
                throw new ObjectDisposedException(GetType().Name);
            }

            if(nic == null) {
                throw new ArgumentNullException(nameof(nic));
            }

            if(port < 0 || port > 65535) {
                throw new ArgumentOutOfRangeException(nameof(port));
            }

            // The new NIC id only affects later broadcasts; the listener socket itself binds to
            // all addresses.
            _nicId = nic.Id;
            PortLocal = port;
            // Stopping and then starting rebinds the socket, searching for a free port upward from
            // the new port.
            StopListener();
            StartListener();
        }

        /// <summary>
        /// Keeps active while Finder's thread is active
        /// </summary>
        private void Listener() {
            // Trace.Assert reports a missing socket; the check below then ends the thread without
            // receiving.
            Trace.Assert(_server != null);
            if(_server == null) {
                return;
            }
            byte[] received = null;
            // Computed once per listener run from PackageType. Datagrams of any other length are
            // dropped without notice.
            int packageSize = Marshal.SizeOf(PackageType);

            while(!_stopped) {
                IPEndPoint ip = null;
                try {
                    // Blocks until a datagram arrives or the socket is closed; ip receives the
                    // sender's endpoint.
                    received = _server.Receive(ref ip);
                } catch(SocketException) {
                    // A socket error, including the one raised when StopListener closes the socket
                    // mid-receive, loops back. Then either _stopped or the next Receive on the
                    // closed socket ends the loop.
                    continue;
                } catch(ObjectDisposedException) {
                    // A disposed socket means StopListener or Dispose closed it, so the thread
                    // ends.
                    break;
                }
                if(received == null) {
                    break;
                }

                if(received.Length == packageSize) {
                    if(Preamble != null) {
                        // Only the first Preamble.Length bytes are compared; for example, a 4-byte
                        // preamble checks bytes 0 to 3.
                        byte[] result = new byte[Preamble.Length];
                        Array.Copy(received, result, result.Length);
                        if(!result.SequenceEqual(Preamble)) {
                            continue;
                        }
                    }

                    IFinderData package;
                    try {                    
                        Type type = GetType();
                        // GetMethod with NonPublic and Static doesn't return private statics
                        // declared on a base class. A derived finder therefore steps to its base
                        // type to reach GenericDeserializeMsg.
                        if(type != typeof(Finder) && typeof(Finder).IsAssignableFrom(type)) {
                            type = type.BaseType;
                        }

                        // Closes the generic method over PackageType at run time, because the type
                        // is only known as a Type value.
                        MethodInfo method = type.GetMethod(nameof(GenericDeserializeMsg), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(PackageType);
                        package = (IFinderData)method.Invoke(null, new object[] { received });
                    } catch(Exception) {
                        // A reply that fails to deserialize is skipped after a 50 ms pause rather
                        // than ending the listener.
                        Thread.Sleep(50);
                        continue;
                    }

                    FinderResult finderResult = new FinderResult(ip.Address, package);
                    // Handlers run synchronously on the listener thread, so a slow handler delays
                    // reading later replies.
                    OnFound?.Invoke(this, new FinderFoundEventArgs(finderResult));                    
                }
            }
            Trace.WriteLine("Finder Listener exit.");
        }
        #endregion Listener Methods

        #region Request Methods

        /// <summary>
        /// Binds its own temporary reply socket, so it works with or without a running listener. It
        /// broadcasts once with the default request and response methods, then gathers every
        /// accepted reply until timeout milliseconds have passed. Duplicate replies are kept.
        /// </summary>
        public FinderResult[] Search(int timeout = 2000) {
            if(disposedValue) {
                throw new ObjectDisposedException(GetType().Name);
            }

            UdpClient serverRequest = null;
            try {
                // The reply socket is bound before the request goes out, so fast replies are not
                // lost.
                // A local copy takes the port bound, so a running listener keeps PortLocal.
                int port = _port;
                serverRequest = GetServer(ref port);
                List<FinderResult> found = new List<FinderResult>();
                // The request is sent from the same local port the reply socket holds.
                // ReuseAddress on both sockets lets them bind that port together.
                BroadcastRequest(_nicId, port, PortRemote);
                
                // Timing starts after the broadcast has been sent.
                Stopwatch sWatch = Stopwatch.StartNew();
                IAsyncResult ar = null;
                do {
                    IPEndPoint ip = null;
                    byte[] received = null;
                    try {
                        // Reuses a receive still pending from the previous slice; only a completed
                        // one is ended and cleared.
                        ar = ar ?? serverRequest.BeginReceive(null, null);
                        // Each slice waits at most 500 ms, so the loop can run past timeout by up
                        // to that much. With timeout 2000 the call returns after at least 2000 ms
                        // and about 2500 ms at most. The do-while runs one slice even for a zero
                        // timeout.
                        ar.AsyncWaitHandle.WaitOne(500);
                    } catch(Exception) {
                        throw;
                    }

                    // An unfinished receive is kept for the next slice, so it takes no reply
                    // unseen; closing the socket in finally cancels the last one.
                    if(ar.IsCompleted) {
                        try {
                            // EndReceive fills ip with the sender. A failed receive is skipped,
                            // and ar is cleared in finally so the next slice starts a fresh
                            // receive.
                            received = serverRequest.EndReceive(ar, ref ip);
                        } catch(Exception) {
                            continue;
                        } finally {
                            ar = null;
                        }

                        if(received != null) {
                            // Applies the same length and preamble filter as the listener.
                            int package_size = Marshal.SizeOf(PackageType);

                            if(received.Length == package_size) {
                                if(Preamble != null) {
                                    byte[] result = new byte[Preamble.Length];
                                    Array.Copy(received, result, result.Length);
                                    if(!result.SequenceEqual(Preamble)) {
                                        continue;
                                    }
                                }

                                IFinderData package;
                                try {
                                    // Uses typeof(Finder) directly because GenericDeserializeMsg
                                    // is private to Finder, even when this runs on a derived
                                    // instance.
                                    MethodInfo method = typeof(Finder).GetMethod(nameof(GenericDeserializeMsg), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(PackageType);
                                    package = (IFinderData)method.Invoke(null, new object[] { received });
                                } catch(Exception) {
                                    Thread.Sleep(50);
                                    continue;
                                }

                                // The datagram's source address becomes the device address, not
                                // any address carried inside the package.
                                FinderResult finderResult = new FinderResult(ip.Address, package);
                                found.Add(finderResult);
                            }
                        }
                    }
                } while(sWatch.ElapsedMilliseconds < timeout);

                return found.ToArray();
            } catch(Exception) {
                throw;
            } finally {
                serverRequest?.Close();
            }
        }

        /// <summary>
        /// Same flow as the other Search, but the broadcast uses the given request and response
        /// methods. With SubnetBroadcast, a finder built without a NIC throws ArgumentNullException
        /// from the broadcast.
        /// </summary>
        public FinderResult[] Search(RequestMethod requestMethod, ResponseMethod responseMethod, int timeout = 2000) {
            if(disposedValue) {
                throw new ObjectDisposedException(GetType().Name);
            }

            UdpClient serverRequest = null;
            try {
                // Copied so that the bound port doesn't overwrite _port and PortLocal.
                int port = _port;
                serverRequest = GetServer(ref port);
                List<FinderResult> found = new List<FinderResult>();
                BroadcastRequest(_nicId, port, PortRemote, requestMethod, responseMethod);

                Stopwatch sWatch = Stopwatch.StartNew();
                IAsyncResult ar = null;
                do {
                    IPEndPoint ip = null;
                    byte[] received = null;
                    try {
                        ar = ar ?? serverRequest.BeginReceive(null, null);
                        // Same 500 ms slices; a pending receive carries over until it completes.
                        ar.AsyncWaitHandle.WaitOne(500);
                    } catch(Exception) {
                        throw;
                    }

                    if(ar.IsCompleted) {
                        try {
                            received = serverRequest.EndReceive(ar, ref ip);
                        } catch(Exception) {
                            continue;
                        } finally {
                            ar = null;
                        }

                        if(received != null) {
                            int package_size = Marshal.SizeOf(PackageType);
                            if(received.Length == package_size) {
                                if(Preamble != null) {
                                    byte[] result = new byte[Preamble.Length];
                                    Array.Copy(received, result, result.Length);
                                    if(!result.SequenceEqual(Preamble)) {
                                        continue;
                                    }
                                }

                                IFinderData package;
                                try {
                                    MethodInfo method = typeof(Finder).GetMethod(nameof(GenericDeserializeMsg), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(PackageType);
                                    package = (IFinderData)method.Invoke(null, new object[] { received });
                                } catch(Exception) {
                                    Thread.Sleep(50);
                                    continue;
                                }

                                FinderResult finderResult = new FinderResult(ip.Address, package);
                                found.Add(finderResult);
                            }
                        }
                    }
                } while(sWatch.ElapsedMilliseconds < timeout);

                return found.ToArray();
            } catch(Exception) {
                throw;
            } finally {
                serverRequest?.Close();
            }
        }

        /// <summary>
        /// broadcast request using default methods.
        /// </summary>
        public void BroadcastRequest() {
            if(disposedValue) {
                throw new ObjectDisposedException(GetType().Name);
            }

            // Sends from PortLocal. If a listener is running, ReuseAddress lets this send socket
            // share its port.
            BroadcastRequest(_nicId, PortLocal, PortRemote);
        }

        /// <summary>
        /// broadcast a Finder Request.
        /// </summary>
        /// <param name="requestMethod">the request method used to broadcast the request.</param>
        /// <param name="responseMethod">the expected response method (as described in finder response).</param>
        public void BroadcastRequest(RequestMethod requestMethod = RequestMethod.SubnetBroadcast, ResponseMethod responseMethod = ResponseMethod.Unicast) {
            if(disposedValue) {
                throw new ObjectDisposedException(GetType().Name);
            }

            // A call with no arguments resolves to the parameterless overload above. That overload
            // reaches the same SubnetBroadcast and Unicast defaults through the private overload.
            BroadcastRequest(_nicId, PortLocal, PortRemote, requestMethod, responseMethod);
        }
        #endregion Request Methods

        /// <summary>
        /// Searches all devices in all interfaces. This method will broadcast the message through every interface available.
        /// </summary>
        /// <param name="timeout">Optional constant time to wait for finder responses. Default constant value = 2000ms.</param>
        [Obsolete]
        public static FinderResult[] SearchDevices(int timeout = 2000) {
            // Sends a limited broadcast from any local address, with no NIC. It expects unicast
            // replies in the BPackage layout, with no preamble.
            return SearchDevices(null, RequestMethod.Broadcast, ResponseMethod.Unicast, typeof(BPackage), null, LOCAL_PORT, REMOTE_PORT, timeout);
        }

        /// <summary>
        /// Searches all devices in selected nic. This method will broadcast the message on the interface network.
        /// </summary>
        /// <param name="nic">The network interface card used to restrict the address used to broadcast the message on the correct subnet.</param>
        /// <param name="timeout">Optional constant time to wait for finder responses. Default constant value = 2000ms.</param>
        public static FinderResult[] SearchDevices(NetworkInterface nic, int timeout = 2000) {
            if(nic == null) {
                throw new ArgumentNullException(nameof(nic));
            }

            // Restricts the request to the NIC's subnet broadcast address and expects unicast
            // replies.
            return SearchDevices(nic.Id, RequestMethod.SubnetBroadcast, ResponseMethod.Unicast, typeof(BPackage), null, LOCAL_PORT, REMOTE_PORT, timeout);
        }

        /// <summary>
        /// Searches all devices in all interfaces. This method will broadcast the message through every interface available.
        /// </summary>
        /// <param name="timeout">Optional constant time to wait for finder responses. Default constant value = 2000ms.</param>
        [Obsolete]
        public static FinderResult[] SearchDevices(int localPort, int remotePort, int timeout = 2000) {
            return SearchDevices(null, RequestMethod.Broadcast, ResponseMethod.Unicast, typeof(BPackage), null, localPort, remotePort, timeout);
        }

        /// <summary>
        /// Searches all devices in selected nic. This method will broadcast the message on the interface network.
        /// </summary>
        /// <param name="nic">The network interface card used to restrict the address used to broadcast the message on the correct subnet.</param>
        /// <param name="timeout">Optional constant time to wait for finder responses. Default constant value = 2000ms.</param>
        public static FinderResult[] SearchDevices(int localPort, int remotePort, NetworkInterface nic, int timeout = 2000) {
            if(nic == null) {
                throw new ArgumentNullException(nameof(nic));
            }

            return SearchDevices(nic.Id, RequestMethod.SubnetBroadcast, ResponseMethod.Unicast, typeof(BPackage), null, localPort, remotePort, timeout);
        }

        /// <summary>
        /// nic may be null here, which gives an unrestricted limited broadcast; the request asks
        /// devices to reply by broadcast.
        /// </summary>
        public static FinderResult[] SearchDevicesExtended(NetworkInterface nic, int timeout = 2000) {
            return SearchDevices(nic?.Id, RequestMethod.Broadcast, ResponseMethod.Broadcast, typeof(BPackage), null, LOCAL_PORT, REMOTE_PORT, timeout);
        }

        public static FinderResult[] SearchDevicesExtended(int localPort, int remotePort, NetworkInterface nic, int timeout = 2000) {
            return SearchDevices(nic?.Id, RequestMethod.Broadcast, ResponseMethod.Broadcast, typeof(BPackage), null, localPort, remotePort, timeout);
        }

        /// <summary>
        /// Finds the lowest port at or above the given one that no active UDP listener on this
        /// machine holds. It binds a new socket there and writes the chosen port back through port.
        /// </summary>
        private static UdpClient GetServer(ref int port) {
            int port_start = port;
            // The range from port_start with 65535 - port_start entries stops at 65534; for
            // example 4711 yields ports 4711 to 65534.
            int port_count = 65535 - port_start;

            IEnumerable<int> range = Enumerable.Range(port_start, port_count);
            // Keeps the range ports that active UDP listeners already hold, including this
            // process's own sockets.
            IEnumerable<int> join = range.Join(IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners(), p => p, used => used.Port, (p, used) => p);
            // The first free port wins; for example, start 4711 with listeners on 4711 and 4712
            // gives 4713. FirstOrDefault returns 0 when every port is taken or the range is empty,
            // as with a start of 65535.
            port = range.Except(join).FirstOrDefault();
            if(port == 0) {
                throw new InvalidOperationException("Could not find free upd port.");
            }
            
            UdpClient server = new UdpClient();
            try {
                // ReuseAddress must be set before Bind. It lets a broadcast socket bind the same
                // port afterwards.
                server.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                server.Client.Bind(new IPEndPoint(IPAddress.Any, port));
            } catch(SocketException) {
                // The client is closed before the exception is replaced, so the socket isn't left
                // open.
                server.Close();
                throw new InvalidOperationException("Could not bind udp client.");
            }

            return server;
        }

        /// <summary>
        /// Sends one request datagram through a short-lived socket bound to localPort.
        /// requestMethod chooses the destination and source address; responseMethod chooses which
        /// request text is sent.
        /// </summary>
        private static void BroadcastRequest(string nicId, int localPort, int remotePort, RequestMethod requestMethod = RequestMethod.SubnetBroadcast, ResponseMethod responseMethod = ResponseMethod.Unicast) {
            UdpClient client = null;

            // Which literal is sent depends only on responseMethod; an unrecognised value sends
            // nothing.
            byte[] finderRequest = Encoding.ASCII.GetBytes("SiLA_Finder_Request");
            byte[] finderRequestSBc = Encoding.ASCII.GetBytes("SiLA_Finder_Request_SBc");
            byte[] finderRequestBc = Encoding.ASCII.GetBytes("SiLA_Finder_Request_Bc");
            try {
                client = new UdpClient();
                switch(requestMethod) {
                    case RequestMethod.SubnetBroadcast: {
                        if(nicId == null) {
                            throw new ArgumentNullException(nameof(nicId));
                        }

                        // The adapter is looked up again by id, so a NIC that has vanished since
                        // construction throws FinderException.
                        NetworkInterface nic = PMS.GetNIC(nicId);
                        if(nic == null) {
                            throw new FinderException($"Could not find nicId {nicId}.");
                        }

                        // An adapter that isn't up turns the broadcast into a silent no-op; the
                        // caller's search then simply collects no replies.
                        if(nic.OperationalStatus != OperationalStatus.Up) {
                            return;
                        }

                        // define nic
                        UnicastIPAddressInformation localAdapter = null;

                        IPInterfaceProperties ipProp = nic.GetIPProperties();
                        try {
                            // Takes the first non-loopback IPv4 address. First throws when there
                            // is none, and the catch turns that into a silent return.
                            localAdapter = (from x in ipProp.UnicastAddresses
                                            where x.Address.AddressFamily == AddressFamily.InterNetwork && IPAddress.IsLoopback(x.Address) == false
                                            select x).First();
                        } catch {
                            return;
                            //if no IP assigned, exception should jump here... i think.
                            //disabled devices do not carry any ip address probably
                        }

                        // bind and initialize a client to discover devices
                        // -> request packet and all devices should respond... after that we have to
                        // collect each device
                        // start listening to response events

                        IPEndPoint endPoint = new IPEndPoint(localAdapter.Address, localPort);
                        // Binding to the adapter address makes the request leave from that
                        // adapter. ReuseAddress lets it share localPort with the reply socket.
                        client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                        client.Client.Bind(endPoint);

                        // Broadcast must be enabled before connecting to a broadcast address.
                        client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                        // Connect only fixes the default destination for Send; UDP performs no
                        // handshake.
                        client.Connect(localAdapter.Address.GetBroadcastAddress(localAdapter.IPv4Mask), remotePort);

                        switch(responseMethod) {
                            case ResponseMethod.SubnetBroadcast:
                                client.Send(finderRequestSBc, finderRequestSBc.Length);
                                break;
                            case ResponseMethod.Broadcast:
                                client.Send(finderRequestBc, finderRequestBc.Length);
                                break;
                            case ResponseMethod.Unicast:
                                client.Send(finderRequest, finderRequest.Length);
                                break;
                            default:
                                break;
                        }
                        break;
                    } case RequestMethod.Broadcast: {
                        // With a NIC, the limited broadcast still leaves from that adapter's
                        // address. Without one, the socket binds to any address and the operating
                        // system picks the route.
                        if(nicId != null) {
                            NetworkInterface nic = PMS.GetNIC(nicId);
                            if(nic == null) {
                                throw new FinderException($"Could not find nicId {nicId}.");
                            }

                            if(nic.OperationalStatus != OperationalStatus.Up) {
                                return;
                            }

                            // define nic
                            UnicastIPAddressInformation localAdapter = null;

                            IPInterfaceProperties ipProp = nic.GetIPProperties();
                            try {
                                localAdapter = (from x in ipProp.UnicastAddresses
                                                where x.Address.AddressFamily == AddressFamily.InterNetwork && IPAddress.IsLoopback(x.Address) == false
                                                select x).First();
                            } catch {
                                return;
                                //if no IP assigned, exception should jump here... i think.
                                //disabled devices do not carry any ip address probably
                            }

                            // bind and initialize a client to discover devices
                            // -> request packet and all devices should respond... after that we have to
                            // collect each device
                            // start listening to response events

                            IPEndPoint endPoint = new IPEndPoint(localAdapter.Address, localPort);
                            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                            client.Client.Bind(endPoint);

                            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                            client.Connect(IPAddress.Broadcast, remotePort);
                        } else {
                            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                            client.Client.Bind(new IPEndPoint(IPAddress.Any, localPort));
                            client.Connect(IPAddress.Broadcast, remotePort);
                        }

                        switch(responseMethod) {
                            case ResponseMethod.SubnetBroadcast:
                                client.Send(finderRequestSBc, finderRequestSBc.Length);
                                break;
                            case ResponseMethod.Broadcast:
                                client.Send(finderRequestBc, finderRequestBc.Length);
                                break;
                            case ResponseMethod.Unicast:
                                client.Send(finderRequest, finderRequest.Length);
                                break;
                            default:
                                break;
                        }
                        break;
                    }
                }   //end switch...
            } catch(ArgumentException) {
                throw;
            } catch(FinderException) {
                throw;
            } catch(Exception) {
                throw;
            } finally {
                // The send socket is closed on every path, including the early returns and
                // rethrown exceptions.
                client?.Close();
            }
        }

        /// <summary>
        /// Static form of the search flow, with every setting passed in instead of read from an
        /// instance. The package type and preamble arguments replace PackageType and Preamble.
        /// </summary>
        private protected static FinderResult[] SearchDevices(string nicId, RequestMethod requestMethod, ResponseMethod responseMethod, Type packageType, byte[] preamble, int localPort, int remotePort, int timeout = 2000) {
        UdpClient serverRequest = null;
            try {
                // localPort is replaced with the port actually bound, and that port becomes the
                // broadcast's source. For example, if 4711 is busy and 4712 is free, requests
                // leave from 4712.
                serverRequest = GetServer(ref localPort);
                List<FinderResult> found = new List<FinderResult>();
                BroadcastRequest(nicId, localPort, remotePort, requestMethod, responseMethod);

                Stopwatch sWatch = Stopwatch.StartNew();
                IAsyncResult ar = null;
                do {
                    IPEndPoint ip = null;
                    byte[] received = null;
                    try {
                        ar = ar ?? serverRequest.BeginReceive(null, null);
                        ar.AsyncWaitHandle.WaitOne(500);
                    } catch(Exception) {
                        throw;
                    }
                    
                    if(ar.IsCompleted) {
                        try {
                            received = serverRequest.EndReceive(ar, ref ip);
                        } catch(Exception) {
                            continue;
                        } finally {
                            ar = null;
                        }

                        if(received != null) {
                            // The size comes from the packageType argument, not from an instance
                            // property, because this method is static.
                            int package_size = Marshal.SizeOf(packageType);

                            if(received.Length == package_size) {
                                if(preamble != null) {
                                    byte[] result = new byte[preamble.Length];
                                    Array.Copy(received, result, result.Length);
                                    if(!result.SequenceEqual(preamble)) {
                                        continue;
                                    }
                                }

                                IFinderData package;
                                try {
                                    MethodInfo method = typeof(Finder).GetMethod(nameof(GenericDeserializeMsg), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(packageType);
                                    package = (IFinderData)method.Invoke(null, new object[] { received });
                                } catch(Exception) {
                                    Thread.Sleep(50);
                                    continue;
                                }

                                FinderResult finderResult = new FinderResult(ip.Address, package);
                                found.Add(finderResult);
                            }
                        }
                    }
                } while(sWatch.ElapsedMilliseconds < timeout);

                return found.ToArray();
            } catch(Exception) {
                throw;
            } finally {
                serverRequest?.Close();
            }
        }

        /// <summary>
        /// Copies the reply into unmanaged memory and marshals it back as a T structure. This is
        /// the only place where bytes become a package.
        /// </summary>
        private static T GenericDeserializeMsg<T>(byte[] data) where T : IFinderData {
            // Callers pass only arrays of exactly this length, so the copy reads no further than
            // data holds.
            int size = Marshal.SizeOf(typeof(T));
            IntPtr allocated = Marshal.AllocHGlobal(size);
            
            Marshal.Copy(data, 0, allocated, size);
            // PtrToStructure builds a managed value, so the unmanaged buffer can be freed right
            // after.
            T package = (T)Marshal.PtrToStructure(allocated, typeof(T));
            
            Marshal.FreeHGlobal(allocated);
            return package;
        }

        #region IDisposable implementation
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing) {
            if(!disposedValue) {
                if(disposing) {
                    // Handlers are dropped first, so a listener that is still finishing a reply
                    // raises no further events to them.
                    OnFound = null;
                    _stopped = true;
                    // Disposing the socket unblocks the listener's Receive so the background
                    // thread ends; the thread is not joined.
                    _server?.Dispose();
                }
                // Set whether or not disposing is true, so later calls do nothing and the public
                // methods throw.
                disposedValue = true;
            }
        }

        /// <summary>
        /// This code added to correctly implement the disposable pattern.
        /// </summary>
        public void Dispose() {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion IDisposable implementation
    }   //end class.
}
