/*
 * Defines the contract for an ad network: a name, an enable switch, and Init. It also pairs banner
 * create, hide and refresh calls with interstitial and video request, ready-check and show calls,
 * plus per-format enabled checks.
 */
using UnityEngine;

namespace Elreno.Adrotator
{
    interface INetwork
    {
        string GetName();

        void SetEnabled(bool enabled);
        void Init();

        void HideBanner(bool hide);
        void CreateBanner();
        void Refresh();

        void RequestInterstitial();
        bool IsInterstitialReady();
        void ShowInterstitial();


        void RequestVideo();
        bool IsVideoReady();

        void ShowVideo();

        bool IsBannerEnabled();
        bool IsInterstitialEnabled();
        bool IsVideoEnabled();

    }
}
