/*
 * Runs the stage-list screen of the battle menu. CreateUI instantiates the prefab once; its Awake
 * caches child objects by path and sets the static instance, and calcStageSize then fits the list
 * to the UI height. Show stores world, chapter and zone, builds buttons from quest data
 * (LoadMainStore for worlds 0 and 1, LoadEventStore for world 2), fades them in and starts a loop
 * that redraws the stamina bar. Picking a stage fetches assist data from the server before
 * switching screens. The item dialog confirms a stamina recovery paid with a ticket or magic
 * stones, and Hide slides everything out and hands control back to the main button bar.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class AS_BattleListStageClass : MonoBehaviour
{
	// prefab reference
	public GameObject BattleStageLayer; // this object reference

	/// <summary>
	/// Public, but Awake overwrites it with the child found by path, so any inspector value is
	/// replaced.
	/// </summary>
	public GameObject 		UseItemDialog;
	private GameObject 		StageListLayer;
	private UIFadeInOut 	StageFadeInOut;
	private GameObject		MaskLayer;
	private tk2dUIScrollableArea	StageListClass;
	private GameObject		StageDummyButton;
	/// <summary>
	/// Pool of list buttons cloned from StageDummyButton. It is only ever added to, and entries
	/// past the current build's count are hidden rather than destroyed.
	/// </summary>
	private List<AS_BattleListButtonClass>	StageButton = new List<AS_BattleListButtonClass>();
	private GameObject		PlayerStatus;
	private UIFadeInOut		PlayerFadeInOut;
	private tk2dTextMesh	textStamina;
	private tk2dTextMesh	textStaminaTime;
	private GameObject		BarStamniaCover;
	private GameObject		BarStamniaOverCover;
	private tk2dTextMesh	textExp;
	private GameObject		BarExpCover;
	private GameObject		DummyIconPlaque;

	// params
	private int World;
	private int Chapter;
	private int Zone;
	/// <summary>
	/// Starts true and is set to false by LoadMainStore when any listed quest has Group false.
	/// Nothing in this class sets it back to true, and BackButton reads it for world 2.
	/// </summary>
	private bool Group = true;
	/// <summary>
	/// Set by StaminaUseItem or StaminaUseMagicStone before the confirmation dialog opens, and read
	/// later by SendClientRecoverStamina, so it must be set before the request starts.
	/// </summary>
	private bool UseTicket;
	
	// Effect
	private bool WaitFade;

	// singleton generator
	public static AS_BattleListStageClass instance;
	
	// Cache prefab references
	void Awake () 
	{
		// Set first, because CreateUI calls instance.calcStageSize right after Instantiate and
		// needs this new object.
		instance = this;
		
		// Setup UI - do not change hierarchy of the UI resource!
		StageListLayer 	= BattleStageLayer.transform.Find("BattleScrollableArea").gameObject;
		StageFadeInOut 	= StageListLayer.GetComponent<UIFadeInOut>();
		MaskLayer 		= StageListLayer.transform.Find("Masks/BottomMask").gameObject;
		StageListClass	= StageListLayer.GetComponent<tk2dUIScrollableArea>();
		// The hidden Dummy button inside the scroll content is the template cloned for every list
		// entry.
		StageDummyButton= StageListClass.contentContainer.transform.Find("Dummy").gameObject;	// for here
		
		PlayerStatus	= BattleStageLayer.transform.Find("PlayerStatus").gameObject;
		PlayerFadeInOut	= PlayerStatus.GetComponent<UIFadeInOut>();
		UseItemDialog	= BattleStageLayer.transform.Find("UseItemDialog").gameObject;
		textStamina		= PlayerStatus.transform.Find("TextStamina").GetComponent<tk2dTextMesh>();
		textStaminaTime	= PlayerStatus.transform.Find("TextStaminaTime").GetComponent<tk2dTextMesh>();
		BarStamniaCover	= PlayerStatus.transform.Find("BarStaminaCover").gameObject;
		BarStamniaOverCover	= PlayerStatus.transform.Find("BarStaminaOverCover").gameObject;
		textExp			= PlayerStatus.transform.Find("TextExp").GetComponent<tk2dTextMesh>();
		BarExpCover		= PlayerStatus.transform.Find("BarExpCover").gameObject;
		// Template cloned under each button that has a bonus running.
		DummyIconPlaque	= BattleStageLayer.transform.Find("IconPlaque").gameObject;
	}
	
	void Start()
	{
		UseItemDialog.transform.Find("Text1").GetComponent<TextMesh>().text = ST.sys(193);
		UseItemDialog.transform.Find("Text2").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(194), 17);//div障害対応
	}
	
	void OnDestroy ()
	{
		// Clear the static reference only if it still points here, so destroying an older copy
		// does not wipe a newer instance.
		if (instance == this)
		{
			instance = null;
		}
	}

	private void RemovePlaque(GameObject button)
	{
		// Destroy takes effect only at the end of the frame, so the plaque is unparented first.
		// Otherwise it would stay a child named IconPlaque while the same frame's rebuild adds a
		// new one.
		Transform plaque = button.transform.Find("IconPlaque");
		if (plaque != null)
		{
			plaque.parent = null;
			Destroy(plaque.gameObject);
		}
	}

	private void calcStageSize()
	{
		// 参照解像度が変われば値も変更する！
		int uiHeight = ScreenCmd.HightUI();
		
		Vector3 tmp = StageListLayer.transform.localPosition;
		// Puts the list's top edge at the top of the UI, half the UI height above the anchor.
		tmp.y = (float)uiHeight * 0.5f;
		StageListLayer.transform.localPosition = tmp;
		
		tmp = MaskLayer.transform.localPosition;
		// Interpolates the mask between heights 1920 and 1620: at 1920 it is -1.76, and at 1620 it
		// is -1.76 - (300 * -0.3 / 300) = -1.46.
		tmp.y = -1.76f - ((1920 - uiHeight) * -0.3f/(1920-1620));
		MaskLayer.transform.localPosition = tmp;
		// The mask distance becomes the visible scroll length, and the collider below is sized to
		// match it.
		StageListClass.VisibleAreaLength = Math.Abs(tmp.y);
		
		BoxCollider colider = StageListLayer.GetComponent<BoxCollider>();
		tmp = colider.size;
		tmp.y = StageListClass.VisibleAreaLength;
		colider.size = tmp;
		
		tmp = colider.center;
		// A center at minus half the height makes the collider run from the top edge downwards.
		tmp.y = colider.size.y * -0.5f;
		colider.center = tmp;
		
		tmp = PlayerStatus.transform.localPosition;
		// The status panel sits 10 units above the list's top edge.
		tmp.y = (float)uiHeight * 0.5f + 10.0f;
		PlayerStatus.transform.localPosition = tmp;
	}
	
	public static void CreateUI()
	{
		if (instance == null)
		{
			// Resources load
			GameObject prefab = Resources.Load("UIPrefabs/BattleListStage", typeof(GameObject)) as GameObject;
			GameObject uiObject = GameObject.Instantiate(prefab) as GameObject;
			uiObject.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			uiObject.transform.localPosition = prefab.transform.localPosition;
			// Relies on the instantiated object's Awake having already set instance. The UI then
			// stays inactive until Show.
			instance.calcStageSize();
			uiObject.SetActive(false);
		}
	}
	
	public static void DestroyUI()
	{
		if (instance != null)
		{
			// Destroy is deferred, so instance is cleared here at once and a CreateUI in the same
			// frame builds a fresh copy.
			Destroy(instance.BattleStageLayer);
			instance = null;
		}
	}
	
	public void Show(int world, int chapter, int zone)
	{
		World = world;
		Chapter = chapter;
		Zone = zone;
		
		AS_TutorialClass.Quest(2);
		
		// Makes BackButton the back-bar handler while this screen is up.
		AS_BackBarClass.ShowBattle(BackButton, null);
		
		UseItemDialog.SetActive(false);
		
		BattleStageLayer.SetActive(true);

		// must off follow enable:false in prefab
		AS_TopBarClass.instance.gameObject.SetActive(false);
		
		// Slides the status panel in from offset 1000 to 0, the reverse of the move in HideEffect.
		PlayerFadeInOut.MoveEffect(1000, 0, UIFadeInOut.DefSpeed);

		BuildList(world, chapter, zone);

		StartCoroutine(CheckRefreshStamina());
	}
	
	public void Hide()
	{
		// WaitFade blocks a second Hide from starting another slide while one is running.
		if (!WaitFade)
		{
			WaitFade = true;
			StartCoroutine(HideEffect());
		}
	}
	
	private IEnumerator HideEffect()
	{
		AS_BackBarClass.HideImmid();

		StageFadeInOut.MoveEffect(-455, -1555, UIFadeInOut.DefSpeed);
		PlayerFadeInOut.MoveEffect(0, 1000, UIFadeInOut.DefSpeed);
		
		// Only the stage list's move is polled; the status panel's slide is not waited on.
		do 
		{
		    yield return null;
		} while (!StageFadeInOut.IsMoveEnd());
		
		WaitFade = false;

		// Turns the top bar back on, undoing Show.
		AS_TopBarClass.instance.gameObject.SetActive(true);
		BattleStageLayer.SetActive(false);
		
		// Complete switch to quest list
		AS_MainButtonBarClass.instance.HideComplete();
	}

	public void BackButton()
	{
		// Back closes the item dialog first if it is open; otherwise it returns to the battle map.
		if (UseItemDialog.activeSelf == true)
		{
			UseItemDialog.SetActive(false);
		}
		else
		{
			if(AS_GlobalData.Instance.newQuestListEnabled == false)
			{
				// Old list: world 2 returns to chapter 1 unless the chapter is 50 or above. For
				// example, chapter 12 goes to 1 and chapter 55 stays 55.
				if(World == 2)
				{
					AS_MainButtonBarClass.instance.ToBattleMap(World, Chapter >= 50 ? Chapter : 1);
				}
				else
				{
					AS_MainButtonBarClass.instance.ToBattleMap(World, Chapter);
				}
			}
			else
			{
				// New list: grouped world 2 quests return to chapter 1, and everything else keeps
				// its chapter.
				if(World == 2 && Group == true)
				{
					// cp
					AS_MainButtonBarClass.instance.ToBattleMap(World, 1);
				}
				else
				{
					// sp or cp but not grouping
					AS_MainButtonBarClass.instance.ToBattleMap(World, Chapter);
				}
			}
		}
	}
	
	private void BuildList(int world, int charter, int zone)
	{
		// Any other world builds nothing, but the fade-in still runs over the existing pool.
		if (world == 0 || world == 1)
		{
			LoadMainStore(charter, zone);
		}
		else if (world == 2)
		{
			LoadEventStore(charter, zone);
		}
		
		StartCoroutine(ListFadeIn());
	}
	
	private IEnumerator ListFadeIn()
	{
		yield return new WaitForSeconds(0.07f);
		
		// Higher indices sit higher on screen, so the fade runs top-down. With 10 buttons, indices
		// 9 to 2 start 0.07 s apart, and 1 and 0 start together after them.
		for (int cnt = StageButton.Count - 1; cnt >= 0; cnt--)
		{
			if (cnt >= StageButton.Count - 8)	// over windows height.
			{
				StageButton[cnt].GetComponent<UIFadeInOut>().MoveEffect(1.1f, 0, UIFadeInOut.DefSpeed);
				yield return new WaitForSeconds(0.07f);
			}
			else
			{
				StageButton[cnt].GetComponent<UIFadeInOut>().MoveEffect(1.1f, 0, UIFadeInOut.DefSpeed);
			}
		}
	}

	private void LoadMainStore(int chapter, int zone)
	{
		int count = 0;
		GameObject go;
		Vector3 vector;
		vector = new Vector3();

		DateTime now = new DateTime();
		// DateTime() is year 1, so this is the device clock shifted back by serverTSOffset
		// seconds. An offset of 60 gives a time one minute behind the device.
		now = now.AddSeconds((DateTime.Now - new DateTime()).TotalSeconds - AS_GlobalData.Instance.serverTSOffset);

		foreach (KeyValuePair<int, AS_QuestInfo> valuePair in AS_QuestInfoTable.Instance.questMap)
		{
			if (valuePair.Value.chapter == chapter && valuePair.Value.zone == zone)
			{
				// One-time quests that are already cleared are left out.
				if (valuePair.Value.Once == true && AS_GlobalData.Instance.CheckQuestClear(valuePair.Value.ID) == true)
					continue;

                // A quest is listed only when it has no prerequisite (0) or its prerequisite is
                // cleared.
                if (valuePair.Value.depend == 0 || AS_GlobalData.Instance.CheckQuestClear(valuePair.Value.depend))
				{
					// Reuses a pooled button when one exists and clones the template only when the
					// pool is too small.
					if (count >= StageButton.Count)
					{
						go = GameObject.Instantiate(StageDummyButton) as GameObject;
						go.SetActive(true);
						StageButton.Add(go.GetComponent<AS_BattleListButtonClass>());
					}
					else
					{
						go = StageButton[count].gameObject;
					}		

					go.SetActive(true);
					go.name = valuePair.Value.ID.ToString();
					StageButton[count].SetInfo(valuePair.Value, gameObject);
					go.transform.parent = StageListClass.contentContainer.transform;
					go.transform.localScale = StageDummyButton.transform.localScale;
					
					// One ungrouped quest in the list is enough to mark the whole list as not
					// grouped.
					if(valuePair.Value.Group == false)
					{
						Group = false;
					}

					RemovePlaque(go);

					// Any plaque from an earlier build is removed first. When
					// several bonuses apply, the last one set wins, so exp beats drop, coin and
					// half stamina.
					if (valuePair.Value.upStartTime <= now && now <= valuePair.Value.upEndTime)
					{
						GameObject icon = GameObject.Instantiate(DummyIconPlaque) as GameObject;
						icon.name = "IconPlaque";
						icon.transform.parent 		= go.transform;
						icon.transform.localPosition = DummyIconPlaque.transform.localPosition;
						icon.transform.localScale	= new Vector3(1, 1, 1);
						icon.SetActive(true);														 
						icon = icon.transform.Find("State").gameObject;

						if (valuePair.Value.staminaHalf != 0)
						{
							icon.GetComponent<tk2dSprite>().SetSprite("text_half_stamina");
						}
						if (valuePair.Value.moneyUp != 0)
						{
							icon.GetComponent<tk2dSprite>().SetSprite("text_up_coin");
						}
						if (valuePair.Value.dropUp != 0)
						{
							icon.GetComponent<tk2dSprite>().SetSprite("text_up_droprate");
						}
						if (valuePair.Value.rexpUp != 0)
						{
							icon.GetComponent<tk2dSprite>().SetSprite("text_up_exp");
						}
					}
										
					count ++;
				}
			}
		}
		
		BoxCollider colider = StageListLayer.GetComponent<BoxCollider>();
		for(var i = 0 ; i < StageButton.Count ; i++)
		{
			// For count 3 the y values are -0.93, -0.68 and -0.43 for indices 0 to 2, so the first
			// quest listed ends up at the bottom. Surplus pool entries get positive offsets but
			// are hidden next.
			vector.Set(1.1f, -0.18f-(0.25f * (count - i)), 0);
			StageButton[i].gameObject.transform.localPosition = vector;
		}
		
		// Hides pooled buttons left over from a longer earlier list.
		for(int i = count ; i < StageButton.Count ; ++i)
		{
			if(StageButton[i] != null)
			{
				StageButton[i].gameObject.SetActive(false);
			}
		}

		// An empty list leaves the previous content length in place.
		if(count > 0) StageListClass.ContentLength = StageListClass.MeasureContentLength();
	}
	
	private void LoadEventStore(int chapter, int zone)
	{
		int count = 0;
		GameObject go;
		
		DateTime now = new DateTime();
		now = now.AddSeconds((DateTime.Now - new DateTime()).TotalSeconds - AS_GlobalData.Instance.serverTSOffset);
		
		foreach (AS_QuestInfo value in AS_GlobalData.Instance.eventList)
		{
			if (value.zone != zone)
			{
				continue;
			}
			else if(AS_GlobalData.Instance.newQuestListEnabled == false)
			{
				if(chapter < 50 && value.chapter >= 50) continue;
				if(chapter >= 50 && value.chapter != chapter) continue;
			}
			else
			{
				// New list: only the exact chapter is shown.
				if(value.chapter != chapter)
				{
					continue;
				}
			}
			
			if (value.Once && AS_GlobalData.Instance.CheckQuestClear(value.ID))
				continue;
			
			if (value.depend == 0 || AS_GlobalData.Instance.CheckQuestClear(value.depend))
			{
				if (count >= StageButton.Count)
				{
					go = GameObject.Instantiate(StageDummyButton) as GameObject;
					go.SetActive(true);
					StageButton.Add(go.GetComponent<AS_BattleListButtonClass>());
				}
				else
				{
					go = StageButton[count].gameObject;
				}	

				go.SetActive(true);
				go.name = value.ID.ToString();
				StageButton[count].SetInfo(value, gameObject);
				go.transform.parent = StageListClass.contentContainer.transform;
				go.transform.localScale = StageDummyButton.transform.localScale;

				RemovePlaque(go);

				// Plaque precedence matches LoadMainStore: the last matching bonus sets the
				// sprite.
				if (value.upStartTime <= now && now <= value.upEndTime)
				{
					GameObject icon 			= GameObject.Instantiate(DummyIconPlaque) as GameObject;
					icon.name 					= "IconPlaque";
					icon.transform.parent 		= go.transform;
					icon.transform.localPosition = DummyIconPlaque.transform.localPosition;
					icon.transform.localScale	= new Vector3(1, 1, 1);
					icon.SetActive(true);
					icon						= icon.transform.Find("State").gameObject;

					if (value.staminaHalf != 0)
					{
						icon.GetComponent<tk2dSprite>().SetSprite("text_half_stamina");
					}
					if (value.moneyUp != 0)
					{
						icon.GetComponent<tk2dSprite>().SetSprite("text_up_coin");
					}
					if (value.dropUp != 0)
					{
						icon.GetComponent<tk2dSprite>().SetSprite("text_up_droprate");
					}
					if (value.rexpUp != 0)
					{
						icon.GetComponent<tk2dSprite>().SetSprite("text_up_exp");
					}
				}
				
				count++;
			}
		}
		
		Vector3 vector;
		vector = new Vector3();
		BoxCollider colider = StageListLayer.GetComponent<BoxCollider>();
		
		for (int i = 0; i < StageButton.Count; i++)
		{
			vector.Set(1.1f, -0.18f - (0.25f * (count - i)), 0);
			StageButton[i].gameObject.transform.localPosition = vector;
		}
		
		for (int i = count; i < StageButton.Count; i++)
		{
			if (StageButton[i] != null)
			{
				StageButton[i].gameObject.SetActive(false);
			}
		}

		// Adds a small gap at the end, which the main list does not get.
		if (count > 0) StageListClass.ContentLength = StageListClass.MeasureContentLength() + 0.05f /* gap */;
	}
	
	public void SelectBattle(int id)
	{
		// The selected quest id is stored globally before the assist request is sent.
		AS_GlobalData.Instance.SelectQuest = id;
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		ClientGetQuestAssist();
	}

	public void ClientGetQuestAssist()
	{
		StartCoroutine(SendClientGetQuestAssist());
	}

	IEnumerator SendClientGetQuestAssist()
	{
		AS_ClientGetQuestAssist command = new AS_ClientGetQuestAssist();
		command.Execute();
		
		do 
		{
			yield return null;

			// Polled once per frame. On timeout the reconnect path calls ClientGetQuestAssist
			// again, which does not take a new sequence number.
			if (command.IsTimeout())
			{
			    AS_ConnectingMsgClass.ReConnecting(ClientGetQuestAssist);

				yield break;
			}

	    } while (!command.CheckReply());

	    AS_ConnectingMsgClass.hide();

		if (command.ParseError())
		{
		    AS_Log.Error("Parse Reply Fail");

			// The connecting message was hidden just above, so it is shown again before
			// reconnecting.
			AS_ConnectingMsgClass.Show();
		    AS_ConnectingMsgClass.ReConnecting(ClientGetQuestAssist);

			yield break;
		}

		// A false result is only logged, and the screen still moves on to the assist list.
		if (command.result == false)
		{
			AS_Log.Error("AS_ClientGetQuestAssist Fail");
		}

		AS_AssistsClass.FromParty = false;		
	    AS_MainButtonBarClass.instance.ToAssist();
	}

	//--------------------------------------------------
	// Item & Magic Stone
	public void ShowUseItemDialog()
	{
		UseItemDialog.SetActive(true);
		UseItemDialog.GetComponent<UIFadeInOut>().ScaleEffect(0.2f, false);
		
		// Counts of 100 or more show as "99+", so 150 stones display "(99+)".
		String strMagicStone = AS_GlobalData.Instance.playerData.totalMagicStone < 100 ? AS_GlobalData.Instance.playerData.totalMagicStone.ToString() : "99+";
		UseItemDialog.transform.Find("MagicStoneButton/ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text = "(" + strMagicStone + ")";
		
		String strStaminaTicket = AS_GlobalData.Instance.systemItem.staminaTicket < 100 ? AS_GlobalData.Instance.systemItem.staminaTicket.ToString() : "99+";
		UseItemDialog.transform.Find("ItemButton/ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text = "(" + strStaminaTicket + ")";
	}
	
	public void StaminaCancel()
	{
		UseItemDialog.SetActive(false);
	}
	
	public void StaminaUseItem()
	{
		// Without a ticket, a system message is shown and neither the dialog nor the request
		// starts.
		if(AS_GlobalData.Instance.systemItem.staminaTicket <= 0)
		{
			AS_MessageClass.ShowSys(926);
			return;
		}
		
		UseTicket = true;
		UseItemDialog.SetActive(false);
		AS_MessageDialogClass.Show(ST.sys(925), ClientRecoverStamina);
	}

	public void StaminaUseMagicStone()
	{
		if(AS_GlobalData.Instance.playerData.totalMagicStone <= 0)
		{
			AS_MessageClass.ShowSys(602);
			return;
		}

		UseTicket = false;
		UseItemDialog.SetActive(false);
		AS_MessageDialogClass.Show(ST.sys(608), ClientRecoverStamina);
	}
	
	public void ClientRecoverStamina()
	{
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		
		StartCoroutine(SendClientRecoverStamina());
	}

	/// <summary>
	/// Retry used by the reconnect path: it neither shows the connecting message again nor takes a
	/// new sequence number.
	/// </summary>
	public void RedoClientRecoverStamina()
	{
		StartCoroutine(SendClientRecoverStamina());
	}
	
	IEnumerator SendClientRecoverStamina()
	{
		AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "staminarecover");
		
		if(!UseTicket)
		{
			// Stone use is reported as an extra event; ticket use sends only staminarecover.
			AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "cubeuse");
		}
		
		AS_ClientRecoverStamina command = new AS_ClientRecoverStamina();
		command.Execute(UseTicket);
		
		do 
		{
			yield return null;

			if (command.IsTimeout())
			{
			    AS_ConnectingMsgClass.ReConnecting(RedoClientRecoverStamina);

				yield break;
			}

	    } while (!command.CheckReply());

	    AS_ConnectingMsgClass.hide();

		if (command.ParseError())
		{
		    AS_Log.Error("Parse Reply Fail");

			AS_ConnectingMsgClass.Show();
		    AS_ConnectingMsgClass.ReConnecting(RedoClientRecoverStamina);

			yield break;
		}

		if (command.result == true)
		{
			AS_MessageClass.ShowSys(604);
		}
		else
		{
			AS_Log.Error("AS_ClientRecoverStamina Fail");
			// On failure, the server's promptMsg is shown in a dialog.
			AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
		}
	}
	
	IEnumerator CheckRefreshStamina()
	{
		// Exp is drawn once per Show, and stamina is redrawn every half second until the coroutine
		// is stopped.
		RefreshExp();
		while (true)
		{
			RefreshStamina();
			yield return new WaitForSeconds(0.5f);
		}
		
	}

	private void RefreshStamina()
	{
		float fstamina 		= AS_GlobalData.Instance.playerData.stamina;
		float fmaxStamina 	= AS_GlobalData.Instance.playerData.maxStamina;
		if (textStamina != null)
		{
			// The text shows only the integer part of the stamina.
			textStamina.text = (int)fstamina + " / " + fmaxStamina;

			// A second color marks stamina above the maximum.
			if (fstamina <= fmaxStamina)
			{
				textStamina.color = new Color(0.344f, 0.297f, 0.157f);
			}
			else
			{
				textStamina.color = new Color(0.027f, 0.58f, 0.97f);
			}
		}
		if (textStaminaTime != null)
		{
			if(fstamina >= fmaxStamina)
			{
				textStaminaTime.GetComponent<Renderer>().enabled = false;
			}
			else
			{
				// Time left until the next point comes from the fractional part. With a recover
				// time of 300 and stamina 12.5, ceil(300 * 0.5) = 150, shown as 02:30.
				float decimals = fstamina - (int) fstamina;
				int totalSeconds = (int) Math.Ceiling((double) AS_GlobalData.Instance.staminaRecoverTime * (1 - decimals));
			        
				int minutes = totalSeconds/60;
				int seconds = totalSeconds%60;
			        
				textStaminaTime.text = String.Empty + String.Format("{0:D2}",minutes)+":"+String.Format("{0:D2}",seconds);
				textStaminaTime.GetComponent<Renderer>().enabled = true;
			}
		}

		Vector3 vector = BarStamniaCover.transform.localScale;
		if (fmaxStamina > 0.0f)
		{
			// The cover hides the empty part of the bar: stamina 30 of 50 gives a scale of 1 - 0.6
			// = 0.4, and full or over stamina gives 0.
			vector.x = fstamina < fmaxStamina ? 1.0f - fstamina / fmaxStamina : 0.0f ;
		}
		else
		{
			vector.x = 1.0f;
		}

		BarStamniaCover.transform.localScale = vector;

		BarStamniaOverCover.SetActive(fstamina > fmaxStamina);
		if (fstamina > fmaxStamina)
		{
			vector = BarStamniaOverCover.transform.localScale;
			// The over bar shows the surplus as a fraction of the maximum: stamina 60 of 50 gives
			// 0.2.
			vector.x = (fstamina - fmaxStamina) / fmaxStamina;
			BarStamniaOverCover.transform.localScale = vector;
		}
	}
	
	
	//--------------------------------------------------
	// Exp
	private void RefreshExp()
	{
		int curRankExp	= 0;
		int nextRankExp	= 1;
		
		// next rank check
		if (AS_GlobalData.Instance.playerData.playerRank + 1 < AS_PlayerRankTable.Instance.rankTable.Length)
		{
			// Exp is measured within the current rank. With rank exps 0, 100 and 250, rank 1 and
			// 180 exp, nextRankExp is 150 and curRankExp is 80. At the last rank the defaults 0 /
			// 1 remain.
			nextRankExp = AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank + 1].exp 
						- AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank].exp;
			curRankExp = AS_GlobalData.Instance.playerData.playerExp - AS_PlayerRankTable.Instance.rankTable[AS_GlobalData.Instance.playerData.playerRank].exp;
		}
		
		// Clamps keep the text non-negative and the divisor above zero.
		if (curRankExp < 0)
		{
			curRankExp = 0;	
		}
		if (nextRankExp <= 0)
		{
			nextRankExp = 1;
		}
		
		if (textExp != null)
		{
			textExp.text = curRankExp + " / " + nextRankExp;
		}
		Vector3 vector = BarExpCover.transform.localScale;
		vector.x = 0.0f;
		// Cover scale is 1 - 80/150 ≈ 0.47 for the example above; exp beyond the span hides the
		// whole bar.
		vector.x = curRankExp <= nextRankExp ? 1.0f - (float)curRankExp / nextRankExp : 1.0f;
		BarExpCover.transform.localScale = vector;
	}
	
}
