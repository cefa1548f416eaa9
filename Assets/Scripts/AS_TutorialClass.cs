/*
 * Runs a step-by-step tutorial overlay on top of the main UI. Three prefab layers are loaded under
 * the lower, middle and upper anchors of the main UI camera. Each step shows one marker object and
 * moves a shared speech bubble and arrow to positions taken from that marker. Screens call the
 * static entry points (Home, Quest, Evolve, Upgrade, Gacha) with a step number; each one hides
 * everything and then, unless Skip is set, picks a state from which of the quest-clear flags 1000
 * to 1003 are still unset. Tap handlers wired in Init advance the steps within a screen, and the
 * *End methods send the finished flag to the server, record it locally, close the overlay and run
 * the caller's callback.
 */
using System;
using System.Collections;
using UnityEngine;

public class AS_TutorialClass : MonoBehaviour {
    /// <summary>
    /// Root objects of the three instantiated prefab layers; every step object below is found as a
    /// direct child of one of them in Init.
    /// </summary>
    GameObject Tutorial1Layer;
    GameObject Tutorial2Layer;
    GameObject Tutorial3Layer;
    /// <summary>
    /// Shared arrow and speech-bubble objects per layer, where index 0, 1 and 2 match
    /// Tutorial1Layer, Tutorial2Layer and Tutorial3Layer. Drama() reaches them through the step
    /// object's parent rather than through these arrays, which are used only for hiding.
    /// </summary>
    GameObject[] ArrowLayer = new GameObject[3];
    GameObject[] DramaLayer = new GameObject[3];
    /// <summary>
    /// Child of Tutorial1Layer; the Quest, Evolve and Upgrade steps show it, while the Home and
    /// Gacha steps leave it hidden.
    /// </summary>
    GameObject MenuLayer;

    readonly int NO_MOVE = 0;
    readonly int LEFT_MOVE = 1;
    readonly int RIGHT_MOVE = 2;

    GameObject EvolveButton;
    GameObject UPgradeButton;

    GameObject HomeEntryQuest;
    GameObject HomeEntryQuest2;
    GameObject HomeEvolve;
    GameObject HomeEvolve2;
    GameObject HomeUpgrade;
    GameObject HomeUpgrade2;
    GameObject HomeGacha;
    /// <summary>
    /// Four evolve description steps shown in order. Tapping the first three advances to the next
    /// through EvolveButton0 to EvolveButton2, and the fourth has no handler.
    /// </summary>
    GameObject[] EvolveDsc = new GameObject[4];
    GameObject[] UpgradeDsc = new GameObject[4];
    GameObject QuestChapter;
    GameObject QuestChapter2;
    GameObject QuestZone;
    GameObject QuestStage;
    GameObject QuestAssist;
    GameObject QuestStart;
    GameObject EvolveTop;
    GameObject EvolveTarget;
    GameObject UpgradeTop;
    GameObject UpgradeTarget;
    GameObject UpgradeStuff;
    GameObject UpgradeStuff2;
    GameObject GachaNormal;
    GameObject GachaConfirm;
    GameObject GachaNormalNew;
    GameObject GachaConfirmNew;

    /// <summary>
    /// Flag and CallBack hold the pending server request so that ClientSendTutorialFlag can take no
    /// arguments and be handed to the reconnect dialog as a retry action; they must be set before
    /// it is called.
    /// </summary>
    int Flag;
    Action CallBack;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy or DestroyUI; every static entry point goes through
    /// it.
    /// </summary>
    public static AS_TutorialClass instance = null;
    /// <summary>
    /// When true, every entry point only hides the current overlay, and the query overloads return
    /// false.
    /// </summary>
    public static bool Skip = false;

    void Awake() {
        instance = this;
    }

