/*
 * Each frame it shows the cached cover of the book stored as LatestIssue. On click it opens the
 * collection if that book is in the inventory, and otherwise the preview shop.
 */
using UnityEngine;

public class MenuPreviewHandler : MonoBehaviour {
	public ScriptsManager manager;
	public UITexture tex;

	// Update is called once per frame
	void Update () {
		if(manager.CachedCover.Count > 0 && PlayerPrefs.GetString("LatestIssue")!= null)
		{	
			if(manager.CachedCover.ContainsKey(PlayerPrefs.GetString("LatestIssue")))
			{
				tex.mainTexture = manager.CachedCover[PlayerPrefs.GetString("LatestIssue")];
			}
			
		}
	}

	void OnClick()
	{	
		if(manager.Inventory.Count >0 && manager.Inventory.Contains(PlayerPrefs.GetString("LatestIssue")))
		{
			manager.CollectionButtonPressed();
		}else{
			manager.PreviewShopPressed();
		}
	}
}
