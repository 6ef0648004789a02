// Stands in for the Unity engine: objects, components, messages and coroutines as Unity gives them to the scripts. No rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		string objectName;
		internal bool destroyed;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static void Destroy(Object o)
		{
			if (o)
			{
				Engine.doomed.Add(o);
			}
		}

		public static Object Instantiate(Object original)
		{
			return Engine.Copy((GameObject)original);
		}
	}

	public class GameObject : Object
	{
		/// <summary>
		/// Any string works as a tag here, while Unity throws for a tag that is not defined in the
		/// project.
		/// </summary>
		public string tag = "Untagged";
		internal List<Component> components = new List<Component>();
		internal bool active = true;
		Transform ownTransform;

		public GameObject(string name)
		{
			this.name = name;
			ownTransform = new Transform();
			ownTransform.gameObject = this;
			components.Add(ownTransform);
			Engine.Roots.Add(this);
		}

		public Transform transform
		{
			get { return ownTransform; }
		}

		public bool activeSelf
		{
			get { return active; }
		}

		public bool activeInHierarchy
		{
			get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		// Receives messages: active, in the scene and not being built.
		internal bool live
		{
			get { return !destroyed && !Engine.Loading && activeInHierarchy && Engine.Roots.Contains(Root()); }
		}

		GameObject Root()
		{
			return transform.parent == null ? this : transform.parent.gameObject.Root();
		}

		public void SetActive(bool value)
		{
			active = value;
			Engine.Sync(this);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			return (T)AddComponent(typeof(T));
		}

		internal Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			Engine.Sync(this);
			return c;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public T[] GetComponents<T>()
		{
			return components.OfType<T>().ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentsInChildren<T>().FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return Engine.Tree(this).Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
		}

		public void SendMessage(string method)
		{
			SendMessage(method, null);
		}

		public void SendMessage(string method, object value)
		{
			foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
			{
				// A method that no component has is skipped without a word; Unity logs an error
				// for a SendMessage that has no receiver.
				Engine.Send(b, method, value);
			}
		}

		public static GameObject Find(string name)
		{
			return Engine.Objects().FirstOrDefault(g => g.name == name);
		}

		public static GameObject FindWithTag(string tag)
		{
			return Engine.Objects().FirstOrDefault(g => g.tag == tag);
		}
	}

	public class Component : Object
	{
		GameObject owner;

		public GameObject gameObject
		{
			get { return owner; }
			internal set { owner = value; }
		}

		public Transform transform
		{
			get { return owner.transform; }
		}

		public override string name
		{
			get { return owner.name; }
			set { owner.name = value; }
		}

		public T GetComponent<T>()
		{
			return owner.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return owner.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return owner.GetComponentsInChildren<T>();
		}

		public void SendMessage(string method)
		{
			owner.SendMessage(method);
		}
	}

	public class Transform : Component
	{
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		internal List<Transform> children = new List<Transform>();
		Transform parentTransform;

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				if (parentTransform != null)
				{
					parentTransform.children.Remove(this);
				}
				Engine.Roots.Remove(gameObject);
				// The local position stays as it was when the parent changes; Unity's parent
				// setter keeps the world position instead, which changes localPosition.
				parentTransform = value;
				if (value != null)
				{
					value.children.Add(this);
				}
				else
				{
					Engine.Roots.Add(gameObject);
				}
				Engine.Sync(gameObject);
			}
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public Transform FindChild(string name)
		{
			return children.Find(t => t.name == name);
		}
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;
		internal bool awoken;
		internal bool started;
		internal bool on;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				isEnabled = value;
				Refresh();
			}
		}

		// Sends Awake the first time the object is live, then OnEnable or OnDisable as that changes.
		internal void Refresh()
		{
			if (gameObject.live && !awoken)
			{
				awoken = true;
				Engine.Send(this, "Awake");
			}
			bool now = gameObject.live && isEnabled;
			if (now != on)
			{
				on = now;
				Engine.Send(this, now ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine();
			c.owner = this;
			c.routine = routine;
			Engine.Routines.Add(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Engine.Routines.ForEach(c => c.done |= c.routine == routine);
		}

		public void StopAllCoroutines()
		{
			Engine.Routines.ForEach(c => c.done |= c.owner == this);
		}
	}

	public class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		object wait;
		int frame;
		float until;

		// What a routine yields decides when it goes on: always on a later frame.
		internal bool Ready
		{
			get
			{
				if (Time.frameCount <= frame)
				{
					return false;
				}
				if (wait is WWW)
				{
					return ((WWW)wait).isDone;
				}
				if (wait is Coroutine)
				{
					return ((Coroutine)wait).done;
				}
				return Time.time >= until;
			}
		}

		internal void Step()
		{
			try
			{
				done = !routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.Log("Exception: " + e);
				done = true;
			}
			if (!done)
			{
				wait = routine.Current;
				frame = Time.frameCount;
				until = wait is WaitForSeconds ? Time.time + ((WaitForSeconds)wait).seconds : 0;
			}
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}
}
