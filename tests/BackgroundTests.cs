// Achievements, the ruby timer and save on quit, stats, the Facebook score, ads, and the
// animations and header that run beside play.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AssemblyCSharp;
using Elreno.Adrotator;
using UnityEngine;
using Xunit;

public class BackgroundTests : Play
{
	// From the menu (so the kept singletons live), into a level as the level map sends a player there.
	static void Go(int number)
	{
		Choose(number);
		Application.LoadLevel("LevelGame");
		Game.Wait(1);
		CloseCards();
	}

	// Score just under the goal, then a swap: the game's Update completes the level.
	static void Complete()
	{
		// One point short of the goal, so the level cannot complete before the swap and any
		// scoring match completes it: a goal of 5000 starts the swap at 4999.
		Board.setScore(Board.getScoreGoal() - 1);
		PlayHint(2);
		Game.Wait(14);
	}

	// One move left and the score far from the goal: the swap runs the level out of moves.
	static void Fail()
	{
		// The hint swap spends the last move, and with the score left where it is the level ends
		// failed.
		Board.setMoves(1);
		PlayHint(2);
		Game.Wait(6);
	}

	static float Count(string name)
	{
		// GetField returns null for a renamed or missing field, so a rename in Achievements fails
		// here with a null reference, not at the assertion.
		object v = typeof(Achievements).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Achievements.getInstance());
		// Convert.ToSingle lets the counter be any numeric field type.
		return Convert.ToSingle(v);
	}

	static void SetCount(string name, float value)
	{
		// The value is a boxed float, so the field must be a float; SetValue throws on a field of
		// another type.
		typeof(Achievements).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Achievements.getInstance(), value);
	}

	// The header's texts: score, moves and time (made in that order from one prefab), and rubies.
	static string[] HeaderTexts()
	{
		// The indices callers use rest on the order SceneObjects yields: rubies are read at 1,
		// moves at 2 and time at 3.
		return EngineHost.SceneObjects().Where(g => g.name == "HeaderText(Clone)" || g.name == "RubyText(Clone)")
			.Select(g => g.GetComponent<TextMesh>().text).ToArray();
	}

	[Fact]
	public void SpecialsGhostsAndIceMoveTheirCountsAndACompletedLevelSavesThem()
	{
		Start(3);
		Go(164);
		// Hint swaps do not promise every kind of hit, so the loop tries up to 30 swaps and stops
		// once all three counters have moved.
		for (int i = 0; i < 30 && (Count("LevelJuiceCreatedCount") == 0 || Count("LevelGhostBustCount") == 0 || Count("LevelAngryIceCrashCount") == 0); i++)
		{
			// Score and moves are reset each round so the level neither completes nor runs out of
			// moves while the counters are being raised.
			Board.setScore(0);
			Board.setMoves(40);
			PlayHint(3);
		}
		Assert.True(Count("LevelJuiceCreatedCount") >= 1, "juice");
		Assert.True(Board.getComboHits() >= 1, "combo");
		float ghosts = Count("LevelGhostBustCount"), angryIce = Count("LevelAngryIceCrashCount");
		Assert.True(ghosts >= 1 && angryIce >= 1, "ghost " + ghosts + " angry ice " + angryIce);
		Go(11);
		Complete();
		ghosts = Count("LevelGhostBustCount");
		Assert.Equal(ghosts, PlayerPrefs.GetFloat("Ach-GhostBuster"));
		Assert.Equal(Count("LevelAngryIceCrashCount"), PlayerPrefs.GetFloat("Ach-IceSmasher"));
		// The status is a percentage of a goal of 200: 3 ghosts give 1.5.
		Assert.Equal(ghosts * 100f / 200f, Achievements.getInstance().GetAchivementStatus("GhostBuster"));

		// Both goals reached: unlocked, and still unlocked after a restart.
		SetCount("LevelGhostBustCount", 200);
		SetCount("LevelAngryIceCrashCount", 500);
		Go(12);
		Complete();
		// The quit and restart show that the unlocked status is kept beyond the running game.
		Run("quit");
		Start(3);
		Assert.Equal(100f, Achievements.getInstance().GetAchivementStatus("GhostBuster"));
		Assert.Equal(100f, Achievements.getInstance().GetAchivementStatus("IceSmasher"));
	}

	// Runs ten seconds of frames; says whether the slide-in banner showed that title meanwhile.
	static bool Banner(string title)
	{
		bool shown = false;
		// 300 frames are the ten seconds; the flag is or-ed so a banner seen in any frame counts
		// even after it has slid away.
		for (int f = 0; f < 300; f++) { Game.Frames(1); shown |= Shows(title); }
		return shown;
	}

	[Fact]
	public void AGoalReachedIsSavedAnnouncedAndListedUnlockedAfterARestart()
	{
		// A level opened on its own, before any menu made the achievements: they are made on first use.
		OpenLevel(1);
		Board.setMoves(1);
		PlayHint(0);
		Assert.True(Banner("Master of Disaster"), "no banner from achievements made on first use");
		// Without this the first part's Master of Disaster would still be saved, and the later
		// check that failing level 12 leaves it at 0 could not hold.
		File.Delete(Prefs);

		Start(3);
		Go(164);
		// One below the 100 the goal asks for, so the next juice made reaches it: 99 + 1 = 100.
		SetCount("LevelJuiceCreatedCount", 99);
		bool banner = false;
		for (int i = 0; i < 30 && PlayerPrefs.GetFloat("Ach-JuiceManiac") == 0; i++)
		{
			Board.setScore(0);
			Board.setMoves(40);
			// The swap is made directly, not through PlayHint, so the frames after it can be
			// stepped one at a time while watching for the banner.
			Swap(Board.getHint()[0], Board.getHint()[1]);
			for (int f = 0; f < 90; f++) { Game.Frames(1); banner |= Shows("Juice Maniac"); }
		}
		Assert.Equal(100f, PlayerPrefs.GetFloat("Ach-JuiceManiac"));
		Assert.True(banner, "no slide-in banner");
		Go(12);
		Fail();
		Assert.Equal(0f, PlayerPrefs.GetFloat("Ach-MasterOfDisaster"));
		Go(1);
		Board.setMoves(1);
		PlayHint(0);
		Assert.True(Banner("Master of Disaster") && Drawn("texture").Any(d => d.Text == "OutOfMovesTexture"), "failing level 1 not announced");
		Assert.Equal(100f, PlayerPrefs.GetFloat("Ach-MasterOfDisaster"));

		Start();
		TapOn("AchievementsTexture");
		Game.Wait(0.1f);
		float top = Drawn("label").Single(d => d.Text == "Star Hunter").Rect.y;
		Game.Drag(240, 600, 240, 590);   // a short drag up: the rows move up and glide on to the seventh item
		Assert.True(Drawn("label").Single(d => d.Text == "Star Hunter").Rect.y < top, "the drag moved nothing");
		Game.Wait(2);
		Assert.Contains(Drawn("texture"), d => d.Text == "JuiceManiacUnlocked");
		Assert.True(Shows("100 juices created") && Shows("Level 1 failed"));
		Assert.DoesNotContain(Drawn("texture"), d => d.Text == "RubyMasterUnlocked");
		Game.Drag(240, 600, 240, 300);   // a long one glides to the list's end and stops there
		Game.Wait(3);
		Assert.True(Shows("Score Legend") && !Shows("Juice Maniac"));
	}

	[Fact]
	public void RubyTimerCountsPlayTimeOnceAfterReturningToTheMenuAndIsSavedOnQuit()
	{
		Start();
		TapOn("PlayButton");
		Game.Wait(2);
		Game.Key("Escape");
		Game.Wait(2);
		Assert.Equal("LevelMenu", EngineHost.SceneName);
		float before = LevelFactory.RubyCountDown;
		Game.Wait(10);
		// Exactly ten seconds are added; a second counter running after the return to the menu
		// would add twenty.
		Assert.Equal(before + 10, LevelFactory.RubyCountDown);
		Game.Run("quit");
		// The duration is saved as a whole number, so the fraction is dropped: 123.7 seconds come
		// back as 123.
		int saved = Mathf.FloorToInt(LevelFactory.RubyCountDown);
		Start();
		Assert.Equal(saved, PlayerPrefs.GetInt("game-play-duration"));
		Assert.Equal(saved, LevelFactory.RubyCountDown);
	}

	[Fact]
	public void FinishedAndFailedLevelsArePostedToTheStatsServer()
	{
		Start();
		Go(11);
		Complete();
		var won = GameServer.Stats.Last();
		Assert.Equal("11", won["level"]);
		Assert.Equal("1", won["result"]);
		// The level's saved record is comma-separated; field 1 holds the score and field 3 the
		// stars.
		Assert.Equal(Pref("level-11").Split(',')[1], won["score"]);
		Assert.Equal(Pref("level-11").Split(',')[3], won["stars"]);
		Assert.Equal("Android", won["platform"]);
		Assert.Equal(LevelFactory.version.ToString(), won["version"]);
		Assert.Equal(AdRotatorConfig.current.randomId, won["random"]);

		Go(12);
		Fail();
		var lost = GameServer.Stats.Last();
		// One post per finished or failed level, none while opening them.
		Assert.Equal(2, GameServer.Stats.Count);
		Assert.Equal("12", lost["level"]);
		Assert.Equal("0", lost["result"]);
		Assert.Equal("0", lost["score"]);
		Assert.Equal("0", lost["moves"]);
	}

	[Fact]
	public void LoggedInACompletedLevelPostsStarsToFacebookAndTheScoreToTheLeaderboard()
	{
		Start();
		TapOn("ConnectButton");
		Game.Wait(2);
		Assert.True(FB.IsLoggedIn && FB.Permissions.Contains("publish_actions"));
		Game.Key("Escape");
		Game.Wait(1);
		Go(11);
		Complete();
		// Facebook is sent the total stars, not the score.
		Assert.Contains("API POST /v2.2/me/scores score=" + LevelFactory.getTotalStars(), FB.Requests);
		GameServer.Entry saved = GameServer.Scores.Single();
		Assert.Equal(LevelFactory.getTotalScore(), saved.Score);
		Assert.Equal(LevelFactory.getTotalStars(), saved.Stars);
		Assert.Equal("11", saved.Fields["levelNumber"]);

		for (int i = 1; i <= 12; i++)   // other players below: two pages on the server
			GameServer.Scores.Add(new GameServer.Entry { UserId = "p" + i, Name = "Player " + i, Score = saved.Score - i });
		Application.LoadLevel("LevelMenu");
		Game.Wait(1);
		TapOn("HighScoresButton");
		Game.Wait(3);
		Assert.True(Shows(FB.TestUserName) && Shows(LevelFactory.getTotalStars().ToString()), "not listed");
		Assert.False(Shows("Player 10"));
		Game.Drag(240, 600, 240, 300);   // past the end of page 1: page 2 is asked for and its rows appear
		Game.Wait(3);
		Assert.True(Shows("Player 10") && Shows("Player 12"), "page 2 not shown");
	}

	[Fact]
	public void AdsAreRequestedOnPlayShownAfterLevelFiveAndOnExitButNotAfterRemoveAds()
	{
		Start();
		Assert.False(MyAdRotator.current.IsInterstitialsLoaded());
		TapOn("PlayButton");
		Game.Wait(1);
		Assert.True(MyAdRotator.current.IsInterstitialsLoaded());
		Go(11);
		Fail();
		Assert.Equal(1, MyAdRotator.current.InterstitialsShown);
		Go(11);
		Complete();
		Assert.Equal(2, MyAdRotator.current.InterstitialsShown);

		Application.LoadLevel("LevelMenu");
		Game.Wait(1);
		TapOn("PlayButton");
		Game.Wait(1);
		Game.Key("Escape");
		Game.Wait(2);
		Game.Key("Escape");
		// The second Escape shows the ad and the game is still running afterwards.
		Assert.Equal(3, MyAdRotator.current.InterstitialsShown);
		Assert.False(Game.Ended);

		Go(11);
		// Screen coordinates: moving the header's shop button breaks this tap.
		Game.Tap(183, 46);   // the header's shop button: the shop starts the store
		Game.Wait(2);
		Unibiller.CompletePurchaseForTest("com.fruitbump.10rubyitem");
		Go(11);
		Complete();
		// After the purchase, completing a level shows no further interstitial.
		Assert.Equal(3, MyAdRotator.current.InterstitialsShown);
	}

	[Fact]
	public void BlueOceanLevelsShowRisingBubblesOthersNone()
	{
		Start();
		Go(401);
		Game.Wait(3);
		var bubbles = EngineHost.SceneObjects().Where(g => g.GetComponent<Bubble>() != null).ToList();
		Assert.True(bubbles.Count >= 4, bubbles.Count + " bubbles");
		float y = bubbles[0].transform.position.y;
		Game.Wait(1);
		Assert.True(bubbles[0].transform.position.y > y);
		Go(11);
		Game.Wait(3);
		Assert.DoesNotContain(EngineHost.SceneObjects(), g => g.GetComponent<Bubble>() != null);
	}

	[Fact]
	public void MenuFruitFallsAndCloudsCross()
	{
		Start();
		Game.Wait(2.5f);
		GameObject fruit = EngineHost.SceneObjects().First(g => g.GetComponent<MenuFruit>() != null);
		GameObject cloud = EngineHost.SceneObjects().First(g => g.GetComponent<MenuCloud>() != null);
		Vector3 f = fruit.transform.position, c = cloud.transform.position;
		Game.Wait(1);
		Assert.True(fruit.transform.position.y < f.y && cloud.transform.position.x > c.x);
		Game.Wait(8);
		Assert.True(EngineHost.SceneObjects().Count(g => g.GetComponent<MenuFruit>() != null) >= 4);
	}

	[Fact]
	public void LevelMapCameraMovesWithTheArrowKeysAndADrag()
	{
		Start();
		TapOn("PlayButton");
		Game.Wait(2);
		TapButtonIn("ClassicBoards0");
		Game.Wait(2);
		Assert.Equal("LevelMap", EngineHost.SceneName);
		Vector3 p = Camera.main.transform.position;
		Game.Key("RightArrow");
		Game.Key("RightArrow");
		Game.Key("UpArrow");
		// Each arrow key moves the camera 0.5 on the ground plane and leaves its height alone: two
		// rights and an up give (1, 0, 0.5).
		Assert.Equal(p + new Vector3(1f, 0f, 0.5f), Camera.main.transform.position);
		Game.Key("LeftArrow");
		Game.Key("DownArrow");
		// Left and down undo one right and the up: (1, 0, 0.5) becomes (0.5, 0, 0).
		Assert.Equal(p + new Vector3(0.5f, 0f, 0f), Camera.main.transform.position);
		p = Camera.main.transform.position;
		Game.Drag(240, 700, 200, 600);   // the map follows the finger: the camera goes right and back, then glides on
		Vector3 dragged = Camera.main.transform.position;
		Assert.True(dragged.x > p.x && dragged.z < p.z && dragged.y == p.y, "the drag moved nothing");
		Game.Wait(1);
		Assert.True(Camera.main.transform.position.x > dragged.x && Camera.main.transform.position.z < dragged.z, "no glide");
	}

	[Fact]
	public void HeaderTextsFollowRubiesMovesAndTime()
	{
		Start();
		// Set before the level loads, so the header is built showing 7.
		LevelFactory.RubyCount = 7;
		Go(10);
		Assert.Equal("7", HeaderTexts()[1]);
		Game.Wait(2);
		Assert.Equal(LevelFactory.FormatTime(Board.getTimeLimit()), HeaderTexts()[3]);
		Go(11);
		PlayHint();
		Assert.Equal(Board.getMoves().ToString(), HeaderTexts()[2]);
	}
}
