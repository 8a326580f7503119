/*
 * Keeps expert-mode level results in a static in-memory list and mirrors them to PlayerPrefs.
 * LoadGameData rebuilds the list and the last unlocked level from the stored keys. Until it runs,
 * the list is empty and the sums return zero. SaveLevelResult replaces or adds a result, raises
 * the unlock mark and rewrites every stored entry. The query methods sum scores or stars overall
 * or by chapter, with chapter 1 running up to Ch1Levels and chapter 2 covering the rest.
 */
using UnityEngine;
 using System.Collections.Generic;
 
 namespace AssemblyCSharp
 {
	 public partial class ExpertLevelFactory 
	 {
		 public static int CurrentChapter = 1;
		 public static int lastUnlockedLevel = 1;
		 public static int MaxLevels = 400;
		 public static int Ch1Levels = 160;
		 public static int Ch2Levels = 240;
		
		 private static List<LevelResult> LevelHistory = new List<LevelResult>();
		
		
		
		 public static int GetLevelChapterOffset()
		 {
			 if (CurrentChapter == 2)
			 {
				 return Ch1Levels;
			 }
			 return 0;
		 }
		
		 public static void SaveLevelResult(LevelResult result)
		 {
			 bool found = false;
			 // The loop does not stop at a match, so every entry with that level number is
			 // replaced.
			 for (int i =0;i < LevelHistory.Count; i++)
			 {
				 if (LevelHistory[i].levelNumber == result.levelNumber)
				 {
					 LevelHistory[i] = result;
					 found = true;
				 }
			 }
			 if (!found )
			 {
				 LevelHistory.Add(result);
			 }
			
			 //update last unlocked level
			 if (result.levelNumber + 1 > lastUnlockedLevel)
			 {
				 lastUnlockedLevel = result.levelNumber + 1;
			 }
			
			 //update player prefs
			 PlayerPrefs.SetInt("expert-levels", lastUnlockedLevel);
			
			 //update each level
			 for (int i = 0; i < LevelHistory.Count; i++)
			 {
				 LevelResult r = LevelHistory[i];
				
				 // Each entry is stored as levelNumber,score,seconds,stars under a key ending in
				 // its level number, which is the format LoadGameData parses back.
				 string str = (r.levelNumber) + "," + r.score + "," + r.seconds + "," + r.stars;
				 PlayerPrefs.SetString("expert-level-" + r.levelNumber, str);
			
			 }
			 //save
			 PlayerPrefs.Save();
		 }
		
		 public static int getLastUnlockedChapter()
		 {
			 if (lastUnlockedLevel > Ch1Levels) {
			 	return 2;
			 }
			 return 1;
		 }
		
		 public static int getChapterLevelCount(int chapter)
		 {
			 if (chapter == 1){
			 	return Ch1Levels;
			 }else if (chapter ==2)
			 {
				// With the defaults this is 400 - 160 = 240. Unknown chapters fall back to the
				// chapter 1 count.
				return MaxLevels - Ch1Levels;
			 }
			 return Ch1Levels;
		 }
		
		 public static int getLastLockedLevel()
		 {
			 if (lastUnlockedLevel > MaxLevels)
			 {
				 return MaxLevels;
			 }
			 return lastUnlockedLevel;
		 }
		
		
		 public static int getTotalScore()
		 {
			 int totalScore = 0;
			 for (int i = 0; i < LevelHistory.Count; i++)
			 {
				 LevelResult r = LevelHistory[i];
				 totalScore += r.score;
			 }
			 return totalScore;
		 }
		
		 public static int getScoreCount(int chapter)
		 {
			 int min = 0;
			 int max = Ch1Levels;
			
			 if (chapter == 2) {
			 	// By default chapter 2 sums levels 161 to 400, while chapter 1 and any other value
			 	// sum levels 0 to 160.
			 	min = Ch1Levels + 1;
			 	max = Ch1Levels + Ch2Levels;
			 }
			
			 int totalScore = 0;
			 for (int i = 0; i < LevelHistory.Count; i++)
			 {
				 LevelResult r = LevelHistory[i];
				 if (r.levelNumber >= min && r.levelNumber <= max)
				 {
					totalScore += r.score;
				 }
			 }
			 return totalScore;
		 }
		
		 public static int getTotalStars()
		 {
			 int totalStar = 0;
			 for (int i = 0; i < LevelHistory.Count; i++)
			 {
				 LevelResult r = LevelHistory[i];
				 totalStar += r.stars;
			 }
			 return totalStar;
		 }
		
		
		 public static int getStarCount(int chapter)
		 {
			 int min = 0;
			 int max = Ch1Levels;
			
			 if (chapter == 2) {
			 	min = Ch1Levels+1;
			 	max = Ch1Levels + Ch2Levels;
			 }
			 int totalStar = 0;
			 for (int i = 0; i < LevelHistory.Count; i++)
			 {
				 LevelResult r = LevelHistory[i];
				 if (r.levelNumber >= min && r.levelNumber <= max)
				 {
					totalStar += r.stars;
				 }
			 }
			 return totalStar;
		 }
		
		 public static void LoadGameData()
		 {
			 //get how many levels are unlocked
		 	int levelsUnlocked = PlayerPrefs.GetInt("expert-levels", 1);
			
			 lastUnlockedLevel = levelsUnlocked;
			
			 // A stored 0 is raised to 1, so at least the first level stays unlocked.
			 if (lastUnlockedLevel == 0)
			 {
				 lastUnlockedLevel = 1;
			 }
			 
			 //clear local data
			 LevelHistory.Clear();
			 //loop through each in unlocked level
		 	for (int i = 0; i < levelsUnlocked; i++)
			 {
				 //get the level data
				 string str = PlayerPrefs.GetString("expert-level-" + i, string.Empty);
				
				 string[] split = str.Split(',');
				 if (split.Length >= 4)
				 {
					 int temp = 0;
					// 0: level Number, 1: score, 2: time, 3: stars
					 if (int.TryParse(split[0],out temp) &&
					int.TryParse(split[1],out temp) &&
					int.TryParse(split[2],out temp) &&
					int.TryParse(split[3],out temp)) 
					 {
						 LevelResult r = new LevelResult();
						r.levelNumber = int.Parse(split[0]);
						r.score = int.Parse(split[1]);
						r.seconds = int.Parse(split[2]);
						r.stars = int.Parse(split[3]);
						
						 // Stored results can also raise the unlock mark: a saved level 20 makes
						 // it at least 21.
						 if (lastUnlockedLevel < r.levelNumber + 1)
						 {
							 lastUnlockedLevel = r.levelNumber + 1;
						 }
						
						LevelHistory.Add(r);
					 }
				 }
				
			 }
		 }
		
		 public static LevelResult GetLevelResult(int levelNumber)
		 {
			 for ( int i =0; i < LevelHistory.Count; i++)
			 {
				 if (LevelHistory[i].levelNumber == levelNumber)
					 {
						 return LevelHistory[i];
					 }
			 }
			 // A level with no result yields an all-zero result instead of null.
			 return new LevelResult(){levelNumber = 0, score = 0, seconds = 0, stars = 0};
		 }
	 }
 }
