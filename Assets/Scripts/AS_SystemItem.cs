using System;

/// <summary>
/// The player's system tickets: gacha, stamina, continue and energy.
/// </summary>
[Serializable]
public class AS_SystemItem
{
	public int gachaTicket;
	public int staminaTicket;
	public int continueTicket;
	public int energyTicket;
}
