using UnityEngine;
using System.Collections.Generic;
using AssemblyCSharp;

public partial class LevelFactory
{
	// Current app version
	public static int version = 46;

	public static int CurrentChapter = 1;

	public static bool IsGhostTownLocked = true;
	public static bool IsBlueOceanLocked = true;

	// total number of unlocked levels
	public static int lastUnlockedLevel = 1;

	public static int MaxLevels = 180;

	// Number of levels in first chapter
	public static int Ch1Levels = 26;

	// Number of levels in second chapter
	public static int Ch2Levels = 26;

	// Number of levels in third chapter
	public static int Ch3Levels = 26;

	static List<LevelResult> LevelHistory = new List<LevelResult>();

	public static int SoundVolume = 100;
	public static int MusicVolume = 100;

	public static int RubyCount = 2;
	public static float RubyCountDown = 0;

	public static bool NoAdsActive = false;

	public static float TotalPurchases = 0;

	public static int GetLevelChapterOffset()
	{
		
		if (CurrentChapter == 2) {
			return Ch1Levels;
		}
		if (CurrentChapter == 3) {
			return Ch1Levels + Ch2Levels;
		}
		return 0;
	}

	public static void SaveData()
	{
		PlayerPrefs.SetInt("ruby", RubyCount);
		PlayerPrefs.SetInt("game-play-duration", Mathf.FloorToInt(RubyCountDown));
		PlayerPrefs.SetInt("TotalPurchases", Mathf.FloorToInt(TotalPurchases * 100));

		if (NoAdsActive) {
			PlayerPrefs.SetString("noads", "yes");
		} else {
			PlayerPrefs.SetString("noads", "no");
		}

		// Save sound and music volume too
		PlayerPrefs.SetInt("Sound-Volume", SoundVolume);
		PlayerPrefs.SetInt("Music-Volume", MusicVolume);


		if (IsGhostTownLocked) {
			PlayerPrefs.SetString("GhostTownLock", "yes");
		} else {
			PlayerPrefs.SetString("GhostTownLock", "unlock");
		}

		if (IsBlueOceanLocked) {
			PlayerPrefs.SetString("BlueOceanLock", "yes");
		} else {
			PlayerPrefs.SetString("BlueOceanLock", "unlock");
		}


		PlayerPrefs.Save();
	}


	public static void SaveLevelResult(LevelResult result, bool sync)
	{
		bool found = false;


		for (int i = 0; i < LevelHistory.Count; i++) {
			if (LevelHistory[i].levelNumber == result.levelNumber) {

				LevelHistory[i] = result;
					
				found = true;
			}
		}

		// if this level isn't saved yet, then save it
		if (!found) {
			LevelHistory.Add(result);
		}

		if (result.levelNumber + 1 > lastUnlockedLevel) {
			lastUnlockedLevel = result.levelNumber + 1;
		}


		PlayerPrefs.SetInt("levels", lastUnlockedLevel);

		for (int i = 0; i < LevelHistory.Count; i++) {
			LevelResult tmp = LevelHistory[i];

			string packed = tmp.levelNumber + "," + tmp.score + "," + tmp.seconds + "," + tmp.stars;

			PlayerPrefs.SetString("level-" + tmp.levelNumber, packed);
		}

		PlayerPrefs.SetInt("ruby", RubyCount);

		PlayerPrefs.Save();

		if (sync) {
			Achievements.getInstance().SaveToCloud();
		}
	}

	public static int getLastUnlockedChapter()
	{
		if (lastUnlockedLevel > Ch1Levels + Ch2Levels) {
			return 3;
		}

		if (lastUnlockedLevel > Ch1Levels) {
			return 2;
		}
		return 1;
	}

	public static int getChapterLevelCount(int chapter)
	{

		if (chapter == 1) {
			return Ch1Levels;
		}

		if (chapter == 2) {
			return Ch2Levels;
		}

		if (chapter == 3) {
			return Ch3Levels;
		}

		return Ch1Levels;
	}


	public static int getLastLockedLevel()
	{
		if (lastUnlockedLevel > MaxLevels) {
			return MaxLevels;
		}
		return lastUnlockedLevel;
	}

	public static int getTotalScore()
	{
		int r = 0;

		for (int i = 0; i < LevelHistory.Count; i++) {
			LevelResult tmp = LevelHistory[i];

			r += tmp.score;
		}

		return r;
	}

	public static int getScoreCount(int chapter)
	{
		int start = 0;
		int end = Ch1Levels;
		if (chapter == 2) {
			start = Ch1Levels + 1;
			end = Ch1Levels + Ch2Levels;
		}
		if (chapter == 3) {
			start = Ch1Levels + Ch2Levels + 1;
			end = Ch1Levels + Ch2Levels + Ch3Levels;
		}

		int r = 0;

		for (int i = 0; i < LevelHistory.Count; i++) {
			LevelResult tmp = LevelHistory[i];
			if (tmp.levelNumber < start || tmp.levelNumber > end)
				continue;

			r += tmp.score;
		}

		return r;
	}

