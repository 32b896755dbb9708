/*
 * Drives the game through a scripted host and checks the continue offer, interstitials, the
 * banner, the bonus stars, the rate-us prompt and the loading block. Most tests start with
 * PastTutorial and Start, play rounds with Stretch and Run commands, then read the log, the FMOD
 * parameters and the objects they can find. PlayAndMiss is the shared step: it plays to a miss and
 * reports whether the continue panel opened instead of going straight to game over. Count counts
 * literal log lines, so a test can assert that an ad played exactly once.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class AdTests : GameTest {

	static float Music(string parameter){
		// Reads the value last held in RuntimeManager.parameters for the named parameter, so tests
		// can compare it with a MusicState cast to int.
		return FMODUnity.RuntimeManager.parameters [parameter];
	}

	static bool LoadingShows { get { return Host.Visible (GameObject.Find ("LoadingAnimation").transform); } }

	int Count(string text){
		// Regex.Escape makes the text match literally, so punctuation such as the colon in "Ads:
		// rewarded ad playing" is not read as a pattern.
		return Regex.Matches (Log, Regex.Escape (text)).Count;
	}

	/// <summary>
	/// From the menu or the game over screen: two perfect rounds (score 15, 10 stars) when asked, then
	/// a miss; returns whether the continue offer opened.
	/// </summary>
	bool PlayAndMiss(bool scoreTen){
		Run ("click OnPlayButton", "wait 1.2");
		if (scoreTen) {
			Stretch (0);
			Stretch (0);
		}
		Stretch (-0.3f, 0);
		// Waits up to 3 s for either screen. The second check tells them apart, so false means
		// game over came without an offer, or that neither screen appeared in time.
		return WaitUntil (() => GameObject.Find ("ContinuePanel") != null || GameObject.Find ("*GameOver") != null, 3)
			&& GameObject.Find ("ContinuePanel") != null;
	}

	/// <summary>
	/// Score trace: the two perfect rounds give 15, and one more perfect round after continuing
	/// lifts it to 25. LastGameScore then reads 25, which proves the same game went on. The second
	/// miss ends the game with no new offer, and the ad count stays at 1.
	/// </summary>
	[Fact]
	public void ContinuePlaysARewardedAdAndTheSameGameGoesOnOnce(){
		PastTutorial ();
		Start ();
		Assert.True (PlayAndMiss (true));
		Assert.Equal ((int)GameController.MusicState.GAMEOVER_COUNT_DOWN, Music ("State"));
		Run ("click OnContinueButton", "wait 0.5");
		// While the rewarded ad plays, the loading block shows and MusicLevel is 1. One second
		// later both go back and the music returns to the GAME state.
		Assert.True (LoadingShows);
		Assert.Equal (1, Music ("MusicLevel"));
		Run ("wait 1");
		Assert.False (LoadingShows);
		Assert.Equal (0, Music ("MusicLevel"));
		Assert.Equal ((int)GameController.MusicState.GAME, Music ("State"));
		Assert.Equal (1, Count ("Ads: rewarded ad playing"));
		Stretch (0);
		Assert.Equal ("25", Text ("ScoreText"));
		Stretch (-0.3f, 3);
		Assert.NotNull (GameObject.Find ("*GameOver"));
		Assert.Equal (25, GameDataManager.LastGameScore);
		Assert.Equal (1, Count ("Ads: rewarded ad playing"));
	}

	[Fact]
	public void GiveUpOrTheEndOfTheCountdownEndsTheGame(){
		PastTutorial ();
		Start ();
		Assert.True (PlayAndMiss (true));
		Run ("click OnGiveUpButton", "wait 1");
		Assert.NotNull (GameObject.Find ("*GameOver"));
		Assert.True (PlayAndMiss (true));
		// After 4 s the countdown has not yet ended the game, but after 6 s it has. Neither path
		// plays an ad.
		Run ("wait 4");
		Assert.Null (GameObject.Find ("*GameOver"));
		Run ("wait 2");
		Assert.NotNull (GameObject.Find ("*GameOver"));
		Assert.Equal (0, Count ("Ads: rewarded ad playing"));
	}

	[Fact]
	public void EveryFourthGameAnInterstitialPlaysAndTheBannerSitsBelowTheCamera(){
		PastTutorial ();
		Start ();
		Assert.Contains ("Ads: banner shown", Log);
		// The banner takes 150 of 1920 vertical units, about 0.078 of the screen. The main
		// camera's rect starts that high, and the Black Camera fills the strip below it (compared
		// to 3 decimals).
		Assert.Equal (150f / 1920, Camera.main.rect.y, 3);
		Assert.Equal (150f / 1920, GameObject.Find ("Black Camera").GetComponent<Camera> ().rect.height, 3);
		// Three plain games (scoreTen false) pass with no interstitial. The fourth game's miss
		// shows the loading block and logs exactly one interstitial before game over.
		for (int game = 1; game <= 3; game++) {
			PlayAndMiss (false);
			Run ("wait 0.5");
		}
		Assert.Equal (0, Count ("Ads: interstitial ad playing"));
		Run ("click OnPlayButton", "wait 1.2");
		Stretch (-0.3f, 0);
		Assert.True (WaitUntil (() => LoadingShows, 4));
		Assert.Equal (1, Count ("Ads: interstitial ad playing"));
		Assert.True (WaitUntil (() => GameObject.Find ("*GameOver") != null, 2));
	}

	[Fact]
	public void AVipPlayerKeepsTheWholeScreenAndIsRevivedWithoutAnAd(){
		PastTutorial ();
		Start ();
		// Makes the store answer paid, so buying remove_ads succeeds. The second Start then
		// applies the full-screen camera layout.
		UnityPurchasing.AnswerPaidForTesting (true);
		IAPController.Instance.BuyProductID ("remove_ads");
		Start ();
		Assert.Equal (1, Camera.main.rect.height);
		Assert.Equal (0, GameObject.Find ("Black Camera").GetComponent<Camera> ().rect.height);
		Assert.True (PlayAndMiss (true));
		Run ("click OnContinueButton", "wait 0.5");
		Assert.Equal ((int)GameController.MusicState.GAME, Music ("State"));
		Assert.Equal (1, Count ("Ads: banner shown"));
		Assert.Equal (0, Count ("Ads: rewarded ad playing"));
	}

	[Fact]
	public void TheBonusPlaysAnAdAndAddsTheLastGamesStarsAgain(){
		PastTutorial ();
		Start ();
		PlayAndMiss (true);
		Run ("click OnGiveUpButton", "wait 1");
		// The two perfect rounds earned 10 stars, and 110 is the total shown after them. The bonus
		// adds those 10 again: CURRENCY is 120 at once, but the text waits at 110 until the 10
		// star objects have flown, then reads 120.
		Assert.Equal ("10", Text ("AdGameCurrencyText"));
		Assert.Equal ("110", Text ("CurrencyText"));
		Run ("click OnBonusCurrencyButton", "wait 1.2");
		Assert.Equal (120, GameDataManager.CURRENCY);
		Assert.Contains ("event:/GameResultUI/Double points", FMODUnity.RuntimeManager.oneShots);
		Assert.True (WaitUntil (() => GameObject.Find ("StarObjectPool").transform.Cast<Transform> ().Count () == 10, 1));
		Assert.Equal ("110", Text ("CurrencyText"));
		Run ("wait 1.5");
		Assert.Equal ("120", Text ("CurrencyText"));
		Assert.False (Host.Visible (GameObject.Find ("AdBanner").transform));
	}

	[Fact]
	public void RateUsOpensAfterItsCooldownsAndCanRateOrClose(){
		PastTutorial ();
		Start ();
		// Setting the last prompt 181 s in the past clears the time cooldown. The second attempt
		// still shows no panel, and the panel opens again only after two more games, so the prompt
		// also waits on games played. Close opens no URL, which leaves the OpenURL count at 1.
		GameOverUIPanel.lastRateUsTime = System.DateTime.Now.AddSeconds (-181);
		PlayAndMiss (true);
		Run ("click OnGiveUpButton", "wait 1");
		Run ("click OnRateButton");
		Assert.Contains ("Application.OpenURL: market://details?id=", Log);
		Assert.Null (GameObject.Find ("RateUsPanel"));

		GameOverUIPanel.lastRateUsTime = System.DateTime.Now.AddSeconds (-181);
		PlayAndMiss (true);
		Run ("click OnGiveUpButton", "wait 1");
		Assert.Null (GameObject.Find ("RateUsPanel"));
		for (int game = 0; game < 2; game++) {
			PlayAndMiss (false);
			Run ("wait 1");
		}
		GameOverUIPanel.lastRateUsTime = System.DateTime.Now.AddSeconds (-181);
		PlayAndMiss (true);
		Run ("click OnGiveUpButton", "wait 1");
		Run ("click OnCloseButton");
		Assert.Null (GameObject.Find ("RateUsPanel"));
		Assert.Equal (1, Count ("Application.OpenURL"));
	}

	[Fact]
	public void EscapeOnGameOverOpensTheSkinViewerAndEscapeThereTheMenu(){
		PastTutorial ();
		Start ();
		PlayAndMiss (false);
		Run ("wait 1", "key escape", "wait 0.5");
		Assert.NotNull (GameObject.Find ("*SkinViewer"));
		Assert.Equal ((int)GameController.MusicState.SKIN_VIEWER, Music ("State"));
		Run ("key escape", "wait 0.5");
		Assert.NotNull (GameObject.Find ("*Menu"));
		Assert.Null (GameObject.Find ("*SkinViewer"));
	}

	[Fact]
	public void LoadingBlockIgnoresASecondOpenNeedsACancelActionAndClearsItOnClose(){
		Start ();
		int first = 0, second = 0;
		// A null cancel action throws and leaves isShowing false. A second Open while one is
		// showing is ignored, so cancel runs only the first action ({1, 0}). After
		// CloseLoadingBlock, invoking the button directly no longer calls it.
		Assert.Throws<System.NullReferenceException> (() => UILoadingBlock.OpenLoadingBlock ((UnityEngine.Events.UnityAction)null));
		Assert.False (UILoadingBlock.isShowing);
		UILoadingBlock.OpenLoadingBlock (() => first++);
		UILoadingBlock.OpenLoadingBlock (() => second++);
		Run ("wait 0.5");
		Assert.True (LoadingShows);
		Run ("click CancelButton");
		Assert.Equal (new[] { 1, 0 }, new[] { first, second });
		UILoadingBlock.CloseLoadingBlock ();
		Run ("wait 0.5");
		Assert.False (LoadingShows);
		GameObject.Find ("CancelButton").GetComponent<Button> ().onClick.Invoke ();
		Assert.Equal (1, first);
	}
}
