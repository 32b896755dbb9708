/*
 * Covers side features reached from the menu and the game over screen: credits links, the language
 * switch, sharing, permission callbacks, the cloud save on leaving game over, and the data switch.
 * PlayToGameOver plays one round to a miss and asserts game over, and tests that need a finished
 * game start from it. Results are read from the log text, static fields on platform classes and
 * saved data.
 */
using System.Text.RegularExpressions;
using GooglePlayGames;
using PelteVex;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ExtrasTests : GameTest {

	void PlayToGameOver(){
		Run ("click OnPlayButton", "wait 1.2");
		Stretch (-0.3f, 3);
		Assert.NotNull (GameObject.Find ("*GameOver"));
	}

	[Fact]
	public void CreditsOpenTheWebAndMailAddressesAndReturnToTheMenu(){
		Start ();
		Run ("click SwitchUITo Credits", "wait 0.5");
		Assert.Equal ((int)GameController.MusicState.CREDITS, FMODUnity.RuntimeManager.parameters ["State"]);
		Run ("click OnURL", "click OnEmail");
		// Both OpenURL lines must appear in click order, each ending in a newline.
		Assert.Contains ("Application.OpenURL: https://www.example.com\nApplication.OpenURL: mailto:support@example.com\n", Log);
		Run ("key escape", "wait 0.5");
		Assert.NotNull (GameObject.Find ("*Menu"));
	}

	[Fact]
	public void ALanguageChangeIsSeenInTheRatingsAndTheGameOverWords(){
		PastTutorial ();
		Start ();
		// The language is changed on its own screen and escape goes back to the menu. The next
		// round's rating text and the game over heading then come out in Spanish, and host.Wait(6)
		// lets the perfect round finish before the miss.
		Run ("click SwitchUITo Language", "wait 0.5", "click SetLanguage Spanish", "key escape", "wait 0.5");
		Assert.Equal ("Spanish", I2.Loc.LocalizationManager.CurrentLanguage);
		Assert.NotNull (GameObject.Find ("*Menu"));
		Run ("click OnPlayButton", "wait 1.2");
		Stretch (0, 0);
		Assert.True (WaitUntil (() => Text ("AddText") == "Perfecto + 5", 3));
		host.Wait (6);
		Stretch (-0.3f, 0);
		Assert.True (WaitUntil (() => Get<UIJuicyText> (Game, "noGameOverText").textComponent.text == "¡Nuevo récord!", 3));
	}

	[Fact]
	public void SharesHandOnTheGifAndSucceededSocialSharesEndInAToast(){
		PastTutorial ();
		Start ();
		PlayToGameOver ();
		Run ("click ShareNative");
		Assert.Contains ("Native share (GIF): " + RecorderManager.gifFilePath + " \"Close Line\" #CloseLine", Log);
		Run ("click ShareFacebook", "click ShareTwitter");
		// The pattern needs a frame count of at least 1 with no leading zero. The success toast
		// must sit directly after the first social share and before the second share's line.
		Assert.Matches ("Share to Facebook: [1-9][0-9]* frames, #CloseLine\nToast: Share Succuss\nShare to Twitter", Log);
		Assert.False (UILoadingBlock.isShowing);

		// With no network, the toast count stays at the two from the earlier shares, so the
		// offline share adds no success toast. The loading block is still left closed.
		Application.internetReachability = NetworkReachability.NotReachable;
		Run ("click ShareFacebook");
		Assert.Equal (2, Regex.Matches (Log, "Toast: Share Succuss").Count);
		Assert.False (UILoadingBlock.isShowing);
	}

	[Fact]
	public void PermissionAnswersAreKeptAndDenialsCloseTheLoadingBlock(){
		Start ();
		// An allow answer is stored at once. A plain deny closes the loading block and asks the
		// player to accept. Deny-and-never-ask also closes the block but adds no second toast
		// (Single). Its Never state is still there after a restart.
		Run ("send CM_CallBack_Receiver OnAllow photo");
		Assert.Equal (CM_CallBack_Receiver.PermissionCheckState.Allow, CM_CallBack_Receiver.PhotoPermissionState);
		UILoadingBlock.OpenLoadingBlock ();
		Run ("send CM_CallBack_Receiver OnDeny photo");
		Assert.False (UILoadingBlock.isShowing);
		Assert.Contains ("Toast: Please accept the permission to use the sharing feature.", Log);
		UILoadingBlock.OpenLoadingBlock ();
		Run ("wait 0.5", "send CM_CallBack_Receiver OnDenyAndNeverAskAgain photo");
		Assert.False (UILoadingBlock.isShowing);
		Start ();
		Assert.Equal (CM_CallBack_Receiver.PermissionCheckState.Never, CM_CallBack_Receiver.PhotoPermissionState);
		Assert.Single (Log.Split ("Toast:"), s => s.Contains ("Please accept"));
	}

	[Fact]
	public void LeavingGameOverSavesASnapshotToTheCloud(){
		PastTutorial ();
		Start ();
		PlayToGameOver ();
		// Nothing is saved while the game over screen is open. Leaving it with escape writes the
		// PlayerData snapshot, whose values are the string forms of the saved fields; the play
		// counter reads 4 here.
		Assert.Empty (PlayGamesPlatform.Instance.savedGames);
		Run ("key escape", "wait 0.5");
		var snapshot = PlayerDataSnapshot.GetPlayerSnapshotFromByteArray (PlayGamesPlatform.Instance.savedGames ["PlayerData"]);
		Assert.Equal (GameDataManager.LastSaveDate.ToString (), snapshot.GetData ("LastSaveDate"));
		Assert.Equal (GameDataManager.Total_Play_Duration.ToString (), snapshot.GetData ("TotalPlayDuration"));
		Assert.Equal ("4", snapshot.GetData ("TotalPlayTime"));
	}

	[Fact]
	public void TheDataSwitchAddsCurrencyThenWipesEverythingAndReloads(){
		Start ();
		UnityPurchasing.AnswerPaidForTesting (true);
		IAPController.Instance.BuyProductID ("remove_ads");
		// The switch alternates. The first click grants 9999999 currency and keeps VIP. The second
		// wipes all data, VIP included, and reloads the menu. The third grants currency again.
		// Restoring purchases straight after the wipe leaves VIP false here.
		Run ("click SwitchDelete", "wait 0.5");
		Assert.Equal ("9999999", Text ("CurrencyText"));
		Assert.True (GameDataManager.isVIP);
		Run ("click SwitchDelete", "wait 0.5");
		Assert.NotNull (GameObject.Find ("*Menu"));
		Assert.Equal ("0", Text ("CurrencyText"));
		Assert.False (GameDataManager.isVIP);
		IAPController.Instance.RestorePurchases ();
		Assert.False (GameDataManager.isVIP);
		Run ("click SwitchDelete", "wait 0.5");
		Assert.Equal ("9999999", Text ("CurrencyText"));
	}
}
