using System;

/// <summary>
/// A present in the present box. Each reward field is an amount, except charID, itemID and
/// exTicketID. time is in seconds since the Unix epoch.
/// </summary>
[Serializable]
public class AS_Gift
{
	public int giftUID;
	public string subject = "";
	public string content = "";
	public int time;
	public int money;
	public int friendPoint;
	public int magicStone;
	public int charID;
	public int charCount;
	public int itemID;
	public int itemCount;
	public int gachaTicket;
	public int staminaTicket;
	public int continueTicket;
	public int exTicketID;
	public int exTicketCount;
}
