/*
 * Holds one device's descriptive strings plus a valid flag that separates a filled record from an
 * empty placeholder.
 */
namespace ZENVATRO
{
    public class _myODTCDeviceInfo
    {
        /// <summary>
        /// Only the parameterized constructor sets this true; nothing here clears or checks it.
        /// </summary>
        public bool valid;
        public string name;
        public string manufacturer;
        public string serial;
        public string fwVersion;
        public string siLADeviceClass;
        public string siLASubDeviceClass;
        public string siLADeviceClassVersion;
        public string siLAInterfaceVersion;
        public string WsdlDocument;

        /// <summary>
        /// Wraps the public name field, so both routes share one value.
        /// </summary>
        public string Name { get { return name; } set { name = value; } }

        public _myODTCDeviceInfo()
        {
            // Strings start empty rather than null, so a placeholder's fields read without null
            // checks.
            valid = false;
            name = string.Empty;
            manufacturer = string.Empty;
            serial = string.Empty;
            fwVersion = string.Empty;
            siLADeviceClass = string.Empty;
            siLASubDeviceClass = string.Empty;
            siLADeviceClassVersion = string.Empty;
            siLAInterfaceVersion = string.Empty;
            WsdlDocument = string.Empty;

        }

        public _myODTCDeviceInfo(string Name, string Manufacturer, string Serial, string FwVersion, string SiLADeviceClass, string SiLASubDeviceClass, string SiLADeviceClassVersion, string SiLAInterfaceVersion, string WSDL)
        {
            // Marked valid whatever the arguments; null or empty strings are stored as given.
            valid = true;
            name = Name;
            manufacturer = Manufacturer;
            serial = Serial;
            fwVersion = FwVersion;
            siLADeviceClass = SiLADeviceClass;
            siLASubDeviceClass = SiLASubDeviceClass;
            siLADeviceClassVersion = SiLADeviceClassVersion;
            siLAInterfaceVersion = SiLAInterfaceVersion;
            WsdlDocument = WSDL;

        }

    }
}
