// Stand-in for the Unity engine: assets (Material, Shader, Texture, Texture2D, AudioClip, TextAsset, AssetBundle) and Resources (prefab files, text assets, blank placeholders for missing art).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		// A material always has a shader in Unity: a renderer's default one when none is given.
		public Material(Shader shader) { this.shader = shader ?? Shader.Find("Diffuse"); name = "Material"; }
		internal Material(Material source)
		{
			name = source.name; shader = source.shader; color = source.color; mainTexture = source.mainTexture;
			offsets = new Dictionary<string, Vector2>(source.offsets);
		}
		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }
	}

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		internal int w = 1, h = 1;
		public int width { get { return w; } }
		public int height { get { return h; } }
	}

	public class Texture2D : Texture
	{
		byte[] data;
		public Texture2D(int width, int height) { w = width; h = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
		// Keeps the image file's bytes and reads the size from a PNG or JPEG header; nothing is decoded.
		public bool LoadImage(byte[] bytes)
		{
			if (bytes == null || bytes.Length < 24) return false;
			data = bytes;
			if (bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
			{
				w = (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19];
				h = (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23];
				return true;
			}
			if (bytes[0] == 0xFF && bytes[1] == 0xD8)
			{
				for (int i = 2; i + 8 < bytes.Length;)
				{
					if (bytes[i] != 0xFF) { i++; continue; }
					int marker = bytes[i + 1], len = (bytes[i + 2] << 8) | bytes[i + 3];
					if (marker >= 0xC0 && marker <= 0xC3) { h = (bytes[i + 5] << 8) | bytes[i + 6]; w = (bytes[i + 7] << 8) | bytes[i + 8]; return true; }
					i += 2 + len;
				}
				return true;
			}
			return false;
		}
		public byte[] EncodeToPNG() { return data ?? new byte[0]; }
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
	}

	public class AudioClip : Object { }

	public class TextAsset : Object
	{
		internal byte[] data = new byte[0];
		public string text { get { return Encoding.UTF8.GetString(StripBom(data)); } }
		public byte[] bytes { get { return data; } }
		internal static byte[] StripBom(byte[] b)
		{
			if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) { byte[] r = new byte[b.Length - 3]; Array.Copy(b, 3, r, 0, r.Length); return r; }
			return b;
		}
		public override string ToString() { return text; }
	}

	public class GUISkin : Object { }

	public sealed class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	// An asset bundle is its file's bytes, and they decide its mainAsset: a PNG or JPEG image gives a Texture2D; a text whose
	// first line is "GameObject" gives a placeholder GameObject template with the scripts named on the next lines (as in a
	// .prefab file); anything else gives a TextAsset with the file's text. Other assets in it are blank placeholders.
	public sealed class AssetBundle : Object
	{
		internal Object main;
		public Object mainAsset { get { return main; } }
		public AssetBundleRequest LoadAsync(string name, Type type) { return new AssetBundleRequest { asset = Resources.Blank(name, type), _done = true }; }
		public void Unload(bool unloadAllLoadedObjects) { }
		internal static AssetBundle FromBytes(byte[] bytes, string name)
		{
			bytes = bytes ?? new byte[0];
			Texture2D tex = new Texture2D(1, 1);
			if (tex.LoadImage(bytes)) { tex.name = name; return new AssetBundle { name = name, main = tex }; }
			TextAsset text = new TextAsset { name = name, data = bytes };
			string[] lines = text.text.Split('\n');
			if (lines[0].Trim() != "GameObject") return new AssetBundle { name = name, main = text };
			// A bundle's prefab is built art: its scripts' links are set by the code that loads it, so none are filled here.
			GameObject g = Resources.Template(name, lines, 1, name, false);
			g.placeholder = true;
			return new AssetBundle { name = name, main = g };
		}
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		internal static void ClearCache() { cache.Clear(); }

		public static Object Load(string path) { return Load(path, null); }
		public static Object Load(string path, Type type)
		{
			if (type == typeof(Object)) type = null;
			string key = path + "|" + (type == null ? "" : type.FullName);
			Object o;
			if (cache.TryGetValue(key, out o) && !Object.IsNull(o)) return o;
			o = LoadFile(path, type) ?? Blank(path, type);
			cache[key] = o;
			return o;
		}
		static Object LoadFile(string path, Type type)
		{
			string basePath = Path.Combine(Host.ProjectRoot, "Assets", "Resources", path);
			bool wantsObject = type == null || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
			if (wantsObject && File.Exists(basePath + ".prefab"))
			{
				GameObject g = Template(LastName(path), File.ReadAllLines(basePath + ".prefab"), 0, path);
				return type == null || type == typeof(GameObject) ? (Object)g : g.GetComponent(type);
			}
			if ((type == null || typeof(Texture).IsAssignableFrom(type)) && File.Exists(basePath + ".png"))
			{
				Texture2D tex = new Texture2D(1, 1) { name = LastName(path) };
				tex.LoadImage(File.ReadAllBytes(basePath + ".png"));
				return tex;
			}
			if (type == null || type == typeof(TextAsset))
				foreach (string ext in new[] { ".txt", ".json", ".bytes" })
					if (File.Exists(basePath + ext)) return new TextAsset { name = LastName(path), data = File.ReadAllBytes(basePath + ext) };
			return null;
		}
		static string LastName(string path) { int i = path.LastIndexOf('/'); return i < 0 ? path : path.Substring(i + 1); }
		// A GameObject template (an asset, not in the scene) with the scripts named on lines[first..]; a line
		// "hidden PATH" names a child that the prefab holds hidden until the game's code shows it.
		internal static GameObject Template(string name, string[] lines = null, int first = 0, string source = null, bool links = true)
		{
			GameObject g = new GameObject(name, false);
			g.assetRoot = true;
			g.sceneContent = links;
			for (int i = first; lines != null && i < lines.Length; i++)
			{
				string n = lines[i].Trim();
				if (n.Length == 0) continue;
				if (n.StartsWith("hidden ")) { Runtime.FindChild(g._transform, n.Substring(7), true).go.SetActive(false); continue; }
				Type t = Runtime.ResolveType(n);
				if (t == null) Host.Output.WriteLine(source + ": no script named " + n);
				else Runtime.AddComponent(g, t, false);
			}
			g.sceneContent = true;
			return g;
		}
		// A blank placeholder of the requested type: missing art is never null.
		internal static Object Blank(string path, Type type)
		{
			string name = LastName(path ?? "");
			if (type == null || type == typeof(GameObject)) { GameObject g = Template(name); g.placeholder = true; return g; }
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject g = Template(name); g.placeholder = true;
				return Runtime.CanAdd(type) ? Runtime.AddComponent(g, type, false) : null;
			}
			Object o;
			if (type == typeof(Texture) || type == typeof(Texture2D)) o = new Texture2D(1, 1);
			else if (type == typeof(Material)) o = new Material((Shader)null);
			else if (type.IsAbstract) return null;
			else o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { _done = true }; }
		public static void UnloadAsset(Object assetToUnload) { }
	}
}
