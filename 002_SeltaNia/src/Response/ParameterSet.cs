/*
 * Serializes a list of Parameter elements into a compact XML string with no default namespace
 * declarations, no schema-location attribute, no xsi:type attributes and no q1 prefix declaration.
 * A private XmlTextWriter subclass drops these attributes while GetXML drives the XmlSerializer
 * into a memory stream and reads the text back.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SeltaNia.Response
{
    [XmlRoot(ElementName = "ParameterSet")]
    public sealed class ParameterSet : AResponse
    {
        private class NoTypeXMLTextWriter : XmlTextWriter
        {
            /// <summary>
            /// Set when an attribute is being dropped, so its value and end are suppressed too;
            /// cleared at each attribute end.
            /// </summary>
            private bool skip;

            public NoTypeXMLTextWriter(TextWriter w) : base(w) { }

            public NoTypeXMLTextWriter(Stream w, Encoding encoding) : base(w, encoding) { }

            public NoTypeXMLTextWriter(string filename, Encoding encoding) : base(filename, encoding) { }

            /// <summary>
            /// Dropping here alone would still let the attribute's value text through, so skip also
            /// silences WriteString until WriteEndAttribute.
            /// </summary>
            public override void WriteStartAttribute(string prefix, string localName, string ns)
            {
                if (ns == "http://www.w3.org/2001/XMLSchema-instance" && localName == "type")
                {
                    this.skip = true;
                    return;
                }
                if (ns == "http://www.w3.org/2000/xmlns/" && localName == "q1")
                {
                    this.skip = true;
                    return;
                }

                base.WriteStartAttribute(prefix, localName, ns);
            }

            public override void WriteString(string text)
            {
                if (!this.skip)
                {
                    base.WriteString(text);
                }
            }

            public override void WriteEndAttribute()
            {
                if (!this.skip)
                    base.WriteEndAttribute();

                this.skip = false;
            }
        }


        public ParameterSet()
        {
            // A null schema location keeps the inherited attribute out of the output.
            this.NoNameSpaceSchemaLocation = null;
        }

        [XmlElement(ElementName = "Parameter")]
        public List<Parameter> ParameterList { get; set; }

        public string GetXML()
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ParameterSet));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // An empty prefix-to-namespace mapping stops the serializer from adding xmlns:xsi and
            // xmlns:xsd to the root.
            ns.Add("", ""); // no xmlns

            using (Stream xmlStream = new MemoryStream())
            using (StreamReader reader = new StreamReader(xmlStream))
            using (XmlTextWriter writer = new NoTypeXMLTextWriter(xmlStream, Encoding.UTF8))
            {
                writer.Formatting = Formatting.None;
                xmlSerializer.Serialize(writer, this, ns);

                // The stream is shared by writer and reader, so it is rewound to read from the
                // start what was just written.
                xmlStream.Position = 0;

                return reader.ReadToEnd();
            }
        }
    }
}
