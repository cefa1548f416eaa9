// The start: loads the first scene, then reads typed commands, one a line, until `quit` or the
// end of input. Time moves only when told (`wait`).
using System;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Linq;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		Scenes.Register();
		using IDisposable server = StartServer();
		Host.LoadScene(Scenes.First);
		string line;
		while (!Host.QuitRequested && (line = Console.ReadLine()) != null) {
			if (!Run(line.Trim())) break;
		}
		return 0;
	}

	/// <summary>
	/// Starts the game server stand-in where the game's settings file points (this machine), so the
	/// game finds it as it would find its server.
	/// </summary>
	public static IDisposable StartServer()
	{
		string settings = File.ReadAllText(Path.Combine(Host.ProjectRoot, "Assets/StreamingAssets/AS_ServerSetting.json"));
		Uri server = new Uri(JsonDocument.Parse(settings).RootElement.GetProperty("serverPath").GetString());
		try { return GameServer.Start(server.Port, Path.Combine(Host.ProjectRoot, "stubs/GameServer")); }
		catch (System.Net.HttpListenerException) {
			Console.WriteLine("port " + server.Port + " is taken: the game talks to the server already there");
			return null;
		}
	}

	/// <summary>Runs one typed command; false on `quit`.</summary>
	public static bool Run(string line)
	{
		string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		string rest = words.Length > 1 ? words[1] : "";
		switch (words[0]) {
		case "quit": return false;
		case "wait": Host.Wait(float.Parse(rest, CultureInfo.InvariantCulture)); break;
		case "show": Console.Write(Show()); break;
		case "type": TouchScreenKeyboard.Type(rest); break;
		case "tap": {
			GameObject go = Target(rest);
			if (go != null) go.GetComponent<tk2dUIItem>().SimulateClick();
			break;
		}
		case "send": {
			string[] parts = rest.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			GameObject go = parts.Length > 1 ? Target(parts[0]) : null;
			if (go == null) break;
			if (parts.Length > 2) go.SendMessage(parts[1], Argument(parts[2]));
			else go.SendMessage(parts[1]);
			break;
		}
		default: Console.WriteLine("unknown command: " + words[0]); break;
		}
		return true;
	}

	static GameObject Target(string path)
	{
		GameObject go = Host.Find(path);
		if (go == null) Console.WriteLine("no object " + path);
		return go;
	}

	static object Argument(string text)
	{
		int i;
		if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
		return text;
	}

	/// <summary>The scene's name, then each active object that shows text or a sprite, in hierarchy order.</summary>
	public static string Show()
	{
		var sb = new System.Text.StringBuilder();
		sb.AppendLine("scene: " + Application.loadedLevelName);
		foreach (GameObject root in Host.Roots.ToList()) Show(root.transform, sb);
		return sb.ToString();
	}

	static void Show(Transform t, System.Text.StringBuilder sb)
	{
		if (t == null || !t.gameObject.activeSelf) return;
		// GetComponents, not GetComponent: the latter would add the component to a placeholder.
		Component[] parts = t.GetComponents<Component>();
		TextMesh text = parts.OfType<TextMesh>().FirstOrDefault();
		tk2dTextMesh text2d = parts.OfType<tk2dTextMesh>().FirstOrDefault();
		tk2dBaseSprite sprite = parts.OfType<tk2dBaseSprite>().FirstOrDefault();
		string shown = text2d != null ? text2d.text : text != null ? text.text : null;
		if (string.IsNullOrEmpty(shown) && sprite != null) shown = "[sprite]";
		if (shown != null) sb.AppendLine(Host.PathOf(t.gameObject) + ": " + shown);
		for (int i = 0; i < t.childCount; i++) Show(t.GetChild(i), sb);
	}
}
