// The engine's part of the start: the boot and "Menu" scenes and the "Item_Inventory" prefab, built as the editor wires them.
using UnityEngine;
using Direction = AnimationOrTween.Direction;

public static class Scenes
{
	public static void Register()
	{
		// Application.LoadLevel with one of these names makes the engine call the builder on the
		// next frame, after it has cleared the old scene.
		Engine.Scenes["Boot"] = Boot;
		Engine.Scenes["Menu"] = Menu;
	}

	static void Boot()
	{
		// The boot scene is a single object that carries SceneLoader.
		Add<SceneLoader>("SceneLoader", null);
	}

	static void Menu()
	{
		GameObject handler = Add("ScriptsHandler", null);
		// The tag is needed because GetTexture and GetThumbnail reach the manager through
		// FindWithTag("ScriptsManager").
		handler.tag = "ScriptsManager";
		ScriptsManager sm = handler.AddComponent<ScriptsManager>();
		// IAP must share this object with ScriptsManager, since a finished purchase calls
		// GetComponent<ScriptsManager>() on its own object.
		handler.AddComponent<IAP>();
		handler.AddComponent<NotificationScript>();

		GameObject menu = Add("Menu", null);
		sm.Menu_Root = menu;
		// Home's tween starts in Reverse and the other three pages' tweens start Forward.
		sm.Home = Page("Home", menu, Direction.Reverse);
		sm.Shop = Page("Shop", menu, Direction.Forward);
		sm.Collection = Page("Collection", menu, Direction.Forward);
		sm.Helps = Page("Helps", menu, Direction.Forward);
		// The four tabs share toggle group 1, so switching one on switches the others off; HomeTab
		// alone starts on, set in its Start.
		sm.HomeToggle = Tab("HomeTab", menu, sm, "HomeButtonPressed", true);
		sm.ShopToggle = Tab("ShopTab", menu, sm, "ShopButtonPressed", false);
		sm.CollectionToggle = Tab("CollectionTab", menu, sm, "CollectionButtonPressed", false);
		sm.HelpToggle = Tab("HelpsTab", menu, sm, "HelpsButtonPressed", false);

		// The label named "Description" under Home is the one given to the manager as
		// ShopDescription.
		sm.ShopDescription = Add<UILabel>("Description", sm.Home);
		MenuPreviewHandler homeCover = Add<MenuPreviewHandler>("HomeCover", sm.Home);
		homeCover.manager = sm;
		homeCover.tex = homeCover.gameObject.AddComponent<UITexture>();
		Button("ScanButton", sm.Home, sm, "ScanButtonPressed");
		sm.YearGrid = Add<UIGrid>("YearGrid", sm.Shop);
		sm.ItemGrid = Add("ItemGrid", sm.Shop);
		Button("RefreshButton", sm.Shop, sm, "Refresh");
		sm.CollectionGrid = Add<UIGrid>("CollectionGrid", sm.Collection);
		Button("RemoveButton", sm.Collection, sm, "RemoveContent");
		sm.CloseDeleteButton = Button("CloseDeleteButton", sm.Collection, sm, "DeleteButtonsClose").gameObject;
		// The delete-closing button starts hidden.
		sm.CloseDeleteButton.SetActive(false);

		GameObject preview = Add("Preview", menu);
		sm.PreviewWindowGo = preview;
		sm.PreviewImagesGO = Button("Images", preview, sm, "PreviewPressed").gameObject;
		sm.PreviewImagesGO.AddComponent<TweenScale>();
		sm.PreviewImagesGO.AddComponent<TweenPosition>();
		sm.PreviewCover = Add<UITexture>("Cover", sm.PreviewImagesGO);
		// The manager's Preview array decides how many images exist: Preview1 to PreviewN, all
		// under Images.
		for (int i = 0; i < sm.Preview.Length; i++)
		{
			sm.Preview[i] = Add<UITexture>("Preview" + (i + 1), sm.PreviewImagesGO);
		}
		sm.PreviewTitle = Add<UILabel>("Title", preview);
		sm.PreviewDescription = Add<UILabel>("Description", preview);
		sm.PreviewFreeButton = Add<UIButton>("FreeButton", preview);
		sm.PreviewPurchaseButton = Add<UIButton>("PurchaseButton", preview);
		sm.PreviewPurchaseButton.gameObject.AddComponent<UISprite>();
		Button("CloseButton", preview, sm, "PreviewClose");
		// The window is switched off once it has all its children; because the scene is built
		// while loading, none of its behaviours gets Awake until the window is first shown.
		preview.SetActive(false);

		sm.AdsWindowGo = Add("MenuAd", menu);
		sm.AdsWindowGo.AddComponent<TweenAlpha>();
		Add<AdsImage>("Texture", sm.AdsWindowGo).gameObject.AddComponent<UITexture>();
		Button("CloseButton", sm.AdsWindowGo, sm, "CloseAds");
		sm.AdsWindowGo.SetActive(false);

		GameObject templates = Add("Templates", menu);
		// The templates sit under an inactive parent, so their own behaviours never run; only
		// copies made with Instantiate do, and a copy's public fields point into the copy itself.
		sm.YearPrefab = Add("YearPrefab", templates);
		// Year toggles use group 2, so years exclude one another without touching the tabs in
		// group 1.
		sm.YearPrefab.AddComponent<UIToggle>().group = 2;
		// The copy of this year toggle keeps its CustomToggledObject list active only while the
		// toggle is on.
		sm.YearPrefab.AddComponent<CustomToggledObject>();
		Add<UILabel>("Label", sm.YearPrefab);
		sm.ItemContainerPrefab = Add("ItemContainerPrefab", templates);
		sm.ItemContainerPrefab.AddComponent<TweenPosition>();
		Add<UIGrid>("Grid", sm.ItemContainerPrefab);
		sm.ItemShopPrefab = Add("ItemShopPrefab", templates);
		sm.ItemShopPrefab.AddComponent<ItemShop>();
		sm.ItemShopPrefab.AddComponent<TweenPosition>();
		Add<UITexture>("Cover", sm.ItemShopPrefab).gameObject.AddComponent<UIButton>();
		Add<UILabel>("Label", sm.ItemShopPrefab);
		Add<TweenColor>("Loading", sm.ItemShopPrefab);
		Add<UIButton>("PurchaseButton", sm.ItemShopPrefab).gameObject.AddComponent<UISprite>();
		templates.SetActive(false);

		Reader(sm, menu);
		// The fallback texture is named so that "show" prints texture=ErrorImage where it is used.
		sm.ErrorImage = new Texture2D(1, 1);
		sm.ErrorImage.name = "ErrorImage";

		// The object is built as a root, and AddPrefab then takes it out of the scene, so it never
		// gets messages and only its copies appear.
		GameObject item = Add("Item_Inventory", null);
		Item_Inventory inventory = item.AddComponent<Item_Inventory>();
		// The Cover button targets this Item_Inventory; on copy, the delegate's target is remapped
		// to the copy's own component, so each copy opens its own content.
		Button("Cover", item, inventory, "OpenContent").gameObject.AddComponent<UITexture>();
		Add<UILabel>("Title", item);
		Add<UILabel>("Progress", item);
		Add<UIButton>("DeleteButton", item);
		Add<UISprite>("DownloadIcon", item);
		Engine.AddPrefab("Item_Inventory", item);
	}

