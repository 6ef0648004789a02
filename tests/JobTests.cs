/*
 * Each test boots the app with Program.Boot into a new temporary data folder, drives it with text
 * commands through Program.Command ("tap" with an object path, "swipe", "pinch", "answer",
 * "back"), then inspects the resulting objects, PlayerPrefs, saved files and captured console
 * output. Console output, Application.internetReachability, Engine and the static PlayerPrefs are
 * all shared process-wide, so the assembly attribute turns off parallel runs. Without it, one
 * test's log or offline setting would leak into another test running at the same time. Dispose
 * undoes the two pieces of state a test leaves behind.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a job of the app, each driving the scene that the start builds through the start's commands.
public class JobTests : IDisposable
{
	/// <summary>
	/// The newest issue in the catalogue. It is the free one, so tests add it without going through
	/// billing.
	/// </summary>
	const string Latest = "talrara2026_12";
	/// <summary>
	/// xUnit makes a new instance for each test, so every test gets an empty folder. Saved covers
	/// and the UnityCache of downloaded bundles are then looked for under this path.
	/// </summary>
	readonly string data = Directory.CreateTempSubdirectory("reader").FullName;
	readonly StringWriter log = new StringWriter();
	ScriptsManager sm;

	public JobTests()
	{
		// Debug.Log in the stub writes to Console, so log messages and OpenURL calls land in this
		// writer, where tests search them.
		Console.SetOut(log);
	}

	public void Dispose()
	{
		// One test sets NotReachable on this static field, and it would otherwise stay offline for
		// the tests that run after it.
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Directory.Delete(data, true);
	}

	/// <summary>
	/// A proxy that cannot be reached makes every http download in WWW fail. Calling Start a second
	/// time with the same folder stands for a later launch of the app.
	/// </summary>
	void Start(string proxy = null)
	{
		Program.Boot(data, proxy);
		sm = GameObject.Find("ScriptsHandler").GetComponent<ScriptsManager>();
	}

	static void Do(params string[] commands)
	{
		foreach (string command in commands)
		{
			Program.Command(command);
		}
	}

	static T Get<T>(string path)
	{
		return Program.Find(path).GetComponent<T>();
	}

	static string TextureName(string path)
	{
		return Get<UITexture>(path).mainTexture.name;
	}

	/// <summary>
	/// This is true only when the object found at the path is among the objects Engine.Objects()
	/// lists, not merely when it exists.
	/// </summary>
	static bool Shows(string path)
	{
		return Engine.Objects().Contains(Program.Find(path));
	}

	/// <summary>
	/// Only the second string of each recorded alert is searched, and a substring is enough to
	/// match.
	/// </summary>
	static bool Alerted(string message)
	{
		return EtceteraAndroid.Alerts.Any(a => a[1].Contains(message));
	}

	/// <summary>
	/// This adds the free issue to the collection, then taps its collection cover, which opens the
	/// reader.
	/// </summary>
	void OpenLatest()
	{
		Do("tap " + Latest + "/PurchaseButton", "tap CollectionGrid/" + Latest + "/Cover");
	}

	[Fact]
	public void Boot_PrintsScreenAndLoadsMenu()
	{
		Start();
		Assert.Contains("Screen Width: 720", log.ToString());
		Assert.Null(GameObject.Find("SceneLoader"));
		Assert.True(Shows("Menu"));
	}

	[Fact]
	public void Catalogue_FillsShopAndHome()
	{
		Start();
		// Years are listed newest first.
		Assert.Equal(new[] { "2026", "2025" }, sm.YearGrid.GetChildList().Select(t => t.name));
		Assert.Equal("December 2026", Get<UILabel>(Latest + "/Label").text);
		Assert.Equal(Latest + ".jpg", TextureName(Latest + "/Cover"));
		Assert.Equal("GM-Free-Button", Get<UISprite>(Latest + "/PurchaseButton").spriteName);
		Assert.Equal("GM-Bottom-Buy-Button-1", Get<UISprite>("talrara2026_11/PurchaseButton").spriteName);
		Assert.Equal("Comics & puzzles for the holidays", sm.ShopDescription.text);
		Assert.Equal(Latest + ".jpg", TextureName("HomeCover"));
		Assert.Contains(EtceteraAndroid.Notifications, n => n.StartsWith("The January issue is out"));
		Assert.Equal("menu.jpg", TextureName("MenuAd/Texture"));
	}

	[Fact]
	public void Catalogue_ServerUnreachable_Alerts()
	{
		// Port 1 on loopback refuses the connection, so the catalogue download gets an error and
		// Data stays empty. A later tap on the home cover then hits the offline alert.
		Start("http://127.0.0.1:1");
		Assert.True(Alerted("Try check your internet connection"));
		Assert.Empty(sm.Data);
		Do("tap HomeCover");
		Assert.True(Alerted("Your internet is not connected"));
	}

	[Fact]
	public void Tabs_SlidePagesAndSwitchYears()
	{
		Start();
		Do("tap ShopTab");
		Assert.Equal(AnimationOrTween.Direction.Reverse, sm.Shop.GetComponent<TweenPosition>().direction);
		Assert.Equal(AnimationOrTween.Direction.Forward, sm.Home.GetComponent<TweenPosition>().direction);
		Assert.True(sm.ShopToggle.value);
		Assert.False(sm.HomeToggle.value);
		Assert.False(Shows("2025_parent"));
		Do("tap 2025");
		Assert.False(Shows("2026_parent"));
		Assert.Equal("December 2025", Get<UILabel>("2025_parent/Grid/talrara2025_12/Label").text);
		Assert.Equal("talrara2025_12.jpg", TextureName("talrara2025_12/Cover"));
	}

	[Fact]
	public void Preview_FromShopCover_ShowsIssueImagesAndError()
	{
		Start();
		// The cover takes preview_url[0], and Preview[0..2] take urls 1 to 3. So breaking url 4
		// leaves Preview[3] showing ErrorImage while the other images load.
		sm.Data["talrara2026_11"].preview_url[4] += ".missing";
		Do("tap talrara2026_11/Cover");
		Assert.Equal("November 2026", sm.PreviewTitle.text);
		Assert.Equal("The robot league returns", sm.PreviewDescription.text);
		Assert.False(Shows("Preview/FreeButton"));
		Assert.Equal("GM-Buy-Button-1", Get<UISprite>("Preview/PurchaseButton").spriteName);
		Assert.Equal("1.jpg", sm.PreviewCover.mainTexture.name);
		Assert.Equal(new[] { "2.jpg", "3.jpg", "4.jpg" }, sm.Preview.Take(3).Select(p => p.mainTexture.name));
		Assert.Same(sm.ErrorImage, sm.Preview[3].mainTexture);
		Do("tap Images");
		Assert.Equal(AnimationOrTween.Direction.Reverse, sm.PreviewImagesGO.GetComponent<TweenScale>().direction);
		Do("tap Preview/CloseButton");
		Assert.False(Shows("Preview"));

		// Another issue's preview while this one's images still load: only the last issue's five stay.
		Program.Find(Latest + "/Cover").SendMessage("OnClick");
		Do("tap talrara2026_11/Cover");
		// This holds one issue's five images: the preview cover plus four preview images.
		Assert.Equal(5, sm.CachedPreview.Count);
	}

	[Fact]
	public void Preview_FromHomeCover_FreeButtonAddsIssue()
	{
		Start();
		Do("tap HomeCover");
		Assert.Equal("December 2026", sm.PreviewTitle.text);
		Assert.False(Shows("Preview/PurchaseButton"));
		Do("tap Preview/FreeButton");
		Assert.Equal(new[] { Latest }, sm.Inventory);
		Assert.False(Shows("Preview"));
	}

	[Fact]
	public void FreeIssue_AddedOnceWithCoverAndBundleDetails()
	{
		Start();
		string cover = sm.Data[Latest].cover_url;
		// A broken cover url keeps the item unfinished and logs retries. The count is only bounded
		// to 1–9, not fixed. Restoring the url and running until idle lets a retry save the jpg.
		sm.Data[Latest].cover_url += ".missing";
		Do("tap " + Latest + "/PurchaseButton");
		Assert.False(Get<Item_Inventory>("CollectionGrid/" + Latest).downloadFinish);
		Assert.InRange(log.ToString().Split("Cover Error and Retry").Length - 1, 1, 9);
		sm.Data[Latest].cover_url = cover;
		Engine.RunUntilIdle();
		Assert.True(File.Exists(Path.Combine(data, Latest + ".jpg")));
		// A second tap on the same free issue must not add a second inventory entry or grid child.
		Do("tap " + Latest + "/PurchaseButton");
		Assert.Equal(new[] { Latest }, sm.Inventory);
		Assert.Equal(1, sm.CollectionGrid.transform.childCount);
		Assert.Equal("G2026_12", Get<UILabel>("CollectionGrid/" + Latest + "/Title").text);
		Assert.True(File.Exists(Path.Combine(data, Latest + ".jpg")));
		// _Status holds the bundle url, and _TotalPages holds the page count of that bundle.
		Assert.EndsWith("bundles/" + Latest + ".zip", PlayerPrefs.GetString(Latest + "_Status"));
		Assert.Equal(24, PlayerPrefs.GetInt(Latest + "_TotalPages"));
		Assert.True(sm.CollectionToggle.value);
	}

	[Fact]
	public void PaidIssue_RefusedByBilling_UnlessATestLetsItThrough()
	{
		Start();
		// By default billing refuses the purchase, so nothing is stored. LetPurchaseThrough opens
		// the path for this one product id only.
		Do("tap talrara2026_11/PurchaseButton");
		Assert.Empty(sm.Inventory);
		Assert.Equal(0, PlayerPrefs.GetInt("talrara2026_11_Purchased"));

		StoreBilling.LetPurchaseThrough("issue_2026_11");
		Do("tap talrara2026_11/PurchaseButton");
		Assert.Equal(1, PlayerPrefs.GetInt("talrara2026_11_Purchased"));
		Assert.True(File.Exists(Path.Combine(data, "talrara2026_11.jpg")));
		Do("tap CollectionGrid/talrara2026_11/Cover");
		Assert.True(sm.Reader_Root.activeSelf);
		Assert.Equal("4", Get<UILabel>("TotalPages").text);
	}

	[Fact]
	public void LaterStart_CollectionFromSavedCovers()
	{
		Start();
		Do("tap " + Latest + "/PurchaseButton");
		// A cover copied under another issue's id makes a second saved cover. The next Start
		// builds the collection from these files. Because that issue was never bought, it shows
		// the buy icon and opens a preview.
		File.Copy(Path.Combine(data, Latest + ".jpg"), Path.Combine(data, "talrara2025_12.jpg"));
		Start();
		Assert.Equal(new[] { Latest, "talrara2025_12" }, sm.CollectionGrid.GetChildList().Select(t => t.name));
		Assert.Equal(Latest + ".jpg", TextureName("CollectionGrid/" + Latest + "/Cover"));
		Assert.Equal("cloud-download-2", Get<UISprite>(Latest + "/DownloadIcon").spriteName);
		Assert.Equal("GM-Bottom-Buy-Button-1", Get<UISprite>("talrara2025_12/DownloadIcon").spriteName);
		Do("tap CollectionGrid/talrara2025_12/Cover");
		Assert.Equal("December 2025", sm.PreviewTitle.text);
	}

	[Fact]
	public void OpenIssue_DownloadsWithProgress_ThenFromCache()
	{
		Start();
		Do("tap " + Latest + "/PurchaseButton");
		Program.Find("CollectionGrid/" + Latest + "/Cover").SendMessage("OnClick");
		// The stub WWW finishes its download inside its constructor with progress 1. So after a
		// single frame the label already reads 100%.
		Engine.Frame();
		Assert.Equal("100%", Get<UILabel>(Latest + "/Progress").text);
		Engine.RunUntilIdle();
		Assert.True(sm.Reader_Root.activeSelf);
		Assert.False(sm.Menu_Root.activeSelf);
		Assert.Equal(1, PlayerPrefs.GetInt(Latest + "_Downloaded"));

		Do("tap BackButton");
		// With the proxy now unreachable, the reader can only open if LoadFromCacheOrDownload
		// finds the saved file for this url and version.
		Engine.Proxy = "http://127.0.0.1:1";
		Do("tap CollectionGrid/" + Latest + "/Cover");
		Assert.True(sm.Reader_Root.activeSelf);
	}

	[Fact]
	public void OpenIssue_FailedDownloadAlerts_BusyDownloadWaits()
	{
		Start();
		Do("tap " + Latest + "/PurchaseButton");
		// This points the stored bundle url at a file the server lacks. The WWW error text starts
		// with the status code, so the alert contains 404.
		PlayerPrefs.SetString(Latest + "_Status", "http://storage.example/gempakmagazine/bundles/missing.zip");
		Do("tap CollectionGrid/" + Latest + "/Cover");
		Assert.True(Alerted("404"));
		Assert.False(sm.Reader_Root.activeSelf);
		Assert.True(Shows(Latest + "/DownloadIcon"));

		// The flag is set by hand to stand for a download already running.
		sm.Downloading = true;
		Do("tap CollectionGrid/" + Latest + "/Cover");
		Assert.True(Alerted("Please wait until the current download completed"));
	}

	[Fact]
	public void Reader_PagesSwipePinchAndBack()
	{
		Start();
		OpenLatest();
		Assert.Equal("24", Get<UILabel>("TotalPages").text);
		Transform pages = Program.Find("PageStrip").transform;
		Transform thumbnails = Program.Find("ThumbnailStrip").transform;
		Assert.Equal(24, pages.childCount);
		for (int i = 0; i < 24; i++)
		{
			// Page strip child i and thumbnail i both show (i+1).jpg. For example, index 0 shows
			// 1.jpg.
			Assert.Equal(i + 1 + ".jpg", pages.GetChild(i).GetChild(0).GetComponent<UITexture>().mainTexture.name);
			Assert.Equal(i + 1 + ".jpg", thumbnails.GetChild(i).GetComponent<UITexture>().mainTexture.name);
		}
		ZoomHandler zoom = Get<ZoomHandler>("Pages");
		Do("swipe 3");
		Assert.Equal(3, zoom.PageNumber);
		Do("pinch 5");
		// The scale is compared to three decimal places.
		Assert.Equal(1.1f, zoom.transform.localScale.x, 3);
		Texture page = pages.GetChild(0).GetChild(0).GetComponent<UITexture>().mainTexture;
		Do("tap BackButton");
		Assert.True(sm.Menu_Root.activeSelf);
		Assert.False(sm.Reader_Root.activeSelf);
		// Going back unloads the bundle with its loaded objects, so the page texture is marked
		// destroyed and tests as false.
		Assert.False(page);
		Assert.Equal(0, zoom.PageNumber);
	}

	[Fact]
	public void ReaderAds_ProductEventAndBannerOnTheirPages()
	{
		Start();
		OpenLatest();
		Do("swipe 1");
		Assert.Equal("Sketch pens", Get<UILabel>("Product/Name").text);
		Assert.Equal("SGD 12", Get<UILabel>("Product/PriceSG").text);
		Assert.Equal("RM 30", Get<UILabel>("Product/PriceMY").text);
		Assert.Equal("Twelve colours", Get<UILabel>("Product/Description").text);
		Assert.Equal("product.jpg", TextureName("Product/Image"));
		Do("tap BuyButton", "swipe 1");
		Assert.Contains("OpenURL http://shop.example/pens", log.ToString());
		Assert.False(Shows("Product"));
		Do("tap EventButton");
		Assert.Contains("OpenURL http://events.example/contest", log.ToString());

		TweenPosition banner = Get<TweenPosition>("Banner");
		Do("swipe 6");
		Assert.Equal(AnimationOrTween.Direction.Reverse, banner.direction);
		Do("swipe 1");
		Assert.Equal(AnimationOrTween.Direction.Forward, banner.direction);
		Assert.Equal("banner.jpg", TextureName("Banner/Texture"));
		Do("tap Banner/CloseButton");
		Assert.Equal(AnimationOrTween.Direction.Reverse, banner.direction);
		Do("tap Banner/Texture");
		Assert.Contains("OpenURL http://shop.example/sale", log.ToString());
	}

	[Fact]
	public void ReaderAds_BannerHiddenOffline()
	{
		Start();
		// Only the app's own reachability check sees this value. The stub still downloads, so the
		// reader opens but the banner stays hidden.
		Application.internetReachability = NetworkReachability.NotReachable;
		OpenLatest();
		Assert.True(sm.Reader_Root.activeSelf);
		Assert.False(Shows("Banner"));
	}

	[Fact]
	public void Delete_RemoveEmptiesCacheOfDownloadedIssue()
	{
		Start();
		OpenLatest();
		Do("tap BackButton", "tap RemoveButton", "answer Remove");
		Assert.True(Shows("CloseDeleteButton"));
		Do("tap " + Latest + "/DeleteButton");
		// Downloaded bundles are kept under UnityCache/Shared, in a folder per url hash with a
		// file per version. Deleting the issue must leave no file there.
		Assert.Empty(Directory.GetFiles(Path.Combine(data, "UnityCache", "Shared"), "*", SearchOption.AllDirectories));
		Assert.True(Alerted("Content " + Latest + " deleted!"));
		Assert.True(Shows(Latest + "/DownloadIcon"));
		Do("tap CloseDeleteButton");
		Assert.False(Shows("CloseDeleteButton"));
	}

	[Fact]
	public void Refresh_ReplacesShopAndCovers()
	{
		Start();
		Texture2D cover = sm.CachedCover[Latest];
		Do("tap talrara2026_11/Cover", "tap Preview/CloseButton", "tap RefreshButton");
		// Refreshing destroys the old cover textures and fetches the catalogue again, so shop
		// years and issues are rebuilt without duplicates.
		Assert.False(cover);
		Assert.Equal(3, sm.CachedCover.Count);
		Assert.Equal(2, sm.YearGrid.transform.childCount);
		Assert.Equal(2, Program.Find("2026_parent/Grid").transform.childCount);
		Do("tap talrara2026_11/Cover");
		Assert.Equal(5, sm.CachedPreview.Count);
	}

	[Fact]
	public void MenuAd_CloseButtonHidesIt()
	{
		Start();
		Assert.True(Shows("MenuAd"));
		Do("tap MenuAd/CloseButton");
		Assert.False(Shows("MenuAd"));
	}

	[Fact]
	public void Notifications_OldCancelled_FutureScheduled_PastSkipped()
	{
		// A notification left from an earlier run must be cancelled at boot.
		EtceteraAndroid.Notifications.Add("left over");
		Start();
		Assert.DoesNotContain("left over", EtceteraAndroid.Notifications);
		Assert.Contains(EtceteraAndroid.Notifications, n => n.StartsWith("Meet the artists this Saturday"));
		int scheduled = EtceteraAndroid.Notifications.Count;
		// A time already in the past adds no notification.
		sm.GetComponent<NotificationScript>().NotificationMessage("old", DateTime.Now.AddMinutes(-1), false);
		Assert.Equal(scheduled, EtceteraAndroid.Notifications.Count);
	}

	[Fact]
	public void BackKey_QuitCleansPreviewsAndUnloadsBundle()
	{
		Start();
		Do("tap talrara2026_11/Cover", "tap Preview/CloseButton");
		OpenLatest();
		Texture page = Program.Find("PageStrip").transform.GetChild(0).GetChild(0).GetComponent<UITexture>().mainTexture;
		// The back key asks for confirmation first, so Cancel keeps the app running.
		Do("back", "answer Cancel");
		Assert.False(Engine.HasQuit);
		Do("back", "answer Quit");
		Assert.True(Engine.HasQuit);
		Assert.Empty(sm.CachedPreview);
		Assert.False(page);
	}

	[Fact]
	public void Scan_StoresLastSceneAndLoadsBlack()
	{
		Start();
		Do("tap ScanButton");
		Assert.Equal("Menu", PlayerPrefs.GetString("LastScene"));
		// The Black scene is missing, so loading it leaves no objects and logs the message.
		Assert.Empty(Engine.Objects());
		Assert.Contains("Scene Black is not in this build", log.ToString());
	}
}
