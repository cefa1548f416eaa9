/*
 * Runs the battle-result screen as one timed sequence. Show hides the stat lines and starts
 * startEffect, which counts up money and exp through UpdateNumber, then drains the next-rank exp
 * line and bar through InitRankUp and UpdateExp. After that it slides in item and partner icons,
 * opens reward dialogs, offers a friend request and shows any point-event result. It ends with
 * either a day-change dialog or the home button. displayState and stateTime are shared: the update
 * methods advance displayState, and each coroutine loop ends when the state changes. ReEnterGame
 * and dramaCallback clear spawned buttons, set nextScene and load the loading scene.
 */
using UnityEngine;
using System.Collections;

public class AS_BattleResultClass : MonoBehaviour {

	/// <summary>
	/// Length in seconds of each count-up animation; UpdateNumber and UpdateExp interpolate over
	/// stateTime / MAX_STATE_TIME.
	/// </summary>
	private const float MAX_STATE_TIME = 0.5f;
	private const float MAX_BOX_SHOW_TIME = 1.0f;
	/// <summary>
	/// Icons sit on a 5-column by 2-row grid, so a grid index is row * MAX_COLUMN + column and
	/// MAX_BOX equals MAX_COLUMN * MAX_ROW.
	/// </summary>
	private const int MAX_COLUMN = 5;
	private const int MAX_ROW = 2;
	private const int MAX_BOX = 10;

	public Camera uiCamera;

	public GameObject charIconPrefab;
	public GameObject itemIconPrefab;
	/// <summary>
	/// Found in Start as the child "CharIcon" and cloned once per shown partner in ShowCharGet,
	/// where each clone wraps a partner button plus its ClayDoll and OverLay children.
	/// </summary>
	GameObject CharIconDummy;
	/// <summary>
	/// Sized to at most MAX_BOX in ShowCharGet; startEffect walks it to run the overlay fades.
	/// </summary>
	GameObject[] CharIconEffect;
	/// <summary>
	/// Filled by ShowItemGet and read by HideItemGet using the same grid indices.
	/// </summary>
	GameObject[] ItemIconEffect;

	/// <summary>
	/// Holds up to MAX_BOX slots, so ShowCharGet shows at most ten new partners.
	/// </summary>
	AS_CharacterBoxButtonClass[] charButtonList = new AS_CharacterBoxButtonClass[MAX_BOX];
	/// <summary>
	/// Grid positions filled in Start and shared by the item and partner icon layouts.
	/// </summary>
	Vector2[] boxPos = new Vector2[MAX_BOX];

	public GameObject DialogLayer;
	UIFadeInOut DialogFadeInOut;
	System.Action dialogCallback;

	AudioSource audio;
	AudioClip audioResDigit;
	public GameObject HomeButton;

	public GameObject TitleIcon;
	public GameObject loadingUI;
	
	public TextMesh questName;
	public TextMesh questNameShadow;
	
	const int MAX_LINE = 4;
	/// <summary>
	/// Rows are indexed by the numeric value of displayState: money uses row 0, exp row 2 and the
	/// next-rank line row NEXT_EXP_LINE (3).
	/// </summary>
	public GameObject[] labelObject = new GameObject[MAX_LINE];
	public tk2dTextMesh[] numObject = new tk2dTextMesh[MAX_LINE];
	const int NEXT_EXP_LINE = 3;

	public GameObject nextExpBaseBar;
	public GameObject nextExpCoverBar;

	public GameObject rankUpObject;

	int fromNum;
	int toNum;
	/// <summary>
	/// Exp span of the rank held before the battle; it is the denominator of the cover bar's fill.
	/// </summary>
	int totalNextRankExp = 0;
	/// <summary>
	/// Time accumulated since the last digit tick, so a tick plays every DIGIT_SOUND_LENGTH seconds
	/// while a number counts up.
	/// </summary>
	float digitSoundTime;
	const float DIGIT_SOUND_LENGTH = 0.05f;

	enum DisplayState {
		DISPLAY_0_MONEY,

		/// <summary>
		/// The explicit 2 keeps this value equal to its row index in labelObject and numObject,
		/// which UpdateNumber indexes with (int)displayState.
		/// </summary>
		DISPLAY_2_EXP = 2,
		DISPLAY_3_NEXT_LV,
		DISPLAY_4_NEXT_LV_LOOP,
		DISPLAY_CHAR_GET,
		DISPLAY_ITEM_GET,
		DISPLAY_FIRST_REWARD,
		DISPLAY_ADD_FRIEND,
		DISPLAY_WAIT,
		DISPLAY_IDLE,
	};
	DisplayState displayState = DisplayState.DISPLAY_0_MONEY;

