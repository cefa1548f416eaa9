/*
 * Builds an info menu whose buttons open legal, age, do-not-disturb and staff dialogs, and slides
 * it in and out. Awake picks the visible buttons from the localization setting, keeps them in
 * CommFadeInOut and stacks them vertically. Show starts a staggered slide-in of those buttons.
 * Hide acts as a back action: it first closes whichever sub-dialog is open, and otherwise slides
 * the buttons out, deactivates the layer and tells the main button bar. While the slide-out runs,
 * WaitHide blocks a second Hide from starting another slide-out and makes every button handler
 * return early.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_OtherInfoClas : MonoBehaviour
{
    public GameObject OtherInfoLayer;
    GameObject TitleLayer;
    bool WaitHide = false;
    public static AS_OtherInfoClas instance;
    List<UIFadeInOut> CommFadeInOut = new List<UIFadeInOut>();

    void Awake()
    {
        instance = this;
        TitleLayer = OtherInfoLayer.transform.Find("Title").gameObject;

        // Only Button5 is on by default, so any localization without a case below shows that
        // single button, and CommFadeInOut is never empty.
        bool[] MenuList = new bool[] { false, false, false, false, true, false };

        switch (AS_ProjectSetting.Instance.localization)
        {
            case AS_Localization.ENG:
                MenuList[0] = MenuList[1] = MenuList[2] = MenuList[3] = true;
                break;

            case AS_Localization.JP:
                MenuList[5] = true;
                break;
        }

        // Visible buttons are placed top-down in index order, so for ENG the five buttons land at
        // y = -550, -690, -830, -970 and -1110.
        Vector3 OrigPos = new Vector3(1100, -550, 0);
        for (int i = 0; i < MenuList.Length; i++)
        {
            UIFadeInOut Button = OtherInfoLayer.transform.Find("Button" + (i + 1)).GetComponent<UIFadeInOut>();
            Button.gameObject.SetActive(MenuList[i]);

            if (MenuList[i])
            {
                CommFadeInOut.Add(Button);
                Button.transform.localPosition = OrigPos;
                OrigPos.y -= 140; // 按鈕之間的高度差 140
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
            // The prefab is loaded and cloned only when no instance exists yet, and the clone
            // starts inactive.
            GameObject OtherInfoLayer = Resources.Load("UIPrefabs/OtherInfoLayer", typeof(GameObject)) as GameObject;
            GameObject NewObj = Instantiate(OtherInfoLayer) as GameObject;
            NewObj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
            // Setting parent keeps the world position, so the prefab's local offset is copied back
            // to place the clone correctly under the anchor.
            NewObj.transform.localPosition = OtherInfoLayer.transform.localPosition;
            NewObj.SetActive(false);
        }
    }

    public static void DestroyUI()
    {
        if (instance != null)
        {
            Destroy(instance.OtherInfoLayer);
            // Destroy is deferred, so instance is cleared here rather than waiting for OnDestroy.
            instance = null;
        }
    }

    public void Show()
    {
        AS_BackBarClass.Show(TitleLayer);
        OtherInfoLayer.SetActive(true);

        StartCoroutine(ShowEffect());
    }

    IEnumerator ShowEffect()
    {
        // Each button's move effect starts one tenth of a second after the previous one, which
        // gives the staggered entrance.
        for (int i = 0; i < CommFadeInOut.Count; i++)
        {
            if (!CommFadeInOut[i].gameObject.activeSelf) continue;

            CommFadeInOut[i].MoveEffect(1100, 0, UIFadeInOut.DefSpeed);
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void Hide()
    {
        // Only the first open dialog in this order is closed per call, and the menu itself stays
        // up until a later call finds none open.
        if (AS_RegulationClass.instance != null)
        {
            AS_RegulationClass.instance.CloseButton();
            return;
        }

        if (AS_ReportDialog2Class.instance != null)
        {
            AS_ReportDialog2Class.instance.Hide();
            return;
        }

        if (AS_StaffClass.instance != null)
        {
            AS_StaffClass.instance.ExitButton();
            return;
        }

        if (AS_AgeConfirmClass.instance != null)
        {
            AS_AgeConfirmClass.instance.Hide();
            return;
        }

        AS_BackBarClass.Hide();

        if (!WaitHide)
        {
            WaitHide = true;
            StartCoroutine(ShowHide());
        }
    }

    IEnumerator ShowHide()
    {
        for (int i = 0; i < CommFadeInOut.Count; i++)
        {
            if (!CommFadeInOut[i].gameObject.activeSelf) continue;

            CommFadeInOut[i].MoveEffect(0, -1100, UIFadeInOut.DefSpeed, false);
            yield return new WaitForSeconds(0.1f);
        }

        // The wait is on the last list entry, which is started last, so the layer is not
        // deactivated until the final slide-out has finished.
        do
        {
            yield return null;
        }
        while (!CommFadeInOut[CommFadeInOut.Count - 1].IsMoveEnd());

        TitleLayer.transform.parent = OtherInfoLayer.transform;
        TitleLayer.SetActive(false);
        WaitHide = false;
        OtherInfoLayer.SetActive(false);

        // The main button bar is notified only after the layer is fully hidden and WaitHide is
        // cleared.
        AS_MainButtonBarClass.instance.HideComplete();
    }

    public void Button1() // 服務規章
    {
        if (WaitHide) return;

        AS_RegulationClass.CreateUI();
        AS_RegulationClass.instance.ShowRegulation();
    }

    public void Button2() // 消費糾紛
    {
        if (WaitHide) return;

        AS_RegulationClass.CreateUI();
        AS_RegulationClass.instance.ShowRegulationShopping();
    }

    public void Button3() // 著作權公告
    {
        if (WaitHide) return;

        AS_RegulationClass.CreateUI();
        AS_RegulationClass.instance.ShowCopyright();
    }

    public void Button4() // 年齡確認
    {
        if (WaitHide) return;

        AS_AgeConfirmClass.CreateUI();
        AS_AgeConfirmClass.instance.ShowChooseAge();
    }

    public void Button5() // 系統勿擾
    {
        if (WaitHide) return;

        AS_ReportDialog2Class.CreateUI();
        AS_ReportDialog2Class.instance.Show();
    }

    public void Button6() // 遊戲人員
    {
        if (WaitHide) return;

        AS_StaffClass.CreateUI();
        AS_StaffClass.instance.Show();
    }
}
