using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Utilities;

namespace SeltaNia
{
	internal static class PreConnect
	{
		// GetStatus

		internal static Status InvokeGetStatus(IPAddress ip, int servicePort, string path, string nameSpace, int timeout, bool compressRequest = false)
		{
			// These checks sit outside the try block, so they throw plain ArgumentException rather
			// than ConnectException.
			if (ip.AddressFamily != AddressFamily.InterNetwork)
			{
				throw new ArgumentException("Only IPv4 is supported.", "ip");
			}

			// -1 is let through because HttpWebRequest treats it as an infinite timeout; anything
			// lower is rejected.
			if (timeout < -1)
			{
				throw new ArgumentException("Invalid timeout value.", "timeout");
			}

			string strMacAddress;
			// The second line of the error message is whatever text SendARP returned in its out
			// parameter.
			if (!IpHlpApi.SendARP(ip, out strMacAddress))
			{
				throw new ConnectException(string.Format("Destination IP address {0} not reachable (ARP failed).\n{1}", ip, strMacAddress));
			}

			HttpWebRequest request = CreateSoapWebRequest(ip.ToString(), servicePort, path, string.Format("{0}/GetStatus", nameSpace));
			// Timeout covers getting the request stream and the response; ReadWriteTimeout covers
			// each read and write on those streams.
			request.Timeout = timeout;
			request.ReadWriteTimeout = timeout;

			const int iRequestId = 0x01;
			// The namespace is placed into the xmlns attribute as given, and the request id is
			// always 1.
			string strBody = string.Format("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
											"<s:Body>" +
												"<GetStatus xmlns=\"{0}\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">" +
													"<requestId>{1}</requestId>" +
												"</GetStatus>" +
											"</s:Body>" +
											"</s:Envelope>",
											nameSpace, iRequestId);

			try
			{
				using (Stream requestStream = request.GetRequestStream())
				{
					if (compressRequest)
					{
						// The gzip footer is written when this stream is disposed, which must
						// happen before the request stream closes and the request is sent.
						using (GZipStream gzipStream = new GZipStream(requestStream, CompressionMode.Compress))
						{
							gzipStream.Write(Encoding.UTF8.GetBytes(strBody), 0, Encoding.UTF8.GetByteCount(strBody));
						}
					}
					else
					{
						requestStream.Write(Encoding.UTF8.GetBytes(strBody), 0, Encoding.UTF8.GetByteCount(strBody));
					}
				}

				// A non-success HTTP status makes GetResponse throw WebException, which the outer
				// catch turns into ConnectException.
				HttpWebResponse response = request.GetResponse() as HttpWebResponse;
				MemoryStream responseStream;
				using (Stream receiveStream = response.GetResponseStream())
				{
					responseStream = new MemoryStream();
					byte[] buf = new byte[1024];
					int len;
					// Copies until Read returns 0; the last pass writes zero bytes. Holding the
					// body in memory lets it be rewound for the gzip retry below.
					do
					{
						len = receiveStream.Read(buf, 0, buf.Length);
						responseStream.Write(buf, 0, len);
					} while (len > 0);
				}
				responseStream.Position = 0;
				response.Dispose();

				DataContractSerializer serializer = new DataContractSerializer(typeof(Status));

				//Crappy .net standard does not correcly handle namespaces https://github.com/dotnet/corefx/issues/18925
				
				XmlDocument doc = new XmlDocument { XmlResolver = null };
				// Only XmlException is held back, so a gzip body can get a second chance; any
				// other exception propagates at once.
				XmlException exception = null;
				using (XmlReader reader = XmlReader.Create(responseStream, new XmlReaderSettings { XmlResolver = null }))
				{
					try
					{
						doc.Load(reader);
					}
					catch (XmlException ex)
					{
						exception = ex;
					}
					catch
					{
						throw;
					}
				}

				if (exception != null)
				{
					responseStream.Position = 0;
					// 0x1f is the first byte of the gzip header, so it marks a compressed reply
					// even when the request was sent uncompressed.
					int firstByte = responseStream.ReadByte();

					responseStream.Position = 0;
					if (firstByte == 0x1f)
					{
						GZipStream zippedReader = new GZipStream(responseStream, CompressionMode.Decompress);
						using (XmlReader reader = XmlReader.Create(zippedReader, new XmlReaderSettings { XmlResolver = null }))
						{
							try
							{
								doc.Load(reader);
							}
							catch
							{
								throw;
							}
						}
					}
					else
					{
						// A reply that is neither valid XML nor gzip fails with the original parse
						// error.
						throw exception;
					}
				}

				XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
				ns.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
				// The XPath finds Body under the SOAP 1.1 namespace whatever prefix the server
				// used; if there is none, node is null and the next line throws, which ends up as
				// ConnectException.
				XmlNode node = doc.SelectSingleNode("//soapenv:Body", ns);

				Status status;
				using (MemoryStream strStream = new MemoryStream(Encoding.UTF8.GetBytes(node.InnerXml
																	.Replace(" xmlns=\"\"", "")
																	.Replace("xmlns=\"http://sila-standard.org\"", "xmlns=\"http://sila.coop\"")
																	.Replace("xmlns=\"http://coop.sila\"", "xmlns=\"http://sila.coop\""))))
				{
					strStream.Position = 0;
					// The cast with as gives null if the serializer produces another type; the
					// check below turns that into an exception.
					status = serializer.ReadObject(strStream) as Status;
				}

				if (status == null)
				{
					throw new InvalidOperationException("ReadObject null.");
				}

				return status;
			}
			catch (Exception ex)
			{
				// Every failure inside the try keeps its message and becomes the inner exception
				// of ConnectException.
				throw new ConnectException(ex.Message, ex);
			}
		}

