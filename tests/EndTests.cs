// The end of a level and what hangs off it: level complete, mission failed, pause, lives, the shop
// from the game's header, ruby boost, rate us and remove ads.
using System;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

/// <summary>
/// The end-of-level tests. Each one reaches a level's end by editing the board's score or moves and
/// then playing the move the game itself hints, so the game's own code decides the outcome and
/// there is no scripted sequence of swaps.
/// </summary>
public class EndTests : Play
{
	// The level-complete board has dropped its Continue sign: Continue and Share can be tapped.
	static bool ContinueShown() { return ButtonsIn("Continue").Count == 2; }

	/// <summary>
	/// Looks a tag up in the live scene. The settings and shop screens are checked this way because
	/// they are separate objects rather than draw calls.
	/// </summary>
	static bool Exists(string tag) { return GameObject.FindGameObjectWithTag(tag) != null; }

	// The board a little short of its goal, then the hinted move: the game's Update sees the goal reached.
	static void WinningSwap(int moves = 0)
	{
		// The score is set ten points short of the goal, so any scoring swap crosses it. When a
		// move count is given, the moves are set first, and that count decides how many unused
		// moves are left over for the end bonus.
		Board.setScore(Board.getScoreGoal() - 10);
		if (moves > 0) Board.setMoves(moves);
		PlayHint(0.5f);
	}

	// The last move played: the board settles with no moves left and the mission fails.
	static void LosingSwap()
	{
		Board.setMoves(1);
		PlayHint(0.5f);
		// Waits for the out-of-moves art and at least two buttons. The extra second lets that
		// screen settle before tests index its buttons.
		Assert.True(WaitFor(() => Drawn("texture").Any(d => d.Text == "OutOfMovesTexture") && Drawn("button").Count >= 2));
		Game.Wait(1);
	}

	// A new game from an empty save (the menu loads it), then the level opened as the level map opens it.
	void Fresh(int level, int unlocked = 1, int seed = 1)
	{
		Start(seed);
		// Set in memory after Start has loaded the save. The unlocked level decides whether a
		// failed level is the newest one, and the newest one gets a skip offer. Clearing
		// UnlockEffectLevel keeps a leftover unlock animation out of the checks.
		LevelFactory.lastUnlockedLevel = unlocked;
		LevelFactory.UnlockEffectLevel = -1;
		OpenLevel(level, seed);
	}

	[Fact]
	public void FirstCompletionFiresSpecialsScoresSavesSharesAndPlaysTheUnlockOnTheMap()
	{
		Start();
		// The player logs in to Facebook before playing, so the Share button later posts a feed
		// line instead of asking for a login.
		SocialConnect.getInstance().FBConnect();
		TapOn("PlayButton");
		Game.Wait(2);
		TapButtonIn("ClassicBoards0");
		Game.Wait(2);
		TapButtonIn("Level0Star");
		Game.Wait(4);
		CloseCards();
		Fruit juice = At(7, 8);
		// Gives one fruit a special power. Once the level is complete, that fruit must be gone or
		// have lost its power.
		juice.powerUp = 1;
		WinningSwap();
		Assert.True(WaitFor(ContinueShown));

		Assert.Null(Board.getFirstItem(true));
		Assert.True(juice.isDestroyed() || juice.powerUp == 0);
		// The end bonus, using integer division. For example, with a goal of 1000 and 20 maximum
		// moves, each move is worth 3000 / 22 = 136 points, and 15 moves left give a bonus of
		// 2040.
		int bonus = Board.getMoves() * (Board.getScoreGoal() * 3 / (Board.getMaxMoves() + 2));
		int score = Board.getScore() + bonus;
		Assert.True(bonus > 0 && score > Board.getScoreGoal() * 1.88f);
		Assert.Equal(3, Drawn("texture").Count(d => d.Text == "Star"));
		Assert.Equal("1," + score + ",-1,3", Pref("level-1"));
		Assert.Equal(2, PlayerPrefs.GetInt("levels"));
		Assert.Equal(2, PlayerPrefs.GetInt("ruby"));
		Assert.Contains(GameServer.Stats, s => s["level"] == "1" && s["result"] == "1" && s["stars"] == "3" && s["score"] == score.ToString());
		Assert.Contains(GameServer.Scores, e => e.Fields["levelNumber"] == "1" && e.Fields["levelScore"] == score.ToString());
		// Completion marks level 2 for the unlock animation. The level map clears the mark back to
		// -1 once it has played.
		Assert.Equal(2, LevelFactory.UnlockEffectLevel);

		// Tap returns what the tap printed. Button 1 on the board is Share, and it must print the
		// feed line with the final score.
		Assert.Contains("facebook feed I just completed Level 1 in Fruit Bump! I have passed Level 1 with 3 stars and " + score + " points.",
			Tap(ButtonsIn("Continue")[1].Rect));

		Tap(ButtonsIn("Continue")[0].Rect);
		Game.Wait(1);
		Assert.Equal("LevelMap", EngineHost.SceneName);
		bool hidden = false;
		// A lock drawn narrower than 90 is sought over 60 separate frames, because the shrinking
		// lock shows only for part of the animation and a single frame could miss it.
		for (int i = 0; i < 60; i++)
		{
			Game.Frames(1);
			hidden |= Drawn("texture").Any(d => d.Text == "Locked" && d.Rect.width < 90);
		}
		Assert.True(hidden);
		Assert.Equal(-1, LevelFactory.UnlockEffectLevel);
		Assert.Equal(2, Drawn("texture").Count(d => d.Text.StartsWith("Level") && d.Text.EndsWith("Star") && d.Rect.y < 200));
	}

