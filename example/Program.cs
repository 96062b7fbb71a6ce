// The start: does Unity's part. Loads the first scene, runs the frames, prints what each OnGUI pass drew and
// takes typed commands (one a line) as the user's hands.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityStandIn;

static class Program
{
	const string Help = "commands: click <text> | clickat x y | type <text> | key <KeyCode> | hold <KeyCode> <seconds> | touch x y | drag x1 y1 x2 y2 | wait <seconds> | quit";

	static int Main(string[] args)
	{
		string persistent = args.Length > 0 ? args[0]
			: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TankGame");
		Scenes.Setup(persistent);
		Engine.LoadScene(Scenes.First);
		Engine.Step(3);
		int logged = Show(0);
		Console.WriteLine(Help);
		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0) continue;
			if (line == "quit") break;
			Console.WriteLine("> " + line);
			try
			{
				if (!Run(line)) { Console.WriteLine(Help); continue; }
			}
			catch (FormatException) { Console.WriteLine(Help); continue; }
			catch (IndexOutOfRangeException) { Console.WriteLine(Help); continue; }
			logged = Show(logged);
		}
		Console.WriteLine(Engine.QuitRequested ? "Application.Quit" : "bye");
		return 0;
	}

	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	static bool Run(string line)
	{
		int sp = line.IndexOf(' ');
		string cmd = sp < 0 ? line : line.Substring(0, sp);
		string rest = sp < 0 ? "" : line.Substring(sp + 1);
		string[] a = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		switch (cmd)
		{
			case "click":
				if (!Gui.Click(rest)) Console.WriteLine("no control \"" + rest + "\"");
				break;
			case "clickat": Gui.ClickAt(F(a[0]), F(a[1])); break;
			case "type": Gui.Type(rest); break;
			case "key": Gui.PressKey(Enum.Parse<KeyCode>(a[0], true)); break;
			case "hold":
				Gui.KeyDown(Enum.Parse<KeyCode>(a[0], true));
				Pace(F(a[1]));
				Gui.KeyUp(Enum.Parse<KeyCode>(a[0], true));
				break;
			case "touch":
				Gui.TouchBegin(0, F(a[0]), F(a[1]));
				Engine.Step();
				Gui.TouchEnd(0, F(a[0]), F(a[1]));
				break;
			case "drag":
				Gui.MouseDown(F(a[0]), F(a[1]));
				Engine.Step();
				Gui.MouseDrag(F(a[2]), F(a[3]));
				Engine.Step();
				Gui.MouseUp(F(a[2]), F(a[3]));
				break;
			case "wait": Pace(F(a[0])); break;
			default: return false;
		}
		Engine.Step(3);
		return true;
	}

	static int sUrls;

	// Runs the frames of that many seconds at the clock's pace, so that network replies (which come in real time) are taken in.
	static void Pace(float seconds)
	{
		for (float t = 0; t < seconds; t += Engine.FrameDelta)
		{
			Engine.Step();
			System.Threading.Thread.Sleep((int)(Engine.FrameDelta * 1000));
		}
	}

	// Prints the last drawn screen, then the URLs opened and the warnings and errors logged since the last time.
	static int Show(int logged)
	{
		Console.WriteLine("--- screen");
		Console.Write(Gui.Describe());
		for (; sUrls < Platform.OpenedUrls.Count; sUrls++) Console.WriteLine("opened " + Platform.OpenedUrls[sUrls]);
		lock (Engine.Logs)
		{
			for (; logged < Engine.Logs.Count; logged++)
				if (Engine.Logs[logged].Level != LogType.Log) Console.WriteLine("log " + Engine.Logs[logged]);
		}
		return logged;
	}
}
