/*
 * Drives the home scene. Awake caches the top-bar widgets. Start sends the player back to the
 * title scene when no next scene is set; otherwise it starts music and the WaitDataAndStart
 * coroutine. That coroutine waits for the global data and all four tables, opens home or the last
 * quest, then starts a stamina refresh every 0.5 s and a patch check. Update redraws the top bar
 * whenever AS_GlobalData.isDirty is set. On each resume the scene checks for a client day change
 * and for new patch data. The patch check asks for the content timestamp and, only if patchTS
 * changed, downloads the patch list and may offer the patch download scene.
 */
using UnityEngine;
using System;
using System.Collections;
using Boomlagoon.JSON;

public class AS_HomeMainClass : MonoBehaviour
{
    public GameObject mainUIObject;
    public GameObject loadingUI;
    GameObject debugNotice;

    TextMesh textName;

    tk2dTextMesh textStamina;
    tk2dTextMesh textStaminaTime;
    GameObject BarStamniaCover;
    GameObject BarStamniaOverCover;

    tk2dTextMesh textExp;
    GameObject BarExpCover;

    tk2dTextMesh textRank;
    tk2dTextMesh textMoney;
    GameObject MagicStoneEffect;
    GameObject MoneyEffect;
    tk2dTextMesh textMagicStone;

    AS_BackButtonClass BackButtonChecker;
    public bool getContentTimestampSuccess = false;
    #region UNITY_MESSAGE
    public static AS_HomeMainClass instance;

    void Awake()
    {
        // vSyncCount is set to 0 because Unity ignores targetFrameRate while vSync is on.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 45;

        // The static instance is what ProcCheckPatchTS and other scripts call through; OnDestroy
        // clears it.
        instance = this;

        Transform topbar = GameObject.Find("TopBar").transform;
        textName = topbar.Find("TextName").GetComponent<TextMesh>();

        textStamina = topbar.Find("TextStamina").GetComponent<tk2dTextMesh>();
        textStaminaTime = topbar.Find("TextStaminaTime").GetComponent<tk2dTextMesh>();
        BarStamniaCover = topbar.Find("BarStaminaCover").gameObject;
        BarStamniaOverCover = topbar.Find("BarStaminaOverCover").gameObject;

        textExp = topbar.Find("TextExp").GetComponent<tk2dTextMesh>();
        BarExpCover = topbar.Find("BarExpCover").gameObject;

        textRank = topbar.Find("TextRank").GetComponent<tk2dTextMesh>();
        textMoney = topbar.Find("TextMoney").GetComponent<tk2dTextMesh>();
        textMagicStone = topbar.Find("TextMagicStone").GetComponent<tk2dTextMesh>();
        MagicStoneEffect = topbar.Find("MagicStoneEffect").gameObject;
        MoneyEffect = topbar.Find("MoneyEffect").gameObject;

        debugNotice = GameObject.Find("DebugNotice2");
        debugNotice.SetActive(false);

        BackButtonChecker = gameObject.GetComponent<AS_BackButtonClass>();
    }

