/*
 * Drives one character cell in a tk2d list: an element sprite, an icon texture fetched through
 * AS_AssetsBundleManageClass, and overlay layers created only when first needed. Each SetInfo
 * overload fills the cell from a different source (raw IDs, owned character data with stats, or a
 * gained/not-gained catalogue entry), resets the cell's state and routes the cell's tk2dUIItem
 * press messages to ButtonClick, ButtonDown and ButtonUp on this object. A press held past
 * HoldTimeMAX opens AS_CharStatusClass; a short click reports the UID, or the ID when the UID is
 * 0, to the list component found on MainObject. Overlays live in InfoLayer, indexed by INFO; the
 * ones from NUMBER onward are shown one at a time through HideAllStatus. The Loading flag is
 * shared by LoadIcon, WaitLoadIcon, FreeOmakeIcon and StartLoadOmakeIcon so a pending icon load is
 * neither duplicated nor cut off.
 */
using UnityEngine;
using System.Collections;

public class AS_CharacterBoxButtonClass : MonoBehaviour
{
    /// <summary>
    /// Indices into InfoLayer, with MAX as its length (15). HideAllStatus hides every entry from
    /// NUMBER up to MAX, so a new status overlay belongs after NUMBER and before MAX, and a new
    /// mark belongs before NUMBER.
    /// </summary>
    enum INFO
    {
        SELECT = 0,
        PARTY ,
        USE,
        NON,
        LOCK,
        NUMBER,
        LEVEL,
        COST,
        RARE,
        ATK,
        DEF,
        HP,
        HEL,
        TYPE,
        RACE,

        MAX
    };

    /// <summary>
    /// One slot per INFO value, null until CreateInfo fills it; overlays are then only toggled,
    /// never destroyed. The initializer lists exactly MAX nulls, so a new INFO entry needs one more
    /// null here or the fixed-size array will not compile.
    /// </summary>
    GameObject[]		InfoLayer = new GameObject[(int)INFO.MAX] {null,null,null,null,null,null,null,null,null,null,null,null,null,null,null};
    /// <summary>
    /// A value of 0 means the cell has no owned instance; ButtonHold and ButtonClick then fall back
    /// to charID.
    /// </summary>
    public int charUID;
    public int charID;
    public GameObject MainObject;

    public GameObject ButtonGraphic;
    tk2dSprite  SpriteElement;
    GameObject IconObject;
    MeshRenderer IconMhRd;
    /// <summary>
    /// Set to the gained flag by the catalogue SetInfo; StartLoadOmakeIcon loads the real icon when
    /// true and a fixed box texture when false.
    /// </summary>
    bool ShowOmakeIcon = false;
    Transform HiddenAnchor;
    float HiddenTop;
    float HiddenBottom;

    /// <summary>
    /// Seconds of continuous press before the status popup opens; ButtonClick also ignores a click
    /// once HoldTime has passed it.
    /// </summary>
    float HoldTimeMAX = 0.5f;
    bool ShowIcon;

    int Level;
    int LevelMax;
    int Cost;
    int Rare;
    AS_UnitType Type;
    int Race;
    int Hp;
    int Atk;
    int Def;
    int Hel;

    public bool CanSelect = true;
    bool isHold = false;
    float HoldTime = 0.0f;
    public	bool	LockChar	= false;

    /// <summary>
    /// True while WaitLoadIcon is pending. FreeOmakeIcon keeps the cell active during that time,
    /// because deactivating a GameObject stops its coroutines and the icon would never be assigned.
    /// </summary>
    bool Loading			= false;

    AS_LockCharCallback     MainLockCallBack;

    static int UnloadAssestCount = 0;

