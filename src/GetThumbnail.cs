using UnityEngine;

/// <summary>
/// A thumbnail of the reader; its texture comes from the bundle under its own name.
/// </summary>
public class GetThumbnail : MonoBehaviour
{
	public Texture2D tex;

	void OnEnable()
	{
		GameObject.FindWithTag("ScriptsManager").GetComponent<ScriptsManager>().abManager.AssignThumbnail(gameObject);
		GetComponent<UITexture>().mainTexture = tex;
	}
}
