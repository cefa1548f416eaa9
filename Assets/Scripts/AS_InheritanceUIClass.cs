/*
 * Manages the account-transfer panel. CreateUI instantiates the prefab under the main UI camera
 * anchor. Show and Hide run its slide animations, and the buttons open a link or create a transfer
 * code. Creating a code generates a random eight-digit password, asks the server for a code, and
 * stores code and password through AS_GoogleCloudSave. LoadCollection reads a local sprite bundle
 * and shows the link banner only when the bundle loads.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Security.Cryptography;

public class AS_InheritanceUIClass : MonoBehaviour
{
    public GameObject InheritanceLayer;
    GameObject TitleLayer;
    UIFadeInOut FadeInOut;
    WWW wwwCollection;
    bool WaitFade = false;
    public static AS_InheritanceUIClass instance;

    void Awake()
    {
        instance = this;

        // TitleLayer is handed to AS_BackBarClass.Show. HideEffect puts it back under
        // InheritanceLayer before the panel is deactivated.
        TitleLayer = InheritanceLayer.transform.Find ("Title").gameObject;
        FadeInOut = InheritanceLayer.GetComponent<UIFadeInOut>();
    }

    void OnDestroy()
    {
        if (wwwCollection != null) {
            wwwCollection.Dispose();
        }
        wwwCollection = null;
        instance = null;
    }

    public static void CreateUI()
    {
        // Guarded by the static instance, so while the panel exists a second call does nothing.
        if (instance == null) {
            GameObject ui_prefab = Resources.Load("UIPrefabs/InheritanceLayer", typeof(GameObject)) as GameObject;
            GameObject ui_obj = Instantiate(ui_prefab) as GameObject;
            ui_obj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            ui_obj.transform.localPosition = ui_prefab.transform.localPosition;
            
            ui_obj.SetActive(false);
        }
    }

    public static void DestroyUI()
    {
        if (instance != null) {
            // The layer object is destroyed and instance is cleared, so CreateUI can build the
            // panel again.
            Destroy(instance.InheritanceLayer);
            instance = null;
        }
    }

    public void Show()
    {
        InheritanceLayer.SetActive (true);
        AS_BackBarClass.Show (TitleLayer);

        InheritanceLayer.transform.Find ("Des").GetComponent <TextMesh>().text =StringCommand.LimitMultiLine(ST.sys(923),18);

        FadeInOut.ScaleEffect (0.2f, true);
        // WaitFade stops Hide from starting a second HideEffect while one is already sliding.
        WaitFade = false;
    }

    public void Hide()
    {
        if(!WaitFade){
            WaitFade = true;
            StartCoroutine (HideEffect());
        }
    }

    IEnumerator HideEffect()
    {
        AS_BackBarClass.Hide();
        // The panel slides down by 1100 units. Deactivation and HideComplete wait until the move
        // ends.
        FadeInOut.MoveEffect (0, -1100, UIFadeInOut.DefSpeed ,false);
        do {
            yield return null;
        } while (!FadeInOut.IsMoveEnd ());
        TitleLayer.transform.parent = InheritanceLayer.transform;
        InheritanceLayer.SetActive(false);
        WaitFade = false;
        AS_MainButtonBarClass.instance.HideComplete ();
    }

    public void LinkButton()
    {
        Application.OpenURL (ST.sys(543));
    }

    public void InheritanceButton()
    {
        // The cloud-save account is signed out before the confirmation is asked.
        AS_GoogleCloudSave.Instance.SignOut ();
        AS_MessageDialogClass.Show(
            ST.sys(924),
            DoCreateInheritnace,
            null,
            false
        );
    }

    public void DoCreateInheritnace()
    {
        AS_ConnectingMsgClass.Show();
        AS_Client.NewSeqNo();
        ClientCreateInheritanceCode();
    }

    static int CreatePassword()
    {
        byte[] buffer = new byte[4];
        using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider()) {
            rng.GetBytes(buffer);
        }
        uint value = BitConverter.ToUInt32(buffer, 0);
        // value % 89999999 lies in 0..89999998, so the password is always in 10000000..99999998
        // and has eight digits.
        return 10000000 + (int)(value % 89999999u);
    }

    public void ClientCreateInheritanceCode() {
        // Debug builds skip the server. They log the identifiers and call SaveState directly with
        // a fixed code and a fresh password.
        if (Debug.isDebugBuild) {
            int password = CreatePassword();
            AS_Log.Log("UID: " + AS_GlobalData.Instance.playerData.UID +
                       "Device ID: " + SystemInfo.deviceUniqueIdentifier +
                       "Checksum: " + AS_GlobalData.Instance.playerData.checksum);
            AS_GoogleCloudSave.Instance.SaveState(46709394, password);
        } else {
            StartCoroutine(SendClientCreateInheritanceCode());
        }
    }
    
    IEnumerator SendClientCreateInheritanceCode()
    {
        var command = new AS_ClientCreateInheritanceCode();
        // The same password goes to the server and, on success, to SaveState together with the
        // code the server returns.
        int password = CreatePassword();
        command.Execute(password);

        do
        {
            yield return null;
            if (command.IsTimeout())
            {
                // On a timeout the user can retry. The cancel callback is null.
                AS_ConnectingMsgClass.ReConnecting(ClientCreateInheritanceCode, null);
                yield break;
            }
        } while (!command.CheckReply());
     
        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientCreateInheritanceCode, null);
            yield break;
        }
        if (command.result)
        {
            AS_ConnectingMsgClass.Show();
            AS_GoogleCloudSave.Instance.SaveState(command.code, password);
        }
        else
        {
            // On a refusal the connecting message is hidden and the server's prompt is shown.
            AS_ConnectingMsgClass.hide();
            AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
        }
    }

    IEnumerator LoadCollection ()
    {
        tk2dSpriteCollectionData Collection = null;

        string url = "file://" +Application.persistentDataPath + "/Other/CommunicationCollection.unity3d";

        // Loading from the cache requires Caching.ready, so the coroutine waits for it first.
        if(AS_GlobalData.Instance.LoadFromCache){
            while (!Caching.ready)
                yield return null;
        }

        // In the cache path, version 1 is passed to LoadFromCacheOrDownload.
        wwwCollection = AS_GlobalData.Instance.LoadFromCache?WWW.LoadFromCacheOrDownload(url, 1) : new WWW (url);
        
        yield return wwwCollection;
        if (!string.IsNullOrEmpty(wwwCollection.error)) {
            AS_Log.Error("Error or time out : " + wwwCollection.error);
            Collection = null;
        } else if (wwwCollection.assetBundle != null) {
            Collection = ((GameObject)wwwCollection.assetBundle.mainAsset).GetComponent<tk2dSpriteCollectionData> ();
            // Unload(false) frees the bundle but keeps the loaded collection usable.
            wwwCollection.assetBundle.Unload (false);
        }
        
        wwwCollection.Dispose ();        
        wwwCollection = null;
        // The link button appears only when the collection loaded, and its graphic is set from
        // that collection.
        if (Collection != null) {
            InheritanceLayer.transform.Find ("LinkButton").gameObject.SetActive (true);
            InheritanceLayer.transform.Find ("LinkButton/ButtonGraphic").GetComponent <tk2dSprite>().SetSprite (Collection, "sitebanner_official");
        }
    }
}
