// Stand-in for the Elreno ad rotator (ads): MyAdRotator and AdRotatorConfig, as the menus call them.
// No ad network is reached: a request marks an interstitial loaded, showing a loaded one prints
// "ad interstitial" and uses it up. Ads stop after RemoveAds(), or when the game has saved the
// PlayerPrefs key "RemoveAds" = "yes" (what Store writes for the rotator after a purchase).
using System;

namespace Elreno.Adrotator
{
    public class MyAdRotator
    {
        static MyAdRotator instance = new MyAdRotator();
        public static MyAdRotator current { get { return instance; } }

        public bool AllowExitAds = true;
        bool loaded, removed;

        // Interstitials shown so far.
        public int InterstitialsShown { get; private set; }

        bool AdsRemoved { get { return removed || UnityEngine.PlayerPrefs.GetString("RemoveAds", "") == "yes"; } }

        public void RequestInterstitials()
        {
            if (!AdsRemoved) loaded = true;
        }

        public bool IsInterstitialsLoaded()
        {
            return loaded && !AdsRemoved;
        }

        public void ShowInterstitials(bool exitAd)
        {
            if (!IsInterstitialsLoaded()) return;
            loaded = false;
            InterstitialsShown++;
            if (UnityEngine.EngineHost.Print != null) UnityEngine.EngineHost.Print("ad interstitial");
        }

        public void RemoveAds()
        {
            removed = true;
            loaded = false;
        }

        // A fresh rotator (tests).
        public static void Reset()
        {
            instance = new MyAdRotator();
        }
    }

    public class AdRotatorConfig
    {
        public static readonly AdRotatorConfig current = new AdRotatorConfig();

        public bool ShowJewelMashIcon = true;
        // This install's id, made once, sent with the game's scores and stats.
        public readonly string randomId = Guid.NewGuid().ToString("N");
    }
}
