using System;

// The README's short example: one subcommand a job of the SeltaNia library.
static class Program
{
	static int Main(string[] args)
	{
		switch (args.Length > 0 ? args[0] : "")
		{
			case "find":
			case "legacy":
				return FindExample.Run(args);
			default:
				Console.Error.WriteLine("usage: Example.exe <command> ...");
				return 2;
		}
	}
}
