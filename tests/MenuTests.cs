// Menus and navigation: boot and save, Play, back key, settings, high scores, leaderboard,
// invites, links, achievements, chapters and the level map, each driven from the menu as a player would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elreno.Adrotator;
using UnityEngine;
using Xunit;

/// <summary>
/// The menu tests. Each test starts from its own prefs file, and some write that file before Start
/// to seed a save.
/// </summary>
public class MenuTests : Play
{
	// Levels 1-3 played (2, 3 and 1 stars), so level 4 is the newest open one.
	const string ThreeLevelsPlayed = "i\tlevels\t4\ns\tlevel-1\t1,900,30,2\ns\tlevel-2\t2,1500,40,3\ns\tlevel-3\t3,700,20,1\n";

	static MenuGui Menu { get { return MenuGui.getInstance(); } }

	// Whether the screen made from Prefabs/<prefab> is up.
	static bool Open(string prefab) { return GameObject.Find(prefab + "(Clone)") != null; }

	[Fact]
	public void BootFindsWhatTheLastQuitSaved()
	{
		Start();
		Assert.Contains("Init", FB.Requests);
		// After boot, the Facebook first-init flag is saved as no.
		Assert.Equal("no", Pref("FacebookFirstInit"));
		// What play would have changed: a level won, volumes, rubies, an achievement.
		LevelFactory.SaveLevelResult(new AssemblyCSharp.LevelResult { levelNumber = 1, score = 900, stars = 2 }, false);
		LevelFactory.SoundVolume = 40;
		LevelFactory.MusicVolume = 60;
		LevelFactory.RubyCount = 7;
		PlayerPrefs.SetFloat("Ach-RubyMaster", 100);
		Run("quit");
		Assert.True(Game.Ended);

		// Start does not reset static fields within a test. These values are overwritten here so
		// that the checks below pass only if the second Start reloads them from the prefs file
		// that quit wrote.
		LevelFactory.SoundVolume = LevelFactory.MusicVolume = 100;
		LevelFactory.RubyCount = 0;
		LevelFactory.lastUnlockedLevel = 1;
		Start();
		Assert.Equal(40, LevelFactory.SoundVolume);
		Assert.Equal(60, LevelFactory.MusicVolume);
		// A music volume of 60 gives the menu's audio source a volume of 0.6.
		Assert.Equal(0.6f, Menu.GetComponent<AudioSource>().volume, 3);
		Assert.Equal(7, LevelFactory.RubyCount);
		// With level 1 won, the newest open level becomes 2.
		Assert.Equal(2, LevelFactory.lastUnlockedLevel);
		Assert.Equal(2, LevelFactory.GetLevelResult(1).stars);
		Assert.Equal(100f, Achievements.getInstance().GetAchivementStatus("RubyMaster"));
		Assert.Contains("Init", FB.Requests);
	}

	[Fact]
	public void PlayRequestsAnInterstitialAndOpensChapters()
	{
		Start();
		// No interstitial is loaded at first. Tapping Play requests one, and the back-key test
		// later relies on that ad being ready.
		Assert.False(MyAdRotator.current.IsInterstitialsLoaded());
		TapOn("PlayButton");
		Assert.True(MyAdRotator.current.IsInterstitialsLoaded());
		Game.Wait(1);
		Assert.Equal("Chapters", EngineHost.SceneName);
	}

	[Fact]
	public void BackKeyLeavesEachScreenThenShowsTheExitAdOnceAndQuits()
	{
		Start();
		Game.Key("Escape");
		// The first run never taps Play, so no ad is loaded and Escape quits at once.
		Assert.True(Game.Ended);   // no ad loaded: straight out
		Assert.Equal(0, MyAdRotator.current.InterstitialsShown);

		Start();
		TapOn("PlayButton");
		Game.Wait(2);
		TapButtonIn("ClassicBoards0");
		Game.Wait(1);
		Assert.Equal("LevelMap", EngineHost.SceneName);
		Game.Key("Escape");
		Game.Wait(1);
		Assert.Equal("Chapters", EngineHost.SceneName);
		Game.Key("Escape");
		Game.Wait(1);
		Assert.Equal("LevelMenu", EngineHost.SceneName);
		// Escape closes settings and achievements, which are overlays, and brings the menu back
		// without leaving the scene.
		foreach (string screen in new[] { "SettingsTexture", "AchievementsTexture" })
		{
			TapOn(screen);
			Game.Wait(0.5f);
			Assert.False(Menu.IsActive);
			Game.Key("Escape");
			Assert.True(Menu.IsActive);
			Assert.False(Open("Settings") || Open("Achivements"));
		}
		Assert.False(Game.Ended);
		Game.Key("Escape");
		// With an ad loaded, the first Escape on the menu shows it instead of quitting.
		Assert.Equal(1, MyAdRotator.current.InterstitialsShown);
		Assert.False(Game.Ended);
		MyAdRotator.current.RequestInterstitials();   // the network has another one ready: still only once
		Game.Key("Escape");
		Assert.True(Game.Ended);
		Assert.Equal(1, MyAdRotator.current.InterstitialsShown);
	}

