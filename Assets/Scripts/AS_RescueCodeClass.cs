#if UNITY_EDITOR || UNITY_STANDALONE || UNITY_IOS || UNITY_ANDROID

using UnityEngine;
using System.Collections;
using System;

public class AS_RescueCodeClass : MonoBehaviour
{
    const int CodeLimit = 40;
    // UIFadeInOut
    UIFadeInOut FadeInOut;

    TextMesh InputCode;
    
    GameObject Dialog;
    TouchScreenKeyboard keyboard;
    DateTime LastTime = DateTime.Now;
    int ClickCount;

    void Awake()
    {
        Dialog = this.transform.Find("Dialog").gameObject;
        FadeInOut = Dialog.GetComponent<UIFadeInOut>();
        InputCode = Dialog.transform.Find("InputCode").GetComponent<TextMesh>();
    }
    
    
    /// <summary>
    /// Input Fieldをタップ
    /// </summary>
    public void CodeKeyboardClick ()
    {
        keyboard = TouchScreenKeyboard.Open(InputCode.text, TouchScreenKeyboardType.Default, false, false, false, false);
        StartCoroutine("KeyboardLoop");                
    }

    // キーボード変更を監視
    IEnumerator KeyboardLoop()
    {
        while (keyboard != null && !keyboard.done && keyboard.active) {
            if( InputCode.text.CompareTo(keyboard.text) != 0 ) {
                InputCode.text = keyboard.text;
                ValiCode();
            }
            yield return new WaitForSeconds (0.1f);
        }
        if( keyboard != null ) {
            InputCode.text = keyboard.text;
            ValiCode();
        }
    }

    /// <summary>
    /// リカバリーコード検証
    /// </summary>
    private void ValiCode()
    {
        if( InputCode.text.Length > CodeLimit) {
            InputCode.text = InputCode.text.Substring(0, CodeLimit);
        }
    }

    /// <summary>
    ///タイトル画面のボタン連続押す
    /// </summary>
    private void HidingButtonDown()
    {
        if( (DateTime.Now - LastTime).TotalSeconds > 10 ) {
            ClickCount = 0;        
        }
        ClickCount++;
        LastTime = DateTime.Now;
        if( ClickCount == 9 ) {
            ClickCount = 0;
            Dialog.SetActive(true);
            FadeInOut.ScaleEffect( 0.1f, 1.1f, 4.0f, false );
        }
    }

    /// <summary>
    /// タイトル画面のボタン押し離さ
    /// </summary>
    private void HidingButtonUp()
    {
    }

    /// <summary>
    /// タイトル画面のボタンロング
    /// </summary>
    private IEnumerator HidingHold()
    {
        yield return new WaitForSeconds(5);
        ClickCount = 0;
        Dialog.SetActive(true);
        FadeInOut.ScaleEffect( 0.1f, 1.1f, 4.0f, false );
    }
    
    /// <summary>
    /// 閉じる
    /// </summary>
    public void CloseButtonClick()
    {
        FadeInOut.ScaleHideEffect( false );
    }
    
        /// <summary>
    /// 確定ボタン
    /// </summary>
    public void OKButtonClick()
    {
        if( InputCode.text.Length == 0 ) return;

        AS_ConnectingMsgClass.Show();
        AS_Client.NewSeqNo();
        ClientRescueCode();
    }

    #region 救済コード複数端末使用

    /// <summary>
    /// リカバリーコード認証
    /// </summary>
    private void ClientRescueCode()
    {
        StartCoroutine( SendClientRescueCode() );
    }

    private IEnumerator SendClientRescueCode()
    {
        AS_ClientUseRescueCode command = new AS_ClientUseRescueCode();
        command.Execute(InputCode.text, 0);
        
        do {
            yield return null;
            if( command.IsTimeout() ) {
                AS_ConnectingMsgClass.ReConnecting( ClientRescueCode );
                yield break;
            }
        } while( !command.CheckReply() );
        AS_ConnectingMsgClass.hide();

        FadeInOut.ScaleHideEffect( false );
        if( command.ParseError() ) {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientRescueCode);
            yield break;
        }
        
        if( command.result ) {
            if( command.isBackendInheritance ) {
                if( !command.isBackendInheritanceProcessed ) {
                    AS_Log.Log("inheritanceUID:" + command.inheritanceUID);
                    string msg = string.Format(ST.sys(2051), command.inheritanceUID, command.inheritanceUID);

                    AS_Client.NewSeqNo();
                    AS_MessageDialogClass.Show(msg, (Action)ClientInheritanceCode, null, true);
                }
            } else {
                if( !command.isBackToTitle ) {
                    AS_MessageDialogClass.Show(ST.sys(702), null, null, true);
                }
            }
            GameObject.Find( "TitleMainClass" ).GetComponent<AS_TitleClass>().RefreshDebugNotice();
        }else{
            AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
        }
    }

    /// <summary>
    /// プレイヤー情報引継ぎコード認証
    /// </summary>
    private void ClientInheritanceCode()
    {
        StartCoroutine( SendClientInheritanceCode() );
    }

    private IEnumerator SendClientInheritanceCode()
    {
        AS_ClientUseRescueCode command = new AS_ClientUseRescueCode();
        command.Execute(InputCode.text, 1);

        do {
            yield return null;
            if( command.IsTimeout() ) {
                AS_ConnectingMsgClass.ReConnecting(ClientInheritanceCode);
                yield break;
            }
        } while( !command.CheckReply());
        AS_ConnectingMsgClass.hide();
        GameObject.Find("ASPlayerID").GetComponent<tk2dTextMesh>().text = "ID: " + AS_GlobalData.Instance.playerData.UID; 
        
        if( command.ParseError() ) {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting( ClientInheritanceCode );
            yield break;
        }
        if( command.result ) {
            if( !command.isBackendInheritance ) {
                AS_MessageDialogClass.Show(ST.sys(702), null, null, true);
            }
        }else{
            AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
        }
        InputCode.text = string.Empty;
        
    }

#endregion
}


#endif