	/// <summary>
	/// Seconds spent in the current display step; startEffect adds Time.deltaTime each frame, and
	/// the update methods reset it to 0 when a step restarts or ends.
	/// </summary>
	float stateTime;
	bool isRankUp = false;
	bool isTouched;

	void OnDestroy () {
	}

	// Use this for initialization
	void Start () {
		if (DialogLayer != null) {
			DialogFadeInOut = DialogLayer.GetComponent<UIFadeInOut> ();
		}

		// Example: row 1, column 2 gives index 7, with x = -410 + 201.6 * 2 = -6.8 and y = -200 -
		// 190 = -390.
		int cnt = 0;
		for (int i = 0; i < MAX_ROW; ++i) {
			for (int j = 0; j < MAX_COLUMN; ++j) {
				boxPos [cnt].x = -410 + 201.6f * j;
				boxPos [cnt].y = -200 - 190 * i;

				++cnt;
			}
		}

		// The digit tick sound plays through the AudioSource on the object named "Main Camera", at
		// the stored BGM volume.
		audio = GameObject.Find("Main Camera").GetComponent<AudioSource>();
		audio.volume = AS_GlobalData.Instance.bgmVolume;
		TitleIcon = transform.Find("TitleBG").gameObject;
		TitleIcon.SetActive(false);
		CharIconDummy = transform.Find("CharIcon").gameObject;

		audioResDigit = Resources.Load("Sound/se_Count_digit") as AudioClip;
	}


	void UpdateNumber(int number) {
		// startEffect resets stateTime to 0 and then adds one frame's deltaTime before calling, so
		// exact equality marks the first frame of a count. That frame reveals the row and starts
		// it at "0".
		if (stateTime == Time.deltaTime) {
			fromNum = 0;
			toNum = number;
			labelObject[(int)displayState].SetActive(true);
			numObject[(int)displayState].renderer.enabled = true;
			numObject[(int)displayState].text = "0";
		}
		else if (stateTime >= MAX_STATE_TIME) {
			labelObject[(int)displayState].SetActive(true);
			numObject[(int)displayState].renderer.enabled = true;
			numObject[(int)displayState].text = "" + number;
			if (displayState == DisplayState.DISPLAY_0_MONEY) {
				displayState = DisplayState.DISPLAY_2_EXP;
			}
			else if (displayState == DisplayState.DISPLAY_2_EXP) {
				displayState = DisplayState.DISPLAY_3_NEXT_LV;
			}
			stateTime = 0;
		}
		else {
			// Example: number 300 at stateTime 0.25 shows (int)Lerp(0, 300, 0.5) = 150.
			int shownNumber = (int)Mathf.Lerp(fromNum, toNum, stateTime/MAX_STATE_TIME);
			numObject[(int)displayState].text = "" + shownNumber;
			digitSoundTime += Time.deltaTime;
			if (digitSoundTime >= DIGIT_SOUND_LENGTH) {
				digitSoundTime = 0;
				audio.PlayOneShot(audioResDigit);
			}
		}
	}

