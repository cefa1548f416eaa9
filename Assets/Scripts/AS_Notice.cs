using System;

/// <summary>
/// A notice. platform 1 shows it on iOS only, 2 on Android only. Times are strings in the form
/// "d-M-yyyy H:m:s".
/// </summary>
[Serializable]
public class AS_Notice
{
	public int ID;
	public int Type;
	public int value;
	public string valueStr = "";
	public int platform;
	public string title = "";
	public string content = "";
	public string summary = "";
	public string image = "";
	public string startTime = "";
	public string endTime = "";
	public bool IsNew;
}