    void Start()
    {
        AS_Log.Log("AS_HomeMainClass:Start() : Resources.UnloadUnusedAssets()");
        Resources.UnloadUnusedAssets();
        AS_AssetsBundleLoaderClass.Count = 0;

        // NONE means the scene was opened without a target, so control returns to the title scene
        // before anything else is set up.
        if (AS_GlobalData.Instance.nextScene == AS_NextScene.NONE)
        {
            Application.LoadLevel("AS_TitleScene");
            return;
        }

        // Setting isDirty makes Update redraw the top bar on its next frame.
        AS_GlobalData.Instance.isDirty = true;
        
        if(loadingUI!=null){
            loadingUI.SetActive(true);
        }

        AudioListener.volume = AS_GlobalData.Instance.mainVolume;
        audio.volume = AS_GlobalData.Instance.bgmVolume;

        audio.clip = Resources.Load("BGM/TitleAndMap") as AudioClip;
        audio.loop = true;
        audio.Play();

        if (debugNotice) {
            bool checkDebug = AS_GlobalData.Instance.isDebugSkill;
            checkDebug |= AS_GlobalData.Instance.isDebugDamageNotFinalize;
            // The debug notice shows when any debug flag, server override or notice text is set. A
            // custom notice text takes the place of "DEBUG MODE".
            checkDebug |= AS_GlobalData.Instance.debugServerPath != string.Empty;
            checkDebug |= AS_GlobalData.Instance.debugNotice != string.Empty;
            
            debugNotice.SetActive(checkDebug);
            if (checkDebug) {
                tk2dTextMesh textDebugNotice = debugNotice.GetComponent<tk2dTextMesh>();
                if (AS_GlobalData.Instance.debugNotice != string.Empty) {
                    textDebugNotice.text = AS_GlobalData.Instance.debugNotice;
                } else {
                    textDebugNotice.text = "DEBUG MODE";
                }
                textDebugNotice.Commit();
            }
        }

        StartCoroutine("WaitDataAndStart");
        
        if (Debug.isDebugBuild)
        {
            GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
        }
        else
        {
            GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = false;
        }
        tk2dUIAudioManager.Instance.Volume(AS_GlobalData.Instance.sfxVolume);
    }

    void OnDestroy()
    {
        instance = null;
        Resources.UnloadUnusedAssets();
    }

    void Update()
    {
        // The flag is cleared before the redraw, so each setting of isDirty causes exactly one
        // refresh.
        if (AS_GlobalData.Instance.isDirty)
        {
            AS_GlobalData.Instance.isDirty = false;
            RefreshDataDisplay();
        }

        // back button
        if (BackButtonChecker.IsBackButtonClick(false))
        {
            // The quit dialog is offered only while the main info screen exists.
            if (AS_MainInfoClass.instance != null)
            {
                quit();
            }
        }
    }

    void quit()
    {
        AS_MessageDialogClass.Show(
            ST.sys(8),
            delegate
            {
                Application.Quit();
            },
            null,
            false
        );
    }

    IEnumerator CheckUpdateStamina()
    {
        // Runs for as long as this object lives, so the countdown keeps updating between full
        // refreshes.
        while (true)
        {
            UpdateStamina();
            yield return new WaitForSeconds(0.5f);
        }
    }

    void UpdateStamina()
    {
        float curStamina = AS_GlobalData.Instance.playerData.stamina;
        float maxStamina = AS_GlobalData.Instance.playerData.maxStamina;

        if (textStamina != null)
        {
            textStamina.text = (int)curStamina + " / " + maxStamina;
            if (curStamina <= maxStamina)
            {
                textStamina.color = new Color(0.344f, 0.297f, 0.157f);
            }
            else
            {
                textStamina.color = new Color(0.027f, 0.580f, 0.97f);
            }
        }

        if (textStaminaTime != null)
        {
            if (curStamina < maxStamina)
            {
                // The fractional part of stamina is progress toward the next point. Worked
                // example: a recover time of 300 s and stamina 12.4 give 300 * 0.6 = 180 s, shown
                // as "03:00".
                float fPre = curStamina - (int)curStamina;
                int timeLeft = (int)Math.Ceiling(AS_GlobalData.Instance.staminaRecoverTime * (1.0f - fPre));

                int min = timeLeft / 60;
                int sec = timeLeft % 60;
                textStaminaTime.text = "" + string.Format("{0:D2}", min) + ":" + string.Format("{0:D2}", sec);

                textStaminaTime.renderer.enabled = true;
            }
            else
            {
                textStaminaTime.renderer.enabled = false;
            }
        }

        Vector3 cutScale = BarStamniaCover.transform.localScale;
        if (maxStamina > 0)
        {
            // The cover hides the empty part of the bar. For example, 30 of 60 gives a scale of
            // 0.5, and a full or over-full bar gives 0. A maxStamina of 0 covers the whole bar.
            cutScale.x = (curStamina < maxStamina) ? (1.0f - curStamina / maxStamina) : 0.0f;
        }
        else
        {
            cutScale.x = 1.0f;
        }
        BarStamniaCover.transform.localScale = cutScale;

        BarStamniaOverCover.SetActive(curStamina > maxStamina);
        if (curStamina > maxStamina)
        {
            cutScale = BarStamniaOverCover.transform.localScale;
            // The over-cap bar shows the excess as a fraction of the maximum. For example, 75 of
            // 60 gives (75 - 60) / 60 = 0.25.
            cutScale.x = (curStamina - maxStamina) / maxStamina;
            BarStamniaOverCover.transform.localScale = cutScale;
        }
    }