    /// <summary>
    /// Looks children up by the fixed names ButtonGraphic, Element and Icon, so a prefab without
    /// them fails here. Reading renderer.material gives this renderer its own material instance, so
    /// later texture and color changes affect only this cell. The icon stays hidden until a texture
    /// is assigned.
    /// </summary>
    void Awake () {
        Transform PanelTM = transform.Find("ButtonGraphic");
        ButtonGraphic = PanelTM.gameObject;
        SpriteElement = PanelTM.Find("Element").GetComponent<tk2dSprite>();
        IconObject = PanelTM.Find("Icon").gameObject;
        IconMhRd	= IconObject.GetComponent<MeshRenderer>();
        IconMhRd.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
        IconMhRd.renderer.enabled = false;
    }

    void OnDestroy ()
    {
    }

    /// <summary>
    /// Shows the texture at once when the manager already has it; otherwise sets Loading and polls
    /// in WaitLoadIcon. The coroutine is started by name so ResetState can stop it with
    /// StopCoroutine("WaitLoadIcon").
    /// </summary>
    void LoadIcon (int ID)
    {
        AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadIcon(ID, false);
        if (obj.texture != null)
        {
            IconMhRd.renderer.material.mainTexture = obj.texture;
            IconMhRd.renderer.enabled = true;

            Loading = false;
        }
        else
        {
            Loading = true;
            StartCoroutine ("WaitLoadIcon", obj);
        }
    }

    /// <summary>
    /// Checks obj.Loaded once per frame, then assigns obj.texture and shows the renderer even if
    /// the texture came back null.
    /// </summary>
    IEnumerator WaitLoadIcon (AssetsBundleObj obj)
    {
        while (!obj.Loaded)
        {
            yield return null;
        }

        Loading = false;

        IconMhRd.renderer.material.mainTexture = obj.texture;
        IconMhRd.renderer.enabled = true;
    }

    /// <summary>
    /// Lightest setup: no stats are read and no status overlay is refreshed. The icon is reused
    /// when the ID is unchanged, e.g. a cell that held ID 12 and gets 12 again simply re-shows its
    /// texture (ResetState had hidden it), while ID 13 clears the texture and calls LoadIcon(13).
    /// </summary>
    public void SetInfo (int UID, int ID, GameObject mainObj)
    {
        ResetState ();
        charUID = UID;
        MainObject = mainObj;
        MainLockCallBack = null;

        // Press messages go to this object, which owns ButtonClick, ButtonDown and ButtonUp.
        GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;

        GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ButtonClick";
        GetComponent<tk2dUIItem>().SendMessageOnDownMethodName = "ButtonDown";
        GetComponent<tk2dUIItem>().SendMessageOnUpMethodName = "ButtonUp";

        // For an ID outside the table, the element sprite is left unchanged and no icon is loaded,
        // but charID still takes the value.
        if (ID >= 0 && ID < AS_CharacterTable.Instance.characterTable.Length)
        {
            AS_CharacterDefine def = AS_CharacterTable.Instance.characterTable[ID];
            SpriteElement.SetSprite(AS_Define.ParseElement(def.element1,def.spCard));
            SpriteElement.gameObject.SetActive(true);
        }

        if (charID != ID)
            IconMhRd.renderer.material.mainTexture = null;
        else
            IconMhRd.renderer.enabled = IconMhRd.renderer.material.mainTexture != null;
        charID = ID;
        if (ID >= 0 && ID < AS_CharacterTable.Instance.characterTable.Length && IconMhRd.renderer.material.mainTexture == null)
        {
            LoadIcon(ID);
        }
    }

