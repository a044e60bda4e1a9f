using System.Xml;
using System.Xml.Serialization;

namespace SeltaNia.SoapAnnotationXML
{
	/// <summary>
	/// Structured form of a command's WSDL documentation, as CommandMetaData parses it; keeps the
	/// documentation's elements as they are.
	/// </summary>
	public class SiLACommandDescription
	{
		[XmlAnyElement]
		public XmlElement[] Items { get; set; }
	}
}
