/// <summary>
/// Kind of a gacha offer (AS_GachaInfo.type); the gacha tutorial lists only TUTORIAL offers.
/// </summary>
public enum SellerixGachaType
{
	TUTORIAL = 1,
}
