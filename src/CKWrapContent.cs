using UnityEngine;
using System.Collections;

/// <summary>
/// The reader's strip of pages or of thumbnails: items named 1 to totalPage, one page width apart,
/// each showing that page of the opened bundle.
/// </summary>
public class CKWrapContent : MonoBehaviour
{
	public int totalPage;

	public IEnumerator InitializeImages(int total)
	{
		Clear(total);
		for (int i = 1; i <= total; i++)
		{
			GameObject image = new GameObject("Texture");
			image.transform.parent = NewItem(i).transform;
			image.AddComponent<UITexture>();
			image.AddComponent<GetTexture>();
		}
		yield return 0;
	}

	public IEnumerator InitializeThumbnail(int total)
	{
		Clear(total);
		for (int i = 1; i <= total; i++)
		{
			GameObject thumbnail = NewItem(i);
			thumbnail.AddComponent<UITexture>();
			thumbnail.AddComponent<GetThumbnail>();
		}
		yield return 0;
	}

	void Clear(int total)
	{
		totalPage = total;
		for (int i = 0; i < transform.childCount; i++)
		{
			Destroy(transform.GetChild(i).gameObject);
		}
	}

	GameObject NewItem(int page)
	{
		GameObject item = new GameObject(page.ToString());
		item.transform.parent = transform;
		item.transform.localPosition = new Vector3((page - 1) * Screen.width, 0, 0);
		return item;
	}
}
