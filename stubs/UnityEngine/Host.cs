// Stand-in for the Unity engine: the host's side of it (used by stubs/Player and the tests): scene table, frames, scene objects, finding.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Host
	{
		static readonly Dictionary<string, Action> sceneTable = new Dictionary<string, Action>();
		static string projectRoot, persistentDataPath;
		internal static readonly List<Exception> errors = new List<Exception>();

		public static Dictionary<string, Action> SceneTable { get { return sceneTable; } }
		public static TextWriter Output { get; set; } = Console.Out;
		public static bool Verbose { get; set; }
		// Exceptions thrown by the game's code inside the engine's calls (magic methods, coroutines, messages): logged and kept here, as Unity logs them and goes on.
		public static List<Exception> Errors { get { return errors; } }
		public static string LastRequestedScene { get; internal set; }
		public static bool QuitRequested { get; internal set; }

		public static string ProjectRoot
		{
			get
			{
				if (projectRoot == null) projectRoot = SearchUp(Environment.CurrentDirectory) ?? SearchUp(AppContext.BaseDirectory) ?? Environment.CurrentDirectory;
				return projectRoot;
			}
			set { projectRoot = value; }
		}
		static string SearchUp(string dir)
		{
			for (DirectoryInfo d = new DirectoryInfo(dir); d != null; d = d.Parent)
				if (Directory.Exists(Path.Combine(d.FullName, "Assets", "StreamingAssets"))) return d.FullName;
			return null;
		}
		public static string PersistentDataPath
		{
			get
			{
				string p = persistentDataPath ?? Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = ProjectRoot + "/PersistentData";
				return p;
			}
			set { persistentDataPath = value; }
		}

		public static void Reset()
		{
			Runtime.Reset();
			Resources.ClearCache();
			Application.loadedLevelName = "";
			TouchScreenKeyboard.opened = null;
			Input.pressed = Input.wasPressed = false;
			Input.nextKeys.Clear();
			LastRequestedScene = null;
			QuitRequested = false;
			errors.Clear();
		}
		public static void LoadScene(string name) { Runtime.LoadScene(name); }
		public static void Frame() { Runtime.Frame(); }
		public static void Wait(float seconds)
		{
			double end = Runtime.time + seconds - 1e-4;
			int frames = Math.Max(1, (int)Math.Ceiling(seconds * 60f - 1e-3));
			// Game time stands still while Time.timeScale is 0: then the frames of that much real time run.
			for (int i = 0; i < 10000000; i++)
			{
				Runtime.Frame();
				if (Runtime.timeScale > 0 ? Runtime.time >= end : i + 1 >= frames) break;
			}
		}
		// The finger: down (or moved) at a screen point, then lifted; a key down for the next frame.
		public static void Press(Vector3 screenPoint) { Input.finger = screenPoint; Input.pressed = true; }
		public static void Lift() { Input.pressed = false; }
		public static void Key(KeyCode key) { Input.nextKeys.Add(key); }
		// The app goes to the background for that many seconds of real time, with no frames, and comes back.
		public static void Pause(float seconds)
		{
			foreach (GameObject g in Runtime.ActiveObjects()) Runtime.SendMessage(g, "OnApplicationPause", true, SendMessageOptions.DontRequireReceiver);
			System.Threading.Thread.Sleep(TimeSpan.FromSeconds(seconds));
			Runtime.realtime += seconds;
			foreach (GameObject g in Runtime.ActiveObjects()) Runtime.SendMessage(g, "OnApplicationPause", false, SendMessageOptions.DontRequireReceiver);
		}
		public static GameObject CreateSceneObject(string name, params Type[] scripts)
		{
			GameObject g = new GameObject(name, true);
			g.sceneContent = true;
			// The last script the scene table puts on a root is its controller.
			if (scripts.Length > 0) Runtime.sceneControllers.Add(scripts[scripts.Length - 1]);
			List<Component> added = new List<Component>();
			foreach (Type t in scripts) added.Add(Runtime.AddComponent(g, t, false));
			foreach (Component c in added) if (c is MonoBehaviour && g.activeInHierarchy) Runtime.Awaken((MonoBehaviour)c);
			return g;
		}
		public static IEnumerable<GameObject> Roots
		{
			get { foreach (GameObject g in Runtime.roots.ToArray()) if (!g.destroyed) yield return g; }
		}
		// SendMessage as a button wired in a prefab sends it; false when no script on the object has the method.
		public static bool Send(GameObject go, string method, object value) { return Runtime.SendMessage(go, method, value, SendMessageOptions.DontRequireReceiver); }
		public static GameObject Find(string path) { return Runtime.Find(path, false); }
		public static string PathOf(GameObject go) { return Runtime.PathOf(go); }
	}
}
