// Stand-in for the ad service (AdFactory): no ad network; each ad "plays" at once for adLength
// seconds, reported through Debug.Log, then calls back Success.
using System;
using System.Collections;
using UnityEngine;

public class AdFactory : UnitySingleton<AdFactory>
{
	public enum AdProvider { AdMob }
	public enum RewardResult { Success, Failed }

	const float adLength = 1;

	public void InitFactory(AdProvider provider, params string[] ids) { Debug.Log("Ads: " + provider + " ready"); }

	public int GetBannerHeight() { return 150; }

	public void ShowBannerAd() { Debug.Log("Ads: banner shown"); }

	public Coroutine ShowRewardedAds(Action<RewardResult> onComplete, string placement) { return StartCoroutine(Play("rewarded", onComplete)); }

	public void ShowInterstitialAds(Action<RewardResult> onComplete) { StartCoroutine(Play("interstitial", onComplete)); }

	IEnumerator Play(string kind, Action<RewardResult> onComplete)
	{
		Debug.Log("Ads: " + kind + " ad playing");
		yield return new WaitForSeconds(adLength);
		onComplete(RewardResult.Success);
	}
}
