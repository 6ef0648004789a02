using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The app's side of the store's billing: which SKUs the user owns, and purchases. A purchase is
/// for the book in PlayerPrefs "CurrentBook", which is read when the store answers.
/// </summary>
public class IAP : MonoBehaviour
{
	public List<string> OwnedSKUs = new List<string>();

	public void InitializeSKU(string[] skus)
	{
		StoreBilling.QueryOwned(skus, delegate (List<string> owned)
		{
			OwnedSKUs = owned;
			Debug.Log("Owned SKUs: " + string.Join(", ", owned));
		});
	}

	public void Purchase(string sku)
	{
		StoreBilling.Purchase(sku, PurchaseFinished);
	}

	void PurchaseFinished(string sku, string error)
	{
		if (error != null)
		{
			Debug.Log("Purchase failed: " + sku + " " + error);
			return;
		}
		OwnedSKUs.Add(sku);
		ScriptsManager sm = GetComponent<ScriptsManager>();
		string book = PlayerPrefs.GetString("CurrentBook");
		PlayerPrefs.SetInt(book + "_Purchased", 1);
		if (!sm.Inventory.Contains(book))
		{
			sm.Inventory.Add(book);
			sm.CreateInventoryItem(book);
		}
		sm.StartDownload(book);
	}
}