    /// <summary>
    /// Full setup for an owned character. The lock overlay is read from AS_GlobalData only when a
    /// callback is passed, and ButtonHold later passes that callback on to the status screen.
    /// </summary>
    public void SetInfo (AS_CharData data, GameObject mainObj, AS_LockCharCallback callback = null)
    {
        ResetState ();
        charUID = data.UID;
        MainObject = mainObj;
        MainLockCallBack = callback;
        if (callback != null)
            LockIcon(AS_GlobalData.Instance.GetLockChar(data.UID));

        GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;

        GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ButtonClick";
        GetComponent<tk2dUIItem>().SendMessageOnDownMethodName = "ButtonDown";
        GetComponent<tk2dUIItem>().SendMessageOnUpMethodName = "ButtonUp";

        if (data.ID >= 0 && data.ID < AS_CharacterTable.Instance.characterTable.Length)
        {
            AS_CharacterDefine def = AS_CharacterTable.Instance.characterTable[data.ID];
            SpriteElement.SetSprite(AS_Define.ParseElement(def.element1,def.spCard));
            SpriteElement.gameObject.SetActive(true);
            Level = data.level;
            LevelMax = def.maxLevel;
            Cost = def.cost;
            Rare = def.rare;
            Type = def.type1;
            Race = def.race;
            // Stats are looked up by ID and then indexed directly by the current level in the
            // level table.
            AS_LevelStat levelstat = AS_LevelTable.Instance.levelTable[data.ID].stat[data.level];
            Hp = levelstat.HP;
            Atk = levelstat.ATK;
            Def = levelstat.DEF;
            Hel = levelstat.HEL;

            // When the ID is unchanged the renderer is enabled even with no texture; the LoadIcon
            // check below still starts a load in that case.
            if (charID != data.ID)
            {
                IconMhRd.renderer.material.mainTexture = null;
                IconMhRd.renderer.enabled = false;
            }
            else
            {
                IconMhRd.renderer.enabled = true;
            }
        }

        charID = data.ID;
        // Picks the status overlay that matches the global sort type, using the stats just stored.
        ShowStatus(AS_GlobalData.Instance.charSortType);
        if (data.ID >= 0 && data.ID < AS_CharacterTable.Instance.characterTable.Length && IconMhRd.renderer.material.mainTexture == null)
        {
            LoadIcon(data.ID);
        }
    }

    /// <summary>
    /// Loads only when charID is above 0 and no texture is present, hiding the renderer until
    /// LoadIcon shows it.
    /// </summary>
    public void StartLoadIcon ()
    {
        if (charID > 0 && IconMhRd.renderer.material.mainTexture == null)
        {
            IconMhRd.renderer.enabled = false;
            LoadIcon(charID);
        }
    }

    public bool IsLoadedIcon ()
    {
        return IconMhRd.renderer.material.mainTexture != null;
    }

    public Texture GetTexture ()
    {
        return IconMhRd.renderer.material.mainTexture;
    }

    /// <summary>
    /// Catalogue setup. ResetState runs after the fields are set, which is fine because it does not
    /// touch them. The icon is not loaded here; StartLoadOmakeIcon does that later. A gained entry
    /// gets its element sprite and the number overlay. A not-gained entry gets the NON overlay and
    /// loses its input components.
    /// </summary>
    public void SetInfo (int ID, bool gained, GameObject mainObj)
    {
        charUID = 0;
        MainObject = mainObj;
        MainLockCallBack = null;
        ResetState ();

        GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;

        GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ButtonClick";
        GetComponent<tk2dUIItem>().SendMessageOnDownMethodName = "ButtonDown";
        GetComponent<tk2dUIItem>().SendMessageOnUpMethodName = "ButtonUp";

        if (ID >= 0 && ID < AS_CharacterTable.Instance.characterTable.Length)
        {
            AS_CharacterDefine def = AS_CharacterTable.Instance.characterTable[ID];
            if (gained)
            {
                SpriteElement.SetSprite(AS_Define.ParseElement(def.element1,def.spCard));
            }

            // The NON overlay is shown only when the ID differs from the previous one or no
            // texture is held.
            if (charID != ID || IconMhRd.renderer.material.mainTexture == null)
            {
                ShowOmakeIcon = gained;
                if (!gained)
                {
                    GameObject infoLayer = InfoLayer[(int)INFO.NON];
                    if (infoLayer == null)
                        infoLayer = CreateInfo (INFO.NON, "CharBox/Info_Non");
                    infoLayer.SetActive (true);
                }
            }
        }

        if (!gained)
        {
            GetComponent<tk2dUIItem>().enabled = false;
            GetComponent<BoxCollider>().enabled = false;
        }

        // A not-gained cell keeps charID 0 (with charUID 0), so ButtonHold opens nothing.
        // StartLoadOmakeIcon then loads the placeholder, since ShowOmakeIcon is false.
        charID = gained ? ID : 0;
        SpriteElement.gameObject.SetActive (gained);

        if (gained)
            ShowNumber();
        else
            HideAllStatus();
    }