	/// <summary>
	/// Runs each frame of DISPLAY_4_NEXT_LV_LOOP, animating the remaining exp to the next rank from
	/// fromNum to toNum and scaling the cover bar to match.
	/// </summary>
	void UpdateExp () {
		if (stateTime >= MAX_STATE_TIME) {
			// RankUp is asked only once the animation has finished. When it returns true, the
			// label replays and the count restarts from the full span of the last rank down to the
			// exp still needed, while the state stays in the loop. When it returns false, the
			// final value is shown and the loop ends.
			if (AS_GlobalData.Instance.RankUp()) {
				numObject[NEXT_EXP_LINE].text = "0";
				rankUpObject.SetActive(false); // Start 都會圖會在 UI 隱藏時 Reset
				rankUpObject.SetActive(true);
				rankUpObject.GetComponent<AS_RankUpLabel>().Show();

				stateTime = 0;
				fromNum = AS_PlayerRankTable.Instance.GetNextRankExp(AS_GlobalData.Instance.lastPlayerRank);
				toNum = AS_GlobalData.Instance.GetNextRankExpNeed(AS_GlobalData.Instance.playerData.playerExp);
				
				if (toNum < 0) toNum = 0;
				numObject[NEXT_EXP_LINE].text = "" + toNum;
			}
			else {
				toNum = AS_GlobalData.Instance.GetNextRankExpNeed(AS_GlobalData.Instance.playerData.playerExp);
				if (toNum < 0) toNum = 0;
				numObject[NEXT_EXP_LINE].text = "" + toNum;
				
				if (totalNextRankExp > 0) {
					// The bar's x scale is the remaining exp over the rank span, capped at 1. For
					// example, 30 of 120 gives 0.25. A span of 0 or less fills the bar.
					float v = (toNum > totalNextRankExp) ? 1 : toNum * 1.0f / totalNextRankExp;
					nextExpCoverBar.transform.localScale = new Vector3(v, 1, 1);
				}
				else {
					nextExpCoverBar.transform.localScale = new Vector3(1, 1, 1);
				}
				
				displayState = DisplayState.DISPLAY_CHAR_GET;
			}
		}
		else {

			// Example: fromNum 80, toNum 20, stateTime 0.25 shows 50, and with a span of 120 the
			// bar scale is 50 / 120 ≈ 0.42.
			float exp = Mathf.Lerp((float)fromNum, (float)toNum, stateTime/MAX_STATE_TIME);
			int shownExp = (int)exp;
			numObject[NEXT_EXP_LINE].text = "" + shownExp;

			if (totalNextRankExp > 0) {
				float v = (exp > totalNextRankExp) ? 1 : exp / totalNextRankExp;
				nextExpCoverBar.transform.localScale = new Vector3(v, 1, 1);
			}
			else {
				nextExpCoverBar.transform.localScale = new Vector3(1, 1, 1);
			}
		}
	}

	/// <summary>
	/// Hides all four rows and the exp bars so that each row appears only when its count starts,
	/// then sets the quest title and starts the result sequence.
	/// </summary>
	public void Show() {
		displayState = DisplayState.DISPLAY_0_MONEY;
		stateTime = 0;
		for (int i = 0; i < MAX_LINE; ++i) {
			labelObject[i].SetActive(false);
			numObject[i].renderer.enabled = false;
		}

		nextExpBaseBar.SetActive(false);
		nextExpCoverBar.SetActive(false);

		TextMesh l;
		l = questName;
		
		// The title is looked up in the string table at 500000 plus the quest ID, and the same
		// text goes to the shadow mesh.
		string questNameStr = ST.s(500000 + AS_QuestPrediction.Instance.ID);
		questNameShadow.text = questNameStr;
		l.text = questNameStr;
		

		StartCoroutine(startEffect());
	}

