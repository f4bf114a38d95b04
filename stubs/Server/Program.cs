// Stands in for the game server's start: runs the GameServer stand-in until Ctrl+C.
// Usage: dotnet run --project stubs/Server [port]   (default 8080, the port of MFAPI.localhost_URL)
using System;
using System.Threading;

namespace GameServerStandIn
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			GameServer server = new GameServer(args.Length > 0 ? int.Parse(args[0]) : 8080, GameServer.DefaultPath);
			server.Start();
			Console.WriteLine("Game server stand-in listening at " + server.Url);
			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			stop.WaitOne();
			server.Stop();
		}
	}
}
