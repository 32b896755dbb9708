using System;
using UnityEngine;
using GooglePlayGames;
using PelteVex;

/// <summary>
/// The player's kept data, stored through GameDataBridge.
/// </summary>
public static class GameDataManager {

	const string PP_Currency = "Currency";
	const string PP_TopScore = "TopScore";
	const string PP_LastGameScore = "LastGameScore";
	const string PP_LastGameCurrencyEarns = "LastGameCurrencyEarns";
	const string PP_TotalPlayTime = "TotalPlayTime";
	const string PP_TotalPlayRound = "TotalPlayRound";
	const string PP_IsAudioMute = "IsAudioMute";
	const string PP_IsNotificationOn = "IsNotificationOn";
	const string PP_GameService = "GameService";
	const string PP_IsVIP = "IsVIP";
	const string PP_GiftTime = "GiftTime";
	const string PP_LastSkinID = "LastSkinID";
	const string PP_UsedSkins = "UsedSkins";
	const string PP_EverRevived = "EverRevived";
	const string PP_Exactly3InARow = "Exactly3InARow";
	const string PP_OKRounds = "OKRounds";
	const string PP_PlayedShapes = "PlayedShapes";
	const string PP_LastSaveDate = "LastSaveDate";
	const string PP_TotalPlayDuration = "TotalPlayDuration";

	const string cloudSaveName = "PlayerData";

	/// <summary>
	/// The keys a cloud snapshot carries. IsVIP stays out: only a purchase sets it.
	/// </summary>
	public static readonly string[] keptKeys = {
		PP_Currency, PP_TopScore, PP_LastGameScore, PP_LastGameCurrencyEarns, PP_TotalPlayTime, PP_TotalPlayRound,
		PP_IsAudioMute, PP_IsNotificationOn, PP_GameService, PP_GiftTime, PP_LastSkinID, PP_UsedSkins,
		PP_EverRevived, PP_Exactly3InARow, PP_OKRounds, PP_PlayedShapes, PP_LastSaveDate, PP_TotalPlayDuration
	};

	public static int CURRENCY { get { return GameDataBridge.GetInt (PP_Currency, 0); } }

	public static void AddCurrency(int amount){
		GameDataBridge.SetInt (PP_Currency, CURRENCY + amount);
	}

	public static int TopScore { get { return GameDataBridge.GetInt (PP_TopScore, 0); } }

	/// <summary>
	/// Keeps the higher of the stored and the given score.
	/// </summary>
	public static void SetTopScore(int score){
		if (score > TopScore) {
			GameDataBridge.SetInt (PP_TopScore, score);
		}
	}

	public static int LastGameScore { get { return GameDataBridge.GetInt (PP_LastGameScore, 0); } }

	public static void SetLastGameScore(int score){
		GameDataBridge.SetInt (PP_LastGameScore, score);
	}

	public static int LastGameCurrencyEarns { get { return GameDataBridge.GetInt (PP_LastGameCurrencyEarns, 0); } }

	public static void SetLastGameCurrencyEarns(int earns){
		GameDataBridge.SetInt (PP_LastGameCurrencyEarns, earns);
	}

	public static void ClearGameCacheData(){
		SetLastGameScore (0);
		SetLastGameCurrencyEarns (0);
	}

	/// <summary>
	/// The number of games played.
	/// </summary>
	public static int TotalPlayTime { get { return GameDataBridge.GetInt (PP_TotalPlayTime, 0); } }

	public static void IncreasePlayTime(){
		GameDataBridge.SetInt (PP_TotalPlayTime, TotalPlayTime + 1);
	}

	public static void IncreasePlayRound(){
		GameDataBridge.SetInt (PP_TotalPlayRound, GameDataBridge.GetInt (PP_TotalPlayRound, 0) + 1);
	}

	public static bool IsAudioMute {
		get { return GameDataBridge.GetBool (PP_IsAudioMute, false); }
		set { GameDataBridge.SetBool (PP_IsAudioMute, value); }
	}

	public static bool IsNotificationOn {
		get { return GameDataBridge.GetBool (PP_IsNotificationOn, true); }
		set { GameDataBridge.SetBool (PP_IsNotificationOn, value); }
	}

	/// <summary>
	/// Whether the game signs in to its game service at start.
	/// </summary>
	public static bool GAMESERVICE {
		get { return GameDataBridge.GetBool (PP_GameService, true); }
		set { GameDataBridge.SetBool (PP_GameService, value); }
	}

	/// <summary>
	/// Set only by IAPController, on the purchase of "remove_ads".
	/// </summary>
	public static bool isVIP {
		get { return GameDataBridge.GetBool (PP_IsVIP, false); }
		internal set { GameDataBridge.SetBool (PP_IsVIP, value); }
	}

	/// <summary>
	/// The tutorial lasts until more than 2 games are played, a score is made and 100 currency is
	/// collected.
	/// </summary>
	public static bool isShowTutorial { get { return TotalPlayTime <= 2 || TopScore <= 0 || CURRENCY < 100; } }

	public static bool IsGiftInCoolDown(){
		DateTime giftTime;
		return DateTime.TryParse (GameDataBridge.GetString (PP_GiftTime, string.Empty), out giftTime) && giftTime > DateTime.Now;
	}

	public static void SetSkinIsUsed(int skinID){
		AddToList (PP_UsedSkins, skinID.ToString ());
	}

	public static int GetLastSkinID(){
		return GameDataBridge.GetInt (PP_LastSkinID, 0);
	}

	public static void RegistEverRevived(){
		GameDataBridge.SetBool (PP_EverRevived, true);
	}

	public static void RegistExactly_3Times_In_A_Row(){
		GameDataBridge.SetBool (PP_Exactly3InARow, true);
	}

	public static void RegistOKRound(){
		GameDataBridge.SetInt (PP_OKRounds, GameDataBridge.GetInt (PP_OKRounds, 0) + 1);
	}

	public static void RegistShapePlayed(string shapeName){
		AddToList (PP_PlayedShapes, shapeName);
	}

	/// <summary>
	/// Comma-separated lists keep each item once.
	/// </summary>
	static void AddToList(string key, string item){
		var list = GameDataBridge.GetString (key, string.Empty);
		if (Array.IndexOf (list.Split (','), item) < 0) {
			GameDataBridge.SetString (key, list == string.Empty ? item : list + "," + item);
		}
	}

	public static DateTime LastSaveDate {
		get {
			DateTime date;
			return DateTime.TryParse (GameDataBridge.GetString (PP_LastSaveDate, string.Empty), out date) ? date : DateTime.MinValue;
		}
	}

	public static TimeSpan Total_Play_Duration {
		get {
			TimeSpan duration;
			return TimeSpan.TryParse (GameDataBridge.GetString (PP_TotalPlayDuration, string.Empty), out duration) ? duration : TimeSpan.Zero;
		}
	}

	/// <summary>
	/// When signed in: adds the time played since the app opened or the last save, stamps the save
	/// date and writes a snapshot of the kept data to the saved game.
	/// </summary>
	public static void SaveToCloud(){
		if (!Social.localUser.authenticated) {
			return;
		}
		var now = DateTime.Now;
		var since = LastSaveDate > GameController.openAppTime ? LastSaveDate : GameController.openAppTime;
		GameDataBridge.SetString (PP_TotalPlayDuration, (Total_Play_Duration + (now - since)).ToString ());
		GameDataBridge.SetString (PP_LastSaveDate, now.ToString ());
		PlayGamesPlatform.Instance.CommitUpdate (cloudSaveName, PlayerDataSnapshot.GetPlayerSnapshotFromPlayerpref ().ToByteArray ());
	}
}
