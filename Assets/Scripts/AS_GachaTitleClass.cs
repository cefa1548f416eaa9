/*
 * Builds and runs the horizontal gacha title bar. BuildTitleIcon filters the gacha list by
 * tutorial mode and by a start/end window checked against a server-adjusted clock. LoadTitleButton
 * then places one drag button and one icon per accepted entry, 300 units apart. While a button is
 * held, Update makes TitleAnchor follow it and TitleDragScale enlarges and brightens the icons
 * nearest the centre. On release the bar snaps to the nearest slot; a tap selects that slot
 * directly. Both paths block tk2d input until the anchor tween and banner loading finish, then
 * place each drag button back over its icon.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AS_GachaTitleClass : MonoBehaviour
{
    public GameObject GachMainLayer;

    public float Step1BlackScreen = 0.5f;

    GameObject TitleBarLayer;
    GameObject TitleAnchor;
    UIFadeInOut TitleAnchorFade;
    GameObject ResourceDragButton;
    GameObject ResourceGachaIcon;

    /// <summary>
    /// -1 means nothing is held; otherwise this is the held slot's index into both DragButtonList
    /// and TitleIconList.
    /// </summary>
    int TitleDragIndex = -1;
    int TitleSelectIndex;
    int TitleLoadingCount;
    List<GameObject> DragButtonList = new List<GameObject>();
    List<GameObject> TitleIconList = new List<GameObject>();

    string DEFAULT_GACHA_RARE = "menu_bu_gacha1";
    string DEFAULT_GACHA_FRIEND = "menu_bu_gacha2";

    /// <summary>
    /// Currently shown gacha type. It starts at -1, so the first selection of any non-negative type
    /// reloads the main and banner views.
    /// </summary>
    int GachaID = -1;

    bool tutorial;

    /// <summary>
    /// Finds the title bar parts by child path. ResourceDragButton and ResourceGachaIcon act as
    /// templates that are cloned per slot and as the origin for slot positions.
    /// </summary>
    void Awake()
    {
        TitleBarLayer = GachMainLayer.transform.Find("TitleBar").gameObject;
        TitleAnchor = TitleBarLayer.transform.Find("TitleAnchor").gameObject;
        TitleAnchorFade = TitleAnchor.GetComponent<UIFadeInOut>();
        ResourceDragButton = TitleBarLayer.transform.Find("DraggableButton").gameObject;
        ResourceGachaIcon = TitleBarLayer.transform.Find("GachaIcon").gameObject;
    }

    void Start()
    {
        tutorial = AS_TutorialClass.Gacha();
    }

    void Update()
    {
        // While a button is held, anchor x is set to button x minus icon x, which keeps the held
        // icon under the finger as the anchor moves.
        if (TitleDragIndex > -1)
            TitleAnchor.transform.localPosition = new Vector3(DragButtonList[TitleDragIndex].transform.localPosition.x - TitleIconList[TitleDragIndex].transform.localPosition.x, 0.0f, 0.0f);

        TitleDragScale();
    }

    public void BuildTitleIcon()
    {
        // Builds "now" in server time by taking the local clock as seconds since DateTime's zero
        // value and subtracting serverTSOffset.
        System.DateTime now = new System.DateTime().AddSeconds((System.DateTime.Now - new System.DateTime()).TotalSeconds - AS_GlobalData.Instance.serverTSOffset);

        // Drag buttons are destroyed and recreated on each build, while icons are only hidden and
        // are reused by index in LoadTitleButton.
        for (int n = 0; n < DragButtonList.Count; n++)
            GameObject.Destroy(DragButtonList[n]);
        DragButtonList.Clear();
        for (int n = 0; n < TitleIconList.Count; n++)
            TitleIconList[n].SetActive(false);

        // icount counts only accepted entries, so the slots stay contiguous when entries are
        // skipped.
        int icount = 0;
        for (int n = 0; n < AS_GachaList.Instance.infoList.Count; n++)
        {
            System.DateTime st, ed;

            AS_GachaInfo info = AS_GachaList.Instance.infoList[n];
            if (tutorial && (info.type != (int)SellerixGachaType.TUTORIAL))
            {
                continue;
            }
            if (!string.IsNullOrEmpty(info.startTime))
            {
                // If parsing fails, TryParseExact yields DateTime.MinValue. An unparseable start
                // therefore passes the start check, and an unparseable end makes the entry skip.
                System.DateTime.TryParseExact(info.startTime, "d-M-yyyy H:m:s",
                    System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out st);
                if (now < st)
                    continue;
            }
            if (!string.IsNullOrEmpty(info.endTime))
            {
                System.DateTime.TryParseExact(info.endTime, "d-M-yyyy H:m:s",
                    System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out ed);
                if (ed < now)
                    continue;
            }

            LoadTitleButton(icount, info);
            icount++;
        }

        TitleBarLayer.SetActive(true);
        for (int n = 0; n < TitleIconList.Count; n++)
            TitleIconList[n].GetComponent<AS_GachaTitleButton>().StartTime();

        // Reads DragButtonList[0], so at least one entry must pass the filters.
        SelectGacha(0, DragButtonList[0].GetComponent<AS_GachaTitleButton>().GachaID);
    }

    /// <summary>
    /// Places slot n at 300*n to the right of the templates, so slot 2 sits 600 units right.
    /// Buttons go under the template's parent and icons under TitleAnchor, so moving the anchor
    /// scrolls every icon together.
    /// </summary>
    void LoadTitleButton(int index, AS_GachaInfo data)
    {
        GameObject go;
        if (index >= DragButtonList.Count)
        {
            go = (GameObject)Instantiate(ResourceDragButton);
            DragButtonList.Add(go);
        }
        else
            go = DragButtonList[index];
        go.transform.parent = ResourceDragButton.transform.parent;
        go.transform.localPosition = ResourceDragButton.transform.localPosition + new Vector3(300.0f * index, 0.0f, 0.0f);
        go.SetActive(true);

        AS_GachaTitleButton tb = go.GetComponent<AS_GachaTitleButton>();
        tb.Index = index;
        tb.GachaID = data.type;

        GameObject ic;
        if (index >= TitleIconList.Count)
        {
            ic = (GameObject)Instantiate(ResourceGachaIcon);
            TitleIconList.Add(ic);
        }
        else
            ic = TitleIconList[index];

        ic.transform.parent = TitleAnchor.transform;
        ic.transform.localPosition = ResourceGachaIcon.transform.localPosition + new Vector3(300.0f * index, 0.0f, 0.0f);
        ic.SetActive(true);
        // Points the icon's tween at the drag button's tk2dUIItem, so input on the button drives
        // the icon's tween.
        ic.GetComponent<tk2dUITweenItem>().uiItem = go.GetComponent<tk2dUIItem>();

        MeshRenderer IconObj = ic.transform.Find("Icon/Icon").GetComponent<MeshRenderer>();
        IconObj.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");

        // Friend-point entries fall back to DEFAULT_GACHA_RARE and others to DEFAULT_GACHA_FRIEND.
        // In tutorial mode, non-friend-point entries pass an empty name and so always get their
        // default.
        if (data.useFriendPoint)
        {
            StartCoroutine(LoadTexture(data.buttonIcon, IconObj, DEFAULT_GACHA_RARE));   
        }
        else
        {
            StartCoroutine(LoadTexture(tutorial ? string.Empty : data.buttonIcon, IconObj, DEFAULT_GACHA_FRIEND));
        }

        tb = ic.GetComponent<AS_GachaTitleButton>();

        // The icon countdown is end time minus server "now", in whole seconds: an end 1 h 30 min
        // ahead gives 5400. A past or unparseable end time gives 0.
        System.DateTime end;
        System.DateTime.TryParseExact(data.endTime, "d-M-yyyy H:m:s",
                                            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out end);
        System.DateTime now = new System.DateTime().AddSeconds((System.DateTime.Now - new System.DateTime()).TotalSeconds - AS_GlobalData.Instance.serverTSOffset);
        if (end > now)
        {
            System.TimeSpan st = end - now;
            tb.Seconds = (int)st.TotalSeconds;
        }
        else
            tb.Seconds = 0;
    }

    /// <summary>
    /// An icon's distance from the centre is |anchor x + icon x|. Within 350 units it is eased by
    /// 1-(1-t)^2, where t = 1-d/350. For example, d=175 gives t=0.5, calcVal 0.75, scale 0.9125 and
    /// grey 0.875; d=0 gives scale 1 and white. Beyond 350 the icon is set to scale 0.65 and grey
    /// 0.5.
    /// </summary>
    void TitleDragScale()
    {
        for (int n = 0; n < TitleIconList.Count; n++)
        {
            float d = Mathf.Abs(TitleAnchor.transform.localPosition.x + TitleIconList[n].transform.localPosition.x);
            if (d < 350.0f)
            {
                float valFactor = 1.0f - d / 350.0f;
                float calcVal = -1.0f * valFactor * valFactor + 2.0f * valFactor;
                float calcScale = 0.65f + calcVal * 0.35f;
                TitleIconList[n].transform.Find("Icon").localScale = new Vector3(calcScale, calcScale, 1.0f);

                float coloringScale = 0.5f + calcVal * 0.5f;
                TitleIconList[n].transform.Find("Icon/Icon").GetComponent<MeshRenderer>().renderer.material.color = new Color(coloringScale, coloringScale, coloringScale, 1.0f);
            }
            else
            {
                TitleIconList[n].transform.Find("Icon").localScale = new Vector3(0.65f, 0.65f, 1.0f);
                TitleIconList[n].transform.Find("Icon/Icon").GetComponent<MeshRenderer>().renderer.material.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
            }
        }
    }

    /// <summary>
    /// Hides every other drag button, so only the held one stays active while the bar follows it.
    /// </summary>
    public void TitleDragButtonDown(int index)
    {
        TitleDragIndex = index;
        for (int n = 0; n < DragButtonList.Count; n++)
        {
            if (n != TitleDragIndex)
                DragButtonList[n].SetActive(false);
        }
    }

    public void TitleDragButtonUp()
    {
        TitleDragIndex = -1;
        for (int n = 0; n < DragButtonList.Count; n++)
            DragButtonList[n].SetActive(false);

        // Turns anchor x into the nearest slot, with each slot 300 units further left; the 150
        // shift makes truncation round. For example, x=-420 gives (int)(-1.9) = -1, so slot 1, and
        // x=-460 gives (int)(-2.03) = -2, so slot 2. The result is then clamped into the list's
        // range.
        int value = -(int)((TitleAnchor.transform.localPosition.x - 150.0f) / 300.0f);
        if (value < 0)
            value = 0;
        if (value >= DragButtonList.Count)
            value = DragButtonList.Count - 1;

        TitleSelectIndex = value;
        // Tweens the anchor to -300 times the slot, which cancels that icon's 300-per-slot offset.
        TitleAnchorFade.MoveEffect(TitleAnchor.transform.localPosition.x, value * -300.0f, 3.0f * 1000.0f, false);
        StartCoroutine(waitTitleAnchor());

        // The main and banner views reload only when the snapped slot holds a different gacha
        // type.
        if (GachaID != DragButtonList[value].GetComponent<AS_GachaTitleButton>().GachaID)
        {
            GachaID = DragButtonList[value].GetComponent<AS_GachaTitleButton>().GachaID;

            GetComponent<AS_GachaMainExClass>().SelectGacha(GachaID,true);
            GetComponent<AS_GachaBannerClass>().LoadGachaInfo(GachaID);
        }
    }

    /// <summary>
    /// Outside the gacha tutorial, turns tk2d input off until the anchor tween ends. Each drag
    /// button is then re-shown over its icon, and input is turned back on after banner loading plus
    /// 0.05 s, in tutorial mode too.
    /// </summary>
    IEnumerator waitTitleAnchor()
    {
        if(!AS_TutorialClass.Gacha())
            if (tk2dUIManager.Instance != null)
                tk2dUIManager.Instance.InputEnabled = false;
        do
        {
            yield return null;
        } while (!TitleAnchorFade.IsMoveEnd());

        AS_GachaBannerClass gbc = GetComponent<AS_GachaBannerClass>();
        for (int i = 0; i < DragButtonList.Count; i++)
        {
            DragButtonList[i].SetActive(true);
            // Button position equals anchor plus icon local position. This works because the
            // buttons and TitleAnchor are both children of TitleBarLayer.
            DragButtonList[i].transform.localPosition = (TitleAnchor.transform.localPosition + TitleIconList[i].transform.localPosition);
        }

        while (gbc.IsLoading)
            yield return null;

        yield return new WaitForSeconds(0.05f);
        if (tk2dUIManager.Instance != null)
            tk2dUIManager.Instance.InputEnabled = true;
    }

    public bool IsTitleBarReady()
    {
        return TitleAnchorFade.IsMoveEnd();
    }

    /// <summary>
    /// Always hides the drag buttons and runs the input wait. Picking the type already shown
    /// returns before the anchor moves or the views reload, and in that case TitleSelectIndex is
    /// left unchanged.
    /// </summary>
    public void SelectGacha(int index, int gachaID)
    {
        TitleDragIndex = -1;
        for (int n = 0; n < DragButtonList.Count; n++)
            DragButtonList[n].SetActive(false);
        StartCoroutine(waitTitleAnchor());

        if (GachaID == gachaID)
            return;

        GachaID = gachaID;
        TitleSelectIndex = index;
        GetComponent<AS_GachaMainExClass>().SelectGacha(gachaID, true);
        TitleAnchorFade.MoveEffect(TitleAnchor.transform.localPosition.x, index * -300.0f, 4.0f * 1000.0f, false);

        GetComponent<AS_GachaBannerClass>().LoadGachaInfo(GachaID);
    }

    /// <summary>
    /// Reads filename from the Image folder under persistentDataPath and ignores textures 32 pixels
    /// wide or narrower. If no texture results, the Resources Gacha default is used, and the
    /// renderer is hidden if there is still none. With native set, the mesh is sized in texture
    /// pixels and its centre is put half the texture height above y=-320.
    /// </summary>
    private IEnumerator LoadTexture(string filename, MeshRenderer mesh, string defaultName, bool native = false)
    {

        if (!string.IsNullOrEmpty(filename))
        {
            string url = "file://" + Application.persistentDataPath + "/Image/" + filename;
            WWW www = new WWW(url);
            yield return www;

            try
            {
                if (www.texture != null && www.texture.width > 32)
                {
                    mesh.renderer.material.mainTexture = www.texture;
                }
            }
            catch (System.Exception e)
            {
                AS_Log.Error("ERROR: Data parsing error. File:" + url);
                AS_Log.Error("Exception:" + e.ToString());
            }
            www.Dispose();
            www=null;
        }
        else
        {
            // An empty filename clears any earlier texture, so the default is loaded below.
            mesh.renderer.material.mainTexture = null;
        }

        if (!string.IsNullOrEmpty(defaultName) && mesh.renderer.material.mainTexture == null)
        {
            mesh.renderer.material.mainTexture = (Texture2D)Resources.Load("Gacha/" + defaultName);
        }
        
        mesh.renderer.enabled = (mesh.renderer.material.mainTexture != null);

        if (mesh.renderer.material.mainTexture != null)
        {
            if (native)
            {
                mesh.transform.localScale = new Vector3(mesh.renderer.material.mainTexture.width, mesh.renderer.material.mainTexture.height, 1.0f);
                Vector3 pos =  mesh.transform.localPosition;
                pos.y = -320.0f + mesh.renderer.material.mainTexture.height * 0.5f;
                mesh.transform.localPosition = pos;
            }
            // With a UIEffectColor the texture fades in from alpha 0 to 1 over 0.3 s; without one
            // the material is set straight to opaque white.
            UIEffectColor eff = mesh.GetComponent<UIEffectColor>();
            if (eff != null)
            {
                eff.ColorStart.a = 0;
                eff.ColorEnd.a = 1;
                eff.LifeTime = 0.3f;
                eff.ReStart();
            }
            else
            {
                mesh.renderer.material.color = new Color(1, 1, 1, 1);
            }
        }
    }
}
