/*
 * Holds the game's shared state as public static fields on a partial class, so every part of
 * LevelFactory and any other code reads and writes the same values: current chapter and level,
 * lock flags, level counts, lives, volumes and purchase flags.
 */
using UnityEngine;
using AssemblyCSharp;
using System.Collections.Generic;


public partial class LevelFactory
{
    public static int version = 1282;

    public static int CurrentChapter = 1;
    public static int CurrentLevel = 1;
    public static bool IsGhostTownLocked = true;
    public static bool IsBlueOceanLocked = true;
    public static int UnlockEffectLevel = -1;
    public static int lastUnlockedLevel = 1;
    /// <summary>
    /// Equals the three chapter counts below: 160 + 240 + 220 = 620.
    /// </summary>
    public static int MaxLevels = 620;
    public static int Ch1Levels = 160;
    public static int Ch2Levels = 240;
    public static int Ch3Levels = 220;
    public static int lives = 5;
    public static bool IsForAmazon = false;
    public static bool IsForSamsung = false;
    public static bool IsForNokia = false;
    /// <summary>
    /// Private and starts empty, so only code in LevelFactory's partial parts can fill or read it.
    /// </summary>
    static List<LevelResult> LevelHistory = new List<LevelResult>();

	public static int SoundVolume = 100;
	public static int MusicVolume = 100;

    public static int RubyCount = 0;
    public static float RubyCountDown = 0;
    public static bool NoAdsActive = false;
    public static float TotalPurchases = 0;
	public static bool AllowRemoveAds = true;
}