	[Fact]
	public void SettingsStepVolumesWithinBoundsSaveThemAndLogOutAfterConfirming()
	{
		Start();
		TapOn("SettingsTexture");
		Game.Wait(0.5f);
		// The four volume buttons after the Facebook one: sound -, sound +, music -, music +.
		List<Rect> b = Drawn("button").Select(d => d.Rect).ToList();
		// Buttons 0 and 1 come before the volume controls. Their indices are read once, because
		// the buttons keep their places as volumes change.
		Rect soundDown = b[2], soundUp = b[3], musicDown = b[4], musicUp = b[5];
		Tap(soundUp);
		Game.Wait(0.1f);
		// The sound volume starts at 100 and a plus tap leaves it there, so the level is capped at
		// 100.
		Assert.Equal(100, PlayerPrefs.GetInt("Sound-Volume"));
		for (int i = 0; i < 3; i++) Tap(soundDown);
		// Each step is 20, so three minus taps take it from 100 to 40.
		Assert.Equal(40, LevelFactory.SoundVolume);
		Assert.Equal(40, PlayerPrefs.GetInt("Sound-Volume"));
		Game.Wait(0.1f);
		Assert.True(Shows("VolumeBars2"));
		for (int i = 0; i < 6; i++) Tap(musicDown);
		// Five steps take the music volume from 100 to 0. The sixth shows the level stays at 0
		// instead of going below it.
		Assert.Equal(0, PlayerPrefs.GetInt("Music-Volume"));
		Game.Wait(0.1f);
		Assert.True(Shows("MuteIcon"));
		Tap(musicUp);
		// One plus tap from 0 gives 20, which is 0.2 on the menu's audio source.
		Assert.Equal(20, PlayerPrefs.GetInt("Music-Volume"));
		Game.Wait(0.2f);
		Assert.Equal(0.2f, Menu.GetComponent<AudioSource>().volume, 3);

		TapOn("FacebookConnect");
		Game.Wait(0.1f);
		Assert.True(SocialConnect.getInstance().IsLoggedIn());
		TapOn("FacebookLogout");
		Game.Wait(0.1f);
		TapButtonIn("ConfirmLogout");   // the first is No
		Game.Wait(0.1f);
		Assert.True(SocialConnect.getInstance().IsLoggedIn());
		TapOn("FacebookLogout");
		Game.Wait(0.1f);
		Tap(Drawn("button")[1].Rect);   // Yes
		Game.Wait(0.2f);
		Assert.False(SocialConnect.getInstance().IsLoggedIn());
		Assert.False(Open("Settings"));
		Assert.True(Menu.IsActive);
		Assert.True(Shows("ConnectButton"));
	}

	[Fact]
	public void BothScoreButtonsLogInFirstThenOpenTheLeaderboard()
	{
		Start();
		TapOn("LeaderboardsTexture");
		Game.Wait(0.5f);
		Assert.Contains("Login public_profile,user_friends,email", FB.Requests);
		Assert.True(Open("Leaderboard"));
		Assert.False(Menu.IsActive);
		Game.Key("Escape");
		Assert.True(Menu.IsActive);
		// Logins are counted after the first visit. Opening the leaderboard again while logged in
		// must add none.
		int logins = FB.Requests.Count(r => r.StartsWith("Login"));
		TapOn("HighScoresButton");   // the connect button once logged in
		Game.Wait(0.5f);
		Assert.True(Open("Leaderboard"));
		Assert.Equal(logins, FB.Requests.Count(r => r.StartsWith("Login")));
	}

