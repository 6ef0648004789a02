using UnityEngine;

/// <summary>
/// On the reader's page scroll view: the page in view, counting from 0.
/// </summary>
public class ZoomHandler : MonoBehaviour
{
	public int PageNumber
	{
		get
		{
			return Mathf.RoundToInt(GetComponent<UIPanel>().clipOffset.x / Screen.width);
		}
	}
}
