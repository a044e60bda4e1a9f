// Stand-in for the FTP server of the device, for tests and tries: command-line start.
using System;
using System.Net;
using System.Threading;

namespace FtpServerStub
{
	public static class Program
	{
		const string Usage = "usage: mono FtpServer.exe <folder> [--port 2121] [--bind 127.0.0.1] [--verbose]";

		public static int Main(string[] args)
		{
			string folder = null;
			int port = 2121;
			IPAddress bind = IPAddress.Loopback;
			bool verbose = false;
			try
			{
				for (int i = 0; i < args.Length; i++)
				{
					switch (args[i])
					{
						case "--port": port = int.Parse(args[++i]); break;
						case "--bind": bind = IPAddress.Parse(args[++i]); break;
						case "--verbose": verbose = true; break;
						default:
							if (folder != null || args[i].StartsWith("--"))
								throw new ArgumentException("unknown argument " + args[i]);
							folder = args[i];
							break;
					}
				}
				if (folder == null)
					throw new ArgumentException("no folder given");
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.Message);
				Console.Error.WriteLine(Usage);
				return 2;
			}

			using (FtpServer server = new FtpServer(folder, bind, port))
			{
				if (verbose)
					server.Log = Console.WriteLine;
				server.Start();
				Console.WriteLine("serving {0} on ftp://{1}:{2}/", server.RootFolder, bind, server.Port);
				// Runs until killed.
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}
	}
}
