// Stands in for the Unity engine's player loop: the scene, its frames, scene loading, prefab copies and quitting.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>
		/// Time advances a fixed 1/30 second per frame, whatever the real time is, so
		/// WaitForSeconds(1) resumes after 30 frames; Unity's time follows the real clock.
		/// </summary>
		public const float Step = 1f / 30;
		public static string Proxy;
		public static bool HasQuit;
		public static Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
		public static List<KeyCode> Keys = new List<KeyCode>();
		public static List<Action> Later = new List<Action>();
		internal static List<GameObject> Roots = new List<GameObject>();
		internal static List<Coroutine> Routines = new List<Coroutine>();
		internal static List<Object> doomed = new List<Object>();
		internal static Dictionary<string, Object> Prefabs = new Dictionary<string, Object>();
		internal static bool Loading;
		static string nextLevel;

		internal static IEnumerable<GameObject> Tree(GameObject go)
		{
			return new[] { go }.Concat(go.transform.children.ToArray().SelectMany(t => Tree(t.gameObject)));
		}

		// Every active object of the scene, parents before their children.
		public static IEnumerable<GameObject> Objects()
		{
			return Roots.ToArray().SelectMany(Tree).Where(g => g.activeInHierarchy);
		}

		internal static List<Behaviour> Behaviours()
		{
			return Roots.ToArray().SelectMany(Tree).SelectMany(g => g.GetComponents<Behaviour>()).ToList();
		}

		internal static void Sync(GameObject go)
		{
			foreach (GameObject g in Tree(go))
			{
				foreach (Behaviour b in g.GetComponents<Behaviour>())
				{
					b.Refresh();
				}
			}
		}

		internal static void Send(object target, string method, object value = null)
		{
			MethodInfo m = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
				.FirstOrDefault(x => x.Name == method && x.GetParameters().Length == (value == null ? 0 : 1));
			try
			{
				m?.Invoke(target, value == null ? null : new[] { value });
			}
			catch (TargetInvocationException e)
			{
				Debug.Log("Exception: " + e.InnerException);
			}
		}

		public static void AddPrefab(string name, GameObject prefab)
		{
			Roots.Remove(prefab);
			Prefabs[name] = prefab;
		}

		internal static void LoadLevel(string name)
		{
			nextLevel = name;
		}

		public static void Frame()
		{
			List<Action> later = new List<Action>(Later);
			Later.Clear();
			later.ForEach(a => a());
			foreach (Behaviour b in Behaviours().Where(b => b.on && !b.started))
			{
				b.started = true;
				Send(b, "Start");
			}
			Behaviours().Where(b => b.on && b.started).ToList().ForEach(b => Send(b, "Update"));
			foreach (Coroutine c in Routines.ToArray())
			{
				// A routine keeps stepping while its owner's object is inactive and stops only
				// once the owner is destroyed; Unity stops a MonoBehaviour's coroutines when its
				// GameObject is deactivated.
				if (!c.done && c.owner && c.Ready)
				{
					c.Step();
				}
			}
			Routines.RemoveAll(c => c.done || !c.owner);
			Behaviours().Where(b => b.on && b.started).ToList().ForEach(b => Send(b, "LateUpdate"));
			Keys.Clear();
			List<Object> dying = new List<Object>(doomed);
			doomed.Clear();
			dying.ForEach(Kill);
			if (nextLevel != null)
			{
				string level = nextLevel;
				nextLevel = null;
				Clear();
				if (Scenes.ContainsKey(level))
				{
					Loading = true;
					Scenes[level]();
					Loading = false;
					Roots.ToList().ForEach(Sync);
				}
				else
				{
					Debug.Log("Scene " + level + " is not in this build");
				}
			}
			Time.frameCount++;
			Time.time += Step;
		}

		// Frames until no routine, start or scene load is waiting; bounded so that an endless retry ends.
		public static void RunUntilIdle()
		{
			for (int i = 0; i < 600; i++)
			{
				Frame();
				if (Routines.Count == 0 && Later.Count == 0 && nextLevel == null && !Behaviours().Any(b => b.on && !b.started))
				{
					break;
				}
			}
			Frame();
		}

		public static void Clear()
		{
			Roots.ToList().ForEach(Kill);
			Routines.Clear();
			Later.Clear();
			doomed.Clear();
			HasQuit = false;
		}

		internal static void Quit()
		{
			Behaviours().Where(b => b.on).ToList().ForEach(b => Send(b, "OnApplicationQuit"));
			HasQuit = true;
		}

		static void Kill(Object o)
		{
			GameObject go = o as GameObject;
			if (go != null)
			{
				foreach (GameObject g in Tree(go))
				{
					g.active = false;
					g.GetComponents<Behaviour>().ToList().ForEach(b => b.Refresh());
					g.destroyed = true;
					g.components.ForEach(c => c.destroyed = true);
				}
				if (go.transform.parent != null)
				{
					go.transform.parent.children.Remove(go.transform);
				}
				Roots.Remove(go);
			}
			o.destroyed = true;
		}

		// Instantiate: the copy's public fields point into the copy where the original pointed into the original.
		internal static GameObject Copy(GameObject original)
		{
			bool loading = Loading;
			Loading = true;
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject copy = Clone(original, null, map);
			foreach (KeyValuePair<object, object> pair in map.Where(p => p.Key is Component).ToList())
			{
				// Only public instance fields are carried over, and the copy's other fields keep
				// the defaults of a new component; Unity's Instantiate also copies serialized
				// private fields.
				foreach (FieldInfo f in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					f.SetValue(pair.Value, Map(f.GetValue(pair.Key), map));
				}
			}
			copy.name = original.name + "(Clone)";
			Loading = loading;
			Sync(copy);
			return copy;
		}

		static GameObject Clone(GameObject original, Transform parent, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(original.name);
			copy.tag = original.tag;
			copy.active = original.active;
			copy.transform.parent = parent;
			map[original] = copy;
			map[original.transform] = copy.transform;
			foreach (Component c in original.components.Where(c => !(c is Transform)))
			{
				map[c] = copy.AddComponent(c.GetType());
			}
			foreach (Transform child in original.transform.children)
			{
				Clone(child.gameObject, copy.transform, map);
			}
			return copy;
		}

		static object Map(object value, Dictionary<object, object> map)
		{
			if (value != null && map.ContainsKey(value))
			{
				return map[value];
			}
			EventDelegate d = value as EventDelegate;
			if (d != null && d.target != null)
			{
				return new EventDelegate((MonoBehaviour)Map(d.target, map), d.methodName);
			}
			IList list = value as IList;
			if (list != null && value.GetType().IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
				{
					copy.Add(Map(item, map));
				}
				return copy;
			}
			return value;
		}
	}
}
