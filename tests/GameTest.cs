using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GooglePlayGames;
using PelteVex;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from wiped data, an unpaid store, a signed-out player, English and a network,
/// and reads what the game printed.
/// </summary>
public abstract class GameTest : IDisposable {

	readonly TextWriter console = Console.Out;
	readonly StringWriter log = new StringWriter ();
	protected Host host;

	protected GameTest(){
		Console.SetOut (log);
		EngineLoop.Reset ();
		GameDataBridge.DeleteAll ();
		UnityPurchasing.AnswerPaidForTesting (false);
		UnityPurchasing.ClearTransactionLog ();
		PlayGamesPlatform.Instance.SignOut ();
		PlayGamesPlatform.Instance.savedGames.Clear ();
		PlayGamesPlatform.signInFails = false;
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		I2.Loc.LocalizationManager.CurrentLanguage = "English";
		GameOverUIPanel.lastRateUsTime = DateTime.Now;
	}

	public void Dispose(){
		Console.SetOut (console);
	}

	protected string Log { get { return log.ToString (); } }

	protected void Start(){
		host = new Host ();
	}

	protected void Run(params string[] lines){
		foreach (var line in lines) {
			host.Run (line);
		}
	}

	/// <summary>
	/// Past the tutorial: three games played, a top score and 100 currency.
	/// </summary>
	protected static void PastTutorial(){
		GameDataManager.AddCurrency (100);
		GameDataManager.SetTopScore (1);
		for (int i = 0; i < 3; i++) {
			GameDataManager.IncreasePlayTime ();
		}
	}

	protected static T Get<T>(object target, string member){
		var flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
		var field = target.GetType ().GetField (member, flags);
		return (T)(field != null ? field.GetValue (target) : target.GetType ().GetProperty (member, flags).GetValue (target));
	}

	protected static GamePlayManager Game { get { return UIManager.instance.allUIPanelControllers.OfType<GamePlayManager> ().Single (); } }

	/// <summary>
	/// Steps frames until the condition holds, for at most the given seconds.
	/// </summary>
	protected static bool WaitUntil(Func<bool> condition, float seconds){
		for (int frame = 0; frame < seconds * 60 && !condition (); frame++) {
			EngineLoop.Step ();
		}
		return condition ();
	}

	/// <summary>
	/// Holds the press so the line falls short of the target by the given share of it (negative:
	/// overshoots), then waits for the result.
	/// </summary>
	protected void Stretch(float shortBy, float wait = 8){
		float length = Get<float> (Game, "puzzleLineLength"), max = Get<float> (Game, "maxLength");
		int frames = Mathf.RoundToInt ((1 - shortBy) * length * 120 / max);
		host.Run ("press");
		for (int i = 1; i < frames; i++) {
			EngineLoop.Step ();
		}
		host.Run ("release");
		host.Wait (wait);
	}

	protected static string Text(string name){
		return GameObject.Find (name)?.GetComponent<UnityEngine.UI.Text> ().text;
	}
}
