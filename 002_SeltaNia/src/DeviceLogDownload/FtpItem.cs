namespace SeltaNia.DeviceLogDownload
{
    using System;

    /// <summary>
    /// Base class for device specific FTP items
    /// </summary>
    public abstract class FtpItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FtpItem"/> class.
        /// </summary>
        public FtpItem()
        {
        }

        /// <summary>
        /// Gets a value indicating whether item is a trace item.
        /// </summary>
        public abstract bool IsTrace { get; }

        /// <summary>
        /// Gets or sets the value (filename or directory)
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the URL associated with the value
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// Gets or sets wether item is a directory
        /// </summary>
        public bool IsDirectory { get; set; }

        /// <summary>
        /// Gets or sets size of item
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Gets or sets date and time of last modification
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Gets or sets wether item is marked for download
        /// </summary>
        public bool Download { get; set; }
    }
}
