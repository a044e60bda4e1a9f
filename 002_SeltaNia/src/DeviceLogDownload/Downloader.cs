namespace SeltaNia.DeviceLogDownload
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;

    /// <summary>
    /// Base class implementing download methods
    /// </summary>
    public abstract class Downloader
    {
        /// <summary>
        /// Implemented by device specific download classes
        /// </summary>
        /// <param name="host">The FTP host address (without trailing forward slash)</param>
        /// <param name="path">The absolute path (starts with forward slash and may end with one or not)</param>
        /// <returns>An array with FTP items</returns>
        public abstract FtpItem[] GetItems(string host, string path);

        /// <summary>
        /// Get list of items from remote FTP directory
        /// </summary>
        /// <typeparam name="T">Instance of type <see cref="FtpItem"/></typeparam>
        /// <param name="uri">Uri of remote FTP site</param>
        /// <param name="credentials">Credentials exposing login/password</param>
        /// <param name="ftpItems">FTP item</param>
        /// <returns>An array with FTP items</returns>
        protected T[] _GetItems<T>(Uri uri, NetworkCredential credentials, List<T> ftpItems)
            where T : FtpItem, new()
        {
            if (ftpItems == null)
            {
                throw new ArgumentNullException(nameof(ftpItems));
            }

            // Create FTP request
            var request = (FtpWebRequest)WebRequest.Create(uri);
            request.Credentials = credentials;
            request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;

            T[] ftpDirResults = null;
            try
            {
                // Read answer and convert to list of instances of type "T"
                using (var response = (FtpWebResponse)request.GetResponse())
                {
                    using (var responseStream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStream, Encoding.UTF8))
                        {
                            string directory = reader.ReadToEnd();
                            if (!string.IsNullOrWhiteSpace(directory))
                            {
                                // Each listing line is split into at most four fields: date, time,
                                // size or <DIR>, and the name, so names that contain spaces stay
                                // whole in field four.
                                ftpDirResults = directory
                                    .Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                                    .Select(x => x.Split(new char[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries))
                                    .Select(x =>
                                    {
                                        var item = new T();
                                        // The third field is either the "<DIR>" marker or a byte
                                        // count, so it decides both the directory flag and the
                                        // size.
                                        item.IsDirectory = string.Equals(x[2], "<DIR>", StringComparison.OrdinalIgnoreCase);
                                        item.Value = x[3];
                                        // Directories and sizes that do not fit in an Int32 get a
                                        // size of zero instead of failing the parse.
                                        item.Size = x[2].IsInt32() ? Convert.ToInt32(x[2], CultureInfo.InvariantCulture) : 0;
                                        // URL holds the parent directory, not the item itself; the
                                        // name is appended with "/" whenever the item's own
                                        // address is needed.
                                        item.URL = uri.AbsoluteUri;
                                        // The listing date uses a two-digit year and a 24-hour
                                        // clock, for example "03-14-19 16:05"; a line in any other
                                        // layout throws a FormatException.
                                        item.DateTime = DateTime.ParseExact(
                                            x[0] + " " + x[1],
                                            "MM-dd-yy HH:mm",
                                            CultureInfo.InvariantCulture);

                                        return item;
                                    })
                                    .ToArray();
                            }
                            else
                            {
                                // An empty listing returns what has been collected so far, so an
                                // empty subdirectory adds nothing and stops the recursion there.
                                return ftpItems.ToArray();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            foreach (var ftpDir in ftpDirResults)
            {
                // Directories named "backup" are left out of the result and are never walked,
                // whatever their case.
                if (ftpDir.IsDirectory
                    && string.Equals(ftpDir.Value, "backup", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // The name is URL-encoded so spaces and reserved characters survive in the child
                // URI.
                string url = uri?.ToString() + "/" + Uri.EscapeDataString(ftpDir.Value);
                // The directory entry is added before its children, so a parent always comes
                // before its contents in the returned array.
                ftpItems.Add(ftpDir);

                if (ftpDir.IsDirectory)
                {
                    // The recursion adds to the same list, so the returned array is the whole
                    // tree, flattened depth-first.
                    _GetItems(new Uri(url), credentials, ftpItems);
                }
            }

            return ftpItems.ToArray();
        }

        /// <summary>
        /// Download an entire FTP directory
        /// </summary>
        /// <typeparam name="T">Type of instance of <see cref="FtpItem"/></typeparam>
        /// <param name="urls">Urls of FTP directories</param>
        /// <param name="credentials">Credentials exposing login/password</param>
        /// <param name="localBase">Local base directory where downloaded directory should be stored</param>
        /// <param name="progress">Reports progress</param>
        /// <param name="cancellationToken">Cancellation</param>
        /// <returns></returns>
        private async Task _DownloadFtpDir<T>(string[] urls, NetworkCredential credentials, string localBase, IProgress<ProgressReport> progress, CancellationToken cancellationToken)
            where T : FtpItem, new()
        {
            foreach (var url in urls)
            {
                // Get list of ftp items
                var request = (FtpWebRequest)WebRequest.Create(url);
                request.Credentials = credentials;
                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;

                FtpItem[] ftpDirResults = null;

                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStream, Encoding.UTF8))
                        {
                            string directory = reader.ReadToEnd();
                            // Same listing layout as in _GetItems, but an empty listing is not
                            // handled separately here.
                            ftpDirResults = directory
                                .Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                                .Select(x => x.Split(new char[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries))
                                .Select(x =>
                                {
                                    var item = new T();
                                    item.IsDirectory = string.Equals(x[2], "<DIR>", StringComparison.OrdinalIgnoreCase);
                                    item.Value = x[3];
                                    item.Size = x[2].IsInt32() ? Convert.ToInt32(x[2], CultureInfo.InvariantCulture) : 0;
                                    item.URL = url;
                                    item.DateTime = DateTime.ParseExact(x[0] + " " + x[1], "MM-dd-yy HH:mm", CultureInfo.InvariantCulture);
                                    return item;
                                })
                                .ToArray();
                        }
                    }
                }

                foreach (var ftpEntry in ftpDirResults)
                {
                    if (ftpEntry.IsDirectory && string.Equals(ftpEntry.Value, "backup", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // Cancellation is checked before every entry, so a stop request also cuts off
                    // a deep walk of directories.
                    cancellationToken.ThrowIfCancellationRequested();
                    string newUrl = url + "/" + Uri.EscapeDataString(ftpEntry.Value);

                    if (ftpEntry.IsDirectory)
                    {
                        await _DownloadFtpDir<T>(new string[] { newUrl }, credentials, localBase, progress, cancellationToken);
                    }
                    else
                    {
                        FtpDownloadFile(ftpEntry, credentials, localBase, progress, cancellationToken);
                    }
                }
            }
        }

        /// <summary>
        /// Download FTP directory/directories or file(s)
        /// </summary>
        /// <param name="ftpItems">User selected items</param>
        /// <param name="localBase">The local base download directory</param>
        /// <returns>The errors of the files that failed, or null if all downloaded</returns>
        public string DownloadFtpItems(FtpItem[] ftpItems, string localBase)
        {
            // Uses anonymous login, no progress and no cancellation.
            return _DownloadFtpItems(
                ftpItems,
                new NetworkCredential("anonymous", "anonymous"),
                localBase,
                null,
                CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Download FTP directory/directories or file(s)
        /// </summary>
        /// <param name="ftpItems">User selected items</param>
        /// <param name="localBase">The local base download directory</param>
        /// <param name="progress">Reports progress</param>
        /// <param name="cancellationToken">Cancellation</param>
        public async Task<string> DownloadFtpItems(FtpItem[] ftpItems, string localBase, IProgress<ProgressReport> progress, CancellationToken cancellationToken)
        {
            // The FTP server is always reached with an anonymous login.
            return await _DownloadFtpItems<FtpItem>(
                ftpItems,
                new NetworkCredential("anonymous", "anonymous"),
                localBase,
                progress,
                cancellationToken);
        }

        /// <summary>
        /// Download FTP file(s) marked for download
        /// </summary>
        /// <typeparam name="T">Type of instance of <see cref="FtpItem"/></typeparam>
        /// <param name="ftpItems">User selected items</param>
        /// <param name="credentials">Credentials exposing login/password</param>
        /// <param name="localBase">The local base download directory</param>
        /// <param name="progress">Reports progress</param>
        /// <param name="cancellationToken">Cancellation</param>
        protected async Task<string> _DownloadFtpItems<T>(T[] ftpItems, NetworkCredential credentials, string localBase, IProgress<ProgressReport> progress, CancellationToken cancellationToken)
            where T : FtpItem
        {
            if (ftpItems == null)
            {
                throw new ArgumentNullException(nameof(ftpItems));
            }

            string downloadErrors = null;
            // Only the items passed in are looked at; a directory entry is skipped, not walked, so
            // its files must appear in the array themselves.
            foreach (var item in ftpItems)
            {
                // Cancellation throws out of the loop, and any error text gathered so far is lost.
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    // Only files the user marked for download are fetched; every other item is
                    // passed over silently.
                    if (!item.IsDirectory && item.Download)
                    {
                        FtpDownloadFile(item, credentials, localBase, progress, cancellationToken);
                    }
                }
                catch (WebException webException)
                {
                    // A network failure on one file does not stop the batch; its URL, status and
                    // message are collected, with a blank line between files.
                    downloadErrors += item.URL + "/" + Uri.EscapeDataString(item.Value) + Environment.NewLine;
                    downloadErrors += webException.Status.ToString() + Environment.NewLine;
                    downloadErrors += webException.Message + Environment.NewLine + Environment.NewLine;
                }
                catch (Exception)
                {
                    throw;
                }
            }

            // Null means every selected file downloaded without a WebException.
            return downloadErrors;
        }

        /// <summary>
        /// Downloads an FTP file
        /// </summary>
        /// <param name="item">The file item</param>
        /// <param name="credentials">Credentials exposing login/password</param>
        /// <param name="localBase">The local base download directory</param>
        /// <param name="progress">Reports progress</param>
        /// <param name="cancellationToken">Cancellation</param>
        private static void FtpDownloadFile(FtpItem item, ICredentials credentials, string localBase, IProgress<ProgressReport> progress, CancellationToken cancellationToken)
        {
            string url = item.URL + "/" + Uri.EscapeDataString(item.Value);

            // Create FTP web request
            var request = (FtpWebRequest)WebRequest.Create(url);
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            request.Credentials = credentials;

            // The first report carries only the expected size, so a listener can set up before any
            // bytes arrive.
            if (progress != null)
            {
                ProgressReport progressReport = new ProgressReport()
                {
                    ItemSize = item.Size,
                };

                progress.Report(progressReport);
            }

            // Download file
            try
            {
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    using (Stream remoteStream = response.GetResponseStream())
                    {
                        // The local path copies the remote path under localBase, with its escapes
                        // decoded and turned into the local separators.
                        string localFileName = Path.Combine(
                            localBase,
                            HttpUtility.UrlDecode(new Uri(url).AbsolutePath)
                                .TrimStart('/')
                                .Replace('/', Path.DirectorySeparatorChar));

                        // A decoded name can contain ".." or a rooted path, so the resolved target
                        // is checked against localBase before anything is written.
                        if (!IsInsideDirectory(localFileName, localBase))
                        {
                            throw new WebException(
                                "The remote file name resolves to a location outside the download directory.",
                                WebExceptionStatus.ProtocolError);
                        }

                        // Creates any missing local subdirectories of the remote path.
                        Directory.CreateDirectory(Path.GetDirectoryName(localFileName));
                        using (Stream localStream = File.Create(localFileName))
                        {
                            byte[] buffer = new byte[1048576]; // 1 MB chunks
                            int bytesRead = 0;
                            int bytesProcessing = 0;
                            int reportCount = 0;
                            while ((bytesRead = remoteStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                bytesProcessing += bytesRead;
                                // The threshold moves up 512 KB with each report, so with 1 MB
                                // reads a report is sent on nearly every read, and at most one per
                                // read.
                                if (bytesProcessing > reportCount * 524288)
                                {
                                    reportCount++;
                                    if (progress != null)
                                    {
                                        ProgressReport progressReport = new ProgressReport()
                                        {
                                            ItemSize = item.Size,
                                            BytesProcessed = bytesProcessing,
                                        };

                                        progress.Report(progressReport);
                                    }
                                }

                                // Checked after reading but before writing, so a cancelled file is
                                // left partly written on disk.
                                cancellationToken.ThrowIfCancellationRequested();
                                localStream.Write(buffer, 0, bytesRead);
                            }

                            // The final report is sent even for a zero-byte file, so ItemComplete
                            // always arrives for a finished download.
                            if (progress != null)
                            {
                                ProgressReport progressReport = new ProgressReport()
                                {
                                    ItemSize = item.Size,
                                    BytesProcessed = bytesProcessing,
                                    ItemComplete = true,
                                };

                                progress.Report(progressReport);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Determines whether a path resolves to a location below a base directory
        /// </summary>
        /// <param name="path">The path to check</param>
        /// <param name="baseDirectory">The base directory (empty means the current directory)</param>
        /// <returns>True if the path lies inside the base directory</returns>
        private static bool IsInsideDirectory(string path, string baseDirectory)
        {
            // An empty base directory counts as the current directory.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            // A trailing separator stops a sibling such as "C:\logs2" from matching the base
            // "C:\logs".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            // The comparison ignores case, as Windows paths do.
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
