/*
 * Shows one item slot in battle with an icon, name text, count and selection highlight. It slides
 * the slot up when selected and back down when reset. SetInfo fills or clears the slot. Select and
 * Reset toggle the highlight and run opposing coroutines started by name, so each can cancel the
 * other.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Holoville.HOTween.Plugins;

public class AS_BattleItemClass : MonoBehaviour
{

    public int itemID = 0;
    public int itemCount = 0;
    public AS_ItemDefine itemDefine = null;

    public GameObject base0;
    public GameObject base1;
    public GameObject icon;
    public GameObject shadow;
    public TextMesh textName;
    public tk2dTextMesh textCount;
    public GameObject selectEffect;
    private bool isSelected = false;

    /// <summary>
    /// These are the local y targets for the raised and lowered states. MOVE_SPEED is in units per
    /// second, so a full 12-unit rise takes 0.4 s.
    /// </summary>
    private readonly float UP_Y = 12.0f;    // 올라가는 높이값
    private readonly float DOWN_Y = 0f;     // 내려가는 높이값
    private readonly float MOVE_SPEED = 30f;

    
    public tk2dSpriteCollectionData itemSpriteCollection;
    // Use this for initialization
    void Start()
    {
        base1.SetActive(false);
        selectEffect.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// 아이템 위로 이동시키기
    /// </summary>
    public void Select()
    {
        // Repeated Select calls do nothing while the slot is selected. Reset has no such guard and
        // always restarts the downward move.
        if (!isSelected)
        {
            isSelected = true;
            base1.SetActive(true);
            selectEffect.SetActive(true);
            // 이전 코루틴 종료하기
            StopCoroutine("MoveDown");
            // 위로 올라가는 코루틴 콜 하기
            StartCoroutine("MoveUp");
        }
    }

    /// <summary>
    /// 아이템 아래로 이동시키기
    /// </summary>
    public void Reset()
    {
        isSelected = false;
        base1.SetActive(false);
        selectEffect.SetActive(false);
        // Starting and stopping by string name is what lets StopCoroutine cancel the opposite move
        // partway through.
        StopCoroutine("MoveUp");
        StartCoroutine("MoveDown");
    }


    /// <summary>
    /// 아이템 정보 설정
    /// </summary>
    /// <param name="_itemID"></param>
    public void SetInfo(int _itemID, int _count, AS_ItemDefine _itemDefine)
    {
        itemID = _itemID;
        // The count is set first, so its text updates even for an empty slot whose count is then
        // hidden.
        SetCount(_count);
        itemDefine = _itemDefine;
        // An itemID of 0 or a null define makes an empty slot: the name is cleared and the count,
        // icon and shadow are hidden.
        if (itemID != 0 && (AS_ItemDefine)_itemDefine != null)
        {
            // The name is what ST.s returns for 100000 plus the define's ID, so ID 12 passes
            // 100012.
            SetName(ST.s(100000 + _itemDefine.ID));
            textCount.gameObject.SetActive(true);
            icon.SetActive(true);
            shadow.SetActive(true);
            SetIcon(_itemDefine.icon);
        }
        else
        {
            textCount.gameObject.SetActive(false);
            SetName(string.Empty);
            icon.SetActive(false);
            shadow.SetActive(false);
        }
    }

    /// <summary>
    /// 아이템 이름 설정
    /// </summary>
    /// <param name="name"></param>
    public void SetName(string name)
    {
        textName.text = name;
    }

    /// <summary>
    /// 아이템 아이콘 설정
    /// </summary>
    /// <param name="iconID"></param>
    public void SetIcon(int iconID)
    {
        // Icon sprite names are "Icon" plus the id zero-padded to four digits, so 42 gives
        // "Icon0042".
        string iconStr = "Icon" + string.Format("{0:D4}", iconID);
        try
        {
            if (itemSpriteCollection != null)
            {
                icon.GetComponent<tk2dSprite>().SetSprite(itemSpriteCollection, iconStr);
            }
            else
            {
                // Without an assigned collection, the name is looked up in the sprite's current
                // collection.
                icon.GetComponent<tk2dSprite>().SetSprite(iconStr);
            }
        }
        catch (System.Exception e)
        {

            // Failures are logged and not rethrown, so a missing sprite does not stop SetInfo.
            AS_Log.Error("EXCEPTION: AS_BattleItemClass::SetIcon(" + iconID + ") : " + e.ToString());
        }

    }

    /// <summary>
    /// 숫자 설정
    /// </summary>
    /// <param name="_count"></param>
    public void SetCount(int _count)
    {
        itemCount = _count;
        textCount.text = "" + _count;
        // Commit applies the new text to the tk2d text mesh.
        textCount.Commit();
    }

    // Up 코루틴
    IEnumerator MoveUp()
    {
        while (true)
        {
            float moveDist = Time.deltaTime * MOVE_SPEED;
            // The step is applied to world y, but the stop test and the snap use local y, so the
            // slot ends exactly at UP_Y.
            this.gameObject.transform.position = new Vector3(this.gameObject.transform.position.x,
                this.gameObject.transform.position.y + moveDist,
                this.gameObject.transform.position.z);
            if (this.gameObject.transform.localPosition.y >= UP_Y)
            {
                this.gameObject.transform.localPosition = new Vector3(this.gameObject.transform.localPosition.x,
                    UP_Y,
                    this.gameObject.transform.localPosition.z);
                break;
            }
            yield return 0;
        }
    }

    // Down 코루틴
    IEnumerator MoveDown()
    {
        while (true)
        {
            float moveDist = Time.deltaTime * MOVE_SPEED;
            // Same pattern as MoveUp, moving down and snapping to DOWN_Y.
            this.gameObject.transform.position = new Vector3(this.gameObject.transform.position.x,
                this.gameObject.transform.position.y - moveDist,
                this.gameObject.transform.position.z);
            if (this.gameObject.transform.localPosition.y <= DOWN_Y)
            {
                this.gameObject.transform.localPosition = new Vector3(this.gameObject.transform.localPosition.x,
                    DOWN_Y,
                    this.gameObject.transform.localPosition.z);
                break;
            }
            yield return 0;

        }
    }
}