    IEnumerator WaitDataAndStart()
    {
        while (true)
        {
            if (AS_GlobalData.Instance.loaded == true)
            {
                break;
            }
            yield return null; 
        }

        while (true)
        {
            if (AS_CharacterTable.Instance.loaded && 
                AS_LevelTable.Instance.loaded && 
                AS_PlayerRankTable.Instance.loaded && 
                AS_StringTable.Instance.loaded)
            {
                break;
            }
            yield return null;
        }

        AS_MainInfoClass.UIHomeFlag = true;
       
        if (AS_GlobalData.Instance.nextScene == AS_NextScene.LAST_QUEST)
        {
            AS_MainButtonBarClass.instance.ToLastQuest();
        }
        else
        {
            AS_MainButtonBarClass.instance.ToHome();
        }

        //Marquee message
        string marqueeContext;
        AS_StringTable.Instance.stringMap.TryGetValue(1200001, out marqueeContext);
        AS_Marquee.instance.SetMessage(marqueeContext);
        
        if(loadingUI!=null){
            loadingUI.SetActive(false);
        }

        AS_GlobalData.Instance.isDirty = true;

        StartCoroutine(CheckUpdateStamina());

        CheckPatchTS();
    }

    void HomeButtonClick()
    {
        AS_GlobalData.Instance.nextScene = AS_NextScene.LAST_QUEST;
        Application.LoadLevel("AS_LoadingScene");
    }

    void TeamButtonClick()
    {

    }

    void OtherButtonClick()
    {
        if (loadingUI != null)
        {
            loadingUI.SetActive(true);
        }
    }

    public void ShowLoading(bool isShow)
    {
        if (loadingUI != null)
        {
            loadingUI.SetActive(isShow);
        }
    }

