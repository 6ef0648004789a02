/*
 * Ad banner that slides in near the end of a book and opens its link when clicked. Awake and
 * SetAds hide the banner when there is no network; otherwise SetAds keeps the link and downloads
 * the image into the child "Texture". Each frame Update reads the current page and page count,
 * picks the close-button sprite from the tween's direction, and plays the tween forward once
 * inside the last 15 pages. playOnce is cleared when the object is disabled.
 */
using UnityEngine;
using System.Collections;

public class Banner : MonoBehaviour 
{
	public int currentpage;
	public int totalpage;
	public UISprite CloseButton;
	public ZoomHandler zoomhandler;
	public CKWrapContent ckwrapcontent;
	public TweenPosition tweenpos;
	public string ads_path;
	public string img_path;
	public bool playOnce;

	public void SetAds(string ads_url,string img_url)
	{

		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			ads_path = ads_url;
			img_path = img_url;
			StartCoroutine(Download_Ads_image(img_path));
		}else
		{
			gameObject.SetActive (false);
			Debug.Log("Banner off line");
		}
	}

	IEnumerator Download_Ads_image(string url)
	{
		WWW www = new WWW(url);
		yield return www;
		if (www.error != null)
		{
			Debug.Log("Ads download error: " + www.error);
		}else
		{
			// Requires a child named "Texture" carrying a UITexture.
			transform.FindChild("Texture").GetComponent<UITexture>().mainTexture = www.texture;
		}
		www.Dispose();
	}

	public void CloseAds()
	{
		// Toggle reverses the tween, and Update then swaps the close-button sprite to match the
		// new direction.
		tweenpos.Toggle();
	}

	// Use this for initialization
	void Awake ()
	{
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			tweenpos = GetComponent<TweenPosition>();
			tweenpos.PlayReverse();
			CloseButton.spriteName = "GM-ad-Button-1";
		}else
		{	
			gameObject.SetActive (false);
			Debug.Log("Banner off line");
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		currentpage = zoomhandler.PageNumber;
		totalpage = ckwrapcontent.totalPage;
		
		if (tweenpos.direction == AnimationOrTween.Direction.Reverse)
		{
			CloseButton.spriteName = "GM-ad-Button-1";
		}else if (tweenpos.direction == AnimationOrTween.Direction.Forward)
		{
			CloseButton.spriteName = "GM-ad-Button-2";
		}

		// True when currentpage is 1 to 15 below totalpage; with 40 pages, pages 25 through 39
		// match.
		if (currentpage == totalpage - 1 || currentpage == totalpage - 2
		    || currentpage == totalpage - 3 || currentpage == totalpage - 4
		    || currentpage == totalpage - 5 || currentpage == totalpage - 6
		    || currentpage == totalpage - 7 || currentpage == totalpage - 8
		    || currentpage == totalpage - 9 || currentpage == totalpage - 10
		    || currentpage == totalpage - 11 || currentpage == totalpage - 12
		    || currentpage == totalpage - 13 || currentpage == totalpage - 14
		    || currentpage == totalpage - 15)
		{
			// Without this flag the tween would restart every frame, so a closed banner stays
			// closed until the object is disabled.
			if(!playOnce)
			{
				tweenpos.PlayForward();
				playOnce = true;
			}
		}
	}
	void OnDisable()
	{
		playOnce = false;
	}

	public void OpenURL()
	{
		Debug.Log("open " + ads_path);
		Application.OpenURL(ads_path);
	}
}
