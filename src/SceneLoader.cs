/*
 * Logs the screen size at startup, then loads the "Menu" scene.
 */
using UnityEngine;

public class SceneLoader : MonoBehaviour
{
	void Start()
	{
		Debug.Log("Screen Width: " + Screen.width);
		Debug.Log("Screen Height: " + Screen.height);
		Application.LoadLevel("Menu");
	}
}
