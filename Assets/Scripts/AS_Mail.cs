using System;

/// <summary>
/// A mail from another player. time is in seconds since the Unix epoch.
/// </summary>
[Serializable]
public class AS_Mail
{
	public int mailUID;
	public string fromPlayerName = "";
	public string subject = "";
	public string content = "";
	public int time;
}
