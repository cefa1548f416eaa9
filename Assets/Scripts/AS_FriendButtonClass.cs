/*
 * Fills one friend-list entry from AS_FriendData and handles its input. SetInfo sets the level,
 * element, name and rank, then shows either battle-helper markers (friend state and a point badge)
 * or a last-online time. It also prepares the rare star sprite, starts the StartEffect blink loop,
 * and loads the leader icon either at once or through coLoadIcon once its bundle finishes.
 * Pressing the icon starts a hold timer that Update advances; holding past 0.5 s opens the
 * character status view. A shorter click sends the entry to AS_AssistsClass or AS_FriendsClass on
 * the main object, depending on battle mode.
 */
using System;
using System.Collections;
using UnityEngine;

public class AS_FriendButtonClass : MonoBehaviour
{
	private bool isHold;

	private float HoldTime;

	private float HoldTimeMAX = 0.5f;

	public AS_FriendData FriendData;

	public int UID;

	private bool IsFriend;

	private bool IsBattle;

	private GameObject MainObject;

	private void OnDestroy()
	{
	}

	private void Update()
	{
		if (this.isHold)
		{
			// Each frame adds at most 0.06 s, so one long stall cannot cross the threshold at
			// once. A 0.2 s frame, for example, adds only 0.06.
			this.HoldTime += ((Time.deltaTime >= 0.06f) ? 0.06f : Time.deltaTime);
			if (this.HoldTime > this.HoldTimeMAX)
			{
				// isHold is cleared so the status view opens only once per press.
				this.isHold = false;
				AS_CharStatusClass.Show(this.FriendData.leaderChar);
			}
		}
	}

