/*
 * Turns a clicked banner's type into an action: Notice opens the notice UI at value, Gacha and
 * AddFriends switch main-bar screens, StageBanner opens quest value, and WebView opens valueStr
 * with the player UID appended as an id query. Other types do nothing.
 */
using UnityEngine;

public class AS_BannerCommandClass
{
	public static void Cmd( AS_BannerDefine.BANNER_TYPE type , int value , string valueStr ) {
		switch( type ) {
	        case AS_BannerDefine.BANNER_TYPE.Notice:
				AS_NoticeMainClass.CreateUI(); AS_NoticeMainClass.instance.Show(value );
				break;
	        case AS_BannerDefine.BANNER_TYPE.Gacha:
				if( AS_MainButtonBarClass.instance != null)	AS_MainButtonBarClass.instance.ToGacha();
				break;
	        case AS_BannerDefine.BANNER_TYPE.WebView:
					Application.OpenURL( valueStr + "?id=" + AS_GlobalData.Instance.playerData.UID );
				break;
			case AS_BannerDefine.BANNER_TYPE.StageBanner:
				AS_MainButtonBarClass.instance.ToQuest( value , false );
				break;
	        case AS_BannerDefine.BANNER_TYPE.AddFriends:
				if( AS_MainButtonBarClass.instance != null)	AS_MainButtonBarClass.instance.ToFriendFind();
				break;
		}
	}
}
