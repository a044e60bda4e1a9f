/*
 * Logs each request a client channel sends and each reply it receives to the file in
 * LoggerSettings. Each entry is a header line with the message Action and local time, then the
 * indented message XML and two blank lines. Writes are serialized on the shared settings lock, and
 * any failure switches logging off for every inspector.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Xml;
using System.IO;
using System.Globalization;
using System.ServiceModel;

namespace SeltaNia.Logging
{
    internal class LoggingClientMessageInspector : IClientMessageInspector
    {
        #region IClientMessageInspector Members

        /// <summary>
        /// correlationState is null here, because BeforeSendRequest below returns null on both of
        /// its paths.
        /// </summary>
        public void AfterReceiveReply(ref System.ServiceModel.Channels.Message reply, object correlationState)
        {
            if (!LoggerSettings.Instance.Enabled)
            {
                return;
            }

            // Taken before waiting for the lock, so the time shows when the reply arrived, not
            // when the file became free.
            var now = DateTime.Now;
            lock (LoggerSettings.Instance.Lock)
            {
                FileStream stream = null;
                try
                {
                    stream = new FileStream(LoggerSettings.Instance.Path, FileMode.Append, FileAccess.Write);
                    var writer = new StreamWriter(stream);
                    // The time uses the invariant sortable pattern to the second, then a dot and
                    // three-digit milliseconds. A reply without an Action header leaves that field
                    // empty.
                    writer.WriteLine("Synchronous Response {0} {1}.{2}", reply.Headers.Action, now.ToString("s", CultureInfo.InvariantCulture), now.ToString("fff", CultureInfo.InvariantCulture));
                    // The header must be flushed before the XmlWriter writes, because both buffer
                    // separately on the same stream and the XML could otherwise land first.
                    writer.Flush();
                    var settings = new XmlWriterSettings
                    {
                        Encoding = Encoding.UTF8,
                        Indent = true
                    };
                    var xmlWriter = XmlWriter.Create(stream, settings);
                    // A message body can be read only once, so it is buffered; a fresh copy replaces
                    // the read original before logging, so a failed write cannot break the call,
                    // and another copy is logged.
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
                    // Any failure, including a null Path, switches logging off for all inspectors
                    // until Enabled is set to true again, which writes a new banner.
                    LoggerSettings.Instance.Enabled = false;
                }
                finally
                {
                    stream?.Dispose();
                }
            }
        }

        /// <summary>
        /// Same steps as AfterReceiveReply but with a "Synchronous Request" header; the null it
        /// returns is what WCF later passes to AfterReceiveReply as correlationState.
        /// </summary>
        public object BeforeSendRequest(ref System.ServiceModel.Channels.Message request, IClientChannel channel)
        {
            if (!LoggerSettings.Instance.Enabled)
            {
                return null;
            }

            var now = DateTime.Now;
            lock (LoggerSettings.Instance.Lock)
            {
                FileStream stream = null;
                try
                {
                    stream = new FileStream(LoggerSettings.Instance.Path, FileMode.Append, FileAccess.Write);
                    var writer = new StreamWriter(stream);
                    writer.WriteLine("Synchronous Request {0} {1}.{2}", request.Headers.Action, now.ToString("s", CultureInfo.InvariantCulture), now.ToString("fff", CultureInfo.InvariantCulture)); 
                    writer.Flush();
                    var settings = new XmlWriterSettings
                    {
                        Encoding = Encoding.UTF8,
                        Indent = true
                    };
                    var xmlWriter = XmlWriter.Create(stream, settings);
                    // Int32.MaxValue sets no practical size limit, so the whole request is held in
                    // memory while it is logged.
                    var copy = request.CreateBufferedCopy(Int32.MaxValue);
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
                    LoggerSettings.Instance.Enabled = false;
                }
                finally
                {
                    stream?.Dispose();
                }
            }

            return null;
        }
        #endregion
    }
}