    /// <summary>
    /// Requires all three layer roots to be assigned. Each Find name must exist as a direct child
    /// in the prefab, because Transform.Find returns null and reading .gameObject from it throws.
    /// </summary>
    void Init() {
        ArrowLayer[0] = Tutorial1Layer.transform.Find("ArrowAnchor").gameObject;
        ArrowLayer[1] = Tutorial2Layer.transform.Find("ArrowAnchor").gameObject;
        ArrowLayer[2] = Tutorial3Layer.transform.Find("ArrowAnchor").gameObject;
        DramaLayer[0] = Tutorial1Layer.transform.Find("Drama").gameObject;
        DramaLayer[1] = Tutorial2Layer.transform.Find("Drama").gameObject;
        DramaLayer[2] = Tutorial3Layer.transform.Find("Drama").gameObject;
        MenuLayer = Tutorial1Layer.transform.Find("Menu").gameObject;

        HomeEntryQuest = Tutorial3Layer.transform.Find("HomeEntryQuest").gameObject;
        HomeEntryQuest2 = Tutorial3Layer.transform.Find("HomeEntryQuest2").gameObject;
        HomeEvolve = Tutorial1Layer.transform.Find("HomeEvolve").gameObject;
        HomeEvolve2 = Tutorial1Layer.transform.Find("HomeEvolve2").gameObject;
        HomeUpgrade = Tutorial1Layer.transform.Find("HomeUpgrade").gameObject;
        HomeUpgrade2 = Tutorial1Layer.transform.Find("HomeUpgrade2").gameObject;
        HomeGacha = Tutorial1Layer.transform.Find("HomeGacha").gameObject;

        QuestChapter = Tutorial2Layer.transform.Find("QuestChapter").gameObject;
        QuestChapter2 = Tutorial2Layer.transform.Find("QuestChapter2").gameObject;
        QuestZone = Tutorial2Layer.transform.Find("QuestZone").gameObject;
        QuestStage = Tutorial2Layer.transform.Find("QuestStage").gameObject;
        QuestAssist = Tutorial2Layer.transform.Find("QuestAssist").gameObject;
        QuestStart = Tutorial2Layer.transform.Find("QuestStart").gameObject;

        EvolveTop = Tutorial3Layer.transform.Find("EvolveTop").gameObject;
        EvolveTarget = Tutorial3Layer.transform.Find("EvolveTarget").gameObject;

        EvolveDsc[0] = Tutorial2Layer.transform.Find("EvolveDsc1").gameObject;
        EvolveDsc[1] = Tutorial2Layer.transform.Find("EvolveDsc2").gameObject;
        EvolveDsc[2] = Tutorial2Layer.transform.Find("EvolveDsc3").gameObject;
        EvolveDsc[3] = Tutorial2Layer.transform.Find("EvolveDsc4").gameObject;

        UpgradeTop = Tutorial3Layer.transform.Find("UpgradeTop").gameObject;
        UpgradeTarget = Tutorial3Layer.transform.Find("UpgradeTarget").gameObject;

        UpgradeDsc[0] = Tutorial2Layer.transform.Find("UpgradeDsc1").gameObject;
        UpgradeDsc[1] = Tutorial2Layer.transform.Find("UpgradeDsc2").gameObject;
        UpgradeDsc[2] = Tutorial2Layer.transform.Find("UpgradeDsc3").gameObject;
        UpgradeDsc[3] = Tutorial2Layer.transform.Find("UpgradeDsc4").gameObject;

        UpgradeStuff = Tutorial3Layer.transform.Find("UpgradeStuff").gameObject;
        // This is a second object with the same child name under Tutorial1Layer; upgrade step 3
        // shows both of them together.
        UpgradeStuff2 = Tutorial1Layer.transform.Find("UpgradeStuff").gameObject;

        GachaNormal = Tutorial2Layer.transform.Find("Gacha").gameObject;
        GachaConfirm = Tutorial2Layer.transform.Find("GachaConfirm").gameObject;
        GachaNormalNew = Tutorial2Layer.transform.Find("GachaNew").gameObject;
        GachaConfirmNew = Tutorial2Layer.transform.Find("GachaConfirmNew").gameObject;

        // Hides the three layer roots; the child step objects keep their prefab active state until
        // CloseAllLayer runs.
        TutorialLayerEnable(false, false, false);

        // Each tk2dUIItem, when clicked, sends the named message to this GameObject, so the method
        // names must match the handler methods below exactly.
        tk2dUIItem item = HomeEntryQuest.transform.Find("BGButton").GetComponent<tk2dUIItem>();
        item.sendMessageTarget = gameObject;
        item.SendMessageOnClickMethodName = "HomeQuestButton";

        item = QuestChapter.transform.Find("BGButton").GetComponent<tk2dUIItem>();
        item.sendMessageTarget = gameObject;
        item.SendMessageOnClickMethodName = "QuestChapterButton";

        item = EvolveDsc[0].transform.Find("BGButton").GetComponent<tk2dUIItem>();
        item.sendMessageTarget = gameObject;
        item.SendMessageOnClickMethodName = "EvolveButton0";
        item = EvolveDsc[1].transform.Find("BGButton").GetComponent<tk2dUIItem>();
        item.sendMessageTarget = gameObject;
        item.SendMessageOnClickMethodName = "EvolveButton1";
        item = EvolveDsc[2].transform.Find("BGButton").GetComponent<tk2dUIItem>();
        item.sendMessageTarget = gameObject;
        item.SendMessageOnClickMethodName = "EvolveButton2";

        item = UpgradeDsc[0].transform.Find("BGButton").GetComponent<tk2dUIItem>();
        item.sendMessageTarget = gameObject;
        item.SendMessageOnClickMethodName = "UpgradeButton0";
        // Only UpgradeDsc indices 0 and 2 get a tap handler here.
        item = UpgradeDsc[2].transform.Find("BGButton").GetComponent<tk2dUIItem>();
        item.sendMessageTarget = gameObject;
        item.SendMessageOnClickMethodName = "UpgradeButton2";
    }

    void OnDestroy() {
        instance = null;
    }