	IEnumerator startEffect(){
		// The yield comes before the time step so that the first UpdateNumber call sees stateTime
		// equal to exactly one deltaTime.
		do{
			yield return null;

			stateTime += Time.deltaTime;
			UpdateNumber(AS_GlobalData.Instance.addMoney);
		}while (displayState == DisplayState.DISPLAY_0_MONEY);
		
		do{
			yield return null;

			stateTime += Time.deltaTime;
			UpdateNumber(AS_GlobalData.Instance.addPlayerExp);
		}while(displayState == DisplayState.DISPLAY_2_EXP);
		
		// InitRankUp sets fromNum, toNum and the loop state. This loop calls UpdateExp before
		// adding time, so the first call sees stateTime 0.
		InitRankUp();
		do {
			UpdateExp();

			stateTime += Time.deltaTime;
			yield return null;
		}while(displayState == DisplayState.DISPLAY_4_NEXT_LV_LOOP);

		// 道具
		if (AS_GlobalData.Instance.newItemList.Count > 0) {
			displayState = DisplayState.DISPLAY_ITEM_GET;
			ShowItemGet();
			yield return new WaitForSeconds(1.5f);

			if (AS_GlobalData.Instance.newCharList.Count > 0) {
				HideItemGet();
				yield return new WaitForSeconds(1.5f);
			}
		}
		
		// 夥伴
		if (AS_GlobalData.Instance.newCharList.Count > 0) {
			ShowCharGet();
			yield return new WaitForSeconds(1.5f);

			// Fades each OverLay alpha from 0 to 1 over 0.7 s, starting the icons 0.06 s apart.
			for (int i = 0; i < CharIconEffect.Length; ++i) {
				UIEffectColor eff;
				eff = CharIconEffect[i].transform.Find("OverLay").GetComponent<UIEffectColor>();
				eff.LifeTime = 0.7f;
				eff.ColorStart.a = 0;
				eff.ColorEnd.a = 1;
				eff.ReStart();

				yield return new WaitForSeconds(0.06f);
			}

			// 效果結束
			UIEffectColor eff1;
			// Only the first icon's effect is awaited; it started earliest and all icons use the
			// same lifetime.
			eff1 = CharIconEffect[0].transform.Find("OverLay").GetComponent<UIEffectColor>();
			do {
				yield return null;
			} while (!eff1.IsEnd());

			// Hides each ClayDoll, then fades its overlay back out with the same stagger, leaving
			// the partner button parented under each wrapper.
			for (int i = 0; i < CharIconEffect.Length; ++i) {
				CharIconEffect[i].transform.Find("ClayDoll").gameObject.SetActive(false);

				UIEffectColor eff;
				eff = CharIconEffect[i].transform.Find("OverLay").GetComponent<UIEffectColor>();
				eff.LifeTime = 0.6f;
				eff.ColorStart.a = 1;
				eff.ColorEnd.a = 0;
				eff.ReStart();
				
				yield return new WaitForSeconds(0.06f);
			}

			yield return new WaitForSeconds(1.0f);
		}

		// 必勝報酬魔石
		if (AS_GlobalData.Instance.firstRewardMagicStone > 0) {
			if(AS_QuestPrediction.Instance.ID == 1000){
				AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase19");
			}
			displayState = DisplayState.DISPLAY_FIRST_REWARD;
			ShowFirstReward();
			// The dialog instance becomes null once it closes, so the sequence waits for the
			// player before the next reward.
			while (AS_PresentDialogClass.instance != null) {
				yield return null;
			}
			yield return new WaitForSeconds(0.2f);
		}

		if (AS_GlobalData.Instance.firstRewardExGachaTicketID > 0) {
			displayState = DisplayState.DISPLAY_FIRST_REWARD;
			ShowFirstRewardExTicket();
			while (AS_PresentDialogClass.instance != null) {
				yield return null;
			}
			yield return new WaitForSeconds(0.2f);
		}
		
		// 限定報酬梅鐘
		if (AS_GlobalData.Instance.questExGachaTicketAdded > 0) {
			displayState = DisplayState.DISPLAY_FIRST_REWARD;
			ShowExGachaTicketGet();
			while (AS_PresentDialogClass.instance != null) {
				yield return null;
			}
			yield return new WaitForSeconds(0.2f);
		}
		
		// 必勝報酬夥伴
		if (AS_GlobalData.Instance.firstRewardCharID > 0) {
			displayState = DisplayState.DISPLAY_FIRST_REWARD;
			ShowFirstRewardChar();
			while (AS_PresentDialogClass.instance != null) {
				yield return null;
			}
		}

		// Waits until the friend offer is accepted or declined and any request finishes.
		yield return StartCoroutine(RequestFriend());
		
		yield return new WaitForSeconds(0.2f);

		// 檢查是否有活動需要結算
		if (AS_PointEventTableClass.instance != null && 
		    AS_PointEventTableClass.instance.EventID > 0 &&
		    AS_GlobalData.Instance.PointEventGet > 0 ) {

			AS_PointEventResultClass.CreateUI();
			AS_PointEventResultClass.instance.Show();

			while (AS_PointEventResultClass.instance != null) {
				yield return null;
			}
		}
		
		// On a day change, a message dialog is shown with ReEnterGame as its callback; otherwise
		// the home button is enabled.
		if (AS_GlobalData.Instance.IsDayChanged()) {
			AS_MessageDialogClass.Show(ST.sys(918), null, ReEnterGame, true);
		}
		else {
			HomeButton.SetActive(true);
		}
	}

