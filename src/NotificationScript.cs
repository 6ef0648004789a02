/*
 * Cancels every pending Android notification on Awake, then on Start runs a coroutine that
 * downloads an XML document, reads a message and a year, month, day, hour and minute from it, and
 * stores the result in the static FireDate. That time goes to the DateTime overload of
 * NotificationMessage, which schedules one local notification for it. Because Awake runs before
 * Start, old notifications are cleared before the new one is scheduled.
 */
using System;
using System.Collections;
using System.Xml;
using UnityEngine;

public class NotificationScript : MonoBehaviour
{
	public static DateTime FireDate;
	
	private string url = "http://cdn.example/notices/Notify.xml";
    
    private void Awake()
    {
		CleanNotification();
    }
    
	// Use this for initialization
	void Start ()
	{
		SetNotification();
	}
	
	IEnumerator AccessServer()
	{
		//Load page's content
		WWW www = new WWW(url);
		
		// Wait for download to complete
		yield return www;

		// Create an XmlDocument for outside XML file
		XmlDocument xmlDoc = new XmlDocument();
		// With no resolver, the parser fetches no external resources the document references.
		xmlDoc.XmlResolver = null;
				
		// Loads an XML document from a string containing.
		xmlDoc.LoadXml(www.text);
		
		// Returns the first child node with the specified names.
		string sNotify = xmlDoc.SelectSingleNode("/books/noti_content").InnerText;
		
		int iYr = Int32.Parse(xmlDoc.SelectSingleNode("/books/noti_year").InnerText);
		int iMth = Int32.Parse(xmlDoc.SelectSingleNode("/books/noti_month").InnerText);
		int iDay = Int32.Parse(xmlDoc.SelectSingleNode("/books/noti_day").InnerText);
		int iHr = Int32.Parse(xmlDoc.SelectSingleNode("/books/noti_hour").InnerText);
		int iMin = Int32.Parse(xmlDoc.SelectSingleNode("/books/noti_min").InnerText);
		
		// Seconds are fixed at zero, so hour 9 and minute 30 give 9:30:00 on the parsed day.
		FireDate = new DateTime(iYr, iMth, iDay, iHr, iMin, 0);
		NotificationMessage(sNotify, FireDate, false);
		
		Debug.Log("Fire Date: " + FireDate.ToLongDateString());
	}
	
	void CleanNotification()
	{
		EtceteraAndroid.cancelAllNotifications ();
	}
    
	public void SetNotification()
	{
		StartCoroutine(AccessServer());
	}
	
	/// <summary>
	/// Builds today's date at the given hour with minutes at zero, so hour 20 gives 20:00:00 today.
	/// An hour that has already passed today schedules nothing.
	/// </summary>
	public void NotificationMessage(string message, int hour, bool isRepeatDay)
	{
		int current_year = DateTime.Now.Year;
		int current_month = DateTime.Now.Month;
		int current_day = DateTime.Now.Day;
		
		DateTime NewDate = new DateTime(current_year, current_month, current_day, hour, 0, 0);
		
		NotificationMessage(message, NewDate, isRepeatDay);
	}
	
	public void NotificationMessage(string message, DateTime newDate, bool isRepeatDay)
	{
		if (newDate > DateTime.Now)
		{
			TimeSpan timeDifference = newDate.Subtract(DateTime.Now);
			Debug.Log("NewDate :" + Convert.ToInt32(timeDifference.TotalSeconds));
			
			// Convert.ToInt32 rounds the span to whole seconds, so a target 90.6 seconds away
			// becomes a delay of 91.
			int seconds = Convert.ToInt32(timeDifference.TotalSeconds);
			
			EtceteraAndroid.scheduleNotification (seconds, "漫画王", message, string.Empty, string.Empty, -1);
			
			Debug.Log("Not yet reach fire date, launch notification!");
		}
		else
			Debug.Log("Passed fire date, Last fire date: " + FireDate.ToLongDateString());
	}
}
