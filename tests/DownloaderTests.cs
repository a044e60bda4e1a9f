// Tests of the log download job (SeltaNia.DeviceLogDownload.Downloader) against the FTP stand-in on loopback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using FtpServerStub;
using SeltaNia.DeviceLogDownload;
using Xunit;

namespace Zenvatro.Tests
{
	/// <summary>
	/// Each test gets its own temporary tree and its own FTP server on a loopback port. Dispose
	/// stops the server and deletes the whole tree.
	/// </summary>
	public class DownloaderTests : IDisposable
	{
		class LogItem : FtpItem
		{
			public override bool IsTrace => false;
		}

		/// <summary>
		/// Lists with anonymous credentials and LogItem as the item type, after joining host and
		/// path into one ftp address.
		/// </summary>
		class LogDownloader : Downloader
		{
			public override FtpItem[] GetItems(string host, string path)
			{
				return _GetItems(new Uri(host + path), new NetworkCredential("anonymous", "anonymous"), new List<LogItem>());
			}
		}

		/// <summary>
		/// Records every progress report in order, and OnReport lets a test act on each one as it
		/// arrives.
		/// </summary>
		class Recorder : IProgress<ProgressReport>
		{
			public readonly List<ProgressReport> Reports = new List<ProgressReport>();
			public Action<ProgressReport> OnReport;

			public void Report(ProgressReport value)
			{
				Reports.Add(value);
				OnReport?.Invoke(value);
			}
		}

		readonly string temp = Path.Combine(Path.GetTempPath(), "ftp-" + Guid.NewGuid().ToString("N"));
		readonly string root;
		readonly string target;
		readonly FtpServer server;
		readonly string host;

		public DownloaderTests()
		{
			root = Directory.CreateDirectory(Path.Combine(temp, "device")).FullName;
			// Downloads land two levels below temp, so a name that climbs two directories out of
			// "sub" would end in temp/download.
			target = Path.Combine(temp, "download", "logs");
			// Port 0 lets the system choose a free port; server.Port then holds the real one,
			// which host is built from.
			server = new FtpServer(root, IPAddress.Loopback, 0);
			server.Start();
			host = "ftp://127.0.0.1:" + server.Port;
		}

		public void Dispose()
		{
			server.Dispose();
			Directory.Delete(temp, true);
		}

		/// <summary>
		/// Seeding Random with the size makes the content repeatable for a given size. The returned
		/// bytes let a test compare the download byte for byte.
		/// </summary>
		byte[] Put(string name, int size)
		{
			byte[] bytes = new byte[size];
			new Random(size).NextBytes(bytes);
			string path = Path.Combine(root, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, bytes);
			return bytes;
		}

		[Fact]
		public async Task ListsTheTreeWithoutBackupAndDownloadsItByteForByte()
		{
			byte[] a = Put("a.log", 10);
			File.SetLastWriteTime(Path.Combine(root, "a.log"), new DateTime(2019, 3, 14, 16, 5, 0));
			byte[] b = Put("b.bin", 3000000);
			byte[] c = Put(Path.Combine("sub dir", "c 1.log"), 5);
			// The backup folder must not appear in the listing below.
			Put(Path.Combine("backup", "old.log"), 3);

			var downloader = new LogDownloader();
			FtpItem[] items = downloader.GetItems(host, "/");

			// The listing is flat: a directory item comes with size 0 and is followed by its
			// contents.
			Assert.Equal(new[] { "a.log", "b.bin", "sub dir", "c 1.log" }, items.Select(i => i.Value));
			Assert.Equal(new[] { 10, 3000000, 0, 5 }, items.Select(i => i.Size));
			Assert.Equal(new[] { false, false, true, false }, items.Select(i => i.IsDirectory));
			Assert.Equal(new DateTime(2019, 3, 14, 16, 5, 0), items[0].DateTime);

			foreach (FtpItem item in items)
				item.Download = true;
			var progress = new Recorder();
			string errors = await downloader.DownloadFtpItems(items, target, progress, CancellationToken.None);

			Assert.Null(errors);
			Assert.Equal(a, File.ReadAllBytes(Path.Combine(target, "a.log")));
			Assert.Equal(b, File.ReadAllBytes(Path.Combine(target, "b.bin")));
			Assert.Equal(c, File.ReadAllBytes(Path.Combine(target, "sub dir", "c 1.log")));
			// There is one completed report per file, carrying its full size, and none for the
			// directory. At least one report for the large file must be partial.
			Assert.Equal(new[] { 10, 3000000, 5 }, progress.Reports.Where(r => r.ItemComplete).Select(r => r.BytesProcessed));
			Assert.Contains(progress.Reports, r => r.ItemSize == 3000000 && r.BytesProcessed > 0 && r.BytesProcessed < 3000000);
		}

		[Fact]
		public async Task CancellingStopsTheDownload()
		{
			Put("a.log", 10);
			Put("b.log", 10);
			var downloader = new LogDownloader();
			FtpItem[] items = downloader.GetItems(host, "/");
			foreach (FtpItem item in items)
				item.Download = true;
			var cancellation = new CancellationTokenSource();
			// Cancels at the first report with bytes, so the token trips while a file is in flight
			// and b.log is never written.
			var progress = new Recorder { OnReport = r => { if (r.BytesProcessed > 0) cancellation.Cancel(); } };

			await Assert.ThrowsAnyAsync<OperationCanceledException>(() => downloader.DownloadFtpItems(items, target, progress, cancellation.Token));
			Assert.False(File.Exists(Path.Combine(target, "b.log")));
		}

		[Fact]
		public async Task AFailedOrEscapingFileIsReportedAndTheOthersStillDownload()
		{
			Put("a.log", 10);
			Put("evil.log", 4);
			Directory.CreateDirectory(Path.Combine(root, "sub"));
			// The items are a file missing on the server, a name climbing out of the target, and a
			// good file. Failures are gathered into the returned text while the good file still
			// downloads.
			FtpItem[] items =
			{
				new LogItem { URL = host, Value = "missing.log", Download = true },
				new LogItem { URL = host + "/sub", Value = "../../evil.log", Download = true },
				new LogItem { URL = host, Value = "a.log", Download = true },
			};

			string errors = await new LogDownloader().DownloadFtpItems(items, target, null, CancellationToken.None);

			Assert.Contains("missing.log", errors);
			Assert.Contains("outside the download directory", errors);
			Assert.False(File.Exists(Path.Combine(temp, "download", "evil.log")));
			Assert.True(File.Exists(Path.Combine(target, "a.log")));
		}

		[Fact]
		public void TheSynchronousDownloadReturnsTheFailedFilesUnderTheirAddress()
		{
			FtpItem[] items = { new LogItem { URL = host, Value = "no such.log", Download = true } };

			string errors = new LogDownloader().DownloadFtpItems(items, target);

			// The synchronous overload lists each failed file by its full ftp address, with the
			// space written as %20, followed by a new line.
			Assert.StartsWith(host + "/no%20such.log" + Environment.NewLine, errors);
		}
	}
}
