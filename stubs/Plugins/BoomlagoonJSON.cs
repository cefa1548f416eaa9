// Boomlagoon.JSON: not a stand-in but a small working JSON library with the API the game uses
// (parse, build, print, ToTabString). Parsing and string escaping hand on to System.Text.Json;
// object keys keep the order in which they came.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Boomlagoon.JSON
{
	public enum JSONValueType { String, Number, Object, Array, Boolean, Null }

	public class JSONValue
	{
		public JSONValueType Type { get; private set; }
		public string Str { get; set; }
		public double Number { get; set; }
		public JSONObject Obj { get; set; }
		public JSONArray Array { get; set; }
		public bool Boolean { get; set; }

		public JSONValue(JSONValueType type) { Type = type; }
		public JSONValue(string str) { Type = str == null ? JSONValueType.Null : JSONValueType.String; Str = str; }
		public JSONValue(double number) { Type = JSONValueType.Number; Number = number; }
		public JSONValue(bool boolean) { Type = JSONValueType.Boolean; Boolean = boolean; }
		public JSONValue(JSONObject obj) { Type = obj == null ? JSONValueType.Null : JSONValueType.Object; Obj = obj; }
		public JSONValue(JSONArray array) { Type = array == null ? JSONValueType.Null : JSONValueType.Array; Array = array; }

		public static implicit operator JSONValue(string str) { return new JSONValue(str); }
		public static implicit operator JSONValue(double number) { return new JSONValue(number); }
		public static implicit operator JSONValue(bool boolean) { return new JSONValue(boolean); }
		public static implicit operator JSONValue(JSONObject obj) { return new JSONValue(obj); }
		public static implicit operator JSONValue(JSONArray array) { return new JSONValue(array); }

		public override string ToString() { StringBuilder sb = new StringBuilder(); Write(sb, -1); return sb.ToString(); }

		// indent < 0: compact; otherwise the tab depth of the line this value starts on.
		internal void Write(StringBuilder sb, int indent)
		{
			switch (Type)
			{
			case JSONValueType.String: sb.Append('"').Append(JsonEncodedText.Encode(Str, JavaScriptEncoder.UnsafeRelaxedJsonEscaping).ToString()).Append('"'); break;
			case JSONValueType.Number: sb.Append(Number.ToString("R", CultureInfo.InvariantCulture)); break;
			case JSONValueType.Boolean: sb.Append(Boolean ? "true" : "false"); break;
			case JSONValueType.Object: Obj.Write(sb, indent); break;
			case JSONValueType.Array: Array.Write(sb, indent); break;
			default: sb.Append("null"); break;
			}
		}

		internal static JSONValue From(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.String: return new JSONValue(e.GetString());
			case JsonValueKind.Number: return new JSONValue(e.GetDouble());
			case JsonValueKind.True: return new JSONValue(true);
			case JsonValueKind.False: return new JSONValue(false);
			case JsonValueKind.Object:
				JSONObject obj = new JSONObject();
				foreach (JsonProperty p in e.EnumerateObject()) obj[p.Name] = From(p.Value);
				return new JSONValue(obj);
			case JsonValueKind.Array:
				JSONArray arr = new JSONArray();
				foreach (JsonElement item in e.EnumerateArray()) arr.Add(From(item));
				return new JSONValue(arr);
			default: return new JSONValue(JSONValueType.Null);
			}
		}

		internal static void NewLine(StringBuilder sb, int indent)
		{
			if (indent < 0) return;
			sb.Append('\n').Append('\t', indent);
		}
	}

	public class JSONArray : IEnumerable<JSONValue>
	{
		private readonly List<JSONValue> values = new List<JSONValue>();

		public JSONValue this[int index] { get { return values[index]; } set { values[index] = value; } }
		public int Length { get { return values.Count; } }

		public void Add(JSONValue value) { values.Add(value); }
		public void Remove(int index) { values.RemoveAt(index); }
		public void Clear() { values.Clear(); }

		public IEnumerator<JSONValue> GetEnumerator() { return values.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return values.GetEnumerator(); }

		public static implicit operator List<JSONValue>(JSONArray array) { return array == null ? null : new List<JSONValue>(array.values); }

		public override string ToString() { StringBuilder sb = new StringBuilder(); Write(sb, -1); return sb.ToString(); }

		internal void Write(StringBuilder sb, int indent)
		{
			sb.Append('[');
			for (int i = 0; i < values.Count; i++)
			{
				if (i > 0) sb.Append(',');
				JSONValue.NewLine(sb, indent < 0 ? -1 : indent + 1);
				if (values[i] == null) sb.Append("null"); else values[i].Write(sb, indent < 0 ? -1 : indent + 1);
			}
			if (values.Count > 0) JSONValue.NewLine(sb, indent);
			sb.Append(']');
		}
	}

	public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>>
	{
		private readonly OrderedDictionary<string, JSONValue> values = new OrderedDictionary<string, JSONValue>();

		// A missing key gives null; setting a key overwrites it.
		public JSONValue this[string key] { get { return GetValue(key); } set { values[key] = value; } }

		public void Add(string key, JSONValue value) { values[key] = value; }
		public void Remove(string key) { values.Remove(key); }
		public void Clear() { values.Clear(); }
		public bool ContainsKey(string key) { return values.ContainsKey(key); }

		public JSONValue GetValue(string key)
		{
			JSONValue value;
			return values.TryGetValue(key, out value) ? value : null;
		}

		/// <summary>
		/// Each of these lookups gives its fallback for a missing key (an empty string, NaN, false
		/// or null) without writing anything to a log, where the Boomlagoon library logs an error
		/// naming the key first.
		/// </summary>
		public string GetString(string key) { JSONValue v = GetValue(key); return v == null ? string.Empty : v.Str; }
		public double GetNumber(string key) { JSONValue v = GetValue(key); return v == null ? double.NaN : v.Number; }
		public bool GetBoolean(string key) { JSONValue v = GetValue(key); return v != null && v.Boolean; }
		public JSONObject GetObject(string key) { JSONValue v = GetValue(key); return v == null ? null : v.Obj; }
		public JSONArray GetArray(string key) { JSONValue v = GetValue(key); return v == null ? null : v.Array; }

		public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator() { return values.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return values.GetEnumerator(); }

		// Null when the text is not a JSON object.
		public static JSONObject Parse(string text)
		{
			if (string.IsNullOrEmpty(text)) return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(text.TrimStart('\uFEFF')))
				{
					if (doc.RootElement.ValueKind != JsonValueKind.Object) return null;
					return JSONValue.From(doc.RootElement).Obj;
				}
			}
			catch (Exception e) when (e is JsonException || e is FormatException)
			{
				return null;
			}
		}

		public override string ToString() { StringBuilder sb = new StringBuilder(); Write(sb, -1); return sb.ToString(); }

		public string ToTabString() { StringBuilder sb = new StringBuilder(); Write(sb, 0); return sb.ToString(); }

		internal void Write(StringBuilder sb, int indent)
		{
			sb.Append('{');
			int i = 0;
			foreach (KeyValuePair<string, JSONValue> pair in values)
			{
				if (i++ > 0) sb.Append(',');
				JSONValue.NewLine(sb, indent < 0 ? -1 : indent + 1);
				new JSONValue(pair.Key).Write(sb, -1);
				sb.Append(indent < 0 ? ":" : ": ");
				if (pair.Value == null) sb.Append("null"); else pair.Value.Write(sb, indent < 0 ? -1 : indent + 1);
			}
			if (values.Count > 0) JSONValue.NewLine(sb, indent);
			sb.Append('}');
		}
	}
}
