/*
 * Shows a reward popup for gifts and login bonuses, either as one large reward on the Single layer
 * or as a scrolling list of rows on the Multi layer. The static Show overloads create the prefab
 * when needed through CreateUI, activate it, fill it through SetData and start a scale animation.
 * Every static entry point goes through the static instance field, which Awake sets. A type code
 * from 1 to 9 picks how each reward is drawn, by SetDeital on the Single layer or by AddDeital as
 * a cloned row, and coroutines load character icons and ticket textures afterwards. OKButtonClick,
 * which the back button also reaches, releases textures and destroys the rows and then the whole
 * dialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_PresentDialogClass : MonoBehaviour
{
    GameObject SingleLayer;
    GameObject MultiLayer;

    /// <summary>
    /// Scroll container of the Multi layer; its ContentLength is recomputed each time rows are laid
    /// out.
    /// </summary>
    tk2dUIScrollableArea ScrollAreaClass;

    /// <summary>
    /// Template row cloned by AddDeital; clones share its parent, so they land inside the
    /// scrollable content.
    /// </summary>
    GameObject DummyFrame;

    /// <summary>
    /// Holds one template child per reward kind (Point, MagicStone, Icon, Item, Ticket, TicketEx),
    /// looked up by name in CreadResource and cloned into a row.
    /// </summary>
    GameObject ResourceMulti;
    tk2dTextMesh TextMeshCountSingle;
    /// <summary>
    /// Pre-placed reward visuals for the Single layer; SetDeital switches one child on and
    /// OKButtonClick switches all six back off.
    /// </summary>
    GameObject ResourceSingle;

    /// <summary>
    /// Rows created by AddDeital; the SetData methods lay them out by index and OKButtonClick
    /// destroys them.
    /// </summary>
    List<GameObject> PresentList = new List<GameObject>();

    /// <summary>
    /// Set by ShowFdPoint and cleared by OKButtonClick.
    /// </summary>
    bool FdPoint = false;

    AS_BackButtonClass BackButtonChecker;

    UIFadeInOut DlgFadeInOut;

    TextMesh TextMesshTitle;

    bool Loading = false;

    /// <summary>
    /// Caches children by fixed hierarchy paths; if a path is missing, Find returns null and the
    /// access that follows throws. Setting instance here is what lets CreateUI's callers use
    /// instance right after Instantiate. Both layers and the title start hidden, so only the path
    /// chosen later by a Show or SetMsg call makes one visible.
    /// </summary>
    void Awake()
    {
        instance = this;

        DlgFadeInOut = gameObject.GetComponent<UIFadeInOut>();
        BackButtonChecker = gameObject.GetComponent<AS_BackButtonClass>();

        SingleLayer = transform.Find("Single").gameObject;
        MultiLayer = transform.Find("Multi").gameObject;

        ScrollAreaClass = MultiLayer.transform.Find("ScrollableArea").GetComponent<tk2dUIScrollableArea>();

        DummyFrame = MultiLayer.transform.Find("ScrollableArea/Content/Dummy").gameObject;

        ResourceMulti = MultiLayer.transform.Find("ScrollableArea/Content/DummyResource").gameObject;
        TextMeshCountSingle = SingleLayer.transform.Find("Dummy/Count").GetComponent<tk2dTextMesh>();
        ResourceSingle = SingleLayer.transform.Find("DummyResource").gameObject;
        TextMesshTitle = SingleLayer.transform.Find("Title").GetComponent<TextMesh>();
        TextMesshTitle.gameObject.SetActive(false);
        SingleLayer.SetActive(false);
        MultiLayer.SetActive(false);

        Loading = false;
    }

    /// <summary>
    /// Checks the back button every frame and closes the dialog the same way the OK button does.
    /// </summary>
    void LateUpdate()
    {
        if (BackButtonChecker.IsBackButtonClick(true) == true)
        {
            OKButtonClick();
        }
    }

    /// <summary>
    /// Clears the static reference so a later Show builds a new dialog instead of reaching a
    /// destroyed one.
    /// </summary>
    void OnDestroy()
    {
        instance = null;
    }

    public static AS_PresentDialogClass instance = null;

    /// <summary>
    /// Does nothing when a dialog already exists. The clone is parented under the scene object
    /// "Anchor (MiddleCenter)" and keeps the prefab's local position. It is left inactive, and
    /// callers read instance right afterwards without checking it again, so they depend on Awake
    /// having run during Instantiate.
    /// </summary>
    public static void CreateUI()
    {
        if (instance == null)
        {
            var Prefab = Resources.Load("UIPrefabs/PresentDialog", typeof(GameObject)) as GameObject;
            var go = Instantiate(Prefab) as GameObject;

            go.transform.parent = GameObject.Find("Anchor (MiddleCenter)").transform;
            go.transform.localPosition = Prefab.transform.localPosition;

            go.SetActive(false);
        }
    }

    public static void DestroyUI()
    {
        if (instance != null)
        {
            Destroy(instance.gameObject);
            instance = null;
        }
    }

    /// <summary>
    /// Fills the Single layer for one reward by switching on one ResourceSingle child and writing
    /// the count label. For types 1, 2, 3, 6, 7 and 8, number is the amount shown; for 4, 5 and 9
    /// it is an ID and count is the amount, so type 5 with count 3 shows "x 3". An unknown type
    /// switches nothing on and leaves the label as it was.
    /// </summary>
    void SetDeital(int type, int number, int count)
    {
        GameObject obj = null;

        switch (type)
        {
            case 1:
                obj = ResourceSingle.transform.Find("Point").gameObject;
                obj.SetActive(true);
                obj.GetComponent<tk2dSprite>().SetSprite("Coin_big");
                // A number of 500 is shown as "500 G".
                TextMeshCountSingle.text = number + " G";
                break;
            case 2:
                obj = ResourceSingle.transform.Find("Point").gameObject;
                obj.SetActive(true);
                obj.GetComponent<tk2dSprite>().SetSprite("friendpoint_big");
                ResourceSingle.transform.Find("Point/Name").gameObject.SetActive(true);
                TextMeshCountSingle.text = number + " Pt";
                break;
            case 3:
                ResourceSingle.transform.Find("MagicStone").gameObject.SetActive(true);
                TextMeshCountSingle.text = "x " + number;
                break;
            case 4:
                ResourceSingle.transform.Find("Icon").gameObject.SetActive(true);
                // The icon is filled in later; LoadIcon sets the element, name and texture once
                // the asset is ready.
                StartCoroutine(LoadIcon(ResourceSingle.transform.Find("Icon").gameObject, number));
                TextMeshCountSingle.text = "x " + count;
                break;
            case 5:
                obj = ResourceSingle.transform.Find("Item").gameObject;
                obj.SetActive(true);

                var item = AS_ItemDataDefine.GetInstance().Find(number);
                // The item name's string ID is the item ID plus 100000, and the sprite name pads
                // icon to four digits, so icon 7 gives "Icon0007".
                obj.transform.Find("Name").GetComponent<TextMesh>().text = ST.s(100000 + item.ID);
                obj.GetComponent<tk2dSprite>().SetSprite(string.Format("Icon{0:D4}", item.icon));
                TextMeshCountSingle.text = "x " + count;
                break;
            case 6:
                obj = ResourceSingle.transform.Find("Ticket").gameObject;
                obj.SetActive(true);

                obj.GetComponent<tk2dSprite>().SetSprite("ticket");
                var sprite1 = obj.transform.Find("Name").GetComponent<tk2dSprite>();
                // Colour components are divided by 256, so 238 gives about 0.93.
                sprite1.color = new Color(238 / 256f, 237 / 256f, 34 / 256f);
                sprite1.SetSprite("text_ticket");

                TextMeshCountSingle.text = "x " + number;
                break;
            case 7:
                obj = ResourceSingle.transform.Find("Ticket").gameObject;
                obj.SetActive(true);

                obj.GetComponent<tk2dSprite>().SetSprite("staminafruit");
                var sprite2 = obj.transform.Find("Name").GetComponent<tk2dSprite>();
                sprite2.color = new Color(251 / 256f, 112 / 256f, 109 / 256f);
                sprite2.SetSprite("text_staminafruit");

                TextMeshCountSingle.text = "x " + number;
                break;
            case 8:
                obj = ResourceSingle.transform.Find("Ticket").gameObject;
                obj.SetActive(true);

                obj.GetComponent<tk2dSprite>().SetSprite("continueitem");
                var sprite3 = obj.transform.Find("Name").GetComponent<tk2dSprite>();
                sprite3.color = new Color(118 / 256f, 210 / 256f, 1.0f);
                sprite3.SetSprite("text_continueitem");

                TextMeshCountSingle.text = "x " + number;
                break;
            case 9:
                obj = ResourceSingle.transform.Find("TicketEx").gameObject;
                obj.SetActive(true);

                // The ticket name's string ID is 1900000 plus the ticket ID, so ID 5 reads string
                // 1900005; LoadTicket supplies the texture.
                obj.transform.Find("Name").GetComponent<TextMesh>().text = ST.s(1900000 + number);
                StartCoroutine(LoadTicket(obj.transform.Find("Icon").GetComponent<MeshRenderer>(), number));

                TextMeshCountSingle.text = "x " + count;
                break;
            default:
                obj = null;
                break;
        }
    }

    /// <summary>
    /// Appends one Multi-layer row by cloning DummyFrame beside it with the same local position and
    /// scale, so every new row overlaps the template until SetData spreads the rows by index. The
    /// row is added to PresentList before the switch, so an unknown type still leaves an empty row
    /// that takes part in the layout. Amounts and IDs follow the same rules as SetDeital.
    /// </summary>
    void AddDeital(int type, int number, int count)
    {
        GameObject AddObj = (GameObject)Instantiate(DummyFrame);
        AddObj.transform.parent = DummyFrame.transform.parent;
        AddObj.transform.localPosition = DummyFrame.transform.localPosition;
        AddObj.transform.localScale = DummyFrame.transform.localScale;
        AddObj.SetActive(true);

        // This is the row's own Count label, not the one on the Single layer.
        tk2dTextMesh TextMesh = AddObj.transform.Find("Count").GetComponent<tk2dTextMesh>();

        PresentList.Add(AddObj);

        switch (type)
        {
            case 1:
                GameObject ObjPoint = CreadResource(AddObj.transform, "Point");
                ObjPoint.GetComponent<tk2dSprite>().SetSprite("Coin_big");
                TextMesh.text = number + " G";
                break;
            case 2:
                GameObject ObjfriendPoint = CreadResource(AddObj.transform, "Point");
                ObjfriendPoint.GetComponent<tk2dSprite>().SetSprite("friendpoint_big");
                ObjfriendPoint.transform.Find("Name").gameObject.SetActive(true);
                TextMesh.text = number + " Pt";
                break;
            case 3:
                GameObject ObjMagicStone = CreadResource(AddObj.transform, "MagicStone");
                TextMesh.text = "x " + number;
                break;
            case 4:
                // Each character row starts its own LoadIcon, so several icons can load at the
                // same time.
                GameObject ObjIcon = CreadResource(AddObj.transform, "Icon");
                StartCoroutine(LoadIcon(ObjIcon, number));
                TextMesh.text = "x " + count;
                break;
            case 5:
                GameObject ObjItem = CreadResource(AddObj.transform, "Item");
                var item = AS_ItemDataDefine.GetInstance().Find(number);
                ObjItem.transform.Find("Name").GetComponent<UnityEngine.TextMesh>().text = ST.s(100000 + item.ID);
                ObjItem.GetComponent<tk2dSprite>().SetSprite(string.Format("Icon{0:D4}", item.icon));
                TextMesh.text = "x " + count;
                break;
            case 6:
                GameObject ObjTicket = CreadResource(AddObj.transform, "Ticket");

                ObjTicket.GetComponent<tk2dSprite>().SetSprite("ticket");
                var sprite1 = ObjTicket.transform.Find("Name").GetComponent<tk2dSprite>();
                sprite1.color = new Color(238 / 256f, 237 / 256f, 34 / 256f);
                sprite1.SetSprite("text_ticket");

                TextMesh.text = "x " + number;
                break;
            case 7:
                GameObject ObjFruit = CreadResource(AddObj.transform, "Ticket");

                ObjFruit.GetComponent<tk2dSprite>().SetSprite("staminafruit");
                var sprite2 = ObjFruit.transform.Find("Name").GetComponent<tk2dSprite>();
                sprite2.color = new Color(251 / 256f, 112 / 256f, 109 / 256f);
                sprite2.SetSprite("text_staminafruit");

                TextMesh.text = "x " + number;
                break;
            case 8:
                GameObject ObjCount = CreadResource(AddObj.transform, "Ticket");

                ObjCount.GetComponent<tk2dSprite>().SetSprite("continueitem");
                var sprite3 = ObjCount.transform.Find("Name").GetComponent<tk2dSprite>();
                sprite3.color = new Color(118 / 256f, 210 / 256f, 1.0f);
                sprite3.SetSprite("text_continueitem");

                TextMesh.text = "x " + number;
                break;
            case 9:
                var TicketEx = CreadResource(AddObj.transform, "TicketEx");

                TicketEx.transform.Find("Name").GetComponent<UnityEngine.TextMesh>().text = ST.s(1900000 + number);
                StartCoroutine(LoadTicket(TicketEx.transform.Find("Icon").GetComponent<MeshRenderer>(), number));

                TextMesh.text = "x " + count;
                break;
        }
    }

    /// <summary>
    /// Clones the ResourceMulti child with the given name into parent and copies the template's
    /// local position and scale, so the clone sits in the row as the template sits in its
    /// container. If no child has that name, Find returns null and the call throws.
    /// </summary>
    GameObject CreadResource(Transform parent, string name)
    {
        GameObject Resource = ResourceMulti.transform.Find(name).gameObject;
        GameObject AddObj = (GameObject)Instantiate(Resource);
        AddObj.transform.parent = parent;
        AddObj.transform.localPosition = Resource.transform.localPosition;
        AddObj.transform.localScale = Resource.transform.localScale;
        AddObj.SetActive(true);

        return AddObj;
    }

    /// <summary>
    /// Tears the dialog down completely instead of hiding it, so after DestroyUI the next Show goes
    /// through CreateUI again. Textures are dropped from the rows before the rows are destroyed,
    /// and UnloadUnusedAssets runs last so that assets no longer referenced can be released.
    /// </summary>
    public void OKButtonClick()
    {
        // 古い画像を解放.
        for (int i = 0; i < PresentList.Count; ++i)
        {
            // Only rows that have a child named Icon carrying a tk2dSpriteFromTexture get cleared;
            // the others are simply destroyed below.
            if (PresentList[i].transform.Find("Icon") != null)
            {
                tk2dSpriteFromTexture fromTex = PresentList[i].transform.Find("Icon").GetComponent<tk2dSpriteFromTexture>();
                if (fromTex != null)
                {
                    fromTex.Clear();
                    fromTex.texture = null;
                }
            }
        }

        for (int i = 0; i < PresentList.Count; i++)
        {
            Destroy(PresentList[i]);
        }
        PresentList.Clear();

        // Each Single-layer visual is switched off here because SetDeital only ever switches them
        // on.
        ResourceSingle.transform.Find("Icon").gameObject.SetActive(false);
        ResourceSingle.transform.Find("Item").gameObject.SetActive(false);
        ResourceSingle.transform.Find("MagicStone").gameObject.SetActive(false);
        ResourceSingle.transform.Find("Ticket").gameObject.SetActive(false);
        ResourceSingle.transform.Find("Point").gameObject.SetActive(false);
        ResourceSingle.transform.Find("TicketEx").gameObject.SetActive(false);

        SingleLayer.SetActive(false);
        MultiLayer.SetActive(false);

        gameObject.SetActive(false);

        FdPoint = false;

        DestroyUI();

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Creates the dialog when none exists, like the other static entry points. The title sits on
    /// the Single layer, so it is only seen while that layer is active.
    /// </summary>
    public static void SetMsg(string st)
    {
        if (instance == null)
        {
            CreateUI();
        }

        instance.TextMesshTitle.text = st;
        instance.TextMesshTitle.gameObject.SetActive(true);
    }

    /// <summary>
    /// Moves the dialog within its anchor's local space, creating the dialog first if needed.
    /// </summary>
    public static void SetPos(Vector3 pos)
    {
        if (instance == null)
        {
            CreateUI();
        }

        instance.transform.localPosition = pos;
    }

    /// <summary>
    /// Shows one login gift on the Single layer. SetData already starts a scale effect with 1.1,
    /// and this call starts one with 1.15 after it.
    /// </summary>
    public static void Show(AS_LoginGiftInfo data)
    {
        if (instance == null)
        {
            CreateUI();
        }

        instance.gameObject.SetActive(true);

        instance.SetData(data);
        instance.DlgFadeInOut.ScaleEffect(0.25f, 1.15f, 5, true);
    }

    /// <summary>
    /// Same as Show(AS_LoginGiftInfo), except the position is set first so the dialog opens at pos.
    /// </summary>
    public static void Show(AS_LoginGiftInfo data, Vector3 pos)
    {
        if (instance == null)
        {
            CreateUI();
        }

        instance.transform.localPosition = pos; 
        instance.gameObject.SetActive(true);

        instance.SetData(data);
        instance.DlgFadeInOut.ScaleEffect(0.25f, 1.15f, 5, true);
    }

    /// <summary>
    /// Destroys earlier rows so that only the Single layer content remains, then shows that layer
    /// with the one reward. The gift type is cast to the int code that SetDeital switches on.
    /// </summary>
    void SetData(AS_LoginGiftInfo data)
    {
        for (int i = 0; i < PresentList.Count; i++)
        {
            Destroy(PresentList[i]);
        }
        PresentList.Clear();


        instance.gameObject.SetActive(true);

        SingleLayer.SetActive(true);
        MultiLayer.SetActive(false);

        SetDeital((int)data.type, data.number, data.count);
        instance.DlgFadeInOut.ScaleEffect(0.25f, 1.1f, 5, true);
    }

    /// <summary>
    /// Shows several login gifts, one row each, on the Multi layer.
    /// </summary>
    public static void Show(AS_LoginGiftInfo[] data)
    {
        if (instance == null)
        {
            CreateUI();
        }

        instance.gameObject.SetActive(true);

        instance.SetData(data);
        instance.DlgFadeInOut.ScaleEffect(0.25f, 1.1f, 5, true);
    }

    public static void Show(AS_LoginGiftInfo[] data, Vector3 pos)
    {
        if (instance == null)
        {
            CreateUI();
        }

        instance.transform.localPosition = pos;
        instance.gameObject.SetActive(true);

        instance.SetData(data);
        instance.DlgFadeInOut.ScaleEffect(0.25f, 1.1f, 5, true);
    }

    /// <summary>
    /// For login gifts the Multi layer is enabled here and the rows are spaced downward like the
    /// other list views.
    /// </summary>
    void SetData(AS_LoginGiftInfo[] data)
    {
        for (int i = 0; i < PresentList.Count; i++)
        {
            Destroy(PresentList[i]);
        }
        PresentList.Clear();

        SingleLayer.SetActive(false);
        MultiLayer.SetActive(true);

        for (int i = 0; i < data.Length; i++)
        {
            AddDeital((int)data[i].type, data[i].number, data[i].count);
        }

        // Row i is placed at y = i * -0.12, so the third row (i = 2) sits at -0.24; x and z keep
        // the template's values.
        for (int i = 0; i < PresentList.Count; ++i)
        {
            var vec = PresentList[i].transform.localPosition;
            vec.y = i * -0.12f;
            PresentList[i].transform.localPosition = vec;
        }
        // Adds 0.05 of extra scroll length beyond the measured rows.
        ScrollAreaClass.ContentLength = ScrollAreaClass.MeasureContentLength() + 0.05f;
    }

    /// <summary>
    /// The layout for a single gift is chosen by SetData(AS_Gift) from how many reward fields it
    /// carries.
    /// </summary>
    public static void Show(AS_Gift data)
    {
        if (instance == null)
        {
            CreateUI();
        }

        instance.gameObject.SetActive(true);

        instance.SetData(data);
        instance.DlgFadeInOut.ScaleEffect(0.25f, 1.1f, 5, true);
    }

    /// <summary>
    /// Every positive field of every gift in the array becomes its own row.
    /// </summary>
    public static void Show(AS_Gift[] data)
    {
        if (instance == null)
        {
            CreateUI();
        }

        instance.gameObject.SetActive(true);

        instance.SetData(data);
        instance.DlgFadeInOut.ScaleEffect(0.25f, 1.1f, 5, true);
    }

    /// <summary>
    /// Same as the array version, for a list.
    /// </summary>
    public static void Show(List<AS_Gift> data)
    {
        if (instance == null)
        {
            CreateUI();
        }

        instance.gameObject.SetActive(true);

        instance.SetData(data);
        instance.DlgFadeInOut.ScaleEffect(0.25f, 1.1f, 5, true);
    }

    /// <summary>
    /// Same as Show(AS_Gift), with FdPoint set first.
    /// </summary>
    public static void ShowFdPoint(AS_Gift data)
    {
        if (instance == null)
        {
            CreateUI();
        }

        instance.FdPoint = true;
        instance.gameObject.SetActive(true);

        instance.SetData(data);
        instance.DlgFadeInOut.ScaleEffect(0.25f, 1.1f, 5, true);
    }

    /// <summary>
    /// Chooses the layout from GetCount: more than one positive field gives Multi-layer rows,
    /// otherwise the Single layer is used. For example, money 500 with itemID 3 gives a count of 2,
    /// so two rows appear, "500 G" at y 0 and the item at y -0.12. With a count of 0 the Single
    /// layer opens with nothing switched on.
    /// </summary>
    void SetData(AS_Gift data)
    {
        if (GetCount(data) > 1)
        {
            SingleLayer.SetActive(false);
            MultiLayer.SetActive(true);

            AddData(data);

            for (int i = 0; i < PresentList.Count; ++i)
            {
                var vec = PresentList[i].transform.localPosition;
                vec.y = i * -0.12f;
                PresentList[i].transform.localPosition = vec;
            }

            ScrollAreaClass.ContentLength = ScrollAreaClass.MeasureContentLength() + 0.05f;
        }
        else
        {
            SingleLayer.SetActive(true);
            MultiLayer.SetActive(false);

            // GetCount was 1 or 0 here, so at most one of these checks passes.
            if (data.money > 0)
            {
                SetDeital(1, data.money, 0);
            }

            if (data.friendPoint > 0)
            {
                SetDeital(2, data.friendPoint, 0);
            }

            if (data.magicStone > 0)
            {
                SetDeital(3, data.magicStone, 0);
            }

            if (data.charID > 0)
            {
                SetDeital(4, data.charID, data.charCount);
            }

            if (data.itemID > 0)
            {
                SetDeital(5, data.itemID, data.itemCount);
            }

            if (data.gachaTicket > 0)
            {
                SetDeital(6, data.gachaTicket, 0);
            }

            if (data.staminaTicket > 0)
            {
                SetDeital(7, data.staminaTicket, 0);
            }

            if (data.continueTicket > 0)
            {
                SetDeital(8, data.continueTicket, 0);
            }

            if (data.exTicketID > 0)
            {
                SetDeital(9, data.exTicketID, data.exTicketCount);
            }
        }
    }

    /// <summary>
    /// Each gift adds one row per positive field, in the order AddData checks them.
    /// </summary>
    void SetData(AS_Gift[] data)
    {
        SingleLayer.SetActive(false);
        MultiLayer.SetActive(true);

        for (int i = 0; i < data.Length; i++)
        {
            AddData(data[i]);
        }

        for (int i = 0; i < PresentList.Count; ++i)
        {
            var vec = PresentList[i].transform.localPosition;
            vec.y = i * -0.12f;
            PresentList[i].transform.localPosition = vec;
        }

        ScrollAreaClass.ContentLength = ScrollAreaClass.MeasureContentLength() + 0.05f;
    }

    void SetData(List<AS_Gift> data)
    {
        SingleLayer.SetActive(false);
        MultiLayer.SetActive(true);

        for (int i = 0; i < data.Count; i++)
        {
            AddData(data[i]);
        }

        for (int i = 0; i < PresentList.Count; ++i)
        {
            var vec = PresentList[i].transform.localPosition;
            vec.y = i * -0.12f;
            PresentList[i].transform.localPosition = vec;
        }

        ScrollAreaClass.ContentLength = ScrollAreaClass.MeasureContentLength() + 0.05f;
    }

    /// <summary>
    /// Adds a row for each positive field in a fixed order: money, friendPoint, magicStone, charID,
    /// itemID, gachaTicket, staminaTicket, continueTicket, exTicketID. That order is the row order
    /// on screen. For the ID fields, the matching count field supplies the amount.
    /// </summary>
    void AddData(AS_Gift data)
    {
        if (data.money > 0)
        {
            AddDeital(1, data.money, 0);
        }

        if (data.friendPoint > 0)
        {
            AddDeital(2, data.friendPoint, 0);
        }

        if (data.magicStone > 0)
        {
            AddDeital(3, data.magicStone, 0);
        }

        if (data.charID > 0)
        {
            AddDeital(4, data.charID, data.charCount);
        }

        if (data.itemID > 0)
        {
            AddDeital(5, data.itemID, data.itemCount);
        }

        if (data.gachaTicket > 0)
        {
            AddDeital(6, data.gachaTicket, 0);
        }

        if (data.staminaTicket > 0)
        {
            AddDeital(7, data.staminaTicket, 0);
        }

        if (data.continueTicket > 0)
        {
            AddDeital(8, data.continueTicket, 0);
        }

        if (data.exTicketID > 0)
        {
            AddDeital(9, data.exTicketID, data.exTicketCount);
        }
    }

    /// <summary>
    /// Uses the same tests as AddData, so the result equals the number of rows AddData would create
    /// for this gift.
    /// </summary>
    int GetCount(AS_Gift data)
    {
        int count = 0;

        if (data.money > 0)
        {
            count++;
        }

        if (data.friendPoint > 0)
        {
            count++;
        }

        if (data.magicStone > 0)
        {
            count++;
        }

        if (data.charID > 0)
        {
            count++;
        }

        if (data.itemID > 0)
        {
            count++;
        }

        if (data.gachaTicket > 0)
        {
            count++;
        }

        if (data.staminaTicket > 0)
        {
            count++;
        }

        if (data.continueTicket > 0)
        {
            count++;
        }

        if (data.exTicketID > 0)
        {
            count++;
        }

        return count;
    }

    /// <summary>
    /// Sets the element sprite and the name (string ID 600000 plus charID) at once, then polls
    /// every frame until the asset manager reports Loaded before applying the texture. charID must
    /// be a key of characterTable. The renderer stays off if no texture came back.
    /// </summary>
    IEnumerator LoadIcon(GameObject go, int charID)
    { 
        AS_CharacterDefine def = AS_CharacterTable.Instance.characterTable[charID];
        go.transform.Find("Element").GetComponent<tk2dSprite>().SetSprite( AS_Define.ParseElement(def.element1, def.spCard) );

        go.transform.Find("Name").GetComponent<TextMesh>().text = ST.s(600000+charID);

        var obj = AS_AssetsBundleManageClass.instance.LoadIcon(charID, false);
        while (obj.Loaded == false)
        {
            yield return null;
        }
        
        var MeshIcon = go.transform.Find("Icon").GetComponent<MeshRenderer>();

        MeshIcon.renderer.material.shader = Shader.Find( "Unlit/Transparent" );
        MeshIcon.renderer.material.mainTexture = obj.texture;
        MeshIcon.renderer.enabled = (obj.texture != null);
    }

    /// <summary>
    /// Loads a ticket texture from a local asset bundle file; id 12 reads persistentDataPath +
    /// "/Other/Ticket12.unity3d". The renderer stays hidden until the result is known and is
    /// enabled at the end only if a texture was assigned. On an error, the error is logged and the
    /// texture cleared.
    /// </summary>
    IEnumerator LoadTicket(MeshRenderer mesh, int id)
    {
        mesh.gameObject.SetActive(true);
        mesh.renderer.enabled = false;
        mesh.renderer.material.shader = Shader.Find("Unlit/Transparent");
        
        string url = "file://" + Application.persistentDataPath + "/Other/Ticket" + id + ".unity3d";

        // Waits for Unity's cache system to be ready before starting the WWW request.
        while (Caching.ready == false)
        {
            yield return null;
        }

        WWW wwwTicket = new WWW(url);

        yield return wwwTicket;

        if (string.IsNullOrEmpty(wwwTicket.error) == false)
        {
            AS_Log.Error("Error or time out : " + wwwTicket.error);
            mesh.renderer.material.mainTexture = null;
        }
        else
        {
            if (wwwTicket.assetBundle != null)
            {
                if (wwwTicket.assetBundle.mainAsset != null)
                {
                    mesh.renderer.material.mainTexture = (Texture2D)wwwTicket.assetBundle.mainAsset;
                }
                //強制ロードしてるんでアンロード
                wwwTicket.assetBundle.Unload(false);
            }
            
        }
        // Disposes of the request once the texture has been taken from it.
        wwwTicket.Dispose();
        wwwTicket = null;

        mesh.renderer.enabled = (mesh.renderer.material.mainTexture != null);
    }
}
