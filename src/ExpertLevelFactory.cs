using System.Collections.Generic;
using AssemblyCSharp;

public class ExpertLevelFactory {
    // Statics to keep track of what the current levels are when loading.
    public static int CurrentChapter = 1;
    public static int CurrentLevel = 1;
    public static int UnlockEffectLevel = -1;
    public static int lastUnlockedLevel = 1;
    // Lookups for lazy people like me.
    public static int MaxLevels = (4*40) + (5*40);
    public static int Ch1Levels = 160;
    public static int Ch2Levels = 200;

    private static List<LevelResult> LevelHistory = new List<LevelResult>();

}
