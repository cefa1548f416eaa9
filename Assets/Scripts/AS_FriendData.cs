using System;

/// <summary>
/// Another player as the friend, request and helper lists show them. onlineTimeDiff is in seconds
/// since the player was last online.
/// </summary>
[Serializable]
public class AS_FriendData
{
	public int UID;
	public string playerName = "";
	public int playerRank;
	public AS_CharData leaderChar = new AS_CharData ();
	public int onlineTimeDiff;
}