		/// <summary>
		/// An empty path sends the request to the root of the service port.
		/// </summary>
		internal static Status InvokeGetStatus(IPAddress ip, int servicePort, int timeout, bool compressRequest = false)
		{
			return InvokeGetStatus(ip, servicePort, "", "http://sila.coop", timeout, compressRequest);
		}

		// GetDeviceIdentification

		internal static SiLAReturnValue InvokeGetDeviceIdentification(IPAddress ip, int servicePort, string path, string nameSpace, string lockId, int timeout, out DeviceIdentification deviceDescription, bool compressRequest = false)
		{
			if (ip.AddressFamily != AddressFamily.InterNetwork)
			{
				throw new ArgumentException("Only IPv4 is supported.", "ip");
			}

			if (timeout < -1)
			{
				throw new ArgumentException("Invalid timeout value.", "timeout");
			}

			string strMacAddress;
			if (!IpHlpApi.SendARP(ip, out strMacAddress))
			{
				throw new ConnectException(string.Format("Destination IP address {0} not reachable (ARP failed).\n{1}", ip, strMacAddress));
			}

			HttpWebRequest request = CreateSoapWebRequest(ip.ToString(), servicePort, path, string.Format("{0}/GetDeviceIdentification", nameSpace));
			request.Timeout = timeout;
			request.ReadWriteTimeout = timeout;

			const int iRequestId = 0x01;
			string strLockId;
			// A null lockId is sent as an xsi:nil element, using the i prefix declared on the
			// operation element; otherwise the text is placed between the tags as is.
			if (lockId != null)
			{
				strLockId = "<lockId>" + lockId + "</lockId>";
			}
			else
			{
				strLockId = "<lockId i:nil=\"true\"/>";
			}
			string strBody = string.Format("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
											"<s:Body>" +
												"<GetDeviceIdentification xmlns=\"{0}\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">" +
													"<requestId>{1}</requestId>" +
													"{2}" +
												"</GetDeviceIdentification>" +
											"</s:Body>" +
											"</s:Envelope>",
											nameSpace, iRequestId, strLockId);

			try
			{
				using (Stream requestStream = request.GetRequestStream())
				{
					if (compressRequest)
					{
						using (GZipStream gzipStream = new GZipStream(requestStream, CompressionMode.Compress))
						{
							gzipStream.Write(Encoding.UTF8.GetBytes(strBody), 0, Encoding.UTF8.GetByteCount(strBody));
						}
					}
					else
					{
						requestStream.Write(Encoding.UTF8.GetBytes(strBody), 0, Encoding.UTF8.GetByteCount(strBody));
					}
				}

				HttpWebResponse response = request.GetResponse() as HttpWebResponse;
				MemoryStream responseStream;
				using (Stream receiveStream = response.GetResponseStream())
				{
					responseStream = new MemoryStream();
					byte[] buf = new byte[1024];
					int len;
					do
					{
						len = receiveStream.Read(buf, 0, buf.Length);
						responseStream.Write(buf, 0, len);
					} while (len > 0);
				}
				responseStream.Position = 0;
				response.Dispose();

				// The reply is read as a wrapper type that carries both the return value and the
				// device description.
				DataContractSerializer serializer = new DataContractSerializer(typeof(GetDeviceIdentificationResponse));

				//Crappy .net standard does not correcly handle namespaces https://github.com/dotnet/corefx/issues/18925

				XmlDocument doc = new XmlDocument { XmlResolver = null };
				XmlException exception = null;
				using (XmlReader reader = XmlReader.Create(responseStream, new XmlReaderSettings { XmlResolver = null }))
				{
					try
					{
						doc.Load(reader);
					}
					catch (XmlException ex)
					{
						exception = ex;
					}
					catch
					{
						throw;
					}
				}

				// Same fallback as in GetStatus: when plain parsing fails, gzip is tried only if
				// the first byte is 0x1f.
				if (exception != null)
				{
					responseStream.Position = 0;
					int firstByte = responseStream.ReadByte();

					responseStream.Position = 0;
					if (firstByte == 0x1f)
					{
						GZipStream zippedReader = new GZipStream(responseStream, CompressionMode.Decompress);
						using (XmlReader reader = XmlReader.Create(zippedReader, new XmlReaderSettings { XmlResolver = null }))
						{
							try
							{
								doc.Load(reader);
							}
							catch
							{
								throw;
							}
						}
					}
					else
					{
						throw exception;
					}
				}

				XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
				ns.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
				XmlNode node = doc.SelectSingleNode("//soapenv:Body", ns);

				GetDeviceIdentificationResponse devIdResult;
				using (MemoryStream strStream = new MemoryStream(Encoding.UTF8.GetBytes(node.InnerXml
																	.Replace(" xmlns=\"\"", "")
																	.Replace("xmlns=\"http://sila-standard.org\"", "xmlns=\"http://sila.coop\"")
																	.Replace("xmlns=\"http://coop.sila\"", "xmlns=\"http://sila.coop\""))))
				{
					strStream.Position = 0;
					devIdResult = serializer.ReadObject(strStream) as GetDeviceIdentificationResponse;
				}

				if (devIdResult == null)
				{
					throw new InvalidOperationException("ReadObject null.");
				}

				// The out value is assigned only on success; on any failure the method throws, so
				// the caller never reads it.
				deviceDescription = devIdResult.DeviceDescription;
				return devIdResult.SiLAReturnValue;
			}
			catch (Exception ex)
			{
				throw new ConnectException(ex.Message, ex);
			}
		}

		internal static SiLAReturnValue InvokeGetDeviceIdentification(IPAddress ip, int servicePort,
			string lockId, int timeout, out DeviceIdentification deviceDescription,  bool compressRequest = false)
		{
			return InvokeGetDeviceIdentification(ip, servicePort, "", "http://sila.coop", lockId, timeout,
				out deviceDescription, compressRequest);
		}

		/// <summary>
		/// Builds an http URL from host, port and path; with the empty path from the short
		/// overloads the request goes to the server root on that port.
		/// </summary>
		private static HttpWebRequest CreateSoapWebRequest(string host, int port, string path, string action)
		{
			UriBuilder uribuilder = new UriBuilder();
			uribuilder.Host = host;
			uribuilder.Scheme = "http";
			uribuilder.Port = port;
			uribuilder.Path = path;

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uribuilder.Uri);
			request.Headers.Add("SOAPAction", action);
			request.ContentType = "text/xml; charset=utf-8";
			request.Accept = "text/xml";
			request.Method = "POST";
			// Keep-alive is off, so each call opens and closes its own connection.
			request.KeepAlive = false;
			return request;
		}
	}
}
