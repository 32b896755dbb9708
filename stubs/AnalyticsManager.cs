// Stand-in for the analytics service (AnalyticsManager): keeps each event's data set and prints it
// when sent.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AnalyticsManager
{
	public static readonly Dictionary<string, Dictionary<string, object>> dataSets = new Dictionary<string, Dictionary<string, object>>();

	public static void Init() { }
	public static void StartNewDataSet(string eventName) { dataSets[eventName] = new Dictionary<string, object>(); }
	public static void AddIntData(string eventName, string key, int value) { dataSets[eventName][key] = value; }
	public static void AddStringData(string eventName, string key, string value) { dataSets[eventName][key] = value; }
	public static void Send(string eventName) { Debug.Log("Analytics: " + eventName + " " + string.Join(", ", dataSets[eventName].Select(p => p.Key + "=" + p.Value))); }
}
