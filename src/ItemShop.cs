/*
 * Drives one shop entry in the menu: it shows the book's title and cover and wires its cover and
 * purchase buttons. Start finds the shared ScriptsManager and IAP components on the object tagged
 * ScriptsManager and looks up child widgets by name. It takes the book's key from the name of the
 * purchase button's parent, which is this object itself. SetBookCover uses the manager that Start
 * sets, so it must run after Start. It puts the first downloaded texture for each book into the
 * manager's shared CachedCover dictionary and always displays the cached one.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using SimpleJSON;

public class ItemShop : MonoBehaviour {

	public UITexture Cover;
	public UILabel title;
	private ScriptsManager sm;
	private IAP iap;
	private WWW www;
	private UIButton Button;
	private UIButton PurchaseButton;
	private TweenColor tween;

	public Book data;

	public IEnumerator SetBookCover(string bookname, string path)
	{
		WWW www = new WWW(path);
		yield return www;

		// The title is set before the error check, so it appears even when the image download
		// fails.
		title.text = sm.Data[bookname].name;

		// On error an alert is shown and the cover is left unchanged, with nothing added to the
		// cache.
		if(www.error!=null)
		{
			Debug.Log("Path:"+path);
			Debug.Log("SetCover: "+www.error);
			EtceteraAndroid.showAlert("Error",www.error,"Try refresh the page");
			www.Dispose();

			yield break;
		}

		// The size given here is only a starting size, because LoadImageIntoTexture resizes the
		// texture to match the downloaded image.
		Texture2D tex = new Texture2D(350,495,TextureFormat.RGB24,false);
		www.LoadImageIntoTexture(tex); // put the downloaded image into texture

		// Only the first texture for each book is cached. A later duplicate is destroyed to free
		// its memory, and the entry then shows the cached texture.
		if(!sm.CachedCover.ContainsKey(bookname))
		{
			sm.CachedCover.Add(bookname,tex);
		}else
		{
			Destroy(tex);
		}
		
		www.Dispose();
		Cover.mainTexture = sm.CachedCover[bookname];

	}

	// Use this for initialization
	void Start () {
		sm = GameObject.FindWithTag("ScriptsManager").GetComponent<ScriptsManager>();
		iap = GameObject.FindWithTag("ScriptsManager").GetComponent<IAP>();

		Cover = transform.FindChild("Cover").GetComponent<UITexture>();

		title = transform.FindChild("Label").GetComponent<UILabel>();
		Button = transform.FindChild("Cover").GetComponent<UIButton>();
		tween = transform.FindChild("Loading").GetComponent<TweenColor>();

		// EventDelegate.Set replaces any handlers already on the button, so clicking the cover
		// only notifies the manager.
		EventDelegate.Set(this.Button.onClick,()=>{
			sm.ItemShopPressed();
		});

		PurchaseButton = transform.FindChild("PurchaseButton").GetComponent<UIButton>();

		string BookNameFromHierachy = PurchaseButton.transform.parent.name;

		Debug.Log("Bookname: "+BookNameFromHierachy);
		Debug.Log("Type: "+ sm.Data[BookNameFromHierachy].type);

		// Any type other than "paid" gets the free sprite, but the click handler below acts only
		// on "paid" or "free".
		if(sm.Data[BookNameFromHierachy].type == "paid")
		{
			PurchaseButton.GetComponent<UISprite>().spriteName = "GM-Bottom-Buy-Button-1";

		}else
		{
			PurchaseButton.GetComponent<UISprite>().spriteName = "GM-Free-Button";
		}

		EventDelegate.Set(PurchaseButton.onClick,()=>{
			// The key is read again at click time rather than reused from Start.
			BookNameFromHierachy = PurchaseButton.transform.parent.name;
			if(sm.Data[BookNameFromHierachy].type == "paid")
			{
				string sku = sm.Data[PurchaseButton.transform.parent.name].sku;
				iap.Purchase(sku);
				Debug.Log("Purchase "+sku);
				// CurrentBook is stored as soon as the purchase call is made, not when the
				// purchase succeeds.
				PlayerPrefs.SetString("CurrentBook", BookNameFromHierachy);

			}else if(sm.Data[BookNameFromHierachy].type == "free")
			{	
				PlayerPrefs.SetString("CurrentBook", BookNameFromHierachy);
				Debug.Log("Free Download!"+BookNameFromHierachy);
				// A free book is added to Inventory and given an inventory entry only the first
				// time, but its download starts on every click.
				if(!sm.Inventory.Contains(BookNameFromHierachy))
				{
					sm.Inventory.Add(BookNameFromHierachy);
					sm.CreateInventoryItem(BookNameFromHierachy);
				}else{

					Debug.Log("Book exists in Inventory");
				}
				// add item to inventory and download
				sm.StartDownload(BookNameFromHierachy);

			}
		});

	}

	/// <summary>
	/// Sets the first UILabel found among the children to the book's name, then runs the loading
	/// tween.
	/// </summary>
	public void CheckCacheOrDownload(Book data)
	{
		GetComponentInChildren<UILabel>().text = data.name;
		StartCoroutine(DownloadBundle(data));
	}

	/// <summary>
	/// Enables the loading colour tween, waits one frame, then disables it again.
	/// </summary>
	IEnumerator DownloadBundle(Book data)
	{
		tween = transform.FindChild("Loading").GetComponent<TweenColor>();
		tween.enabled = true;
		yield return 0;
		tween.enabled = false;
	}
}
