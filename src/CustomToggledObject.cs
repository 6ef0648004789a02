using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps the objects in activate active exactly while the toggle beside it is on. Applied in
/// Update, so that the objects' own Start runs before they are first hidden.
/// </summary>
public class CustomToggledObject : MonoBehaviour
{
	public List<GameObject> activate = new List<GameObject>();

	void Update()
	{
		bool on = GetComponent<UIToggle>().value;
		foreach (GameObject go in activate)
		{
			go.SetActive(on);
		}
	}
}
