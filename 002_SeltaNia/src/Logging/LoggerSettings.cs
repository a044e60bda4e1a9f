/*
 * Holds the process-wide switch, file path and lock for SOAP message logging, shared with the
 * message inspectors through the single Instance. Turning logging on writes a banner to the file
 * first and only takes effect if that write succeeds.
 */
using System;
using System.IO;

namespace SeltaNia.Logging
{
    public sealed class LoggerSettings
    {
        #region Members

        private static readonly LoggerSettings instance = new LoggerSettings();
        private bool _enabled;
        private readonly object _lock = new object();

        #endregion

        #region Properties

        /// <summary>
        /// Exposed to the inspectors so that their appends and the banner write never interleave in
        /// the file.
        /// </summary>
        internal object Lock => _lock;

        /// <summary>
        /// Callers should read this back after setting it: setting true leaves it false if Path is
        /// null or invalid, or the file cannot be opened for append, because any exception is
        /// swallowed. Setting false opens no file and takes no lock.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                if (value)
                {
                    // Taken so the banner does not meet an inspector that has the file open.
                    lock (_lock)
                    {
                        FileStream stream = null;
                        try
                        {
                            stream = new FileStream(Instance.Path, FileMode.Append, FileAccess.Write);
                            var writer = new StreamWriter(stream);
                            writer.WriteLine("############################");
                            writer.WriteLine("# WELNENIX_COM_Lib SOAP Logging #");
                            writer.WriteLine("############################");
                            writer.WriteLine();
                            writer.Flush();
                            _enabled = true;
                        }
                        catch (Exception)
                        {
                            _enabled = false;
                        }
                        finally
                        {
                            stream?.Dispose();
                        }
                    }
                }
                else
                {
                    _enabled = false;
                }
            }
        }

        /// <summary>
        /// Must be set before Enabled is set to true. Every write opens this file in append mode,
        /// so earlier content is kept.
        /// </summary>
        public string Path { get; set; }
        #endregion

        #region Constructors and Finalizers

        private LoggerSettings()
        {

        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Created once by the static initializer; the private constructor prevents any other
        /// instance.
        /// </summary>
        public static LoggerSettings Instance => instance;
        #endregion
    }
}
