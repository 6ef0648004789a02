using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Hands the first banner to the reader's Banner; an issue without one hides it.
/// </summary>
public class Banner_ads : MonoBehaviour
{
	public Banner banner;

	public void SetValue(List<Item> list)
	{
		banner.gameObject.SetActive(list.Count > 0);
		if (list.Count > 0)
		{
			banner.SetAds(list[0].link, list[0].image);
		}
	}
}
