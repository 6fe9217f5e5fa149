// Stand-ins for the ad and analytics services (not rebuilt): ads are made ready on request and
// used up when shown, a rewarded video counts as watched to the end; events are only logged.
using System;
using UnityEngine;

public class AdmobSDKManager
{
    private bool interstitialReady, rewardedReady;
    public static AdmobSDKManager Instance { get; } = new AdmobSDKManager();

    public bool HasInterstitial() => interstitialReady;
    public void RequestInterstitial() => interstitialReady = true;
    public bool HasRewardedVideo() => rewardedReady;
    public void RequestRewardedBasedVideo() => rewardedReady = true;

    public void ShowInterstitial()
    {
        if (!interstitialReady) return;
        interstitialReady = false;
        Debug.Log("Ad: interstitial shown");
    }

    public void ShowRewardedVideo(Action<bool> onFinished)
    {
        if (!rewardedReady) return;
        rewardedReady = false;
        Debug.Log("Ad: rewarded video shown");
        onFinished(true);
    }
}

public class FirebaseSDKManager
{
    public static FirebaseSDKManager Instance { get; } = new FirebaseSDKManager();

    public void SendLevelStart(int level) => Debug.Log("Analytics: level_start " + level);
    public void SendInter(int level) => Debug.Log("Analytics: interstitial " + level);
    public void SendRewarded(int level) => Debug.Log("Analytics: rewarded " + level);
}
