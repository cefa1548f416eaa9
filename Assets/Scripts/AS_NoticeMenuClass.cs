/*
 * Small menu panel that uses the same pattern as the notice panel: static instance, prefab
 * instantiated under a camera anchor, and destroy on close. The back key closes it. Show goes
 * straight to the notice panel. WebviewButton opens a web view with the URL from ST.sys and the
 * player's UID as a query parameter. Both buttons close the menu afterwards.
 */
using UnityEngine;

public class AS_NoticeMenuClass : MonoBehaviour
{
    public GameObject NoticMenuLayer;

    AS_BackButtonClass BackButtonChecker;
    public static AS_NoticeMenuClass instance;

    void Awake()
    {
        instance = this;
        BackButtonChecker = this.gameObject.GetComponent<AS_BackButtonClass>();
    }

    void Update()
    {
        if (BackButtonChecker.IsBackButtonClick(true))
        {
            CloseButton();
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
            GameObject prefab = Resources.Load("UIPrefabs/NoticeMenuLayer", typeof(GameObject)) as GameObject;
            GameObject newobject = (GameObject)Instantiate(prefab);
            GameObject anchor = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)");
            if (anchor == null)
            {
                anchor = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)");
            }
            newobject.transform.parent = anchor.transform;
            newobject.transform.localPosition = prefab.transform.localPosition;
            newobject.SetActive(false);
        }
    }

    public static void DestroyUI()
    {
        if (instance != null)
        {
            Destroy(instance.NoticMenuLayer);
            instance = null;
        }
    }

    public void Show()
    {
        NoticeButton();
    }

    public void CloseButton()
    {
        this.NoticMenuLayer.SetActive(false);
        DestroyUI();
    }

    public void WebviewButton()
    {
        string url = ST.sys(544);
        if (!string.IsNullOrEmpty(url))
        {
            AS_WebViewClass webview = AS_WebViewClass.CreateUI();
            webview.transform.localPosition = new Vector3(0.0f, 0.0f, -680.0f);
            // The player UID is added as an id query parameter. If the URL is empty, no web view
            // opens and the menu just closes.
            webview.Show(url + "?id=" + AS_GlobalData.Instance.playerData.UID);
        }
        CloseButton();
    }

    public void NoticeButton()
    {
        // Creates the notice panel if it does not exist yet, shows its full list, then closes this
        // menu.
        AS_NoticeMainClass.CreateUI();
        AS_NoticeMainClass.instance.Show();
        CloseButton();
    }
}