	/// <summary>
	/// Shows the next-rank row and bars, starting from the exp that was needed before the battle,
	/// clamped to 0. If CanRankUp holds, the target is 0 so the bar drains fully before UpdateExp
	/// calls RankUp. Otherwise the target is the exp still needed after the battle.
	/// </summary>
	void InitRankUp () {
		labelObject[NEXT_EXP_LINE].SetActive(true);
		numObject[NEXT_EXP_LINE].renderer.enabled = true;

		nextExpBaseBar.SetActive(true);
		nextExpCoverBar.SetActive(true);

		int lastRankNextExp = AS_GlobalData.Instance.GetNextRankExpNeed(AS_GlobalData.Instance.lastPlayerExp);
		if (lastRankNextExp < 0) lastRankNextExp = 0;
		numObject[NEXT_EXP_LINE].text = "" + lastRankNextExp;
		fromNum = lastRankNextExp;

		totalNextRankExp = AS_PlayerRankTable.Instance.GetNextRankExp(AS_GlobalData.Instance.lastPlayerRank);

		stateTime = 0;
		isRankUp = false;

		displayState = DisplayState.DISPLAY_4_NEXT_LV_LOOP;
		if (AS_GlobalData.Instance.CanRankUp()) {
			toNum = 0;
		}
		else {
			toNum = AS_GlobalData.Instance.GetNextRankExpNeed(AS_GlobalData.Instance.playerData.playerExp);
			if (toNum < 0) toNum = 0;
		}

		totalNextRankExp = AS_PlayerRankTable.Instance.GetNextRankExp(AS_GlobalData.Instance.lastPlayerRank);
	}

	void ClearScene () {
		DeleteCharButton ();
	}

	/// <summary>
	/// Destroys the spawned partner buttons and clears their slots, so a later call finds nothing
	/// to destroy.
	/// </summary>
	void DeleteCharButton() {
		for (int i = 0; i < MAX_BOX; ++i) {
			if (charButtonList[i] != null) {
				Destroy(charButtonList[i].gameObject);
				charButtonList[i] = null;
			}
		}
	}


	/// <summary>
	/// Slides the partner title in and builds one animated icon per new partner, up to MAX_BOX.
	/// </summary>
	void ShowCharGet() {
		TitleIcon.SetActive(true);
		TitleIcon.transform.Find("Title").gameObject.SetActive(true);
		TitleIcon.transform.Find("TitleItem").gameObject.SetActive(false);
		TitleIcon.GetComponent<UIFadeInOut>().MoveEffect(-800, -365, UIFadeInOut.DefSpeed, false);

		stateTime = 0;
		if(AS_GlobalData.Instance.newCharList.Count > 0) {
			AS_GlobalData.Instance.AddHimts(AS_Define.UI_HIMTS_CHAR);
			CharIconEffect = new GameObject[Mathf.Min(AS_GlobalData.Instance.newCharList.Count, MAX_BOX)];
		}

		int i=0;
		// Partners past the tenth are still passed to AddCharGain but get no icon.
		foreach (AS_EggDrop eggDrop in AS_GlobalData.Instance.newCharList) {
			if (i >= MAX_BOX) {
				AS_GlobalData.Instance.AddCharGain(eggDrop.eggID);
				continue;
			}
			int i1 = i / AS_BattleResultClass.MAX_COLUMN;
			int j = i % AS_BattleResultClass.MAX_COLUMN;

			GameObject g = (GameObject)Instantiate(charIconPrefab);
			charButtonList[i] = g.GetComponent<AS_CharacterBoxButtonClass>();
			
			AS_GlobalData.Instance.AddCharGain(eggDrop.eggID);
			charButtonList[i].SetInfo(eggDrop.UID, eggDrop.eggID, gameObject);
			g.name = "CharButton_" + i;

			CharIconEffect[i] = (GameObject)Instantiate(CharIconDummy);
			CharIconEffect[i].SetActive(true);
			CharIconEffect[i].transform.parent = gameObject.transform;
			g.transform.parent = CharIconEffect[i].transform;
			g.transform.localPosition = new Vector3();
			g.transform.localScale = new Vector3(1, 1, 1);

			MeshRenderer charIconOverLay = CharIconEffect[i].transform.Find("ClayDoll").GetComponent<MeshRenderer>();
			charIconOverLay.renderer.material.shader = Shader.Find("Unlit/Transparent");
			AS_CharacterDefine  itemData = (AS_CharacterDefine)AS_CharacterTable.Instance.characterTable[eggDrop.eggID];
			// The clay-doll texture is picked by the partner's rarity, appended to
			// "CharBox/Box_ClayDoll0".
			charIconOverLay.renderer.material.mainTexture = (Texture)Resources.Load("CharBox/Box_ClayDoll0"+itemData.rare, typeof(Texture));
			charIconOverLay.renderer.enabled = true;

			float x;
			// Tween duration grows with the column, from 0.5 s at column 0 to 0.9 s at column 4,
			// so icons on the right arrive later.
			x = 0.5f + j * 0.1f;
			
			// Each icon starts to the right of its slot by 600 + 100 * column, so column 2 starts
			// 800 units right.
			CharIconEffect[i].transform.localPosition = new Vector3(boxPos[i].x + 600 + j * 100, boxPos[i].y, -20);
			
			// The tween target is the transform's world position set to the slot's x and y,
			// keeping the icon's current world z.
			Vector3 pos = new Vector3(boxPos[i].x, boxPos[i].y, CharIconEffect[i].transform.position.z);

			Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
			
			parms.Prop("position", pos);
			parms.Ease(Holoville.HOTween.EaseType.EaseInSine);

			Holoville.HOTween.HOTween.To(CharIconEffect[i].transform, x, parms);
			++i;
		}
	}