    /// <summary>
    /// Hides the cell unless an icon load is pending.
    /// </summary>
    public void FreeOmakeIcon ()
    {
        if (!Loading)
        {
            this.gameObject.SetActive (false);
        }
    }

    /// <summary>
    /// Reactivates the cell and fills a missing texture. Loading is set before LoadIcon so a repeat
    /// call cannot start a second load, and LoadIcon clears it at once when the texture is already
    /// available.
    /// </summary>
    public void StartLoadOmakeIcon ()
    {
        this.gameObject.SetActive (true);

        if (IconMhRd.renderer.material.mainTexture == null)
        {
            if (ShowOmakeIcon)
            {
                IconMhRd.renderer.enabled = false;

                if (!Loading)
                {
                    Loading = true;
                    LoadIcon(charID);
                }
            }
            else
            {
                IconMhRd.renderer.material.mainTexture = (Texture)Resources.Load ("CharBox/Box_0002", typeof(Texture));
                IconMhRd.renderer.enabled = true;
            }
        }
    }

    /// <summary>
    /// Turns the cell into a fixed picture, e.g. type 3 loads "CharBox/Box_ClayDoll03". Clearing
    /// the message names stops presses from reaching this component. ResetState is not called here.
    /// </summary>
    public void SetClayDoll( int type, GameObject mainObj )
    {
        charUID = 0;
        charID = 0;
        MainObject = mainObj;

        IconMhRd.renderer.material.mainTexture = (Texture)Resources.Load(string.Format("CharBox/Box_ClayDoll{0:D2}", type), typeof(Texture));
        IconMhRd.renderer.enabled = true;
        SpriteElement.gameObject.SetActive( false );

        gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = null;
        gameObject.GetComponent<tk2dUIItem>().SendMessageOnDownMethodName = string.Empty;
        gameObject.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = string.Empty;
        gameObject.GetComponent<tk2dUIItem>().SendMessageOnDownMethodName = string.Empty;
        gameObject.GetComponent<tk2dUIItem>().SendMessageOnUpMethodName = string.Empty;
    }

    /// <summary>
    /// Started by name so ButtonUp can stop it with StopCoroutine.
    /// </summary>
    public void ButtonDown ()
    {
        StartCoroutine("ButtonHold");
    }

    /// <summary>
    /// Ignores a second start while a hold is running. Each frame adds at most 0.07 s, so a frame
    /// hitch of 0.3 s counts as 0.07. At that cap the loop exits after 8 frames (7 × 0.07 = 0.49 ≤
    /// 0.5, 8 × 0.07 = 0.56). An owned cell opens its UID with the lock callback; otherwise a
    /// nonzero charID opens a level 1, skill level 1 preview.
    /// </summary>
    IEnumerator ButtonHold ()
    {
        if (isHold)
            yield break;

        isHold = true;
        HoldTime = 0;
        do
        {
            if (!isHold)
                yield break;

            yield return null;

            HoldTime += Time.deltaTime < 0.07f ? Time.deltaTime : 0.07f;
        }
        while (HoldTime <= HoldTimeMAX)
            ;

        HoldTime = 0;
        isHold = false;
        if (charUID != 0)
            AS_CharStatusClass.Show (charUID, MainLockCallBack);
        else if (charID != 0)
            AS_CharStatusClass.Show (new AS_CharData { ID = charID, level = 1, skillLevel = 1 });
    }

    /// <summary>
    /// Clearing isHold also ends a ButtonHold that is still between frames.
    /// </summary>
    public void ButtonUp ()
    {
        isHold = false;
        HoldTime = 0;
        StopCoroutine ("ButtonHold");
    }

