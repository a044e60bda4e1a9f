// Stand-in for the FTP server of the device, for tests and tries: serves a local folder read-only,
// anonymous login, passive mode, LIST in the MS-DOS form (24-hour clock) that SeltaNia's Downloader parses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FtpServerStub
{
	/// <summary>
	/// A small FTP server: USER/PASS (anonymous), SYST, TYPE, PWD, CWD, CDUP, PASV (EPSV refused),
	/// LIST, NLST, RETR, SIZE, MDTM, NOOP, QUIT. Paths never leave the root folder.
	/// </summary>
	public class FtpServer : IDisposable
	{
		static readonly Encoding Utf8 = new UTF8Encoding(false);

		readonly IPAddress bindAddress;
		readonly int requestedPort;
		readonly List<TcpClient> clients = new List<TcpClient>();
		TcpListener listener;

		public FtpServer(string rootFolder, IPAddress bindAddress, int port)
		{
			RootFolder = Path.GetFullPath(rootFolder);
			if (!Directory.Exists(RootFolder))
				throw new DirectoryNotFoundException(RootFolder);
			this.bindAddress = bindAddress ?? IPAddress.Loopback;
			requestedPort = port;
		}

		public string RootFolder { get; }

		/// <summary>The port listened on (the one chosen by the system when 0 was given).</summary>
		public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

		/// <summary>Receives every command and reply line, when set.</summary>
		public Action<string> Log { get; set; }

		public void Start()
		{
			listener = new TcpListener(bindAddress, requestedPort);
			listener.Start();
			new Thread(AcceptLoop) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			listener?.Stop();
			lock (clients)
			{
				foreach (TcpClient client in clients)
					client.Close();
				clients.Clear();
			}
		}

		void AcceptLoop()
		{
			try
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					lock (clients)
						clients.Add(client);
					new Thread(() => Serve(client)) { IsBackground = true }.Start();
				}
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
		}

		void Serve(TcpClient client)
		{
			var session = new Session { Client = client };
			try
			{
				using (client)
				{
					NetworkStream stream = client.GetStream();
					var reader = new StreamReader(stream, Utf8);
					session.Writer = new StreamWriter(stream, Utf8) { NewLine = "\r\n", AutoFlush = true };
					Reply(session, "220 FTP stand-in ready");
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						Log?.Invoke("> " + line);
						int space = line.IndexOf(' ');
						string command = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
						string argument = space < 0 ? "" : line.Substring(space + 1);
						if (!Handle(session, command, argument))
							break;
					}
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			finally
			{
				session.Passive?.Stop();
				lock (clients)
					clients.Remove(client);
			}
		}

		/// <summary>Answers one command; false ends the session.</summary>
		bool Handle(Session session, string command, string argument)
		{
			if (!session.LoggedIn && command != "USER" && command != "PASS" && command != "QUIT")
			{
				Reply(session, "530 Please login with USER and PASS");
				return true;
			}

			switch (command)
			{
				case "USER":
					session.User = argument;
					bool anonymous = argument.Equals("anonymous", StringComparison.OrdinalIgnoreCase)
						|| argument.Equals("ftp", StringComparison.OrdinalIgnoreCase);
					Reply(session, anonymous ? "331 Anonymous login ok, send any password" : "530 Only anonymous login");
					break;
				case "PASS":
					session.LoggedIn = session.User != null;
					Reply(session, session.LoggedIn ? "230 Logged in" : "503 Login with USER first");
					break;
				case "SYST":
					Reply(session, "215 Windows_NT");
					break;
				case "TYPE":
					// Any type is acknowledged and nothing changes: SendData copies every file
					// byte for byte, whereas an FTP server that follows the standard converts line
					// endings in ASCII type.
					Reply(session, "200 Type set to " + argument);
					break;
				case "NOOP":
					Reply(session, "200 OK");
					break;
				case "PWD":
					Reply(session, "257 \"" + session.Cwd + "\" is current directory");
					break;
				case "CWD":
				case "CDUP":
					string target = Combine(session.Cwd, command == "CDUP" ? ".." : argument);
					if (Directory.Exists(ToLocal(target)))
					{
						session.Cwd = target;
						Reply(session, "250 Directory changed to " + target);
					}
					else
						Reply(session, "550 No such directory");
					break;
				case "PASV":
					session.Passive?.Stop();
					session.Passive = new TcpListener(bindAddress, 0);
					session.Passive.Start();
					byte[] ip = ((IPEndPoint)session.Client.Client.LocalEndPoint).Address.GetAddressBytes();
					int port = ((IPEndPoint)session.Passive.LocalEndpoint).Port;
					Reply(session, string.Format(CultureInfo.InvariantCulture,
						"227 Entering Passive Mode ({0},{1},{2},{3},{4},{5})", ip[0], ip[1], ip[2], ip[3], port >> 8, port & 255));
					break;
				case "LIST":
				case "NLST":
					List(session, command == "NLST", argument);
					break;
				case "RETR":
					Retrieve(session, argument);
					break;
				case "SIZE":
				case "MDTM":
					string file = ToLocal(Combine(session.Cwd, argument));
					if (!File.Exists(file))
						Reply(session, "550 No such file");
					else if (command == "SIZE")
						Reply(session, "213 " + new FileInfo(file).Length.ToString(CultureInfo.InvariantCulture));
					else
						Reply(session, "213 " + File.GetLastWriteTimeUtc(file).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
					break;
				case "QUIT":
					Reply(session, "221 Goodbye");
					return false;
				default:
					// EPSV, EPRT, PORT, STOR and the rest are refused; FtpWebRequest falls back to PASV.
					Reply(session, "502 Command not implemented");
					break;
			}
			return true;
		}

		void List(Session session, bool namesOnly, string argument)
		{
			// Options such as "-l" or "-a" are ignored.
			string path = string.Join(" ", argument.Split(' ').Where(a => !a.StartsWith("-")));
			string local = ToLocal(Combine(session.Cwd, path));
			FileSystemInfo[] entries;
			if (Directory.Exists(local))
				entries = new DirectoryInfo(local).GetFileSystemInfos().OrderBy(e => e.Name, StringComparer.Ordinal).ToArray();
			else if (File.Exists(local))
				entries = new FileSystemInfo[] { new FileInfo(local) };
			else
			{
				Reply(session, "550 No such file or directory");
				return;
			}

			var text = new StringBuilder();
			foreach (FileSystemInfo entry in entries)
			{
				if (namesOnly)
					text.Append(entry.Name);
				else if (entry is FileInfo f)
					text.AppendFormat(CultureInfo.InvariantCulture, "{0:MM-dd-yy  HH:mm} {1,20} {2}", f.LastWriteTime, f.Length, f.Name);
				else
					text.AppendFormat(CultureInfo.InvariantCulture, "{0:MM-dd-yy  HH:mm}       <DIR>          {1}", entry.LastWriteTime, entry.Name);
				text.Append("\r\n");
			}
			SendData(session, new MemoryStream(Utf8.GetBytes(text.ToString())));
		}

		void Retrieve(Session session, string argument)
		{
			string local = ToLocal(Combine(session.Cwd, argument));
			if (!File.Exists(local))
			{
				Reply(session, "550 No such file");
				return;
			}
			using (FileStream file = File.OpenRead(local))
				SendData(session, file);
		}

		/// <summary>Sends the bytes over the passive data connection, binary, byte for byte.</summary>
		void SendData(Session session, Stream source)
		{
			if (session.Passive == null)
			{
				Reply(session, "425 Use PASV first");
				return;
			}
			TcpListener passive = session.Passive;
			session.Passive = null;
			try
			{
				Reply(session, "150 Opening data connection");
				if (!passive.Server.Poll(10000000, SelectMode.SelectRead))
				{
					Reply(session, "425 No data connection");
					return;
				}
				using (TcpClient data = passive.AcceptTcpClient())
				{
					try
					{
						source.CopyTo(data.GetStream());
					}
					catch (IOException)
					{
						// The client closed the data connection early (an aborted download).
						Reply(session, "426 Transfer aborted");
						return;
					}
				}
				Reply(session, "226 Transfer complete");
			}
			finally
			{
				passive.Stop();
			}
		}

		void Reply(Session session, string line)
		{
			Log?.Invoke("< " + line);
			session.Writer.WriteLine(line);
		}

		/// <summary>Joins a path argument to the current directory, resolving "." and ".." and never rising above "/".</summary>
		static string Combine(string cwd, string argument)
		{
			string path = argument.StartsWith("/") ? argument : cwd + "/" + argument;
			var parts = new List<string>();
			foreach (string part in path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (part == "..")
				{
					if (parts.Count > 0)
						parts.RemoveAt(parts.Count - 1);
				}
				else if (part != ".")
					parts.Add(part);
			}
			return "/" + string.Join("/", parts);
		}

		string ToLocal(string virtualPath)
		{
			return Path.Combine(RootFolder, virtualPath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
		}

		class Session
		{
			public TcpClient Client;
			public StreamWriter Writer;
			public string User;
			public bool LoggedIn;
			public string Cwd = "/";
			public TcpListener Passive;
		}
	}
}