	static void Reader(ScriptsManager sm, GameObject menu)
	{
		GameObject reader = Add("Reader", null);
		sm.Reader_Root = reader;
		ABManager ab = reader.AddComponent<ABManager>();
		sm.abManager = ab;
		ab.Root = reader;
		ab.Menu_Root = menu;
		// Pages carries the UIPanel whose clipOffset ZoomHandler reads and the "swipe" command
		// moves.
		ab.ScrollViewGO = Add("Pages", reader);
		ab.ScrollViewGO.AddComponent<UIPanel>();
		ZoomHandler zoom = ab.ScrollViewGO.AddComponent<ZoomHandler>();
		ab.ScrollViewGO.AddComponent<MoveAreaController>();
		// PageStrip places page N at (N - 1) * Screen.width, which matches ZoomHandler's rounding
		// of clipOffset.x / Screen.width to a page index.
		ab.ckwrapContent = Add<CKWrapContent>("PageStrip", ab.ScrollViewGO);
		ab.ThumbnailGO = Add("Thumbnails", reader);
		// The thumbnails have their own strip and panel, apart from the page strip.
		ab.thumbnailWrapContent = Add<CKWrapContent>("ThumbnailStrip", ab.ThumbnailGO);
		ab.totalpage_label = Add<UILabel>("TotalPages", reader);
		ab.progress_label = Add<UILabel>("Progress", reader);
		Button("BackButton", reader, ab, "BackToMenu");

		Banner banner = Add<TweenPosition>("Banner", reader).gameObject.AddComponent<Banner>();
		banner.zoomhandler = zoom;
		banner.ckwrapcontent = ab.ckwrapContent;
		Button("Texture", banner.gameObject, banner, "OpenURL").gameObject.AddComponent<UITexture>();
		banner.CloseButton = Button("CloseButton", banner.gameObject, banner, "CloseAds").gameObject.AddComponent<UISprite>();
		// Banner_ads sits on the reader and gives its Banner the first banner of the issue.
		reader.AddComponent<Banner_ads>().banner = banner;

		// Advertisement and EventHandler share the one ZoomHandler and compare each item's page -
		// 1 with its PageNumber in every Update.
		Advertisement ads = reader.AddComponent<Advertisement>();
		ads.zoomhandler = zoom;
		ads.ProductPanel = Add("Product", reader);
		ads.ProductName = Add<UILabel>("Name", ads.ProductPanel);
		ads.PriceSG = Add<UILabel>("PriceSG", ads.ProductPanel);
		ads.PriceMY = Add<UILabel>("PriceMY", ads.ProductPanel);
		ads.Description = Add<UILabel>("Description", ads.ProductPanel);
		ads.ProductImage = Add<AdsImage>("Image", ads.ProductPanel);
		ads.ProductImage.gameObject.AddComponent<UITexture>();
		Button("BuyButton", ads.ProductPanel, ads, "Buy");
		EventHandler events = reader.AddComponent<EventHandler>();
		events.zoomhandler = zoom;
		events.EventButton = Button("EventButton", reader, events, "OpenEvent").gameObject;
		// The reader starts hidden, so its Update-driven ads and event button do nothing while the
		// menu is shown.
		reader.SetActive(false);
	}

