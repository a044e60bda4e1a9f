/*
 * Event argument types: DataEventArgs pairs a device with a request id, a command id and its
 * response data, and AddressChangedEventArgs holds an old and a new IP string.
 */
using System;
using SeltaNia.Request;
using SeltaNia.Response;

namespace SeltaNia
{
    public class DataEventArgs : EventArgs
    {
        public ISiLADevice Device { get; set; }
        public int RequestId { get; set; }
        public string CommandId { get; set; }
        public ResponseData DataValue { get; set; }
    }

    public class AddressChangedEventArgs : EventArgs
    {
        public string OldIp { get; set; }
        public string NewIp { get; set; }
    }
}
