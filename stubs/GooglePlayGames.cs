// Stand-in for Google Play Games (GooglePlayGames), a sign-in service: sign-in, the leaderboard UI and
// the saved game, each reported through Debug.Log. Sign-in succeeds unless a test sets signInFails.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
	public enum Gravity { BOTTOM }
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform, ILocalUser
	{
		public static readonly PlayGamesPlatform Instance = new PlayGamesPlatform();
		public static bool signInFails;
		public readonly Dictionary<string, byte[]> savedGames = new Dictionary<string, byte[]>();
		public bool authenticated { get; private set; }
		public ILocalUser localUser { get { return this; } }

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public void Authenticate(Action<bool> callback)
		{
			authenticated = !signInFails;
			Debug.Log("Play Games: sign-in " + (authenticated ? "succeeded" : "failed"));
			callback(authenticated);
		}

		public void SignOut() { authenticated = false; }

		public void SetGravityForPopups(Gravity gravity) { Debug.Log("Play Games: pop-ups at " + gravity); }

		public void ShowLeaderboardUI() { Debug.Log("Play Games: leaderboard shown"); }

		public void CommitUpdate(string fileName, byte[] data)
		{
			savedGames[fileName] = data;
			Debug.Log("Play Games: saved game '" + fileName + "' written, " + data.Length + " bytes");
		}
	}
}
