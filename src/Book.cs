/*
 * Data for one book entry; Load_SetBundle passes its product, event and banner lists to the
 * matching components.
 */
using UnityEngine;
using System.Collections.Generic;

public class Book
{
	public string year;
	public string name;
	public string sku;
	public int totalPages;
	public string folder;
	public string description;
	public string type;
	public string cover_url;
	/// <summary>
	/// Always starts with five empty slots.
	/// </summary>
	public string[] preview_url = new string[5];
	public string download_url;
	public int download_version;
	public List<Item> product_list = new List<Item>();
	public List<EventItem> event_list = new List<EventItem>();
	public List<Item> banner_list = new List<Item>();

}
public class EventItem
{
	public int page;
	public string type;
	public string link;
}
