/*
 * Drives the battle option panel, whose scrollbar sets AS_GlobalData.Instance.CharMoveSlotTime.
 * One instance is loaded from a prefab by CreateUI and placed under whichever camera anchor is
 * found; Show slides it in, and Hide slides it out and deactivates it. The battle menu creates it
 * next to the audio option layer and destroys it through DestroyUI. WaitFadeOut keeps the hide
 * coroutine from running twice.
 */
using UnityEngine;
using System.Collections;

//--------------------------------------------------------------
public class AS_BattleOptionClass : MonoBehaviour
{
	public GameObject CharMoveSlider;
	private bool WaitFadeOut = false;
	
	//--------------------------------------------------------------
	public static AS_BattleOptionClass instance = null;

	//--------------------------------------------------------------
	private void Awake()
	{
		// instance
		instance = this;

		// get opject
		CharMoveSlider = transform.Find("CharMoveScroll").gameObject;
		// Reverse of the mapping in CharMoveTime: a stored time of 0.5 puts the scrollbar at 0,
		// 0.8 puts it at 1, and 0.65 at 0.5.
		CharMoveSlider.GetComponent<tk2dUIScrollbar>().Value = (AS_GlobalData.Instance.CharMoveSlotTime - 0.5f ) / 0.3f;
		transform.Find("Text").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine( ST.sys(937), 18);
	}

	//--------------------------------------------------------------
	public static void CreateUI()
	{
		//--------------------------------------------------------------
		if ( instance == null )
		{
			GameObject targetRes = Resources.Load("UIPrefabs/BattleOptionLayer", typeof(GameObject)) as GameObject;
			GameObject cloneObj = Instantiate(targetRes) as GameObject;

			// set parent
			GameObject anchor;
			// The main UI camera anchor is preferred, with the plain camera anchor as fallback. If
			// neither exists, the clone stays at the scene root, and the prefab's local position
			// is applied either way.
			if ( ( anchor = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)") ) != null )
			{
				cloneObj.transform.parent = anchor.transform;
			}
			else if ( ( anchor = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)") ) != null )
			{
				cloneObj.transform.parent = anchor.transform;
			}
			cloneObj.transform.localPosition = targetRes.transform.localPosition;

			cloneObj.SetActive(false);
		}
	}

	//--------------------------------------------------------------
	public static void DestroyUI()
	{
		//--------------------------------------------------------------
		if ( instance != null )
		{
			Destroy(instance.gameObject);
			instance = null;
		}
	}

	//--------------------------------------------------------------
	public void Show( Vector3 pos )
	{
		//--------------------------------------------------------------
		this.transform.localPosition = pos;

		// The position is set before activation, so the slide effect starts at the target depth.
		Show();
	}
	public void Show()
	{
		//--------------------------------------------------------------
		this.gameObject.SetActive(true);
		// Slides in from -1100 to 0 each time, even if the panel is already visible.
		this.gameObject.GetComponent<UIFadeInOut>().MoveEffect(-1100.0f, 0.0f, UIFadeInOut.DefSpeed, true );
	}

	//--------------------------------------------------------------
	public void Hide()
	{
		//--------------------------------------------------------------
		if ( WaitFadeOut == true )
		{
			// A second call during the slide-out is ignored; the flag is cleared only after the
			// panel has stopped and been deactivated.
			return;
		}
		WaitFadeOut = true;

		StartCoroutine( HideEffect() );
	}

	//--------------------------------------------------------------
	private IEnumerator HideEffect()
	{
		//--------------------------------------------------------------
		UIFadeInOut fade = this.gameObject.GetComponent<UIFadeInOut>();

		// Slides out to +1100, the opposite side from where Show brings it in.
		fade.MoveEffect(0.0f, 1100.0f, UIFadeInOut.DefSpeed, true );
		do
		{
			yield return null;
		}
		while ( fade.IsMoveEnd() == false );

		WaitFadeOut = false;
		this.gameObject.SetActive(false);
	}

	//--------------------------------------------------------------
	public void CharMoveTime()
	{
		//--------------------------------------------------------------
		AS_GlobalData.Instance.CharMoveSlotTime = CharMoveSlider.GetComponent<tk2dUIScrollbar>().Value * 0.3f + 0.5f;
	}
}
