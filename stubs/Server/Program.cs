// Server stand-in: the console program. Starts the stand-in on 127.0.0.1 with the ports, HTTP key and data folder
// from the command line (defaults match the game's settings) and runs until Enter or end of input.
using System;
using System.IO;
using System.Linq;

namespace ServerStandIn
{
	static class Program
	{
		const string Usage = "usage: Server [--tcp PORT] [--http PORT] [--report PORT] [--key HTTPKEY] [--iv B,B,B,B,B,B,B,B] [--data DIR] [--minute SECONDS] [--day SECONDS] [--level N]";

		static int Main(string[] args)
		{
			StandInServer server = new StandInServer { DataDir = FindData() };
			try
			{
				for (int i = 0; i < args.Length; i += 2)
				{
					string v = args[i + 1];
					switch (args[i])
					{
						case "--tcp": server.TcpPort = int.Parse(v); break;
						case "--http": server.HttpPort = int.Parse(v); break;
						case "--report": server.ReportPort = int.Parse(v); break;
						case "--key": server.HttpKey = v; break;
						case "--iv": server.HttpIV = v.Split(',').Select(byte.Parse).ToArray(); break;
						case "--data": server.DataDir = v; break;
						case "--minute": server.SecondsPerMinute = float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); break;
						case "--day": server.SecondsPerDay = float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); break;
						case "--level": server.StartLevel = int.Parse(v); break;
						default: throw new FormatException();
					}
				}
				if (server.HttpKey.Length < 8 || server.HttpIV.Length != 8) throw new FormatException();
			}
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
			{
				Console.Error.WriteLine(Usage);
				return 2;
			}
			try { server.Start(); }
			catch (System.Net.Sockets.SocketException e)
			{
				Console.Error.WriteLine("cannot listen on 127.0.0.1: " + e.Message);
				return 1;
			}
			Console.WriteLine("Server stand-in on 127.0.0.1: TCP and UDP " + server.TcpPort + ", HTTP " + server.HttpPort + " and " + server.ReportPort + " (reports), data " + server.DataDir);
			Console.WriteLine("Enter stops it (with no input it runs until killed).");
			if (Console.ReadLine() == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
			server.Stop();
			return 0;
		}

		// The repository's Assets/StreamingAssets, found above the program or the current folder.
		static string FindData()
		{
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
				for (string d = start; d != null; d = Path.GetDirectoryName(d))
					if (File.Exists(Path.Combine(d, "Game.slnx"))) return Path.Combine(d, "Assets", "StreamingAssets");
			return null;
		}
	}
}
