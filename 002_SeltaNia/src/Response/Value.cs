/*
 * A standalone Value document holding one named, typed value with the same element choice as
 * Parameter. It can be built from an existing Parameter, and it inherits the command trace from
 * AResponse but never writes a schema-location attribute.
 */
namespace SeltaNia.Response
{
    using System;
    using System.Xml.Serialization;


    [XmlRoot(ElementName = "Value")]
    public sealed class Value : AResponse
    {
        /// <summary>
        /// Public construction also runs this through this(), so no instance starts with the
        /// inherited ResponseType_1.2.xsd location.
        /// </summary>
        internal Value()
        {
            this.NoNameSpaceSchemaLocation = null;
        }

        /// <summary>
        /// The argument must not be null and must have a non-blank name. All four members,
        /// AttributeParameterType included, are copied from it; ParamChoice is assigned as the same
        /// object reference.
        /// </summary>
        public Value(Parameter parameter) : this()
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            if (string.IsNullOrWhiteSpace(parameter.AttributeName))
            {
                throw new ArgumentException("AttributeName is null or whitespace.", nameof(parameter));
            }

            this.AttributeName = parameter.AttributeName;
            this.AttributeParameterType = parameter.AttributeParameterType;
            this.ParamChoice = parameter.ParamChoice;
            this.ParamType = parameter.ParamType;
        }

        /// <summary>
        /// The element mapping matches Parameter's exactly, so a value copied from a Parameter is
        /// written under the same element name.
        /// </summary>
        [XmlChoiceIdentifier(MemberName = "ParamType")]
        [XmlElement(ElementName = "Boolean", Type = typeof(bool))]
        [XmlElement(ElementName = "DateTime", Type = typeof(string))]
        [XmlElement(ElementName = "Float32", Type = typeof(float))]
        [XmlElement(ElementName = "Float64", Type = typeof(double))]
        [XmlElement(ElementName = "Byte", Type = typeof(sbyte))]
        [XmlElement(ElementName = "Short", Type = typeof(short))]
        [XmlElement(ElementName = "Duration", Type = typeof(string))]
        [XmlElement(ElementName = "unsignedByte", Type = typeof(byte))]
        [XmlElement(ElementName = "unsignedShort", Type = typeof(ushort))]
        [XmlElement(ElementName = "unsignedInt", Type = typeof(uint))]
        [XmlElement(ElementName = "unsignedLong", Type = typeof(ulong))]
        [XmlElement(ElementName = "Int32", Type = typeof(int))]
        [XmlElement(ElementName = "Int64", Type = typeof(long))]
        [XmlElement(ElementName = "String", Type = typeof(string))]
        public object ParamChoice { get; set; }

        [XmlIgnore]
        public ParameterType ParamType { get; set; }

        [XmlAttribute("parameterType")]
        public string AttributeParameterType { get; set; }

        [XmlAttribute("name")]
        public string AttributeName { get; set; }
    }
}
