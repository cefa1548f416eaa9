using System;

/// <summary>
/// One team: a character UID per slot (0 = empty), the leader's slot and the slot kept for the
/// helper.
/// </summary>
[Serializable]
public class AS_PartyData
{
	public int[] charUID = new int[AS_Define.MAX_PARTY_SLOT];
	public int charLeader = 0;
	public int friendSlot = AS_Define.MAX_PARTY_SLOT - 1;

	/// <summary>
	/// Empties every slot and puts the leader and helper slots back to their defaults.
	/// </summary>
	public void Reset ()
	{
		for (int i = 0; i < charUID.Length; i++) {
			charUID [i] = 0;
		}
		charLeader = 0;
		friendSlot = AS_Define.MAX_PARTY_SLOT - 1;
	}
}
