/*
 * Event payload with two settable strings, the old address and the new one.
 */
using System;

namespace SeltaNia.API
{
    public class AddressChangedEventArgs : EventArgs
    {
        public string OldIp { get; set; }
        public string NewIp { get; set; }
    }
}