    public void RefreshDataDisplay()
    {
        #region info bar
        AS_GlobalData playerData = (AS_GlobalData)FindObjectOfType(typeof(AS_GlobalData));

        if (textName != null)
        {
            textName.text = playerData.playerData.playerName;
        }
        
        float curStamina = AS_GlobalData.Instance.playerData.stamina;
        float maxStamina = AS_GlobalData.Instance.playerData.maxStamina;

        if (textStamina != null)
        {
            textStamina.text = (int)curStamina + " / " + maxStamina;
            if (curStamina <= maxStamina)
            {
                textStamina.color = new Color(0.344f, 0.297f, 0.157f);
            }
            else
            {
                // The over-cap colour here differs from the one UpdateStamina sets. Whichever of
                // the two ran last decides the colour.
                textStamina.color = new Color(0.715f, 0.152f, 0.777f);
            }
           
        }

        Vector3 cutScale = BarStamniaCover.transform.localScale;
        if (maxStamina > 0)
        {
            cutScale.x = (curStamina < maxStamina) ? (1.0f - curStamina / maxStamina) : 0.0f;
        }
        else
        {
            cutScale.x = 1.0f;
        }
        BarStamniaCover.transform.localScale = cutScale;

        BarStamniaOverCover.SetActive(curStamina > maxStamina);
        if (curStamina > maxStamina)
        {
            cutScale = BarStamniaOverCover.transform.localScale;
            cutScale.x = (curStamina - maxStamina) / maxStamina;
            BarStamniaOverCover.transform.localScale = cutScale;
        }

        int expNow = 0;
        int expMax = 1;
        // Experience is shown relative to the current rank's threshold. Worked example: thresholds
        // of 100 and 250 with 160 experience give 60 / 150. At the last rank in the table the text
        // stays 0 / 1.
        if ((playerData.playerData.playerRank + 1) < AS_PlayerRankTable.Instance.rankTable.Length)
        {
            expMax = AS_PlayerRankTable.Instance.rankTable[playerData.playerData.playerRank + 1].exp - 
                    AS_PlayerRankTable.Instance.rankTable[playerData.playerData.playerRank].exp;
            expNow = playerData.playerData.playerExp - 
                    AS_PlayerRankTable.Instance.rankTable[playerData.playerData.playerRank].exp;
        }

        // The clamps keep the bar division away from zero and negative values.
        if (expNow < 0) expNow = 0;
        if (expMax <= 0) expMax = 1;

        if (textExp != null)
        {
            textExp.text = expNow +  " / " +expMax;
        }

        cutScale = BarExpCover.transform.localScale;
        cutScale.x = 0.0f;
        // Continuing the example: 1 - 60/150 leaves a cover scale of 0.6. Experience above expMax
        // covers the whole bar.
        cutScale.x = (expNow <= expMax) ? (1.0f - (float)expNow / expMax) : 1.0f;
        BarExpCover.transform.localScale = cutScale;

        if (textRank != null)
        {
            textRank.text = "" + playerData.playerData.playerRank;
        }

        if (textMoney != null)
        {
	        int prev = 0;
	        // The value currently on screen is parsed as the previous amount, and the particle
	        // effect plays only when the amount rose. Text that fails to parse counts as 0.
	        Int32.TryParse(textMoney.text , out prev);
	        if (prev < playerData.playerData.playerMoney)
	        {
	        	MoneyEffect.particleSystem.Play();
	        }
            textMoney.text = "" + playerData.playerData.playerMoney;
        }

        if (textMagicStone != null)
        {
	        int prevStone = 0;
	        Int32.TryParse(textMagicStone.text , out prevStone);
	        if (prevStone < playerData.playerData.totalMagicStone)
	        {
	        	MagicStoneEffect.particleSystem.Play();
	        }
            textMagicStone.text = "" + playerData.playerData.totalMagicStone;
        }
        #endregion
    }

    void OnApplicationPause(bool pause)
    {
        // On resume, the game is logged as activated, the day-change prompt may appear, and the
        // patch timestamp is checked again.
        if (pause == false)
        {
            AS_Log.Log("Resuming from Home");
            FB.AppEvents.LogEvent("fb_mobile_activate_app");

            // The re-enter prompt is skipped while the shop is open.
            if (AS_GlobalData.Instance.IsClientDayChanged()&&AS_ShopGoogleClass.instance==null)
            {
                AS_MessageDialogClass.Show(
                	ST.sys(918),
                	null,
                    ReEnterGame,
                    true
                );
            }
            CheckPatchTS();
        }
    }

    public void ReEnterGame()
    {
        if (loadingUI != null)
        {
            loadingUI.SetActive(true);
        }
        AS_GlobalData.Instance.nextScene = AS_NextScene.NEXT_INGAME;
        Application.LoadLevel("AS_LoadingScene");
    }

    #endregion

    #region patch mechanism
    public void CheckPatchTS(){
        StartCoroutine("ProcCheckPatchTS");
    }
    IEnumerator ProcCheckPatchTS(){
        // patchTS is captured before the timestamp request. The patch files are checked only if
        // the value differs once the request finishes.
        var lastPatchTS = AS_GlobalData.Instance.patchTS;
        instance.ClientGetContentTimestamp();
        while (true) {
            // The flag is also set on cancel and on a plain failure, so this loop ends in those
            // cases too.
            if (instance.IsContentTimestampSuccess()) {
                break;
            }
            yield return null;
        }
        if (lastPatchTS == AS_GlobalData.Instance.patchTS) {
            AS_Log.Warning("### ProcCheckPatchUpdate patchTS no changed");
            yield break;
        }
        CheckPatchFileUpdate();
    }

