using System;

/// <summary>
/// One banner of the banner tables. Type says what a tap does (AS_BannerCommandClass): value is a
/// notice or quest ID, valueStr a web address. name is the image file, times are strings in the
/// form "d-M-yyyy H:m:s".
/// </summary>
[Serializable]
public class AS_BannerDefine
{
    public enum BANNER_TYPE
    {
        Notice = 0,
        Gacha = 1,
        WebView = 2,
        StageBanner = 3,
        AddFriends = 4,
    }

    public BANNER_TYPE Type;
    public string title = "";
    public string name = "";
    public int value;
    public string valueStr = "";
    public string startTime = "";
    public string endTime = "";
}
