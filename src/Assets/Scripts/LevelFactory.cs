/*
 * Keeps the player's progress in static state and persists it in PlayerPrefs. LoadGameData fills
 * LevelHistory, lastUnlockedLevel and the settings from stored keys; SaveData and SaveLevelResult
 * write them back in the same formats. The chapter, score and star queries work on that shared
 * state, using Ch1Levels, Ch2Levels and Ch3Levels as consecutive level ranges. loadLevel builds a
 * Level from the Levels text asset.
 */
using UnityEngine;
using System.Collections.Generic;
using AssemblyCSharp;

public partial class LevelFactory
{
	/// <summary>
	/// Counts the levels that come before the current chapter; chapter 3 gives Ch1Levels +
	/// Ch2Levels, and chapter 1 or any other value gives 0.
	/// </summary>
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
		// Stored as hundredths and floored, because PlayerPrefs holds ints; LoadGameData divides
		// by 100 again.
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
			// LoadGameData looks only for "unlock", so any other stored value reads back as
			// locked.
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


		// There is no break, so every entry with this level number is replaced, including
		// duplicates.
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

		// Unlocks the following level; lastUnlockedLevel only ever rises here.
		if (result.levelNumber + 1 > lastUnlockedLevel) {
			lastUnlockedLevel = result.levelNumber + 1;
		}


		PlayerPrefs.SetInt("levels", lastUnlockedLevel);

		for (int i = 0; i < LevelHistory.Count; i++) {
			LevelResult tmp = LevelHistory[i];

			// Writes "level,score,seconds,stars" under the key level-N, the format LoadGameData
			// parses.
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
		// If Ch1Levels and Ch2Levels were both 20, a value of 41 would give chapter 3, 21 would
		// give 2, and 20 would give 1.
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

		// Any chapter other than 1 to 3 falls back to chapter 1's count.
		return Ch1Levels;
	}


	public static int getLastLockedLevel()
	{
		// lastUnlockedLevel can be one past the last level, so it is capped at MaxLevels.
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
		// The range is inclusive. Chapter 1 starts at 0, and any chapter other than 2 or 3 gets
		// chapter 1's range.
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
		// Uses the same inclusive chapter ranges as getScoreCount.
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
		// Returns false for every chapter number.
		return false;
	}

