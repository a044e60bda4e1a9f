/*
 * Maps field name and value pairs onto the XFDF layout for XmlSerializer: an xfdf root holding
 * fields elements, each with field elements carrying a name attribute and a value child.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace ZENVATRO
{
	[XmlRoot(ElementName = "xfdf")]
	public class MyXFDFData
	{
        [XmlElement(ElementName = "fields")]
			
		public List<XFDFData> AnalysisList
		{
			get;
			set;
		}
	}

	public class XFDFData
	{
        [XmlElement(ElementName = "field")]

		public List<AuswertungXFDF> AuswertungXFDFs;
	}

    [XmlRoot("value")]
	public class AuswertungXFDF
	{
        [XmlAttribute("name", DataType = "string")]
		public string Name;

        [XmlElement(ElementName = "value")]

		public string Value
		{
			get;
			set;
		}

		/// <summary>
		/// XmlSerializer needs this parameterless constructor to create instances.
		/// </summary>
		public AuswertungXFDF()
		{
		}

	    public AuswertungXFDF(string fieldname, string value)
		{
			Name = fieldname;
			Value = value;
		}
    }
}