    /// <summary>
    /// Runs only when no instance exists. It loads the three layer prefabs from Resources, stores
    /// each clone on instance, re-parents it under the matching anchor of the main UI camera and
    /// then calls Init.
    /// </summary>
    public static void CreateUI() {
        if (instance == null) {
            GameObject lowerPrefab = Resources.Load("UIPrefabs/Tutorial1Layer", typeof(GameObject)) as GameObject;
            GameObject lowerObj = Instantiate(lowerPrefab) as GameObject;
            instance.Tutorial1Layer = lowerObj;
            // GameObject.Find must locate this anchor path in the scene, otherwise .transform
            // throws.
            instance.Tutorial1Layer.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (LowerCenter)").transform;
            // Re-applies the prefab's local position after re-parenting, so the offset is relative
            // to the anchor rather than to the world.
            instance.Tutorial1Layer.transform.localPosition = lowerPrefab.transform.localPosition;

            GameObject middlePrefab = Resources.Load("UIPrefabs/Tutorial2Layer", typeof(GameObject)) as GameObject;
            instance.Tutorial2Layer = Instantiate(middlePrefab) as GameObject;
            instance.Tutorial2Layer.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            instance.Tutorial2Layer.transform.localPosition = middlePrefab.transform.localPosition;

            GameObject upperPrefab = Resources.Load("UIPrefabs/Tutorial3Layer", typeof(GameObject)) as GameObject;
            instance.Tutorial3Layer = Instantiate(upperPrefab) as GameObject;
            instance.Tutorial3Layer.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
            instance.Tutorial3Layer.transform.localPosition = upperPrefab.transform.localPosition;

            // Init must run after all three layers are assigned, because it looks up children in
            // each of them.
            instance.Init();
        }
    }
    /// <summary>
    /// Destroys the three layer objects and clears instance, so the next entry point call goes
    /// through CreateUI again; the component itself is not destroyed here.
    /// </summary>
    public static void DestroyUI() {
        if (instance != null) {
            Destroy(instance.Tutorial1Layer);
            Destroy(instance.Tutorial2Layer);
            Destroy(instance.Tutorial3Layer);
            instance = null;
        }
    }

    /// <summary>
    /// The three flags map in order to Tutorial1Layer, Tutorial2Layer and Tutorial3Layer.
    /// </summary>
    void TutorialLayerEnable(bool lower, bool middle, bool upper) {
        Tutorial1Layer.SetActive(lower);
        Tutorial2Layer.SetActive(middle);
        Tutorial3Layer.SetActive(upper);
    }

    /// <summary>
    /// Resets the overlay to fully hidden. Every entry point and tap handler calls it first, so
    /// each step builds its view from nothing and earlier steps never stay visible.
    /// </summary>
    void CloseAllLayer() {
        TutorialLayerEnable(false, false, false);
        ArrowLayer[0].SetActive(false);
        ArrowLayer[1].SetActive(false);
        ArrowLayer[2].SetActive(false);
        DramaLayer[0].SetActive(false);
        DramaLayer[1].SetActive(false);
        DramaLayer[2].SetActive(false);

        MenuLayer.SetActive(false);

        HomeEntryQuest.SetActive(false);
        HomeEntryQuest2.SetActive(false);
        HomeEvolve.SetActive(false);
        HomeEvolve2.SetActive(false);
        HomeGacha.SetActive(false);
        HomeUpgrade.SetActive(false);
        HomeUpgrade2.SetActive(false);
        QuestChapter.SetActive(false);
        QuestChapter2.SetActive(false);
        QuestZone.SetActive(false);
        QuestStage.SetActive(false);
        QuestAssist.SetActive(false);
        QuestStart.SetActive(false);
        EvolveTarget.SetActive(false);
        EvolveTop.SetActive(false);

        EvolveDsc[0].SetActive(false);
        EvolveDsc[1].SetActive(false);
        EvolveDsc[2].SetActive(false);
        EvolveDsc[3].SetActive(false);

        UpgradeTop.SetActive(false);
        UpgradeTarget.SetActive(false);

        UpgradeDsc[0].SetActive(false);
        UpgradeDsc[1].SetActive(false);
        UpgradeDsc[2].SetActive(false);
        UpgradeDsc[3].SetActive(false);

        UpgradeStuff.SetActive(false);
        UpgradeStuff2.SetActive(false);

        GachaNormal.SetActive(false);
        GachaConfirm.SetActive(false);
        GachaNormalNew.SetActive(false);
        GachaConfirmNew.SetActive(false);

        // Releases any character icon texture left by SetCharIcon on each layer's bubble: it
        // clears the sprite, drops the texture reference and asks Unity to unload assets that are
        // no longer referenced.
        for (int i = 0; i < 3; ++i) {
            tk2dSpriteFromTexture sft = DramaLayer[i].transform.Find("Icon/Icon").GetComponent<tk2dSpriteFromTexture>();
            tk2dSpriteFromTexture test = sft;
            if (sft != null && test.texture != null) {
                test.Clear();
                test.texture = null;
                Resources.UnloadUnusedAssets();
            }
        }
    }

