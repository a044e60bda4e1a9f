namespace SeltaNia.DeviceLogDownload
{
    /// <summary>
    /// Helper class exposing download progress
    /// </summary>
    public class ProgressReport
    {
        /// <summary>
        /// Size of item downloading
        /// </summary>
        public int ItemSize { get; set; }

        /// <summary>
        /// Number of downloaded bytes
        /// </summary>
        public int BytesProcessed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether download is complete
        /// </summary>
        public bool ItemComplete { get; set; }
    }
}
