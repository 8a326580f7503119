// Stands in for the Unity engine: assets (Texture2D, Material, Font, AudioClip, TextAsset), Resources.Load
// from the Resources folder and the prefabs the host registered, PlayerPrefs kept in a file, and WWW/WWWForm
// answered by the host's web handler (no network).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class Texture : Object
	{
		internal int w, h;
		public virtual int width { get { return w; } }
		public virtual int height { get { return h; } }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { w = width; h = height; }
	}

	public sealed class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader here, unlike Unity, which returns null for a shader it
		/// cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;
		public Texture mainTexture;
		public Vector2 mainTextureOffset = new Vector2(0f, 0f);
		public Vector2 mainTextureScale = new Vector2(1f, 1f);

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			color = source.color;
			mainTexture = source.mainTexture;
			mainTextureOffset = source.mainTextureOffset;
			mainTextureScale = source.mainTextureScale;
		}
		// The game only moves the main texture ("_MainTex").
		public void SetTextureOffset(string propertyName, Vector2 offset) { if (propertyName == "_MainTex") mainTextureOffset = offset; }
		/// <summary>
		/// Other property names are ignored here, unlike Unity, which sets whichever texture
		/// property is named.
		/// </summary>
		public void SetTextureScale(string propertyName, Vector2 scale) { if (propertyName == "_MainTex") mainTextureScale = scale; }
		internal override Object CopyAsset() { return new Material(this); }
	}

	public sealed class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }
	}

	public sealed class AudioClip : Object
	{
		public float length;
	}

	public class TextAsset : Object
	{
		internal string content = "";
		public string text { get { return content; } }
		public override string ToString() { return content; }
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		// A registered prefab, else the file <ResourcesPath>/<path>.<extension>; null when there is none.
		public static Object Load(string path)
		{
			GameObject prefab;
			if (prefabs.TryGetValue(path, out prefab) && prefab) return prefab;
			Object asset;
			if (cache.TryGetValue(path, out asset)) return asset;
			asset = LoadFile(path);
			if ((object)asset != null) cache[path] = asset;
			return asset;
		}

		/// <summary>
		/// Does nothing in this stub, unlike Unity, which unloads the asset from memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
		/// <summary>
		/// Nothing is freed and the operation is done at once, unlike Unity, which frees unused
		/// assets over time.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

		static Object LoadFile(string path)
		{
			string root = EngineHost.ResourcesPath;
			if (string.IsNullOrEmpty(root) || string.IsNullOrEmpty(path)) return null;
			string full = Path.Combine(root, path.Replace('\\', '/'));
			string dir = Path.GetDirectoryName(full), stem = Path.GetFileName(full);
			if (!Directory.Exists(dir)) return null;
			foreach (string file in Directory.GetFiles(dir))
			{
				string ext = Path.GetExtension(file).ToLowerInvariant();
				if (ext == ".meta" || !string.Equals(Path.GetFileNameWithoutExtension(file), stem, StringComparison.OrdinalIgnoreCase)) continue;
				string name = Path.GetFileNameWithoutExtension(file);
				switch (ext)
				{
					case ".png":
						byte[] png = File.ReadAllBytes(file);
						int w = 0, h = 0;
						if (png.Length >= 24) { w = BigEndian(png, 16); h = BigEndian(png, 20); }
						return new Texture2D(w, h) { name = name };
					case ".wav":
						return new AudioClip { name = name };
					case ".txt":
					case ".json":
					case ".bytes":
						return new TextAsset { name = name, content = File.ReadAllText(file) };
				}
			}
			return null;
		}

		static int BigEndian(byte[] b, int i) { return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3]; }
	}

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { object v; return values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { object v; return values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { object v; return values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetFloat(string key, float value) { values[key] = value; }
		public static void SetString(string key, string value) { values[key] = value ?? ""; }
		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void DeleteKey(string key) { values.Remove(key); }
		public static void DeleteAll() { values.Clear(); }

		// One key a line: "i|f|s <tab> key <tab> value", with \\, \t, \n and \r escaped.
		public static void Save()
		{
			string path = EngineHost.PrefsPath;
			if (string.IsNullOrEmpty(path)) return;
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in values)
			{
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string value = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(value)).Append('\n');
			}
			string dir = Path.GetDirectoryName(Path.GetFullPath(path));
			if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
			File.WriteAllText(path, sb.ToString());
		}

		internal static void Load(string path)
		{
			values.Clear();
			if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
			foreach (string line in File.ReadAllLines(path))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3) continue;
				string key = Unescape(parts[1]), value = Unescape(parts[2]);
				int i;
				float f;
				if (parts[0] == "i" && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) values[key] = i;
				else if (parts[0] == "f" && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) values[key] = f;
				else if (parts[0] == "s") values[key] = value;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				}
				else sb.Append(c);
			}
			return sb.ToString();
		}
	}

	public sealed class WWWForm
	{
		// The fields as added, for the host's web handler.
		public readonly Dictionary<string, string> fields = new Dictionary<string, string>();
		public void AddField(string fieldName, string value) { fields[fieldName] = value ?? ""; }
		public void AddField(string fieldName, int i) { fields[fieldName] = i.ToString(CultureInfo.InvariantCulture); }
	}

	// A request answered at once by EngineHost.Web; with no handler or no answer, error is set.
	public sealed class WWW : IDisposable
	{
		readonly string address;
		string answer, failure;
		Texture2D picture;

		public WWW(string url) : this(url, (WWWForm)null) { }
		public WWW(string url, WWWForm form)
		{
			address = url;
			try { answer = EngineHost.Web == null ? null : EngineHost.Web(url, form); }
			catch (Exception e) { EngineHost.LogException(e); answer = null; }
			if (answer == null) failure = "Could not resolve host: " + url;
		}

		public string url { get { return address; } }
		/// <summary>
		/// Always true because the answer was fetched in the constructor, unlike Unity, where a
		/// download stays unfinished until it arrives.
		/// </summary>
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public string error { get { return failure; } }
		public string text { get { return answer ?? ""; } }
		public Texture2D texture
		{
			get
			{
				// An 8 by 8 texture named after the URL, whatever the answer holds, unlike Unity,
				// which builds it from the downloaded image data.
				if (picture == null) picture = new Texture2D(8, 8) { name = url };
				return picture;
			}
		}
		public void Dispose() { }
	}
}