	[Fact]
	public void RepeatCompletionKeepsTheBetterResultPlaysNoUnlockAndLeavesChapterOneForChapters()
	{
		Start();
		// A three-star result with 99999 points is saved before the replay. A win with one move
		// left ends with no moves to spare, so there is no bonus, and it earns fewer stars and
		// points than the saved result.
		LevelFactory.SaveLevelResult(new LevelResult { levelNumber = 160, score = 99999, seconds = -1, stars = 3 }, false);
		LevelFactory.UnlockEffectLevel = -1;
		OpenLevel(160);
		WinningSwap(1);
		Assert.True(WaitFor(ContinueShown));
		Assert.Equal(1, Drawn("texture").Count(d => d.Text == "Star"));
		// The saved string is unchanged, so the weaker new result was not written over the better
		// one.
		Assert.Equal("160,99999,-1,3", Pref("level-160"));
		Assert.Equal(-1, LevelFactory.UnlockEffectLevel);
		Tap(ButtonsIn("Continue")[0].Rect);
		Game.Wait(1);
		Assert.Equal("Chapters", EngineHost.SceneName);
	}

	[Fact]
	public void MissionFailedRetriesSkipsOnlyTheNewestLevelAndExits()
	{
		Fresh(11, 11);
		LosingSwap();
		// Failing the newest level offers three buttons. Button 0 retries, which resets the moves
		// to the maximum, and button 1 skips.
		Assert.Equal(3, Drawn("button").Count);
		Tap(Drawn("button")[0].Rect);
		CloseCards();
		Assert.Equal(GameManager.GameStatusList.Ready, Manager.GameStatus);
		Assert.Equal(Board.getMaxMoves(), Board.getMoves());

		LosingSwap();
		Tap(Drawn("button")[1].Rect);
		Game.Wait(0.5f);
		// Button 1 of the confirmation accepts the skip. The skip unlocks level 12 and writes both
		// saved counts.
		Tap(ButtonsIn("SkipLevelConfirm")[1].Rect);
		Assert.True(WaitFor(() => EngineHost.SceneName == "LevelMap", 5));
		Assert.Equal(12, LevelFactory.lastUnlockedLevel);
		Assert.Equal(12, PlayerPrefs.GetInt("levels"));
		Assert.Equal(12, PlayerPrefs.GetInt("ruby"));

		OpenLevel(11);
		LosingSwap();
		// Level 11 is no longer the newest level, so its fail screen has no skip and button 1 only
		// leaves for the map. The unlocked level stays at 12.
		Assert.Equal(2, Drawn("button").Count);
		Tap(Drawn("button")[1].Rect);
		Assert.True(WaitFor(() => EngineHost.SceneName == "LevelMap", 5));
		Assert.Equal(12, LevelFactory.lastUnlockedLevel);
	}

	[Fact]
	public void PauseFromHeaderOrBackResumesOpensSettingsRetriesAndExits()
	{
		Fresh(2);
		// A fixed point in the header. One frame after the tap, the game must be paused.
		Game.Tap(437, 46);
		Game.Frames(1);
		Assert.Equal(GameManager.GameStatusList.Paused, Manager.GameStatus);
		Tap(Drawn("button")[0].Rect);
		Assert.Equal(GameManager.GameStatusList.Ready, Manager.GameStatus);
		PlayHint();
		Assert.True(Board.getScore() > 0);

		Game.Key("Escape");
		Game.Frames(1);
		Assert.Equal(GameManager.GameStatusList.Paused, Manager.GameStatus);
		// In the pause menu, button 0 resumes, 1 retries, 2 opens settings and 3 exits. The Escape
		// key opens the same menu.
		Tap(Drawn("button")[2].Rect);
		Game.Wait(0.5f);
		Assert.True(Exists("Settings"));
		Rect bg = Drawn("texture").First(d => d.Text == "Background").Rect;
		// The tapped region is a fixed fraction of the settings background's rectangle, so it
		// stays in place whatever size the background is drawn at. Tapping it must close settings.
		Tap(new Rect(bg.x + bg.width * 0.32f, bg.y + bg.height * 0.76f, bg.width * 0.37f, bg.height * 0.17f));
		Game.Wait(0.5f);
		Assert.False(Exists("Settings"));

		Tap(Drawn("button")[1].Rect);
		CloseCards();
		Assert.Equal(0, Board.getScore());
		Assert.Equal(Board.getMaxMoves(), Board.getMoves());

		Game.Key("Escape");
		Game.Frames(1);
		Tap(Drawn("button")[3].Rect);
		Game.Wait(1);
		Assert.Equal("LevelMap", EngineHost.SceneName);
	}

