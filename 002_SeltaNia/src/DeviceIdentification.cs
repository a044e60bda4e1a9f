using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.Web.Services;
using System.Xml.Serialization;
using SeltaNia.Response;

namespace SeltaNia
{
    /// <summary>
    /// Identify a device on the API
    /// </summary>
    [DataContract(Namespace = "http://sila.coop")]
    public sealed class DeviceIdentification : ISynchronousResponse
    {
        /// <summary>
        /// None of these members is marked IsRequired, so any of them may be missing from a message
        /// and stay at its default.
        /// </summary>
        [DataMember(Name = "Wsdl", Order = 1)]
        private string wsdl;

        /// <summary>
        /// Free text listing supported versions and ranges, so it is not parsed here.
        /// </summary>
        [DataMember(Name = "SiLAInterfaceVersion", Order = 2)]
        private string siLAInterfaceVersion;

        /// <summary>
        /// Zero means the device cannot be identified as a SiLA device class.
        /// </summary>
        [DataMember(Name = "SiLADeviceClass", Order = 3)]
        private int siLADeviceClass;

        /// <summary>
        /// Kept as a string because values such as "000.002.1" are not a single number.
        /// </summary>
        [DataMember(Name = "SiLADeviceClassVersion", Order = 4)]
        private string siLADeviceClassVersion;

        /// <summary>
        /// Null when the device reports no sub device classes; an empty array is a separate value.
        /// </summary>
        [DataMember(Name = "SiLASubDeviceClass", Order = 5)]
        private int[] siLASubDeviceClass;

        /// <summary>
        /// The fields from here on are plain strings with no length check in this class, although
        /// the specification limits them to 128 printable characters.
        /// </summary>
        [DataMember(Name = "DeviceManufacturer", Order = 6)]
        private string deviceManufacturer;

        [DataMember(Name = "DeviceName", Order = 7)]
        private string deviceName;

        [DataMember(Name = "DeviceSerialNumber", Order = 8)]
        private string deviceSerialNumber;

        [DataMember(Name = "DeviceFirmwareVersion", Order = 9)]
        private string deviceFirmwareVersion;

        /// <summary>
        /// The full WSDL for the device.
        /// </summary>
        public string Wsdl
        {
            // The setters are internal, so only this assembly fills in the identification that is
            // sent to clients.
            get
            {
                return this.wsdl;
            }
            internal set
            {
                this.wsdl = value;
            }
        }

        /// <summary>
        /// Contains the versions of the SiLA interfaces supported by the device, e.g. ”1.3-1.4, 4”. 
        /// </summary>
        public string SiLAInterfaceVersion
        {
            get
            {
                return this.siLAInterfaceVersion;
            }
            internal set
            {
                this.siLAInterfaceVersion = value;
            }
        }

        /// <summary>
        /// Contains the SiLA device class as specified in the SiLA device class specification. If “0” is reported, the device cannot be identified as SiLA device class. However, the device shall ensure that its device class is documented within its Operation Manual. 
        /// </summary>
        public int SiLADeviceClass
        {
            get
            {
                return this.siLADeviceClass;
            }
            internal set
            {
                this.siLADeviceClass = value;
            }
        }

        /// <summary>
        /// Contains the version of the implemented SiLA device class in the format “Major.Revision”, e.g. “1.0”. For non-standardized device classes, the nomenclature Major.Revision shall be based on the rules described within Appendix B - Definition of the Classification. Major shall consist of “000”, and the Revision shall contain the version number provided with the defined classification.  
        /// E.g. Classification “LiquidHandling: V 2.1” would be “000.002.1” at this property. The user can choose optional Sub-Classes, if he would like to indicate where the Revision is available for – „SiLASubDevices” and „SiLAClassVersions” are exactly the same as „SiLASubDeviceClass” and „SiLADeviceClassVersion” but will be used only for Sub-Classes. The length of all parameter entries other than “SiLADeviceClass” shall be limited to a maximum of 128 printable characters. 
        /// </summary>
        public string SiLADeviceClassVersion
        {
            get
            {
                return this.siLADeviceClassVersion;
            }
            internal set
            {
                this.siLADeviceClassVersion = value;
            }
        }

        /// <summary>
        /// Contains an array of SiLA device classes as specified in the SiLA device class specification. Note that it is highly recommended to specify this function, especially for SiLA sub devices which are identified by their device class or a combination of superior and sub device class.
        /// </summary>
        public int[] SiLASubDeviceClass
        {
            get
            {
                return this.siLASubDeviceClass;
            }
            internal set
            {
                this.siLASubDeviceClass = value;
            }
        }

        /// <summary>
        /// Contains the name of the device manufacturer. Note that it is highly recommended to specify this function. 
        /// </summary>
        public string DeviceManufacturer
        {
            get
            {
                return this.deviceManufacturer;
            }
            internal set
            {
                this.deviceManufacturer = value;
            }
        }

        /// <summary>
        /// Contains the device name. Note that it is highly recommended to specify this function.
        /// </summary>
        public string DeviceName
        {
            get
            {
                return this.deviceName;
            }
            internal set
            {
                this.deviceName = value;
            }
        }

        /// <summary>
        /// Contains the serial number of the device. 
        /// </summary>
        public string DeviceSerialNumber
        {
            get
            {
                return this.deviceSerialNumber;
            }
            internal set
            {
                this.deviceSerialNumber = value;
            }
        }

        /// <summary>
        /// Contains the firmware version programmed into the device. 
        /// </summary>
        public string DeviceFirmwareVersion
        {
            get
            {
                return this.deviceFirmwareVersion;
            }
            internal set
            {
                this.deviceFirmwareVersion = value;
            }
        }
    }
}
