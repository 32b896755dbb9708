/*
 * Schedules a local notification under the fixed id 0, which ClearLocalNotification cancels.
 * Nothing is scheduled while notifications are off, and the flag only records that RegistService
 * ran.
 */
using UnityEngine;

using System;

using PelteVex;

public class NotificationManager {

	public static bool isRegisted = false;

	public static void RegistLocalNotification(string title, string content, TimeSpan timeSpan){
		if(!GameDataManager.IsNotificationOn) return;

		if(!isRegisted) RegistService();
		CM_LocalNotificationController.SendNotification (0, timeSpan, title, content, new Color32 (255, 68, 68, 255), true, true, true, string.Empty, null, "default");
	}

	public static void ClearLocalNotification(){
		CM_LocalNotificationController.CancelNotification (0);
	}

	public static void RegistService(){
		isRegisted = true;
	}
}
