// The start: boots the app on the engine stand-in and reads typed commands as the phone's touch screen and keys.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
	static void Main(string[] args)
	{
		// The first argument is the folder that stands for the phone's storage (default "data");
		// the optional second is the proxy that all downloads go through.
		Boot(args.Length > 0 ? args[0] : "data", args.Length > 1 ? args[1] : null);
		string line;
		// HasQuit is checked before each read, so after "quit" or any other quit no further line
		// is read; the loop also ends when input runs out.
		while (!Engine.HasQuit && (line = Console.ReadLine()) != null)
		{
			Command(line);
		}
		// When input runs out without a quit, the app is still quit, so the run ends the same way
		// as it does after "quit".
		if (!Engine.HasQuit)
		{
			Application.Quit();
		}
	}

	// proxy: where the app's downloads go; the content server in stubs/ when not given.
	public static void Boot(string dataPath, string proxy = null)
	{
		Directory.CreateDirectory(dataPath);
		Application.persistentDataPath = Path.GetFullPath(dataPath);
		// With no proxy given, the local content server serves files from stubs/content beside the
		// program, on a port the system picks; a second Boot reuses that port.
		Engine.Proxy = proxy ?? "http://127.0.0.1:" + ContentServer.Start(Path.Combine(AppContext.BaseDirectory, "stubs", "content"));
		// Clearing the scene and any alerts left from before lets Boot be called again and start
		// from nothing.
		Engine.Clear();
		EtceteraAndroid.Alerts.Clear();
		Scenes.Register();
		Application.LoadLevel("Boot");
		// Frames run until the Boot scene has loaded and everything it started has settled.
		Engine.RunUntilIdle();
	}

	public static void Command(string line)
	{
		// Only the first space splits, so the argument keeps its own spaces: "tap
		// Preview/CloseButton" gives command "tap" and argument "Preview/CloseButton".
		string[] words = line.Trim().Split(' ', 2);
		string arg = words.Length > 1 ? words[1] : string.Empty;
		switch (words[0])
		{
			case "tap":
				// OnClick goes to every MonoBehaviour on the object, as a tap would reach the
				// UIButton or UIToggle there; an unknown name prints a message, and nothing is
				// sent.
				Find(arg)?.SendMessage("OnClick");
				break;
			case "answer":
				if (!EtceteraAndroid.Answer(arg))
				{
					Console.WriteLine("No alert has the button " + arg);
				}
				break;
			case "back":
				// The Escape key counts as pressed for the next frame only, because each frame
				// empties Keys.
				Engine.Keys.Add(KeyCode.Escape);
				break;
			case "swipe":
				GameObject pages = Find("Pages");
				if (pages != null)
				{
					// ZoomHandler divides clipOffset.x by Screen.width and rounds, so "swipe 1"
					// from page 0 gives clipOffset.x = Screen.width and PageNumber 1; a negative N
					// swipes back.
					pages.GetComponent<UIPanel>().clipOffset.x += float.Parse(arg) * Screen.width;
					// The panel's position moves by the same amount the other way, so the two
					// values stay in step.
					pages.transform.localPosition.x -= float.Parse(arg) * Screen.width;
				}
				break;
			case "pinch":
				PinchGesture gesture = new PinchGesture();
				gesture.Delta = float.Parse(arg);
				Find("Pages")?.SendMessage("OnPinch", gesture);
				break;
			case "show":
				// Each active root is printed with its active descendants; the alerts that are
				// still open follow.
				Engine.Objects().Where(g => g.transform.parent == null).ToList().ForEach(g => Show(g, string.Empty));
				EtceteraAndroid.Alerts.ForEach(a => Console.WriteLine("Alert: " + string.Join(" | ", a)));
				break;
			case "quit":
				Application.Quit();
				// The return skips the frames below, since the app has quit.
				return;
			default:
				Console.WriteLine("Commands: tap NAME, tap PARENT/NAME, answer BUTTON, back, swipe N, pinch D, show, quit");
				break;
		}
		// Every command is followed by frames until idle, so its effects (coroutines, downloads,
		// scene loads) finish before the next command is read.
		Engine.RunUntilIdle();
	}

	// An active object by NAME, or by PARENT/NAME with as many parents as it takes.
	public static GameObject Find(string path)
	{
		string[] names = path.Split('/');
		// The last name must match the object itself and each earlier name its next ancestor, so a
		// partial path like "MenuAd/CloseButton" tells apart buttons with the same name; the first
		// match in parent-before-child order wins.
		GameObject found = Engine.Objects().FirstOrDefault(g => Matches(g.transform, names, names.Length - 1));
		if (found == null)
		{
			Console.WriteLine("No active object " + path);
		}
		return found;
	}

	static bool Matches(Transform t, string[] names, int last)
	{
		// Example with names ["Preview","CloseButton"]: CloseButton matches names[1], its parent
		// Preview matches names[0], and last becomes -1, which ends the check as a match.
		return last < 0 || (t != null && t.name == names[last] && Matches(t.parent, names, last - 1));
	}

	static void Show(GameObject go, string indent)
	{
		string line = indent + go.name;
		// Each component can add at most one tag to the line, in the order the components were
		// added; a Transform is shown only when its x scale is not 1.
		foreach (Component c in go.GetComponents<Component>())
		{
			if (c is UILabel)
			{
				line += " \"" + ((UILabel)c).text + "\"";
			}
			else if (c is Transform && ((Transform)c).localScale.x != 1)
			{
				line += " scale=" + ((Transform)c).localScale.x;
			}
			else if (c is UISprite)
			{
				line += " sprite=" + ((UISprite)c).spriteName;
			}
			else if (c is UITexture)
			{
				Texture tex = ((UITexture)c).mainTexture;
				// A texture that is missing or destroyed prints "none", because Unity objects test
				// false once destroyed.
				line += " texture=" + (tex ? tex.name : "none");
			}
			else if (c is UIToggle)
			{
				line += ((UIToggle)c).value ? " [on]" : " [off]";
			}
			else if (c is UITweener)
			{
				line += " " + c.GetType().Name + "=" + ((UITweener)c).direction;
			}
			else if (c is UIButton && !((UIButton)c).isEnabled)
			{
				line += " (disabled)";
			}
		}
		Console.WriteLine(line);
		// Only children whose own active flag is set are printed, so hidden windows and their
		// contents are left out.
		foreach (Transform child in go.transform.children.Where(t => t.gameObject.activeSelf))
		{
			Show(child.gameObject, indent + "  ");
		}
	}
}
