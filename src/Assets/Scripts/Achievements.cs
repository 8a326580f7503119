/*
 * Tracks achievement progress as a percentage per key (0 to 100) in the results dictionary, saves
 * it in PlayerPrefs under "Ach-" plus the key, and shows an unlock banner. Gameplay code reports
 * events through the On... methods. OnLevelLoad clears the per-level counters, while ghost and
 * angry-ice counts build up across levels and OnLevelCompleted saves them. Initialize must run
 * before status queries, because results starts empty and only LoadAchivements fills it.
 * OnGotAchievement marks a key complete, then either reports it to the platform social service or
 * starts SlideInAndOut, whose moving NotificationRect OnGUI draws.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class Achievements : MonoBehaviour
{

    /// <summary>
    /// Shared instance returned by getInstance and set by the first Awake.
    /// </summary>
    static Achievements instance = null;

    public Font DescriptionFont;
    public Font TitleFont;
    public Texture NotificationTexture;

    /// <summary>
    /// Guards Initialize so the PlayerPrefs load happens once per instance.
    /// </summary>
    bool IsInitCalled = false;
    bool IsInit = false;

    /// <summary>
    /// Per-level counters cleared by OnLevelLoad. They are compared to goals with ==, so each
    /// unlock fires only on the call that reaches the goal exactly.
    /// </summary>
    int LevelRubyCreate = 0;
    int LevelBoostUseCount = 0;
    float LevelIceCrashCount = 0;
    /// <summary>
    /// LevelAngryIceCrashCount and LevelGhostBustCount are not cleared by OnLevelLoad.
    /// LoadAchivements seeds them from saved raw counts and OnLevelCompleted writes them back, so
    /// they are running totals.
    /// </summary>
    float LevelAngryIceCrashCount = 0;
    float LevelJuiceCreatedCount = 0;
    float LevelJugsCreatedCount = 0;
    float LevelGhostBustCount = 0;

    /// <summary>
    /// ShowNotification makes OnGUI draw the banner. NotificationInProgress stops a second
    /// SlideInAndOut from running at the same time.
    /// </summary>
    bool ShowNotification = false;
    bool NotificationInProgress = false;

    public AudioClip AchivementSound;

    string CurrentUnlockedTitle;
    Texture CurrentUnlockedIcon;

    /// <summary>
    /// Display names are index-aligned with AchivementKeys. OnGotAchievement finds a key's position
    /// there and reads the title at the same index, so both arrays must keep the same order and
    /// length.
    /// </summary>
    string[] AchivementNames = { "Ruby Master", "Star Newbie", "Star Hunter", "Star Champion", "Ice Crasher", "Ice Smasher", "Juice Maniac", "Fruit Squeezer", "Master of Disaster", "Ghost Buster", "Combo Idol", "Late Runner", "Match Hero", "Boost Roller", "Easy Runner", "Early Bird", "Smart Matcher", "Top Ranker", "Rock Star", "Score Legend" };
    /// <summary>
    /// Each key serves as the social-service achievement id, the dictionary key, the PlayerPrefs
    /// suffix and the icon name stem ("Achievements/" + key + "Unlocked").
    /// </summary>
    string[] AchivementKeys = { "RubyMaster", "StarNewbie", "StarHunter", "StarChampion", "IceCrasher", "IceSmasher", "JuiceManiac", "FruitSqueezer", "MasterOfDisaster", "GhostBuster", "ComboIdol", "LateRunner", "MatchHero", "BoostRoller", "EasyRunner", "EarlyBird", "SmartMatcher", "TopRanker", "RockStar", "ScoreLegend" };

    /// <summary>
    /// Goals: star totals for the three star tiers, event counts for the counter achievements, and
    /// single-level scores for the five score tiers.
    /// </summary>
    float StarNewBieCount = 500;
    float StarHunterCount = 1000;
    float StarChampionCount = 1500;
    float IceCrasherGoal = 100f;
    float IceSmasherGoal = 500f;
    float RubyCreateGoal = 5;
    float JuiceManiacGoal = 100;
    float JuiceSqueezerGoal = 100;
    float ComboIdolGoal = 35;
    float GhostBustGoal = 200f;
    float EarlyBirdGoal = 50000;
    float SmartMatcherGoal = 75000;
    float TopRankerGoal = 150000;
    float RockStarGoal = 250000;
    float ScoreLegend = 500000;

    /// <summary>
    /// Current banner position; SlideInAndOut animates x and OnGUI reads it.
    /// </summary>
    Rect NotificationRect = new Rect(0, 0, 0, 0);

    /// <summary>
    /// Progress per key in percent; 100 means unlocked.
    /// </summary>
    Dictionary<string, float> results = new Dictionary<string, float>();

    void Awake()
    {
        // Only the first instance initializes. A later duplicate's Awake does nothing and leaves
        // instance unchanged.
        if (instance == null && !IsInit)
        {
            IsInit = true;
            // Keeps the object, with its counters and banner, alive across scene loads.
            DontDestroyOnLoad(this);

            instance = this;

            // The banner starts one screen width off to the left and is 90% of the screen wide,
            // with a height that keeps the texture's aspect. On a 1000 px screen with an 800x200
            // texture it is 900 by 225 px.
            NotificationRect = new Rect(-Screen.width, Screen.height * 0.05f, Screen.width * 0.9f, NotificationTexture.height * (Screen.width * 0.9f) / NotificationTexture.width);

            // Signs in silently only if an earlier login stored "yes". A failure clears the flag,
            // so later launches stop trying.
            if (Application.platform == RuntimePlatform.IPhonePlayer && PlayerPrefs.GetString("GameCenterLoggedIn","no") == "yes")
            {
                Social.localUser.Authenticate((bool success) =>
                {
                    if (success)
                    {
                    }
                    else
                    {
                        PlayerPrefs.SetString("GameCenterLoggedIn", "no");
                        PlayerPrefs.Save();
                    }
                });
            }
        }
    }

    public void Initialize()
    {
        if (IsInitCalled == false)
        {
            IsInitCalled = true;

            LoadAchivements();
        }
    }

    void OnGUI()
    {
        // Draws only while a slide runs and a title and icon are set. Every rectangle is relative
        // to NotificationRect, so the content moves with the slide.
        if (ShowNotification == true && CurrentUnlockedTitle != string.Empty && CurrentUnlockedIcon != null)
        {
            GUI.DrawTexture(NotificationRect, NotificationTexture);

            GUIStyle TitleStyle = new GUIStyle();
            TitleStyle.font = DescriptionFont;
            TitleStyle.fontSize = Util.getFontSize(Util.FontSizeMode.Small);
            TitleStyle.alignment = TextAnchor.MiddleLeft;

            // The icon spans 4% to 19% of the banner width and text starts at 22%. The title label
            // below is lowered by 28% of the height so it sits under this caption.
            GUI.Label(new Rect(NotificationRect.x + NotificationRect.width * 0.22f, NotificationRect.y, NotificationRect.width * 0.75f, NotificationRect.height * 0.6f), "You have unlocked a new achievement", TitleStyle);

            TitleStyle.font = TitleFont;
            TitleStyle.fontSize = Util.getFontSize(Util.FontSizeMode.Bigger);

            GUI.Label(new Rect(NotificationRect.x + NotificationRect.width * 0.22f, NotificationRect.y + NotificationRect.height * 0.28f, NotificationRect.width * 0.75f, NotificationRect.height * 0.6f), CurrentUnlockedTitle, TitleStyle);

            GUI.DrawTexture(new Rect(NotificationRect.x + NotificationRect.width * 0.04f, NotificationRect.y, NotificationRect.width * 0.15f, NotificationRect.height), CurrentUnlockedIcon, ScaleMode.ScaleToFit, true);
        }
    }

    void SubmitLeaderBoardScore()
    {
        // Submits total stars to the "TopPlayers" leaderboard when signed in on iPhone; the
        // callback result is ignored.
        if (Application.platform == RuntimePlatform.IPhonePlayer && Social.localUser.authenticated)
        {
            Social.ReportScore(LevelFactory.getTotalStars(), "TopPlayers", (bool success) =>
            {
            });
        }
    }

    /// <summary>
    /// Clears the per-level counters only; the angry-ice and ghost totals carry on.
    /// </summary>
    public void OnLevelLoad()
    {
        LevelRubyCreate = 0;
        LevelBoostUseCount = 0;
        LevelIceCrashCount = 0;
        LevelJuiceCreatedCount = 0;
        LevelJugsCreatedCount = 0;
    }

    void LoadAchivements()
    {
        // Rebuilds results from scratch, so percentages held only in memory are replaced by the
        // saved values.
        results = new Dictionary<string, float>();

        // Most keys are saved only as 100 by OnGotAchievement, so a key that was never unlocked
        // reads as 0.
        results.Add("RubyMaster", PlayerPrefs.GetFloat("Ach-RubyMaster", 0f));
        // Star tiers come from the current total rather than storage. For example, 250 stars give
        // 250*100/500 = 50 for StarNewbie, and 2000 stars clamp to 100.
        results.Add("StarNewbie", Mathf.Clamp(LevelFactory.getTotalStars() * 100 / StarNewBieCount, 0, 100f));
        results.Add("StarHunter", Mathf.Clamp(LevelFactory.getTotalStars() * 100 / StarHunterCount, 0, 100f));
        results.Add("StarChampion", Mathf.Clamp(LevelFactory.getTotalStars() * 100 / StarChampionCount, 0, 100f));
        results.Add("IceCrasher", PlayerPrefs.GetFloat("Ach-IceCrasher", 0f));

        // IceSmasher and GhostBuster are saved as raw counts, so they are loaded into the running
        // counters and converted here. For example, 125 angry crashes give 125*100/500 = 25.
        LevelAngryIceCrashCount = PlayerPrefs.GetFloat("Ach-IceSmasher", 0f);

        results.Add("IceSmasher", Mathf.Clamp(LevelAngryIceCrashCount * 100f / IceSmasherGoal, 0, 100f));
        results.Add("JuiceManiac", PlayerPrefs.GetFloat("Ach-JuiceManiac", 0f));
        results.Add("FruitSqueezer", PlayerPrefs.GetFloat("Ach-FruitSqueezer", 0f));
        results.Add("MasterOfDisaster", PlayerPrefs.GetFloat("Ach-MasterOfDisaster", 0f));
        results.Add("ComboIdol", PlayerPrefs.GetFloat("Ach-ComboIdol", 0f));
        results.Add("LateRunner", PlayerPrefs.GetFloat("Ach-LateRunner", 0f));
        results.Add("MatchHero", PlayerPrefs.GetFloat("Ach-MatchHero", 0f));
        results.Add("BoostRoller", PlayerPrefs.GetFloat("Ach-BoostRoller", 0f));
        results.Add("EasyRunner", PlayerPrefs.GetFloat("Ach-EasyRunner", 0f));
        results.Add("EarlyBird", PlayerPrefs.GetFloat("Ach-EarlyBird", 0f));
        results.Add("SmartMatcher", PlayerPrefs.GetFloat("Ach-SmartMatcher", 0f));
        results.Add("TopRanker", PlayerPrefs.GetFloat("Ach-TopRanker", 0f));
        results.Add("RockStar", PlayerPrefs.GetFloat("Ach-RockStar", 0f));
        results.Add("ScoreLegend", PlayerPrefs.GetFloat("Ach-ScoreLegend", 0f));
        
        LevelGhostBustCount = PlayerPrefs.GetFloat("Ach-GhostBuster", 0f);
        results.Add("GhostBuster", Mathf.Clamp(LevelGhostBustCount * 100f / GhostBustGoal, 0, 100f));
    }

    bool AchievementsSynced = false;

    void SyncAchievements()
    {
        // Runs at most once per session, pushing every key's percentage and the star total so the
        // platform matches local progress.
        if (Application.platform == RuntimePlatform.IPhonePlayer && Social.localUser.authenticated && AchievementsSynced == false)
        {
            AchievementsSynced = true;

            for (int i = 0; i < AchivementKeys.Length; i++)
            {

                Social.ReportProgress(AchivementKeys[i], GetAchivementStatus(AchivementKeys[i]), (bool result) => {
                });
            }

            Social.ReportScore(LevelFactory.getTotalStars(), "TopPlayers", (bool success) =>
            {
            });

        }
    }

    /// <summary>
    /// Returns 0 for unknown keys, and for every key before Initialize has filled results.
    /// </summary>
    public float GetAchivementStatus(string key)
    {
        if (results.ContainsKey(key))
            return results[key];

        return 0;
    }

    bool IsAmazonReady = false;
    /// <summary>
    /// When true, achievements go through the platform social service UI and reports. When false,
    /// the in-game screen and banner are used.
    /// </summary>
    public bool EnableGameCircle = false;

    public void ShowAchivements(MenuGui parentMenu)
    {
        if (EnableGameCircle)
        {
            // With EnableGameCircle set, platforms other than iPhone show nothing.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                if (Social.localUser.authenticated)
                {
                    // Syncing first means the UI shows local progress.
                    SyncAchievements();
                    Social.ShowAchievementsUI();
                }
                else
                {
                    Social.localUser.Authenticate((bool success) =>
                    {
                        if (success)
                        {
                            SyncAchievements();
                            Social.ShowAchievementsUI();
                            // Remembers the login so Awake can sign in again on the next launch.
                            PlayerPrefs.SetString("GameCenterLoggedIn", "yes");
                            PlayerPrefs.Save();
                        }
                        else
                        {
                            //ignore error
                        }
                    });
                }

            }
            
        }
        else
        {
            // Spawns the in-game achievements screen, passes it the calling menu and deactivates
            // that menu.
            GameObject AchivementsPrefab = Resources.Load("Prefabs/Achivements") as GameObject;
            GameObject AchivementsObject = (GameObject)Instantiate(AchivementsPrefab, transform.position, Quaternion.identity);

            GuiAchivements ach = AchivementsObject.GetComponent<GuiAchivements>();
            ach.parentMenu = parentMenu;
            parentMenu.IsActive = false;
        }
    }

    public void ShowLeaderboards()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (Social.localUser.authenticated)
                Social.ShowLeaderboardUI();
            else
            {
                Social.localUser.Authenticate((bool success) =>
                {
                    if (success)
                    {
                        Social.ShowLeaderboardUI();
                        PlayerPrefs.SetString("GameCenterLoggedIn", "yes");
                        PlayerPrefs.Save();
                    }
                    else
                    {
                        //ignore error
                    }
                });
            }
        }
    }

    /// <summary>
    /// Fires on the fifth ruby in one level. Later rubies in the same level do not fire again
    /// because the count has passed the goal.
    /// </summary>
    public void OnRubyCreate()
    {
        LevelRubyCreate++;

        if (LevelRubyCreate == RubyCreateGoal && GetAchivementStatus("RubyMaster") < 100)
            OnGotAchievement("RubyMaster");
    }

    public void OnJuiceCreate()
    {
        LevelJuiceCreatedCount++;

        if (LevelJuiceCreatedCount == JuiceManiacGoal && GetAchivementStatus("JuiceManiac") < 100)
            OnGotAchievement("JuiceManiac");
    }

    public void OnJugCreate()
    {
        LevelJugsCreatedCount++;

        if (LevelJugsCreatedCount == JuiceSqueezerGoal && GetAchivementStatus("FruitSqueezer") < 100)
            OnGotAchievement("FruitSqueezer");
    }

    /// <summary>
    /// Unlocks only when a combo of exactly 35 is reported; 36 does not count.
    /// </summary>
    public void OnComboCreate(int comboCount)
    {
        if (comboCount == ComboIdolGoal && GetAchivementStatus("ComboIdol") < 100)
            OnGotAchievement("ComboIdol");
    }

    public void OnIceCrash(bool angry)
    {
        if (angry)
        {
            // Angry crashes only accumulate here; the IceSmasher check waits for OnLevelCompleted.
            LevelAngryIceCrashCount++;
        }
        else
        {
            LevelIceCrashCount++;

            if (LevelIceCrashCount == IceCrasherGoal && GetAchivementStatus("IceCrasher") < 100)
                OnGotAchievement("IceCrasher");
        }
    }

    public void OnBoostUse()
    {
        LevelBoostUseCount++;

        // The five-boosts-per-level goal is written here as a literal, not held in a goal field.
        if (LevelBoostUseCount == 5 && GetAchivementStatus("BoostRoller") < 100)
            OnGotAchievement("BoostRoller");
    }

    /// <summary>
    /// Only counts; OnLevelCompleted handles the unlock and the save.
    /// </summary>
    public void OnGhostBust()
    {
        LevelGhostBustCount++;
    }

    public void OnLevelCompleted(int LevelNumber, int Score, int Stars, int movesLeft, int SecondsLeft)
    {
        SubmitLeaderBoardScore();

        if (LevelFactory.getTotalStars() >= StarNewBieCount && GetAchivementStatus("StarNewbie") < 100)
            OnGotAchievement("StarNewbie");

        if (LevelFactory.getTotalStars() >= StarHunterCount && GetAchivementStatus("StarHunter") < 100)
            OnGotAchievement("StarHunter");

        if (LevelFactory.getTotalStars() >= StarChampionCount && GetAchivementStatus("StarChampion") < 100)
            OnGotAchievement("StarChampion");

        // LateRunner needs 0, 1 or 2 seconds left; negative values do not count.
        if (SecondsLeft >= 0 && SecondsLeft <= 2 && GetAchivementStatus("LateRunner") < 100)
            OnGotAchievement("LateRunner");

        if (movesLeft == 0 && GetAchivementStatus("MatchHero") < 100)
            OnGotAchievement("MatchHero");

        // EasyRunner needs no rubies, juices or jugs made in this level, which relies on
        // OnLevelLoad having cleared those counters.
        if (LevelRubyCreate == 0 && LevelJuiceCreatedCount == 0 && LevelJugsCreatedCount == 0 && GetAchivementStatus("EasyRunner") < 100)
            OnGotAchievement("EasyRunner");

        // Each score tier is checked on its own, so a score of 600000 unlocks all five in one
        // call.
        if (Score >= EarlyBirdGoal && GetAchivementStatus("EarlyBird") < 100)
            OnGotAchievement("EarlyBird");

        if (Score >= SmartMatcherGoal && GetAchivementStatus("SmartMatcher") < 100)
            OnGotAchievement("SmartMatcher");

        if (Score >= TopRankerGoal && GetAchivementStatus("TopRanker") < 100)
            OnGotAchievement("TopRanker");

        if (Score >= RockStarGoal && GetAchivementStatus("RockStar") < 100)
            OnGotAchievement("RockStar");

        if (Score >= ScoreLegend && GetAchivementStatus("ScoreLegend") < 100)
            OnGotAchievement("ScoreLegend");


        if (LevelGhostBustCount >= GhostBustGoal)
        {
            if (GetAchivementStatus("GhostBuster") < 100)
            {
                OnGotAchievement("GhostBuster");
                // OnGotAchievement has just saved 100 under this key. This overwrites it with the
                // raw count that LoadAchivements expects, which still converts to 100 because it
                // is at least the goal.
                PlayerPrefs.SetFloat("Ach-GhostBuster", LevelGhostBustCount);
            }
        }
        else
        {
            // Below the goal, this keeps the percentage current and saves the raw count for the
            // next session.
            results["GhostBuster"] = Mathf.Clamp(LevelGhostBustCount * 100f / GhostBustGoal, 0, 100f);
            PlayerPrefs.SetFloat("Ach-GhostBuster", LevelGhostBustCount);
        }

        if (LevelAngryIceCrashCount >= IceSmasherGoal)
        {
            if (GetAchivementStatus("IceSmasher") < 100)
            {
                OnGotAchievement("IceSmasher");
                PlayerPrefs.SetFloat("Ach-IceSmasher", LevelAngryIceCrashCount);
            }
        }
        else
        {
            PlayerPrefs.SetFloat("Ach-IceSmasher", LevelAngryIceCrashCount);

            results["IceSmasher"] = Mathf.Clamp(LevelAngryIceCrashCount * 100f / IceSmasherGoal, 0, 100f);
        }


        // Refreshed on every completion, since the star total may have grown.
        results["StarNewbie"] = Mathf.Clamp(LevelFactory.getTotalStars() * 100f / StarNewBieCount, 0, 100f);
        results["StarHunter"] = Mathf.Clamp(LevelFactory.getTotalStars() * 100f / StarHunterCount, 0, 100f);
        results["StarChampion"] = Mathf.Clamp(LevelFactory.getTotalStars() * 100f / StarChampionCount, 0, 100f);
    }

    public void OnLevelFailed(int LevelNumber)
    {
        // Unlocked by failing level 1.
        if (LevelNumber == 1 && GetAchivementStatus("MasterOfDisaster") < 100)
            OnGotAchievement("MasterOfDisaster");
    }

    public void OnGotAchievement(string key)
    {
        // Sets the key to 100 whether or not it was already present, and saves at once.
        if (results.ContainsKey(key))
            results[key] = 100;
        else
            results.Add(key, 100);

        PlayerPrefs.SetFloat("Ach-" + key, 100);
        PlayerPrefs.Save();

        if (EnableGameCircle)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer && Social.localUser.authenticated)
            {
                Social.ReportProgress(key, 100, (bool success) => {

                });


            }
        }
        else
        {
            // Finds the name and icon for the key. For a key missing from AchivementKeys the title
            // stays empty, and OnGUI draws nothing for an empty title.
            CurrentUnlockedTitle = string.Empty;

            for (int i = 0; i < AchivementKeys.Length; i++)
            {
                if (AchivementKeys[i] == key)
                {
                    CurrentUnlockedTitle = AchivementNames[i];
                    CurrentUnlockedIcon = Resources.Load("Achievements/" + AchivementKeys[i] + "Unlocked") as Texture;
                }
            }

            PlaySound(AchivementSound);

            if (CurrentUnlockedTitle != null && CurrentUnlockedIcon != null)
            {
                // If a slide is already running, this coroutine ends at once. The running slide
                // then draws the title and icon set just above, because OnGUI reads the fields,
                // not the coroutine arguments.
                StartCoroutine(SlideInAndOut(CurrentUnlockedTitle, CurrentUnlockedIcon));
            }
        }
    }

    /// <summary>
    /// Counts keys at exactly 100. Star tiers qualify because their percentages clamp at 100.
    /// </summary>
    public int GetAchivementCount()
    {
        int result = 0;

        for (int i = 0; i < AchivementKeys.Length; i++)
        {
            if (results.ContainsKey(AchivementKeys[i]) && results[AchivementKeys[i]] == 100)
                result++;
        }

        return result;
    }

    public IEnumerator SlideInAndOut(string title, Texture icon)
    {
        if (NotificationInProgress == false)
        {
            NotificationInProgress = true;

            NotificationRect.x = -Screen.width;
            ShowNotification = true;

            // Moves right by Screen.width/50 (integer division) each frame until x reaches 5% of
            // the width, then clamps there. On a 1000 px screen it steps 20 px from -1000 to 50,
            // in about 53 frames.
            while (NotificationRect.x <= Screen.width * 0.05f)
            {
                NotificationRect.x += Screen.width / 50;

                if (NotificationRect.x > Screen.width * 0.05f)
                {
                    NotificationRect.x = Screen.width * 0.05f;

                    break;
                }

                yield return null;
            }

            // Holds for 2 s, then slides left at the same speed until it is fully off screen.
            yield return new WaitForSeconds(2.0f);

            while (NotificationRect.x > -Screen.width)
            {
                NotificationRect.x -= Screen.width / 50;

                yield return null;
            }


            ShowNotification = false;

            NotificationInProgress = false;
        }

        yield return null;
    }

    public void SaveToCloud()
    {
    }

    public bool IsActive()
    {
        // Only Android with EnableGameCircle set depends on IsAmazonReady; every other case
        // reports active.
        if (EnableGameCircle && Application.platform == RuntimePlatform.Android)
        {
            return IsAmazonReady;
        }
        else
        {
            return true;
        }
    }

    private void PlaySound(AudioClip sound)
    {
        // Treats SoundVolume as a percentage, so 80 plays at volume 0.8.
        if (sound != null)
            AudioSource.PlayClipAtPoint(sound, transform.position, LevelFactory.SoundVolume / 100f);
    }

    public static Achievements getInstance()
    {
        // Creates a new GameObject carrying the component when no instance exists yet.
        if (instance == null)
            instance = new GameObject("Achievements").AddComponent<Achievements>();

        return instance;
    }
}
