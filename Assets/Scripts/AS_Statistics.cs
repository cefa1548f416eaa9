/*
 * Handles statistics events: SendEvent writes the given key to the Unity debug log, and does so
 * only while the static enabled flag is true.
 */
using UnityEngine;

public enum AS_StatisticsType
{
    // 統計接收模式.
    View, Click, APSALAR, BOTH
}
public class AS_Statistics 
{
    // iOS測試用accesscode.
    private static string iOSAccessCode = "YOUR_IOS_ACCESS_CODE";
    // Android測試用accesscode.
    private static string androidAccessCode = "YOUR_ANDROID_ACCESS_CODE";
    private static bool enabled = true;

    // 發送事件至渣叉統計用.
    public static void SendEvent(AS_StatisticsType sendType, string key)
    {
        if( !enabled )
            return;
        Debug.Log("#### AS_Statistics : " + key);
    }
}
