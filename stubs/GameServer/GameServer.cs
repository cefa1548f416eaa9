// A plain stand-in for the game's server, not a rebuilt one: it listens on 127.0.0.1 only and
// answers each /asserver/<name>.php with the fixed reply file replies/<name>.json ({{field}} in a
// reply is replaced by that field of the request; a file replies/<name>.<field>-<value>.json, when
// present, answers the requests that carry that field value instead), and serves the event-data and patch files the
// game downloads from files/Data, files/Image (/asevent/Data|Image/<f>) and files/Patch (/aspatch/<path>).
// Usage: dotnet run --project stubs/GameServer -- [port] [root]   (port 8780, root this folder by default)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

public static class GameServer
{
	public static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8780;
		string root = args.Length > 1 ? args[1] : Directory.Exists("stubs/GameServer/replies") ? "stubs/GameServer" : ".";
		using (Start(port, root))
		{
			Console.WriteLine("Game server stand-in on http://127.0.0.1:" + port + "/ serving " + Path.GetFullPath(root));
			Thread.Sleep(Timeout.Infinite);
		}
	}

	/// <summary>Starts answering on 127.0.0.1:port from root (the stubs/GameServer folder); Dispose stops it.</summary>
	public static IDisposable Start(int port, string root)
	{
		root = Path.GetFullPath(root);
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Task.Run(async () =>
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = await listener.GetContextAsync(); }
				catch (Exception) { break; }
				try { Handle(ctx, root); }
				catch (Exception e) { Console.Error.WriteLine("GameServer: " + e.Message); }
				finally { ctx.Response.Close(); }
			}
		});
		return listener;
	}

	static void Handle(HttpListenerContext ctx, string root)
	{
		string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
		string file = null;
		Dictionary<string, string> fields = null;
		if (path.StartsWith("/asserver/") && path.EndsWith(".php"))
		{
			string name = Path.Combine(root, "replies", path.Substring(10, path.Length - 14));
			file = name + ".json";
			fields = ReadFields(ctx.Request);
			foreach (KeyValuePair<string, string> f in fields)
				if (File.Exists(name + "." + f.Key + "-" + f.Value + ".json"))
					file = name + "." + f.Key + "-" + f.Value + ".json";
		}
		else if (path.StartsWith("/asevent/Data/") || path.StartsWith("/asevent/Image/"))
			file = Path.Combine(root, "files", path.Substring(9));
		else if (path.StartsWith("/aspatch/"))
			file = Path.Combine(root, "files", "Patch", path.Substring(9));

		if (file != null)
			file = Path.GetFullPath(file);
		bool found = file != null && file.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(file);
		if (!found)
		{
			Console.Error.WriteLine("GameServer: no file for " + ctx.Request.HttpMethod + " " + path);
			ctx.Response.StatusCode = 404;
			return;
		}

		byte[] body;
		if (fields != null)
		{
			string text = Regex.Replace(File.ReadAllText(file), @"\{\{(\w+)\}\}", m =>
			{
				string v;
				fields.TryGetValue(m.Groups[1].Value, out v);
				string quoted = JsonSerializer.Serialize(v ?? "");
				return quoted.Substring(1, quoted.Length - 2);
			});
			body = Encoding.UTF8.GetBytes(text);
			ctx.Response.ContentType = "application/json; charset=utf-8";
		}
		else
		{
			body = File.ReadAllBytes(file);
			ctx.Response.ContentType = "application/octet-stream";
		}
		ctx.Response.ContentLength64 = body.Length;
		ctx.Response.OutputStream.Write(body, 0, body.Length);
	}

	// The request's fields: the query string and a url-encoded form body.
	static Dictionary<string, string> ReadFields(HttpListenerRequest req)
	{
		string body = "";
		if (req.HasEntityBody)
			using (StreamReader r = new StreamReader(req.InputStream, Encoding.UTF8))
				body = r.ReadToEnd();
		Dictionary<string, string> fields = new Dictionary<string, string>();
		foreach (string part in (req.Url.Query.TrimStart('?') + "&" + body).Split('&'))
		{
			if (part.Length == 0) continue;
			int eq = part.IndexOf('=');
			string key = Unescape(eq < 0 ? part : part.Substring(0, eq));
			fields[key] = eq < 0 ? "" : Unescape(part.Substring(eq + 1));
		}
		return fields;
	}

	static string Unescape(string s)
	{
		return Uri.UnescapeDataString(s.Replace('+', ' '));
	}
}
