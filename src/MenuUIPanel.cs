/*
 * Main menu screen. On opening it sets menu music, shows the tutorial or normal layout and the
 * gift banner, hides remove-ads buttons for VIP players and shows currency and top score. It also
 * opens the leaderboard, signing in first if needed, and drives the remove-ads purchase panel.
 * Back closes that panel if it is open; otherwise a second press within one second quits.
 */
using System.Collections;
using UnityEngine.UI;
using PelteVex;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;

public class MenuUIPanel : UIPanelController {

	[SerializeField]
	private UIJuicyText currencyText;

	[SerializeField]
	UISimpleAnimator playerLineAnimation;

	[SerializeField]
	private UIJuicyText[] topScore;

	[SerializeField]
	GameObject[] removeAdsButton;
	[SerializeField]
	UISimpleAnimator removeAdsPanelAnimation;
	[SerializeField]
	UIJuicyText priceText;

	[SerializeField]
	Image serviceButton;
	[SerializeField]
	Sprite androidSprite;
	[SerializeField]
	Sprite iOSSprite;

	[SerializeField]
	RectTransform giftBanner;

	[SerializeField]
	GameObject tutorialUI;
	[SerializeField]
	GameObject normalUI;

	bool isOpenRemoveAds = false;

	public override void OnBeforeOpenUI(){
		GameController.instance.SetMusicState (GameController.MusicState.MENU);
		giftBanner.gameObject.SetActive (!GameDataManager.isShowTutorial);
		serviceButton.sprite = androidSprite;
		for (int i = 0; i < removeAdsButton.Length; i++) {
			removeAdsButton [i].SetActive (!GameDataManager.isVIP);
		}
		currencyText.SetTextInstant(GameDataManager.CURRENCY.ToString ());
		playerLineAnimation.Play ("Show");
		normalUI.SetActive (!GameDataManager.isShowTutorial);
		tutorialUI.SetActive (GameDataManager.isShowTutorial);
		for (int i = 0; i < topScore.Length; i++) {
			// Only active score texts animate; inactive ones keep whatever text they had.
			if (topScore [i].isActiveAndEnabled) {
				topScore [i].SetTextAnimation (GameDataManager.TopScore.ToString ());
			}
		}

	}

	public void OnOpenRemoveAdsPanelButton(){
		removeAdsPanelAnimation.gameObject.SetActive (true);
		removeAdsPanelAnimation.Play ("Show");

		isOpenRemoveAds = true;
	}

	public void OnPurchaseRemoveAds(){
		IAPController.Instance.BuyProductID ("remove_ads");
	}

	public void OnRestoreIAP(){
		IAPController.Instance.RestorePurchases ();
	}

	public void OnCloseRemoveAdsPanelButton(){
		StartCoroutine (CloseRemoveAdsPanel ());

	}

	/// <summary>
	/// The flag is cleared before the Hide animation, so Back during it starts no other close; the
	/// panel is hidden once the animation is over.
	/// </summary>
	IEnumerator CloseRemoveAdsPanel(){
		isOpenRemoveAds = false;
		yield return removeAdsPanelAnimation.Play ("Hide");

		removeAdsPanelAnimation.gameObject.SetActive (false);
	}

	public void OnOpenService(){
		if (Social.localUser.authenticated) {
			Social.ShowLeaderboardUI ();
		} else {
			// If sign-in fails, nothing is shown.
			Social.localUser.Authenticate ((bool success) => {
				if (success) {
					Social.ShowLeaderboardUI ();
				} 
			});
		}
	}

	const float back_quit_game_duration = 1.0f;
	/// <summary>
	/// Counts down every frame; a positive value means Back was pressed within the last second.
	/// </summary>
	float back_quit_clock;

	public void Update(){
		back_quit_clock -= Time.deltaTime;
		if (Input.GetKeyDown (KeyCode.Escape)) {
			OnBack ();
		}
	}

	public void OnBack(){
		if (isOpenRemoveAds) {
			OnCloseRemoveAdsPanelButton ();
		} else {
			// A first press arms a one-second window and shows a toast, and a second press inside
			// it quits; presses 0.4 s apart quit, while presses 1.2 s apart only show the toast
			// again.
			if (back_quit_clock <= 0) {
				back_quit_clock = back_quit_game_duration;
				CM_APIController.ShowToastMessage ("Press back button again to quit the game");
			} else {
				Application.Quit ();
			}

		}
	}

}
