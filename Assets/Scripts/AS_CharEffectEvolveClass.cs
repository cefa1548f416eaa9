/*
 * Plays a character evolution cut-scene on a UI layer that is created on demand. ShowEvolveEff
 * instantiates the layer prefab if no instance exists, then starts a coroutine that does the
 * following: it hides the top and main button bars, turns off tk2d input, places up to five
 * material icons around the centre, and loads the old and new character art. It then runs a timed
 * sequence: a magic circle, balls that ride on the material icons, a background light that grows,
 * a crossfade from the old art to the new, and the light shrinking back. At the end it turns input
 * back on and shows the close button. Closing runs the stored callback, restores the bars and
 * destroys the layer.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AS_CharEffectEvolveClass : MonoBehaviour
{
    public static AS_CharEffectEvolveClass instance;

    public GameObject CharEffectEvolveLayer;
    public bool isDebug = false;

    /// <summary>
    /// One entry per material slot. The anchors are the icon objects under Icon5, hidden until
    /// LoadStuffIcon shows the slots that have a material. The ball objects are moved onto their
    /// anchors on every frame of the ball phase.
    /// </summary>
    private GameObject[] Ball5Anchor = new GameObject[5];
    private GameObject[] Ball5Obj = new GameObject[5];
    private GameObject Magic2;
    private GameObject Ball5;
    private GameObject CharFull;
    private GameObject CharFullNew;
    private GameObject BGEffect;
    private GameObject BGLight;
    private tk2dSprite SpriteBGLight;

    private GameObject StuffIcon5;
    private UIFadeInOut StuffFadeInOut;

    /// <summary>
    /// Jagged layout table: row n holds the n+1 icon positions used when n+1 materials are given,
    /// so Awake fills 1+2+3+4+5 = 15 entries.
    /// </summary>
    private Vector3[][] RunePos = new Vector3[5][];

    private GameObject CloseButton;

    /// <summary>
    /// Replaced, not added to, by each coEvolveEff run, and invoked from CloseButtonClick before
    /// the layer is destroyed.
    /// </summary>
    private event Action ReturnCallBack;

    public float Step1BlackScreen = 0.25f;
    private bool isSkipClick = false;

    void Awake()
	{
		instance = this;
		
		// Each Find result is dereferenced at once, so a prefab missing any of these children
		// throws here and leaves the later fields unset.
		Ball5 = CharEffectEvolveLayer.transform.Find("Ball5").gameObject;
        for(int i = 0; i < 5; i++) {
            Ball5Anchor[i] = CharEffectEvolveLayer.transform.Find("Icon5/Stuff" + i).gameObject;
            Ball5Anchor[i].SetActive(false);
            Ball5Obj[i] = CharEffectEvolveLayer.transform.Find("Ball5/BallObj" + i).gameObject;
        }

        CharFull = CharEffectEvolveLayer.transform.Find("CharFull").gameObject;
        CharFullNew = CharEffectEvolveLayer.transform.Find("CharFullEff").gameObject;
        BGEffect = CharEffectEvolveLayer.transform.Find("bg_firefly").gameObject;

        BGLight = CharEffectEvolveLayer.transform.Find("Light").gameObject;
        SpriteBGLight = BGLight.GetComponent<tk2dSprite>();

        StuffIcon5 = CharEffectEvolveLayer.transform.Find("Icon5").gameObject;
        StuffFadeInOut = StuffIcon5.GetComponent<UIFadeInOut>();

        CloseButton = CharEffectEvolveLayer.transform.Find("CloseButton").gameObject;

        for (int i = 0; i < 5; i++) {
            RunePos[i] = new Vector3[i + 1];
        }

        // The two arrays are flattened in row order: entries 0, 1-2, 3-5, 6-9 and 10-14 belong to
        // rows 0 to 4. For three materials the loop below gives row 2 the points (0,300),
        // (300,-150) and (-300,-150).
        float[] chPosX = new float[] { 0, -250, 250,    0, 300, -300,    0,  350, 0, -350, 0,  330, 200, -200, -330};
        float[] chPosY = new float[] { 350,   0,   0,  300, -150, -150,  350,    0, -350, 0,  350, 100, -270, -270, 100};

        int iCount = 0;
        for (int i = 0; i < 5; i++) {
            for (int j = 0; j < i + 1; j++) {
                // Set changes the stored element because indexing an array of structs yields the
                // element itself, not a copy.
                RunePos[i][j].Set(chPosX[iCount], chPosY[iCount], 0);
                iCount++;
            }
        }
	}

	void OnDestroy()
	{
		instance = null;
    }

    public static void CreateUI()
    {
        if (instance == null)
        {
            // Instantiating an active prefab runs Awake immediately, which is what sets instance.
            // The copy is then deactivated until EvolveEff shows the layer. If instance is still
            // null after this, ShowEvolveEff does nothing.
            GameObject _GOBJ = Resources.Load("UIPrefabs/CharEffectEvolveLayer", typeof(GameObject)) as GameObject;
			GameObject _tmpOBJ = UnityEngine.Object.Instantiate(_GOBJ) as GameObject;
            _tmpOBJ.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            _tmpOBJ.transform.localPosition = _GOBJ.transform.localPosition;
            _tmpOBJ.SetActive(false);
		}
    }

    public static void DestroyUI()
    {
		if (instance != null)
        {
            Destroy(instance.CharEffectEvolveLayer);
			instance = null;
		}
    }

    public void SkipButtonDown()
    {
        isSkipClick = true;
    }

    public void SkipButtonUp()
    {
        isSkipClick = false;

    }

    void CloseButtonClick()
    {
        // The callback runs while the layer and instance still exist. Only after it returns are
        // the bars restored and the layer destroyed.
        if (ReturnCallBack != null)
            ReturnCallBack();

        CharEffectEvolveLayer.SetActive(false);
        if (AS_TopBarClass.instance != null)
        {
            AS_TopBarClass.instance.gameObject.SetActive(true);
        }
        if (AS_MainButtonBarClass.instance != null)
        {
            AS_MainButtonBarClass.instance.gameObject.SetActive(true);
        }
        DestroyUI();
        // Runs after DestroyUI so that the textures and prefabs loaded for this cut-scene can be
        // released once the layer no longer references them.
        Resources.UnloadUnusedAssets();
    }

    public static void ShowEvolveEff(int charId, int[] stuffId, int newCharId, Action callBack)
    {
        if (instance == null)
        {
            CreateUI();
        }
        if (instance != null)
        {
            instance.EvolveEff(charId, stuffId, newCharId, callBack);
        }
    }

    public void EvolveEff(int charId, int[] stuffId, int newCharId, Action callBack)
    {
        CharEffectEvolveLayer.SetActive(true);

        StartCoroutine(coEvolveEff(charId, stuffId, newCharId, callBack));
    }

    IEnumerator coEvolveEff(int charId, int[] stuffId, int newCharId, Action callBack)
    {
        if (AS_TopBarClass.instance != null)
        {
            AS_TopBarClass.instance.gameObject.SetActive(false);
        }
        if (AS_MainButtonBarClass.instance != null)
        {
            AS_MainButtonBarClass.instance.gameObject.SetActive(false);
        }
        if (tk2dUIManager.Instance != null)
        {
            tk2dUIManager.Instance.InputEnabled = false;
        }

        CloseButton.SetActive(false);

        // Input stays off and the close button stays hidden from here until the last step of this
        // coroutine, so the sequence cannot be interrupted through tk2d input.
        ReturnCallBack = callBack;

        // A new magic-circle copy is made and parented to the layer on every run. Its animation
        // object stays hidden until Play is called.
        Magic2 = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Magic2Prefab")) as GameObject;
        Magic2.transform.parent = CharEffectEvolveLayer.transform;
        Animation ani = Magic2.transform.Find("Gacha_Effect01_Prefab").GetComponent<Animation>();
        ani.gameObject.SetActive(false);

        int stuffCount = 0;
        // Slots past the end of stuffId, or holding an id of zero or less, are hidden, and entries
        // after the fifth are ignored. The icon loads are started but not awaited, so they finish
        // alongside the rest of the sequence.
        for (int i = 0; i < 5; ++i) {
            if (i < stuffId.Length && stuffId[i] > 0) {
                stuffCount++;
                StartCoroutine(LoadStuffIcon(i, stuffId[i]));
            } else {
                StartCoroutine(LoadStuffIcon(i, 0));
            }
        }

        // With no valid material this loop never assigns a position, so row stuffCount-1 = -1 is
        // never indexed.
        int slot = 0;
        for (int i = 0; i < 5; ++i) {
            if (i < stuffId.Length && stuffId[i] > 0) { 
                // Layout row is chosen by the count of valid materials, and the column by the
                // material's order among the valid ones, so empty slots may sit anywhere in the
                // list.
                StuffIcon5.transform.Find("Stuff" + i).localPosition = RunePos[stuffCount - 1][slot++];
            }
        }

        // Both character textures are loaded before any animation starts. This may take several
        // frames when the fallback loader is used.
        yield return StartCoroutine(LoadCharFull(charId, newCharId));
        
        ani.Play("Gacha_E_Magic");
        yield return null;
        ani.gameObject.SetActive(true);

        UIFadeInOut Magic2FadeInOut = Magic2.GetComponent<UIFadeInOut>();
        Magic2FadeInOut.ScaleEffect(0.01f, 1.1f, 1f, false);

        StuffIcon5.SetActive(true);

        yield return new WaitForSeconds(1.0f);

        Ball5.SetActive(true);

        AudioClip adc = Resources.Load("Sound/light") as AudioClip;
        audio.PlayOneShot(adc, AS_GlobalData.Instance.sfxVolume);

        Vector3 v = new Vector3(0, 0, -1);

        // Each ball sits one unit toward negative z from its anchor icon. Only slots with a
        // material get a visible ball.
        for (int i = 0; i < 5; ++i ) {
            Ball5Obj[i].transform.position = Ball5Anchor[i].transform.position + v;
            if (i < stuffId.Length && stuffId[i] > 0) {
                Ball5Obj[i].SetActive(true);
            }
        }

        Vector3 _vScale;

        // Waits frame by frame until the icon group's x scale is no longer positive. Meanwhile
        // each valid ball follows its anchor's position and copies the anchor's active state.
        do
        {
            yield return null;

            for (int i = 0; i < 5; ++i) {
                Ball5Obj[i].transform.position = Ball5Anchor[i].transform.position + v;
                if (i < stuffId.Length && stuffId[i] > 0) {
                    Ball5Obj[i].SetActive(Ball5Anchor[i].activeSelf);
                }
            }
            _vScale = StuffIcon5.transform.localScale;
        } while (_vScale.x > 0);

        yield return new WaitForSeconds(0.1f);


        BGEffect.SetActive(true);

        MeshRenderer MeshCharFull = CharFull.transform.Find("CharFull").GetComponent<MeshRenderer>();
        MeshRenderer MeshCharFullEff = CharFullNew.transform.Find("CharFullEff").GetComponent<MeshRenderer>();

        // Fades the old art from white to black over half a second while the light below comes up.
        UIEffectColor eff = MeshCharFull.GetComponent<UIEffectColor>();
        eff.ColorStart = new Color(1, 1, 1, 1);
        eff.ColorEnd = new Color(0, 0, 0, 1);
        eff.LifeTime = 0.5f;
        eff.ReStart();

        // Only alpha is changed here, so the light keeps whatever RGB its effect already had.
        eff = BGLight.GetComponent<UIEffectColor>();
        eff.ColorStart.a = 0f;
        eff.ColorEnd.a = 1.0f;
        eff.LifeTime = 0.5f;
        eff.ReStart();

        // Grows the light by 10 scale units per second, with y kept equal to x. From a scale of 1
        // it reaches 4 in about 0.3 s. As a do-while, it grows at least one frame even if already
        // at 4.
        Vector3 _v;
        do
        {
            _v = BGLight.transform.localScale;
            _v.x += Time.deltaTime * 10;
            _v.y = _v.x;
            BGLight.transform.localScale = _v;
            yield return null;
        } while (_v.x < 4f);

        yield return new WaitForSeconds(0.5f);

        // Crossfade: the old art goes from black to transparent while the new art goes from
        // transparent to white, both over 0.5 s, as the new art pulses in scale.
        eff = MeshCharFull.GetComponent<UIEffectColor>();
        eff.ColorStart = new Color(0, 0, 0, 1);
        eff.ColorEnd = new Color(0, 0, 0, 0);
        eff.LifeTime = 0.5f;
        eff.ReStart();

        UIFadeInOut CharFullNewFadeInOut = CharFullNew.GetComponent<UIFadeInOut>();
        CharFullNewFadeInOut.ScaleEffect(0.9f, 1.05f, 4f, false);

        eff = MeshCharFullEff.GetComponent<UIEffectColor>();
        eff.ColorStart = new Color(0, 0, 0, 0);
        eff.ColorEnd = new Color(1, 1, 1, 1);
        eff.LifeTime = 0.5f;
        eff.ReStart();

        // Polls the new art's colour effect, so the sequence does not continue until that fade
        // reports its end.
        do
        {
            yield return null;
        } while (!eff.IsEnd());

        yield return new WaitForSeconds(0.5f);

        //Glow out
        eff = BGLight.GetComponent<UIEffectColor>();
        eff.ColorStart.a = 1.0f;
        eff.ColorEnd.a = 0.7f;
        eff.LifeTime = 0.5f;
        eff.ReStart();

        // Shrinks at the same 10 units per second. The clamp makes x land exactly on 1, which is
        // what ends the loop. From 4 this takes about 0.3 s.
        do
        {
            _v = BGLight.transform.localScale;
            _v.x -= Time.deltaTime * 10;
            if (_v.x < 1f)
                _v.x = 1f;
            _v.y = _v.x;
            BGLight.transform.localScale = _v;
            yield return null;
        } while (_v.x > 1f);

        adc = Resources.Load("Sound/Evolve") as AudioClip;
        audio.PlayOneShot(adc, AS_GlobalData.Instance.sfxVolume);

        yield return new WaitForSeconds(0.3f);

        if (tk2dUIManager.Instance != null)
        {
            tk2dUIManager.Instance.InputEnabled = true;
        }
        CloseButton.SetActive(true);
    }

    IEnumerator LoadCharFull(int charID, int newCharId) {
        MeshRenderer MeshCharFull = CharFull.transform.Find("CharFull").GetComponent<MeshRenderer>();
        MeshCharFull.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
        // The id is zero-padded to four digits, so charID 37 loads "CharFull/Mon_0037_n".
        MeshCharFull.renderer.material.mainTexture = Resources.Load("CharFull/Mon_" + string.Format("{0:D4}", charID) + "_n", typeof(Texture)) as Texture;
        if (MeshCharFull.renderer.material.mainTexture == null) {
            // The loader component is added on first need and shared with the new-character load
            // below. This works because the two loads run one after the other, each reset before
            // use and after its texture is taken.
            TextureLoaderClass tlc = this.gameObject.GetComponent<TextureLoaderClass>();
            if (tlc == null)
                tlc = this.gameObject.AddComponent<TextureLoaderClass>();
            tlc.Reset();
            tlc.CharFull(charID, false);
            while (!tlc.Loaded) {
                yield return null;
            }
            MeshCharFull.renderer.material.mainTexture = tlc.texture;
            tlc.Reset();
        }

        if (MeshCharFull.renderer.material.mainTexture != null) {
            CharFull.SetActive(true);
            MeshCharFull.renderer.enabled = true;
            CharFull.transform.localPosition = new Vector3(0f, -390f, 100f);
            // The quad is scaled to the texture's pixel size and raised by half its height, so a
            // quad centred on its pivot stands with its base at the parent's origin.
            MeshCharFull.transform.localPosition = new Vector3(0f, MeshCharFull.renderer.material.mainTexture.height * 0.5f, 0f);
            MeshCharFull.transform.localScale = new Vector3(MeshCharFull.renderer.material.mainTexture.width, MeshCharFull.renderer.material.mainTexture.height, 1f);
        } else {
            MeshCharFull.renderer.enabled = false;
        }
        // Set even when no texture was found. The fade below overwrites it with its start colour.
        MeshCharFull.renderer.material.color = new Color(1, 1, 1, 1);

        // The stand-off depends on texture height: up to 256 gives -190, exactly 512 gives -290,
        // and every other height gives -390. So a 300-pixel texture still uses -390.
        if (MeshCharFull.renderer.material.mainTexture != null) {
            if (MeshCharFull.renderer.material.mainTexture.height <= 256) {
                CharFull.transform.localPosition = new Vector3(0, -190f, 100);
            }
            else if (MeshCharFull.renderer.material.mainTexture.height == 512) {
                CharFull.transform.localPosition = new Vector3(0, -290f, 100);
            }
            else {
                CharFull.transform.localPosition = new Vector3(0, -390f, 100);
            }
        }


        // Old art fades in from transparent over 0.75 s while the rest of the sequence waits.
        UIEffectColor eff = MeshCharFull.GetComponent<UIEffectColor>();

        // Char fade in
        eff.ColorStart = new Color(1, 1, 1, 0);
        eff.ColorEnd = new Color(1, 1, 1, 1);
        eff.LifeTime = 0.75f;
        eff.ReStart();


        MeshRenderer MeshNew = CharFullNew.transform.Find("CharFullEff").GetComponent<MeshRenderer>();
        MeshNew.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
        MeshNew.renderer.material.mainTexture = Resources.Load("CharFull/Mon_" + string.Format("{0:D4}", newCharId) + "_n", typeof(Texture)) as Texture;
        if (MeshNew.renderer.material.mainTexture == null) {
            TextureLoaderClass tlc = this.gameObject.GetComponent<TextureLoaderClass>();
            if (tlc == null)
                tlc = this.gameObject.AddComponent<TextureLoaderClass>();
            tlc.Reset();
            tlc.CharFull(newCharId, false);
            while (!tlc.Loaded) {
                yield return null;
            }
            MeshNew.renderer.material.mainTexture = tlc.texture;
            tlc.Reset();
        }

        if (MeshNew.renderer.material.mainTexture != null) {
            CharFullNew.SetActive(true);
            MeshNew.renderer.enabled = true;
            // The new art sits 5 units nearer on z than the old (95 against 100), so it draws over
            // the same spot during the crossfade.
            CharFullNew.transform.localPosition = new Vector3(0f, -390f, 95f);
            MeshNew.transform.localPosition = new Vector3(0f, MeshNew.renderer.material.mainTexture.height * 0.5f, 0f);
            MeshNew.transform.localScale = new Vector3(MeshNew.renderer.material.mainTexture.width, MeshNew.renderer.material.mainTexture.height, 1f);
        } else {
            MeshNew.renderer.enabled = false;
        }

        // Starts fully transparent and black. It stays invisible until coEvolveEff starts its
        // fade-in.
        MeshNew.renderer.material.color = new Color(0, 0, 0, 0);
        CharFullNew.transform.localScale = new Vector3(1, 1, 1);

        if (MeshNew.renderer.material.mainTexture != null) {
            if (MeshNew.renderer.material.mainTexture.height <= 256) {
                CharFullNew.transform.localPosition = new Vector3(0, -190f, 95);
            }
            else if (MeshNew.renderer.material.mainTexture.height == 512) {
                CharFullNew.transform.localPosition = new Vector3(0, -290f, 95);
            }
            else {
                CharFullNew.transform.localPosition = new Vector3(0, -390f, 95);
            }
        }
    }

    IEnumerator LoadStuffIcon(int index, int charID) {
        var tf = StuffIcon5.transform.Find("Stuff" + index);

        // Id 0 marks an empty slot: the slot is hidden and nothing is loaded.
        if (charID == 0) {
            tf.gameObject.SetActive(false);
            yield break;
        }

        tf.gameObject.SetActive(true);

        MeshRenderer mr = tf.Find("Icon/Char").GetComponent<MeshRenderer>();
        mr.renderer.material.shader = Shader.Find("Unlit/Transparent");

        // Looks up the character's definition; its element and special-card fields select the
        // element sprite for the slot.
        AS_CharacterDefine def = AS_CharacterTable.Instance.characterTable[charID];

        tf.Find("Icon/Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(def.element1, def.spCard));

        // The icon loader is polled once per frame until it reports Loaded.
        AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIcon(charID, false);

        while (!obj.Loaded) {
            yield return null;
        }

        mr.renderer.material.mainTexture = obj.texture;
        mr.transform.localScale = new Vector3(192, 192, 1);
        // The icon is drawn at a fixed 192x192 size, and its renderer is turned on only if a
        // texture actually arrived.
        mr.renderer.enabled = (obj.texture != null);
    }
}
