/*
 * Result types of a search: FinderResult pairs a decoded reply package with the sender's address
 * and forwards most properties to the package. FinderFoundEventArgs carries one result to OnFound
 * handlers, and FinderException reports finder failures such as an unknown NIC id.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;

namespace SeltaNia.DeviceFinder {
    public class FinderResult {
        /// <summary>
        /// Defaults to 8080 and is replaced only when the package reports a non-zero port.
        /// </summary>
        public int SoapServicePort { get; } = 8080;

        /// <summary>
        /// Internal, so only the finder builds results; both arguments must be non-null.
        /// </summary>
        internal FinderResult(IPAddress ipV4, IFinderData package) {
            IPv4Address = ipV4 ?? throw new ArgumentNullException(nameof(ipV4));
            Package = package ?? throw new ArgumentNullException(nameof(package));

            if(package.SoapServicePort != 0) {
                SoapServicePort = package.SoapServicePort;
            }
        }

        public IFinderData Package { get; }

        public string Name { get { return Package.Name; } }

        public IPAddress IPv4Address { get; }

        public string Type { get { return Package.Type; } }

        public string Build { get { return Package.Build; } }

        public string Firmware { get { return Package.Firmware; } }

        public PhysicalAddress Mac { get { return Package.Mac; } }

        public IPAddress IPv4Mask { get { return Package.IPv4Mask; } }

        public IPAddress IPv4Gateway { get { return Package.IPv4Gateway; } }

        public ReadOnlyCollection<IPAddress> Dns { get { return Package.Dns; } }

        public bool DhcpEnabled { get { return Package.DhcpEnabled; } }

        public ReadOnlyCollection<byte> Other { get { return Package.Other; } }

        /// <summary>
        /// Built on each read from the package and the sender address, not from any address inside
        /// the package.
        /// </summary>
        public Uri WsdlUri { get { return Package.GetWsdlUri(IPv4Address); } }

        /// <summary>
        /// A free slot for callers; the finder neither reads nor sets it.
        /// </summary>
        public object Tag { get; set; }

        public override string ToString() { return Package.Name; }
    }

    public class FinderFoundEventArgs : EventArgs {
        public FinderFoundEventArgs(FinderResult finderResult) {
            FinderResult = finderResult;
        }

        public FinderResult FinderResult { get; }

        /// <summary>
        /// Returns a new instance with a null FinderResult on every read.
        /// </summary>
        public static FinderFoundEventArgs Empty { get { return new FinderFoundEventArgs(null); } }
    }

    [Serializable]
    public class FinderException : Exception {
        public FinderException() { }

        public FinderException(string message) : base(message) { }

        public FinderException(string message, Exception inner) : base(message, inner) { }

        protected FinderException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
