/*
 * Drives the player profile panel. CreateUI instantiates the layer prefab under the main UI
 * anchor, Awake caches its child panels and registers the static instance, and Show slides the
 * panel in while coShow fills it from AS_GlobalData. Hide slides it out, puts the title back and
 * tells the main button bar it has finished, with WaitFadeOut blocking overlapping hides. The
 * rename sub-panel reads text from the touch keyboard, cuts it to 10 characters, rejects blank
 * names and sends the request through a polling coroutine that retries via reconnect. Share
 * buttons post to Facebook, logging in first when needed, or open a Twitter intent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_PlayerInfoClass : MonoBehaviour
{
    public GameObject PlayerInfoLayer;
    private GameObject TitleLayer;
    private UIFadeInOut EntertainFadeInOut;
    private UIFadeInOut PlayerInfoFadeInOut;

    private GameObject RenameLayer;
    private UIFadeInOut RenameFadeInOut;
    private TextMesh TextMeshInput;
    /// <summary>
    /// True from the start of Hide until HideEffedt finishes, so repeated Hide calls start only one
    /// fade-out.
    /// </summary>
    private bool WaitFadeOut = false;

    /// <summary>
    /// Single live panel, set in Awake and cleared in OnDestroy and DestroyUI; other code reaches
    /// the panel through it.
    /// </summary>
    public static AS_PlayerInfoClass instance;
    private TouchScreenKeyboard keyboard;

    void Awake()
    {
        instance = this;
        // All child lookups use fixed names under PlayerInfoLayer, so renaming a child in the
        // prefab makes these Find calls fail.
        TitleLayer = PlayerInfoLayer.transform.Find("Title").gameObject;
        PlayerInfoFadeInOut = PlayerInfoLayer.transform.Find("Info").GetComponent<UIFadeInOut>();
        EntertainFadeInOut = PlayerInfoLayer.transform.Find("EntertainFriend").GetComponent<UIFadeInOut>();
        RenameLayer = PlayerInfoLayer.transform.Find("Rename").gameObject;
        RenameFadeInOut = RenameLayer.GetComponent<UIFadeInOut>();
        TextMeshInput = RenameLayer.transform.Find("Input").GetComponent<TextMesh>();
        RenameLayer.transform.Find("TitleName").GetComponent<TextMesh>().text =
            ST.sys(714);
    }

    void OnDestroy()
    {
        instance = null;
    }

    public static void CreateUI()
    {
        if (instance == null)
        {
            // Nothing is created while an instance exists, so repeated calls do not stack copies
            // of the layer.
            GameObject Prefab =
                Resources.Load("UIPrefabs/PlayerInfoLayer", typeof(GameObject)) as GameObject;

            GameObject playerinfolayer =
                Instantiate(Prefab) as GameObject;

            playerinfolayer.transform.parent =
                GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;

            // Assigning transform.parent keeps the world position, so the prefab's local position
            // is copied back to place the layer relative to the anchor.
            playerinfolayer.transform.localPosition = Prefab.transform.localPosition;
            // The layer stays inactive until Show activates it.
            playerinfolayer.SetActive(false);
        }
    }

    public static void DestroyUI()
    {
        if (instance != null)
        {
            // Destroys the whole layer, not just this component; instance is cleared here as well
            // so CreateUI can build a new one at once.
            Destroy(instance.PlayerInfoLayer);
            instance = null;
        }
    }

    public void Show()
    {
        RenameLayer.SetActive(false);
        PlayerInfoLayer.SetActive(true);
        // Starts the info panel slide with from and to offsets of -1100 and 0; coShow immediately
        // issues a second MoveEffect from 1100 to 0 at the default speed.
        PlayerInfoFadeInOut.MoveEffect(-1100.0f, 0.0f, 100.0f, false);
        EntertainFadeInOut.gameObject.SetActive(false);

        AS_BackBarClass.Show(TitleLayer);

        StartCoroutine(coShow());
    }
    IEnumerator coShow()
    {
        PlayerInfoLayer.transform.Find("Info/TextID").GetComponent<tk2dTextMesh>().text =
            AS_GlobalData.Instance.playerData.UID.ToString();
        PlayerInfoLayer.transform.Find("Info/TextRank").GetComponent<tk2dTextMesh>().text =
            AS_GlobalData.Instance.playerData.playerRank.ToString();
        PlayerInfoLayer.transform.Find("Info/TextName").GetComponent<TextMesh>().text =
            AS_GlobalData.Instance.playerData.playerName;

        // The character shown is the leader of the first party: charLeader indexes charUID, and
        // that UID is looked up among owned characters.
        AS_PartyData party = AS_GlobalData.Instance.partyData[0];
        AS_CharData charData = AS_GlobalData.Instance.FindCharByUID(party.charUID[party.charLeader]);

        var tf = PlayerInfoLayer.transform.Find("Info/Char");
        var SpriteElement = tf.Find("Element").GetComponent<tk2dSprite>();
        var MeshChar = tf.Find("Icon").GetComponent<MeshRenderer>();
        // The icon material is switched to an unlit transparent shader before the loaded icon
        // texture is assigned.
        MeshChar.renderer.material.shader = Shader.Find("Unlit/Transparent");
        var TextMeshCharLevel = tf.Find("Level").GetComponent<tk2dTextMesh>();

        PlayerInfoFadeInOut.MoveEffect(1100.0f, 0.0f, UIFadeInOut.DefSpeed, true);
        if (charData != null)
        {
            AS_CharacterDefine def = AS_CharacterTable.Instance.characterTable[charData.ID];
            
            SpriteElement.SetSprite(AS_Define.ParseElement(def.element1, def.spCard));
            SpriteElement.gameObject.SetActive(true);
            TextMeshCharLevel.text = charData.level.ToString();

            // Waits frame by frame until the asset bundle manager reports the icon loaded; a null
            // texture then hides the renderer and the icon object instead of showing a blank quad.
            AssetsBundleObj asset = AS_AssetsBundleManageClass.instance.LoadIcon(charData.ID, false);
            while (!asset.Loaded)
                yield return null;

            MeshChar.renderer.material.mainTexture = asset.texture;
            MeshChar.renderer.enabled = asset.texture != null;

            SpriteElement.gameObject.SetActive(true);
            MeshChar.gameObject.SetActive(MeshChar.renderer.material.mainTexture != null);
            TextMeshCharLevel.gameObject.SetActive(true);
        }
        else
        {
            SpriteElement.gameObject.SetActive(false);
            MeshChar.gameObject.SetActive(false);
            TextMeshCharLevel.gameObject.SetActive(false);
        }
    }

    public void Hide()
    {
        // The rename sub-panel is closed even when a fade-out is already running.
        RenameLayer.SetActive(false);
        if (WaitFadeOut)
            return;

        WaitFadeOut = true;
        StartCoroutine(HideEffedt());
    }

    IEnumerator HideEffedt()
    {
        AS_BackBarClass.Hide();
        PlayerInfoFadeInOut.MoveEffect(0.0f, -1100.0f, UIFadeInOut.DefSpeed, false);
        while (!PlayerInfoFadeInOut.IsMoveEnd())
            yield return null;

        // Puts the title back under the player info layer, so it is deactivated with the layer and
        // goes with it when DestroyUI destroys the layer.
        TitleLayer.transform.parent = PlayerInfoLayer.transform;

        PlayerInfoLayer.SetActive(false);
        WaitFadeOut = false;
        // Runs only after the slide reports done, so the main button bar hears of completion after
        // the panel is fully hidden.
        AS_MainButtonBarClass.instance.HideComplete();
    }

    public void BackButtonClick()
    {
        AS_MainButtonBarClass.instance.ToHome();
    }

    public void RemaneButtonClick()
    {
        RenameLayer.SetActive(true);
        RenameFadeInOut.ScaleEffect(0.2f, false);
    }

    public void RenameComfirmClick()
    {
        // An empty input is ignored without any message.
        if (TextMeshInput.text.Length == 0)
            return;

        // 空白字元判定
        int space = 0;
        for (space = 0; space < TextMeshInput.text.Length; space++)
        {
            if (TextMeshInput.text.IndexOf(" ", space) != space &&
                TextMeshInput.text.IndexOf("　", space) != space)
                break;
        }

        if (space >= TextMeshInput.text.Length)
        {
            AS_MessageClass.Show(1300704);
            return;
        }

        RenameLayer.SetActive(false);

        AS_ConnectingMsgClass.Show();
        // A new sequence number is taken once per confirm; retries go through ClientPlayerRename,
        // which does not take a new one.
        AS_Client.NewSeqNo();
        ClientPlayerRename();
    }

    public void ClientPlayerRename()
    {
        StartCoroutine(SendClientPlayerRename());
    }
    /// <summary>
    /// Each run builds a new command, sends the input text, then polls once per frame until a reply
    /// arrives or the command times out.
    /// </summary>
    IEnumerator SendClientPlayerRename()
    {
        AS_ClientRenamePlayer cmd = new AS_ClientRenamePlayer();

        cmd.Execute(TextMeshInput.text);
        do
        {
            yield return null;
            if (cmd.IsTimeout())
            {
                // On timeout, ClientPlayerRename is handed to the reconnect prompt as the retry
                // action, which restarts this coroutine with a new command.
                AS_ConnectingMsgClass.ReConnecting(ClientPlayerRename);
                yield break;
            }
        } while (!cmd.CheckReply());
        AS_ConnectingMsgClass.hide();

        // A reply that fails to parse shows the connecting message again and uses the same retry
        // path as a timeout.
        if (cmd.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientPlayerRename);
            yield break;
        }

        if (cmd.result)
        {
            AS_MessageClass.ShowSys(703);
            // On success the global data is flagged dirty and the name label is refilled from
            // playerData.playerName.
            AS_GlobalData.Instance.isDirty = true;
            PlayerInfoLayer.transform.Find("Info/TextName").GetComponent<TextMesh>().text = AS_GlobalData.Instance.playerData.playerName;
          
        }
        else
        {
            AS_Log.Error("Fail PlayerRename");
            // On failure the server's prompt message is shown in a dialog.
            AS_MessageDialogClass.Show(cmd.promptMsg);
        }
    }

    public void RenameCancelClick()
    {
        RenameLayer.SetActive(false);
    }

    public void RenameKeyboardClick()
    {
        // Opens the platform keyboard seeded with the current text; the coroutine is started by
        // name.
        keyboard = TouchScreenKeyboard.Open(TextMeshInput.text,
                                             TouchScreenKeyboardType.Default,
                                             false, false, false, false);
        Input.imeCompositionMode = IMECompositionMode.On;
        StartCoroutine("KeyboardLoop");
    }

    IEnumerator KeyboardLoop()
    {
        // Every 0.1 seconds, while the keyboard is open, changed keyboard text is copied into the
        // label and cut to 10 characters.
        while (keyboard != null && !keyboard.done && keyboard.active)
        {
            if (TextMeshInput.text.CompareTo(keyboard.text) != 0)
            {
                TextMeshInput.text = keyboard.text;
                ValiName();
            }
            yield return new WaitForSeconds(0.1f);
        }
        // After the keyboard closes or is cancelled, its final text is copied once more, and IME
        // composition is turned back off.
        if (keyboard != null)
        {
            TextMeshInput.text = keyboard.text;
            ValiName();
        }
        Input.imeCompositionMode = IMECompositionMode.Off;
    }

    void ValiName()
    {
        // Keeps at most the first 10 characters: "ABCDEFGHIJKL" becomes "ABCDEFGHIJ".
        if (TextMeshInput.text.Length > 10)
            TextMeshInput.text = TextMeshInput.text.Substring(0, 10);
    }

    public void FBClick()
    {
        // Posts at once when a Facebook session exists; otherwise it shows the connecting message
        // and logs in, and LoginCallback posts after a successful login.
        if (FB.IsLoggedIn)
        {
            postFeed();
        }
        else
        {
            AS_ConnectingMsgClass.Show();
            FB.Login("email,publish_actions,user_friends", LoginCallback);
        }
    }
    public void TwtClick()
    {
        AS_Statistics.SendEvent(AS_StatisticsType.BOTH,"sharesend");
        // The tweet text is system string 534 formatted with the player UID and URL-escaped before
        // the page is opened.
        Application.OpenURL("http://twitter.com/intent/tweet?text=" + WWW.EscapeURL(string.Format(ST.sys(534), AS_GlobalData.Instance.playerData.UID)));
    }

    void LogCallback(FBResult response)
    {
        AS_Log.Log("HI:" + response.Text);
    }

    void postFeed()
    {
        AS_Statistics.SendEvent(AS_StatisticsType.BOTH,"sharesend");
        AS_Log.Log("Posting Feed");
        string capt = ST.sys(537);
        string msg = ST.sys(538);
        string caption = capt;
        // The link and the fourth Feed argument are both built by appending the player UID to
        // system strings.
        string link = ST.sys(529) + AS_GlobalData.Instance.playerData.UID;

        FB.Feed(
            string.Empty,
            msg,
            string.Empty,
            ST.sys(530) + AS_GlobalData.Instance.playerData.UID,
            link,
            caption,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            null,
            LogCallback
        );

    }

    void LoginCallback(FBResult result)
    {
        AS_Log.Log("LoginCallback");
        // The connecting message is hidden whether or not the login succeeded; posting happens
        // only when a session now exists.
        AS_ConnectingMsgClass.hide();
        if (FB.IsLoggedIn)
        {
            OnLoggedIn();
            postFeed();
        }
    }

    void FBInvites()
    {
        WWWForm headers = new WWWForm();
        headers.AddField("installed", "true");
        headers.AddField("fields", "id");

        // Requests the friend list with the id and installed fields; the reply is handled by
        // FBInvitesCallback.
        FB.API("/me/friends" + "?access_token=" + FB.AccessToken + "&fields=id,installed", Facebook.HttpMethod.GET, FBInvitesCallback, headers);
    }

    public void FBInvitesCallback(FBResult cb)
    {
        Dictionary<string, object> json = Facebook.MiniJSON.Json.Deserialize(cb.Text) as Dictionary<string, object>;

        List<object> friendslist = json["data"] as List<object>;
        string[] ids = new string[friendslist.Count];
        int i = 0;
        // Only friend entries that contain an "installed" key have their id copied into ids,
        // filled from index 0 in order.
        foreach (Dictionary<string, object> dict in friendslist)
        {
            object objvalue = string.Empty;
            if (dict.TryGetValue("installed", out objvalue))
            {
                ids.SetValue(dict["id"], i);
                i++;
            }
        }

        // Sends an app request to the collected ids.
        FB.AppRequest("Play AS!", ids, null, null, null, "", "Play AS with ME!", null);
    }

    private void OnLoggedIn()
    {

        AS_Log.Log("Logged in. ID: " + FB.UserId);

    }


    public void BannerClick()
    { 
        AS_NoticeMainClass.CreateUI();
        AS_NoticeMainClass.instance.Show(11);
    }

    public void ShareClick()
    {
        PlayerInfoLayer.transform.Find("Share").gameObject.SetActive(true);
        // Activates the share panel and plays a scale effect on it; ShareCloseClick hides it with
        // the matching scale-hide effect.
        PlayerInfoLayer.transform.Find("Share").GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
    }

    public void ShareCloseClick()
    {
        PlayerInfoLayer.transform.Find("Share").GetComponent<UIFadeInOut>().ScaleHideEffect(false);
    }
}
