// Stand-in for the game's server, started alone: `dotnet run --project stubs/Server -- --port N [--content FILE]` runs
// ServerStandIn on 127.0.0.1:N (filled from the content file, else empty) until stopped (Ctrl+C), so that two hosts,
// or two players with two --data folders, share it through the host's --server http://127.0.0.1:N.
using System;

namespace Server
{
	static class Program
	{
		static int Main(string[] args)
		{
			int port = 0;
			string content = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
				switch (args[i])
				{
					case "--port": port = int.Parse(args[i + 1]); break;
					case "--content": content = args[i + 1]; break;
					default: Console.Error.WriteLine("usage: Server --port N [--content FILE]"); return 2;
				}
			Console.WriteLine("Server stand-in on http://127.0.0.1:" + ServerStandIn.Start(port, content));
			ServerStandIn.WaitForShutdown();
			ServerStandIn.Stop();
			return 0;
		}
	}
}
