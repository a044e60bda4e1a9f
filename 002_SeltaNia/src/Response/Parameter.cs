/*
 * One typed, named value whose XML element name says how the value is typed. ParamType chooses the
 * element and ParamChoice holds the value, while the name and parameterType go into attributes.
 */
namespace SeltaNia.Response
{
    using System;
    using System.Xml.Serialization;

    public class Parameter
    {
        /// <summary>
        /// Lets XmlSerializer build instances with no checks on the name.
        /// </summary>
        internal Parameter() { }

        /// <summary>
        /// Only the name is checked; the value is not compared with paramType, and
        /// AttributeParameterType stays null, so that attribute is not written.
        /// </summary>
        public Parameter(string name, object value, ParameterType paramType)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Parameter 'name' is null or whitespace.");
            }

            this.AttributeName = name;
            this.ParamChoice = value;
            this.ParamType = paramType;
        }

        /// <summary>
        /// ParamType picks the element name, and the runtime type of ParamChoice must match that
        /// element's Type. DateTime, Duration and String all carry a string, so only ParamType
        /// tells them apart: for example, a string with ParamType String is written as a String
        /// element.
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
