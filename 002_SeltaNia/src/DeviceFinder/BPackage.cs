namespace SeltaNia.DeviceFinder
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Helper class implementing fetching of device specific UDP packages
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Size = 134, Pack = 1)]
    internal struct BPackage : IFinderData
    {
        /// <summary>
        /// The field sizes add up to the 134-byte packet size, and their order must match the
        /// broadcast packet exactly for marshalling to work.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] preamble;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string deviceName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string build;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string firmware;

        /// <summary>
        /// Read in host byte order, with no conversion from network order.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public uint articleNumber;

        [MarshalAs(UnmanagedType.U2)]
        public UInt16 soapServicePort;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] other;

        /// <summary>
        /// Only the second of these two bytes is read, by DhcpEnabled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] dhcpEnabled;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] networkMask;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] networkGateway;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] networkDns1;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] networkDns2;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] networkMac;

        /// <summary>
        /// Gets the device name
        /// </summary>
        public string Name => deviceName;

        /// <summary>
        /// Gets the device type
        /// </summary>
        public string Type => articleNumber.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Gets the device build number
        /// </summary>
        public string Build => build;

        /// <summary>
        /// Gets the firmware revision
        /// </summary>
        public string Firmware => firmware;

        /// <summary>
        /// Gets the device MAC address
        /// </summary>
        public PhysicalAddress Mac => new PhysicalAddress(networkMac);

        /// <summary>
        /// Gets the device IP mask
        /// </summary>
        public IPAddress IPv4Mask => new IPAddress(networkMask);

        /// <summary>
        /// Gets the device IP gateway
        /// </summary>
        public IPAddress IPv4Gateway => new IPAddress(networkGateway);

        /// <summary>
        /// Gets a list of IP Dns addresses
        /// </summary>
        public ReadOnlyCollection<IPAddress> Dns =>
            new ReadOnlyCollection<IPAddress>(new IPAddress[] { new IPAddress(networkDns1), new IPAddress(networkDns2) });

        /// <summary>
        /// Gets the soap port
        /// </summary>
        public int SoapServicePort => soapServicePort;

        /// <summary>
        /// Gets a value indicating whether DHCP is used
        /// </summary>
        public bool DhcpEnabled => BitConverter.ToBoolean(dhcpEnabled, 1);

        /// <summary>
        /// Gets the a list of undocumented bytes
        /// </summary>
        public ReadOnlyCollection<byte> Other => new ReadOnlyCollection<byte>(other);

        /// <summary>
        /// Gets the device WSDL path
        /// </summary>
        /// <param name="iPAddress">The device IP address</param>
        /// <returns>The wsdl uri</returns>
        public Uri GetWsdlUri(IPAddress iPAddress)
        {
            if (iPAddress == null)
            {
                throw new ArgumentNullException(nameof(iPAddress));
            }

            // The WSDL path is picked from the device name prefix, ignoring case; any other name
            // throws NotSupportedException.
            if (deviceName.StartsWith("ODTC", StringComparison.OrdinalIgnoreCase))
            {
                return new Uri("http://" + iPAddress.ToString() + "/odtc.wsdl");
            }

            if (deviceName.StartsWith("SCILA", StringComparison.OrdinalIgnoreCase))
            {
                return new Uri("http://" + iPAddress.ToString() + "/scila.wsdl");
            }

            throw new NotSupportedException("Unknown device.");
        }
    }
}
