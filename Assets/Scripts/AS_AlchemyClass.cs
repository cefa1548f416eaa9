/*
 * Drives the alchemy menu screen. CreateUI instantiates the layer from a prefab and DestroyUI
 * removes it, while the component whose Awake runs stores itself in the static instance. Show
 * switches the layer on, hands the title to the back bar and starts two coroutines: one loads the
 * background and one slides in the NPC panel and two menu buttons. The slide-in coroutine then
 * starts a looping speech bubble. Hide slides everything back out and, once the NPC panel stops
 * moving, switches the layer off and tells the main button bar; the two button handlers forward to
 * that bar's item screens.
 */
using System.Collections;
using MalteseDll;
using UnityEngine;

public class AS_AlchemyClass : MonoBehaviour {

    /// <summary>
    /// Root of the screen; Awake looks up its Title, NPC and AlchemyBG children by name, so those
    /// children must exist under it.
    /// </summary>
    public GameObject AlchemyLayer;
    private GameObject TitleLayer;
    private UIFadeInOut AlchemyFadeInOut;
    private MeshRenderer MeshBG;
    /// <summary>
    /// Set by NPCButtonClick and read once by the next DramaText cycle, which clears it after
    /// choosing a click line.
    /// </summary>
    private bool NpcClick;
    /// <summary>
    /// Last text ID shown in the bubble, kept so that an idle pick never equals the one just shown.
    /// </summary>
    private int StringID;

    // global ref
    public static AS_AlchemyClass instance;
    /// <summary>
    /// True while HideEffect is running, so repeated Hide calls do not start a second hide
    /// animation.
    /// </summary>
    private bool WaitFade = false;

    void Awake() {
        instance = this;
        TitleLayer = AlchemyLayer.transform.Find("Title").gameObject;
        AlchemyFadeInOut = AlchemyLayer.transform.Find("NPC").GetComponent<UIFadeInOut>();
        MeshBG = AlchemyLayer.transform.Find("AlchemyBG").GetComponent<MeshRenderer>();
        MeshBG.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");

    }

    void OnDestroy() {
        instance = null;
    }

    // 建立UI實體
    public static void CreateUI() {
        // Only creates a layer when no instance exists; the copy is parented to the main UI
        // anchor, keeps the prefab's local position and stays inactive until Show.
        if (instance == null) {
            GameObject ItemLayer = Resources.Load("UIPrefabs/AlchemyLayer", typeof(GameObject)) as GameObject;
            GameObject AlchemyLayer = Instantiate(ItemLayer) as GameObject;
            AlchemyLayer.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            AlchemyLayer.transform.localPosition = ItemLayer.transform.localPosition;
            AlchemyLayer.SetActive(false);
        }
    }

    // 刪除UI實體
    public static void DestroyUI() {
        if (instance != null) {
            Destroy(instance.AlchemyLayer);
            instance = null;
        }
    }

    public void Show() {
        AlchemyLayer.transform.Find("AlchemyBG").gameObject.SetActive(true);
        AlchemyLayer.SetActive(true);
        AS_BackBarClass.Show(TitleLayer);
        StartCoroutine(LoadBG());
        StartCoroutine(FadeInEffect());
    }

    IEnumerator FadeInEffect() {

        // Init
        var tf = AlchemyLayer.transform.Find("Menu");
        // Both buttons and every part of the NPC panel are switched off first, so the slide-in
        // starts from a hidden state each time Show runs.
        for (int i = 1; i <= 2; i++) {
            tf.Find("AlchemyButton0" + i).gameObject.SetActive(false);
        }

        var tf2 = AlchemyLayer.transform.Find("NPC");
        var Arrow = tf2.Find("Arrow").gameObject;
        var BG = tf2.Find("BG").gameObject;
        var Text = tf2.Find("Text").gameObject;
        var NPC = tf2.Find("NPC").gameObject;
        AlchemyLayer.transform.Find("NPC").gameObject.SetActive(true);
        Arrow.SetActive(false);
        BG.SetActive(false);
        Text.SetActive(false);
        NPC.SetActive(false);

        // 等一個frame確認每個button的位置都復歸原位
        yield return null;
        NPC.SetActive(true);
        // The NPC panel slides from -750 to 0, and the buttons slide from 800 to 260, 0.15 s
        // apart; HideEffect plays the same moves in reverse.
        AlchemyLayer.transform.Find("NPC").GetComponent<UIFadeInOut>().MoveEffect(-750, 0, UIFadeInOut.DefSpeed);

        for (int i = 1; i <= 2; i++) {
            tf.Find("AlchemyButton0" + i).gameObject.SetActive(true);
            tf.Find("AlchemyButton0" + i).GetComponent<UIFadeInOut>().MoveEffect(800, 260, UIFadeInOut.DefSpeed);

            yield return new WaitForSeconds(0.15f);
        }

        yield return new WaitForSeconds(0.5f);
        // Started by name so that NPCButtonClick can stop it by name.
        StartCoroutine("DramaText");
    }

