// Stands in for the Unity engine's services to scripts: downloads, asset bundles, textures, saved settings, input, time and logging.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	// A whole download at construction: http through Engine.Proxy, or a file:// read.
	public class WWW : IDisposable
	{
		public string error;
		/// <summary>
		/// Set to true from the start. In Unity it stays false until the request completes, because
		/// the download runs in the background.
		/// </summary>
		public bool isDone = true;
		public float progress;
		byte[] data;
		string url;
		AssetBundle bundle;

		public WWW(string url)
		{
			this.url = url;
			try
			{
				if (url.StartsWith("file://"))
				{
					data = File.ReadAllBytes(url.Substring(7));
				}
				else
				{
					HttpClientHandler handler = new HttpClientHandler();
					handler.Proxy = new WebProxy(Engine.Proxy);
					using (HttpClient client = new HttpClient(handler))
					{
						HttpResponseMessage response = client.GetAsync(url).Result;
						if (!response.IsSuccessStatusCode)
						{
							error = (int)response.StatusCode + " " + response.ReasonPhrase;
							return;
						}
						data = response.Content.ReadAsByteArrayAsync().Result;
					}
				}
				progress = 1;
			}
			catch (Exception e)
			{
				error = e.GetBaseException().Message;
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			string folder = Path.Combine(Application.persistentDataPath, "UnityCache", "Shared", Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url))));
			string file = Path.Combine(folder, version.ToString());
			if (File.Exists(file))
			{
				return new WWW("file://" + file);
			}
			WWW www = new WWW(url);
			if (www.error == null)
			{
				Directory.CreateDirectory(folder);
				File.WriteAllBytes(file, www.data);
			}
			return www;
		}

		public byte[] bytes
		{
			get { return data; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(data); }
		}

		public Texture2D texture
		{
			get
			{
				Texture2D tex = new Texture2D(1, 1);
				LoadImageIntoTexture(tex);
				return tex;
			}
		}

		public AssetBundle assetBundle
		{
			get { return bundle ?? (bundle = new AssetBundle(data)); }
		}

		public void LoadImageIntoTexture(Texture2D tex)
		{
			tex.data = data;
			tex.name = Path.GetFileName(new Uri(url).LocalPath);
		}

		public void Dispose()
		{
			data = null;
		}
	}

	// A zip of images; an asset's name is its file name without the extension.
	public class AssetBundle : Object
	{
		ZipArchive zip;
		List<Texture2D> loaded = new List<Texture2D>();

		public AssetBundle(byte[] data)
		{
			zip = new ZipArchive(new MemoryStream(data));
		}

		public Object Load(string name)
		{
			ZipArchiveEntry entry = destroyed ? null : zip.Entries.FirstOrDefault(e => Path.GetFileNameWithoutExtension(e.Name) == name);
			if (entry == null)
			{
				return null;
			}
			MemoryStream image = new MemoryStream();
			entry.Open().CopyTo(image);
			Texture2D tex = new Texture2D(1, 1);
			tex.data = image.ToArray();
			tex.name = entry.Name;
			loaded.Add(tex);
			return tex;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				loaded.ForEach(t => t.destroyed = true);
			}
			destroyed = true;
		}
	}

	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
		internal byte[] data;

		/// <summary>
		/// Width, height, format and mipmap arguments are all ignored here. Unity allocates a
		/// texture of the given size.
		/// </summary>
		public Texture2D(int width, int height)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) : this(width, height)
		{
		}
	}

	public enum TextureFormat
	{
		RGB24
	}

	// Kept as a file in persistentDataPath, so that a later start sees them.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> prefs;
		static string file;

		static Dictionary<string, string> Prefs()
		{
			string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
			if (path != file)
			{
				file = path;
				prefs = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
			}
			return prefs;
		}

		public static void SetString(string key, string value)
		{
			Prefs()[key] = value;
			File.WriteAllText(file, JsonSerializer.Serialize(prefs));
		}

		public static string GetString(string key)
		{
			string value;
			return Prefs().TryGetValue(key, out value) ? value : string.Empty;
		}

		public static void SetInt(string key, int value)
		{
			SetString(key, value.ToString());
		}

		/// <summary>
		/// This parses the string that SetInt stored, so a key set with SetString also reads as a
		/// number. Unity keeps ints and strings apart and returns 0 for such a key.
		/// </summary>
		public static int GetInt(string key)
		{
			int value;
			int.TryParse(GetString(key), out value);
			return value;
		}
	}

	public static class Application
	{
		public static string persistentDataPath;
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

		// There is no browser: the link is printed.
		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL " + url);
		}

		public static void LoadLevel(string name)
		{
			Engine.LoadLevel(name);
		}

		public static void Quit()
		{
			Engine.Quit();
		}
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaLocalAreaNetwork
	}

	public static class Resources
	{
		public static Object Load(string name)
		{
			return Engine.Prefabs[name];
		}

		/// <summary>
		/// The body is empty here. Unity frees assets no longer referenced.
		/// </summary>
		public static void UnloadUnusedAssets()
		{
		}
	}

	public static class Input
	{
		public static bool GetKeyDown(KeyCode key)
		{
			return Engine.Keys.Contains(key);
		}
	}

	public enum KeyCode
	{
		Escape
	}

	public static class Time
	{
		public static int frameCount;
		public static float time;
	}

	public static class Screen
	{
		/// <summary>
		/// These are a fixed portrait size. Unity reports the real screen.
		/// </summary>
		public static int width = 720;
		public static int height = 1280;
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}

	public static class Mathf
	{
		public static int RoundToInt(float f)
		{
			return (int)Math.Round(f);
		}
	}

	public struct Vector2
	{
		public float x;
		public float y;
		public static Vector2 zero = new Vector2(0, 0);

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;
		public static Vector3 zero = new Vector3(0, 0, 0);
		public static Vector3 one = new Vector3(1, 1, 1);

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator *(Vector3 a, float d)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}
	}
}
