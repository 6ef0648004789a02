using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shows the event button on an event's page (counting from 1); a tap opens the event's link.
/// </summary>
public class EventHandler : MonoBehaviour
{
	public ZoomHandler zoomhandler;
	public GameObject EventButton;
	private List<EventItem> events = new List<EventItem>();
	private EventItem current;

	public void SetValue(List<EventItem> list)
	{
		events = list;
	}

	void Update()
	{
		current = events.Find(e => e.page - 1 == zoomhandler.PageNumber);
		EventButton.SetActive(current != null);
	}

	public void OpenEvent()
	{
		Debug.Log("Event " + current.type);
		Application.OpenURL(current.link);
	}
}
