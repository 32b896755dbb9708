// Stand-in for PelteVex, the maker's native plugin library (a device): toasts and shares are printed,
// local notifications are kept by id, and GameDataBridge keeps the game's data in a file under
// Application.persistentDataPath, as the engine's prefs do.
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

namespace PelteVex
{
	public static class CM_APIController
	{
		public enum ShareType { GIF }
		public static void ShowToastMessage(string message) { Debug.Log("Toast: " + message); }
		public static void Share(string path, string title, string text, ShareType type) { Debug.Log("Native share (" + type + "): " + path + " \"" + title + "\" " + text); }
	}

	public static class CM_LocalNotificationController
	{
		public static string smallIcon;
		public static readonly Dictionary<int, string> scheduled = new Dictionary<int, string>();

		public static void SendNotification(int id, TimeSpan delay, string title, string message, Color32 color, bool sound, bool vibrate, bool lights, string bigIcon, string soundName, string channel)
		{
			scheduled[id] = title;
			Debug.Log("Notification " + id + " in " + delay + ": " + title);
		}

		public static void CancelNotification(int id)
		{
			scheduled.Remove(id);
			Debug.Log("Notification " + id + " cancelled");
		}
	}

	public static class GameDataBridge
	{
		static Dictionary<string, string> data;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "GameDataBridge.json"); } }

		static Dictionary<string, string> Data
		{
			get
			{
				if (data == null) data = File.Exists(FilePath) ? JsonMapper.ToObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
				return data;
			}
		}

		public static int GetInt(string key, int defaultValue) { return int.TryParse(GetString(key, null), out var value) ? value : defaultValue; }
		public static void SetInt(string key, int value) { SetString(key, value.ToString()); }
		public static bool GetBool(string key, bool defaultValue) { return GetInt(key, defaultValue ? 1 : 0) != 0; }
		public static void SetBool(string key, bool value) { SetInt(key, value ? 1 : 0); }
		public static string GetString(string key, string defaultValue) { return Data.TryGetValue(key, out var value) ? value : defaultValue; }

		public static void SetString(string key, string value)
		{
			Data[key] = value;
			Save();
		}

		public static void DeleteAll()
		{
			Data.Clear();
			Save();
		}

		static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonMapper.ToJson(data));
		}
	}
}
