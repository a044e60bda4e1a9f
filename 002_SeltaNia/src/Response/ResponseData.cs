/*
 * Validates incoming XML against the embedded ResponseType 1.2 schema and deserializes it into a
 * response that carries one of three payload kinds. The schema set and reader settings are built
 * once in the static constructor and reused by every Deserialize call. Typed accessors then expose
 * the payload according to which element was present.
 */
namespace SeltaNia.Response
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "ResponseData")]
    public class ResponseData : AResponse
    {
        /// <summary>
        /// Shared by all calls and never changed after the static constructor.
        /// </summary>
        static readonly XmlSchemaSet schemas;
        static readonly XmlReaderSettings readerSettings;

        static ResponseData()
        {
            schemas = new XmlSchemaSet();
            readerSettings = new XmlReaderSettings();
            using (var underlyingStream = new MemoryStream(Encoding.UTF8.GetBytes(Properties.Resources.ResponseType_1_2)))
            {
                using (var reader = XmlReader.Create(underlyingStream))
                {
                    var schema = XmlSchema.Read(reader, null);
                    // Clearing the target namespace lets the schema validate documents whose
                    // elements are in no namespace.
                    schema.TargetNamespace = null;
                    schemas.Add(schema);
                }
            }

            schemas.Compile();

            readerSettings.Schemas = schemas;
            readerSettings.ValidationType = ValidationType.Schema;
            readerSettings.IgnoreComments = true;
            readerSettings.IgnoreWhitespace = true;
            // AllowXmlAttributes lets xml: attributes through without a schema declaration.
            readerSettings.ValidationFlags = XmlSchemaValidationFlags.ReportValidationWarnings | XmlSchemaValidationFlags.ProcessIdentityConstraints | XmlSchemaValidationFlags.AllowXmlAttributes;

            readerSettings.ValidationEventHandler += ReaderSettings_ValidationEventHandler;
        }
        /// <summary>
        /// Because this handler is attached, validation errors and warnings arrive here instead of
        /// being thrown; a warning lets reading continue, an error is thrown again.
        /// </summary>
        static void ReaderSettings_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            if (e.Severity == XmlSeverityType.Error)
            {
                throw e.Exception;
            }
        }

        internal ResponseData() { }

        /// <summary>
        /// ResponseDataType records which element was read: text for AnyData, a list for
        /// ParameterSet, or a single Parameter.
        /// </summary>
        [XmlChoiceIdentifier(MemberName = "ResponseDataType")]
        [XmlElement(ElementName = "AnyData", Type =typeof(string))]
        [XmlElement(ElementName = "ParameterSet", Type = typeof(List<Parameter>))]
        [XmlElement(ElementName = "Parameter", Type = typeof(Parameter))]
        public object ResponseDataChoice { get; set; }

        [XmlIgnore]
        public ResponseDataType ResponseDataType { get; set; }

        /// <summary>
        /// Null unless the payload came from a ParameterSet element; Parameter below is likewise
        /// null unless a single Parameter element was read.
        /// </summary>
        [XmlIgnore]
        public List<Parameter> ParameterList => this.ResponseDataChoice as List<Parameter>;

        [XmlIgnore]
        public Parameter Parameter => this.ResponseDataChoice as Parameter;

        /// <summary>
        /// Neither this nor Raw is set by Deserialize.
        /// </summary>
        [XmlIgnore]
        public object ComplexResponse { get; internal set; }

        [XmlIgnore]
        public string Raw { get; internal set; }

        /// <summary>
        /// The string is encoded as UTF-8 and read through the validating settings. A schema error
        /// throws from the handler and leaves Deserialize wrapped in an InvalidOperationException,
        /// while warnings are ignored.
        /// </summary>
        internal static ResponseData Deserialize(string xml)
        {
            if (xml == null) throw new ArgumentNullException(nameof(xml));

            var serializer = new XmlSerializer(typeof(ResponseData));
            using (MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            using (XmlReader reader = XmlReader.Create(memStream, readerSettings))
            {
                return serializer.Deserialize(reader) as ResponseData;
            }
        }
    }
}
