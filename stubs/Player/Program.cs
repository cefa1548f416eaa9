// The start: loads the first scene, then reads typed commands, one a line, until `quit` or the
// end of input. Time moves only when told (`wait`).
using System;
using System.Globalization;
using System.IO;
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
		Uri server = new Uri(Scenes.Settings("serverPath"));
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
			// A path may hold spaces ("Main Camera"): the longest run of leading words that names an object is the path.
			string[] w = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			GameObject go = null;
			int n = w.Length - 1;
			while (n >= 1 && (go = Find(string.Join(" ", w, 0, n))) == null) n--;
			if (go == null) { Console.WriteLine("no object " + rest); break; }
			object arg = n + 1 < w.Length ? Argument(string.Join(" ", w, n + 1, w.Length - n - 1)) : null;
			if (!Host.Send(go, w[n], arg)) Console.WriteLine("SendMessage " + w[n] + " has no receiver on " + Host.PathOf(go));
			break;
		}
		case "touch": Touch(rest); break;
		case "key": Host.Key((KeyCode)Enum.Parse(typeof(KeyCode), rest)); break;
		case "pause": Host.Pause(float.Parse(rest, CultureInfo.InvariantCulture)); break;
		default: Console.WriteLine("unknown command: " + words[0]); break;
		}
		return true;
	}

	// touch PATH [DY]: the finger goes down where the object's collider shows on the screen, moves DY
	// screen units up (down when negative) over a few frames, and lifts.
	static void Touch(string rest)
	{
		int space = rest.LastIndexOf(' ');
		float dy = 0f;
		string path = space > 0 && float.TryParse(rest.Substring(space + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out dy) ? rest.Substring(0, space) : rest;
		GameObject go = Target(path);
		if (go == null) return;
		Collider collider = go.GetComponent<Collider>();
		// The first camera that draws the object's layer and whose ray at that point hits it.
		Camera camera = null;
		Vector3 at = Vector3.zero;
		RaycastHit hit;
		foreach (Camera c in Host.Roots.ToList().SelectMany(r => Walk(r.transform)).SelectMany(g => g.GetComponents<Camera>()))
			if (collider != null && (c.cullingMask & (1 << go.layer)) != 0 && Physics.Raycast(c.ScreenPointToRay(at = c.WorldToScreenPoint(collider.bounds.center)), out hit, float.PositiveInfinity, 1 << go.layer) && hit.collider == collider) { camera = c; break; }
		if (camera == null) { Console.WriteLine("nothing to touch on " + path); return; }
		const int moves = 4;
		for (int i = 0; i <= moves; i++) { Host.Press(at + new Vector3(0f, dy * i / moves, 0f)); Host.Frame(); }
		Host.Lift();
		Host.Frame();
	}

	// NAME#n: the n-th active object of that name, in hierarchy order (rows of a list share a name).
	static GameObject Find(string path)
	{
		int hash = path.LastIndexOf('#'), n;
		if (hash > 0 && int.TryParse(path.Substring(hash + 1), out n))
			return Host.Roots.SelectMany(r => Walk(r.transform)).Where(g => g.name == path.Substring(0, hash)).Skip(n - 1).FirstOrDefault();
		return Host.Find(path);
	}

	static GameObject Target(string path)
	{
		GameObject go = Find(path);
		if (go == null) Console.WriteLine("no object " + path);
		return go;
	}

	static System.Collections.Generic.IEnumerable<GameObject> Walk(Transform t)
	{
		if (!t.gameObject.activeSelf) yield break;
		yield return t.gameObject;
		for (int i = 0; i < t.childCount; i++) foreach (GameObject g in Walk(t.GetChild(i))) yield return g;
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
		foreach (GameObject g in Host.Roots.ToList().SelectMany(r => Walk(r.transform))) {
			// GetComponents, not GetComponent: the latter would add the component to a placeholder.
			Component[] parts = g.GetComponents<Component>();
			TextMesh text = parts.OfType<TextMesh>().FirstOrDefault();
			tk2dTextMesh text2d = parts.OfType<tk2dTextMesh>().FirstOrDefault();
			string shown = text2d != null ? text2d.text : text != null ? text.text : null;
			if (string.IsNullOrEmpty(shown) && parts.OfType<tk2dBaseSprite>().Any()) shown = "[sprite]";
			if (shown != null) sb.AppendLine(Host.PathOf(g) + ": " + shown);
		}
		return sb.ToString();
	}
}
