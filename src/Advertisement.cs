using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shows the product on its page (an item's page counts from 1); the buy button opens its
/// link.
/// </summary>
public class Advertisement : MonoBehaviour
{
	public ZoomHandler zoomhandler;
	public GameObject ProductPanel;
	public UILabel ProductName;
	public UILabel PriceSG;
	public UILabel PriceMY;
	public UILabel Description;
	public AdsImage ProductImage;
	private List<Item> products = new List<Item>();
	private Item shown;

	public void SetValue(List<Item> list)
	{
		products = list;
		shown = null;
	}

	void Update()
	{
		Item product = products.Find(p => p.page - 1 == zoomhandler.PageNumber);
		ProductPanel.SetActive(product != null);
		if (product != null && product != shown)
		{
			shown = product;
			ProductName.text = product.name;
			PriceSG.text = product.price_sg;
			PriceMY.text = product.price_my;
			Description.text = product.description;
			StartCoroutine(ProductImage.SetImage(product.image));
		}
	}

	public void Buy()
	{
		Debug.Log("Buy " + shown.name);
		Application.OpenURL(shown.link);
	}
}