    /// <summary>
    /// Does nothing while a status screen instance exists, after a long hold, or when the cell is
    /// not selectable or is locked. AS_CharacterListMainClass on MainObject is tried first, then
    /// AS_CharacterListBaseClass; if neither is present, the click is dropped.
    /// </summary>
    public void ButtonClick ()
    {
        if(AS_CharStatusClass.instance)
            return;

        if (HoldTime > HoldTimeMAX)
            return;

        if (CanSelect == false)
            return;

        if (LockChar == true)
            return;

        isHold = false;
        HoldTime = 0;
        AS_CharacterListMainClass list = MainObject.GetComponent<AS_CharacterListMainClass>();
        if (list != null)
        {
            if (charUID != 0)
                list.Selected (charUID);
            else
                list.Selected (charID);
        }
        else
        {
            AS_CharacterListBaseClass baseList = MainObject.GetComponent<AS_CharacterListBaseClass>();
            if (baseList != null)
            {
                if (charUID != 0)
                    baseList.Selected (charUID);
                else
                    baseList.Selected (charID);
            }
        }
    }

    /// <summary>
    /// Returns a reused cell to its defaults. It undoes CanSelectEnable, Lock, the catalogue input
    /// disabling and tinting, stops a pending WaitLoadIcon and hides every overlay. It does not
    /// stop LoadRace or ButtonHold.
    /// </summary>
    public void ResetState ()
    {
        CanSelect = true;

        LockChar	= false;

        StopCoroutine ("WaitLoadIcon");
        Loading = false;

        {
            GameObject infoLayer;
            for (int i=0; i<InfoLayer.Length; i++) {
                if( (infoLayer = InfoLayer[i]) != null ) {
                    infoLayer.SetActive(false);
                }
            }
        }

        tk2dSprite sprite = SpriteElement;
        Color color = new Color(1f, 1f, 1f, 1f);
        IconMhRd.renderer.material.color = color;
        sprite.color = color;

        IconMhRd.renderer.enabled = false;

        GetComponent<tk2dUIItem>().enabled = true;
        GetComponent<BoxCollider>().enabled = true;
        ButtonGraphic.SetActive(true);
    }

    /// <summary>
    /// Same as the three-argument form with Self false, showing the party mark.
    /// </summary>
    public void PartyNSelMarkEnable (bool Enable)
    {
        bool Self = false;
        PartyNSelMarkEnable (Enable, Self);
    }

    /// <summary>
    /// With Enable, Self false shows PARTY; Self true hides PARTY and shows USE, which is created
    /// only when it is first needed. Disabling hides both.
    /// </summary>
    public void PartyNSelMarkEnable (bool Enable, bool Self, bool Unequip = false)
    {
        if (Enable)
        {
            GameObject infoLayer = InfoLayer[(int)INFO.PARTY];
            if (infoLayer == null)
            {
                // The party mark's UIEffectA is tuned once, at creation.
                infoLayer = CreateInfo (INFO.PARTY, "CharBox/Info_PartyMark");
                UIEffectA effect = infoLayer.GetComponent<UIEffectA>();
                effect.color.a = 0.3f;
                effect.scaleTime = 3;
                effect.ColorTime = 3;
            }

            infoLayer.SetActive (Enable && !Self);

            infoLayer = InfoLayer[(int)INFO.USE];
            if (infoLayer != null)
            {
                infoLayer.SetActive (Enable && Self);
            }
            else if (Enable && Self)
            {
                infoLayer = CreateInfo (INFO.USE, "CharBox/Info_UseMark");
                infoLayer.SetActive (Enable && Self);
            }

            // Here infoLayer refers to the USE layer; Unequip picks its TextUnEq child over
            // TextSel.
            if (infoLayer != null && infoLayer.activeSelf)
            {
                infoLayer.transform.Find ("TextUnEq").gameObject.SetActive (Unequip);
                infoLayer.transform.Find ("TextSel").gameObject.SetActive (!Unequip);
            }
        }
        else
        {
            if (InfoLayer[(int)INFO.PARTY] != null)
            {
                InfoLayer[(int)INFO.PARTY].SetActive (false);
            }

            if (InfoLayer[(int)INFO.USE] != null)
            {
                InfoLayer[(int)INFO.USE].SetActive (false);
            }
        }
    }

