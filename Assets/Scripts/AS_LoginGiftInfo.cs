using System;

/// <summary>
/// One reward of a login bonus, achievement or event: its kind, a number (an amount, or the ID of
/// the character, item or ticket) and a count.
/// </summary>
[Serializable]
public class AS_LoginGiftInfo
{
	public AS_LoginGiftType type;
	public int number;
	public int count;
}