	[Fact]
	public void LeaderboardShowsTheServersScoresByTabAndPage()
	{
		Start();
		Func<string, int, int, GameServer.Entry> entry = (name, score, daysAgo) => new GameServer.Entry {
			UserId = name, Name = name, Score = score, Stars = 3, Level = 9, Time = DateTime.UtcNow.AddDays(-daysAgo) };
		// Eleven scores from today run from 4900 down to 3900. The test user's 500 beats only the
		// 300 and 100 rows, which makes it rank 12 of 14.
		for (int i = 1; i <= 11; i++) GameServer.Scores.Add(entry("Player" + i.ToString("00"), 5000 - i * 100, 0));
		GameServer.Scores.Add(entry("LastWeek", 300, 3));
		GameServer.Scores.Add(entry("OldTimer", 100, 30));
		GameServer.Scores.Add(new GameServer.Entry { UserId = FB.TestUserId, Name = FB.TestUserName, Score = 500 });
		TapOn("ConnectButton");
		Game.Wait(1);
		Assert.True(Shows("Your High Score"));
		Assert.True(Shows("Test User") && Shows("#12"));   // my own row, ranked
		Assert.True(Shows("Player01") && Shows("Awards0"));   // the best, with its medal

		// The strip of four tabs: friends, today, week, always.
		Rect tabs = Drawn("texture").First(d => d.Text == "Tab2Texture").Rect;
		// Tabs are tapped at fractions of the tab strip's width, taken from the drawn tab art, so
		// the taps follow its size.
		Game.Tap(tabs.x + tabs.width * 0.6f, tabs.y + tabs.height / 2);
		Game.Wait(1);
		Assert.True(Shows("Tab3Texture") && Shows("Weekly Players: 13"));
		Game.Tap(tabs.x + tabs.width * 0.9f, tabs.y + tabs.height / 2);
		Game.Wait(1);
		Assert.True(Shows("Tab4Texture") && Shows("Total Players: 14"));
		Assert.False(Shows("OldTimer"));   // rank 14: page 2
		// Down-arrow presses, up to 40 of them, scroll the list until the fourteenth row is drawn.
		for (int i = 0; i < 40 && !Shows("OldTimer"); i++) { Game.Key("DownArrow"); Game.Wait(0.1f); }
		Assert.True(Shows("OldTimer"));

		Game.Tap(tabs.x + tabs.width * 0.1f, tabs.y + tabs.height / 2);
		Game.Wait(1);
		// Player01 is not among the friends tab's rows.
		Assert.True(Shows("Tab1Texture") && !Shows("Player01"));
		TapOn("InviteTexture");
		Assert.Contains(FB.Requests, r => r.StartsWith("AppRequest"));

		Tap(Drawn("button")[0].Rect);   // close
		Game.Wait(0.2f);
		Assert.False(Open("Leaderboard"));
		Assert.True(Menu.IsActive);
	}

	[Fact]
	public void InviteFriendsLogsInFirstThenSendsTheRequest()
	{
		Start();
		// The invite button is tapped at a fixed fraction of the screen. The first tap only logs
		// in, with no app request and no leaderboard opened. The second tap sends the request.
		Rect invite = new Rect(Screen.width * 0.06f, Screen.height * 0.69f, Screen.width * 0.3f, Screen.height * 0.08f);
		Tap(invite);
		Assert.True(SocialConnect.getInstance().IsLoggedIn());
		Assert.DoesNotContain(FB.Requests, r => r.StartsWith("AppRequest"));
		Assert.False(Open("Leaderboard"));
		Tap(invite);
		Assert.Contains("AppRequest message=Come Play Fruit Bump with me!; maxRecipients=5; title=Invite Friends", FB.Requests);
	}

	[Fact]
	public void SocialAndJewelMashButtonsOpenTheirUrls()
	{
		Start();
		// Each tap's printed output must contain the link line, and every tap leaves the scene as
		// it was.
		Assert.Contains("url https://plus.google.com/117468886293581532405", TapOn("GooglePlusTexture"));
		Assert.Contains("url https://www.facebook.com/FruitBump", TapOn("FacebookTexture"));
		Assert.Contains("url https://twitter.com/fruitbump", TapOn("TwitterTexture"));
		Assert.Contains("url https://www.facebook.com/FruitBump",
			Tap(new Rect(Screen.width * 0.07f, Screen.height * 0.57f, Screen.width * 0.26f, Screen.height * 0.085f)));
		Assert.Contains("url market://details?id=com.elreno.jewelmash", TapOn("JewelMashImage"));
		Assert.Equal("LevelMenu", EngineHost.SceneName);

		TapOn("PlayButton");
		Game.Wait(2);
		TapButtonIn("ClassicBoards0");
		Game.Wait(1);
		Assert.Contains("url market://details?id=com.elreno.jewelmash", TapOn("JewelMashIcon"));
		Assert.Equal("LevelMap", EngineHost.SceneName);
	}

