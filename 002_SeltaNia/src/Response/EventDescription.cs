/*
 * Maps a StatusEvent XML document onto a device-status object and parses it without schema
 * validation. Elements are serialized in the fixed order given by each Order value, with an
 * xsi:noNamespaceSchemaLocation attribute defaulting to StatusEvent.xsd. Raw is never read from
 * the XML and is not filled by Deserialize.
 */
namespace SeltaNia.Response
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "StatusEvent")]
    public sealed class EventDescription
    {
        private string location = "StatusEvent.xsd";

        /// <summary>
        /// These two start as empty strings while the other string properties start as null.
        /// </summary>
        internal EventDescription()
        {
            this.FaultCorrectionHints = string.Empty;
            this.CurrentValue = string.Empty;
        }

        [XmlElement(ElementName = "DeviceId", Order = 1, IsNullable = false)]
        public string DeviceId { get; set; }

        [XmlElement(ElementName = "DeviceURI", Order = 2, IsNullable = false)]
        public string DeviceURI { get; set; }

        [XmlElement(ElementName = "DeviceState", Order = 3, IsNullable = false)]
        public State DeviceState { get; set; }

        [XmlElement(ElementName = "StateChangeTime", Order = 4, IsNullable = false)]
        public string StateChangeTime { get; set; }

        [XmlElement(ElementName = "StatusMessage", Order = 5, IsNullable = false)]
        public string StatusMessage { get; set; }

        [XmlElement(ElementName = "FaultCorrectionHints", Order = 6, IsNullable = false)]
        public string FaultCorrectionHints { get; set; }

        [XmlElement(ElementName = "CurrentValue", Order = 7, IsNullable = false)]
        public string CurrentValue { get; set; }

        /// <summary>
        /// Each Extension element becomes one list entry.
        /// </summary>
        [XmlElement(ElementName = "Extension", Order = 8, IsNullable = false)]
        public List<string> Extensions { get; set; }

        [XmlAttribute(AttributeName = "noNamespaceSchemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string NoNameSpaceSchemaLocation
        {
            get => this.location;
            set => this.location = value;
        }

        [XmlIgnore]
        public string Raw { get; internal set; }

        /// <summary>
        /// A null argument throws ArgumentNullException. Malformed XML or a root other than
        /// StatusEvent makes XmlSerializer throw an InvalidOperationException.
        /// </summary>
        internal static EventDescription Deserialize(string xml)
        {
            if (xml == null) throw new ArgumentNullException(nameof(xml));

            var serializer = new XmlSerializer(typeof(EventDescription));

            using (TextReader tr = new StringReader(xml))
            using (XmlReader reader = XmlReader.Create(tr))
            {
                return serializer.Deserialize(reader) as EventDescription;
            }
        }

        /// <summary>
        /// Returns the stored raw text, or an empty string when none was set.
        /// </summary>
        public override string ToString()
        {
            return this.Raw ?? "";
        }
    }
}
