/*
 * Serves as the base for types that render their parameters as XML, with a nested helper that
 * turns XML text into a compact single-line fragment. Format parses the text into a document, then
 * writes its content back through a UTF-8 writer with no declaration, no indentation and no
 * newlines, and returns that text. A parse error comes back as a message string instead of XML.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace SeltaNia.Response
{
    public abstract class ParamsXml
    {
        public abstract string GetParamsXml();

        // ReSharper disable once MemberHidesStaticFromOuterClass
        private protected static class PostXMLFormatter
        {
            /// <summary>
            /// Only derived types in this assembly can reach this method. For example, "&lt;a&gt;\n
            /// &lt;b/&gt;\n&lt;/a&gt;" returns "&lt;a&gt;&lt;b /&gt;&lt;/a&gt;", because
            /// whitespace-only nodes are dropped on load and the writer adds none. A null input
            /// makes StringReader throw, the general catch logs it, and the empty string is
            /// returned.
            /// </summary>
            public static string Format(string xml)
            {
                string strResult = string.Empty;
                try
                {
                    // Neither the document nor the reader has a resolver, so no external resource
                    // is fetched while loading.
                    XmlDocument xd = new XmlDocument { XmlResolver = null };
                    StringReader sri = new StringReader(xml);
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.XmlResolver = null;
                    using (XmlReader xr = XmlReader.Create(sri, settings)) xd.Load(xr);

                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Create the XmlWriter object and write some content.
                        XmlWriter xw = XmlWriter.Create(ms, new XmlWriterSettings()
                        {
                            Encoding = System.Text.Encoding.UTF8,
                            OmitXmlDeclaration = true,
                            ConformanceLevel = ConformanceLevel.Fragment,
                            Indent = false,
                            IndentChars = "",
                            NewLineOnAttributes = false,
                            NewLineHandling = NewLineHandling.Replace,
                            NewLineChars = ""
                        });
                        try
                        {
                            xd.WriteContentTo(xw);
                            xw.Flush();
                            ms.Flush();
                            // Writing left the stream at its end, so rewinding lets the reader
                            // return everything that was written.
                            ms.Position = 0;

                            // Read the entire stream into a string:
                            using (StreamReader reader = new StreamReader(ms)) strResult = reader.ReadToEnd();
                        }
                        finally
                        {
                            xw?.Dispose();
                        }
                    }
                }
#pragma warning disable 168
                catch (XmlException xEx)
#pragma warning restore 168
                {
                    Debug.WriteLine(xEx.ToString());
                    // Callers get a readable note with the parser's message instead of an
                    // exception, so the result is not always XML.
                    return "Unformatted Xml version." + Environment.NewLine + xEx.Message;
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.ToString());
                }

                return strResult;
            }

            // ReSharper disable once ClassNeverInstantiated.Local
            private class NoNamespaceXmlWriter : XmlTextWriter
            {
                public NoNamespaceXmlWriter(TextWriter output) : base(output) { }
                public override void WriteStartDocument()
                {
                    //!! Override to avoid adding the unwanted <xml> declaration.
                }
                /// <summary>
                /// Each element is written with its local name only, so a prefixed element such as
                /// p:item comes out as item.
                /// </summary>
                public override void WriteStartElement(string prefix, string localName, string ns)
                {
                    // Change the namespace and prefix to an empty string!
                    base.WriteStartElement("", localName, "");
                }
            }
        }
    }
}
