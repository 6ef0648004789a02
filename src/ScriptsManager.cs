/*
 * Builds the magazine app's main menu from an XML catalog fetched at startup, and drives the Home,
 * Shop, Collection and Help panels. Awake first lists books already saved in persistent storage,
 * then downloads the catalog; AccessServer fills Data keyed by book folder, creates one year tab
 * and shop container per year, and adds a shop item per book. Opening a preview fills the shared
 * preview window and starts a coroutine that appends five images to CachedPreview, which Update
 * copies into the cover and page slots as each arrives. Purchases go to the IAP component, and
 * downloads go to the matching Item_Inventory entry in CollectionGrid.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;
using System.Xml;
using System.IO;

public class ScriptsManager : MonoBehaviour
{
	public GameObject Reader_Root;
	public GameObject Menu_Root;
	public ABManager abManager;
	public GameObject ItemGrid;
	public UIGrid YearGrid;
	public UIGrid CollectionGrid;
	public UITexture ShopCover;
	public UITexture PreviewCover;
	public GameObject PreviewWindowGo;
	public GameObject AdsWindowGo;
	public UILabel PreviewTitle;
	public UILabel PreviewDescription;
	public UIButton PreviewFreeButton;
	public UIButton PreviewPurchaseButton;
	public UILabel ShopDescription;
	public GameObject Home;
	public GameObject Shop;
	public GameObject Collection;
	public GameObject Helps;
	/// <summary>
	/// Kept after parsing because CreateYearGrid compares each year with the first entry here to
	/// choose the tab that starts selected.
	/// </summary>
	XmlNodeList published_year;
	/// <summary>
	/// Says whether the preview images for lastBook are loaded; Refresh clears it so reopening the
	/// same book downloads again.
	/// </summary>
	bool firstDownload = false;
	/// <summary>
	/// Book whose previews are cached now; it stays empty until the first preview is opened.
	/// </summary>
	string lastBook = string.Empty;
	/// <summary>
	/// The outer five-image coroutine and the image download it is waiting on; both are stopped
	/// when a different book is previewed.
	/// </summary>
	IEnumerator previewRoutine;
	IEnumerator previewImageRoutine;
	public bool Downloading = false;
	public GameObject CloseDeleteButton;
	public GameObject PreviewImagesGO;
	public GameObject ItemContainerPrefab;
	public GameObject ItemShopPrefab;
	public GameObject YearPrefab;
	public UIToggle HomeToggle;
	public UIToggle ShopToggle;
	public UIToggle CollectionToggle;
	public UIToggle HelpToggle;
	public Texture2D ErrorImage;

	string serverUrl = "http://storage.example/gempakmagazine/Gempak.xml";
	public List<string> Titles = new List<string>();
	/// <summary>
	/// Folder names of books in the Collection; it is filled from .jpg files on disk and by free
	/// downloads, and Refresh keeps it.
	/// </summary>
	public List<string> Inventory = new List<string>();
	/// <summary>
	/// Catalog entries keyed by each book's folder name, which is also the GameObject name of its
	/// shop and inventory items.
	/// </summary>
	public Dictionary<string, Book> Data = new Dictionary<string, Book>();

	/// <summary>
	/// Filled in download order: index 0 is the cover and indexes 1 to 4 are pages; a failed
	/// download stores ErrorImage so later images keep their slot.
	/// </summary>
	public List<Texture2D> CachedPreview = new List<Texture2D>();
	public Dictionary<string, Texture2D> CachedCover = new Dictionary<string, Texture2D>();
	public UITexture[] Preview = new UITexture[4];

	void OnApplicationQuit()
	{
		// Frees unreferenced assets and stops downloads before destroying the cached preview
		// textures.
		Resources.UnloadUnusedAssets();
		GC.Collect();
		StopAllCoroutines();
		CleanCachePreview();
	}
	void Awake()
	{
		StartCoroutine(CheckInventory());
		StartCoroutine(AccessServer(serverUrl));
	}
	void OnEnable()
	{
		// The alert plugin raises one event for every alert, so the handler is subscribed only
		// while this component is enabled.
		EtceteraAndroid.alertButtonClickedEvent += AlertButtonClicked;
	}
	void OnDisable()
	{
		EtceteraAndroid.alertButtonClickedEvent -= AlertButtonClicked;
	}
	void AlertButtonClicked(string button)
	{
		// The label of the pressed button tells the alerts apart: "Quit" comes from the Escape
		// alert and "Remove" from RemoveContent.
		if (button == "Quit")
		{
			Application.Quit();
		}
		else if (button == "Remove")
		{
			DeleteButtonOpen();
		}
	}
	void LateUpdate()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			EtceteraAndroid.showAlert("System Message", "Quit GempakMagazine?", "Quit", "Cancel");
		}
		// Forces a garbage collection once every 30 frames.
		if (Time.frameCount % 30 == 0)
		{
			GC.Collect();
		}
	}
	void Update()
	{
		// Each count value matches one freshly appended image; for example, when the third image
		// arrives the count is 3 and CachedPreview[2] goes into Preview[1]. The assignment repeats
		// every frame while the count stays the same.
		if (CachedPreview.Count == 1)
		{
			PreviewCover.mainTexture = CachedPreview[0];
		}
		if (CachedPreview.Count == 2)
		{
			Preview[0].mainTexture = CachedPreview[1];
		}
		if (CachedPreview.Count == 3)
		{
			Preview[1].mainTexture = CachedPreview[2];
		}
		if (CachedPreview.Count == 4)
		{
			Preview[2].mainTexture = CachedPreview[3];
		}
		if (CachedPreview.Count == 5)
		{
			Preview[3].mainTexture = CachedPreview[4];
		}
	}
	public void RemoveContent()
	{
		// Shows the confirmation only; delete mode opens later, from AlertButtonClicked, when
		// "Remove" is chosen.
		EtceteraAndroid.showAlert("System Message", "You are going to remove book content in your storage, but it won't affect your purchased item.", "Remove", "Cancel");
	}
	public void Refresh()
	{
		// Tears down everything AccessServer built, including year tabs, shop items and cover
		// textures, then downloads the catalog again; Inventory and the collection entries are
		// kept.
		BetterList<Transform> gridChild = YearGrid.GetChildList();
		foreach (Transform child in gridChild)
		{
			YearGrid.RemoveChild(child);
			Destroy(child.gameObject);
		}
		TweenPosition[] shopItems = ItemGrid.transform.GetComponentsInChildren<TweenPosition>();
		foreach (TweenPosition child in shopItems)
		{
			Destroy(child.gameObject);
		}
		foreach (KeyValuePair<string, Texture2D> cover in CachedCover)
		{
			Destroy(cover.Value);
		}
		CachedCover.Clear();
		Titles.Clear();
		Data.Clear();
		CleanCachePreview();
		firstDownload = false;
		Resources.UnloadUnusedAssets();
		StartCoroutine(AccessServer(serverUrl));
	}
	public void CleanCachePreview()
	{
		// ErrorImage is a shared asset that is only referenced from the cache, so it is skipped
		// while the downloaded textures are destroyed.
		foreach (Texture2D tex in CachedPreview)
		{
			if (tex != ErrorImage)
			{
				Destroy(tex);
			}
		}
		CachedPreview.Clear();
	}
	public void SetPreviews()
	{
		// The pressed button's parent is named after the book folder, which is also the key into
		// Data.
		string book = UIButton.current.transform.parent.name;//ItemContainer
		PreviewTitle.text = Data[book].name.Replace("\n", " ");
		PreviewDescription.text = Data[book].description;
		// EventDelegate.Set replaces the earlier handler, so the buttons act only on the book
		// shown now.
		EventDelegate.Set(PreviewFreeButton.onClick, delegate ()
		{
			PlayerPrefs.SetString("CurrentBook", book);
			Debug.Log("Free Download!" + book);
			// Adding the inventory entry before StartDownload is needed because StartDownload
			// finds that entry in CollectionGrid by name.
			if (!Inventory.Contains(book))
			{
				Inventory.Add(book);
				CreateInventoryItem(book);
			}
			else
			{
				Debug.Log("Book exists in Inventory");
			}
			StartDownload(book);
			PreviewClose();
		});
		EventDelegate.Set(PreviewPurchaseButton.onClick, delegate ()
		{
			Debug.Log("Set purchase from preview");
			GetComponent<IAP>().Purchase(Data[book].sku);
		});
		Debug.Log(book + " " + Data[book].type);
		if (Data[book].type == "free")
		{
			PreviewFreeButton.gameObject.SetActive(true);
			PreviewPurchaseButton.gameObject.SetActive(false);
		}
		else if (Data[book].type == "paid")
		{
			// An owned SKU is recorded in PlayerPrefs as purchased, and the same button then shows
			// the download sprite; its handler still calls Purchase.
			if (GetComponent<IAP>().OwnedSKUs.Contains(Data[book].sku))
			{
				//Purchased
				PlayerPrefs.SetInt(Data[book].folder + "_Purchased", 1);
				PreviewPurchaseButton.gameObject.GetComponent<UISprite>().spriteName = "GM-Download-Button-1";
			}
			else
			{
				PreviewPurchaseButton.gameObject.GetComponent<UISprite>().spriteName = "GM-Buy-Button-1";
			}
			PreviewFreeButton.gameObject.SetActive(false);
			PreviewPurchaseButton.gameObject.SetActive(true);
		}
		// Worked order: the first call with book A sets lastBook to A, then starts the download
		// because firstDownload is false. A second call with A starts nothing and keeps the cached
		// images. A call with B stops A's coroutines, empties the cache and downloads B.
		if (lastBook == string.Empty)
		{
			lastBook = book;
		}
		if (book != lastBook)
		{
			StopCoroutine(previewRoutine);
			StopCoroutine(previewImageRoutine);
			CleanCachePreview();
			StartCoroutine(previewRoutine = DownloadPreview(book));
		}
		else if (!firstDownload)
		{
			StartCoroutine(previewRoutine = DownloadPreview(book));
			firstDownload = true;
		}
		lastBook = book;
	}
	/// <summary>
	/// Same steps as SetPreviews, but the book folder is passed in rather than read from the
	/// pressed button.
	/// </summary>
	public void InventorySetPreviews(string book)
	{
		PreviewTitle.text = Data[book].name.Replace("\n", " ");
		PreviewDescription.text = Data[book].description;
		EventDelegate.Set(PreviewFreeButton.onClick, delegate ()
		{
			PlayerPrefs.SetString("CurrentBook", book);
			Debug.Log("Free Download!" + book);
			if (!Inventory.Contains(book))
			{
				Inventory.Add(book);
				CreateInventoryItem(book);
			}
			else
			{
				Debug.Log("Book exists in Inventory");
			}
			StartDownload(book);
			PreviewClose();
		});
		EventDelegate.Set(PreviewPurchaseButton.onClick, delegate ()
		{
			Debug.Log("Set purchase from preview");
			GetComponent<IAP>().Purchase(Data[book].sku);
		});
		Debug.Log(book + " " + Data[book].type);
		if (Data[book].type == "free")
		{
			PreviewFreeButton.gameObject.SetActive(true);
			PreviewPurchaseButton.gameObject.SetActive(false);
		}
		else if (Data[book].type == "paid")
		{
			if (GetComponent<IAP>().OwnedSKUs.Contains(Data[book].sku))
			{
				//Purchased
				PlayerPrefs.SetInt(Data[book].folder + "_Purchased", 1);
				PreviewPurchaseButton.gameObject.GetComponent<UISprite>().spriteName = "GM-Download-Button-1";
			}
			else
			{
				PreviewPurchaseButton.gameObject.GetComponent<UISprite>().spriteName = "GM-Buy-Button-1";
			}
			PreviewFreeButton.gameObject.SetActive(false);
			PreviewPurchaseButton.gameObject.SetActive(true);
		}
		if (lastBook == string.Empty)
		{
			lastBook = book;
		}
		if (book != lastBook)
		{
			StopCoroutine(previewRoutine);
			StopCoroutine(previewImageRoutine);
			CleanCachePreview();
			StartCoroutine(previewRoutine = DownloadPreview(book));
		}
		else if (!firstDownload)
		{
			StartCoroutine(previewRoutine = DownloadPreview(book));
			firstDownload = true;
		}
		lastBook = book;
	}
	/// <summary>
	/// Downloads run one after another, so images reach CachedPreview in index order, which is the
	/// order Update expects.
	/// </summary>
	IEnumerator DownloadPreview(string book)
	{
		yield return StartCoroutine(previewImageRoutine = DownloadTemporaryImage(Data[book].preview_url[0], "preview"));
		yield return StartCoroutine(previewImageRoutine = DownloadTemporaryImage(Data[book].preview_url[1], "preview"));
		yield return StartCoroutine(previewImageRoutine = DownloadTemporaryImage(Data[book].preview_url[2], "preview"));
		yield return StartCoroutine(previewImageRoutine = DownloadTemporaryImage(Data[book].preview_url[3], "preview"));
		yield return StartCoroutine(previewImageRoutine = DownloadTemporaryImage(Data[book].preview_url[4], "preview"));
	}
	IEnumerator DownloadTemporaryImage(string url, string type)
	{
		var www = new WWW(url);
		yield return www;
		if (www.error == null)
		{
			// The starting size is replaced by LoadImageIntoTexture, which resizes the texture to
			// match the downloaded image.
			Texture2D tex = new Texture2D(350, 495, TextureFormat.RGB24, false, false);
			www.LoadImageIntoTexture(tex);
			CachedPreview.Add(tex);
		}
		else
		{
			CachedPreview.Add(ErrorImage);
		}
		www.Dispose();
	}
	public IEnumerator CheckInventory()
	{
		// A file named "issue.jpg" becomes the inventory entry "issue"; any file whose name
		// contains ".jpg" counts. The whole scan runs before the first yield.
		var directory = new DirectoryInfo(Application.persistentDataPath);
		var files = directory.GetFiles();
		foreach (var file in files)
		{
			Debug.Log("Inventory: " + file.Name);
			if (file.Name.Contains(".jpg"))
			{
				string bookname = file.Name.Replace(".jpg", string.Empty);
				Debug.Log(bookname);
				Inventory.Add(bookname);
				CreateInventoryItem(bookname);
			}
		}
		yield return 0;
	}
	public IEnumerator AccessServer(string url)
	{
		var www = new WWW(url);
		yield return www;
		// On a network error only an alert is shown; no year tabs or shop items are created and
		// IAP is not given any SKUs.
		if (www.error != null)
		{
			yield return null;
			Debug.Log(www.error);
			EtceteraAndroid.showAlert("Error", "Try check your internet connection", "OK");
		}
		else
		{
			XmlDocument xmlDoc = new XmlDocument();
			// With the resolver off, LoadXml does not fetch external resources named in the
			// catalog.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(www.text);

			//ADS

			XmlNode menu_ads_status = xmlDoc.SelectSingleNode("books/menu_ads_status");
			XmlNode menu_ads_url = xmlDoc.SelectSingleNode("books/menu_ads_url");


			//BaseURL
			XmlNode baseurl_node = xmlDoc.SelectSingleNode("books/base_url");
			string base_url = baseurl_node.InnerText;

			//noti
			string n_text = xmlDoc.SelectSingleNode("/books/noti_content").InnerText;
			// The noti_* values are read with int.Parse, so a missing node or a non-numeric value
			// throws and ends this coroutine before any book is loaded.
			int n_year = int.Parse(xmlDoc.SelectSingleNode("/books/noti_year").InnerText);
			int n_month = int.Parse(xmlDoc.SelectSingleNode("/books/noti_month").InnerText);
			int n_day = int.Parse(xmlDoc.SelectSingleNode("/books/noti_day").InnerText);
			int n_hour = int.Parse(xmlDoc.SelectSingleNode("/books/noti_hour").InnerText);
			int n_min = int.Parse(xmlDoc.SelectSingleNode("/books/noti_min").InnerText);

			// Seconds are fixed at zero; the final false is passed unchanged to
			// NotificationMessage.
			DateTime FireDate = new DateTime(n_year, n_month, n_day, n_hour, n_min, 0);
			GetComponent<NotificationScript>().NotificationMessage(n_text, FireDate, false);

			// Only the exact text "On" shows the ads window; any other value hides it.
			if (menu_ads_status.InnerText == "On")
			{
				AdsWindowGo.SetActive(true);
				AdsWindowGo.GetComponent<TweenAlpha>().PlayForward();

				StartCoroutine(AdsWindowGo.transform.FindChild("Texture").GetComponent<AdsImage>().SetImage(menu_ads_url.InnerText));
			}
			else
			{
				AdsWindowGo.SetActive(false);
			}

			// The year tabs have to exist before the books are read, because CreateShopItems
			// places each book in its year's container.
			published_year = xmlDoc.GetElementsByTagName("published_year");
			foreach (XmlNode year in published_year)
			{
				CreateYearGrid(year.InnerText);
			}
			XmlNodeList titles = xmlDoc.GetElementsByTagName("title");
			foreach (XmlNode title in titles)
			{
				Titles.Add(title.InnerText);
			}
			List<string> skulist = new List<string>();
			// The loop runs once for every title element in the document. Index i picks the i-th
			// book node and the i-th ads, event and banner elements, so the feed must give each
			// book exactly one of each, in the same order as the books.
			for (int i = 0; i < Titles.Count; i++)
			{
				XmlNode bookNode = xmlDoc.SelectNodes("/books/book")[i];
				Book book = new Book();
				book.year = bookNode.SelectSingleNode("year").InnerText;
				book.folder = bookNode.SelectSingleNode("folder").InnerText;
				book.name = bookNode.SelectSingleNode("title").InnerText;
				book.sku = bookNode.SelectSingleNode("sku_android").InnerText;
				book.totalPages = int.Parse(bookNode.SelectSingleNode("totalPages").InnerText);
				book.description = bookNode.SelectSingleNode("description").InnerText;
				book.type = bookNode.SelectSingleNode("type").InnerText;
				book.cover_url = base_url + bookNode.SelectSingleNode("cover_url").InnerText;
				book.download_url = base_url + bookNode.SelectSingleNode("downloadUrl_android").InnerText;
				// With a preview path P, the five URLs become P1.jpg through P5.jpg, stored at
				// indexes 0 to 4.
				string preview_baseurl = base_url + bookNode.SelectSingleNode("preview").InnerText;
				book.preview_url[0] = preview_baseurl + "1.jpg";
				book.preview_url[1] = preview_baseurl + "2.jpg";
				book.preview_url[2] = preview_baseurl + "3.jpg";
				book.preview_url[3] = preview_baseurl + "4.jpg";
				book.preview_url[4] = preview_baseurl + "5.jpg";


				//ADS list
				XmlNodeList adsNode = xmlDoc.GetElementsByTagName("ads")[i].ChildNodes;
				if (adsNode != null && adsNode.Count > 0)
				{
					Debug.Log(i + " childLength:" + adsNode.Count);
					for (int h = 0; h < adsNode.Count; h++)
					{
						var ads_item = new Item();
						// The page attribute and each child element are optional; if one is
						// missing, that field keeps the Item default.
						if (adsNode[h].Attributes["page"] != null)
						{
							Debug.Log("ADS product page:" + adsNode[h].Attributes["page"].Value);
							ads_item.page = int.Parse(adsNode[h].Attributes["page"].Value);
						}
						if (adsNode[h].SelectSingleNode("name").InnerText != null)
						{
							Debug.Log("ADS product name:" + adsNode[h].SelectSingleNode("name").InnerText);
							ads_item.name = adsNode[h].SelectSingleNode("name").InnerText;
						}
						if (adsNode[h].SelectSingleNode("price_sg") != null)
						{
							Debug.Log("ADS price_sg:" + adsNode[h].SelectSingleNode("price_sg").InnerText);
							ads_item.price_sg = adsNode[h].SelectSingleNode("price_sg").InnerText;
						}
						if (adsNode[h].SelectSingleNode("price_my") != null)
						{
							Debug.Log("ADS price_my:" + adsNode[h].SelectSingleNode("price_my").InnerText);
							ads_item.price_my = adsNode[h].SelectSingleNode("price_my").InnerText;
						}
						if (adsNode[h].SelectSingleNode("description") != null)
						{
							Debug.Log("ADS description:" + adsNode[h].SelectSingleNode("description").InnerText);
							ads_item.description = adsNode[h].SelectSingleNode("description").InnerText;
						}
						if (adsNode[h].SelectSingleNode("link") != null)
						{
							Debug.Log("ADS link:" + adsNode[h].SelectSingleNode("link").InnerText);
							ads_item.link = adsNode[h].SelectSingleNode("link").InnerText;
						}
						if (adsNode[h].SelectSingleNode("image") != null)
						{
							Debug.Log("ADS image:" + adsNode[h].SelectSingleNode("image").InnerText);
							ads_item.image = adsNode[h].SelectSingleNode("image").InnerText;
						}
						book.product_list.Add(ads_item);
					}
				}

				//event list
				XmlNodeList eventsNode = xmlDoc.GetElementsByTagName("event")[i].ChildNodes;
				if (eventsNode != null && eventsNode.Count > 0)
				{
					Debug.Log(i + " event length:" + eventsNode.Count);
					for (int h = 0; h < eventsNode.Count; h++)
					{
						var event_item = new EventItem();
						if (eventsNode[h].Attributes["page"] != null)
						{
							Debug.Log("event page:" + eventsNode[h].Attributes["page"].Value);
							event_item.page = int.Parse(eventsNode[h].Attributes["page"].Value);
						}
						if (eventsNode[h].SelectSingleNode("type") != null)
						{
							Debug.Log("event type:" + eventsNode[h].SelectSingleNode("type").InnerText);
							event_item.type = eventsNode[h].SelectSingleNode("type").InnerText;
						}
						if (eventsNode[h].SelectSingleNode("link") != null)
						{
							Debug.Log("event link:" + eventsNode[h].SelectSingleNode("link").InnerText);
							event_item.link = eventsNode[h].SelectSingleNode("link").InnerText;
						}
						book.event_list.Add(event_item);
					}
				}
				//banner
				XmlNodeList bannerNode = xmlDoc.GetElementsByTagName("banner")[i].ChildNodes;
				if (bannerNode != null && bannerNode.Count > 0)
				{
					Debug.Log(i + " banner length:" + bannerNode.Count);
					for (int h = 0; h < bannerNode.Count; h++)
					{
						var banner_item = new Item();
						if (bannerNode[h].Attributes["page"] != null)
						{
							Debug.Log("banner page:" + bannerNode[h].Attributes["page"].Value);
							banner_item.page = int.Parse(bannerNode[h].Attributes["page"].Value);
						}
						if (bannerNode[h].SelectSingleNode("image") != null)
						{
							Debug.Log("banner image:" + bannerNode[h].SelectSingleNode("image").InnerText);
							banner_item.image = bannerNode[h].SelectSingleNode("image").InnerText;
						}
						if (bannerNode[h].SelectSingleNode("link") != null)
						{
							Debug.Log("banner link:" + bannerNode[h].SelectSingleNode("link").InnerText);
							banner_item.link = bannerNode[h].SelectSingleNode("link").InnerText;
						}
						book.banner_list.Add(banner_item);
					}
				}
				else
				{
					Debug.Log("Banner nodes null!");
				}

				// The first book in the feed is taken as the latest issue; it is marked purchased
				// and its page count is saved.
				if (i == 0)
				{
					PlayerPrefs.SetString("LatestIssue", book.folder);
					PlayerPrefs.SetInt(book.folder + "_Purchased", 1);
					PlayerPrefs.SetInt(book.folder + "_TotalPages", book.totalPages);
					Debug.Log(book.totalPages);
				}
				PlayerPrefs.SetString(book.folder + "_Status", book.download_url);
				PlayerPrefs.SetInt(book.folder + "_Version", book.download_version);
				// A repeated folder keeps the entry added first and creates no second shop item,
				// but PlayerPrefs above are still overwritten.
				if (!Data.ContainsKey(book.folder))
				{
					Data.Add(book.folder, book);
					CreateShopItems(book.folder, book.year);
				}
				// Each SKU is passed to IAP once, even when several books share it.
				if (!skulist.Contains(book.sku))
				{
					skulist.Add(book.sku);
				}
				// The feed writes "_And" where the description should read "&".
				if (Data[book.folder].description.Contains("_And"))
				{
					Data[book.folder].description = Data[book.folder].description.Replace("_And", "&");
				}
				// This runs on every pass, but always reads the first book's entry, which
				// LatestIssue has pointed to since pass 0.
				ShopDescription.text = Data[PlayerPrefs.GetString("LatestIssue")].description;
			}
			GetComponent<IAP>().InitializeSKU(skulist.ToArray());
		}
		www.Dispose();
	}
	public void CreateYearGrid(string years)
	{
		// The templates are activated only for the moment they are cloned, so the copies start
		// active, and then deactivated again.
		YearPrefab.SetActive(true);
		GameObject item = Instantiate(YearPrefab) as GameObject;
		YearGrid.AddChild(item.transform);
		item.name = years;
		item.GetComponentInChildren<UILabel>().text = years;
		item.transform.localScale = Vector3.one;
		ItemContainerPrefab.SetActive(true);
		GameObject container = Instantiate(ItemContainerPrefab) as GameObject;
		container.transform.parent = ItemGrid.transform;
		// CreateShopItems finds this container with GameObject.Find and this exact name, which
		// only finds active objects.
		container.name = years + "_parent";
		container.transform.localPosition = Vector3.zero;
		container.transform.localScale = Vector3.one;
		// Selecting the year tab activates this container, so each tab shows only its own year's
		// books.
		item.GetComponentInChildren<CustomToggledObject>().activate.Add(container);
		if (years == published_year.Item(0).InnerText)
		{
			item.GetComponentInChildren<UIToggle>().startsActive = true;
		}
		else
		{
			item.GetComponentInChildren<UIToggle>().startsActive = false;
		}
		YearPrefab.SetActive(false);
		ItemContainerPrefab.SetActive(false);
	}
	public void CreateShopItems(string bookname, string year)
	{
		ItemShopPrefab.SetActive(true);
		GameObject item = Instantiate(ItemShopPrefab) as GameObject;
		ItemShopPrefab.SetActive(false);
		item.name = bookname;
		item.transform.localPosition = new Vector3(0, 0, 0);
		// The year container must already exist, so CreateYearGrid has to run for this year first.
		GameObject.Find(year + "_parent").GetComponentInChildren<UIGrid>().AddChild(item.transform);
		item.transform.localScale = new Vector3(1, 1, 1);
		StartCoroutine(item.GetComponent<ItemShop>().SetBookCover(bookname, Data[bookname].cover_url));
	}
	public void StartDownload(string bookname)
	{
		Debug.Log("Start Download");
		// Moves to the Collection panel first, so the download progress is shown.
		CollectionButtonPressed();
		Debug.Log(bookname);
		// Finds the entry by its book folder name; CreateInventoryItem must have created and named
		// it beforehand.
		Item_Inventory component = CollectionGrid.transform.FindChild(bookname).GetComponent<Item_Inventory>();
		StartCoroutine(component.DownloadAssetBundle(bookname));
	}
	public void CreateInventoryItem(string bookname)
	{
		GameObject item = Instantiate(Resources.Load("Item_Inventory")) as GameObject;
		CollectionGrid.AddChild(item.transform);
		// Reposition runs before the item gets its name; the repositionNow flag asks for one more
		// pass, which sorts with the final name.
		CollectionGrid.sorting = UIGrid.Sorting.ReverseAlphabetic;
		CollectionGrid.Reposition();
		CollectionGrid.repositionNow = true;
		item.name = bookname;
		item.transform.localScale = Vector3.one;
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Debug.Log("Offline check");
		}
	}
	public void DeleteButtonOpen()
	{
		CloseDeleteButton.SetActive(true);
		Item_Inventory[] items = CollectionGrid.GetComponentsInChildren<Item_Inventory>();
		foreach (Item_Inventory item in items)
		{
			// SendMessage calls the method by name on each Item_Inventory.
			item.SendMessage("EnableDeleteButton");
		}
	}
	public void DeleteButtonsClose()
	{
		CloseDeleteButton.SetActive(false);
		Item_Inventory[] items = CollectionGrid.GetComponentsInChildren<Item_Inventory>();
		foreach (Item_Inventory item in items)
		{
			item.SendMessage("DisableDeleteButton");
		}
	}

	//Button events

	public void PreviewShopPressed()
	{

		// The latest issue is used only after the catalog has loaded it into Data and only while a
		// network is reachable; otherwise an alert is shown.
		if ((Application.internetReachability != NetworkReachability.NotReachable)
			&& Data.ContainsKey(PlayerPrefs.GetString("LatestIssue")))
		{
			PreviewWindowGo.SetActive(true);
			string book = PlayerPrefs.GetString("LatestIssue");
			PreviewTitle.text = Data[book].name.Replace("\n", " ");
			PreviewDescription.text = Data[book].description;
			EventDelegate.Set(PreviewFreeButton.onClick, delegate ()
			{
				PlayerPrefs.SetString("CurrentBook", book);
				Debug.Log("Free Download!" + book);
				if (!Inventory.Contains(book))
				{
					Inventory.Add(book);
					CreateInventoryItem(book);
				}
				else
				{
					Debug.Log("Book exists in Inventory");
				}
				StartDownload(book);
				PreviewClose();
			});
			EventDelegate.Set(PreviewPurchaseButton.onClick, delegate ()
			{
				Debug.Log("Set purchase from preview");
				GetComponent<IAP>().Purchase(Data[book].sku);
			});

			// Unlike SetPreviews, any type other than "free" is treated as paid here, and owning
			// the SKU does not write the purchased flag.
			if (Data[book].type == "free")
			{
				PreviewFreeButton.gameObject.SetActive(true);
				PreviewPurchaseButton.gameObject.SetActive(false);
			}
			else
			{
				if (GetComponent<IAP>().OwnedSKUs.Contains(Data[book].sku))
				{
					PreviewPurchaseButton.gameObject.GetComponent<UISprite>().spriteName = "GM-Download-Button-1";
				}
				else
				{
					PreviewPurchaseButton.gameObject.GetComponent<UISprite>().spriteName = "GM-Buy-Button-1";
				}
				PreviewFreeButton.gameObject.SetActive(false);
				PreviewPurchaseButton.gameObject.SetActive(true);
			}
			if (lastBook == string.Empty)
			{
				lastBook = book;
			}
			if (book != lastBook)
			{
				StopCoroutine(previewRoutine);
				StopCoroutine(previewImageRoutine);
				CleanCachePreview();
				StartCoroutine(previewRoutine = DownloadPreview(book));
			}
			else if (!firstDownload)
			{
				StartCoroutine(previewRoutine = DownloadPreview(book));
				firstDownload = true;
			}
			lastBook = book;
		}
		else
		{
			EtceteraAndroid.showAlert("System Message", "Your internet is not connected", "OK");
		}
	}
	public void ItemShopPressed()
	{
		PreviewWindowGo.SetActive(true);
		// Only logged here; SetPreviews reads the same pressed button again to find the book.
		string book = UIButton.current.transform.parent.name;//ItemContainer
		Debug.Log(book + " pressed");
		SetPreviews();
	}
	public void PreviewClose()
	{
		StartCoroutine(ClosePreview());
	}
	IEnumerator ClosePreview()
	{
		// Waits 0.3 seconds so the reverse tweens can play before the window is hidden.
		PreviewImagesGO.GetComponent<TweenScale>().PlayReverse();
		PreviewImagesGO.GetComponent<TweenPosition>().PlayReverse();
		yield return new WaitForSeconds(0.3f);
		PreviewWindowGo.SetActive(false);
	}
	public void PreviewPressed()
	{
		// Child 0 holds the preview images; toggling its tweens grows or shrinks them each time it
		// is pressed.
		PreviewWindowGo.transform.GetChild(0).GetComponent<TweenScale>().Toggle();
		PreviewWindowGo.transform.GetChild(0).GetComponent<TweenPosition>().Toggle();
	}
	public void HomeButtonPressed()
	{
		// Playing a panel's tween in reverse brings it into view, and playing the others forward
		// moves them away; the toggles are set to match the panel shown.
		Home.GetComponent<TweenPosition>().PlayReverse();
		Shop.GetComponent<TweenPosition>().PlayForward();
		Collection.GetComponent<TweenPosition>().PlayForward();
		Helps.GetComponent<TweenPosition>().PlayForward();

		HomeToggle.value = true;
		ShopToggle.value = false;
		CollectionToggle.value = false;
		HelpToggle.value = false;
	}
	public void ShopButtonPressed()
	{
		Home.GetComponent<TweenPosition>().PlayForward();
		Shop.GetComponent<TweenPosition>().PlayReverse();
		Collection.GetComponent<TweenPosition>().PlayForward();
		Helps.GetComponent<TweenPosition>().PlayForward();

		HomeToggle.value = false;
		ShopToggle.value = true;
		CollectionToggle.value = false;
		HelpToggle.value = false;
	}
	public void CollectionButtonPressed()
	{
		Home.GetComponent<TweenPosition>().PlayForward();
		Shop.GetComponent<TweenPosition>().PlayForward();
		Collection.GetComponent<TweenPosition>().PlayReverse();
		Helps.GetComponent<TweenPosition>().PlayForward();

		HomeToggle.value = false;
		ShopToggle.value = false;
		CollectionToggle.value = true;
		HelpToggle.value = false;
	}
	public void HelpsButtonPressed()
	{
		Home.GetComponent<TweenPosition>().PlayForward();
		Shop.GetComponent<TweenPosition>().PlayForward();
		Collection.GetComponent<TweenPosition>().PlayForward();
		Helps.GetComponent<TweenPosition>().PlayReverse();

		HomeToggle.value = false;
		ShopToggle.value = false;
		CollectionToggle.value = false;
		HelpToggle.value = true;
	}
	public void ScanButtonPressed()
	{
		// The "Black" scene can read LastScene to know the scan was started from the menu.
		PlayerPrefs.SetString("LastScene", "Menu");
		Application.LoadLevel("Black");
	}
	public void CloseAds()
	{
		Resources.UnloadUnusedAssets();
		AdsWindowGo.SetActive(false);
	}
}
