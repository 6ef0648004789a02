using UnityEngine;

/// <summary>
/// A page of the reader; its texture comes from the bundle under its parent's name.
/// </summary>
public class GetTexture : MonoBehaviour
{
	public Texture2D tex;

	void OnEnable()
	{
		GameObject.FindWithTag("ScriptsManager").GetComponent<ScriptsManager>().abManager.AssignTexture(gameObject);
		GetComponent<UITexture>().mainTexture = tex;
	}
}
