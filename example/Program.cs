/*
 * Dispatches on the first argument and hands every runner the whole array, subcommand included.
 * "find" and "legacy" share FindExample, which tells them apart by args[0]; no or another argument
 * prints the usage and returns 2.
 */
using System;

// The README's short example: one subcommand a job of the SeltaNia library.
static class Program
{
	static int Main(string[] args)
	{
		switch (args.Length > 0 ? args[0] : "")
		{
			case "status":
				return PreConnectExample.Run(args);
			case "download":
				return DownloadExample.Run(args);
			case "find":
			case "legacy":
				return FindExample.Run(args);
			case "connect":
				return ConnectExample.Run(args);
			default:
				Console.Error.WriteLine("usage: Example.exe status <ip> [port] [lockId] | download <host> <port> <targetFolder> | find [seconds] [call] | legacy [seconds] | connect <wsdlUri> [eventReceiverUri]");
				return 2;
		}
	}
}
