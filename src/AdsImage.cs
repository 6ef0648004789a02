/*
 * Coroutine that downloads an image from a URL and, if it succeeds, shows it on this object's
 * UITexture.
 */
using UnityEngine;
using System.Collections;

public class AdsImage : MonoBehaviour 
{
	public IEnumerator SetImage(string url)
	{
		WWW www = new WWW(url);
		yield return www;
		if (www.error == null)
		{
			gameObject.GetComponent<UITexture>().mainTexture = www.texture;
		}
		www.Dispose();
	}
}
