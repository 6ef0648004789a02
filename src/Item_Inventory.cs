/*
 * Controls one book entry in the inventory list, keyed by this object's name. Its state per book
 * lives in PlayerPrefs keys built from that name: _Downloaded, _Purchased, _Status, _Version,
 * _TotalPages and _CachePath. It works with the ScriptsManager found on ScriptsHandler, and that
 * manager's Downloading flag is shared by all entries. OpenContent either starts CheckCaches for a
 * purchased book or opens the preview window. CheckCaches loads the bundle through Unity's cache,
 * records which cache folder holds it via Get_Set_CachedAssetbundle, and hands the bundle to the
 * manager's abManager. RemoveContent deletes the files in that folder, while Update polls the
 * active request for progress and blocks the entry's button during a download or delete.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;

public class Item_Inventory : MonoBehaviour {

	public float progress;

	public UILabel booklabel;
	public UILabel progress_label;
	public UITexture cover;
	public ScriptsManager sm;
	public bool downloadFinish;

	private UIButton button;
	private UIButton DeleteButton;
	private UISprite DownloadIcon;
	private Dictionary <string,string> CachedList = new Dictionary<string,string>();
	AssetBundle assetbundle;
	private WWW www_now;
	private bool DeleteWindowRunning = false;


	// Use this for initialization
	void Start () {
		sm = GameObject.Find("ScriptsHandler").GetComponent<ScriptsManager>();

		// Children are found by index, so the prefab's child order (cover, label, progress label,
		// delete button, icon) must stay fixed.
		cover = transform.GetChild(0).GetComponent<UITexture>();
		button = transform.GetChild(0).GetComponent<UIButton>();
		DeleteButton = transform.GetChild(3).GetComponent<UIButton>();
		booklabel = transform.GetChild(1).GetComponent<UILabel>();
		progress_label = transform.GetChild(2).GetComponent<UILabel>();
		DownloadIcon = transform.GetChild(4).GetComponent<UISprite>();

		// GetCover runs only up to its first wait here and finishes in later frames.
		StartCoroutine(GetCover());
		string bookname = this.transform.name;
		
		// Deleting clears the cached files, hides the delete button, shows the download icon again
		// and sets _Downloaded to 0, so the next open fetches the book anew.
		EventDelegate.Set(DeleteButton.onClick, () => {

			Debug.Log("Delete Pressed");
			RemoveContent();
			DeleteButton.transform.gameObject.SetActive(false);
			DownloadIcon.gameObject.SetActive(true);
			DeleteWindowRunning = false;
			PlayerPrefs.SetInt(bookname+"_Downloaded",0);
			Debug.Log(bookname+ " removed: "+PlayerPrefs.GetInt(bookname+"_Downloaded"));

		});
		progress_label.transform.gameObject.SetActive(false);
		DeleteButton.transform.gameObject.SetActive(false);
		DeleteButton.isEnabled = false;
		
		// A missing _Downloaded key reads as 0, so a book that was never downloaded shows the
		// icon.
		if(PlayerPrefs.GetInt(bookname+"_Downloaded") == 0)
		{
			DownloadIcon.gameObject.SetActive(true);
		}else
		{
			DownloadIcon.gameObject.SetActive(false);
		}

		// The same icon shows a buy sprite for unpurchased books and a download sprite for
		// purchased ones. A missing key reads as 0, which counts as not purchased.
		int purchased = PlayerPrefs.GetInt(bookname+"_Purchased");
		if(purchased == 1)
		{
			DownloadIcon.spriteName = "cloud-download-2";
		}else
		{
			DownloadIcon.spriteName = "GM-Bottom-Buy-Button-1";
		}

	}
	
	// Update is called once per frame
	void Update () {

		// The entry's main button is disabled while any book downloads, or while the delete button
		// or delete window is active.
		if(sm.Downloading == true || DeleteButton.isEnabled || DeleteWindowRunning)
		{
			button.isEnabled = false;
		}else if(sm.Downloading == false || DeleteButton.isEnabled == false || DeleteWindowRunning == false)
		{
			button.isEnabled = true;
		}

		if(www_now!=null)
		{	
			// Progress is rounded to a whole percent, so 0.456 becomes 46, and reaching 100 sets
			// downloadFinish.
			progress = Mathf.RoundToInt(www_now.progress*100);
			progress_label.text = progress +"%";

			if(progress >= 100)
			{
				downloadFinish = true;
			}

		}else{
			// Once CheckCaches has cleared www_now, a finished download shows "Done" and hides the
			// label.
			if(downloadFinish)
			{
				progress_label.text = "Done";
				progress_label.transform.gameObject.SetActive(false);
			}
		}
	}


	/// <summary>
	/// Fetches only the cover image. It saves the image as bookname.jpg under persistentDataPath
	/// unless that file already exists. It then stores the bundle URL, version and page count that
	/// CheckCaches later reads.
	/// </summary>
	public IEnumerator DownloadAssetBundle(string bookname)
	{
		downloadFinish = false;

		Debug.Log("hihi");
		string filepath = Application.persistentDataPath+"/"+bookname+".jpg";

		if (!File.Exists(filepath))
		{
			Debug.Log("Cover not Exists, start download");
			yield return 0;
			Debug.Log("DL url: "+sm.Data[bookname].cover_url);
			string url = sm.Data[bookname].cover_url;
			WWW www = new WWW(url);
			yield return www;
			Debug.Log("Success download");
			if (www.error != null)
			{
				Debug.Log("Cover Error and Retry: "+www.error);
				// A failed cover download tries again after a wait, in a new run of this coroutine.
				yield return new WaitForSeconds(5f);
				StartCoroutine(DownloadAssetBundle(bookname));
				yield break;
			}
			else
			{
				// The texture is shown first, and the raw bytes are written to disk a frame later
				// so GetCover can load the cover from the file next time.
				cover.mainTexture = www.texture;
				yield return null;
				File.WriteAllBytes(filepath,www.bytes);
				www.Dispose();
			}
		}
		else
		{
			Debug.Log("File path already exists");
		}

		PlayerPrefs.SetString(bookname+"_Status",sm.Data[bookname].download_url);
		PlayerPrefs.SetInt(bookname+"_Version",sm.Data[bookname].download_version);
		PlayerPrefs.SetInt(bookname+"_TotalPages",sm.Data[bookname].totalPages);

		downloadFinish = true;
		progress_label.text = "Done";
		Debug.Log("Done");


	}
	
	/// <summary>
	/// Finds which subfolder of the shared Unity cache holds this book's bundle. It first fills
	/// CachedList with the saved _CachePath of each inventory book. If this book has no saved path,
	/// it takes the first folder that no listed book claims, in the order GetDirectories returns
	/// them, and saves it. For example, with folders A and B, another book owning A and this book's
	/// path empty, B is taken and later folders are ignored because the path is no longer empty.
	/// </summary>
	public void Get_Set_CachedAssetbundle(string bookname)
	{
		foreach(string item in sm.Inventory)
		{	
			
			Debug.Log("Inventory item: "+item);

			// Entries already in the list are not refreshed from PlayerPrefs.
			if(!CachedList.ContainsKey(item)){
				Debug.Log("Add Key");

				// GetString returns an empty string for a missing key, and the check below treats
				// that as "no folder yet".
				string value = PlayerPrefs.GetString(item+"_CachePath");
				Debug.Log("Item: "+item +"\nCachePath: "+value);
				
				CachedList.Add(item,value);
				
			}else{
				Debug.Log("Key exists");
			}



		}

		string source = Application.persistentDataPath+"/UnityCache/Shared";
		DirectoryInfo di = new DirectoryInfo(source);

		if(!di.Exists)
		{
			// The folder is created if it is absent, so the listing below has a directory to read.
			Directory.CreateDirectory(source);
		}

		DirectoryInfo[] subdir = di.GetDirectories();

		foreach(DirectoryInfo dir in subdir)
		{	
			if(!CachedList.ContainsValue(dir.Name))
			{
				Debug.Log("Value: "+ CachedList[bookname]);

				if(CachedList[bookname] == string.Empty)
				{
					PlayerPrefs.SetString(bookname+"_CachePath",dir.Name);
					string value = PlayerPrefs.GetString(bookname+"_CachePath");

					Debug.Log("Added Item: "+bookname +"\nCachePath: "+value);
					CachedList[bookname]=value;
					Debug.Log("CacheList: "+CachedList[bookname]);	

				}
			}
		}
	}

	/// <summary>
	/// Fills CachedList the same way as Get_Set_CachedAssetbundle, then deletes the top-level files
	/// in this book's recorded cache folder. Subfolders and the folder itself are kept.
	/// </summary>
	void RemoveContent()
	{

		foreach(string item in sm.Inventory)
		{	
			if(!CachedList.ContainsKey(item)){

				string value = PlayerPrefs.GetString(item+"_CachePath");
				Debug.Log("Item: "+item +"\nCachePath: "+value);
				
				CachedList.Add(item,value);
				
			}else{
				Debug.Log("Key exists");
			}



		}
		string bookname = this.transform.name;
		Debug.Log("Remove "+bookname);
		string source = Application.persistentDataPath+"/UnityCache/Shared";
		DirectoryInfo di = new DirectoryInfo(source+"/"+CachedList[bookname]);

		Debug.Log(di.Name);
		FileInfo[] fi = di.GetFiles();
		// The alert tells the user whether anything was deleted, and the download icon is shown in
		// both cases.
		if(fi.Length > 0)
		{

			foreach(FileInfo file in fi)
			{
				Debug.Log(file.Name+" Deleted");
				file.Delete();
			}
			EtceteraAndroid.showAlert(string.Empty,"Content "+bookname +" deleted!","OK");
		}else
		{
			EtceteraAndroid.showAlert(string.Empty,"The content is already empty","OK");
		}
		DownloadIcon.gameObject.SetActive(true);
	}

	/// <summary>
	/// Loads the bundle from Unity's cache using the URL and version saved in PlayerPrefs, and
	/// downloads it if that version is not cached. While it runs, sm.Downloading blocks the other
	/// entries and www_now feeds Update's progress display. On success it opens the reader with the
	/// bundle, in offline mode when the book is missing from sm.Data.
	/// </summary>
	public IEnumerator CheckCaches(string bookname)
	{	
		DownloadIcon.gameObject.SetActive(false);
		Debug.Log("Check! :"+bookname);
		string path = PlayerPrefs.GetString(bookname+"_Status");
		int version = PlayerPrefs.GetInt(bookname+"_Version");	


		Debug.Log(path);

		www_now = WWW.LoadFromCacheOrDownload(path,version);
		sm.Downloading = true;
		downloadFinish = false;
		progress_label.transform.gameObject.SetActive(true);
		yield return www_now;

		
		// This runs before the error check, so the cache folder is matched even when the request
		// fails.
		Get_Set_CachedAssetbundle(bookname);

		if(sm.Data.ContainsKey(bookname))
		{
			// Refreshing the saved URL and version means the next open uses the latest values from
			// sm.Data.
			PlayerPrefs.SetString(bookname+"_Status",sm.Data[bookname].download_url);
			PlayerPrefs.SetInt(bookname+"_Version",sm.Data[bookname].download_version);		
			PlayerPrefs.SetInt(bookname+"_TotalPages",sm.Data[bookname].totalPages);
			
		}
		// On failure the icon returns and the Downloading flag is cleared, so the user can retry.
		if(www_now.error!= null)
		{
					
			DownloadIcon.gameObject.SetActive(true);
			sm.Downloading = false;
			EtceteraAndroid.showAlert("Error",www_now.error+"\nTry check your internet connection","OK");
			Debug.Log("Error :"+ www_now.error);
			yield return null;
			
		}
		else
		{
			// Marking the book as downloaded is what lets EnableDeleteButton show the delete
			// button.
			PlayerPrefs.SetInt(bookname+"_Downloaded",1);
			sm.Downloading = false;
			downloadFinish = true;
			Debug.Log("File loaded");
			sm.Reader_Root.SetActive(true);

			if(!sm.Data.ContainsKey(bookname))
			{
				sm.abManager.Load_SetBundleOffline(www_now.assetBundle,bookname);
			}else{
				sm.abManager.Load_SetBundle(www_now.assetBundle,bookname,sm.Data[bookname]);
			}
			
			sm.Menu_Root.SetActive(false);
		}

		// Clearing www_now stops Update from polling progress.
		progress_label.transform.gameObject.SetActive(false);
		www_now.Dispose();
		www_now = null;


	}

	public IEnumerator GetCover()
	{
		Debug.Log("Getting Cover");
		yield return new WaitForSeconds(0.5f);
		string bookname = this.transform.name;
		string filepath = Application.persistentDataPath+"/"+bookname+".jpg";
		Debug.Log(filepath);
		
		booklabel.text = bookname.Replace("talrara","G");

		if (File.Exists(filepath))
		{
			WWW www = new WWW("file://"+filepath);	
			yield return www;
				
			if(www.error!=null)
			{
				Debug.Log(www.error);
			}else
			{	
				Debug.Log("Cover Exists");
				cover.mainTexture = www.texture;
				
			}
			www.Dispose();
		}
		else
		{
			Debug.Log("Cover Not Exists");
		}	
	}

	/// <summary>
	/// A purchased book loads through CheckCaches unless another download is running, in which case
	/// an alert is shown. An unpurchased book opens the preview window for this entry instead.
	/// </summary>
	public void OpenContent()
	{
		string bookname = this.transform.name;
		int purchased = PlayerPrefs.GetInt(bookname+"_Purchased");

		if(purchased == 1)
		{
			if(!sm.Downloading)
			{	
				StartCoroutine(CheckCaches(bookname));
				Debug.Log("Load "+bookname);
			}else{
				EtceteraAndroid.showAlert(string.Empty,"Please wait until the current download completed","OK");
			}

		}else
		{
			Debug.Log("Please purchase the book");
			sm.PreviewWindowGo.SetActive(true);
			sm.InventorySetPreviews(this.transform.name);
		}
	}

	/// <summary>
	/// Marking the delete window as running disables the open button in Update. The delete button
	/// itself is shown only for downloaded books.
	/// </summary>
	public void EnableDeleteButton()
	{
		DeleteWindowRunning = true;
		string bookname = this.transform.name;
		if(PlayerPrefs.GetInt(bookname+"_Downloaded") == 1)
		{
			DeleteButton.transform.gameObject.SetActive(true);
			DeleteButton.isEnabled = true;
		}else{
			DeleteButton.transform.gameObject.SetActive(false);
			DeleteButton.isEnabled = false;
		}
	}

	/// <summary>
	/// Hides the delete button and clears the window state, so Update re-enables opening unless a
	/// download is running.
	/// </summary>
	public void DisableDeleteButton()
	{
		DeleteWindowRunning = false;
		DeleteButton.transform.gameObject.SetActive(false);
		DeleteButton.isEnabled = false;

	}

}