	public void SetInfo(AS_FriendData fdData, bool friend, bool battle, int point, GameObject mainObject)
	{
		Transform graphic = base.transform.Find("ButtonGraphic");
		tk2dTextMesh levelText = graphic.Find("Level").GetComponent<tk2dTextMesh>();
		GameObject starObject = graphic.Find("Star").gameObject;
		TextMesh timeText = graphic.Find("Time").GetComponent<TextMesh>();
		this.IsBattle = battle;
		this.IsFriend = friend;
		this.FriendData = fdData;
		this.UID = fdData.UID;
		this.MainObject = mainObject;
		AS_CharacterDefine charDefine = AS_CharacterTable.Instance.characterTable[fdData.leaderChar.ID];
		// A level at or above the character's maxLevel shows a red "MAX" instead of the number.
		if (fdData.leaderChar.level < charDefine.maxLevel)
		{
			levelText.text = fdData.leaderChar.level.ToString();
			levelText.color = new Color(1f, 1f, 1f, 1f);
		}
		else
		{
			levelText.text = "MAX";
			levelText.color = new Color(1f, 0.25f, 0.25f, 1f);
		}
		graphic.Find("BasicButton/ButtonGraphic/Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(charDefine.element1, charDefine.spCard));
		Transform idTransform = graphic.Find("ID");
		// The ID, state and point children are each looked up with a null check, so a layout
		// without them is simply skipped.
		if (idTransform != null)
		{
			idTransform.GetComponent<tk2dTextMesh>().text = fdData.UID.ToString();
		}
		graphic.Find("Name").GetComponent<TextMesh>().text = fdData.playerName;
		graphic.Find("Rank").GetComponent<tk2dTextMesh>().text = fdData.playerRank.ToString();
		if (battle)
		{
			timeText.gameObject.SetActive(false);
			starObject.SetActive(false);
			Transform stateFTransform = graphic.Find("StateF");
			if (stateFTransform != null)
			{
				stateFTransform.gameObject.SetActive(friend);
			}
			Transform stateTTransform = graphic.Find("StateT");
			if (stateTTransform != null)
			{
				stateTTransform.gameObject.SetActive(!friend);
			}
			// At most one point badge is shown. A non-friend shows 5, 10 or 15, and a friend shows
			// 15f, 30f or 45f; a friend with point 30 shows only Point30f. Any other value shows
			// no badge.
			Transform point5Transform = graphic.Find("Point5");
			if (point5Transform != null)
			{
				point5Transform.gameObject.SetActive(!friend && point == 5);
			}
			Transform point10Transform = graphic.Find("Point10");
			if (point10Transform != null)
			{
				point10Transform.gameObject.SetActive(!friend && point == 10);
			}
			Transform point15Transform = graphic.Find("Point15");
			if (point15Transform != null)
			{
				point15Transform.gameObject.SetActive(!friend && point == 15);
			}
			Transform point15fTransform = graphic.Find("Point15f");
			if (point15fTransform != null)
			{
				point15fTransform.gameObject.SetActive(friend && point == 15);
			}
			Transform point30fTransform = graphic.Find("Point30f");
			if (point30fTransform != null)
			{
				point30fTransform.gameObject.SetActive(friend && point == 30);
			}
			Transform point45fTransform = graphic.Find("Point45f");
			if (point45fTransform != null)
			{
				point45fTransform.gameObject.SetActive(friend && point == 45);
			}
		}
		else
		{
			timeText.gameObject.SetActive(true);
			// onlineTimeDiff is taken as seconds and shown in its largest whole unit. For example,
			// 90000 s shows 1 day and 3000 s shows 50 minutes. Under 60 s the text is hidden.
			TimeSpan onlineTime = new TimeSpan(0, 0, fdData.onlineTimeDiff);
			if ((int)onlineTime.TotalDays > 0)
			{
				timeText.text = (int)onlineTime.TotalDays + ST.sys(3);
			}
			else if ((int)onlineTime.TotalHours > 0)
			{
				timeText.text = (int)onlineTime.TotalHours + ST.sys(4);
			}
			else if ((int)onlineTime.TotalMinutes > 0)
			{
				timeText.text = (int)onlineTime.TotalMinutes + ST.sys(5);
			}
			else
			{
				timeText.gameObject.SetActive(false);
			}
			starObject.SetActive(false);
		}
		Transform rareTransform = graphic.Find("RareStar");
		if (rareTransform != null)
		{
			// The array is indexed by charDefine.rare, so rarities 0 to 7 map to a sprite; rare 4,
			// for example, gives star03.
			string[] starSprites = new string[]
			{
				"Filter_icon_star01",
				"Filter_icon_star01",
				"Filter_icon_star01",
				"Filter_icon_star02",
				"Filter_icon_star03",
				"Filter_icon_star04",
				"Filter_icon_star04",
				"Filter_icon_star04"
			};
			rareTransform.GetComponent<tk2dSprite>().SetSprite(starSprites[charDefine.rare]);
			// The star starts hidden here, and StartEffect reveals it later.
			rareTransform.gameObject.SetActive(false);
		}
		rareTransform = graphic.Find("Rare");
		if (rareTransform != null)
		{
			rareTransform.gameObject.SetActive(false);
			rareTransform.GetComponent<tk2dTextMesh>().text = charDefine.rare.ToString();
			// The blink effect starts only when a Rare child exists. StartEffect also looks up
			// RareStar, Level and Lv.
			base.StartCoroutine(this.StartEffect());
		}
		MeshRenderer iconRenderer = graphic.Find("BasicButton/ButtonGraphic/Icon").GetComponent<MeshRenderer>();
		iconRenderer.renderer.material.shader = Shader.Find("Unlit/Transparent");
		iconRenderer.renderer.enabled = false;
		// Stops a coLoadIcon left over from an earlier SetInfo, so a reused button cannot later
		// receive an older icon. Stopping by name works because the coroutine is started by name.
		base.StopCoroutine("coLoadIcon");
		AssetsBundleObj iconObj = AS_AssetsBundleManageClass.instance.LoadIcon(this.FriendData.leaderChar.ID, false);
		// A texture that is already loaded is applied at once; otherwise coLoadIcon waits for the
		// bundle to finish.
		if (iconObj.texture != null)
		{
			iconRenderer.renderer.material.mainTexture = iconObj.texture;
			iconRenderer.renderer.enabled = (iconObj.texture != null);
		}
		else
		{
			base.StartCoroutine("coLoadIcon", iconObj);
		}
	}

	private IEnumerator coLoadIcon(AssetsBundleObj obj)
	{
		while (!obj.Loaded)
		{
			yield return null;
		}
		Transform tf = base.transform.Find("ButtonGraphic");
		MeshRenderer MeshIcon = tf.Find("BasicButton/ButtonGraphic/Icon").GetComponent<MeshRenderer>();
		MeshIcon.renderer.material.mainTexture = obj.texture;
		MeshIcon.renderer.enabled = (obj.texture != null);
		yield break;
	}

	private IEnumerator StartEffect()
	{
		Transform tf = base.transform.Find("ButtonGraphic");
		tk2dTextMesh rare = tf.Find("Rare").GetComponent<tk2dTextMesh>();
		tk2dSprite rareSt = tf.Find("RareStar").GetComponent<tk2dSprite>();
		tk2dTextMesh Level = tf.Find("Level").GetComponent<tk2dTextMesh>();
		tk2dTextMesh LevelSt = tf.Find("Lv.").GetComponent<tk2dTextMesh>();
		// All four texts start fully transparent.
		Color color = rare.color;
		color.a = 0f;
		rare.color = color;
		color = rareSt.color;
		color.a = 0f;
		rareSt.color = color;
		color = Level.color;
		color.a = 0f;
		Level.color = color;
		color = LevelSt.color;
		color.a = 0f;
		LevelSt.color = color;
		// The fade rate is in alpha per second: 3 means one fade takes about a third of a second.
		float cl = 3f;
		float cr = 3f;
		int _c = 0;
		// This loop repeats for as long as the coroutine runs: the level fades in, holds 3 s and
		// fades out, then the rarity does the same with a 1.5 s hold.
		while (true)
		{
			_c = 0;
			// Each _c pass performs one fade and then flips the sign of cl, so two passes make one
			// fade-in followed by one fade-out. The inner loop runs while fading out and alpha is
			// above 0; the middle loop runs while fading in and alpha is below 1. Both test
			// LevelSt's alpha.
			do
			{
				do
				{
					do
					{
						color = Level.color;
						color.a += Time.deltaTime * cl;
						if (color.a < 0f)
						{
							color.a = 0f;
						}
						if (color.a > 1f)
						{
							color.a = 1f;
						}
						Level.color = color;
						color = LevelSt.color;
						color.a += Time.deltaTime * cl;
						if (color.a < 0f)
						{
							color.a = 0f;
						}
						if (color.a > 1f)
						{
							color.a = 1f;
						}
						LevelSt.color = color;
						yield return null;
					}
					while (cl < 0f && color.a > 0f);
				}
				while (cl > 0f && color.a < 1f);
				cl = -cl;
				if (cl < 0f)
				{
					// The wait happens only after a fade-in, when cl has just turned negative, so
					// the fully visible hold lasts 3 s.
					yield return new WaitForSeconds(3f);
				}
				_c++;
			}
			while (_c < 2);
			// These objects are activated here because SetInfo deactivated them.
			rare.gameObject.SetActive(true);
			rareSt.gameObject.SetActive(true);
			_c = 0;
			do
			{
				do
				{
					do
					{
						color = rare.color;
						color.a += Time.deltaTime * cr;
						if (color.a < 0f)
						{
							color.a = 0f;
						}
						if (color.a > 1f)
						{
							color.a = 1f;
						}
						rare.color = color;
						color = rareSt.color;
						color.a += Time.deltaTime * cr;
						if (color.a < 0f)
						{
							color.a = 0f;
						}
						if (color.a > 1f)
						{
							color.a = 1f;
						}
						rareSt.color = color;
						yield return null;
					}
					while (cr < 0f && color.a > 0f);
				}
				while (cr > 0f && color.a < 1f);
				cr = -cr;
				if (cr < 0f)
				{
					// The rarity stays fully visible for 1.5 s before fading out.
					yield return new WaitForSeconds(1.5f);
				}
				_c++;
			}
			while (_c < 2);
		}
	}

	public void ButtonClick()
	{
		if (this.IsBattle)
		{
			this.MainObject.GetComponent<AS_AssistsClass>().Select(this.FriendData, this.IsFriend);
		}
		else
		{
			this.MainObject.GetComponent<AS_FriendsClass>().Select(this.FriendData);
		}
	}

	public void IconButtonDown()
	{
		this.isHold = true;
		this.HoldTime = 0f;
	}

	public void IconButtonUp()
	{
		this.isHold = false;
		this.HoldTime = 0f;
	}

	public void IconButtonClick()
	{
		// A click counts only while the hold has not passed HoldTimeMAX. Past that point, Update
		// has already opened the status view.
		if (this.HoldTime <= this.HoldTimeMAX)
		{
			this.IconButtonUp();
			this.ButtonClick();
		}
	}
}
