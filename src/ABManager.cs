using UnityEngine;

/// <summary>
/// Drives the reader for one opened issue: holds its asset bundle, feeds page and thumbnail
/// textures from it, and tears it down on return to the menu.
/// </summary>
public class ABManager : MonoBehaviour 
{
	public UILabel progress_label;
	public float progress;
	public GameObject Root;
	public GameObject Menu_Root;
	public GameObject ScrollViewGO;
	public GameObject ThumbnailGO;
	public CKWrapContent ckwrapContent;
	public CKWrapContent thumbnailWrapContent;
	public UILabel totalpage_label;
	private WWW www;
	private AssetBundle bundle;

	private void OnApplicationQuit()
	{
		if (bundle)
		{
			bundle.Unload(true);
		}
	}
		
	public void BackToMenu()
	{
		//init the transform and the position
		ScrollViewGO.transform.localPosition = Vector3.zero;
		ScrollViewGO.GetComponent<UIPanel>().clipOffset = Vector2.zero;
		ThumbnailGO.transform.localPosition = Vector3.zero;
		Root.SetActive(false);
		Menu_Root.SetActive(true);
		// Unload(true) also destroys textures already loaded from the bundle, so it comes after
		// the reader root is hidden.
		bundle.Unload(true);
	}

	public void Load_SetBundleOffline(AssetBundle ab,string bookname)
	{
		PlayerPrefs.SetString("CurrentBook", bookname);
		bundle = ab; 
		ScrollViewGO.SetActive(true);
		ThumbnailGO.SetActive(true);
		// Page count comes from PlayerPrefs under "<bookname>_TotalPages"; a missing key gives 0.
		int totalPages = PlayerPrefs.GetInt(bookname+"_TotalPages");
		totalpage_label.text =string.Empty + totalPages;
		Debug.Log(bookname+" Page =" + totalPages);
		StartCoroutine(ckwrapContent.InitializeImages(totalPages));
		StartCoroutine(thumbnailWrapContent.InitializeThumbnail(totalPages));
	}

	/// <summary>
	/// Same as the offline path but also hands the product, event and banner lists to their
	/// components before pages start loading.
	/// </summary>
	public void Load_SetBundle(AssetBundle ab,string bookname,Book data)
	{
		PlayerPrefs.SetString("CurrentBook", bookname);
		bundle = ab; 
		ScrollViewGO.SetActive(true);
		ThumbnailGO.SetActive(true);
		int totalPages = PlayerPrefs.GetInt(bookname+"_TotalPages");
		totalpage_label.text =string.Empty + totalPages;
		Debug.Log(bookname+" Page =" + totalPages);
		GetComponent<Advertisement>().SetValue(data.product_list);
		GetComponent<EventHandler>().SetValue(data.event_list);
		GetComponent<Banner_ads>().SetValue(data.banner_list);
		StartCoroutine(ckwrapContent.InitializeImages(totalPages));
		StartCoroutine(thumbnailWrapContent.InitializeThumbnail(totalPages));
	}

	/// <summary>
	/// Page textures are named after the target's parent, while thumbnails use the target's own
	/// name.
	/// </summary>
	public void AssignTexture(GameObject target)
	{
		if (bundle != null)
		{
			target.GetComponent<GetTexture>().tex = bundle.Load(target.transform.parent.name) as Texture2D;
		}
	}
	public void AssignThumbnail(GameObject target)
	{
		if (bundle != null)
		{
			target.GetComponent<GetThumbnail>().tex = bundle.Load(target.transform.name) as Texture2D;
		}
	}

	// Update is called once per frame
	void Update () 
	{
		if (www != null)
		{
			if (!www.isDone)
			{
				progress = www.progress* 100.0f;
				progress_label.text = Mathf.RoundToInt(progress) + "%";
			}
		}
	}
}