    /// <summary>
    /// Writes Count into the overlay's Count child, e.g. 2 shows "2".
    /// </summary>
    public void SelectMarkEnable (bool Enable, int Count = 0)
    {
        if (Enable)
        {
            GameObject infoLayer = InfoLayer[(int)INFO.SELECT];
            if (infoLayer == null)
            {
                infoLayer = CreateInfo (INFO.SELECT, "CharBox/Info_Select");
            }

            infoLayer.SetActive (true);
            infoLayer.transform.Find ("Count").GetComponent<tk2dTextMesh> ().text = Count.ToString ();
        }
        else
        {
            if (InfoLayer[(int)INFO.SELECT] != null)
            {
                InfoLayer[(int)INFO.SELECT].SetActive (false);
            }
        }
    }

    /// <summary>
    /// Dims to 0.4 grey when disabled and copies the element color onto the icon material so both
    /// match. It ignores LockChar; Lock takes both flags into account.
    /// </summary>
    public void CanSelectEnable (bool Enable)
    {
        CanSelect = Enable;

        if (Enable)
        {
            SpriteElement.color = new Color (1f, 1f, 1f, 1f);
        }
        else
        {
            SpriteElement.color = new Color (0.4f, 0.4f, 0.4f, 1f);
        }

        IconMhRd.renderer.material.color = SpriteElement.color;
    }

    /// <summary>
    /// Only shows or hides the lock overlay; the LockChar flag is set separately by Lock.
    /// </summary>
    public void LockIcon (bool Enable)
    {
        if (Enable)
        {
            GameObject infoLayer = InfoLayer[(int)INFO.LOCK];
            if (infoLayer == null)
            {
                infoLayer = CreateInfo (INFO.LOCK, "CharBox/Info_Lock");
            }

            infoLayer.SetActive (true);
        }
        else
        {
            if (InfoLayer[(int)INFO.LOCK] != null)
            {
                InfoLayer[(int)INFO.LOCK].SetActive (false);
            }
        }
    }

    /// <summary>
    /// Full color only when the cell is selectable and not locked.
    /// </summary>
    public void Lock( bool LockClick )
    {
        LockChar	= LockClick;

        if( CanSelect && !LockChar )
        {
            SpriteElement.color = new Color (1f, 1f, 1f, 1f);
        }
        else
        {
            SpriteElement.color = new Color (0.4f, 0.4f, 0.4f, 1f);
        }

        IconMhRd.renderer.material.color = SpriteElement.color;
    }

    /// <summary>
    /// Reports whether the lock overlay is visible; returns false when it was never created.
    /// </summary>
    public bool GetLockIcon ()
    {
        if (InfoLayer[(int)INFO.LOCK] == null)
            return false;
        return InfoLayer[(int)INFO.LOCK].activeSelf;
    }

