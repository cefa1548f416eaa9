/*
 * Shows scrolling staff credits. CreateUI instantiates the prefab, kept hidden, under the main UI
 * anchor when no instance exists. Show builds one text object per line of the staff table and
 * places the list below the screen. Update then moves the list upward at Speed each frame and
 * calls ExitButton once the list passes PosEnd. Holding the skip button changes Speed, and
 * ExitButton hides the layer and destroys it through DestroyUI.
 */
using System;
using UnityEngine;

/// <summary>
/// 工作人員介面物件.
/// </summary>
public class AS_StaffClass : MonoBehaviour
{
    public GameObject StaffLayer;

    private Transform TextList;
    private GameObject DummyTitle, DummyName;
    private float PosEnd;

    public static AS_StaffClass instance;

    /// <summary>
    /// Scroll speed in local units per second. It starts at 100; holding skip sets 500, and
    /// releasing sets 150 rather than 100.
    /// </summary>
    float Speed = 100;

    private void Awake()
    {
        instance = this;
        TextList = StaffLayer.transform.Find("TextList").transform;
        DummyTitle = TextList.Find("TextT").gameObject;
        DummyName = TextList.Find("Text").gameObject;
    }

    private void Start()
    {
    }

    private void Update()
    {
        TextList.localPosition += new Vector3(0, Speed * Time.deltaTime, 0);
        if (TextList.localPosition.y > PosEnd)
        {
            ExitButton();
        }
    }

    void OnDestroy()
    {
        // Clearing the static reference lets a later CreateUI build a new layer.
        instance = null;
    }

    //建立Staff頁面.
    public static void CreateUI()
    {
        if (instance == null)
        {
            GameObject MainLayerObj = Resources.Load("UIPrefabs/StaffLayer", typeof(GameObject)) as GameObject;
            GameObject uiObj = Instantiate(MainLayerObj) as GameObject;
            uiObj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
            uiObj.transform.localPosition = MainLayerObj.transform.localPosition;

            //直到收到網路封包前，先暫時隱藏.
            uiObj.SetActive(false);
        }
    }

    public static void DestroyUI()
    {
        if (instance != null)
        {
            Destroy(instance.StaffLayer);
            instance = null;
        }
    }

    public void Show()
    {
        StaffLayer.SetActive(true);

        //Write the staff list.
        string[] keywords = AS_StaffTable.Instance.Stuff.Split(new char[] { '\n' });

        GameObject _go;
        Vector3 _pos = new Vector3(0, 0, 0);

        // An empty line adds a 60-unit gap, an '@' line uses the title template and steps 65, and
        // any other line uses the name template and steps 45. For "@Art", "A", "", "B", the
        // objects sit at y 0, -65 and -170, and _pos ends at -215.
        for (int i = 0; i < keywords.Length; ++i)
        {
            // Testing for empty first also keeps ToCharArray()[0] from running on an empty string.
            if (string.IsNullOrEmpty(keywords[i]))
            {
                _pos.y -= 60;
            }
            else if (keywords[i].ToCharArray()[0] == '@')
            {
                _go = (GameObject)Instantiate(DummyTitle);
                _go.SetActive(true);
                _go.transform.parent = DummyTitle.transform.parent;
                _go.transform.localPosition = _pos;
                // Removes every '@' in the line, not only the leading one.
                _go.GetComponent<TextMesh>().text = keywords[i].Replace("@", string.Empty);
                _pos.y -= 65;
            }
            else
            {
                _go = (GameObject)Instantiate(DummyName);
                _go.SetActive(true);
                _go.transform.parent = DummyName.transform.parent;
                _go.transform.localPosition = _pos;
                _go.GetComponent<TextMesh>().text = keywords[i].Replace("@", string.Empty);
                _pos.y -= 45;
            }
        }

        //mask高度修正.
        int _h = ScreenCmd.HightUI();
        // The list starts half a screen down, below the visible area.
        TextList.localPosition = new Vector3(0, _h * -0.5f, 0);
        // The end point is the start plus the list height plus a screen height plus 50. For _h =
        // 1920 and _pos.y = -215: -960 + 215 + 1920 + 50 = 1225.
        PosEnd = TextList.localPosition.y + Mathf.Abs(_pos.y) + _h + 50;
        // Keeps the skip button 100 units below the top edge whatever the screen height.
        StaffLayer.transform.Find("SkipButton").localPosition = new Vector3(-480, _h * 0.5f - 100, -1);
    }

    /// <summary>
    /// 跳過按鈕被按下.
    /// </summary>
    void SkipButtonDown()
    {
        Speed = 500;
    }

    /// <summary>
    /// 跳過按鈕放開.
    /// </summary>
    void SkipButtonUp()
    {
        Speed = 150;
    }

    /// <summary>
    /// 設為不顯示.
    /// </summary>
    public void ExitButton()
    {
        StaffLayer.SetActive(false);
        // DestroyUI destroys the StaffLayer object and clears instance, so CreateUI can build it
        // again.
        DestroyUI();
    }
}
