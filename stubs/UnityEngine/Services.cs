// Stand-in for the Unity engine: engine services (Application, Time, Debug, Input, Screen, Caching, TouchScreenKeyboard, Physics, GUI...), enums and attributes.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
	public enum Space { World = 0, Self = 1 }
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
	public enum TouchScreenKeyboardType { Default = 0, NumberPad = 4 }
	public enum IMECompositionMode { Auto, On, Off }
	public enum KeyCode { None = 0, Escape = 27 }
	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal Type type;
		public RequireComponent(Type requiredComponent) { type = requiredComponent; }
	}

	public static class Application
	{
		/// <summary>
		/// The platform is always Android in this stub, whatever machine runs it, while Unity
		/// reports the platform the player actually runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static string streamingAssetsPath { get { return Host.ProjectRoot + "/Assets/StreamingAssets"; } }
		public static string dataPath { get { return Host.ProjectRoot + "/Assets"; } }
		public static string persistentDataPath { get { string p = Host.PersistentDataPath; Directory.CreateDirectory(p); return p; } }
		public static string loadedLevelName { get; internal set; } = "";
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;
		public static void LoadLevel(string name) { Runtime.RequestScene(name, null); }
		public static AsyncOperation LoadLevelAsync(string name) { AsyncOperation op = new AsyncOperation(); Runtime.RequestScene(name, op); return op; }
		public static void OpenURL(string url) { Host.Output.WriteLine("open url " + url); }
		public static void Quit() { Host.QuitRequested = true; }
	}

	public static class Time
	{
		/// <summary>
		/// deltaTime is a fixed sixtieth of a second times timeScale, so at timeScale 0.5 it is
		/// always 0.5 / 60 ≈ 0.00833, while Unity measures the real time the last frame took.
		/// </summary>
		public static float deltaTime { get { return Runtime.timeScale / 60f; } }
		public static float time { get { return (float)Runtime.time; } }
		public static float realtimeSinceStartup { get { return (float)Runtime.realtime; } }
		public static float timeScale { get { return Runtime.timeScale; } set { Runtime.timeScale = value; } }
		public static int frameCount { get { return Runtime.frameCount; } }
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return false; } }
		static void Write(string kind, object message) { if (Host.Verbose) Host.Output.WriteLine(kind + message); }
		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("warning: ", message); }
		public static void LogError(object message) { Write("error: ", message); }
		/// <summary>
		/// Nothing is drawn, unlike Unity, which shows the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	// The input device is the host's: one finger (the mouse, button 0) and keys, as Host.Press, Host.Lift
	// and Host.Key give them; a press is down for its first frame, a lift up for the frame after it, a key
	// down for one frame. Touches stay plain.
	public static class Input
	{
		internal static Vector3 finger;
		internal static bool pressed, wasPressed;
		internal static readonly System.Collections.Generic.HashSet<KeyCode> keys = new System.Collections.Generic.HashSet<KeyCode>(), nextKeys = new System.Collections.Generic.HashSet<KeyCode>();
		public static Vector3 mousePosition { get { return finger; } }
		public static bool GetMouseButtonDown(int button) { return button == 0 && pressed && !wasPressed; }
		public static bool GetMouseButton(int button) { return button == 0 && pressed; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !pressed && wasPressed; }
		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }
		/// <summary>
		/// No touches are ever reported in this stub, unlike Unity on a touch device.
		/// </summary>
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { return new Touch(); }
		public static IMECompositionMode imeCompositionMode { get; set; }
		// The frame's start and end: keys given since the last frame are down in this one only.
		internal static void BeginFrame() { keys.Clear(); keys.UnionWith(nextKeys); nextKeys.Clear(); }
		internal static void EndFrame() { wasPressed = pressed; }
	}

	public static class Screen
	{
		// A portrait phone screen, the 1080x1920 layout the game is made for.
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class Caching
	{
		/// <summary>
		/// CleanCache removes nothing and always gives true, unlike Unity, which deletes the cached
		/// asset bundles.
		/// </summary>
		public static bool ready { get { return true; } }
		public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;
		public static bool CleanCache() { return true; }
	}

	public class TouchScreenKeyboard
	{
		internal static TouchScreenKeyboard opened;
		public string text { get; set; }
		public bool active { get; set; }
		public bool done { get; private set; }
		bool typed;
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false)
		{
			opened = new TouchScreenKeyboard { text = text ?? "", active = true };
			return opened;
		}
		// The host's side: the open keyboard, or null.
		public static TouchScreenKeyboard Opened { get { return opened; } }
		// The host's side: the open keyboard gets the text, keeps it open for the next frame, then closes done.
		public static void Type(string text)
		{
			TouchScreenKeyboard k = opened;
			if (k == null) { Host.Output.WriteLine("no keyboard is open"); return; }
			k.text = text; k.typed = true;
		}
		internal static void EndFrame()
		{
			TouchScreenKeyboard k = opened;
			if (k == null || !k.typed) return;
			k.done = true; k.active = false;
			opened = null;
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// The same fixed identifier is returned on every run, where Unity gives one per device.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return "0123456789abcdef0123456789abcdef"; } }
		public static string operatingSystem { get { return "Android OS 4.4.2 / API-19"; } }
		public static string deviceModel { get { return "Stand-in Device"; } }
	}

	// Rays hit the nearest enabled collider of an active object on the masked layers, by its bounds.
	public static class Physics
	{
		/// <summary>
		/// Without a mask, every layer is tested here, unlike Unity, whose default mask leaves out
		/// the Ignore Raycast layer.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { return Raycast(ray, out hitInfo, distance, -1); }
		/// <summary>
		/// Colliders are tested only by their axis-aligned bounds, not by their real shape as in
		/// Unity.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			float nearest = distance;
			foreach (GameObject g in Runtime.ActiveObjects())
			{
				if ((layerMask & (1 << g.layer)) == 0) continue;
				foreach (Component c in g.components.ToArray())
				{
					Collider col = c as Collider;
					float t;
					if (col != null && col.enabled && Hits(ray, col.bounds, out t) && t <= nearest) { nearest = t; hitInfo = new RaycastHit { collider = col }; }
				}
			}
			return hitInfo.collider != null;
		}
		// The slab test: where the ray enters the box, if it does.
		static bool Hits(Ray ray, Bounds b, out float enter)
		{
			float near = 0f, far = float.PositiveInfinity;
			Vector3 o = ray.origin, d = ray.direction, min = b.min, max = b.max;
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(ds[i]) < 1e-9f) { if (os[i] < mins[i] || os[i] > maxs[i]) { enter = 0f; return false; } continue; }
				float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			enter = near;
			return near <= far;
		}
	}

	// Immediate-mode GUI: nothing is drawn, buttons are never pressed.
	public sealed class GUILayoutOption { }
	public static class GUI
	{
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static GUISkin skin { get; set; }
	}
	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
		/// <summary>
		/// Never true here, where Unity gives true on the frame the button is clicked.
		/// </summary>
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
	}
}
