// Stand-in for the Facebook SDK for Unity: there is no Facebook here. Each call completes at once
// with a plain successful result; Login signs in a local test user.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public delegate void FacebookDelegate(FBResult result);
public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isUnityShown);

public class FBResult
{
	public FBResult(string text, string error = null) { Text = text; Error = error; }

	public string Text { get; private set; }
	public string Error { get; private set; }
}

public static class FB
{
	public const string TestUserId = "100000000000001";

	public static bool IsLoggedIn { get; private set; }
	public static string UserId { get { return IsLoggedIn ? TestUserId : string.Empty; } }
	public static string AccessToken { get { return IsLoggedIn ? "local-test-token" : string.Empty; } }

	// A reply that serves both the game's queries: its friend list is empty, a post gets an id.
	private static FBResult Ok() { return new FBResult("{\"id\":\"" + TestUserId + "\",\"data\":[]}"); }

	private static void Reply(FacebookDelegate callback, FBResult result) { if (callback != null) callback(result); }

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		if (onInitComplete != null) onInitComplete();
	}

	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		IsLoggedIn = true;
		Reply(callback, new FBResult("{\"is_logged_in\":true,\"user_id\":\"" + TestUserId + "\",\"access_token\":\"" + AccessToken + "\"}"));
	}

	/// <summary>
	/// The query, method and form are ignored and each call gets the same reply, where the SDK
	/// sends the request to the Graph API and returns its answer.
	/// </summary>
	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback = null, WWWForm formData = null) { Reply(callback, Ok()); }

	public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "", string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "", Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
	{
		Reply(callback, Ok());
	}

	public static void AppRequest(string message, string[] to = null, string filters = "", string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
	{
		Reply(callback, Ok());
	}

	public static void ActivateApp() { }

	// There is no deep link: the result text is empty.
	public static void GetDeepLink(FacebookDelegate callback) { Reply(callback, new FBResult(string.Empty)); }

	public static class AppEvents
	{
		public static void LogEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) { }
	}
}

namespace Facebook
{
	public enum HttpMethod { GET, POST, DELETE }
}

namespace Facebook.MiniJSON
{
	// A small deserializer: objects become Dictionary<string, object>, arrays List<object>,
	// numbers double; null on bad text.
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json)) return Convert(doc.RootElement);
			}
			catch (Exception e) when (e is JsonException || e is FormatException)
			{
				return null;
			}
		}

		private static object Convert(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.Object:
				Dictionary<string, object> obj = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject()) obj[p.Name] = Convert(p.Value);
				return obj;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in e.EnumerateArray()) list.Add(Convert(item));
				return list;
			case JsonValueKind.String: return e.GetString();
			// Every number comes back as a double, where MiniJSON gives a long for a number
			// without a decimal point, so unboxing such a value as long throws here.
			case JsonValueKind.Number: return e.GetDouble();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
			}
		}
	}
}
