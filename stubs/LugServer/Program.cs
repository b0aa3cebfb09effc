// Stand-in for the Lug server: the console program. Usage: LugServer.exe <address> <port> <root folder>
using System;
using System.IO;

namespace LugServer
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.Error.WriteLine("Usage: LugServer.exe <address> <port> <root folder>");
				return 2;
			}
			var server = new Server(args[0], int.Parse(args[1]), args[2]);
			if (!File.Exists(server.AccountsFile))
				Console.Error.WriteLine("No accounts yet: add users to " + server.AccountsFile + " (see README)");
			server.Start();
			Console.WriteLine("Lug server on " + args[0] + ":" + server.Port + ", files in " + server.Root);
			System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
			return 0;
		}
	}
}
