// What every test shares: the game started through the host as the console starts it, with its own
// PlayerPrefs file and a seeded board, driven by the same taps, drags, keys and waits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests share the game's static state and the one engine host, so they run one at a time; each
/// instance has its own prefs file, which Dispose removes.
/// </summary>
public abstract class Play : IDisposable
{
	protected readonly string Prefs = Path.Combine(Path.GetTempPath(), "fruitbump-" + Guid.NewGuid().ToString("N") + ".prefs");

	protected Play()
	{
		// Clears a line sink that an earlier test set, such as the list RateUs fills.
		Game.Output = null;
		// firstStatics is filled once, before the first constructor runs. A collection that
		// started empty gets a new empty instance, since the captured object is the one an earlier
		// test may have filled.
		foreach (var s in firstStatics)
			s.Key.SetValue(null, s.Value is System.Collections.ICollection && ((System.Collections.ICollection)s.Value).Count == 0 ? Activator.CreateInstance(s.Value.GetType()) : s.Value);
	}

	// Each test runs as a new start of the program would: the game's static fields as they first were.
	static readonly List<KeyValuePair<FieldInfo, object>> firstStatics = typeof(GameManager).Assembly.GetTypes()
		.Where(t => !t.IsGenericTypeDefinition)
		.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
		.Where(f => !f.IsLiteral && !f.IsInitOnly)
		.Select(f => new KeyValuePair<FieldInfo, object>(f, f.GetValue(null))).ToList();

	public void Dispose() { if (File.Exists(Prefs)) File.Delete(Prefs); }

	// Starts the game at the menu, as `dotnet run --project host` does.
	protected string Start(int seed = 1) { return Game.Start(Prefs, seed); }

	protected string Run(params string[] commands)
	{
		return string.Join("\n", commands.Select(Game.Run).Where(s => s.Length > 0));
	}

	protected static GameManager Manager { get { return GameManager.getInstance(); } }
	protected static Level Board { get { return Manager.getLevel(); } }

	// What the last frame drew: kind "texture", "label" or "button", front-most screen first.
	protected static List<Drawn> Drawn(string kind) { return EngineHost.Drawn.Where(d => d.Kind == kind).ToList(); }
	protected static bool Shows(string text) { return EngineHost.Drawn.Any(d => d.Text == text); }

	// Taps the middle of a rectangle as the console's `tap` does; returns what that printed (url lines and the like).
	protected static string Tap(Rect r)
	{
		// InvariantCulture keeps the decimal point in fractional coordinates whatever the
		// machine's culture.
		return Game.Run(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", r.x + r.width / 2, r.y + r.height / 2));
	}

	// Taps the button drawn over the texture of that name (the game draws a texture, then an empty button on it).
	protected static string TapOn(string texture)
	{
		return Tap(EngineHost.Drawn.First(d => d.Kind == "texture" && d.Text == texture).Rect);
	}

	// The buttons drawn inside the texture of that name (none when it is not drawn).
	protected static List<Drawn> ButtonsIn(string texture)
	{
		Drawn art = Drawn("texture").FirstOrDefault(d => d.Text == texture);
		if (art == null) return new List<Drawn>();
		// A button belongs to the texture when its centre lies inside the texture's rectangle; the
		// order stays as drawn.
		return Drawn("button").Where(b => art.Rect.Contains(new Vector2(b.Rect.x + b.Rect.width / 2, b.Rect.y + b.Rect.height / 2))).ToList();
	}

	// Taps the first button drawn inside the texture of that name.
	protected static void TapButtonIn(string texture) { Tap(ButtonsIn(texture).First().Rect); }

	// Runs frames until done() holds, or the seconds of game time have passed; says whether it holds.
	protected static bool WaitFor(Func<bool> done, float seconds = 30)
	{
		// Quarter-second steps, so the default 30 s is at most 120 steps; done() is checked once
		// more at the end.
		for (float t = 0; t < seconds && !done(); t += 0.25f) Game.Wait(0.25f);
		return done();
	}

	// The level the level map hands on: its chapter and number.
	protected static void Choose(int number)
	{
		// A number equal to Ch1Levels is still chapter 1; only numbers past Ch1Levels + Ch2Levels
		// go to chapter 3.
		LevelFactory.CurrentChapter = number > LevelFactory.Ch1Levels + LevelFactory.Ch2Levels ? 3 : number > LevelFactory.Ch1Levels ? 2 : 1;
		LevelFactory.CurrentLevel = number;
	}

	// Opens a level as the level map does (chapter and level set, scene LevelGame), then closes its cards.
	protected void OpenLevel(int number, int seed = 1)
	{
		Choose(number);
		Game.Start(Prefs, seed, "LevelGame");
		CloseCards();
	}

	// Taps the button of each objectives or hint card until play starts.
	protected static void CloseCards()
	{
		// Up to ten rounds of 3 s, and a round taps only when an Objectives card is up; the last 2
		// s let the board settle.
		for (int i = 0; i < 10 && Manager.GameStatus != GameManager.GameStatusList.Ready; i++)
		{
			Game.Wait(3);
			if (GameObject.FindGameObjectWithTag("Objectives") != null) Tap(Drawn("button")[0].Rect);
		}
		Game.Wait(2);
	}

	// Swaps two neighbouring fruit by dragging one onto the other.
	protected static void Swap(Fruit from, Fruit to)
	{
		Rect a, b;
		EngineHost.ScreenRect(from.gameObject, out a);
		EngineHost.ScreenRect(to.gameObject, out b);
		Game.Drag(a.x + a.width / 2, a.y + a.height / 2, b.x + b.width / 2, b.y + b.height / 2);
	}

	protected static Fruit At(int column, int row) { return Board.getFruitAtLocation(column, row); }

	// Plays the move the game itself would hint, then lets the board settle.
	protected static void PlayHint(float settle = 3)
	{
		List<Fruit> hint = Board.getHint();
		Assert.True(hint.Count >= 2, "no move left on the board");
		Swap(hint[0], hint[1]);
		Game.Wait(settle);
	}

	protected static string Pref(string key) { return PlayerPrefs.GetString(key, ""); }
}
