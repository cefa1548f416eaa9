using System;

/// <summary>
/// One store product. id is the store's product id ("" for the empty define that Find returns
/// when nothing matches); count is the number of magic stones it gives; type picks the icon
/// (1 stone, 2 present). BonusDes is shown between eventStartTime and eventEndTime.
/// </summary>
public class AS_GoodsDefine
{
	public string id = string.Empty;
	public string Name = string.Empty;
	public float price;
	public int count;
	public bool OneTime;
	public bool special;
	public int type;
	public DateTime eventStartTime;
	public DateTime eventEndTime;
	public string BonusDes = string.Empty;
}
