using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

using Boomlagoon.JSON;

/// <summary>
/// Base of every server request. A subclass sets url, calls BuildData, adds its own fields and
/// calls SendRequest_2; the caller then polls IsTimeout and CheckReply once a frame. Retries are
/// the callers' work: they take a new sequence number for a new action and keep it on a retry.
/// </summary>
public abstract class AS_Client
{
	// Sent with every request so the server can tell a retry from a new action.
	static int seqNo = 0;

	protected string url;
	protected bool isWaiting = false;
	protected WWW www;
	protected float elapsedTime = 0.0f;
	// Set when the request failed in transport; the request then ends only through IsTimeout.
	protected bool isError = false;
	// Set when the reply text is no JSON object, or when the server says it could not parse the request.
	protected bool serverParseError = false;
	public bool versionFail = false;
	public bool backTitle = false;

	WWWForm form;

	public static void NewSeqNo()
	{
		seqNo++;
	}

	/// <summary>
	/// Starts a new request body with the common fields: the player's identity, the sequence
	/// number and the client version.
	/// </summary>
	protected void BuildData()
	{
		isError = false;
		serverParseError = false;
		versionFail = false;
		backTitle = false;
		form = new WWWForm();
		AddField("UID", (int)AS_GlobalData.Instance.playerData.UID);
		AddField("checksum", AS_GlobalData.Instance.playerData.checksum.ToString());
		AddField("creationTime", AS_GlobalData.Instance.playerData.creationTime.ToString());
		AddField("seqNo", seqNo);
		AddField("version", AS_Define.CLIENT_VERSION_STR);
	}

	protected void AddField(string key, string value)
	{
		form.AddField(key, value);
	}

	protected void AddField(string key, int value)
	{
		form.AddField(key, value.ToString());
	}

	protected void AddField(string key, float value)
	{
		form.AddField(key, value.ToString(CultureInfo.InvariantCulture));
	}

	protected void AddFieldIntList(string key, List<int> values)
	{
		JSONArray array = new JSONArray();
		if (values != null)
			foreach (int v in values)
				array.Add(v);
		AddFieldJSON(key, array);
	}

	// The value goes out as one field holding its JSON text.
	protected void AddFieldJSON(string key, JSONArray value)
	{
		form.AddField(key, value.ToString());
	}

	protected void SendRequest_2()
	{
		elapsedTime = 0.0f;
		www = new WWW(url, form);
	}

	/// <summary>
	/// Returns false while the reply is awaited, true once it is read. The reply text goes to
	/// ParseReply as a JSONObject; text that is no JSON object sets the parse error instead. A
	/// transport error keeps the request waiting, so the caller leaves through IsTimeout. The
	/// requests that carry a pad pass true; their replies are read the same way.
	/// </summary>
	protected bool InternalCheckReply(bool padded = false)
	{
		if (!isWaiting)
			return true;

		elapsedTime += Time.deltaTime;
		if (www == null || !www.isDone)
			return false;

		if (!string.IsNullOrEmpty(www.error))
		{
			isError = true;
			AS_Log.Error("AS_Client: " + url + ": " + www.error);
			return false;
		}

		isWaiting = false;
		JSONObject jsonObject = JSONObject.Parse(www.text);
		if (jsonObject == null)
		{
			serverParseError = true;
			AS_Log.Error("AS_Client: reply is no JSON: " + url);
			return true;
		}

		JSONValue back = jsonObject.GetValue("backTitle");
		if (back != null && back.Type == JSONValueType.Number)
			backTitle = ((int)back.Number != 0);
		ParseReply(jsonObject);
		return true;
	}

	protected abstract bool ParseReply(JSONObject jsonObject);

	public bool IsTimeout()
	{
		return isWaiting && elapsedTime > AS_Define.DEFAULT_READ_TIMEOUT;
	}

	public bool IsError()
	{
		return isError;
	}

	public bool ParseError()
	{
		return serverParseError;
	}
}
