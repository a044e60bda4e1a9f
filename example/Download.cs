// The README's short example of the log download job: lists a device's FTP tree and downloads every file.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using SeltaNia.DeviceLogDownload;

/// <summary>
/// Example.exe download &lt;host&gt; &lt;port&gt; &lt;targetFolder&gt;: lists the device's FTP tree ("backup" folders skipped),
/// then downloads all files below targetFolder, printing progress. Ctrl+C cancels.
/// </summary>
static class DownloadExample
{
	/// <summary>The device-specific item: log files that end in ".trace" are trace items.</summary>
	class DeviceFtpItem : FtpItem
	{
		public override bool IsTrace => !IsDirectory && Value.EndsWith(".trace", StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>The device-specific downloader: anonymous login, items of type DeviceFtpItem.</summary>
	class DeviceDownloader : Downloader
	{
		public override FtpItem[] GetItems(string host, string path)
		{
			return _GetItems(new Uri(host + path), new NetworkCredential("anonymous", "anonymous"), new List<DeviceFtpItem>());
		}
	}

	/// <summary>Prints each progress report as it comes (Progress&lt;T&gt; would print them out of order from the thread pool).</summary>
	class ConsoleProgress : IProgress<ProgressReport>
	{
		public void Report(ProgressReport r)
		{
			Console.WriteLine("  {0} of {1} bytes{2}", r.BytesProcessed, r.ItemSize, r.ItemComplete ? ", done" : "");
		}
	}

	public static int Run(string[] args)
	{
		if (args.Length != 4)
		{
			Console.Error.WriteLine("usage: Example.exe download <host> <port> <targetFolder>");
			return 2;
		}

		var downloader = new DeviceDownloader();
		FtpItem[] items = downloader.GetItems("ftp://" + args[1] + ":" + args[2], "/");
		foreach (FtpItem item in items)
		{
			string folder = Uri.UnescapeDataString(new Uri(item.URL).AbsolutePath).Trim('/');
			Console.WriteLine("{0:yyyy-MM-dd HH:mm}  {1,10}  {2}", item.DateTime, item.IsDirectory ? "<DIR>" : item.Size.ToString(), folder.Length == 0 ? item.Value : folder + "/" + item.Value);
			item.Download = true;
		}

		using (var cancellation = new CancellationTokenSource())
		{
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; cancellation.Cancel(); };
			try
			{
				string errors = downloader.DownloadFtpItems(items, args[3], new ConsoleProgress(), cancellation.Token).GetAwaiter().GetResult();
				Console.WriteLine(errors == null ? "All files downloaded." : "Failed:" + Environment.NewLine + errors);
				return errors == null ? 0 : 1;
			}
			catch (OperationCanceledException)
			{
				Console.WriteLine("Download cancelled.");
				return 1;
			}
		}
	}
}