	public static void LoadGameData()
	{
		// Load in game data
		string tvpref = PlayerPrefs.GetString("noads");
		// Any other value, including an empty string for a missing key, turns the no-ads flag off.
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
		// A stored 0 is raised to 1, so the first level always stays unlocked.
		if (lastUnlockedLevel == 0) {
			lastUnlockedLevel = 1;
		}



		LevelHistory.Clear();

		// Reads keys level-0 up to level-(saved - 1). The bound is the saved value, not
		// lastUnlockedLevel, which can grow inside this loop.
		for (int i = 0; i < savedLevelNumber; i++) {

			// look for save data with this level
			string packed = PlayerPrefs.GetString("level-" + i, string.Empty);

			// A missing key gives an empty string, which splits into one element and is skipped by
			// the length check below.
			string[] split = packed.Split(',');

			if (split.Length < 4) {
				continue;
			}
			
			int x = 0;


			// x is only a scratch target. All four fields are checked here so that the int.Parse
			// calls below cannot throw; fields after the fourth are ignored.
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



			// Makes sure every level that has a saved result is counted as unlocked, even if
			// "levels" was behind.
			if (lastUnlockedLevel < (l.levelNumber + 1))
			{
				lastUnlockedLevel = l.levelNumber + 1;
			}


			LevelHistory.Add(l);

		}

		// With no stored key the default "yes" applies, so the area starts locked.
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




		// On a first run, with no stored value, the player starts with 2 rubies.
		RubyCount = PlayerPrefs.GetInt("ruby", 2);
		RubyCountDown = PlayerPrefs.GetInt("game-play-duration", 0);

		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			RateUs.RateSaveKey = "RateUs-" + version;
		}
	}

	/// <summary>
	/// Returns the first matching entry. If there is none, it returns a new all-zero result with
	/// levelNumber 0, which is not added to LevelHistory.
	/// </summary>
	public static LevelResult GetLevelResult(int levelNumber)
	{
		for (int i = 0; i < LevelHistory.Count; i++) {
			if (LevelHistory[i].levelNumber == levelNumber)
				return LevelHistory[i];
		}

		LevelResult r = new LevelResult();
		r.levelNumber = 0;
		r.score = 0;
		r.seconds = 0;
		r.stars = 0;

		return r;
	}

	public static string FormatTime(float timeSeconds)
	{
		// Rounds to whole seconds first; for example, 125.6 becomes 126, giving "02:06". Minutes
		// are not capped, so 6000 seconds gives "100:00".
		int mins = Mathf.RoundToInt(timeSeconds) / 60;

		int secs = Mathf.RoundToInt(timeSeconds) % 60;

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

	// Builds level <number> from the text asset Resources/Levels.txt.
	//
	// The file holds one block a level; blocks are separated by a blank line:
	//   level N          the block's level number, or "level default": the block used for
	//                    every level number that has no block of its own
	//   key value        one line for each argument of Level's constructor, named as the
	//                    constructor names it: columnCount, rowCount, targetScore, maxMoves,
	//                    seconds, fruitCount, scoreObjective, vegetablesCount, puzzleIndexNumber,
	//                    bombs, boomExplosionDelay, timeBonus, hint, levelDifficulty,
	//                    levelJuiceInterval, LevelJugInterval, levelTargetFish, puzzleReplacement
	//                    (numbers, true/false; puzzleReplacement is an AddSprite name or nothing).
	//                    -1 moves or -1 seconds means no such limit.
	//   1 1 20 1 ...     then the map: rowCount lines of columnCount cell codes separated by
	//                    spaces, top row first (the last line is row 0, the bottom).
	// A key that a block leaves out takes the default block's value; a block without map
	// lines takes the default block's map.
	public static Level loadLevel(int number)
	{
		// The whole file is loaded and split again on every call.
		TextAsset levelsFile = Resources.Load("Levels") as TextAsset;

		string[] lines = levelsFile.text.Replace("\r", string.Empty).Split('\n');

		Dictionary<string, string> values = new Dictionary<string, string>();
		List<string> mapLines = new List<string>();
		List<string> levelMapLines = new List<string>();

		// The default block is read first into the same dictionary, so the level's own keys
		// overwrite its values.
		readLevelBlock(lines, "default", values, mapLines);

		// The level's map is used only if its block exists and has map lines. Any key missing from
		// both blocks makes the values[...] lookups below throw.
		if (readLevelBlock(lines, number.ToString(), values, levelMapLines) && levelMapLines.Count > 0) {
			mapLines = levelMapLines;
		}

		int columnCount = int.Parse(values["columnCount"]);
		int rowCount = int.Parse(values["rowCount"]);

		int[,] map = new int[columnCount, rowCount];

		for (int row = 0; row < rowCount; row++) {
			int line = rowCount - 1 - row;

			string[] cells = new string[0];
			if (line < mapLines.Count) {
				cells = mapLines[line].Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
			}

			for (int column = 0; column < columnCount; column++) {
				// Missing lines or cells become code 1; extra cells or lines are ignored. A cell
				// that is not a number makes int.Parse throw.
				int code = 1;
				if (column < cells.Length) {
					code = int.Parse(cells[column]);
				}
				map[column, row] = code;
			}
		}

		return new Level(
			number,
			map,
			columnCount,
			rowCount,
			int.Parse(values["targetScore"]),
			int.Parse(values["maxMoves"]),
			float.Parse(values["seconds"], System.Globalization.CultureInfo.InvariantCulture),
			int.Parse(values["fruitCount"]),
			bool.Parse(values["scoreObjective"]),
			int.Parse(values["vegetablesCount"]),
			int.Parse(values["puzzleIndexNumber"]),
			int.Parse(values["bombs"]),
			int.Parse(values["boomExplosionDelay"]),
			int.Parse(values["timeBonus"]),
			bool.Parse(values["hint"]),
			int.Parse(values["levelDifficulty"]),
			int.Parse(values["levelJuiceInterval"]),
			int.Parse(values["LevelJugInterval"]),
			int.Parse(values["levelTargetFish"]),
			values["puzzleReplacement"]
		);
	}

	// Reads the block "level <name>": its key lines into values, its map lines into mapLines.
	static bool readLevelBlock(string[] lines, string name, Dictionary<string, string> values, List<string> mapLines)
	{
		bool found = false;

		for (int i = 0; i < lines.Length; i++) {
			string line = lines[i].Trim();

			// Skips lines until the first exact "level <name>"; only that first matching block is
			// read.
			if (!found) {
				found = (line == "level " + name);
				continue;
			}

			// The block ends at a blank line, at the next "level " line, or at the end of the
			// file.
			if (line == string.Empty || line.StartsWith("level ")) {
				break;
			}

			// The key runs up to the first space or tab, and the rest, trimmed, is the value. A
			// line with no space becomes a key with an empty value.
			int space = line.IndexOfAny(new char[] { ' ', '\t' });
			string key = line;
			string value = string.Empty;

			if (space > 0) {
				key = line.Substring(0, space);
				value = line.Substring(space + 1).Trim();
			}

			// The line is never empty here, so key[0] exists. A line starting with a digit or '-'
			// is kept whole as a map row. A repeated key overwrites the earlier one.
			if (char.IsDigit(key[0]) || key[0] == '-') {
				mapLines.Add(line);
			} else {
				values[key] = value;
			}
		}

		return found;
	}

}
