// The start of Fruit Bump without Unity: the host plays Unity's part. It builds the scenes and prefabs
// (Scenes.cs, Prefabs.cs), runs the frame loop of the engine stand-in, and turns typed commands into
// taps, drags and keys:
//   dotnet run --project host -- [--prefs FILE] [--seed N]
// (prefs default FruitBump.prefs in the current folder; --seed makes UnityEngine.Random, so the boards, repeatable)
// Commands, one a line, until `quit` or the end of input:
//   wait S               S seconds of game time (30 frames a second)
//   tap X Y              mouse down at X,Y (GUI coordinates, origin top-left) for a frame, then up for a frame
//   drag X1 Y1 X2 Y2     down at X1,Y1 for a frame, moved to X2,Y2 while held for a frame, then up for a frame
//   key NAME             a KeyCode (e.g. Escape) down for a frame
//   screen               the last frame: scene, textures, labels and buttons drawn, then the rendered objects
//   quit                 quits the game (OnApplicationQuit runs, so progress is saved)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		string prefs = "FruitBump.prefs";
		int? seed = null;
		int n;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--prefs" && i + 1 < args.Length) prefs = args[++i];
			else if (args[i] == "--seed" && i + 1 < args.Length && int.TryParse(args[i + 1], out n)) { seed = n; i++; }
			else { Console.Error.WriteLine("usage: dotnet run --project host -- [--prefs FILE] [--seed N]"); return 2; }
		}
		Game.Start(prefs, seed);
		string line;
		while (!Game.Ended && (line = Console.ReadLine()) != null)
			Game.Run(line);
		return 0;
	}
}

// The command runner, shared by the console and the tests: Start builds the first scene, Run plays one
// command line and returns what it printed (the same lines also go to Output as they happen).
public static class Game
{
	public const int FramesPerSecond = 30;

	// Where every printed line goes (engine lines such as `url ...`, `log ...`, `ad ...`, and the commands' output).
	public static Action<string> Output = Console.WriteLine;

	static List<string> captured;

	public static bool Ended { get { return EngineHost.QuitRequested; } }

	// Everything back to the start: engine, prefabs, outside stand-ins (and UnityEngine.Random seeded if
	// asked); then the saved prefs are read, the prefabs registered, the first scene built and one frame run.
	// Returns the lines printed meanwhile.
	public static string Start(string prefsPath, int? seed = null, string firstScene = "LevelMenu")
	{
		EngineHost.Reset();
		if (seed.HasValue) UnityEngine.Random.seed = seed.Value;
		GameServer.Reset();
		EngineHost.Print = Print;
		EngineHost.BuildScene = Scenes.Build;
		EngineHost.Web = GameServer.Answer;
		EngineHost.LoadPrefs(prefsPath);
		return Capture(() => {
			Prefabs.Register();
			EngineHost.LoadScene(firstScene);
			EngineHost.Frame();
		});
	}

	// Plays one command line; returns the lines printed meanwhile.
	public static string Run(string commandLine)
	{
		return Capture(() => Execute(commandLine));
	}

	public static void Print(string line)
	{
		if (captured != null) captured.Add(line);
		if (Output != null) Output(line);
	}

	static string Capture(Action action)
	{
		var outer = captured;
		captured = new List<string>();
		try { action(); return string.Join("\n", captured); }
		finally { if (outer != null) outer.AddRange(captured); captured = outer; }
	}

	static void Execute(string commandLine)
	{
		string[] w = commandLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) return;
		float[] n = Numbers(w);
		switch (w[0])
		{
			case "wait" when n != null && n.Length == 1: Wait(n[0]); break;
			case "tap" when n != null && n.Length == 2: Tap(n[0], n[1]); break;
			case "drag" when n != null && n.Length == 4: Drag(n[0], n[1], n[2], n[3]); break;
			case "key" when w.Length == 2: Key(w[1]); break;
			case "screen" when w.Length == 1: Screen(); break;
			case "quit" when w.Length == 1: Application.Quit(); break;
			default: Print("error: unknown command '" + commandLine.Trim() + "' (wait S, tap X Y, drag X1 Y1 X2 Y2, key NAME, screen, quit)"); break;
		}
	}

	static float[] Numbers(string[] w)
	{
		var n = new float[w.Length - 1];
		for (int i = 1; i < w.Length; i++)
			if (!float.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out n[i - 1])) return null;
		return n;
	}

	public static void Frames(int count)
	{
		for (int i = 0; i < count && !Ended; i++) EngineHost.Frame();
	}

	public static void Wait(float seconds)
	{
		Frames((int)Math.Round(seconds * FramesPerSecond));
	}

	public static void Tap(float x, float y)
	{
		EngineHost.SetMouse(x, y, true); Frames(1);
		EngineHost.SetMouse(x, y, false); Frames(1);
	}

	public static void Drag(float x1, float y1, float x2, float y2)
	{
		EngineHost.SetMouse(x1, y1, true); Frames(1);
		EngineHost.SetMouse(x2, y2, true); Frames(1);
		EngineHost.SetMouse(x2, y2, false); Frames(1);
	}

	public static void Key(string name)
	{
		KeyCode key;
		if (!Enum.TryParse(name, true, out key)) { Print("error: unknown key '" + name + "'"); return; }
		EngineHost.PressKey(key);
		Frames(1);
	}

	// The last frame as text: the scene, each texture, label and button drawn (GUI rectangles), then each
	// active rendered object with its rectangle on screen.
	public static void Screen()
	{
		Print("scene " + EngineHost.SceneName);
		foreach (var d in EngineHost.Drawn)
		{
			string what = d.Kind == "texture" ? d.Text : Quote(d.Text);
			Print(d.Kind + " " + what + " " + Numbers(d.Rect));
		}
		foreach (GameObject go in EngineHost.SceneObjects())
		{
			Rect r;
			if (EngineHost.ScreenRect(go, out r))
				Print("object " + go.name.Replace(' ', '_') + " tag " + go.tag + " " + Numbers(r));
		}
	}

	static string Numbers(Rect r)
	{
		return Round(r.x) + " " + Round(r.y) + " " + Round(r.width) + " " + Round(r.height);
	}

	static int Round(float v) { return (int)Math.Round(v); }

	static string Quote(string text)
	{
		var sb = new StringBuilder("\"");
		foreach (char c in text ?? "")
		{
			if (c == '"' || c == '\\') sb.Append('\\').Append(c);
			else if (c == '\n') sb.Append("\\n");
			else if (c != '\r') sb.Append(c);
		}
		return sb.Append('"').ToString();
	}
}