	/// <summary>
	/// Tweens each shown item icon 1100 units left of its slot, using the same per-column durations
	/// as when it entered.
	/// </summary>
	void HideItemGet() {
		int index = 0;
		for (int i = 0; i < AS_BattleResultClass.MAX_ROW; ++i) {
			for (int j = 0; j < AS_BattleResultClass.MAX_COLUMN; ++j)
			{
				if (index >= AS_GlobalData.Instance.newItemList.Count) {
					return;
				}
				float x;
				x = 0.5f + j * 0.1f;
				
				Vector3 pos = new Vector3(boxPos[index].x - 1100, boxPos[index].y-50*i, ItemIconEffect[index].transform.position.z);
				
				Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
				
				parms.Prop("position", pos);
				parms.Ease(Holoville.HOTween.EaseType.EaseInSine);
				
				Holoville.HOTween.HOTween.To(ItemIconEffect[index].transform, x, parms);

				++index;
			}
		}

	}

	void ShowItemGet() {
		TitleIcon.SetActive(true);
		TitleIcon.transform.Find("Title").gameObject.SetActive(false);
		TitleIcon.transform.Find("TitleItem").gameObject.SetActive(true);
		TitleIcon.GetComponent<UIFadeInOut>().MoveEffect(-800, -365, UIFadeInOut.DefSpeed, false);

		// The array is sized to the full item count, but the grid loop fills at most MAX_BOX
		// entries.
		ItemIconEffect = new GameObject[AS_GlobalData.Instance.newItemList.Count];

		int index = 0;
		for (int i = 0; i < AS_BattleResultClass.MAX_ROW; ++i) {
			for (int j = 0; j < AS_BattleResultClass.MAX_COLUMN; ++j)
			{
				if (index >= AS_GlobalData.Instance.newItemList.Count) {
					return;
				}

				GameObject g = (GameObject)Instantiate(itemIconPrefab);
				ItemIconEffect[index] = g;

				g.SetActive(true);
				g.name = "ItemButton_" + index;
				g.transform.parent = gameObject.transform;

				AS_ItemDefine masterData = AS_ItemDataDefine.GetInstance().Find(AS_GlobalData.Instance.newItemList[index].itemID);
				// The sprite name is "Icon" plus the icon number padded to four digits; for
				// example, 37 gives "Icon0037".
				g.GetComponent<tk2dSprite>().SetSprite(string.Format("Icon{0:D4}",masterData.icon));

				int count = AS_GlobalData.Instance.newItemList[index].count;

				// A count of 1 leaves the label empty, so only stacks larger than 1 show a number.
				g.transform.Find("Count").GetComponent<tk2dTextMesh>().text = count > 1 ? count.ToString() : string.Empty;
				g.transform.Find("Name").GetComponent<TextMesh>().text = ST.s(100000 + (int)masterData.ID);
				g.transform.Find("Name").gameObject.SetActive(true);

				float x = 0.5f + j*0.1f;

				// Each row sits 50 units lower than its boxPos y, and the same offset is used in
				// the target and in HideItemGet.
				g.transform.localPosition = new Vector3(boxPos[index].x + 600 + j*100, boxPos[index].y - 50*i, -20);

				Vector3 pos = new Vector3(boxPos[index].x, boxPos[index].y-50*i, g.transform.position.z);
				
				Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
				
				parms.Prop("position", pos);
				parms.Ease(Holoville.HOTween.EaseType.EaseInSine);
				
				Holoville.HOTween.HOTween.To(g.transform, x, parms);
				++index;
			}
		}
	}