	public static int getTotalStars()
	{
		int r = 0;

		for (int i = 0; i < LevelHistory.Count; i++) {
			LevelResult tmp = LevelHistory[i];

			r += tmp.stars;
		}

		return r;
	}

	public static int getStarCount(int chapter)
	{
		int start = 0;
		int end = Ch1Levels;
		if (chapter == 2) {
			start = Ch1Levels + 1;
			end = Ch1Levels + Ch2Levels;
		}
		if (chapter == 3) {
			start = Ch1Levels + Ch2Levels + 1;
			end = Ch1Levels + Ch2Levels + Ch3Levels;
		}

		int r = 0;

		for (int i = 0; i < LevelHistory.Count; i++) {
			LevelResult tmp = LevelHistory[i];
			if (tmp.levelNumber < start || tmp.levelNumber > end)
				continue;

			r += tmp.stars;
		}

		return r;
	}


	public static bool IsChapterLocked(int chapterNumber)
	{
		return false;
	}

	public static void LoadGameData()
	{
		// Load in game data
		string tvpref = PlayerPrefs.GetString("noads");
		if (tvpref == "yes") {
			NoAdsActive = true;
		} else {
			NoAdsActive = false;
		}

		TotalPurchases = PlayerPrefs.GetInt("TotalPurchases", 0) / 100f;
		int savedLevelNumber = PlayerPrefs.GetInt("levels", 1);
		SoundVolume = PlayerPrefs.GetInt("Sound-Volume", 100);
		MusicVolume = PlayerPrefs.GetInt("Music-Volume", 100);


		lastUnlockedLevel = savedLevelNumber;
		if (lastUnlockedLevel == 0) {
			lastUnlockedLevel = 1;
		}



		LevelHistory.Clear();

		for (int i = 0; i < savedLevelNumber; i++) {

			// look for save data with this level
			string packed = PlayerPrefs.GetString("level-" + i, string.Empty);

			string[] split = packed.Split(',');

			if (split.Length < 4) {
				continue;
			}
			
			int x = 0;


			bool allIntValid = (

				int.TryParse(split[0], out x)
				&& int.TryParse(split[1], out x)
				&& int.TryParse(split[2], out x)
				&& int.TryParse(split[3], out x)

			);

			if (!allIntValid) {
				// save game data is corrupt
				continue;
			}

			LevelResult l = new LevelResult();
			l.levelNumber = int.Parse(split[0]);
			l.score = int.Parse(split[1]);
			l.seconds = int.Parse(split[2]);
			l.stars = int.Parse(split[3]);



			if (lastUnlockedLevel < (l.levelNumber + 1))
			{
				lastUnlockedLevel = l.levelNumber + 1;
			}


			LevelHistory.Add(l);

		}

		if (PlayerPrefs.GetString("GhostTownLock", "yes") == "unlock") {
			IsGhostTownLocked = false;
		} else {
			IsGhostTownLocked = true;
		}



		if (PlayerPrefs.GetString("BlueOceanLock", "yes") == "unlock") {
			IsBlueOceanLocked = false;
		} else {
			IsBlueOceanLocked = true;
		}




		RubyCount = PlayerPrefs.GetInt("ruby", 2);
		RubyCountDown = PlayerPrefs.GetInt("game-play-duration", 0);

		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			RateUs.RateSaveKey = "RateUs-" + version;
		}
	}

	public static LevelResult GetLevelResult(int levelNumber)
	{
		for (int i = 0; i < LevelHistory.Count; i++) {
			if (LevelHistory[i].levelNumber == levelNumber)
				return LevelHistory[i];
		}

		LevelResult r = new LevelResult();
		r.levelNumber = levelNumber;
		r.score = 0;
		r.seconds = 0;
		r.stars = 0;

		return r;
	}

	public static string FormatTime(float timeSeconds)
	{
		int mins = Mathf.FloorToInt(timeSeconds / 60);

		int secs = Mathf.RoundToInt(timeSeconds % 60);

		string r = string.Empty;

		if (mins >= 10) {
			r += mins + ":";
		} else {
			r += "0" + mins + ":";
		}

		if (secs >= 10) {
			r += secs;
		} else {
			r += "0" + secs;
		}

		return r;
	}

	public static string getVersion()
	{
		string packed = LevelFactory.version.ToString();

		string s = packed.Substring(0,1) + "." + packed.Substring(1,1) + "." + packed.Substring(2,1);

		if (packed.Substring(3,1) != "0") {
			s += "." + packed.Substring(3,1);
		}

		return s;

	}

}
