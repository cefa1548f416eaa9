/*
 * Drives a drop-down sort menu: the title button toggles a scrollable list of up to 20 filter
 * buttons. Picking a button records its index in SelectFilter, closes the list, copies that
 * button's text sprite onto the title and then calls ReturnCallBack. Awake caches the scene
 * objects by path. Start hides the list and fits the scroll area's mask and collider to the
 * current UI height. Callers read the result through GetSelSortType, which maps the chosen index
 * through SortType.
 */
using System;
using UnityEngine;
/// <summary>
/// 排序用選單物件.
/// </summary>
public class AS_SortMenuClass : MonoBehaviour
{
    /// <summary>
    /// Called at the end of each filter pick, after SelectFilter and the title sprite are updated;
    /// when it is null, the pick is not reported.
    /// </summary>
    public Action ReturnCallBack;
    /// <summary>
    /// 排序選擇.
    /// </summary>
    public int SelectFilter = 0;
    
    /// <summary>
    /// 自機種類.
    /// </summary>
    public int[] SortType;

    //UI相關.
    private GameObject Menu;
    private tk2dSprite SpriteTitle;
    private tk2dSlicedSprite MenuBG;
    /// <summary>
    /// One slot per possible button. Awake fills the slots in order from Button00, so any slot past
    /// the first missing button stays null.
    /// </summary>
    private tk2dSprite[] SpriteText = new tk2dSprite[20];
    private GameObject scrollAreaObject;
    private tk2dUIScrollableArea scrollAreaClass;

    private void Awake()
    {
        Menu = transform.Find("Menu").gameObject;
        scrollAreaObject = Menu.transform.Find("ScrollableArea").gameObject;
        scrollAreaClass = scrollAreaObject.GetComponent<tk2dUIScrollableArea>();
        MenuBG = scrollAreaObject.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
        SpriteTitle = transform.Find("Title/Text").GetComponent<tk2dSprite>();
        for (int i = 0; i < SpriteText.Length; i++)
        {
            // Button names use two-digit zero padding, so i = 3 looks up
            // "Button03/ButtonGraphic/Text".
            Transform _t = scrollAreaClass.contentContainer.transform.Find("Button" + string.Format("{0:D2}", i) + "/ButtonGraphic/Text");
            if (_t != null)
            {
                SpriteText[i] = _t.GetComponent<tk2dSprite>();
            }
            else
            {
                // Stops at the first gap, so if Button05 is missing, Button06 and later are never
                // cached even when they exist.
                break;
            }
        }
    }

    private void Start()
    {
        Menu.SetActive(false);
        calcListLayerSize();
    }

    private void calcListLayerSize()
    {
        //mask高度修正.
        int _h = ScreenCmd.HightUI();
        Transform _tMask = scrollAreaObject.transform.Find("Masks/BottomMask");
        Vector3 _localPosition = _tMask.localPosition;
        // Moves the bottom mask with screen height. For _h = 1920, y = -1.3. For _h = 1620, y =
        // -1.3 - (300 * -0.3 / 300) = -1.0, so a shorter screen raises the mask.
        _localPosition.y = -1.3f - (1920 - _h) * -0.3f / 300f;
        _tMask.transform.localPosition = _localPosition;
        // The visible length equals the mask's distance below the origin, for example 1.3 at a
        // height of 1920.
        scrollAreaClass.VisibleAreaLength = Math.Abs(_localPosition.y);

        scrollAreaClass.ContentLength = scrollAreaClass.MeasureContentLength();
        BoxCollider _boxCollider = scrollAreaClass.GetComponent<BoxCollider>();
        _localPosition = _boxCollider.size;
        // The collider height is the smaller of content and visible length plus 0.025, so taps
        // register only over the list that is actually shown.
        _localPosition.y = (scrollAreaClass.ContentLength < scrollAreaClass.VisibleAreaLength ? scrollAreaClass.ContentLength : scrollAreaClass.VisibleAreaLength) + 0.025f;
        _boxCollider.size = _localPosition;
        _localPosition = _boxCollider.center;
        // The center sits half the height down because the list extends downward from the origin.
        _localPosition.y = _boxCollider.size.y * -0.5f;
        _boxCollider.center = _localPosition;
    }

    /// <summary>
    /// 選單背景按紐.
    /// </summary>
    public void BGButtonClick()
    {
        Menu.SetActive(false);
    }
    /// <summary>
    /// 標題按紐.
    /// </summary>
    public void TitleButtonClick()
    {
        Menu.SetActive(!Menu.activeSelf);
    }

    private void FilterButtonClick(int index)
    {
        SelectFilter = index;
        Menu.SetActive(false);

        // A pick whose label slot is null leaves the title sprite unchanged but still records the
        // index and fires the callback.
        if (SpriteText[index] != null)
        {
            // Copies by sprite definition name, so the title shows the same graphic as the chosen
            // button.
            SpriteTitle.SetSprite(SpriteText[index].GetCurrentSpriteDef().name);
        }

        if (ReturnCallBack != null)
        {
            ReturnCallBack();
        }
    }
    /// <summary>
    /// Parameterless wrappers, one for each position from 00 to 19, each forwarding its fixed index
    /// to FilterButtonClick.
    /// </summary>
    public void Filter00ButtonClick()
    {
        FilterButtonClick(0);
    }
    public void Filter01ButtonClick()
    {
        FilterButtonClick(1);
    }
    public void Filter02ButtonClick()
    {
        FilterButtonClick(2);
    }
    public void Filter03ButtonClick()
    {
        FilterButtonClick(3);
    }
    public void Filter04ButtonClick()
    {
        FilterButtonClick(4);
    }
    public void Filter05ButtonClick()
    {
        FilterButtonClick(5);
    }
    public void Filter06ButtonClick()
    {
        FilterButtonClick(6);
    }
    public void Filter07ButtonClick()
    {
        FilterButtonClick(7);
    }
    public void Filter08ButtonClick()
    {
        FilterButtonClick(8);
    }
    public void Filter09ButtonClick()
    {
        FilterButtonClick(9);
    }
    public void Filter10ButtonClick()
    {
        FilterButtonClick(10);
    }
    public void Filter11ButtonClick()
    {
        FilterButtonClick(11);
    }
    public void Filter12ButtonClick()
    {
        FilterButtonClick(12);
    }
    public void Filter13ButtonClick()
    {
        FilterButtonClick(13);
    }
    public void Filter14ButtonClick()
    {
        FilterButtonClick(14);
    }
    public void Filter15ButtonClick()
    {
        FilterButtonClick(15);
    }
    public void Filter16ButtonClick()
    {
        FilterButtonClick(16);
    }
    public void Filter17ButtonClick()
    {
        FilterButtonClick(17);
    }
    public void Filter18ButtonClick()
    {
        FilterButtonClick(18);
    }
    public void Filter19ButtonClick()
    {
        FilterButtonClick(19);
    }

    public int GetSelSortType()
    {
        // SortType must have an entry at SelectFilter. For example, a selection of 2 returns
        // SortType[2], and a shorter array throws.
        return SortType[SelectFilter];
    }
}