    /// <summary>
    /// Shows the connecting indicator and starts the request using the values stored in Flag and
    /// CallBack.
    /// </summary>
    void ClientSendTutorialFlag() {
        AS_ConnectingMsgClass.Show();
        StartCoroutine(SendTutorialFlag(Flag, CallBack));
    }

    /// <summary>
    /// Sends the flag, then polls once per frame until a reply arrives or the command times out.
    /// </summary>
    IEnumerator SendTutorialFlag(int flag, Action callback) {
        AS_ClientSetTutorialFlag command = new AS_ClientSetTutorialFlag();
        command.Execute(flag);
        while (true) {
            yield return null;
            if (command.IsTimeout()) {
                // On timeout it hands ClientSendTutorialFlag to the reconnect dialog as the retry
                // action and ends this coroutine, so a retry starts a fresh coroutine with the
                // same Flag and CallBack.
                AS_ConnectingMsgClass.ReConnecting(ClientSendTutorialFlag, callback);
                yield break;
            }
            if (command.CheckReply()) {
                break;
            }
        }
        AS_ConnectingMsgClass.hide();
        // An unparsable reply is treated like a timeout: the indicator is shown again and a retry
        // is offered.
        if (command.ParseError()) {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientSendTutorialFlag, callback);
            yield break;
        }
        // On success the flag is stored as cleared locally, so CheckQuestClear(flag) turns true
        // and the matching tutorial stops triggering. The overlay is then hidden and the caller's
        // callback runs.
        if (command.result) {
            AS_GlobalData.Instance.AddClearQuest(flag);
            CloseAllLayer();
            if (callback != null) {
                callback();
            }
        }
        else {
            AS_Log.Log("Fail SendTutorialFlag : " + flag);
            AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
        }
    }

    /// <summary>
    /// Shows the speech bubble for one step object. The step object's parent is the layer root that
    /// holds the shared ArrowAnchor and Drama, and marker children of the step object set their
    /// position. Next shows the bubble's Next indicator.
    /// </summary>
    public void Drama(GameObject Layer, string st, bool Next = false) {
        if (Layer == null) {
            return;
        }
        if (string.IsNullOrEmpty(st)) {
            st = "No Text !!";
        }
        Transform Anchor = Layer.transform.parent;
        Transform Arrow = Anchor.Find("ArrowAnchor");
        Transform ArrowPos;
        // A step object without an ArrowAnchor marker hides the layer's arrow. Otherwise the arrow
        // copies the marker's local position and rotation, which is valid because both are
        // children of the same layer root.
        if ((ArrowPos = Layer.transform.Find("ArrowAnchor")) != null) {
            Arrow.gameObject.SetActive(true);
            Arrow.localPosition = ArrowPos.localPosition;
            Arrow.localEulerAngles = ArrowPos.localEulerAngles;
        } else {
            Arrow.gameObject.SetActive(false);
        }
        Transform Drama = Anchor.Find("Drama");
        // The character icon is hidden for every bubble; SetCharIcon must be called after Drama to
        // show it.
        Drama.Find("Icon").gameObject.SetActive(false);
        Drama.Find("Next").gameObject.SetActive(Next);
        // Pads the text to at least 3 lines and sizes the background to fit. Example: 1 line gets
        // 2 newlines and a height of 230. Exactly 3 lines gets one extra newline, counts as 4 and
        // gives 280. 5 lines gives 230 + 2 × 50 = 330.
        st = StringCommand.LimitMultiLine(st, 11);
        int nCountEnter = st.Split('\n').Length;
        for (int i = nCountEnter; i < 3; ++i) {
            st += "\n";
        }
        if (nCountEnter == 3) {
            ++nCountEnter;
            st += "\n";
        }
        int height = 230 + (nCountEnter > 3 ? (nCountEnter - 3) * 50 : 0);
        Drama.Find("Text").GetComponent<TextMesh>().text = st;
        tk2dSlicedSprite sprite = Drama.Find("TextBG").GetComponent<tk2dSlicedSprite>();
        Vector2 v2d = sprite.dimensions;
        v2d.y = height;
        sprite.dimensions = v2d;
        Drama.gameObject.SetActive(true);
        Transform pos;
        // The first marker found sets the bubble position and the entry animation. Drama scales
        // in, DramaN appears with no effect, DramaL slides in from 1100 units left, DramaR from
        // 1100 units right, and DramaD rises from 500 units below. With no marker the bubble keeps
        // its last position.
        if ((pos = Layer.transform.Find("Drama")) != null) {
            Drama.localPosition = pos.localPosition;
            Drama.GetComponent<UIFadeInOut>().ScaleEffect(0.4f, false);
        } else if ((pos = Layer.transform.Find("DramaN")) != null) {
            Drama.localPosition = pos.localPosition;
        } else if ((pos = Layer.transform.Find("DramaL")) != null) {
            Drama.localPosition = pos.localPosition;
            Drama.GetComponent<UIFadeInOut>().MoveEffect(Drama.localPosition.x - 1100, Drama.localPosition.x,
                UIFadeInOut.DefSpeed, true);
        } else if ((pos = Layer.transform.Find("DramaR")) != null) {
            Drama.localPosition = pos.localPosition;
            Drama.GetComponent<UIFadeInOut>().MoveEffect(Drama.localPosition.x + 1100, Drama.localPosition.x,
                UIFadeInOut.DefSpeed, true);
        } else if ((pos = Layer.transform.Find("DramaD")) != null) {
            Drama.localPosition = pos.localPosition;
            Drama.GetComponent<UIFadeInOut>().MoveEffectV(Drama.localPosition.y - 500, Drama.localPosition.y,
                UIFadeInOut.DefSpeed, true);
        }
    }
    /// <summary>
    /// Shows a character icon in the bubble of the step object's layer, using the first character
    /// found among IDs 1, 5 and 9. If none of them is owned, the icon objects are hidden again and
    /// nothing is loaded.
    /// </summary>
    public void SetCharIcon(GameObject Layer) {
        if (Layer == null) {
            return;
        }
        Transform Anchor = Layer.transform.parent;
        Transform Icon = Anchor.Find("Drama/Icon");
        Icon.gameObject.SetActive(true);
        MeshRenderer mesh = Icon.Find("Icon").GetComponent<MeshRenderer>();
        // Sets the icon mesh's material to the Unlit/Transparent shader before the texture
        // arrives.
        mesh.renderer.material.shader = Shader.Find("Unlit/Transparent");
        tk2dSlicedSprite sprite = Icon.Find("Element").GetComponent<tk2dSlicedSprite>();
        mesh.gameObject.SetActive(true);
        sprite.gameObject.SetActive(true);
        int cid = 0;
        if (AS_GlobalData.Instance.FindCharByID(1) != null) {
            cid = 1;
        } else if (AS_GlobalData.Instance.FindCharByID(5) != null) {
            cid = 5;
        } else if (AS_GlobalData.Instance.FindCharByID(9) != null) {
            cid = 9;
        } else {
            Icon.gameObject.SetActive(false);
            mesh.gameObject.SetActive(false);
            sprite.gameObject.SetActive(false);
        }
        // The texture loads asynchronously in LoadCharIcon, while the element sprite is set at
        // once from the character table entry for the same ID.
        if (cid != 0) {
            StartCoroutine(LoadCharIcon(cid, mesh));
            AS_CharacterDefine d = AS_CharacterTable.Instance.characterTable[cid];
            sprite.SetSprite(AS_Define.ParseElement(d.element1));
        }
    }

    /// <summary>
    /// Polls the asset bundle loader once per frame. The renderer is enabled only if a texture was
    /// actually assigned, so a failed load leaves the icon invisible rather than blank.
    /// </summary>
    IEnumerator LoadCharIcon(int id, MeshRenderer mesh) {
        AssetsBundleObj icon = AS_AssetsBundleManageClass.instance.LoadIcon(id, false);
        while (icon.Loaded == false) {
            yield return null;
        }
        mesh.renderer.material.mainTexture = icon.texture;
        mesh.renderer.enabled = mesh.renderer.material.mainTexture != null;
    }

    /// <summary>
    /// Home screen entry point. It checks flags 1000, 1001, 1002 and 1003 in that order and shows
    /// the state for the first one not yet cleared, so only one tutorial runs at a time. step
    /// selects the sub-step for the evolve and upgrade states.
    /// </summary>
    public static void Home(int step) {
        if (instance != null) {
            instance.CloseAllLayer();
        }
        if (Skip) {
            return;
        }
        if (!AS_GlobalData.Instance.CheckQuestClear(1000)) {
            if (instance == null) {
                CreateUI();
                // Init leaves the step children in their prefab state, so a newly created UI is
                // reset here before any state is shown.
                instance.CloseAllLayer();
            }
            instance.HomeState();
        }
        else if (!AS_GlobalData.Instance.CheckQuestClear(1001)) {
            if (instance == null) {
                CreateUI();
                instance.CloseAllLayer();
            }
            instance.HomeEvolveState(step);
        }
        else if (!AS_GlobalData.Instance.CheckQuestClear(1002)) {
            if (instance == null) {
                CreateUI();
                instance.CloseAllLayer();
            }
            instance.HomeUpgradeState(step);
        }
        else if (!AS_GlobalData.Instance.CheckQuestClear(1003)) {
            if (instance == null) {
                CreateUI();
                instance.CloseAllLayer();
            }
            // HomeGachaState does not enable any layer by itself, so the lower layer holding
            // HomeGacha is enabled here.
            instance.Tutorial1Layer.SetActive(true);
            instance.HomeGachaState();
        }
    }

    /// <summary>
    /// Shows the first home step on the lower and upper layers; tapping its button calls
    /// HomeQuestButton, which swaps in the second marker.
    /// </summary>
    void HomeState() {
        TutorialLayerEnable(true, false, true);
        HomeEntryQuest.SetActive(true);
        HomeEntryQuest2.SetActive(false);
        AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "tutorialphase5");
        Drama(HomeEntryQuest, ST.s(1410101), true);
    }

    void HomeQuestButton() {
        HomeEntryQuest.SetActive(false);
        HomeEntryQuest2.SetActive(true);
        AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase6");
        Drama(HomeEntryQuest2, ST.s(1410102), false);
    }

    /// <summary>
    /// Step 0 and step 1 are separate screens passed in by the caller; any other step shows
    /// nothing.
    /// </summary>
    void HomeEvolveState(int step) {
        switch (step) {
            case 0:
                Tutorial1Layer.SetActive(true);
                HomeEvolve.SetActive(true);
                HomeEvolve2.SetActive(false);
                AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase22");
                Drama(HomeEvolve, ST.s(1410111), false);
                break;
            case 1:
                Tutorial1Layer.SetActive(true);
                HomeEvolve.SetActive(false);
                HomeEvolve2.SetActive(true);
                AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase23");
                Drama(HomeEvolve2, ST.s(1410112), false);
                StartCoroutine(EvolveButtonPos());
                break;
        }
    }

    /// <summary>
    /// Every frame it moves the tap target to the main button bar's button, keeping its own z, so
    /// the highlight follows the bar if it shifts. The loop ends once HomeEvolve2 is hidden, for
    /// example by CloseAllLayer, and the do-while runs at least once.
    /// </summary>
    IEnumerator EvolveButtonPos() {
        do {
            GameObject go = GameObject.Find("MainButtonBar/SecondButtonBar1/03 BasicButton");
            if (go != null) {
                Vector3 v = go.transform.position;
                v.z = HomeEvolve2.transform.Find("BGButton").position.z;
                HomeEvolve2.transform.Find("BGButton").position = v;
            }
            yield return null;
        } while (HomeEvolve2.activeSelf);
    }

    /// <summary>
    /// Same two-step pattern as HomeEvolveState, for the upgrade flag.
    /// </summary>
    void HomeUpgradeState(int step) {
        switch (step) {
            case 0:
                Tutorial1Layer.SetActive(true);
                HomeUpgrade.SetActive(true);
                HomeUpgrade2.SetActive(false);
                AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase30");
                Drama(HomeUpgrade, ST.s(1410121), false);
                break;
            case 1:
                Tutorial1Layer.SetActive(true);
                HomeUpgrade.SetActive(false);
                HomeUpgrade2.SetActive(true);
                AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase31");
                Drama(HomeUpgrade2, ST.s(1410122), false);
                StartCoroutine(UpgradeButtonPos());
                break;
        }
    }

    void HomeGachaState() {
        HomeGacha.SetActive(true);
        AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase39");
        Drama(HomeGacha, ST.s(1410131), false);
    }

    /// <summary>
    /// Same tracking loop as EvolveButtonPos, following a different bar button and stopping when
    /// HomeUpgrade2 is hidden.
    /// </summary>
    IEnumerator UpgradeButtonPos() {
        do {
            GameObject go = GameObject.Find("MainButtonBar/SecondButtonBar1/02 BasicButton");
            if (go != null) {
                Vector3 v = go.transform.position;
                v.z = HomeUpgrade2.transform.Find("BGButton").position.z;
                HomeUpgrade2.transform.Find("BGButton").position = v;
            }
            yield return null;
        } while (HomeUpgrade2.activeSelf);
    }

    /// <summary>
    /// Quest screen entry point; it shows steps only while flag 1000 is uncleared.
    /// </summary>
    public static void Quest(int step) {
        if (instance != null) {
            instance.CloseAllLayer();
        }
        if (Skip) {
            return;
        }
        if (!AS_GlobalData.Instance.CheckQuestClear(1000)) {
            if (instance == null) {
                CreateUI();
                instance.CloseAllLayer();
            }
            instance.QuestState(step);
        }
    }

    /// <summary>
    /// Steps 0 to 4 each show one marker. Step 0's tap moves on through QuestChapterButton, while
    /// later steps are pushed by the caller passing the next step number.
    /// </summary>
    void QuestState(int step) {
        AS_Log.Log("Tutorial quest step : " + step);
        switch (step) {
            case 0:
                QuestChapter.SetActive(true);
                AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase7");
                Drama(QuestChapter, ST.s(1410103), true);
                break;
            case 1:
                QuestZone.SetActive(true);
                AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase9");
                Drama(QuestZone, ST.s(1410105), false);
                break;
            case 2:
                QuestStage.SetActive(true);
                AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase10");
                Drama(QuestStage, ST.s(1410106), false);
                break;
            case 3:
                QuestAssist.SetActive(true);
                AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase11");
                Drama(QuestAssist, ST.s(1410107), false);
                break;
            case 4:
                QuestStart.SetActive(true);
                AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase12");
                Drama(QuestStart, ST.s(1410108), false);
                break;
            // Unknown steps return early, so the menu and layers stay hidden after the
            // CloseAllLayer done by the caller.
            default:
                return;
        }
        MenuLayer.SetActive(true);
        TutorialLayerEnable(true, true, false);
    }

    /// <summary>
    /// Query overload that lets a screen check whether the quest tutorial is active without showing
    /// anything.
    /// </summary>
    public static bool Quest() {
        if (Skip) {
            return false;
        }
        return (!AS_GlobalData.Instance.CheckQuestClear(1000));
    }

    void QuestChapterButton() {
        QuestChapter.SetActive(false);
        QuestChapter2.SetActive(true);
        AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase8");
        Drama(QuestChapter2, ST.s(1410104), false);
    }

    /// <summary>
    /// Evolve screen entry point; active while flag 1001 is uncleared.
    /// </summary>
    public static void Evolve(int step) {
        if (instance != null) {
            instance.CloseAllLayer();
        }
        if (Skip) {
            return;
        }
        if (!AS_GlobalData.Instance.CheckQuestClear(1001)) {
            if (instance == null) {
                CreateUI();
                instance.CloseAllLayer();
            }
            instance.EvolveState(step);
        }
    }

    void EvolveState(int step) {
        switch (step) {
            case 0:
                EvolveTop.SetActive(true);
                EvolveTarget.SetActive(true);
                MenuLayer.SetActive(true);
                TutorialLayerEnable(true, true, true);
                Drama(EvolveTarget, ST.s(1410113), false);
                // Called after Drama because Drama hides the icon.
                SetCharIcon(EvolveTarget);
                break;
            case 1:
                EvolveDsc[0].SetActive(true);
                AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase25");
                Drama(EvolveDsc[0], ST.s(1410114), true);
                break;
            default:
                return;
        }
        MenuLayer.SetActive(true);
        TutorialLayerEnable(true, true, true);
    }

    /// <summary>
    /// The tap handlers rebuild the view from a full reset and show the next description;
    /// EvolveButton2 shows the last one, without a Next indicator.
    /// </summary>
    public void EvolveButton0() {
        CloseAllLayer();
        TutorialLayerEnable(true, true, true);
        MenuLayer.SetActive(true);
        EvolveTop.SetActive(true);
        EvolveDsc[1].SetActive(true);
        AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase26");
        Drama(EvolveDsc[1], ST.s(1410115), true);
    }

    public void EvolveButton1() {
        CloseAllLayer();
        TutorialLayerEnable(true, true, true);
        MenuLayer.SetActive(true);
        EvolveTop.SetActive(true);
        EvolveDsc[2].SetActive(true);
        AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase27");
        Drama(EvolveDsc[2], ST.s(1410116), true);
    }

    public void EvolveButton2() {
        CloseAllLayer();
        TutorialLayerEnable(true, true, true);
        MenuLayer.SetActive(true);
        EvolveTop.SetActive(true);
        EvolveDsc[3].SetActive(true);
        AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase28");
        Drama(EvolveDsc[3], ST.s(1410117), false);
    }

    public static bool Evolve() {
        if (Skip) {
            return false;
        }
        return (!AS_GlobalData.Instance.CheckQuestClear(1001));
    }

    /// <summary>
    /// Completes the evolve tutorial. It does nothing if flag 1001 is already cleared, in which
    /// case the callback is never run.
    /// </summary>
    public void EvolveEnd(Action callback) {
        if (!AS_GlobalData.Instance.CheckQuestClear(1001)) {
            AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "tutorialphase29");
            Flag = 1001;
            CallBack = callback;
            ClientSendTutorialFlag();
        }
    }

    public static void Upgrade(int step) {
        if (instance != null) {
            instance.CloseAllLayer();
        }
        if (Skip) {
            return;
        }
        if (!AS_GlobalData.Instance.CheckQuestClear(1002)) {
            if (instance == null) {
                CreateUI();
                instance.CloseAllLayer();
            }
            instance.UpgradeState(step);
        }
    }

    /// <summary>
    /// Steps 0 to 3 each show one upgrade marker. Every valid step also shows UpgradeTop and the
    /// menu on all three layers.
    /// </summary>
    public void UpgradeState(int step) {
        switch (step) {
            case 0:
                UpgradeTarget.SetActive(true);
                AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase32");
                Drama(UpgradeTarget, ST.s(1410123), false);
                break;
            case 1:
                UpgradeDsc[0].SetActive(true);
                AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase33");
                Drama(UpgradeDsc[0], ST.s(1410124), true);
                break;
            case 2:
                // Step 2 depends on the current selection. With no selected character
                // (CharUIDSelect is 0) it repeats step 1's text without a statistics event. If the
                // first entry of CharUIDsSelect is 0 it shows UpgradeDsc[1]; otherwise it shows
                // UpgradeDsc[2], whose tap leads to UpgradeButton2.
                if (AS_GlobalData.Instance.CharUIDSelect == 0) {
                    UpgradeDsc[0].SetActive(true);
                    Drama(UpgradeDsc[0], ST.s(1410124), true);
                } else {
                    if (AS_GlobalData.Instance.CharUIDsSelect[0] == 0) {
                        UpgradeDsc[1].SetActive(true);
                        Drama(UpgradeDsc[1], ST.s(1410125), false);
                    } else {
                        UpgradeDsc[2].SetActive(true);
                        AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase36");
                        Drama(UpgradeDsc[2], ST.s(1410127), true);
                    }
                }
                break;
            case 3:
                UpgradeStuff.SetActive(true);
                UpgradeStuff2.SetActive(true);
                AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase35");
                Drama(UpgradeStuff, ST.s(1410126), false);
                break;
            default:
                return;
        }
        UpgradeTop.SetActive(true);
        MenuLayer.SetActive(true);
        TutorialLayerEnable(true, true, true);
    }

    /// <summary>
    /// Tap on UpgradeDsc[0]: resets the overlay and shows UpgradeDsc[1].
    /// </summary>
    public void UpgradeButton0() {
        CloseAllLayer();
        TutorialLayerEnable(true, true, true);
        MenuLayer.SetActive(true);
        UpgradeTop.SetActive(true);
        UpgradeDsc[1].SetActive(true);
        AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase34");
        Drama(UpgradeDsc[1], ST.s(1410125), false);
    }

    /// <summary>
    /// Tap on UpgradeDsc[2]: resets the overlay and shows the last upgrade description,
    /// UpgradeDsc[3].
    /// </summary>
    public void UpgradeButton2() {
        CloseAllLayer();
        UpgradeTop.SetActive(true);
        MenuLayer.SetActive(true);
        TutorialLayerEnable(true, true, true);
        UpgradeDsc[3].SetActive(true);
        AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase37");
        Drama(UpgradeDsc[3], ST.s(1410128), false);
    }

    public void UpgradeButton1() {
    }

    public static bool Upgrade() {
        if (Skip) {
            return false;
        }
        return (!AS_GlobalData.Instance.CheckQuestClear(1002));
    }

    /// <summary>
    /// Completes the upgrade tutorial through the same server request as EvolveEnd; it does nothing
    /// once flag 1002 is cleared.
    /// </summary>
    public void UpgradeEnd(Action callback) {
        if (!AS_GlobalData.Instance.CheckQuestClear(1002)) {
            AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "tutorialphase38");
            Flag = 1002;
            CallBack = callback;
            ClientSendTutorialFlag();
        }
    }

    /// <summary>
    /// Gacha screen entry point; active while flag 1003 is uncleared.
    /// </summary>
    public static void Gacha(int step) {
        if (instance != null) {
            instance.CloseAllLayer();
        }
        if (Skip) {
            return;
        }
        if (!AS_GlobalData.Instance.CheckQuestClear(1003)) {
            if (instance == null) {
                CreateUI();
                instance.CloseAllLayer();
            }
            instance.GachaState(step);
        }
    }

    /// <summary>
    /// Picks the new or the old gacha marker from newGachaEnabled, with the same text and event
    /// either way. Unlike the other states it shows neither the menu nor the upper layer, and any
    /// step other than 0 or 1 leaves everything hidden.
    /// </summary>
    public void GachaState(int step) {
        if (step == 0) {
            TutorialLayerEnable(true, true, false);
            if (AS_GlobalData.Instance.newGachaEnabled) {
                GachaNormalNew.SetActive(true);
                AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase40");
                Drama(GachaNormalNew, ST.s(1410132), false);
            } else {
                GachaNormal.SetActive(true);
                AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase40");
                Drama(GachaNormal, ST.s(1410132), false);
            }
        }
        else if (step == 1) {
            TutorialLayerEnable(true, true, false);
            if (AS_GlobalData.Instance.newGachaEnabled) {
                GachaConfirmNew.SetActive(true);
                AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase41");
                Drama(GachaConfirmNew, ST.s(1410133), false);
            } else {
                GachaConfirm.SetActive(true);
                AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase41");
                Drama(GachaConfirm, ST.s(1410133), false);
            }
        }
    }

    public static bool Gacha() {
        if (Skip) {
            return false;
        }
        return (!AS_GlobalData.Instance.CheckQuestClear(1003));
    }

    /// <summary>
    /// Reports the achievement at 100 percent through Unity's Social API and sends the final
    /// events. It then clears flag 1003 on the server, which ends the last tutorial Home checks.
    /// </summary>
    public void GachaEnd(Action callback) {
        if (!AS_GlobalData.Instance.CheckQuestClear(1003)) {
            Social.ReportProgress("ACHIEVEMENT_ID_FIRST_SUMMON", 100, (success) => {
                if (success) {
                    AS_Log.Log("Success achievement: First Summon");
                }
            });
            AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "tutorialphase42");
            AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase43");
            Flag = 1003;
            CallBack = callback;
            ClientSendTutorialFlag();
        }
    }
}
