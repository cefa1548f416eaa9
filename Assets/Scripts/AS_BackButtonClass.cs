/*
 * Reports one back (Escape) key press per press, for screens that poll it each frame. It returns
 * false on iPhone, while a blocking popup or connection message is up, and for repeat calls once a
 * press has been reported.
 */
using UnityEngine;

public class AS_BackButtonClass : MonoBehaviour
{
    private bool IsBackButtonDown = false;
	
    public bool IsBackButtonClick(bool SelfOnly = false)
    {
        // 스마트폰의 뒤로가기 버튼이 눌러졌는지 확인
        if(Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return false;
        }
		
        if(!Input.GetKeyDown(KeyCode.Escape))
        {
            IsBackButtonDown = false;
            return false;
        }
		
        // SelfOnly skips the popup checks but not the connection check below.
        if(SelfOnly)
        {
            
        }
        else
        {
			//팝업창들이 다 닫혀있지 않으면 리턴시킨다.
			if(AS_CharStatusClass.instance != null)			return false;
			if(AS_MailDialogClass.instance != null)			return false;
			if(AS_PresentDialogClass.instance != null)			return false;
			if(AS_NoticeMainClass.instance != null)			return false;
			if(AS_MessageDialogClass.instance != null)		
			{
				if(AS_MessageDialogClass.instance.IsEnable())	return false;
			}
			if(AS_MessageDialog2Class.instance != null)	return false;
			if(AS_LoginBonusClass.instance != null)	return false;
			
			if (AS_NoticeMenuClass.instance != null)	return false;
        }

		if(AS_ConnectingMsgClass.instance != null)
		{
			if(AS_ConnectingMsgClass.instance.IsConnection())
			{
				return false;
			}
		}

        // Only the first call in the frame of a press returns true. The flag resets on any call in
        // a frame where Escape was not just pressed.
        if(!IsBackButtonDown)
        {
            IsBackButtonDown = true;
            return true;
        }
		
        return false;
    }
}