    /// <summary>
    /// Each pass hides the bubble, picks a line, scales the bubble up, waits until that scale ends,
    /// shows the arrow and then, 0.1 s later, the text, and holds it for 10 s before the next pass.
    /// </summary>
    IEnumerator DramaText() {

        GameObject _t = AlchemyLayer.transform.Find("NPC/Text").gameObject;
        TextMesh _tm = _t.GetComponent<TextMesh>();
        GameObject _aw = AlchemyLayer.transform.Find("NPC/Arrow").gameObject;
        GameObject _bg = AlchemyLayer.transform.Find("NPC/BG").gameObject;
        UIFadeInOut _bgfd = _bg.GetComponent<UIFadeInOut>();

        while (true) {
            _bg.SetActive(false);
            _aw.SetActive(false);
            _t.SetActive(false);

            // 選擇隨機的StringID
            if (!NpcClick) {
                int textID;
                do {
                    // The upper bound of the int overload of Random.Range is exclusive, so idle
                    // lines come from 1101 to 1108, redrawn until they differ from StringID.
                    textID = Random.Range(1101, 1109);
                } while (StringID == textID);

                StringID = textID;
            }
            else {
                // A click picks a line from 1121 to 1130 without the repeat check and uses up the
                // click flag.
                StringID = Random.Range(1121, 1131);
                NpcClick = false;
            }

            _tm.text = StringCommand.LimitMultiLine(ST.sys(StringID), 16);

            // 演出
            _bg.SetActive(true);
            _bgfd.ScaleEffect(0.1f, 1.1f, 5.0f);

            do {
                yield return null;
            } while (!_bgfd.IsScaleEnd());

            _aw.SetActive(true);
            yield return new WaitForSeconds(0.1f);
            _t.SetActive(true);
            yield return new WaitForSeconds(10f);
        }
    }

    private void NPCButtonClick() {
        NpcClick = true;
        // StopCoroutine with a string only stops coroutines that were started with that string,
        // which is why DramaText is always started by name; restarting it shows the click line at
        // once.
        StopCoroutine("DramaText");
        StartCoroutine("DramaText");
    }

    public void Hide() {
        // Moving the title back under AlchemyLayer makes it go inactive and be destroyed together
        // with the layer.
        TitleLayer.transform.parent = AlchemyLayer.transform;
        TitleLayer.SetActive(false);
        AS_BackBarClass.Hide();
        // If a hide is already running, only the title and back bar are hidden again.
        if (!WaitFade) {
            WaitFade = true;
            StartCoroutine(HideEffect());
        }
    }

    IEnumerator HideEffect() {

        int i = 1;
        while (i <= 2) {
            AlchemyLayer.transform.Find("Menu/AlchemyButton0" + i).GetComponent<UIFadeInOut>().MoveEffect(260, 800, UIFadeInOut.DefSpeed);
            i++;
        }
        // Only the NPC panel's move is waited on below; the buttons use the same speed.
        AlchemyFadeInOut.MoveEffect(0, -750, UIFadeInOut.DefSpeed);
        AS_BackBarClass.Hide();

        // 等待動畫結束
        do {
            yield return null;
        } while (!AlchemyFadeInOut.IsMoveEnd());

        WaitFade = false;
        AlchemyLayer.SetActive(false);
        // The main button bar is told only after the layer is off.
        AS_MainButtonBarClass.instance.HideComplete();
    }

    public void AlchemyButton02() {
        AS_MainButtonBarClass.instance.ToItemList();
    }

    public void AlchemyButton01() {
        AS_MainButtonBarClass.instance.ToItemEdit();
    }

    private IEnumerator LoadBG() {
        // The background stays invisible until a texture is known to be present.
        MeshBG.renderer.enabled = false;
        string url = "file://" + Application.persistentDataPath + "/Other/npcbg1.unity3d";

        while (!Caching.ready) {
            yield return null;
        }

        // With version 1, LoadFromCacheOrDownload reuses a cached copy for the same URL; otherwise
        // the file is read directly.
        WWW www = AS_GlobalData.Instance.LoadFromCache ? WWW.LoadFromCacheOrDownload(url, 1) : new WWW(url);
        yield return www;

        // An error clears the texture, but a result with no error and no bundle leaves whatever
        // texture the material already had, and that texture is then shown.
        if (!string.IsNullOrEmpty(www.error)) {
            MeshBG.renderer.material.mainTexture = null;
        } else if (www.assetBundle != null) {
            if (www.assetBundle.mainAsset != null) {
                MeshBG.renderer.material.mainTexture = www.assetBundle.mainAsset as Texture;
            }
            // Unload(false) frees the bundle but keeps the texture taken from it.
            www.assetBundle.Unload(false);
        }

        if (MeshBG.renderer.material.mainTexture != null) {
            MeshBG.renderer.enabled = true;
            // The background fades in from alpha 0 to 1 over 0.3 s if a UIEffectColor is attached.
            UIEffectColor eff = MeshBG.GetComponent<UIEffectColor>();
            if (eff != null) {
                eff.ColorStart.a = 0.0f;
                eff.ColorEnd.a = 1.0f;
                eff.LifeTime = 0.3f;
                eff.ReStart();
            }
        }
    }
}