	/// <summary>
	/// Opens the present dialog for the first-clear magic stone at z -580. If string 1300903 is
	/// missing, TryGetValue leaves text null before SetMsg.
	/// </summary>
	void ShowFirstReward () {
		string text;

		AS_StringTable.Instance.stringMap.TryGetValue (1300903, out text);
		AS_Gift gift = new AS_Gift ();
		gift.magicStone = AS_GlobalData.Instance.firstRewardMagicStone;
		AS_PresentDialogClass.Show (gift);
		AS_PresentDialogClass.SetMsg (text);
		AS_PresentDialogClass.SetPos (new Vector3 (0, 0, -580));
	}

	void ShowFirstRewardExTicket () {
		string text;
		
		AS_StringTable.Instance.stringMap.TryGetValue (1300903, out text);
		AS_Gift gift = new AS_Gift ();
		gift.exTicketID = AS_GlobalData.Instance.firstRewardExGachaTicketID;
		gift.exTicketCount = AS_GlobalData.Instance.firstRewardExGachaTicketCount;
		AS_PresentDialogClass.Show (gift);
		AS_PresentDialogClass.SetMsg (text);
		AS_PresentDialogClass.SetPos (new Vector3 (0, 0, -580));
	}
	
	/// <summary>
	/// Uses message 1300902 rather than the first-clear text, with this quest's ticket ID and added
	/// count.
	/// </summary>
	void ShowExGachaTicketGet () {
		string text;
		
		AS_StringTable.Instance.stringMap.TryGetValue (1300902, out text);
		AS_Gift gift = new AS_Gift ();
		gift.exTicketID = AS_GlobalData.Instance.questExGachaTicketID;
		gift.exTicketCount = AS_GlobalData.Instance.questExGachaTicketAdded;
		AS_PresentDialogClass.Show (gift);
		AS_PresentDialogClass.SetMsg (text);
		AS_PresentDialogClass.SetPos (new Vector3 (0, 0, -580));
	}

	void ShowFirstRewardChar () {
		string text;
		
		AS_StringTable.Instance.stringMap.TryGetValue (1300903, out text);
		AS_Gift gift = new AS_Gift ();
		gift.charID = AS_GlobalData.Instance.firstRewardCharID;
		gift.charCount = 1;
		AS_PresentDialogClass.Show (gift);
		AS_PresentDialogClass.SetMsg (text);
        AS_PresentDialogClass.SetPos (new Vector3 (0, 0, -580));
	}

	/// <summary>
	/// Stores the callback for DialogOKButton, fills the three text lines and shows the layer with
	/// a scale effect.
	/// </summary>
	void ShowDialog(string msg1, string msg2, string msg3, System.Action _dialogCallback) {
		dialogCallback = _dialogCallback;
		DialogFadeInOut.ScaleEffect (0.1f, false);
		DialogLayer.transform.Find ("Text_1").GetComponent<TextMesh> ().text = msg1;
		DialogLayer.transform.Find ("Text_2").GetComponent<TextMesh> ().text = msg2;
		DialogLayer.transform.Find ("Text_3").GetComponent<TextMesh> ().text = msg3;
		DialogLayer.SetActive (true);
	}

	public void DialogOKButton () {
		DialogLayer.SetActive (false);
		if (dialogCallback != null) {
			dialogCallback ();
		}
	}

	/// <summary>
	/// Shows the loading UI, destroys partner buttons and loads the loading scene with NEXT_INGAME
	/// as the next scene.
	/// </summary>
	public void ReEnterGame() {
		loadingUI.SetActive(true);
		stateTime = 0;
		ClearScene();

		AS_GlobalData.Instance.nextScene = AS_NextScene.NEXT_INGAME;
		Application.LoadLevel("AS_LoadingScene");
	}
	
	/// <summary>
	/// On a first clear where a story string exists at 2000000 plus the selected quest, this spawns
	/// the Story prefab, hides this screen and plays the drama, which calls dramaCallback.
	/// Otherwise it records LastQuest as old and calls dramaCallback directly.
	/// </summary>
	public void BackHome() {
		// 故事
		if (AS_GlobalData.Instance.isFirstClear && !string.IsNullOrEmpty(ST.s(AS_GlobalData.Instance.SelectQuest+2000000))) {
			GameObject itemObj = (GameObject)Instantiate(Resources.Load("UIPrefabs/Story"));
			itemObj.name = "Story";
			itemObj.transform.parent = GameObject.Find("tk2dCamera/Anchor (MiddleCenter)").transform;
			itemObj.transform.localPosition = new Vector3(0, 0, -150);
			itemObj.SetActive(true);
			this.gameObject.SetActive(false);

			GameObject.Find ("DramaMain").GetComponent<AS_Drama> ().StartDrama (2000000, AS_GlobalData.Instance.SelectQuest, dramaCallback);
		} else {
			AS_GlobalData.Instance.AddOldQuest (AS_GlobalData.Instance.LastQuest);
			dramaCallback ();
		}
	}



