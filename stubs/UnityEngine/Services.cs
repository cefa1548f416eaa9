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
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	// No input device here: the mouse and touches are plain, keys are never down.
	public static class Input
	{
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { return new Touch(); }
		public static IMECompositionMode imeCompositionMode { get; set; }
	}

	public static class Screen
	{
		public static int width { get { return 960; } }
		public static int height { get { return 640; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class Caching
	{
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
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false)
		{
			opened = new TouchScreenKeyboard { text = text ?? "", active = true };
			return opened;
		}
		// The host's side: the open keyboard, or null.
		public static TouchScreenKeyboard Opened { get { return opened; } }
		// The host's side: the open keyboard gets the text and closes done; then no keyboard is open.
		public static void Type(string text)
		{
			TouchScreenKeyboard k = opened;
			if (k == null) { Host.Output.WriteLine("no keyboard is open"); return; }
			k.text = text; k.done = true; k.active = false;
			opened = null;
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return "0123456789abcdef0123456789abcdef"; } }
		public static string operatingSystem { get { return "Android OS 4.4.2 / API-19"; } }
		public static string deviceModel { get { return "Stand-in Device"; } }
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask) { hitInfo = new RaycastHit(); return false; }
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
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
	}
}
