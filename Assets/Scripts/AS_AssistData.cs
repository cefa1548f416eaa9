using System;

/// <summary>
/// A helper offered for a quest: the player, whether they are a friend, and the friend points
/// that choosing them gives.
/// </summary>
[Serializable]
public class AS_AssistData
{
	public bool friend;
	public AS_FriendData data = new AS_FriendData ();
	public int pointAdd;
}
