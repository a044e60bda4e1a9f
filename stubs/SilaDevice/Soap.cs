// Stand-in for the ODTC SiLA device, for tests and tries: SOAP 1.1 envelopes in the SiLA namespace.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace SilaDeviceStub
{
	/// <summary>
	/// Reads a SOAP request and builds the SOAP replies and events the device sends.
	/// Elements are qualified in http://sila.coop (elementFormDefault qualified in odtc.wsdl).
	/// </summary>
	internal static class Soap
	{
		internal static readonly XNamespace Env = "http://schemas.xmlsoap.org/soap/envelope/";
		internal static readonly XNamespace Sila = "http://sila.coop";
		internal static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

		/// <summary>
		/// Parses the request body (plain, or gzip when it starts with the gzip magic) and returns
		/// the operation element inside s:Body.
		/// </summary>
		internal static XElement ReadOperation(byte[] body)
		{
			Stream s = new MemoryStream(body);
			if (body.Length > 1 && body[0] == 0x1f && body[1] == 0x8b)
			{
				s = new GZipStream(s, CompressionMode.Decompress);
			}
			XDocument doc;
			using (XmlReader reader = XmlReader.Create(s, new XmlReaderSettings { XmlResolver = null, DtdProcessing = DtdProcessing.Prohibit }))
			{
				doc = XDocument.Load(reader);
			}
			XElement bodyElement = doc.Root.Element(Env + "Body");
			return bodyElement?.Elements().FirstOrDefault();
		}

		/// <summary>Child value by local name (namespace-agnostic); null when missing or xsi:nil.</summary>
		internal static string Arg(XElement op, string name)
		{
			XElement e = op.Elements().FirstOrDefault(x => x.Name.LocalName == name);
			if (e == null || (string)e.Attribute(Xsi + "nil") == "true")
			{
				return null;
			}
			return e.Value;
		}

		internal static XElement El(string name, object value)
		{
			if (value == null)
			{
				return new XElement(Sila + name, new XAttribute(Xsi + "nil", "true"));
			}
			return new XElement(Sila + name, value);
		}

		internal static XElement ReturnValue(string elementName, int code, string message, TimeSpan duration, int deviceClass)
		{
			return new XElement(Sila + elementName,
				El("returnCode", code),
				El("message", message),
				El("duration", XmlConvert.ToString(duration)),
				El("deviceClass", deviceClass));
		}

		internal static string Envelope(XElement content)
		{
			content.SetAttributeValue(XNamespace.Xmlns + "i", Xsi.NamespaceName);
			XElement env = new XElement(Env + "Envelope",
				new XAttribute(XNamespace.Xmlns + "s", Env.NamespaceName),
				new XElement(Env + "Body", content));
			return env.ToString(SaveOptions.DisableFormatting);
		}

		internal static string Fault(string text)
		{
			XElement env = new XElement(Env + "Envelope",
				new XAttribute(XNamespace.Xmlns + "s", Env.NamespaceName),
				new XElement(Env + "Body",
					new XElement(Env + "Fault",
						new XElement("faultcode", "s:Client"),
						new XElement("faultstring", text))));
			return env.ToString(SaveOptions.DisableFormatting);
		}
	}
}