    public void CheckPatchFileUpdate()
    {
        StartCoroutine("ProcCheckPatchFileUpdate");
    }

    IEnumerator ProcCheckPatchFileUpdate()
    {
        string patchFileName = "AS_Patch.json";
        // iOS devices, and the iOS asset-bundle debug flag, use the iOS patch list.
        if (Application.platform == RuntimePlatform.IPhonePlayer || AS_GlobalData.Instance.isDebugIPhoneAssetBundle) {
            patchFileName = "AS_PatchIOS.json";
        }
        
        var command = new AS_ClientImageLoader();
        // With folder "/", the list is fetched from patchPath + "/" + name and saved to
        // persistentDataPath + "/" + name.
        command.Execute("/", patchFileName); 

        do {
            yield return null;
            // A timeout or a download error ends the check silently. The player is not prompted.
            if (command.IsTimeout()) {
                AS_Log.Warning("### ProcCheckPatchUpdate download timeout");
                yield break; 
            }
        } while (!command.CheckReply());

        if (!command.result) {
            AS_Log.Warning("### ProcCheckPatchUpdate download error");
            yield break;
        }
      
        // Loading the source and the list are two stages: the source must first be loaded and
        // valid before the code waits for the list.
        AS_PatchListClass.Instance.LoadSource();
        while (!AS_PatchListClass.Instance.loadedSource) {
            yield return null;
        }
        if (!AS_PatchListClass.Instance.sourceValid) {
            AS_Log.Warning("### ProcCheckPatchUpdate source Invaid");
            yield break;
        }
        bool patch=false;
        while (!AS_PatchListClass.Instance.loaded) {
            yield return null;
        }
        // When PatchExist returns false, an update is needed. Otherwise the list is saved at once
        // and no dialog appears.
        if(!AS_PatchCheckClass.PatchExist()){
            patch = true;
        }

        if(!patch) {
            AS_PatchListClass.Instance.Save();
        }

        if(patch){
            AS_Log.Warning("### New patch update");
            AS_MessageDialogClass.Show(
                ST.sys(9),
                null,
                LoadDownPatchScene,
                true
            );
        }else{
            AS_Log.Warning("### No update");
        }
    }

    void LoadDownPatchScene()
    {
        Application.LoadLevel("AS_DownPatchScene");
    }
    #endregion

    #region get Content Timestamp
    public void ClientGetContentTimestamp()
    {
        // The flag is reset before the request, so ProcCheckPatchTS waits for this attempt and not
        // an earlier one.
        getContentTimestampSuccess = false;
        StartCoroutine(SendClientGetContentTimestamp());
    }
    public void GetContentTimestampCancel()
    {
        // Cancelling marks the request as finished so that ProcCheckPatchTS stops waiting.
        getContentTimestampSuccess = true;
    }
    public bool IsContentTimestampSuccess()
    {
        return getContentTimestampSuccess;
    }

    IEnumerator SendClientGetContentTimestamp()
    {
        var command = new AS_ClientGetContentTimestamp();
        command.Execute();

        do
        {
            yield return null;
            if (command.IsTimeout())
            {
                // ReConnecting gets a retry callback, which restarts the whole request, and a
                // cancel callback, which releases the wait.
                AS_ConnectingMsgClass.ReConnecting(ClientGetContentTimestamp, GetContentTimestampCancel);
                yield break;
            }

        } while (!command.CheckReply());

        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientGetContentTimestamp,GetContentTimestampCancel);
            yield break;
        }

        if (command.result)
        {
            getContentTimestampSuccess=true;
            AS_Log.Log("AS_ClientGetContentTimestamp Success");
        }
        else
        {
            // On a plain failure the wait ends as on cancel, with the timestamps unchanged.
            AS_Log.Error("AS_ClientGetContentTimestamp Fail");
            getContentTimestampSuccess = true;
        }

    }

    #endregion
}