	[Fact]
	public void AchievementsListShowsTwentyLockedOrUnlockedAsSaved()
	{
		// A saved value of 100 for one achievement must show it unlocked, while the others stay
		// locked.
		File.WriteAllText(Prefs, "f\tAch-RubyMaster\t100\n");
		Start();
		TapOn("AchievementsTexture");
		Game.Wait(0.5f);
		Assert.True(Shows("RubyMasterUnlocked") && Shows("Created 5 rubies in a level"));
		Assert.True(Shows("StarNewbie") && Shows("Collect 500 stars") && !Shows("StarNewbieUnlocked"));
		// The item icons drawn between the board and the menu behind it, while scrolling down.
		var names = new HashSet<string>();
		for (int i = 0; i < 60; i++)
		{
			// The loop takes the textures drawn after the achievements menu and before the
			// background, and drops Unlocked from their names, so an item's locked and unlocked
			// art count as one. Scrolling over 60 frames gathers all 20.
			names.UnionWith(Drawn("texture").SkipWhile(d => d.Text != "AchievementsMenu").Skip(1)
				.TakeWhile(d => d.Text != "Background").Select(d => d.Text.Replace("Unlocked", "")));
			Game.Key("DownArrow");
		}
		Assert.Equal(20, names.Count);
		Assert.Contains("ScoreLegend", names);
		Tap(Drawn("button")[0].Rect);   // close
		Assert.False(Open("Achivements"));
		Assert.True(Menu.IsActive);
	}

	[Fact]
	public void ChaptersShowOnlyUnlockedOnesWithStarsAndOpenTheirMap()
	{
		// The save holds 170 unlocked levels, with 2 stars on level 1 and 3 on level 161, so
		// chapters one and two are open and show those star totals.
		File.WriteAllText(Prefs, "i\tlevels\t170\ns\tlevel-1\t1,900,30,2\ns\tlevel-161\t161,900,30,3\n");
		Start();
		TapOn("PlayButton");
		Game.Wait(1.5f);
		Assert.True(Shows("ClassicBoards1") && Shows("2/480") && Shows("3/720"));
		Assert.False(Shows("0/660"));
		Tap(Drawn("button")[2].Rect);   // back, chapter 1, chapter 2
		Game.Wait(1);
		Assert.Equal("LevelMap", EngineHost.SceneName);
		Assert.Equal(2, LevelFactory.CurrentChapter);
		Assert.True(Shows("GhostTownBackground") && Shows("HeaderTextures1"));
		Assert.Equal("161", Drawn("label")[0].Text);
		Assert.Equal("Level3Star", Drawn("texture").First(d => d.Text.StartsWith("Level")).Text);
		TapOn("Next");
		Game.Wait(0.1f);
		// The Next control is hidden while the page slides and returns once the slide ends.
		Assert.False(Shows("Next"), "Next offered while the page slides");
		Game.Wait(1);
		Assert.Equal(20, Drawn("texture").Count(d => d.Text == "Locked"));   // 181-200

		Game.Key("Escape");
		Game.Wait(1.5f);
		Tap(Drawn("button")[0].Rect);   // back
		Game.Wait(1);
		Assert.Equal("LevelMenu", EngineHost.SceneName);
	}

	[Fact]
	public void LevelMapShowsStarsLocksAndPagesAndStartsOnlyOpenLevels()
	{
		File.WriteAllText(Prefs, ThreeLevelsPlayed);
		Start();
		TapOn("PlayButton");
		Game.Wait(1.5f);
		// The chapter total 6 is the sum of the three saved results, 2 + 3 + 1.
		Assert.True(Shows("ClassicBoards0") && Shows("6/480"));
		TapButtonIn("ClassicBoards0");
		Game.Wait(1);
		Assert.True(Shows("GreenForestBackground"));
		string[] open = Drawn("texture").Where(d => d.Text.StartsWith("Level")).Select(d => d.Text).ToArray();
		// The first three levels show their saved stars, and level 4, the newest open level, shows
		// none. The other 16 of the page's 20 levels are locked.
		Assert.Equal(new[] { "Level2Star", "Level3Star", "Level1Star", "Level0Star" }, open);
		Assert.Equal(16, Drawn("texture").Count(d => d.Text == "Locked"));

		// Tapping a locked level starts nothing, so the scene stays on the level map.
		TapOn("Locked");
		Game.Wait(1);
		Assert.Equal("LevelMap", EngineHost.SceneName);
		TapOn("Next");
		Game.Wait(1);
		Assert.Equal(20, Drawn("texture").Count(d => d.Text == "Locked"));
		TapOn("Previous");
		Game.Wait(1);
		Assert.Equal(4, Drawn("texture").Count(d => d.Text.StartsWith("Level")));

		// The map's back button is drawn with a single space as its text.
		Tap(Drawn("button").First(d => d.Text == " ").Rect);   // back
		Game.Wait(1);
		Assert.Equal("Chapters", EngineHost.SceneName);
		Game.Wait(0.5f);
		TapButtonIn("ClassicBoards0");
		Game.Wait(1);
		TapOn("Level0Star");
		Game.Wait(0.2f);
		// Tapping level 4 shows a loading screen first. After that, the LevelGame scene is running
		// with board level 4.
		Assert.True(Shows("Logo") && Shows("LoadingText"));
		Game.Wait(1);
		Assert.Equal("LevelGame", EngineHost.SceneName);
		Assert.Equal(4, Board.getLevel());
	}
}