	static GameObject Add(string name, GameObject parent)
	{
		GameObject go = new GameObject(name);
		// The new object starts as a scene root, and setting a parent moves it out of the roots
		// and under that parent.
		go.transform.parent = parent == null ? null : parent.transform;
		return go;
	}

	static T Add<T>(string name, GameObject parent) where T : Component, new()
	{
		return Add(name, parent).AddComponent<T>();
	}

	static UIButton Button(string name, GameObject parent, MonoBehaviour target, string method)
	{
		UIButton button = Add<UIButton>(name, parent);
		// The click calls the method by name through reflection, with no arguments; if the target
		// has no such method, nothing happens.
		button.onClick.Add(new EventDelegate(target, method));
		return button;
	}

	static GameObject Page(string name, GameObject parent, Direction direction)
	{
		GameObject page = Add(name, parent);
		page.AddComponent<TweenPosition>().direction = direction;
		return page;
	}

	static UIToggle Tab(string name, GameObject parent, ScriptsManager sm, string method, bool on)
	{
		UIToggle toggle = Button(name, parent, sm, method).gameObject.AddComponent<UIToggle>();
		toggle.group = 1;
		// startsActive is applied in the toggle's Start, after the scene is built.
		toggle.startsActive = on;
		return toggle;
	}
}
