/*
 * Runs the animated reveal for a batch of 1 to 11 drawn characters and lets the player draw again
 * from the result screen. The Show methods, or a successful server reply, store the draw mode and
 * start StartGacha. StartGacha fades to black, builds or reuses the per-slot rune, egg, icon and
 * effect objects through InitGacha, then plays rune breaks, egg pop-ups, an optional drama and,
 * for new, single or flagged characters, a full-body reveal with cut-in. Per-slot state lives in
 * parallel arrays indexed by draw position and is reused between runs until FreeRune clears it on
 * exit. Input stays disabled during the animation except inside WaitClick.
 */
#define DEBUG
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_GachaEffectClass : MonoBehaviour
{
	/// <summary>
	/// Root of the gacha UI; Awake finds its required children by name, and DestroyUI destroys it.
	/// </summary>
	public GameObject	GachaLayer;

	public float	Step1BlackScreen = 0.3f;    // 黑屏淡入淡出時間
	public float	Step2Rune = 0.25f;          // 旋轉拋出rune - 間隔時間
	public float	Step3RuneEff = 1.3f;        // 轉轉 Eff 出現
	public float	Step3EggPopUp = 1.75f;      // 拋出蛋
	public float	Step4EggHide = 0.9f;        // 蛋隱藏
	public float	Step5WhileScreen = 0.5f;    // 白屏與顯示卡圖的時間
	public float	Step6CutinWait = 0.5f;      // cut-in 停留時間
	public float	Step7CharNWhileScreen = 0.75f;	// 白屏動畫then開始顯示卡片
	/// <summary>
	/// Set in Awake and cleared by DestroyUI and OnDestroy; CreateUI only instantiates the layer
	/// prefab while this is null.
	/// </summary>
	public	static	AS_GachaEffectClass	instance;
	private GameObject TopBarLayer;
	private GameObject MainButtonBar;
	/// <summary>
	/// Sets the length of every per-slot array and the number of RunePos rows; InitGacha reads
	/// RunePos[count-1], so a character list must hold between 1 and 11 entries.
	/// </summary>
	static readonly int	MaxGacha = 11;
	private GameObject[]	RuneMain = new GameObject[MaxGacha];             // Main Obj
	private GameObject[]	RuneObj = new GameObject[MaxGacha];              // Rune Obj
	private Animation[]  	RuneAni = new Animation[MaxGacha];              // Rune's Animation
	private GameObject[]	CharIcon = new GameObject[MaxGacha];             // 轉出來卡片的外觀
	private MeshRenderer[]	MeshIcon = new MeshRenderer[MaxGacha];          // 轉出來卡片的圖
	private GameObject[]	CharRace = new GameObject[MaxGacha];             // 轉出來卡片的稀有度
	private GameObject[]	Egg = new GameObject[MaxGacha];                  // 轉出來的卡片蛋
	private GachaEggEffect[]EggEffectClass = new GachaEggEffect[MaxGacha];  // 轉出來的卡片蛋
	private GameObject[]	RuneEffect = new GameObject[MaxGacha];           // 轉出來DEB-Rune Effect
	private Animation[]		RuneEffectAni = new Animation[MaxGacha];        // DEB-Rune Effect
	/// <summary>
	/// Flat layout table read in triangular order by Awake: one entry for a 1-pull, then two for a
	/// 2-pull, and so on, 66 entries in all; RunePositionY must keep the same order and length.
	/// </summary>
	static float[]			RunePositionX = {    0.0f, // 1
											 -250.0f, 250.0f, // 2
											    0.0f, 300.0f,-300.0f, // 3
											    0.0f, 350.0f,   0.0f,-350.0f, // 4
											    0.0f, 330.0f, 200.0f,-200.0f,-330.0f, // 5
											    0.0f, 300.0f, 300.0f,   0.0f,-300.0f,-300.0f, // 6
											    0.0f,   0.0f, 300.0f, 300.0f,   0.0f,-300.0f,-300.0f, // 7
											    0.0f, 400.0f,   0.0f,-400.0f, 180.0f, 180.0f,-180.0f,-180.0f, // 8
											    0.0f,   0.0f, 270.0f, 400.0f, 270.0f,   0.0f,-270.0f,-400.0f,-270.0f, // 9
											    0.0f, 270.0f, 400.0f, 270.0f,   0.0f,-270.0f,-400.0f,-270.0f,   0.0f,   0.0f, // 10
											    0.0f, 270.0f, 400.0f, 270.0f,   0.0f,-270.0f,-400.0f,-270.0f,   0.0f, 120.0f,-120.0f }; // 11
	/// <summary>
	/// Paired entry by entry with RunePositionX; Awake adds 50 to each Y when building RunePos.
	/// </summary>
	static float[]			RunePositionY = {    0.0f, // 1
											     0.0f,  0.0f, // 2
											   300.0f,-150.0f,-150.0f, // 3
											   350.0f,  0.0f,-350.0f,  0.0f, // 4
											   350.0f,100.0f,-270.0f,-270.0f,100.0f, // 5
											   350.0f,170.0f,-170.0f,-350.0f,-170.0f, 170.0f, // 6
											     0.0f,350.0f, 170.0f,-170.0f,-350.0f,-170.0f, 170.0f, // 7
											   400.0f,  0.0f,-400.0f,  0.0f, 180.0f,-180.0f,-180.0f, 180.0f, // 8
											     0.0f,400.0f, 300.0f,  0.0f,-300.0f,-400.0f,-300.0f,  0.0f, 300.0f, // 9
											   500.0f,350.0f,  0.0f,-350.0f,-500.0f,-350.0f,  0.0f, 350.0f,-170.0f, 170.0f, // 10
											   500.0f,350.0f,  0.0f,-350.0f,-500.0f,-350.0f,  0.0f, 350.0f, 170.0f,-140.0f,-140.0f }; // 11
	/// <summary>
	/// Used only on the debug path, where isDebug makes the continue button call debugGacha and
	/// debugFriend picks the rune style for that run.
	/// </summary>
	public int				debugCount = 1;
	public bool				isDebug = false;
	public bool				debugFriend = false;

	private GameObject		GachaEffectLayer;                               // Gacha Effect Layer
	private GameObject		GachaEffectChar;                                // Gacha Effect's Char Layer
	private GameObject		CharFull;                                       // Gacha Effect's Char
	private MeshRenderer	MeshCharFull;                                   // Gacha Effect's Char Full Body
	private GameObject		ContinueButton;                                 // Gacha 繼續轉的按鈕
	private GameObject		ExitButton;                                     // Gacha 離開按鈕
	private GameObject		ExitButton2;                                    // Gacha 離開按鈕2
	/// <summary>
	/// Set by GachaStartClick and polled by WaitClick, which clears it before and after each wait
	/// so an earlier tap cannot skip a later pause.
	/// </summary>
	private bool			isClick = false;
	private GameObject		RunePrefab;                                     // Rune Prefab - 1st
	private List<AS_CharData>	CharList = new List<AS_CharData>();         // 轉出來的角色
	/// <summary>
	/// Parallel to CharList; an entry is true when that character had not been gained before this
	/// draw.
	/// </summary>
	private List<bool>		    CharNew  = new List<bool>();                // 轉出來的角色是否為新的
	private GameObject		DramaObj;                                       // Specail 劇情效果
	private GameObject		DramaObj_A;                                     // Specail 劇情效果
	/// <summary>
	/// Parallel to CharList; 0 means no drama, and any other value is the drama number used to
	/// build the "GachaDrama" object names.
	/// </summary>
	private List<int>		    CharDrama = new List<int>();                // Special 劇情 Array
	private int				EggPopupCount = 0;                              // 蛋顯示的次數
	private int				EggHideCount = 0;                               // DEB-Rune 顯示的次數
	/// <summary>
	/// When set, the result screen shows only ExitButton2, and ExitGacha reloads the game through
	/// ReEnterGame instead of returning to the gacha menu.
	/// </summary>
	public bool				DownloadPatch = false;                          // 緊急patch Flag

	/// <summary>
	/// Sent with rare requests when the new gacha system is on; GachaContinueNew also uses it to
	/// look up the gacha's settings.
	/// </summary>
	private int				GachaID;                                        // gacha的ID
	private bool			GachaFriend;                                    // Gacha的Mode: Friend or Rare
	private bool			GachaTicket;                                    // 使用Magic Stone or Ticket
	/// <summary>
	/// Number of characters per request; GachaContinue and GachaContinueNew may lower it before
	/// sending, and the stone cost is five times this value.
	/// </summary>
	private int				GachaCount;                                     // Gacha的連轉數，button連轉5/9角色，Single行前 連轉數為 1預留將來增加的可能

	void Awake()
	{
		// Published first, so other code can reach this instance even if a later lookup in Awake
		// throws.
		instance = this;
		// The top bar and main button bar are optional: they stay null when not found, and
		// StartGacha and ExitGacha skip them.
		if(GameObject.Find("TopBar") != null)
		{
			TopBarLayer = GameObject.Find("TopBar").gameObject;
		}
		if(GameObject.Find("MainButtonBar") != null)
		{
			MainButtonBar = GameObject.Find("MainButtonBar").gameObject;
		}
		GachaEffectLayer = GachaLayer.transform.Find("GachaEffect").gameObject;
		GachaEffectChar = GachaLayer.transform.Find("GachaEffectChar").gameObject;
		CharFull = GachaEffectChar.transform.Find("CharFull").gameObject;
		MeshCharFull = CharFull.transform.Find("CharFull").GetComponent<MeshRenderer>();
		MeshCharFull.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
		ContinueButton = GachaEffectLayer.transform.Find("ContinueButton").gameObject;
		ExitButton = GachaEffectLayer.transform.Find("ExitButton").gameObject;
		ExitButton2= GachaEffectLayer.transform.Find("ExitButton2").gameObject;

		// RunePos is a jagged array in which row i holds the positions for a draw of i+1
		// characters.
		for(int i = 0; i < MaxGacha; i++)
		{
			RunePos[i] = new Vector3[i+1];
		}
		int index = 0;
		// For example, row 2 (a 3-pull) reads flat entries 3 to 5, giving (0,350), (300,-100) and
		// (-300,-100) after the +50 Y offset.
		for(int i = 0; i < MaxGacha; i++)
		{
			for(int j = 0; j < (i+1); j++)
			{
				RunePos[i][j].Set( RunePositionX[index], RunePositionY[index]+50.0f, 0 );
				index++;
			}
		}
	}

	/// <summary>
	/// UI生成用
	/// </summary>
	static public void CreateUI()
	{
		if(instance == null)
		{
			GameObject prefab = Resources.Load("UIPrefabs/GachaEffectLayer", typeof(GameObject)) as GameObject;
			GameObject obj = GameObject.Instantiate(prefab) as GameObject;

			obj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			obj.transform.localPosition = prefab.transform.localPosition;
			obj.SetActive(false);
		}
	}
	/// <summary>
	/// UI Destory API
	/// </summary>
	static public void DestroyUI()
	{
		if(instance != null)
		{
			// Clears the static reference so that a later CreateUI builds a fresh layer.
			Destroy(instance.GachaLayer);
			instance = null;
		}
	}
	void OnDestroy()
	{
		// Resets both texture loaders used for the full-body art and the cut-in; both components
		// must be present, or this throws during teardown.
		TextureLoaderClass loader = this.gameObject.GetComponent<TextureLoaderClass>( );
		loader.Reset();
		//
		loader = GachaEffectChar.transform.Find("CutIn").GetComponent<TextureLoaderClass>( );
		loader.Reset();
		//
		instance = null;
	}
	private Vector3[][] RunePos = new Vector3[MaxGacha][];
	/// <summary>
	/// Drops every cached slot reference and texture and destroys the rune roots, so the next
	/// InitGacha has to instantiate everything again.
	/// </summary>
	private void FreeRune()
	{
		bool destroyedRune = false;
		for(int i=0; i<MaxGacha; i++)
		{
			RuneObj[i] = null;
			RuneAni[i] = null;
			CharIcon[i] = null;
			if(MeshIcon[i] != null)
			{
				MeshIcon[i].renderer.material.mainTexture = null;
			}
			if(MeshCharFull != null)
			{
				MeshCharFull.renderer.material.mainTexture = null;
			}

			Egg[i] = null;
			EggEffectClass[i] = null;
			RuneEffect[i] = null;
			RuneEffectAni[i] = null;

			if (RuneMain[i] != null)
			{
				Destroy(RuneMain[i]);
				destroyedRune = true;
			}
			RuneMain[i] = null;
		}
		RunePrefab = null;
		// Unused assets are unloaded only when at least one rune root was actually destroyed.
		if (destroyedRune) Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Friend mode with gacha ID 0; the mode fields must be set before StartGacha, because
	/// InitGacha picks the rune prefab from GachaFriend.
	/// </summary>
	public void ShowFriend(List<AS_CharData> newCharList, int count)
	{
		GachaID = 0;
		GachaFriend = true;
		GachaTicket = false;
		GachaCount = count;
		GachaLayer.SetActive(true);
		StartCoroutine(StartGacha(newCharList));
	}
	public void ShowFriend(List<AS_CharData> newCharList, int gachaID, int count)
	{
		GachaID = gachaID;
		GachaFriend = true;
		GachaTicket = false;
		GachaCount = count;
		GachaLayer.SetActive(true);
		StartCoroutine(StartGacha(newCharList));
	}
	/// <summary>
	/// Rare mode; ticket chooses tickets over magic stones for later continue requests.
	/// </summary>
	public void ShowRare(List<AS_CharData> newCharList, int gachaID, bool ticket, int count)
	{
		GachaID = gachaID;
		GachaFriend = false;
		GachaTicket = ticket;
		GachaCount = count;
		GachaLayer.SetActive(true);
		StartCoroutine(StartGacha(newCharList));
	}
	public void GachaStartClick()
	{
		isClick = true;
	}
	/// <summary>
	/// Hides all three buttons first, so they cannot be pressed again while the exit fade runs.
	/// </summary>
	public void GachaExitClick()
	{
		ExitButton2.SetActive(false);
		ExitButton.SetActive(false);
		ContinueButton.SetActive(false);
		StartCoroutine(ExitGacha());
	}
	/// <summary>
	/// Debug mode replays locally without the server; otherwise the flag in global data picks the
	/// per-gacha rules or the older fixed rules.
	/// </summary>
	public void GachaContinueClick()
	{
		if (isDebug)
		{
			debugGacha();
			return;
		}

		if( AS_GlobalData.Instance.newGachaEnabled )
		{
			GachaContinueNew();
		}
		else
		{
			GachaContinue();
		}
	}
	public void GachaContinue()
	{
		//---------------
		if( GachaFriend ) //---------friend gacha
		{
			// Each draw costs 200 friend points here; for example, 1500 points gives 7, so a
			// request for 9 is lowered to 7.
			int fp = AS_GlobalData.Instance.playerData.friendPoint / 200;
			if (fp <= 0)
			{
				AS_MessageClass.ShowSys(601);
				return;
			}
			// The result is clamped to 2..9. With 250 points, fp becomes 1, is raised to 2, and a
			// count of 2 is kept.
			fp = fp < 2 ? 2 : fp > 9 ? 9 : fp;
			if (GachaCount > fp) GachaCount = fp;
            // The connecting message stays up until the send coroutine gets a reply or starts
            // reconnecting.
            AS_ConnectingMsgClass.Show();
            AS_Client.NewSeqNo();
			ClientFriendGacha();
		}
		else
		{
			if( GachaTicket ) //---------ticket gacha
			{
				int myCount = AS_GlobalData.Instance.systemItem.gachaTicket;
				int useCount = GachaCount;
				if (myCount < useCount)
				{
					AS_MessageClass.ShowSys(912);
					return;
				}
			}
			else //----------Magic Stone gacha
			{
				int myCount = AS_GlobalData.Instance.playerData.totalMagicStone;
				// For example, a 9-pull needs 45 stones, and a single draw needs 5.
				int needCount = 5 * GachaCount;
				if (myCount < needCount)
				{
					AS_MessageClass.ShowSys(602);
					return;
				}
			}
            AS_ConnectingMsgClass.Show();
            AS_Client.NewSeqNo();
			ClientRareGacha();
		}
	}
	/// <summary>
	/// Same checks as GachaContinue, but the friend point price and ticket type come from the
	/// AS_GachaInfo whose type matches GachaID.
	/// </summary>
	public void GachaContinueNew()
	{
		int index = -1;
		// Linear search by type; if none matches, an error is logged and nothing is sent.
		for (int i = 0; i < AS_GachaList.Instance.infoList.Count; ++i)
		{
			if (GachaID == AS_GachaList.Instance.infoList[i].type)
			{
				index = i;
				break;
			}
		}
		if (index == -1)
		{
			AS_Log.Error("no Find gacha " + GachaID);
			return;
		}
		AS_GachaInfo info = AS_GachaList.Instance.infoList[index];

		if (GachaFriend) //---------friend gacha
		{
			// The starting 9 is always replaced when friend points are allowed; if they are not,
			// the method returns without sending.
			int fp = 9;
			if (!info.useFriendPoint)
			{
				AS_Log.Error("can not use friend point , gacha " + GachaID);
				return;
			}
			else
			{
				// A price of zero or less falls back to the default from AS_Define.
				int pointCount = info.friendPointCount > 0 ? info.friendPointCount : AS_Define.DEFAULT_FRIEND_GACHA_POINT;
				fp = AS_GlobalData.Instance.playerData.friendPoint / pointCount;
				if (fp <= 0)
				{
					AS_MessageClass.ShowSys(601);
					return;
				}
				fp = fp < 2 ? 2 : fp > 9 ? 9 : fp;
				if (GachaCount > fp) GachaCount = fp;
				AS_ConnectingMsgClass.Show();
				AS_Client.NewSeqNo();
				ClientFriendGacha();
			}
		}
		else
		{
			// A gacha with its own ticket (exTicketID > 0) needs GachaCount times exTicketCount of
			// that ticket, and skips the normal ticket and stone checks.
			if (info.exTicketID > 0)
			{
				if (AS_GlobalData.Instance.GetExGachaTicketData(info.exTicketID).count >= GachaCount * info.exTicketCount)
				{
				}
				else
				{
					AS_MessageClass.ShowSys(912);
					return;
				}
			}
			else
			{
				if (GachaTicket) //---------ticket gacha
				{
					int myCount = AS_GlobalData.Instance.systemItem.gachaTicket;
					int useCount = GachaCount;
					if (myCount < useCount)
					{
						AS_MessageClass.ShowSys(912);
						return;
					}
				}
				else //----------Magic Stone gacha
				{
					int myCount = AS_GlobalData.Instance.playerData.totalMagicStone;
					int needCount = 5 * GachaCount;
					if (myCount < needCount)
					{
						AS_MessageClass.ShowSys(602);
						return;
					}
				}
			}
			AS_ConnectingMsgClass.Show();
			AS_Client.NewSeqNo();
			ClientRareGacha();
		}
	}
	private void ClientRareGacha()
	{
		StartCoroutine(SendClientRareGacha(GachaCount, GachaTicket));
	}
	/// <summary>
	/// Takes count and ticket as arguments, so a reconnect through ClientRareGacha resends with the
	/// current GachaCount and GachaTicket.
	/// </summary>
	private IEnumerator SendClientRareGacha(int count, bool ticket)
	{
		// Which statistics events are sent depends on whether this is the 9-pull and whether
		// stones are spent.
		if( count == 9 )
		{
			AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "gachaexecute9" );
			if( ticket == false )
			{
				AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "cubeuse45" );
			}
		}
		else
		{
			AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "gachaexecute" );
			if( ticket == false )
			{
				AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "cubeuse5" );
			}
		}
		AS_ClientRareGacha cmd = new AS_ClientRareGacha();
		//---------Magic Stone gacha
		cmd.Execute(count, ticket, AS_GlobalData.Instance.newGachaEnabled ? GachaID : 1);
		// Polls once per frame. On timeout, the reconnect dialog gets ClientRareGacha as its retry
		// and this coroutine ends, so only one request is in flight at a time.
		do
		{
			yield return null;
			if (cmd.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientRareGacha);
				yield break;
			}
		} while (!cmd.CheckReply());
		AS_ConnectingMsgClass.hide();
		
		// A reply that cannot be parsed is treated like a timeout: the connecting message comes
		// back and a retry is offered.
		if (cmd.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientRareGacha);
			yield break;
		}

		// On success the black overlay starts fading in before StartGacha begins, which fades it
		// in again and waits for it.
		if ( cmd.result )
		{
            AS_GlobalData.Instance.AddHimts(AS_Define.UI_HIMTS_CHAR);
			AS_BackBarClass.Hide();

			GameObject FullScreenLayer = GameObject.Find("FullScreenOverLay").transform.Find("FullScreen").gameObject;
			UIEffectColor UIeff = FullScreenLayer.transform.Find("ButtonGraphic").GetComponent<UIEffectColor>( ); //黑色fade in out
			FullScreenLayer.SetActive(true);
			UIeff.FadeIn(Step1BlackScreen);

			StartCoroutine(StartGacha(cmd.newCharList));
		}
		else
		{
			AS_Log.Error("Fail to gacha");
			AS_MessageDialogClass.Show( cmd.promptMsg );
		}
	}
	private void ClientFriendGacha()
	{
		StartCoroutine(SendClientFriendGacha());
	}
	/// <summary>
	/// Same polling, retry and success flow as SendClientRareGacha, but with the friend request and
	/// GachaCount only.
	/// </summary>
	private IEnumerator SendClientFriendGacha()
	{
		AS_ClientFriendGacha cmd = new AS_ClientFriendGacha();
		//---------friend gacha
		cmd.Execute(GachaCount);
		do
		{
			yield return null;
			if (cmd.IsTimeout())
			{
				AS_ConnectingMsgClass.ReConnecting(ClientFriendGacha);
				yield break;
			}
		} while (!cmd.CheckReply());
		AS_ConnectingMsgClass.hide();
		
		if (cmd.ParseError())
		{
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientFriendGacha);
			yield break;
		}
		
		if (cmd.result == true)
		{
            AS_GlobalData.Instance.AddHimts(AS_Define.UI_HIMTS_CHAR);
			AS_BackBarClass.Hide();

			GameObject FullScreenLayer = GameObject.Find("FullScreenOverLay").transform.Find("FullScreen").gameObject;
			UIEffectColor UIeff = FullScreenLayer.transform.Find("ButtonGraphic").GetComponent<UIEffectColor>( ); //黑色fade in out
			FullScreenLayer.SetActive(true);
			UIeff.FadeIn(Step1BlackScreen);
			
			StartCoroutine(StartGacha(cmd.newCharList));
		}
		else
		{
			AS_Log.Error("Fail to gacha");
			AS_MessageDialogClass.Show(cmd.promptMsg);
		}
	}
	/// <summary>
	/// Opens the status view for one drawn character; InitGacha wires each slot's info button to
	/// "Info"+index+"ButtonClick", so the name must match one of the handlers below.
	/// </summary>
	private void Info(int index)
	{
		AS_CharStatusClass.Show(CharList[index]);
	}
	public void Info0ButtonClick()
	{
		Info(0);
	}
	public void Info1ButtonClick()
	{
		Info(1);
	}
	public void Info2ButtonClick()
	{
		Info(2);
	}
	public void Info3ButtonClick()
	{
		Info(3);
	}
	public void Info4ButtonClick()
	{
		Info(4);
	}
	public void Info5ButtonClick()
	{
		Info(5);
	}
	public void Info6ButtonClick()
	{
		Info(6);
	}
	public void Info7ButtonClick()
	{
		Info(7);
	}
	public void Info8ButtonClick()
	{
		Info(8);
	}
	/// <summary>
	/// Rebuilds the per-slot scene for newCharList, reusing objects left from an earlier run where
	/// they exist, and loads the prefabs for drama and full-body effects only when some character
	/// needs them. It yields while icons load, so callers must wait for it to finish.
	/// </summary>
	IEnumerator InitGacha(List<AS_CharData> newCharList)
	{
		CharList.Clear();
		CharNew.Clear();
		CharDrama.Clear();
		MeshCharFull.renderer.enabled = false;
		GachaEffectLayer.transform.Find("BG").GetComponent<MeshRenderer>().renderer.material.mainTexture = Resources.Load("BattleUI/Quest_Bg3", typeof(Texture)) as Texture;
		GachaEffectLayer.transform.Find("BG").GetComponent<MeshRenderer>().renderer.material.shader = Shader.Find("Unlit/Transparent");

		//---rune-prefab
		RunePrefab = Resources.Load( GachaFriend ? "Gacha/Rune0" : "Gacha/Rune1" ) as GameObject;


		int drama = 1;
		bool haveDrama = false;
		bool haveCharFullEff = false;
		// Hides every slot from the previous run first, so a smaller draw does not leave stale
		// runes visible.
		for(int i=0; i<MaxGacha; i++)
		{
			if (RuneMain[i] != null) RuneMain[i].SetActive(false);
			if (CharRace[i] != null) CharRace[i].SetActive(false);
			if (RuneEffectAni[i] != null) RuneEffectAni[i].gameObject.SetActive(false);
			if (RuneAni[i] != null) RuneAni[i].gameObject.SetActive(false);
		}

		for(int i=0; i<newCharList.Count; i++)
		{
			CharList.Add(newCharList[i]);
			AS_CharacterDefine charDefine = AS_CharacterTable.Instance.characterTable[newCharList[i].ID];
			//---chack new char
			bool Gain = AS_GlobalData.Instance.FindCharGain(newCharList[i].ID);
			CharNew.Add( Gain == false );
			if (Gain == false) AS_GlobalData.Instance.AddCharGain(newCharList[i].ID);

			//---chack special dram
			CharDrama.Add( charDefine.rare > 4 && (Random.Range(0,10) < 8 ) ? drama : 0 );
			if (CharDrama[i] > 0 ) haveDrama = true;
			// Same condition that StartGacha uses to choose the full-body reveal, so the prefabs
			// it needs get loaded here.
			if (CharNew[i] || (newCharList.Count == 1) || charDefine.UltraFlag) haveCharFullEff = true;

			//---rune
			if (RuneMain[i] == null)
			{
				RuneMain[i] = GameObject.Instantiate(RunePrefab) as GameObject;
			}
			RuneMain[i].SetActive(true);
			RuneMain[i].transform.parent = GachaEffectLayer.transform;
			// Uses the layout row for this draw size; for example, slot 1 of a 3-pull goes to
			// (300,-100).
			RuneMain[i].transform.localPosition = RunePos[newCharList.Count-1][i];

			//--- Egg turn out
			Egg[i] = RuneMain[i].transform.Find("Egg").gameObject;
			Egg[i].SetActive(true);
			Egg[i].transform.localPosition = new Vector3( 0.0f, 0.0f, -5.0f );
			Egg[i].SetActive(false);
			// For example, an Ultra character of rarity 4 gets "ClayDoll_4ii", one of rarity 5 or
			// more gets "ClayDoll_5ii", and a normal rarity 3 gets "ClayDoll_3".
			if( charDefine.UltraFlag && charDefine.rare >= 4 )
			{
				Egg[i].transform.Find("Sprite").GetComponent<tk2dSprite>().SetSprite( charDefine.rare == 4 ? "ClayDoll_4ii" : "ClayDoll_5ii");
			}
			else
			{
				Egg[i].transform.Find("Sprite").GetComponent<tk2dSprite>().SetSprite( charDefine.rare == 6 ? "ClayDoll_5" : "ClayDoll_" + charDefine.rare );
			}
			if( GachaFriend == false )
			{
				// The drama marker shows on eggs only in rare mode; SpecialDrama hides it again
				// when the drama reaches that slot.
				Egg[i].transform.Find("SpriteS").gameObject.SetActive( CharDrama[i] > 0 );
			}
			EggEffectClass[i] = Egg[i].GetComponent<GachaEggEffect>( );
			EggEffectClass[i].Reset();

			//--- char icon
			CharIcon[i] = RuneMain[i].transform.Find("Char").gameObject;
			MeshIcon[i] = CharIcon[i].transform.Find("Icon").GetComponent<MeshRenderer>();
			MeshIcon[i].renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
			MeshIcon[i].renderer.material.color = new Color(1,1,1,1);
			CharIcon[i].SetActive(false);
			CharIcon[i].transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
			CharIcon[i].transform.Find("Element").GetComponent<tk2dSprite>().SetSprite( AS_Define.ParseElement(charDefine.element1,charDefine.spCard));
			CharIcon[i].transform.Find("New").gameObject.SetActive( CharNew[i] );
			if( CharRace[i] == null)
			{
				GameObject objRare = Resources.Load("CharBox/Info_Rare", typeof(GameObject)) as GameObject;
				CharRace[i] = GameObject.Instantiate(objRare) as GameObject;
				CharRace[i].transform.parent = CharIcon[i].transform;
				CharRace[i].transform.localPosition = objRare.transform.localPosition+new Vector3(0,0,-1);
				CharRace[i].transform.localScale = objRare.transform.localScale;
			}
			CharRace[i].SetActive( true );
			CharRace[i].GetComponent<tk2dTextMesh>().text = charDefine.rare.ToString();
			// Indexed by rarity, so rarity must lie between 0 and 7; rarity 5 to 7 all use star04.
			string[] StarIcon = { "Filter_icon_star01","Filter_icon_star01","Filter_icon_star01","Filter_icon_star02","Filter_icon_star03","Filter_icon_star04","Filter_icon_star04","Filter_icon_star04" };
			CharRace[i].transform.Find("Star").GetComponent<tk2dSprite>().SetSprite(StarIcon[charDefine.rare]);

			AssetsBundleObj AssObj = AS_AssetsBundleManageClass.instance.LoadIcon( charDefine.ID );
			while( !AssObj.Loaded ) yield return null;
			MeshIcon[i].renderer.material.mainTexture = AssObj.texture;
			MeshIcon[i].renderer.enabled = (MeshIcon[i].renderer.material.mainTexture != null);

			GameObject infoBn = CharIcon[i].transform.Find("InfoButton").gameObject;
			// Info buttons stay hidden until StartGacha finishes the whole reveal.
			infoBn.SetActive(false);
			infoBn.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
			infoBn.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Info"+i+"ButtonClick";

			//--- rune effect
			RuneEffect[i] = RuneMain[i].transform.Find("Effect").gameObject;
			// The effect prefab is instantiated only the first time a slot is used; after that,
			// the existing animated object is reused.
			GameObject obj = (RuneEffectAni[i] != null) ? RuneEffectAni[i].gameObject : GameObject.Instantiate( RuneEffect[i].GetComponent<GachaEffect>().EffectPrefab ) as GameObject;
			obj.transform.parent = RuneEffect[i].transform;
			obj.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
			RuneEffectAni[i] = obj.GetComponent<Animation>();

			//---
			RuneObj[i] = RuneMain[i].transform.Find("Rune").gameObject;
			obj = (RuneAni[i] != null) ? RuneAni[i].gameObject : GameObject.Instantiate( RuneObj[i].GetComponent<GachaEffect>().EffectPrefab ) as GameObject;
			obj.transform.parent = RuneObj[i].transform;
			obj.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
			RuneObj[i].transform.localPosition = new Vector3(0, 0, -10);
			RuneObj[i].transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
			RuneAni[i] = obj.GetComponent<Animation>();
			// The idle clip is started before the rune is shown a frame later; StartGacha later
			// plays "break1" on the same Animation.
			RuneAni[i].Play("stand");
			yield return null;
			RuneAni[i].gameObject.SetActive(true);
			RuneObj[i].SetActive(true);
			// A single draw shows its rune at 1.5 times scale.
			if(newCharList.Count == 1)
			{
				RuneMain[i].transform.localScale = new Vector3(1.5f,1.5f,1.0f);
			}
			else
			{
				RuneMain[i].transform.localScale = new Vector3(1.0f,1.0f,1.0f);
			}
		}

		// Old drama objects are replaced. Their names must stay "GachaDrama"+number and
		// "GachaDrama"+number+"a", because SpecialDrama finds them by name.
		if( haveDrama )
		{
			if( DramaObj != null ) Destroy( DramaObj );
			if( DramaObj_A != null ) Destroy( DramaObj_A );
			GameObject prefab = Resources.Load("Gacha/GachaDrama"+drama, typeof(GameObject)) as GameObject;
			DramaObj = GameObject.Instantiate(prefab) as GameObject;
			DramaObj.transform.parent = GachaEffectLayer.transform;
			DramaObj.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
			DramaObj.name = "GachaDrama" + drama;
			DramaObj.SetActive(false);

			prefab = Resources.Load("Gacha/GachaDrama"+drama+"a", typeof(GameObject)) as GameObject;
			DramaObj_A = GameObject.Instantiate(prefab) as GameObject;
			DramaObj_A.transform.parent = GachaEffectLayer.transform;
			DramaObj_A.name = "GachaDrama" + drama + "a";
			DramaObj_A.SetActive(false);
		}

		// Replaces the Effect, Magic and Rare children. StartGacha looks up paths such as
		// "Effect/Gacha_Effect01_Prefab" only after later frames, once the destroyed copies are
		// gone, so it finds the new ones.
		if( haveCharFullEff )
		{
			string[] path = {
				"Effect","Magic","Rare"
			};
			for(int i=0; i<path.Length; ++i)
			{
				if (GachaEffectChar.transform.Find(path[i]) != null) Destroy( GachaEffectChar.transform.Find(path[i]).gameObject );
				GameObject prefab = Resources.Load("Gacha/" + path[i], typeof(GameObject)) as GameObject;
				GameObject obj = GameObject.Instantiate(prefab) as GameObject;
				obj.name = path[i];
				obj.transform.parent = GachaEffectChar.transform;
				obj.transform.localPosition = prefab.transform.localPosition;
				obj.SetActive(true);
				GameObject eff = GameObject.Instantiate( obj.GetComponent<GachaEffect>().EffectPrefab ) as GameObject;
				eff.name = obj.GetComponent<GachaEffect>().EffectPrefab.name;
				eff.transform.parent = obj.transform;
				eff.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
				eff.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
				eff.SetActive(false);
			}
		}

		ExitButton.SetActive(false);
		ExitButton2.SetActive(false);
		ContinueButton.SetActive(false);
	}
	/// <summary>
	/// Main reveal coroutine. It runs the black fade, InitGacha and a wait for a tap, then the
	/// staggered rune, egg and effect phases, optional drama, per-character icon reveals with an
	/// optional full-body screen, and finally the result buttons.
	/// </summary>
	IEnumerator StartGacha(List<AS_CharData> newCharList)
	{
		if(tk2dUIManager.Instance != null)
		{
			// Input is off for the whole sequence, except during WaitClick calls.
			tk2dUIManager.Instance.InputEnabled = false;
		}
		yield return null;
		GameObject FullScreenLayer = GameObject.Find("FullScreenOverLay").transform.Find("FullScreen").gameObject;
		UIEffectColor UIeff = FullScreenLayer.transform.Find("ButtonGraphic").GetComponent<UIEffectColor>( ); //黑色fade in out
		FullScreenLayer.SetActive(true);
		UIeff.gameObject.SetActive(true);
		UIeff.FadeIn(Step1BlackScreen);
		// The extra 5 ms makes sure the fade has ended before the layers are swapped behind it.
		yield return new WaitForSeconds(UIeff.LifeTime+0.005f);
		Resources.UnloadUnusedAssets();
		if(TopBarLayer != null)
		{
			TopBarLayer.gameObject.SetActive(false);
		}
		if(MainButtonBar != null)
		{
			MainButtonBar.gameObject.SetActive(false);
		}
		GachaEffectLayer.gameObject.SetActive(true);
		yield return StartCoroutine(InitGacha(newCharList));
		yield return new WaitForSeconds(0.4f);
		UIeff.FadeOut(Step1BlackScreen);
		yield return new WaitForSeconds(UIeff.LifeTime);
		UIeff.gameObject.SetActive(false);
		FullScreenLayer.SetActive(false);
		// Waits for a tap with a 1000-second limit before the runes break.
		yield return StartCoroutine(WaitClick(1000.0f));
		// Both coroutines run alongside the break loop; with the default times, effects start at
		// 1.3 s and eggs at 1.75 s, each staggered by Step2Rune.
		StartCoroutine(GachaEggPopUp( ));
		StartCoroutine(GachaRuneEff( )); //蛋破掉effect
		for(int i=0; i<CharList.Count; i++)
		{
			RuneAni[i].Play("break1");
			yield return null;
			RuneAni[i].gameObject.SetActive(true);
			yield return new WaitForSeconds(Step2Rune);
		}
		// Waits for the last rune's break clip, since it was started last.
		do
		{
			yield return null;
		} while( RuneAni[CharList.Count-1].isPlaying );
		for(int i=0; i<CharList.Count; i++)
		{
			if( RuneObj[i] != null) RuneObj[i].SetActive(false);
		}
		yield return StartCoroutine(SpecialDrama());
		yield return new WaitForSeconds(Step4EggHide);
		for(int i=0; i<CharList.Count; i++)
		{
			CharIcon[i].GetComponent<UIFadeInOut>().ScaleEffect(0.1f, 1.10f, 1.4f);
			Egg[i].SetActive(true);
			EggEffectClass[i].FadeOut();
			RuneEffect[i].SetActive(false);
			Vector3 _v = RuneEffect[i].transform.localScale;
			_v.x = _v.y = 10.0f;
			RuneEffect[i].transform.localScale = _v;
			RuneEffectAni[i].Play("Gacha_C_Eff01"); //蛋 icon出來的effect
			RuneEffectAni[i].gameObject.SetActive(true);
			yield return null;
			RuneEffect[i].SetActive(true);
			CharIcon[i].SetActive(true);
			// For a character that is not new, the inner loop waits for the egg fade-out and the
			// outer loop then exits. For a new character, the inner loop runs one frame and the
			// outer loop waits for the rune effect clip.
			do
			{
				do
				{
					yield return null;
				}while( CharNew[i] == false && EggEffectClass[i].IsFadeOutEnd() == false );
			} while( CharNew[i] == true && RuneEffectAni[i].isPlaying );
			AS_CharacterDefine charDefine = AS_CharacterTable.Instance.characterTable[CharList[i].ID];
			// Full-body reveal for new characters, single draws and Ultra characters; the others
			// only show their icon.
			if (CharNew[i]  //first gacha
				|| (CharList.Count == 1) //single pull
				|| charDefine.UltraFlag //UP pool
				)
			{
				MeshCharFull.renderer.enabled = false;
				UIEffectColor UIeffW = GachaLayer.transform.Find("CoverW").GetComponent<UIEffectColor>();
				UIeffW.FadeIn(Step5WhileScreen);
				yield return new WaitForSeconds( UIeffW.LifeTime+0.010f );
				// Runes are hidden behind the white cover, and only the effects of slots already
				// revealed (j <= i) are turned off.
				for(int j=0; j<CharList.Count; j++)
				{
					if (j <= i) RuneEffect[j].SetActive(false);
					RuneMain[j].SetActive(false);
				}
				Animation GachaLight = GachaEffectChar.transform.Find("Effect/Gacha_Effect01_Prefab").GetComponent<Animation>();
				GachaLight.gameObject.SetActive(false);
				GameObject HighRaraEff = GachaEffectChar.transform.Find("Effect/Gacha_effect01").gameObject;
				HighRaraEff.SetActive(false);
				GameObject Rare = GachaEffectChar.transform.Find("Rare").gameObject;
				Rare.SetActive(false);
				Animation Magic = GachaEffectChar.transform.Find("Magic/Gacha_Effect01_Prefab").GetComponent<Animation>();
				Magic.gameObject.SetActive(false);
				GachaEffectChar.gameObject.SetActive(true);
				if( CharNew[i] )
				{
					Resources.UnloadUnusedAssets();
					yield return StartCoroutine(ShowCutIn(CharList[i].ID));
					yield return new WaitForSeconds(0.5f);
				}
				UIFadeInOut CharFullFadInOut = CharFull.GetComponent<UIFadeInOut>();
				// The full-body texture must be loaded before CharFull is shown, because enabling
				// it starts its color effect.
				yield return StartCoroutine(LoadChar(CharList[i].ID,CharNew[i]));
				CharFullFadInOut.ScaleEffect(0.01f, 1.05f, 1.5f);
				CharFull.gameObject.SetActive(true);
				GachaLight.gameObject.SetActive(false);
				GachaLight.Play("Gacha_D_EFF01");
				Magic.Play("Gacha_E_Magic");
				// Magic is hidden for a frame after Play and then shown again, and GachaLight is
				// shown only then.
				yield return null;
				Magic.gameObject.SetActive(false);
				GachaLight.gameObject.SetActive(true);
				Magic.gameObject.SetActive(true);
				HighRaraEff.SetActive( charDefine.rare >= 4 );

                // Plays the first appear voice line only when one exists and character voices are
                // enabled.
                if( charDefine.Voice.Appear.Count > 0 && AS_GlobalData.Instance.CharVoiceEnabled )
                {
                    this.gameObject.GetComponent<AS_VoicePlayer>().Play( charDefine.Voice.Appear[0] );
                }

				UIeffW.FadeOut(Step5WhileScreen);

				do
				{
					yield return null;
				} while( CharFullFadInOut.IsScaleEnd() == false);
				GameObject Rara = Rare.transform.Find("Gacha_Effect02_Prefab").gameObject;
				Rara.SetActive(true);
				// Indexed by rarity: 0 to 2 give "Get", 3 gives "Rare01", 4 gives "SuperRare01",
				// and 5 to 8 give "UltraRare01".
				string[] aniName = { "Get","Get","Get","Rare01","SuperRare01","UltraRare01","UltraRare01","UltraRare01","UltraRare01" };
				Rara.GetComponent<Animation>().Play(aniName[charDefine.rare]);
				yield return null;
				Rare.SetActive(true);
				do
				{
					yield return null;
				} while( UIeffW.IsEnd( ) == false);
				UIeffW.gameObject.SetActive(false);

				// Advances on a tap or after 3 seconds. Multi-draws then return to the rune grid,
				// while a single draw keeps the character screen.
				yield return StartCoroutine(WaitClick(3.0f));
				if(CharList.Count > 1)
				{
					GachaEffectChar.SetActive(false);
					for(int j=0; j<CharList.Count; j++)
					{
						RuneMain[j].SetActive(true);
					}
				}
			}
		}
		yield return new WaitForSeconds(1.0f);
		if(CharList.Count == 1)
		{
			// A single draw opens the character status view automatically.
			AS_CharStatusClass.Show(CharList[0]);
		}
		if(tk2dUIManager.Instance != null)
		{
			tk2dUIManager.Instance.InputEnabled = true;
		}
		if( DownloadPatch )
		{
			ExitButton2.SetActive(true);
		}
		else
		{
			ExitButton.SetActive(true);
			if(ContinueButton != null)
			{
				ContinueButton.SetActive(true);
			}
		}
		for(int i=0; i<CharList.Count; i++)
		{
			GameObject infoBn = CharIcon[i].transform.Find("InfoButton").gameObject;
			infoBn.SetActive(true);
		}
	}
	/// <summary>
	/// Fades to black, frees all slot objects, restores the bars, returns to the right menu or
	/// reloads the game, fades back, and destroys the gacha layer.
	/// </summary>
	IEnumerator ExitGacha()
	{
		GameObject FullScreenLayer = GameObject.Find("FullScreenOverLay").transform.Find("FullScreen").gameObject;
		UIEffectColor UIeff = FullScreenLayer.transform.Find("ButtonGraphic").GetComponent<UIEffectColor>( ); //黑色fade in out
		FullScreenLayer.SetActive(true);
		UIeff.FadeIn(Step1BlackScreen);
		yield return new WaitForSeconds(UIeff.LifeTime+0.01f);
		GachaEffectLayer.gameObject.SetActive(false);
		GachaEffectChar.gameObject.SetActive(false);
		FreeRune();
		yield return new WaitForSeconds(0.4f);
		if(TopBarLayer != null)
		{
			TopBarLayer.gameObject.SetActive(true);
		}
		if(MainButtonBar != null)
		{
			MainButtonBar.gameObject.SetActive(true);
		}
		if(DownloadPatch == true)
		{
			ReEnterGame();
		}
		else
		{
			if(AS_GlobalData.Instance.newGachaEnabled)
			{
				// The gacha menu is shown only if it still has a live instance.
				if(AS_GachaMainExClass.instance)
				{
					AS_GachaMainExClass.instance.ShowFromEffect();
				}
			}
			else
			{
				if(AS_GachaMainClass.instance)
				{
					AS_GachaMainClass.instance.Show();
				}
			}
		}
		UIeff.FadeOut(Step1BlackScreen);
		yield return new WaitForSeconds(UIeff.LifeTime);
		UIeff.gameObject.SetActive(false);
		FullScreenLayer.SetActive(false);
		// Runs last, after the fade-out, so the overlay is cleared before the layer is destroyed.
		DestroyUI();
	}
	/// <summary>
	/// Enables input only while waiting; tc is in seconds, so with 3.0 at 60 fps it lasts about 180
	/// frames unless a tap comes first.
	/// </summary>
	IEnumerator WaitClick(float tc)
	{
		isClick = false;
		if(tk2dUIManager.Instance != null)
		{
			tk2dUIManager.Instance.InputEnabled = true;
		}
		do
		{
			tc -= Time.deltaTime;
			yield return null;
		} while( (isClick == false) && (tc > 0.0f) );
		isClick = false;
		if(tk2dUIManager.Instance != null)
		{
			tk2dUIManager.Instance.InputEnabled = false;
		}
	}
	/// <summary>
	/// Eggs appear Step3EggPopUp after the start, one slot every Step2Rune; with three characters
	/// and the default times, at 1.75, 2.0 and 2.25 seconds.
	/// </summary>
	IEnumerator GachaEggPopUp( )
	{
		yield return new WaitForSeconds(Step3EggPopUp);
		for(int i=0; i<CharList.Count; i++)
		{
			Egg[i].SetActive(true);
			EggEffectClass[i].PopUp();
			yield return new WaitForSeconds(Step2Rune);
		}
	}
	/// <summary>
	/// Scales each effect to 10 on X and Y and starts its clip while hidden, then shows it a frame
	/// later.
	/// </summary>
	IEnumerator GachaRuneEff( )
	{
		yield return new WaitForSeconds(Step3RuneEff);
		for(int i=0; i<CharList.Count; i++)
		{
			RuneEffect[i].SetActive(false);
			Vector3 _v = RuneEffect[i].transform.localScale;
			_v.x = _v.y = 10.0f;
			RuneEffect[i].transform.localScale = _v;
			RuneEffectAni[i].Play("Gacha_A_Eff01");
			yield return null;
			RuneEffectAni[i].gameObject.SetActive(true);
			RuneEffect[i].SetActive(true);
			yield return new WaitForSeconds(Step2Rune);
		}
	}

	/// <summary>
	/// Plays at most once per draw: the first slot with drama shows the full-screen object for 2.3
	/// s, then moves the "a" object onto each drama slot in turn for 0.75 s before the loop breaks.
	/// </summary>
	IEnumerator SpecialDrama( )
	{
		for(int i=0; i<CharDrama.Count; i++)
		{
			if( CharDrama[i] > 0 )
			{
				GameObject drm = GachaEffectLayer.transform.Find("GachaDrama" + CharDrama[i]).gameObject;
				drm.SetActive(true);
				Animator ani = drm.GetComponent<Animator>( );
				yield return new WaitForSeconds(2.3f);
				drm.SetActive(false);

				if (GachaEffectLayer.transform.Find("GachaDrama" + CharDrama[i] + "a") != null)
				{
					drm = GachaEffectLayer.transform.Find("GachaDrama" + CharDrama[i] + "a").gameObject;
					for (int j=0; j<CharDrama.Count; j++)
					{
						if( CharDrama[j] > 0 )
						{
							drm.transform.parent = RuneMain[j].transform;
							drm.transform.localPosition = new Vector3( 0.0f, 0.0f, -5.0f );
							drm.SetActive(true);
							ani = drm.GetComponent<Animator>( );
							yield return new WaitForSeconds(0.75f);
							Egg[j].transform.Find("SpriteS").gameObject.SetActive(false);
							drm.SetActive(false);
						}
					}
					// The moved object is put back under the layer so it is not destroyed with a
					// rune root.
					drm.transform.parent = GachaEffectLayer.transform;
					drm.SetActive(false);
				}
				yield return new WaitForSeconds(0.5f);
				break;
			}
		}
	}

	/// <summary>
	/// Loads the cut-in collection for charID; the sprite name pads the ID to four digits, so 37
	/// becomes "Cut-in_Monster0037". If the collection is null, it logs and only clears the
	/// backgrounds.
	/// </summary>
	IEnumerator ShowCutIn(int charID)
	{
		GameObject cutin = GachaEffectChar.transform.Find("CutIn").gameObject;
		cutin.SetActive(true);
		cutin.renderer.enabled = false;//not show
		GameObject BG0 = GachaEffectChar.transform.Find("BG0").gameObject;
		BG0.SetActive(false);
		GameObject BG1 = GachaEffectChar.transform.Find("BG1").gameObject;
		BG1.SetActive(false);
		tk2dSprite	SpriteCutin	= cutin.GetComponent<tk2dSprite>( );
		UIFadeInOut cutinEff	= cutin.GetComponent<UIFadeInOut>( );
		TextureLoaderClass	CutinLoader = cutin.GetComponent<TextureLoaderClass>( );
		CutinLoader.Reset();
		CutinLoader.CharCutin(charID);
		while( CutinLoader.Loaded == false ) yield return null;
		tk2dSpriteCollectionData data = CutinLoader.Collection;
		// The loader is reset right after the collection is taken, so the next cut-in load starts
		// clean.
		CutinLoader.Reset();
		do
		{
			if( data != null)
			{
				cutin.renderer.enabled = true;
				SpriteCutin.SetSprite(data, "Cut-in_Monster"+string.Format("{0:D4}",charID));
				// The picture slides in, holds for Step6CutinWait, slides out while BG0 switches
				// to BG1, then waits Step7CharNWhileScreen.
				cutinEff.MoveEffect(1300.0f, 0.0f, 2000.0f);
				SpriteCutin.gameObject.SetActive(true);
				GachaEffectChar.SetActive(true);
				BG0.SetActive(true);
				do
				{
					yield return null;
				} while( cutinEff.IsMoveEnd() == false);
				yield return new WaitForSeconds(Step6CutinWait);
				cutinEff.MoveEffect(0.0f, -1200.0f, 2000.0f);
				BG0.SetActive(false);
				BG1.SetActive(true);
				yield return new WaitForSeconds(Step7CharNWhileScreen);
			}
			else
			{
				AS_Log.Log("load collection error " + charID);
			}
		} while( false );
		BG1.SetActive(false);
		BG0.SetActive(false);
		cutin.SetActive(false);
	}
	/// <summary>
	/// Loads the full-body texture, sizes the quad to the texture's pixel size, and raises it by
	/// half its height so its bottom edge rests on the CharFull origin.
	/// </summary>
	IEnumerator LoadChar( int charID, bool newChar )
	{
		TextureLoaderClass	Loader = this.gameObject.GetComponent<TextureLoaderClass>( );
		Loader.CharFull(charID);
		while( Loader.Loaded == false ) yield return null;
		MeshCharFull.renderer.enabled = true;
		MeshCharFull.renderer.material.mainTexture = Loader.texture;
		Loader.Reset();
		MeshCharFull.renderer.enabled = (MeshCharFull.renderer.material.mainTexture != null);
		if( MeshCharFull.renderer.material.mainTexture != null )
		{
			MeshCharFull.transform.localScale = new Vector3(MeshCharFull.renderer.material.mainTexture.width, MeshCharFull.renderer.material.mainTexture.height, 1);
			MeshCharFull.transform.localPosition = new Vector3(0.0f, MeshCharFull.renderer.material.mainTexture.height*0.5f,0);
			// CharFull's Y depends on the texture height: 1024 gives -375, 512 gives -275, and any
			// other height gives -235.
			float height = -375;
			if(MeshCharFull.renderer.material.mainTexture.height == 1024)
			{
				height = height;
			}
			else if(MeshCharFull.renderer.material.mainTexture.height == 512)
			{
				height += 100;
			}
			else
			{
				height += 140;
			}
			Vector3 _v = CharFull.transform.localPosition;
			_v.y = height;
			CharFull.transform.localPosition = _v;
			UIEffectColor CharFullColor = MeshCharFull.GetComponent<UIEffectColor>();
			// A new character starts from a dark tint and others from white, both at 0.8 alpha;
			// the effect lasts 1.5 s and runs when CharFull is next enabled.
			if(newChar)
			{
				CharFullColor.ColorStart = new Color(0,0,0,0.8f);
			}
			else
			{
				CharFullColor.ColorStart = new Color(1,1,1,0.8f);
			}
			CharFullColor.LifeTime = 1.5f;
			CharFullColor.PlayOnEnable = true;
		}
	}
	/// <summary>
	/// Sets the flags the loading scene reads and leaves for it, ending this UI along with the
	/// scene.
	/// </summary>
	public void ReEnterGame( )
	{
		AS_GlobalData.Instance.firstDownloadPatch = true;
		AS_GlobalData.Instance.haveMiniGameReward = true;
		AS_GlobalData.Instance.nextScene = AS_NextScene.AS_NOWSTOCKROOM;
		Application.LoadLevel("AS_LoadingScene");
	}
	
	/// <summary>
	/// Builds a random local character list for GachaCount characters, capped at MaxGacha, without
	/// contacting the server; slot 5 is always ID 105.
	/// </summary>
	void debugGacha()
	{
		int debugCharNum = GachaCount;

		if( debugCharNum < 0) debugCharNum = 1;
		if( debugCharNum > MaxGacha) debugCharNum = MaxGacha;

		List<AS_CharData> debugNewCharList = new List<AS_CharData>();
		for(int i=0; i<debugCharNum; i++)
		{
			AS_CharData cData = new AS_CharData();
			cData.ID = Random.Range(0,3) != 0 ? 37 : ( Random.Range(0,3) != 0 ? 19 : ( Random.Range(0,1) == 0 ? 287 : 288 ) );
			if( i == 5 ) cData.ID = 105;
			debugNewCharList.Add(cData);
		}

		AS_BackBarClass.Hide();

		// Friend or rare styling in debug mode comes from debugFriend instead of the last real
		// draw.
		GachaFriend = debugFriend;
		StartCoroutine(StartGacha(debugNewCharList));
	}
}