	[Fact]
	public void LivesOneLessOnEachStartOneMoreOnEachCompletion()
	{
		Start();
		int lives = LevelFactory.lives;
		OpenLevel(11);
		// Opening a level costs one life, and reaching the goal gives the life back within five
		// seconds of game time.
		Assert.Equal(lives - 1, LevelFactory.lives);
		Board.setScore(Board.getScoreGoal());
		Assert.True(WaitFor(() => LevelFactory.lives == lives, 5));
	}

	[Fact]
	public void HeaderShopGivesTheDailyRubyBillsPacksUnpaidAndGivesPlayBack()
	{
		Fresh(2);
		LevelFactory.RubyCountDown = 3601;
		// The header button is found by position, as the only button between x 100 and 200 in the
		// top 100 pixels.
		Tap(Drawn("button").First(b => b.Rect.x > 100 && b.Rect.x < 200 && b.Rect.y < 100).Rect);
		Game.Wait(0.5f);
		Assert.Equal(GameManager.GameStatusList.Shop, Manager.GameStatus);
		TapOn("CollectButton");
		Assert.Equal(3, LevelFactory.RubyCount);
		Assert.Equal(3, PlayerPrefs.GetInt("ruby"));
		Game.Frames(1);
		Assert.Contains(Drawn("texture"), d => d.Text == "ClockIcon");

		// Shop button 1 sends a purchase request for the ten-ruby item but adds no rubies, because
		// the purchase is never paid.
		Tap(ButtonsIn("Shop")[1].Rect);
		Assert.Equal("com.fruitbump.10rubyitem", Unibiller.Requests.Last());
		Assert.Equal(3, LevelFactory.RubyCount);

		Tap(ButtonsIn("Shop")[0].Rect);
		Assert.False(Exists("shop"));
		Assert.Equal(GameManager.GameStatusList.Ready, Manager.GameStatus);
		int moves = Board.getMoves();
		PlayHint();
		// After the shop closes, play goes on and a move still costs exactly one.
		Assert.Equal(moves - 1, Board.getMoves());
	}

	[Fact]
	public void BoostRubiesArePlacedAtSpawnAndLeftoversReturned()
	{
		Start();
		int rubies = LevelFactory.RubyCount;
		LevelFactory.CurrentChapter = 1;
		LevelFactory.CurrentLevel = 11;
		Game.Start(Prefs, 1, "LevelGame");
		// The boost is set after the scene starts and before the cards close, so it is in place
		// when the board first spawns.
		Manager.BoostCount = 75;
		CloseCards();
		// The 8 by 9 board holds 72 fruit. With 72 rubies placed from a boost of 75, the 3 left
		// over go back into the saved ruby count.
		Assert.Equal(72, GameObject.FindGameObjectsWithTag("ruby").Length);
		Assert.Equal(rubies + 3, LevelFactory.RubyCount);
		Assert.Equal(rubies + 3, PlayerPrefs.GetInt("ruby"));

		// No move left: the reshuffle's spawn returns no leftover again.
		for (int c = 0; c < 8; c++) for (int r = 0; r < 9; r++) At(c, r).tag = Manager.fruits[(c + 2 * r) % 5].tag;
		// Ten seconds give the board time to reshuffle and spawn again. The ruby count must not
		// grow a second time.
		Game.Wait(10);
		Assert.Equal(rubies + 3, LevelFactory.RubyCount);
	}

	[Fact]
	public void RateUsOnLevelFifteenOpensTheStoreLink()
	{
		var lines = new List<string>();
		Fresh(15, 15);
		// Captures every line the game prints from here on, since the rate-us tap's url line is
		// printed rather than returned.
		Game.Output = lines.Add;
		WinningSwap();
		Assert.True(WaitFor(() => ButtonsIn("rate-us").Count == 2));
		// While the rate-us board waits for an answer, the Continue board is not up.
		Assert.False(ContinueShown());
		Tap(ButtonsIn("rate-us")[0].Rect);
		Assert.Contains("url market://details?id=com.FruitBump", lines);
		Assert.Equal("no", Pref(RateUs.RateSaveKey));
		Assert.True(WaitFor(ContinueShown, 5));
	}

	[Fact]
	public void RemoveAdsOnTheTwentiethLevelOpensTheShop()
	{
		Fresh(19, 19);
		WinningSwap();
		Assert.True(WaitFor(() => ButtonsIn("RemoveAds").Count == 2));
		// Button 0 of the remove-ads board opens the shop, and the shop hides that board. Closing
		// the shop with its button 0 brings Continue back.
		Tap(ButtonsIn("RemoveAds")[0].Rect);
		Game.Wait(0.5f);
		Assert.True(Exists("shop"));
		Assert.Empty(ButtonsIn("RemoveAds"));
		Tap(ButtonsIn("Shop")[0].Rect);
		Assert.True(WaitFor(ContinueShown, 5));
	}
}
