namespace SeltaNia
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.CodeDom.Compiler;
    using System.IO;
    using System.ServiceModel;
    using System.Web.Services;
    using System.Xml;
    using System.Xml.Serialization;
    using SeltaNia.SoapAnnotationXML;

    /// <summary>
    /// A bag of indicative Meta Data for types from the SiLA Service.
    /// </summary>
    /// <remarks>
    /// It is very dangerous to rely alone on this Meta-data, always use the WSDL definitions of the types to construct arguments.
    /// </remarks>
    [Serializable]
    public class CommandMetaData : ICloneable
    {
        /// <summary>
        /// Static, so it is never serialized and a deserialized instance still has it.
        /// </summary>
        [NonSerialized]
        static readonly XmlSerializer serializer = new XmlSerializer(typeof(SiLACommandDescription));

        /// <summary>
        /// The ID for the command as defined in the SiLACommand.xsd.
        /// </summary>
        public string CommandId { get; internal set; }

        private string wsdlDocumentation;

        /// <summary>
        /// The documentation currently available. We can provide better documentation on this in an extraordinary manner. 
        /// </summary>
        public string WsdlDocumentation
        {
            get { return this.wsdlDocumentation; }
            // A null value throws at StartsWith, so this property cannot be cleared.
            internal set
            {
                // Text that begins with an escaped angle bracket is treated as entity-escaped XML
                // and decoded before parsing.
                if (value.StartsWith("&lt;", StringComparison.Ordinal))
                {
                    this.wsdlDocumentation = Unescape(value);
                }
                else
                {
                    this.wsdlDocumentation = value;
                }

                // Setting the documentation also refreshes CommandDescription, so the structured
                // form always follows the last text assigned.
                using (TextReader reader = new StringReader(this.wsdlDocumentation))
                using (XmlReader xReader = XmlReader.Create(reader))
                {
                    try
                    {
                        // A document that fails to parse leaves CommandDescription holding its
                        // previous value, or null if none was ever parsed.
                        CommandDescription = serializer.Deserialize(xReader) as SiLACommandDescription;
                    }
                    catch (Exception)
                    {
                        // this is within a try catch because there are some error prone documents.
                    }
                }
            }
        }

        /// <summary>
        /// True if the device must support this function to be a compliant SiLA device, otherwise false. 
        /// </summary>
        public bool IsMandatory { get; internal set; }
        
        /// <summary>
        /// Must return true.
        /// </summary>
        public bool IsAsynchronous { get; internal set; }

        [NonSerialized]
        private Delegate _standardExecute;

        /// <summary>
        /// A standard delegate that can be used to call the same methods multiple times to give the same functionality to a new device by just regenerating it with a new WSDL. 
        /// </summary>
        /// <remarks>
        /// Only publicly available methods can be used with the Delegate pattern. 
        /// </remarks>
        public Delegate StandardExecute
        {
            get { return this._standardExecute; }
            internal set { this._standardExecute = value; }
        }

        [NonSerialized]
        private object tag;

        /// <summary>
        /// A method to store hardware specific information with command description. This can be used to bypass standard functions.
        /// </summary>
        /// <example>
        /// Used to avoid calling an emulation when working on hardware, or to execute an emulation without needing a whole new hardware execution stack.
        /// </example>
        public object Tag
        {
            get {
                return this.tag;
            }

            set {
                this.tag = value;
            }
        }

        /// <summary>
        /// Not serialized, so a deserialized copy has no structured description until
        /// WsdlDocumentation is set again.
        /// </summary>
        [NonSerialized]
        SiLACommandDescription commandDescription;

        /// <summary>
        /// A structured form of WsdlDocumentation
        /// </summary>
        public SiLACommandDescription CommandDescription
        {
            get { return this.commandDescription; }
            private set { this.commandDescription = value; }
        }

        /// <summary>
        /// Check if two objects are equal by their IDs.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            CommandMetaData cmd = obj as CommandMetaData;
            // Equality rests on CommandId alone, so two instances with different documentation or
            // delegates still compare equal.
            return cmd != null && this.CommandId == cmd.CommandId;
        }

        /// <summary>
        /// Get the hash code for the command id.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Throws if CommandId is null; set the ID before using the object as a dictionary key.
            return this.CommandId.GetHashCode();
        }

        /// <summary>
        /// Provide the Command ID
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.CommandId;
        }

        /// <summary>
        /// Make a copy of the data
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // A shallow copy, so the delegate and the parsed description are shared with the
            // original.
            CommandMetaData cmd = (CommandMetaData)MemberwiseClone();
            // Any Tag value is replaced by a fresh plain object, so the copy keeps only the fact
            // that a tag was set, not its content.
            if (cmd.tag != null)
                cmd.tag = new object();
            return cmd;
        }

        static string Unescape(string text)
        {
            // Resolvers are turned off so the fragment cannot pull in external entities or DTDs.
            var doc = new XmlDocument {XmlResolver = null};

            // The text is wrapped in a single root element so a fragment with several nodes or
            // bare text still loads as a document.
            using (var fragment = new StringReader(string.Format(CultureInfo.InvariantCulture, "<dummy>{0}</dummy>", text)))
            using (var reader = XmlReader.Create(fragment, new XmlReaderSettings { XmlResolver = null }))
            {
                doc.Load(reader);
            }

            // InnerText yields the decoded text, for example "&lt;a&gt;" becomes "<a>".
            return doc.DocumentElement.InnerText;
        }
    }
}
