// Stands in for the NGUI interface kit: widgets keep their state, a tap is the OnClick message, tweens jump to their end.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UILabel : MonoBehaviour
{
	public string text;
}

public class UISprite : MonoBehaviour
{
	public string spriteName;
}

public class UITexture : MonoBehaviour
{
	public Texture mainTexture;
}

public class UIPanel : MonoBehaviour
{
	public Vector2 clipOffset;
}

public class EventDelegate
{
	public delegate void Callback();
	public MonoBehaviour target;
	public string methodName;
	Callback callback;

	public EventDelegate(Callback call)
	{
		callback = call;
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		this.target = target;
		this.methodName = methodName;
	}

	public static void Set(List<EventDelegate> list, Callback call)
	{
		list.Clear();
		list.Add(new EventDelegate(call));
	}

	public static void Execute(List<EventDelegate> list)
	{
		foreach (EventDelegate d in list.ToArray())
		{
			if (d.callback != null)
			{
				d.callback();
			}
			else
			{
				Engine.Send(d.target, d.methodName);
			}
		}
	}
}

public class UIButton : MonoBehaviour
{
	public static UIButton current;
	public List<EventDelegate> onClick = new List<EventDelegate>();
	/// <summary>
	/// Here isEnabled is a plain flag; in NGUI it follows whether the button's collider is enabled.
	/// </summary>
	public bool isEnabled = true;

	void OnClick()
	{
		if (isEnabled)
		{
			current = this;
			EventDelegate.Execute(onClick);
			current = null;
		}
	}
}

public class UIToggle : MonoBehaviour
{
	public int group;
	public bool startsActive;
	bool state;

	public bool value
	{
		get { return state; }
		set
		{
			state = value;
			if (value && group != 0)
			{
				foreach (UIToggle other in Engine.Behaviours().OfType<UIToggle>().Where(t => t != this && t.group == group))
				{
					other.state = false;
				}
			}
		}
	}

	void Start()
	{
		value = startsActive;
	}

	void OnClick()
	{
		value = group != 0 || !value;
	}
}

public class UIGrid : MonoBehaviour
{
	public enum Sorting
	{
		None,
		ReverseAlphabetic
	}

	public Sorting sorting;
	public bool repositionNow;

	public void AddChild(Transform t)
	{
		t.parent = transform;
		Reposition();
	}

	public void RemoveChild(Transform t)
	{
		t.parent = null;
	}

	public BetterList<Transform> GetChildList()
	{
		BetterList<Transform> list = new BetterList<Transform>();
		list.AddRange(transform.children);
		return list;
	}

	/// <summary>
	/// Here Reposition only puts the children in order; NGUI's UIGrid also lays them out at grid
	/// positions.
	/// </summary>
	public void Reposition()
	{
		if (sorting == Sorting.ReverseAlphabetic)
		{
			transform.children.Sort((a, b) => string.CompareOrdinal(b.name, a.name));
		}
	}

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}
}

public class BetterList<T> : List<T>
{
}

public class UITweener : MonoBehaviour
{
	public AnimationOrTween.Direction direction = AnimationOrTween.Direction.Forward;

	/// <summary>
	/// The Play methods only record the direction; nothing animates and nothing reports that a
	/// tween has finished.
	/// </summary>
	public void PlayForward()
	{
		direction = AnimationOrTween.Direction.Forward;
	}

	public void PlayReverse()
	{
		direction = AnimationOrTween.Direction.Reverse;
	}

	public void Toggle()
	{
		direction = (AnimationOrTween.Direction)(-(int)direction);
	}
}

public class TweenPosition : UITweener
{
}

public class TweenScale : UITweener
{
}

public class TweenAlpha : UITweener
{
}

public class TweenColor : UITweener
{
}

namespace AnimationOrTween
{
	public enum Direction
	{
		Reverse = -1,
		Toggle = 0,
		Forward = 1
	}
}
