/*
 * Listens on UDP port 4242 for fixed-size datagrams without sending anything itself, and raises
 * OnFound for each device that is new or whose address or name changed. A background task loops on
 * Receive until disposal. Each 198-byte datagram from source port 49152 is filtered by subnet when
 * a NIC was given and by an optional name Prefix, then keyed by MAC address in a cache guarded by
 * a lock. ClearCache empties that cache so every device is reported again. When built for a NIC,
 * the finder disposes itself and raises Disposed once that NIC disappears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SeltaNia.DeviceFinder.Legacy {

    public class LegacyFinder : IDisposable {
        private readonly UdpClient _listener;
        private readonly string _nicId;
        /// <summary>
        /// Adapter address and mask used for the subnet filter. It is null after the parameterless
        /// constructor, which turns that filter off.
        /// </summary>
        private readonly UnicastIPAddressInformation _localIp;

        /// <summary>
        /// Case-insensitive name prefix that a device name must start with; null accepts all names.
        /// </summary>
        private protected string Prefix { get; set; }

        private readonly object _lockFilter = new object();
        /// <summary>
        /// Last seen address and name for each MAC. Guarded by _lockFilter because ClearCache runs
        /// on the caller's thread while Listen runs on the task.
        /// </summary>
        private readonly Dictionary<PhysicalAddress, ValueTuple<IPAddress, string>> _filter = new Dictionary<PhysicalAddress, (IPAddress, string)>();                         

        public LegacyFinder() {
            // Binds port 4242 on all addresses. It throws if another socket already holds the
            // port, since no reuse option is set.
            _listener = new UdpClient(4242);
            Task.Run(() => Listen());
        }

        public LegacyFinder(string nicId) {
            _nicId = nicId ?? throw new ArgumentNullException(nameof(nicId));
            // The NIC must exist and have a non-loopback IPv4 address at construction; otherwise
            // the constructor throws before any socket is opened.
            NetworkInterface nic = PMS.GetNIC(nicId);
            if(nic == null) {
                throw new ArgumentException("Interface not found.", nameof(nicId));
            }

            IPInterfaceProperties ipProp = nic.GetIPProperties();
            try {
                _localIp = (from x in ipProp.UnicastAddresses
                            where x.Address.AddressFamily == AddressFamily.InterNetwork && IPAddress.IsLoopback(x.Address) == false
                            select x).First();
            } catch(Exception) {
                throw new InvalidOperationException($"Could not determine IPv4 address for network interface id {nicId}.");
            }

            _listener = new UdpClient(4242);
            // Subscribed only when a NIC is given; Dispose unsubscribes it.
            NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
            Task.Run(() => Listen());
        }

        public event EventHandler Disposed;

        /// <summary>
        /// Runs on any address change. The finder ends only when the NIC id no longer resolves, not
        /// when the NIC's address changes.
        /// </summary>
        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e) {
            if(PMS.GetNIC(_nicId) == null) {
                Dispose(true);
                Disposed?.Invoke(this, EventArgs.Empty);
                Disposed = null;
            }
        }

        public event EventHandler<LegacyFinderFoundEventArgs> OnFound;

        public void ClearCache() {
            lock(_lockFilter) {
                _filter.Clear();
            }
        }

        private void Listen() {
            while(!disposedValue) {
                IPEndPoint source = null;
                byte[] buffer;
                try {
                    buffer = _listener.Receive(ref source);   //BLOCKING CALL
                } catch(SocketException) {
                    continue;
                } catch(ObjectDisposedException) {
                    // A disposed socket ends the loop. Dispose(true) does nothing if already
                    // disposed, and Disposed is raised and then cleared, so it fires at most once
                    // from here.
                    Dispose(true);
                    Disposed?.Invoke(this, EventArgs.Empty);
                    Disposed = null;
                    break;
                }

                // Only datagrams from source port 49152 with exactly 198 bytes are parsed; all
                // others are ignored.
                if(source.Port == 49152 && buffer.Length == 198) {
                    if(_localIp != null && !source.Address.IsInSameSubnet(_localIp.Address, _localIp.IPv4Mask)) {
                        continue;
                    }

                    // Get device name
                    string deviceName = Encoding.ASCII.GetString(buffer, 128, 64).TrimEnd('\0');

                    // The name read from bytes 128 to 191 has its trailing NUL bytes trimmed
                    // before the prefix test.
                    if(Prefix != null && !deviceName.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase)) {
                        continue;
                    }

                    // Get MAC (IEEE, not Ethernet address)
                    byte[] macAddress = new byte[6];
                    // Bytes 192 to 197 hold the MAC.
                    Array.Copy(buffer, 192, macAddress, 0, 6);

                    // *** Code to add, change, or ignore device to filter. ***
                    PhysicalAddress mac = new PhysicalAddress(macAddress);
                    lock(_lockFilter) {
                        // A new MAC is stored and reported. A known MAC is reported again only
                        // when its address or name has changed.
                        if(!_filter.ContainsKey(mac)) {
                            _filter.Add(mac, (source.Address, deviceName));
                            OnFound?.Invoke(this, new LegacyFinderFoundEventArgs() {
                                DeviceName = deviceName,
                                IPAddress = source.Address,
                                MAC = mac
                            });
                        } else {
                            var oldValues = _filter[mac];
                            if(oldValues.Item1.Equals(source.Address) && oldValues.Item2 == deviceName) {
                                // Skipping to the next datagram also releases the lock.
                                continue;
                            }

                            _filter[mac] = (source.Address, deviceName);
                            // Handlers run inside the lock on the listener task, so a ClearCache
                            // call from another thread waits until they return.
                            OnFound?.Invoke(this, new LegacyFinderFoundEventArgs() {
                                DeviceName = deviceName,
                                IPAddress = source.Address,
                                MAC = mac
                            });
                        }
                    }
                }
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing) {
            if(!disposedValue) {
                if(disposing) {
                    NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;
                    // Disposing the socket makes the blocked Receive throw, which ends Listen.
                    _listener?.Dispose();
                    OnFound = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose() {
            Dispose(true);
        }
        #endregion
    }

    public class LegacyFinderFoundEventArgs : EventArgs {
        public IPAddress IPAddress { get; internal set; }

        public PhysicalAddress MAC { get; internal set; }

        public string DeviceName { get; internal set; }

        public static LegacyFinderFoundEventArgs Empty { get { return new LegacyFinderFoundEventArgs(); } }

        public LegacyFinderFoundEventArgs() { }
    }
}
