/*
 * Logs each request a service receives and each reply it sends, labelled "Received" and "Sending",
 * to the file in LoggerSettings. Entries use the same header, indented XML and blank-line layout
 * as the client inspector, under the same shared lock. Any write failure switches logging off for
 * every inspector.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Xml;
using System.IO;
using System.Globalization;

namespace SeltaNia.Logging
{
    internal class LoggingDispatchMessageInspector : IDispatchMessageInspector
    {
        #region IDispatchMessageInspector Members

        /// <summary>
        /// The null returned on both paths is what WCF hands to BeforeSendReply as correlationState
        /// for the same call.
        /// </summary>
        public object AfterReceiveRequest(ref System.ServiceModel.Channels.Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            if (!LoggerSettings.Instance.Enabled)
            {
                return null;
            }

            // Read before taking the lock, so the logged time shows when the request arrived, not
            // when another writer released the file.
            var now = DateTime.Now;
            lock (LoggerSettings.Instance.Lock)
            {
                FileStream stream = null;
                try
                {
                    // FileMode.Append creates the file if it does not exist, and the stream is
                    // opened and closed for each message rather than kept open.
                    stream = new FileStream(LoggerSettings.Instance.Path, FileMode.Append, FileAccess.Write);
                    var writer = new StreamWriter(stream);
                    // Invariant sortable time to the second, followed by a dot and three-digit
                    // milliseconds; a missing Action header prints as an empty field.
                    writer.WriteLine("Received {0} {1}.{2}", request.Headers.Action, now.ToString("s", CultureInfo.InvariantCulture), now.ToString("fff", CultureInfo.InvariantCulture));
                    // Flushed before the XmlWriter starts, as both writers buffer separately over
                    // this one stream and the header must come before the XML.
                    writer.Flush();
                    var settings = new XmlWriterSettings
                    {
                        Encoding = Encoding.UTF8,
                        Indent = true
                    };
                    var xmlWriter = XmlWriter.Create(stream, settings);
                    // Int32.MaxValue puts no practical cap on the buffer, so the full request is
                    // held in memory.
                    var copy = request.CreateBufferedCopy(Int32.MaxValue);
                    // Replaces the consumed request with a fresh copy before logging, so the
                    // service can still read it even if the write fails.
                    request = copy.CreateMessage();
                    copy.CreateMessage().WriteMessage(xmlWriter);
                    xmlWriter.Flush();
                    writer.WriteLine();
                    writer.WriteLine();
                    writer.Flush();
                    copy.Close();
                }
                catch (Exception)
                {
                    // Turns logging off for every inspector until Enabled is set to true again;
                    // the service call itself still proceeds.
                    LoggerSettings.Instance.Enabled = false;
                }
                finally
                {
                    stream?.Dispose();
                }
            }

            return null;
        }

        /// <summary>
        /// Mirrors AfterReceiveRequest with a "Sending" header, replacing the consumed reply with a
        /// fresh copy before logging another.
        /// </summary>
        public void BeforeSendReply(ref System.ServiceModel.Channels.Message reply, object correlationState)
        {
            if (!LoggerSettings.Instance.Enabled)
            {
                return;
            }

            var now = DateTime.Now;
            lock (LoggerSettings.Instance.Lock)
            {
                FileStream stream = null;
                try
                {
                    stream = new FileStream(LoggerSettings.Instance.Path, FileMode.Append, FileAccess.Write);
                    var writer = new StreamWriter(stream);
                    writer.WriteLine("Sending {0} {1}.{2}", reply.Headers.Action, now.ToString("s", CultureInfo.InvariantCulture), now.ToString("fff", CultureInfo.InvariantCulture));
                    writer.Flush();
                    var settings = new XmlWriterSettings
                    {
                        Encoding = Encoding.UTF8,
                        Indent = true
                    };
                    var xmlWriter = XmlWriter.Create(stream, settings);
                    // The whole reply is buffered, with no practical size limit, before the copies
                    // are made.
                    var copy = reply.CreateBufferedCopy(Int32.MaxValue);
                    reply = copy.CreateMessage();
                    copy.CreateMessage().WriteMessage(xmlWriter);
                    xmlWriter.Flush();
                    writer.WriteLine();
                    writer.WriteLine();
                    writer.Flush();
                    copy.Close();
                }
                catch (Exception)
                {
                    // A failure here also switches logging off for the client inspectors, because
                    // the flag is shared.
                    LoggerSettings.Instance.Enabled = false;
                }
                finally
                {
                    stream?.Dispose();
                }
            }
        }
        #endregion
    }
}
