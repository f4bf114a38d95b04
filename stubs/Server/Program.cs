// Stands in for the game server's start: runs the GameServer stand-in until Ctrl+C.
// Usage: dotnet run --project stubs/Server [port]   (default 8080, the port of MFAPI.localhost_URL)
// A line "stars DEVICE_ID N" on standard input puts N stars waiting for that device (its next getRemission pays them).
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
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				int stars;
				if (w.Length == 3 && w[0] == "stars" && int.TryParse(w[2], out stars))
					server.AddRemission(w[1], stars);
				else if (w.Length > 0)
					Console.WriteLine("unknown command: " + line);
			}
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
