using System;

/// <summary>
/// The player's account and status. UID 0 means there is no account yet. Stamina and energy are
/// fractional while they recover.
/// </summary>
[Serializable]
public class AS_PlayerData
{
	public int UID;
	public uint creationTime;
	public uint checksum;
	public string playerName = "";
	public int playerRank;
	public int playerExp;
	public int playerMoney;
	public int soul;
	public int magicStone;
	public int freeMagicStone;
	public int friendPoint;
	public float stamina;
	public int maxStamina;
	public float energy;
	public int maxEnergy;
	public int maxCost;
	public int characterListLimit;
	public int itemListLimit;
	public int friendListLimit;
	public int shopFriendLimit;
	public int partyTeamLimit;

	/// <summary>
	/// Paid and free stones together.
	/// </summary>
	public int totalMagicStone {
		get { return magicStone + freeMagicStone; }
	}
}
