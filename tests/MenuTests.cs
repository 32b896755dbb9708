/*
 * Checks menu-level controls: the remove-ads purchase flow, leaderboard sign-in, press-back-twice
 * to quit, options and home during play, and the mute and notification toggles. Start restarts the
 * game but keeps saved data, so several tests change a setting, restart and read it back. The
 * store's paid answer and Play Games sign-in follow static flags (AnswerPaidForTesting,
 * signInFails), which must be set before the actions they affect.
 */
using System;
using GooglePlayGames;
using PelteVex;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest {

	[Fact]
	public void RemoveAdsStaysUnpaidUntilATestMakesTheStorePay(){
		Start ();
		Run ("click OnOpenRemoveAdsPanelButton", "wait 0.5");
		Assert.True (Host.Visible (GameObject.Find ("RemoveAdsPanel").transform));
		Run ("key escape", "wait 0.5");
		Assert.Null (GameObject.Find ("RemoveAdsPanel"));
		Assert.DoesNotContain ("Toast", Log);

		Run ("click OnOpenRemoveAdsPanelButton", "wait 0.5", "click OnPurchaseRemoveAds", "click OnRestoreIAP");
		// Until the store is told to pay, a purchase logs as not paid and a restore finds 0
		// purchases, so VIP stays false.
		Assert.Contains ("Store: purchase of remove_ads not paid", Log);
		Assert.Contains ("Store: restoring 0 purchase(s)", Log);
		Assert.False (GameDataManager.isVIP);

		UnityPurchasing.AnswerPaidForTesting (true);
		Run ("click OnPurchaseRemoveAds", "click OnCloseRemoveAdsPanelButton", "wait 0.5");
		Assert.True (GameDataManager.isVIP);
		Run ("click SwitchUITo Credits", "wait 0.5", "click OnMenuButton", "wait 0.5");
		// Once VIP, the menu is rebuilt without the remove-ads button.
		Assert.Null (GameObject.Find ("OnOpenRemoveAdsPanelButton"));
		GameDataBridge.DeleteAll ();
		IAPController.Instance.RestorePurchases ();
		// After all data is deleted, RestorePurchases sets VIP again because the store now reports
		// the paid purchase.
		Assert.True (GameDataManager.isVIP);
	}

	[Fact]
	public void LeaderboardShowsSigningInFirstWhenNeeded(){
		Start ();
		Run ("click OnOpenService");
		Assert.Contains ("Play Games: sign-in succeeded\n", Log);
		Assert.Contains ("Play Games: leaderboard shown", Log);

		PlayGamesPlatform.Instance.SignOut ();
		PlayGamesPlatform.signInFails = true;
		Start ();
		// With sign-in set to fail, Start leaves GAMESERVICE false. Opening the service then
		// retries sign-in, and the failure is the last log line, with no leaderboard.
		Assert.False (GameDataManager.GAMESERVICE);
		Run ("click OnOpenService");
		Assert.EndsWith ("Play Games: sign-in failed\n", Log);

		PlayGamesPlatform.signInFails = false;
		Start ();
		Run ("click OnOpenService");
		Assert.EndsWith ("Play Games: sign-in succeeded\nPlay Games: leaderboard shown\n", Log);
	}

	[Fact]
	public void BackTwiceWithinASecondQuits(){
		Start ();
		Run ("key escape", "wait 1.2", "key escape");
		// The 1.2 s wait lets the back window lapse, so the second escape only toasts again (two
		// toasts, no quit). A third escape 0.5 s later falls inside the window and quits.
		Assert.Equal (2, Log.Split ("Toast: Press back button again to quit the game").Length - 1);
		Assert.False (host.quit);
		Run ("wait 0.5", "key escape");
		Assert.Contains ("Application.Quit", Log);
		Assert.True (host.quit);
	}

	[Fact]
	public void OptionsThenHomeEndTheRoundAndPlayStartsANewOne(){
		Start ();
		// During the tutorial, escape ends the tutorial animation without opening the options
		// panel.
		Run ("click OnPlayButton", "wait 1.5", "key escape", "wait 0.5");
		Assert.Null (GameObject.Find ("TutorialAnimation"));
		Assert.False (Host.Visible (GameObject.Find ("OptionPanel").transform));

		PastTutorial ();
		Start ();
		Run ("click OnPlayButton", "wait 1.2");
		Stretch (0);
		Run ("key escape", "wait 0.5");
		// In a running round, the first escape opens options and the second ends the round and
		// returns to the menu. Home from options does the same, and the next Play starts again
		// from score 0.
		Assert.True (Host.Visible (GameObject.Find ("OptionPanel").transform));
		Run ("key escape", "wait 0.5");
		Assert.NotNull (GameObject.Find ("*Menu"));
		Assert.Null (GameObject.Find ("*Game"));
		Run ("click OnPlayButton", "wait 1.2", "click OnOpenOptionPanel", "wait 0.5", "click OnBackToHome", "wait 0.5");
		Assert.NotNull (GameObject.Find ("*Menu"));
		Run ("click OnPlayButton", "wait 1.2");
		Assert.Equal ("0", Text ("ScoreText"));
		Stretch (0);
		Assert.Equal ("5", Text ("ScoreText"));
		Assert.Equal (3, GameDataManager.TotalPlayTime);
	}

	[Fact]
	public void MuteTogglesItsKeptFlagSpritesAndLevel(){
		Start ();
		// MusicLevel is 0 when unmuted and 1 when muted. The muted flag survives Start, which also
		// reapplies the level.
		Assert.Equal (0, FMODUnity.RuntimeManager.parameters ["MusicLevel"]);
		Run ("click SwitchMuteButton");
		Assert.True (GameDataManager.IsAudioMute);
		Assert.Equal ("SoundOff", GameObject.Find ("SwitchMuteButton").GetComponent<Image> ().sprite.name);
		Start ();
		Assert.True (GameDataManager.IsAudioMute);
		Assert.Equal (1, FMODUnity.RuntimeManager.parameters ["MusicLevel"]);
		Run ("click SwitchMuteButton");
		Assert.False (GameDataManager.IsAudioMute);
		Assert.Equal ("SoundOn", GameObject.Find ("SwitchMuteButton").GetComponent<Image> ().sprite.name);
		Assert.Equal (0, FMODUnity.RuntimeManager.parameters ["MusicLevel"]);
	}

	[Fact]
	public void NotificationsScheduleOnlyWhileOnAndTurningOffCancels(){
		Start ();
		// A notification is scheduled while notifications are on, and Clear empties the list.
		// Turning the switch off cancels pending ones and blocks new ones, and the off sprite
		// survives a restart.
		NotificationManager.RegistLocalNotification ("Come back", "A new shape waits", TimeSpan.FromHours (24));
		Assert.Equal ("Come back", CM_LocalNotificationController.scheduled [0]);
		NotificationManager.ClearLocalNotification ();
		Assert.Empty (CM_LocalNotificationController.scheduled);

		NotificationManager.RegistLocalNotification ("Come back", "A new shape waits", TimeSpan.FromHours (24));
		Run ("click SwitchNotificationButton");
		Assert.False (GameDataManager.IsNotificationOn);
		Assert.Empty (CM_LocalNotificationController.scheduled);
		Assert.Equal ("NotificationOff", GameObject.Find ("SwitchNotificationButton").GetComponent<Image> ().sprite.name);
		NotificationManager.RegistLocalNotification ("Come back", "A new shape waits", TimeSpan.FromHours (24));
		Assert.Empty (CM_LocalNotificationController.scheduled);
		Start ();
		Assert.Equal ("NotificationOff", GameObject.Find ("SwitchNotificationButton").GetComponent<Image> ().sprite.name);
	}
}
