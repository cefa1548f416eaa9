using System;

/// <summary>
/// What one enemy of a prediction leaves when it dies (deadDrop) or is overkilled (overkillDrop).
/// A zero ID means nothing of that kind. deadDropID and overkillID are reported back to the
/// server when the drop was earned.
/// </summary>
[Serializable]
public class AS_DeadDropResult
{
	public int eggID;
	public int eggLevel;
	public int eggSync;
	public int itemID;
	public int itemCount;
	public int point;
	public int exGachaTicketID;
	public int treasure;
	public int deadDropID;
	public int overkillID;
}
