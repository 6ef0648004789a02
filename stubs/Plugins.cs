// Stands in for the phone plug-ins: EtceteraAndroid's native alerts and local notifications, FingerGestures' pinch, and SimpleJSON.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class EtceteraAndroid
{
	public static event Action<string> alertButtonClickedEvent;
	// Alerts showing: title, message, then the buttons.
	public static List<string[]> Alerts = new List<string[]>();
	public static List<string> Notifications = new List<string>();

	public static void showAlert(string title, string message, string positiveButton)
	{
		showAlert(title, message, positiveButton, null);
	}

	public static void showAlert(string title, string message, string positiveButton, string negativeButton)
	{
		string[] alert = negativeButton == null ? new[] { title, message, positiveButton } : new[] { title, message, positiveButton, negativeButton };
		Alerts.Add(alert);
		Debug.Log("Alert: " + string.Join(" | ", alert));
	}

	// The user presses a button of the latest alert that has it.
	public static bool Answer(string button)
	{
		string[] alert = Alerts.FindLast(a => Array.IndexOf(a, button, 2) >= 0);
		if (alert == null)
		{
			return false;
		}
		Alerts.Remove(alert);
		if (alertButtonClickedEvent != null)
		{
			alertButtonClickedEvent(button);
		}
		return true;
	}

	public static void cancelAllNotifications()
	{
		Notifications.Clear();
		Debug.Log("Notifications cancelled");
	}

	public static void scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData, int requestCode)
	{
		Notifications.Add(subtitle + " in " + secondsFromNow + "s");
		Debug.Log("Notification scheduled: " + title + ": " + subtitle + " in " + secondsFromNow + "s");
	}
}

public class PinchGesture
{
	public float Delta;
}

namespace SimpleJSON
{
}