    /// <summary>
    /// Hides only the status overlays (NUMBER through RACE), leaving the SELECT, PARTY, USE, NON
    /// and LOCK marks as they are.
    /// </summary>
    void HideAllStatus ()
    {
        {
            GameObject infoLayer;
            for (int i=(int)INFO.NUMBER; i<InfoLayer.Length; i++) {
                if( (infoLayer = InfoLayer[i]) != null ) {
                    infoLayer.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// At the level cap the text reads "MAX" in red (50 of 50 gives "MAX"); otherwise it shows the
    /// plain level in white (49 gives "49").
    /// </summary>
    public void ShowLevel ()
    {
        HideAllStatus();

        GameObject infoLayer = InfoLayer[(int)INFO.LEVEL];
        if (infoLayer == null)
        {
            infoLayer = CreateInfo (INFO.LEVEL, "CharBox/Info_Level");
        }

        infoLayer.SetActive(true);

        tk2dTextMesh tkTM = infoLayer.GetComponent<tk2dTextMesh>();
        if (Level == LevelMax)
        {
            tkTM.text = "MAX";
            tkTM.color = new Color (1f, 0.25f, 0.25f, 1f);
        }
        else
        {
            tkTM.text = Level.ToString();
            tkTM.color = new Color (1f, 1f, 1f, 1f);
        }
    }

    public void ShowHp ()
    {
        HideAllStatus();

        GameObject infoLayer = InfoLayer[(int)INFO.HP];
        if (infoLayer == null)
        {
            infoLayer = CreateInfo (INFO.HP, "CharBox/Info_HP");
        }

        infoLayer.SetActive(true);

        infoLayer.GetComponent<tk2dTextMesh>().text = Hp.ToString();
    }

    public void ShowAtk ()
    {
        HideAllStatus();

        GameObject infoLayer = InfoLayer[(int)INFO.ATK];
        if (infoLayer == null)
        {
            infoLayer = CreateInfo (INFO.ATK, "CharBox/Info_Atk");
        }

        infoLayer.SetActive(true);

        infoLayer.GetComponent<tk2dTextMesh>().text = Atk.ToString();
    }

    public void ShowDef ()
    {
        HideAllStatus();

        GameObject infoLayer = InfoLayer[(int)INFO.DEF];
        if (infoLayer == null)
        {
            infoLayer = CreateInfo (INFO.DEF, "CharBox/Info_Def");
        }

        infoLayer.SetActive(true);

        infoLayer.GetComponent<tk2dTextMesh>().text = Def.ToString();
    }

    public void ShowCost ()
    {
        HideAllStatus();

        GameObject infoLayer = InfoLayer[(int)INFO.COST];
        if (infoLayer == null)
        {
            infoLayer = CreateInfo (INFO.COST, "CharBox/Info_Cost");
        }

        infoLayer.SetActive(true);

        infoLayer.GetComponent<tk2dTextMesh>().text = Cost.ToString();
    }

    public void ShowHel ()
    {
        HideAllStatus();

        GameObject infoLayer = InfoLayer[(int)INFO.HEL];
        if (infoLayer == null)
        {
            infoLayer = CreateInfo (INFO.HEL, "CharBox/Info_Hel");
        }

        infoLayer.SetActive(true);

        infoLayer.GetComponent<tk2dTextMesh>().text = Hel.ToString();
    }

    /// <summary>
    /// Rare indexes an eight-entry sprite list, e.g. 3 gives star02 and 5 to 7 give star04; the
    /// text shows the number itself.
    /// </summary>
    public void ShowRare ()
    {
        HideAllStatus();

        GameObject infoLayer = InfoLayer[(int)INFO.RARE];
        if (infoLayer == null)
        {
            infoLayer = CreateInfo (INFO.RARE, "CharBox/Info_Rare");
        }

        string[] starSprites = { "Filter_icon_star01", "Filter_icon_star01", "Filter_icon_star01", "Filter_icon_star02",
                                 "Filter_icon_star03", "Filter_icon_star04", "Filter_icon_star04", "Filter_icon_star04" };

        infoLayer.transform.Find ("Star").GetComponent<tk2dSprite>().SetSprite (starSprites[Rare]);
        infoLayer.SetActive(true);

        infoLayer.GetComponent<tk2dTextMesh>().text = Rare.ToString();
    }

    /// <summary>
    /// Pads to three digits: 7 gives "007", while 1234 stays "1234".
    /// </summary>
    public void ShowNumber ()
    {
        HideAllStatus();

        GameObject infoLayer = InfoLayer[(int)INFO.NUMBER];
        if (infoLayer == null)
        {
            infoLayer = CreateInfo (INFO.NUMBER, "CharBox/Info_Number");
        }

        infoLayer.SetActive(true);

        infoLayer.GetComponent<tk2dTextMesh>().text = charID.ToString().PadLeft(3, '0');
    }

    /// <summary>
    /// The sprite name is built from the type value, e.g. 2 gives "Icon_Type2s". A type of 0 leaves
    /// the sprite the layer already had.
    /// </summary>
    public void ShowType ()
    {
        HideAllStatus();

        GameObject infoLayer = InfoLayer[(int)INFO.TYPE];
        if (infoLayer == null)
        {
            infoLayer = CreateInfo (INFO.TYPE, "CharBox/Info_TYPE");
        }

        infoLayer.SetActive(true);

        if (Type != 0)
        {
            infoLayer.GetComponent<tk2dSprite>().SetSprite ("Icon_Type" + ((int)Type) + "s");
        }
    }

    /// <summary>
    /// The race sprite is set only when Type is nonzero and MainObject has an
    /// AS_CharacterListBaseClass. Race 5 gives "text_race005". If the collection is not ready yet,
    /// LoadRace waits for it.
    /// </summary>
    public void ShowRace ()
    {
        HideAllStatus();
        GameObject infoLayer = InfoLayer[(int)INFO.RACE];
        if (infoLayer == null)
        {
            infoLayer = CreateInfo (INFO.RACE, "CharBox/Info_Race");
        }

        infoLayer.SetActive(true);

        if (Type != 0)
        {
            AS_CharacterListBaseClass baseList = MainObject.GetComponent<AS_CharacterListBaseClass>();
            if (baseList != null)
            {
                if (baseList.RaceSpriteCollection != null)
                {
                    infoLayer.GetComponent<tk2dSprite>().SetSprite (baseList.RaceSpriteCollection, string.Format("text_race{0:D3}", Race));
                }
                else
                {
                    StartCoroutine(LoadRace(infoLayer.GetComponent<tk2dSprite>(), baseList));
                }
            }
        }
    }

    /// <summary>
    /// Polls every frame and reads Race only once the collection appears, so a SetInfo in the
    /// meantime makes it use the newer Race.
    /// </summary>
    IEnumerator LoadRace (tk2dSprite tk2dSp, AS_CharacterListBaseClass clbc)
    {
        while (clbc.RaceSpriteCollection == null)
        {
            yield return null;
        }

        tk2dSp.SetSprite (clbc.RaceSpriteCollection, string.Format("text_race{0:D3}", Race));
    }

    /// <summary>
    /// Maps a sort constant to its overlay; any value that matches none of them shows the level.
    /// </summary>
    public void ShowStatus (int type)
    {
        if (type == AS_Define.SORT_HP)
        {
            ShowHp();
        }
        else if (type == AS_Define.SORT_ATK)
        {
            ShowAtk();
        }
        else if (type == AS_Define.SORT_DEF)
        {
            ShowDef();
        }
        else if (type == AS_Define.SORT_COST)
        {
            ShowCost();
        }
        else if (type == AS_Define.SORT_RARE)
        {
            ShowRare();
        }
        else if (type == AS_Define.SORT_HEL)
        {
            ShowHel();
        }
        else if (type == AS_Define.SORT_TYPE)
        {
            ShowType();
        }
        else if (type == AS_Define.SORT_RACE)
        {
            ShowRace();
        }
        else
        {
            ShowLevel();
        }
    }

    /// <summary>
    /// Parenting through transform.parent keeps the world transform, so the prefab's local position
    /// and scale are copied back afterwards. Callers activate the returned layer themselves.
    /// </summary>
    GameObject CreateInfo (INFO type, string prefab)
    {
        GameObject Prefab = Resources.Load (prefab, typeof(GameObject)) as GameObject;
        GameObject Instance = Instantiate (Prefab) as GameObject;
        Instance.transform.parent = ButtonGraphic.transform;
        Instance.transform.localPosition = Prefab.transform.localPosition;
        Instance.transform.localScale = Prefab.transform.localScale;

        InfoLayer[(int)type] = Instance;
        return InfoLayer[(int)type] = Instance;
    }
}