	/// <summary>
	/// A set snapshot flag is cleared and sends the player back into the game; otherwise the
	/// loading scene is loaded with NEXT_HOME.
	/// </summary>
	public void dramaCallback() {
		if(AS_QuestPrediction.Instance.isSnapshot){
			AS_QuestPrediction.Instance.isSnapshot = false;
			ReEnterGame();
			return;
		}

		loadingUI.SetActive(true);
		stateTime = 0;
		ClearScene();
		AS_GlobalData.Instance.nextScene = AS_NextScene.NEXT_HOME;
		Application.LoadLevel("AS_LoadingScene");
	}


	/// <summary>
	/// Offers a friend request for the assist player only when one exists, is not already a friend
	/// and has a UID above 0. The wait ends when CanceRequestFriend or SendClientRequestFriend sets
	/// the state to DISPLAY_IDLE.
	/// </summary>
	IEnumerator RequestFriend() {
		if(AS_QuestPrediction.Instance.ID == 1000){
			AS_Statistics.SendEvent(AS_StatisticsType.APSALAR, "tutorialphase20");
		}

		yield return new WaitForSeconds(0.2f);

		if (AS_GlobalData.Instance.curAssist != null && 
		    !AS_GlobalData.Instance.curAssist.friend && 
		    AS_GlobalData.Instance.curAssist.data.UID > 0) {
			displayState = DisplayState.DISPLAY_ADD_FRIEND;
			AS_MessageDialogClass.Show(
				string.Format(ST.s(1300519),
	              	AS_GlobalData.Instance.curAssist.data.playerName),
				new Vector3(0,0,-580),
				CliendRequestFriend,
				CanceRequestFriend,
				false);
			
			while (displayState == DisplayState.DISPLAY_ADD_FRIEND) {
				yield return null;
			}
			
			yield return new WaitForSeconds(0.2f);
		}
		if(AS_QuestPrediction.Instance.ID == 1000){
			AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "tutorialphase21");
		}
		if (AS_QuestPrediction.Instance.ID == 10113 && AS_GlobalData.Instance.tutorialState == 3) {
			UniRate.Instance.PromptIfNetworkAvailable ();
		}
	}


	public void CanceRequestFriend() {
		displayState = DisplayState.DISPLAY_IDLE;
	}
	
	/// <summary>
	/// Takes a new sequence number and shows the connecting message before sending, and also serves
	/// as the retry callback for ReConnecting.
	/// </summary>
	public void CliendRequestFriend() {
		AS_Client.NewSeqNo ();
		AS_ConnectingMsgClass.Show (new Vector3(0,0,-590));
		StartCoroutine(SendClientRequestFriend());
	}

	/// <summary>
	/// Polls for the reply each frame. On a timeout or parse error it hands retry and cancel to
	/// ReConnecting and exits, leaving DISPLAY_ADD_FRIEND set so RequestFriend keeps waiting.
	/// </summary>
	IEnumerator SendClientRequestFriend() {
		AS_ClientRequestFriend command = new AS_ClientRequestFriend ();
		command.Execute (AS_GlobalData.Instance.curAssist.data.UID);
		
		do {
			yield return null;
			
			if (command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting (CliendRequestFriend, CanceRequestFriend);
				yield break;
			}
		}
		while(!command.CheckReply());
		
		AS_ConnectingMsgClass.hide();
		
		if (command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show ();
			AS_ConnectingMsgClass.ReConnecting (CliendRequestFriend, CanceRequestFriend);
			yield break;
		}
		
		if (command.result) {
			AS_MessageClass.ShowSys (503);
		}
		else {
			AS_MessageClass.Show (ST.sys (522));
			AS_Log.Error("Fail to RequestFriend");
		}
		// Success and failure both end the wait in RequestFriend; only the message shown differs.
		displayState = DisplayState.DISPLAY_IDLE;
	}

}
