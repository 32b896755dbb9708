/*
 * Game-over screen driven by the panel lifecycle hooks. Before opening, it uses saved game data to
 * pick the reward banner and the normal or tutorial layout. After opening, it animates the
 * currency and may offer the rate-us panel; after closing, it clears per-game data and saves to
 * the cloud. The reward button either shows a rewarded ad or, for VIP players, counts as a success
 * at once. Both routes end in OnAdsComplete, which adds the last game's earnings and flies one
 * pooled star per unit earned toward a point offset from the camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameOverUIPanel : UIPanelController {

	[SerializeField]
	UIJuicyText topScoreText;

	[SerializeField]
	UISimpleAnimator adBanner;
	[SerializeField]
	UIJuicyText adGameCurrencyText;

	[SerializeField]
	UIJuicyText currencyText;

	[SerializeField]
	RateUsPanel rateUsPanel;

	[SerializeField]
	ParticleSystem highScoreParticles;

	/// <summary>
	/// Static, so the rate-us cooldown is shared by every instance and survives reopening; it
	/// starts at DateTime's default value, so the first check after launch passes the elapsed-time
	/// test unless a tutorial game has reset it.
	/// </summary>
	public static System.DateTime lastRateUsTime;

	/// <summary>
	/// Seconds that must pass between two rate-us prompts.
	/// </summary>
	float coolDown = 180;
	[FMODUnity.EventRef]
	[SerializeField]
	string adsCompleteSfx = "event:/GameResultUI/Double points";
	[SerializeField]
	float starSpreadBound = 15;
	[SerializeField]
	Vector3 starBonusMotionRawTargetPos;
	[SerializeField]
	Transform adButtonTransform;
	/// <summary>
	/// Cached so the spawn loop reuses one wait object instead of allocating one per star.
	/// </summary>
	WaitForSeconds currencySpawnDelay = new WaitForSeconds (0.03f);

	[SerializeField]
	UISimpleAnimator giftTutorialAnimation;
	[SerializeField]
	UISimpleAnimator skinViwerTutorialAnimation;

	[SerializeField]
	RectTransform photoPin;
	[SerializeField]
	Vector2 photoPin_NormalPos;
	[SerializeField]
	Vector2 photoPin_TutorialPos;

	[SerializeField]
	GameObject normalUI;
	[SerializeField]
	GameObject tutorialUI;

	public override void OnBeforeOpenUI(){
		
		GameController.instance.SetMusicState (GameController.MusicState.MENU);
		// The reward offer shows only when the last game earned at least 10, a network is
		// reachable and no tutorial is running; earning 9, for example, hides it.
		bool showAd = GameDataManager.LastGameCurrencyEarns >= 10 && Application.internetReachability != NetworkReachability.NotReachable && !GameDataManager.isShowTutorial;
		adBanner.gameObject.SetActive (showAd);
		if (showAd) {
			adGameCurrencyText.SetTextInstant (GameDataManager.LastGameCurrencyEarns.ToString ());
		}

		if (!GameDataManager.isShowTutorial) {

			normalUI.SetActive (true);
			tutorialUI.SetActive (false);
		
		} else {
			
			// During the tutorial, a player with more than 2 of total play time and a top score
			// above 0 gets the normal layout plus a hint: the gift hint if the gift is ready, else
			// the skin viewer hint.
			if (GameDataManager.TotalPlayTime > 2 && GameDataManager.TopScore > 0) {
				normalUI.SetActive (true);
				tutorialUI.SetActive (false);
				photoPin.anchoredPosition = photoPin_NormalPos;
				if (!GameDataManager.IsGiftInCoolDown()) {
					giftTutorialAnimation.Play ("Show");
				} else {
					skinViwerTutorialAnimation.Play ("Show");
				}
			} else {

				normalUI.SetActive (false);
				tutorialUI.SetActive (true);
				photoPin.anchoredPosition = photoPin_TutorialPos;



			}
		}

		// activeInHierarchy is false if any parent of the banner is inactive, so the Show
		// animation plays only when the banner is actually visible.
		if (adBanner.gameObject.activeInHierarchy) {
			adBanner.Play ("Show");
		}
		topScoreText.SetTextInstant (GameDataManager.TopScore.ToString ());

	}

	public override void OnAfterOpenUI () { 
		currencyText.SetTextAnimation (GameDataManager.CURRENCY.ToString ());
		if (GamePlayManager.isTopScore) {
			highScoreParticles.Play ();
		}
		OnIfShowRateUs ();
	}

	public override void OnBeforeCloseUI(){

		if (GameDataManager.isShowTutorial && GameDataManager.CURRENCY >= 100) {
			skinViwerTutorialAnimation.Play ("Close");
		}
	}

	/// <summary>
	/// In a tutorial game the timestamp is reset, so the prompt cannot appear then and the full
	/// cooldown restarts from that moment.
	/// </summary>
	void OnIfShowRateUs(){
		if (GameDataManager.isShowTutorial) {
			lastRateUsTime = System.DateTime.Now;
		}

		// The prompt opens only once more than coolDown seconds have passed and the last game
		// scored at least 10, and opening it restarts the clock.
		if (System.DateTime.Now.Subtract (lastRateUsTime).TotalSeconds > coolDown && GameDataManager.LastGameScore >= 10) {
			lastRateUsTime = System.DateTime.Now;
			rateUsPanel.OpenPanel ();
		}
	}

	public override void OnAfterCloseUI(){
		GameDataManager.ClearGameCacheData ();
		RecorderManager.CleanGIFManager ();
		Resources.UnloadUnusedAssets ();
		GameDataManager.SaveToCloud ();
		highScoreParticles.Stop ();
	}

	/// <summary>
	/// Blocks input and mutes audio until OnAdsComplete restores them; VIP players skip the ad and
	/// are handled as a successful view.
	/// </summary>
	public void OnBonusCurrencyButton(){
		UILoadingBlock.OpenLoadingBlock ();
		GameController.SetMute(true);

		if (!GameDataManager.isVIP) {
			UnitySingleton<AdFactory>.Instance.ShowRewardedAds (OnAdsComplete, string.Empty);
		} else {
			OnAdsComplete (AdFactory.RewardResult.Success);
		}

	}

	void OnAdsComplete(AdFactory.RewardResult result){
		if (result == AdFactory.RewardResult.Success) {
			GameDataManager.AddCurrency (GameDataManager.LastGameCurrencyEarns);
			StartCoroutine (CurrencyCollectAnimation ());
			FMODUnity.RuntimeManager.PlayOneShot (adsCompleteSfx);

		}
		UILoadingBlock.CloseLoadingBlock ();
		// Restores the player's own mute setting rather than simply unmuting.
		GameController.SetMute (GameDataManager.IsAudioMute);
	}

	/// <summary>
	/// Hides the banner, spawns the stars, waits the pool's shared motion delay, then counts the
	/// display up over 0.1 seconds per unit; 20 earned, for example, takes 2 seconds.
	/// </summary>
	IEnumerator CurrencyCollectAnimation(){
		adBanner.Play ("Hide");
		int currency = GameDataManager.LastGameCurrencyEarns;
		StartCoroutine (CurrencySpawnMotion (currency));
		yield return StarObjectPool.instance.starMotionWait;
		currencyText.SetNumberAnimation (GameDataManager.CURRENCY, 0.1f * currency);
		yield break;
	}

	IEnumerator CurrencySpawnMotion(int currencyCount){

		var starBonusMotionTargetPos = Camera.main.transform.position + starBonusMotionRawTargetPos;
		Vector3 starSpawnCenter = adButtonTransform.position;

		for (int i = 0; i < currencyCount; i++) {
			SpriteRenderer star = StarObjectPool.GetStar ();
			// Random point within starSpreadBound of the button, flattened to z = 0.
			Vector3 spawnPos = starSpawnCenter + Random.insideUnitSphere * starSpreadBound;
			spawnPos.z = 0;
			star.transform.position = spawnPos;
			StarObjectPool.StartStarMotion (star, starBonusMotionTargetPos);
			yield return currencySpawnDelay;
		}
	}

	/// <summary>
	/// Escape leads to the skin viewer screen unless a bonus check is showing.
	/// </summary>
	void Update(){
		if (Input.GetKeyDown (KeyCode.Escape) && !UIBonusCheck.isShowing) {
			UIManager.SwitchUITo ("skinviewer");
		}
	}
}
