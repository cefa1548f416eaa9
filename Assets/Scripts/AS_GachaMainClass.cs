/*
 * Drives the gacha (random character draw) screen: it builds and shows the panel, sends draw
 * requests to the server, and hands the returned characters to AS_GachaEffectClass for the reveal
 * animation. A click handler checks the currency and the tutorial state, then starts a coroutine
 * that sends an AS_Client command and polls it each frame. On a timeout or a parse error it
 * re-enters through a parameterless retry method via AS_ConnectingMsgClass.ReConnecting. When the
 * screen is shown, LoadBanner picks the first banner whose time window contains server time and
 * loads its image, downloading it first if needed. During the tutorial, a chain of per-file
 * downloads shares one set of fields, so the files are fetched strictly one after another before
 * the reveal.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_GachaMainClass : MonoBehaviour {
	/// <summary>
	/// Upper bound on how many fake characters debugGacha builds, whatever debugCount says.
	/// </summary>
	private static readonly int MaxGacha = 11;

	public GameObject GachaLayer;

	public bool isDebug = false;
	public bool debugFriend = false;

	/// <summary>
	/// Durations in seconds, set in the inspector. This class reads only Step1BlackScreen, as the
	/// length of the black full-screen fade that starts every draw presentation.
	/// </summary>
	public float Step1BlackScreen = 0.5f;
	public float Step2Rune = 0.25f;
	public float Step3RuneEff = 1.3f;	// no use now
	public float Step3EggPopUp= 1.75f;
	public float Step4EggHide = 0.9f;	// no use
	public float Step5WhileScreen = 0.5f;
	public float Step6CutinWait = 0.5f;
	public float Step7CharNWhileScreen = 0.5f;
	// Dev only
	public int debugCount = 1;

	/// <summary>
	/// Filled only by debugGacha with fake draws; server draws pass the command's own list instead.
	/// </summary>
	private List<AS_CharData> CharList = new List<AS_CharData>();

	private GameObject TitleLayer;
	private GameObject RunePrefab;

	private GameObject TopBarLayer;
	private GameObject MainButtonBar;

	private GameObject MainGachaInfo;

	private tk2dTextMesh TextMeshInfoPointF;	// info friend point
	private tk2dTextMesh TextMeshInfoPoint;		// info magic star number
	private tk2dTextMesh TextMeshInfoTicket;	// info magic stone number
	private TextMesh TextMeshInfoDec;			// friend referral code

	private GameObject Info2Layer;
	private GameObject BannerLayer;
	private MeshRenderer MeshBanner;
	/// <summary>
	/// Index into AS_GachaBannerDefine.instance.BannerList of the banner chosen by LoadBanner, or
	/// -1 when none is active. BannerClick range-checks it before use.
	/// </summary>
	private int CurBanner = -1;

	private UIFadeInOut Info1FadeInOut;
	private UIFadeInOut Info2FadeInOut;

	private GameObject GachaConfirm;		// friend gacha confirm layer
	private UIFadeInOut ConfirmFadeInOut;

	private GameObject GachaConfirm1;		// normal gacha confirm layer
	private UIFadeInOut Confirm1FadeInOut;

	/// <summary>
	/// DownloadPatch is set only by the tutorial branch of OneGachaClick and makes a successful
	/// rare draw fetch the first new character's assets first. The fields after it are shared by
	/// every DownloadX method, so only one download can be in flight at a time.
	/// </summary>
	private bool DownloadPatch = false;
	private int DownloadCharID = -1;
	private bool DownloadComplete = false;
	private string DownloadFolder;
	private string DownloadName;
	private System.Action DownLoadCB;
	private int DownloadError;
	private string DownloadMD5;

	/// <summary>
	/// Kept by NormalGacha so that ClientRareGacha, which takes no arguments and serves as a
	/// reconnect callback, resends the same count and ticket choice.
	/// </summary>
	private int GachaCount;
	private bool GachaTicket;

	private float waitTime;

	public static AS_GachaMainClass instance;
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	void Awake() {
		// Set before anything else, so that CreateUI can call CalcSize on the new object right
		// after instantiating it.
		instance = this;

		// Both bars are optional; Show null-checks them before toggling.
		if(GameObject.Find("TopBar")!=null) {
			TopBarLayer = GameObject.Find("TopBar").gameObject;
		}
		if(GameObject.Find("MainButtonBar")!=null) {
			MainButtonBar = GameObject.Find("MainButtonBar").gameObject;
		}

		TitleLayer = GachaLayer.transform.Find("Title").gameObject;
		MainGachaInfo = GachaLayer.transform.Find("MainGachaInfo").gameObject;
		Transform layer1 = MainGachaInfo.transform.Find("Info1");
		Info1FadeInOut = layer1.GetComponent<UIFadeInOut>();
		TextMeshInfoPointF = layer1.transform.Find("PointF").GetComponent<tk2dTextMesh>();
		TextMeshInfoPoint 	= layer1.transform.Find("Point").GetComponent<tk2dTextMesh>();
		TextMeshInfoTicket 	= layer1.transform.Find("Ticket").GetComponent<tk2dTextMesh>();
		TextMeshInfoDec 	= layer1.transform.Find("Dec").GetComponent<TextMesh>();
		Info2Layer = MainGachaInfo.transform.Find("Info2").gameObject;
		Info2FadeInOut = Info2Layer.transform.GetComponent<UIFadeInOut>();

		BannerLayer = Info2Layer.transform.Find("Banner").gameObject;
		MeshBanner 	= BannerLayer.transform.Find("Banner").GetComponent<MeshRenderer>();
		// Forces an unlit alpha-blended shader with a white tint, so banner images show in their
		// own colours with transparency.
		MeshBanner.renderer.material.shader = Shader.Find ("Unlit Texture Alpha Blended");
		MeshBanner.renderer.material.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

		GachaConfirm = GachaLayer.transform.Find("GachaConfirm").gameObject;

		ConfirmFadeInOut = GachaConfirm.GetComponent<UIFadeInOut>();

		GachaConfirm1 = GachaLayer.transform.Find("GachaConfirm1").gameObject;

		Confirm1FadeInOut = GachaConfirm1.GetComponent<UIFadeInOut>();
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	void Start() {
		// Japanese text wraps at 22 per line, other languages at 19.
		if(AS_ProjectSetting.Instance.localization==AS_Localization.kJp) {
			TextMeshInfoDec.text = StringCommand.LimitMultiLine(ST.sys(613),22);
		} else {
			TextMeshInfoDec.text = StringCommand.LimitMultiLine(ST.sys(613),19);
		}

		GachaConfirm1.transform.Find("Des").GetComponent<TextMesh>().text= StringCommand.LimitMultiLine(ST.sys(614),20);
		GachaConfirm.transform.Find("Des").GetComponent<TextMesh>().text = StringCommand.LimitMultiLine(ST.sys(615),20);
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	void OnDestroy() {
		instance = null;
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	public static void CreateUI() {
		// Builds the layer only once; the prefab's Awake sets instance during Instantiate, which
		// is why instance is usable two lines later.
		if(instance == null) {
			GameObject layerPrefab = Resources.Load("UIPrefabs/GachaLayer", typeof(GameObject)) as GameObject;

			GameObject go = GameObject.Instantiate(layerPrefab) as GameObject;

			// Parents the layer under the main UI camera's middle-centre anchor but keeps the
			// prefab's own local offset.
			go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			go.transform.localPosition = layerPrefab.transform.localPosition;

			instance.CalcSize();

			// Left inactive; Show activates GachaLayer and fills it.
			go.SetActive(false);
		}
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	public static void DestroyUI() {
		if(instance != null) {
			// Destroys the whole layer; OnDestroy would clear instance too, but clearing it here
			// lets CreateUI rebuild at once.
			GameObject.Destroy(instance.GachaLayer);
			instance = null;
		}
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void CalcSize() {
		// Shifts Info2 up as the UI height shrinks below 1920. For example, 1920 gives y = -140
		// and 1620 gives -140 + 300*140/300 = 0.
		int Hight = ScreenCmd.HightUI();
		Vector3 pos = Info2Layer.transform.localPosition;
		pos.y = -140f + (1920-Hight) * 140f / 300f;
		Info2Layer.transform.localPosition = pos;
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	public void Show() {
		GachaLayer.SetActive(true);

		// Counters are read fresh from global data on every show, since draws elsewhere change
		// them.
		TextMeshInfoPoint.text 	= AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
		TextMeshInfoPointF.text	= AS_GlobalData.Instance.playerData.friendPoint.ToString();
		TextMeshInfoTicket.text = AS_GlobalData.Instance.systemItem.gachaTicket.ToString();

		AS_BackBarClass.Show(TitleLayer);

		MainGachaInfo.SetActive(true);
		// Info1 slides in from the left and Info2 from the right, from a 1100-unit offset to their
		// rest positions.
		Info1FadeInOut.MoveEffect(-1100.0f, 0.0f, UIFadeInOut.DefSpeed, true);
		Info2FadeInOut.MoveEffect(1100.0f, 0.0f, UIFadeInOut.DefSpeed, true);

		GachaConfirm.SetActive(false);
		GachaConfirm1.SetActive(false);

		// Clears the re-entry guard of StartFadeOut, so a hide started after this show can run.
		WaitFadeOut = false;

		if(TopBarLayer!=null) {
			TopBarLayer.gameObject.SetActive(true);
		}

		if(MainButtonBar!=null) {
			MainButtonBar.gameObject.SetActive(true);
		}

		// Informs the tutorial that the gacha screen opened. While the tutorial's gacha step is
		// active the banner is not loaded, so no network request competes with it.
		AS_TutorialClass.Gacha(0);

		if(AS_TutorialClass.Gacha()==false) {
			CliendLoadBanner();
		}
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	public void Hide() {
		// Runs as a coroutine so the slide-out can finish before the layer is deactivated.
		StartCoroutine(StartFadeOut());
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private bool WaitFadeOut = false;
	IEnumerator StartFadeOut() {
		// Guards against a second Hide starting another slide-out while one is running.
		if(WaitFadeOut == true) {
			yield break;
		}

		WaitFadeOut = true;

		GachaConfirm.SetActive(false);
		GachaConfirm1.SetActive(false);

		AS_BackBarClass.Hide();

		// The info panels slide out only if still visible; after a draw they are already hidden,
		// and the wait loop below then sees the move as ended.
		if(MainGachaInfo.activeSelf) {
			Info1FadeInOut.MoveEffect(0.0f, -1100.0f, UIFadeInOut.DefSpeed, false);
			Info2FadeInOut.MoveEffect(0.0f,  1100.0f, UIFadeInOut.DefSpeed, false);
		}
		// wait fade out...
		do {
			yield return null;
		} while(Info1FadeInOut.IsMoveEnd() == false);

		// Only Info1's movement is awaited; both panels use the same speed.
		WaitFadeOut = false;

		// Puts TitleLayer back under GachaLayer, so that deactivating GachaLayer also hides it.
		TitleLayer.transform.parent = GachaLayer.transform;

		GachaLayer.SetActive(false);

		// Tells the main button bar the screen has finished closing, after the layer is inactive.
		AS_MainButtonBarClass.instance.HideComplete();
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	public void BackButtonDown() {
		// Closes at most one confirm dialog per press, the friend one first. With neither open,
		// the press does nothing here.
		if(GachaConfirm.activeSelf) {
			GachaConfirm.SetActive(false);
			return;
		} else if(GachaConfirm1.activeSelf) {
			GachaConfirm1.SetActive(false);
			return;
		}
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	public void BannerClick() {
		// -1 means no banner was active when LoadBanner ran.
		if(CurBanner<0) {
			return;
		}
		if(CurBanner>=AS_GachaBannerDefine.instance.BannerList.Count) {
			return;
		}
		// Do Command
		AS_BannerCommandClass.Cmd(AS_GachaBannerDefine.instance.BannerList[CurBanner].Type, AS_GachaBannerDefine.instance.BannerList[CurBanner].value, AS_GachaBannerDefine.instance.BannerList[CurBanner].valueStr);
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
 	public void FriendConfirmButtonClick() {
		// Blocks the draw only when the character count already exceeds the limit, so being
		// exactly at the limit still allows it, and shows a dialog instead.
		if(AS_GlobalData.Instance.charData.Count > AS_GlobalData.Instance.playerData.characterListLimit) {
			AS_MessageDialog2Class.CreateUI();
			AS_MessageDialog2Class.instance.Show();
			return;
		}

		GachaConfirm.SetActive(true);

		GachaConfirm.transform.Find("Point").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.playerData.friendPoint.ToString();

		// Friend points buy draws at 200 each, clamped to 2..9. For example, 1300 points gives 6
		// draws for 1200 Pt, 3000 gives 9, and 150 gives 0, raised to 2, so NineFrinedGachaClick
		// will refuse it.
		int Count = AS_GlobalData.Instance.playerData.friendPoint/200;
		Count = (Count<2) ? 2 : (Count>9) ? 9 : Count;
		GachaConfirm.transform.Find("NineButton/ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text = Count.ToString();

		GachaConfirm.transform.Find("PointCount").GetComponent<tk2dTextMesh>().text = "Pt "+(Count*200);

		ConfirmFadeInOut.ScaleEffect(0.2f, false);
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	public void NormalConfirmButtonClick() {
		if(AS_GlobalData.Instance.charData.Count > AS_GlobalData.Instance.playerData.characterListLimit) {
			AS_MessageDialog2Class.CreateUI();
			AS_MessageDialog2Class.instance.Show();
			return;
		}
		// Notifies the tutorial of this dialog first, so the Gacha() check below sees its current
		// state.
		AS_TutorialClass.Gacha(1);

		// The ticket button replaces the stone button only when tickets are held and no tutorial
		// runs; the count is shown in brackets.
		if(AS_GlobalData.Instance.systemItem.gachaTicket>0 && (AS_TutorialClass.Gacha()==false)) {
			GachaConfirm1.transform.Find("GachaButton").gameObject.SetActive(false);
			GachaConfirm1.transform.Find("TicketButton").gameObject.SetActive(true);
			GachaConfirm1.transform.Find("TicketButton/ButtonGraphic/Count").GetComponent<tk2dTextMesh>().text = "("+AS_GlobalData.Instance.systemItem.gachaTicket+")";
		} else {
			GachaConfirm1.transform.Find("GachaButton").gameObject.SetActive(true);
			GachaConfirm1.transform.Find("TicketButton").gameObject.SetActive(false);
		}

		GachaConfirm1.SetActive(true);

		GachaConfirm1.transform.Find("Point").GetComponent<tk2dTextMesh>().text = AS_GlobalData.Instance.playerData.totalMagicStone.ToString();

		Confirm1FadeInOut.ScaleEffect(0.2f, false);
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	public void OneFrinedGachaClick() {
		// In debug mode every draw button plays fake results locally and sends nothing.
		if(isDebug) { debugGacha(); return; }
		if(AS_GlobalData.Instance.playerData.friendPoint >= 200) {
			AS_ConnectingMsgClass.Show();
			AS_Client.NewSeqNo();
			ClientFriendGacha_1();
		} else {
			AS_MessageClass.ShowSys(601);
		}
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	public void NineFrinedGachaClick() {
		if(isDebug) { debugGacha(); return; }
		// Same 2..9 clamp as the confirm dialog, so the required cost here is the cost that dialog
		// showed.
		int Count = AS_GlobalData.Instance.playerData.friendPoint/200;
		Count = (Count<2) ? 2 : (Count>9) ? 9 : Count;

		if(AS_GlobalData.Instance.playerData.friendPoint >= 200*Count) {
			AS_ConnectingMsgClass.Show();
			AS_Client.NewSeqNo();
			ClientFriendGacha_9();
		} else {
			AS_MessageClass.ShowSys(601);
		}
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	public void DailyFrinedGachaClick() {
		// Outside debug mode this handler does nothing.
		if(isDebug) { debugGacha(); return; }
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void NormalGacha(int count, bool ticket) {
		// Stored before the checks, so a later reconnect retry uses these values.
		GachaCount = count;
		GachaTicket = ticket;

		// Ticket draws need one ticket per draw. Stone draws cost 5 magic stones each, so 9 draws
		// need 45. Each check shows a message and sends nothing on a shortfall.
		if(ticket == true) {
			if(AS_GlobalData.Instance.systemItem.gachaTicket<count) {
				AS_MessageClass.ShowSys(912);
				return;
			}
		} else {
			if(AS_GlobalData.Instance.playerData.totalMagicStone<5*count) {
				AS_MessageClass.ShowSys(602);
				return;
			}
		}
		AS_ConnectingMsgClass.Show();
		AS_Client.NewSeqNo();
		ClientRareGacha();
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	public void OneGachaClick() {
		// In the tutorial the draw is routed through the tutorial, which gets this method as its
		// completion callback, and the first-character asset download is armed for the coming rare
		// draw.
		if(AS_TutorialClass.Gacha()) {
			AS_TutorialClass.instance.GachaEnd(OneGachaClick);
			DownloadPatch = true;
			return;
		}

		if(isDebug) { debugGacha(); return; }

		NormalGacha(1, false);
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	public void NineGachaClick() {
		// Nine-draw and ticket draws are ignored while the tutorial runs.
		if(AS_TutorialClass.Gacha()) {
			return;
		}

		if(isDebug) { debugGacha(); return; }

		NormalGacha(9, false);
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	public void TicketGachaClick() {
		if(AS_TutorialClass.Gacha()) {
			return;
		}

		if(isDebug) { debugGacha(); return; }

		NormalGacha(1, true);
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void ClientRareGacha() {
		// Reads the stored fields, not parameters, so the same request can be repeated from a
		// reconnect.
		StartCoroutine( SendClientRareGacha(GachaCount, GachaTicket) );
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	IEnumerator SendClientRareGacha(int count, bool ticket) {
		// Send Log
		if(count==9) {
			// Analytics events are sent before the request, so a retry through ClientRareGacha
			// sends them again. The stone events name 45 for nine draws and 5 otherwise, matching
			// the 5-per-draw cost.
			AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "gachaexecute9");
			if(!ticket) {
				AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "cubeuse45");
			}
		} else {
			AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "gachaexecute");
			if(!ticket) {
				AS_Statistics.SendEvent(AS_StatisticsType.BOTH, "cubeuse5");
			}
		}

		AS_ClientRareGacha	command = new AS_ClientRareGacha();
		// The third argument is always 1 from this class.
		command.Execute(count, ticket, 1);

		do {
			yield return null;

			if(command.IsTimeout()) {
				// On timeout ReConnecting gets ClientRareGacha as its retry callback, and this
				// coroutine ends; the retry starts a fresh one.
				AS_ConnectingMsgClass.ReConnecting(ClientRareGacha);
				yield break;
			}
		} while(!command.CheckReply());

		// Counters are refreshed as soon as any reply arrives, before the parse and result checks.
		TextMeshInfoPoint.text 	= AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
		TextMeshInfoPointF.text	= AS_GlobalData.Instance.playerData.friendPoint.ToString();
		TextMeshInfoTicket.text = AS_GlobalData.Instance.systemItem.gachaTicket.ToString();

		AS_ConnectingMsgClass.hide();

		// A reply that cannot be parsed is treated like a timeout: the connecting message is shown
		// again and the same request is retried.
		if(command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientRareGacha);
			yield break;
		}

		if(command.result) {
			// HIMTS
			if(DownloadPatch) {
				// In the tutorial the reveal waits until the first new character's data, images
				// and voice are on disk.
				yield return StartCoroutine(coDownloadPatch(command.newCharList[0].ID));
			}

			AS_GlobalData.Instance.AddHimts(AS_Define.UI_HIMTS_CHAR);
			AS_BackBarClass.Hide();
			// Fades a shared full-screen overlay to black, hides every gacha panel, then lets
			// AS_GachaEffectClass play the reveal. The same sequence appears in the friend and
			// debug paths.
			GameObject FullScreenLayer = GameObject.Find("FullScreenOverLay").transform.Find("FullScreen").gameObject;
			UIEffectColor	UIeff = FullScreenLayer.transform.Find("ButtonGraphic").GetComponent<UIEffectColor>();
			FullScreenLayer.SetActive(true);
			UIeff.FadeIn(Step1BlackScreen);

			MainGachaInfo.SetActive(false);
			GachaConfirm.SetActive(false);
			GachaConfirm1.SetActive(false);

			AS_GachaEffectClass.CreateUI();
			AS_GachaEffectClass.instance.DownloadPatch = DownloadPatch;
			// DownloadPatch is passed on so the effect can tell the tutorial draw apart; the 0 and
			// the count go with the list.
			AS_GachaEffectClass.instance.ShowRare(command.newCharList, 0, ticket, count);
		} else {
			AS_Log.Error("Fail to gacha");
			AS_MessageDialogClass.Show(command.promptMsg);
		}
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void ClientFriendGacha_1() {
		StartCoroutine( SendClientFriendGacha(1) );
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void ClientFriendGacha_9() {
		// Recomputes the count from current points rather than reusing an earlier value, so a
		// retry matches the player's present balance.
		int Count = AS_GlobalData.Instance.playerData.friendPoint/200;
		Count = (Count<2) ? 2 : (Count>9) ? 9 : Count;

		StartCoroutine( SendClientFriendGacha(Count) );
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	IEnumerator SendClientFriendGacha(int count) {
		AS_ClientFriendGacha	command = new AS_ClientFriendGacha();
		command.Execute(count);

		do {
			yield return null;

			if(command.IsTimeout()) {
				// Chooses the retry path by count: a count of 1 retries the single draw, and any
				// other count retries the multi draw, which recomputes its count.
				if(count==1) {
					AS_ConnectingMsgClass.ReConnecting(ClientFriendGacha_1);
				} else {
					AS_ConnectingMsgClass.ReConnecting(ClientFriendGacha_9);
				}
				yield break;
			}
		} while(!command.CheckReply());

		TextMeshInfoPoint.text 	= AS_GlobalData.Instance.playerData.totalMagicStone.ToString();
		TextMeshInfoPointF.text	= AS_GlobalData.Instance.playerData.friendPoint.ToString();
		TextMeshInfoTicket.text = AS_GlobalData.Instance.systemItem.gachaTicket.ToString();

		if(AS_TutorialClass.Gacha()) {
		}
		AS_ConnectingMsgClass.hide();

		if(command.ParseError()) {
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			if(count==1) {
				AS_ConnectingMsgClass.ReConnecting(ClientFriendGacha_1);
			} else {
				AS_ConnectingMsgClass.ReConnecting(ClientFriendGacha_9);
			}
			yield break;
		}

		if(command.result) {
			// HIMTS
			AS_GlobalData.Instance.AddHimts(AS_Define.UI_HIMTS_CHAR);

			AS_BackBarClass.Hide();
			// Same overlay fade and panel hiding as the rare path, but no tutorial download and no
			// ticket flag.
			GameObject FullScreenLayer = GameObject.Find("FullScreenOverLay").transform.Find("FullScreen").gameObject;
			UIEffectColor	UIeff = FullScreenLayer.transform.Find("ButtonGraphic").GetComponent<UIEffectColor>();
			FullScreenLayer.SetActive(true);
			UIeff.FadeIn(Step1BlackScreen);

			MainGachaInfo.SetActive(false);
			GachaConfirm.SetActive(false);
			GachaConfirm1.SetActive(false);

			AS_GachaEffectClass.CreateUI();
			AS_GachaEffectClass.instance.ShowFriend(command.newCharList, count);
		} else {
			AS_Log.Error("Fail to gacha");
			AS_MessageDialogClass.Show(command.promptMsg);
		}
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	public void BuyButtonClick() {
		AS_MainButtonBarClass.instance.ToShop();
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	public void SkipAll() {
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void CliendLoadBanner() {
		// Wrapped so ReConnecting can restart the whole banner selection with a parameterless
		// callback.
		StartCoroutine( LoadBanner() );
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	IEnumerator LoadBanner() {
		string	filename = string.Empty;

		// Reset first, so that a click during loading or after a failed pick does nothing.
		CurBanner = -1;

		DateTime TimeNow = new DateTime();
		// Computes local time minus serverTSOffset seconds, going through seconds since DateTime's
		// zero value, which gives an estimate of server time.
		TimeNow = TimeNow.AddSeconds((DateTime.Now-new DateTime()).TotalSeconds - AS_GlobalData.Instance.serverTSOffset);

		for(var i=0; i<AS_GachaBannerDefine.instance.BannerList.Count; i++) {
			AS_BannerDefine	data = AS_GachaBannerDefine.instance.BannerList[i];

			DateTime st,ed;
			// Times are day-month-year with 24-hour time, unpadded fields allowed. A string that
			// fails to parse leaves the zero DateTime, and a zero end time makes that banner never
			// match.
			DateTime.TryParseExact(data.startTime, "d-M-yyyy H:m:s", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out st);
			DateTime.TryParseExact(data.endTime,   "d-M-yyyy H:m:s", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out ed);

			// Both bounds are exclusive, and the first matching banner in list order wins.
			if(st<TimeNow && TimeNow<ed) {
				CurBanner = i;

				AS_BannerDefine	d = AS_GachaBannerDefine.instance.BannerList[i];
				filename = d.name;
				break;
			}
		}

		// The banner stays hidden until an image is actually applied.
		BannerLayer.gameObject.SetActive(false);
		MeshBanner.renderer.enabled = false;

		if(string.IsNullOrEmpty(filename) == true) {
			yield break;
		}

		// Banner images are cached under persistentDataPath/Image by file name.
		string url = Application.persistentDataPath+"/Image/"+filename;
		if(System.IO.File.Exists(url) == false) {
			AS_ConnectingMsgClass.Show();

			AS_ClientImageLoader	command = new AS_ClientImageLoader();
			command.Execute(filename);

			do {
				yield return null;

				if(command.IsTimeout()) {
					AS_ConnectingMsgClass.ReConnecting(CliendLoadBanner);
					yield break;
				}
			} while(!command.CheckReply());

			AS_ConnectingMsgClass.hide();

			if(command.ParseError()) {
				AS_Log.Error("Parse Reply Fail");
				AS_ConnectingMsgClass.Show();
				AS_ConnectingMsgClass.ReConnecting(CliendLoadBanner);
				yield break;
			}

			// After a successful download a new LoadBanner pass starts, which finds the cached
			// file.
			if(command.result) {
				// Check Again
				CliendLoadBanner();
			} else {
				yield break;
			}
		}

		if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
			try {
				FileStream stream = new FileStream(url, FileMode.Open);
				BinaryReader br = new BinaryReader(stream);

				Texture2D tt = new Texture2D(1, 1);
				tt.LoadImage(br.ReadBytes((int)stream.Length));
				MeshBanner.renderer.material.mainTexture = tt;

				stream.Close();
				stream.Dispose();

				BannerLayer.gameObject.SetActive(true);
				MeshBanner.renderer.enabled = true;
			}
			catch (Exception e) {
				AS_Log.Error("ERROR: Data parsing error. File:" + url);
				AS_Log.Error("Exception:" + e.ToString());
				yield break;
   			}
		} else {
			url = "file://"+url;

			WWW www = new WWW(url);	// for iOS: include Scripting Define Symbols "ENABLE_IMAGEIO"

        	float elapsedTime = 0.0f;
	        // Waits at most 10 seconds of summed frame time, then gives up and hides the banner.
	        while (!www.isDone) {
	            elapsedTime += Time.deltaTime;
	            if (elapsedTime > 10.0f) break;
	            yield return null;
	        }

			// Either a timeout or a WWW error hides the banner and stops.
			if (!www.isDone || !string.IsNullOrEmpty(www.error)) {
				AS_Log.Error("Error or time out : " + www.error);
				BannerLayer.gameObject.SetActive(false);
				MeshBanner.renderer.enabled = false;
				yield break;
		    }

			BannerLayer.gameObject.SetActive(true);
			MeshBanner.renderer.enabled = true;

			if(www.texture == null) {
				BannerLayer.gameObject.SetActive(false);
				MeshBanner.renderer.enabled = false;
				yield break;
			}

			MeshBanner.renderer.material.mainTexture = www.texture;

			if(MeshBanner.renderer.material.mainTexture.width<32) {
				BannerLayer.gameObject.SetActive(false);
				MeshBanner.renderer.enabled = false;
			}
		}

		if(MeshBanner.renderer.material.mainTexture!=null) {
			// Scales the banner to 1080 wide and keeps the image's aspect ratio, moving it down by
			// half its scaled height. For example, 1024x512 gives a scale of 1080x540 at y = -270.
			MeshBanner.transform.localPosition = new Vector3(0, (float)MeshBanner.renderer.material.mainTexture.height/(float)MeshBanner.renderer.material.mainTexture.width * -540f, 0f);
			MeshBanner.transform.localScale = new Vector3(1080f, 1080*(float)MeshBanner.renderer.material.mainTexture.height/(float)MeshBanner.renderer.material.mainTexture.width, 1);

			BannerLayer.gameObject.SetActive(true);
			MeshBanner.renderer.enabled = true;
		}
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	IEnumerator coDownloadPatch(int charID) {
		// Stored in a field because every DownloadX method and callback builds its names from
		// DownloadCharID.
		DownloadCharID	= charID;

		// Keeps the app running and the screen awake for the whole chain; both are restored at the
		// end.
		Application.runInBackground = true;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		AS_ConnectingMsgClass.Show();

		// The character definition is always fetched and reloaded first, because the voice step
		// below looks this character up in the reloaded table.
		DownloadCharDefind();
		// DownloadBase clears DownloadComplete and ClientDownloadBase sets it, also after too many
		// failures, so each wait always ends once a request finishes or gives up.
		while (!DownloadComplete) {
		    yield return null;
		}
		AS_CharacterTable.Instance.Reload();

		// The full-position and string tables are fetched only when missing from
		// persistentDataPath.
		if(System.IO.File.Exists(Application.persistentDataPath+"/GameData/AS_CharacterFullPosDefine.unity3d")==false) {
			DownloadCharFullPos();
			while (!DownloadComplete) {
			    yield return null;
			}
			AS_CharacterFullPosTable.Instance.Reload();
		}

		if(System.IO.File.Exists(Application.persistentDataPath+"/GameData/AS_StringTable.unity3d")==false) {
			DownloadStringTable();
			while (!DownloadComplete) {
			    yield return null;
			}
			AS_StringTable.Instance.Reload();
		}

		string url = Application.streamingAssetsPath+string.Format("/Data/AS_Char{0:D4}Level.json", DownloadCharID);
		if(Application.platform != RuntimePlatform.Android) {
			url = "file://" + url;
		}

		WWW www = new WWW(url);
		yield return www;
		// Only when the bundled file cannot be read is the level data downloaded, and only if the
		// patch list lacks it.
		if(www.isDone==false || !string.IsNullOrEmpty(www.error)) {
			string dataName = string.Format("AS_Char{0:D4}Level", DownloadCharID);
			if(AS_PatchCheckClass.GameDataExist(dataName)==false) {
				DownloadCharLevelData();
				while (!DownloadComplete) {
					yield return null;
				}
			}
			AS_LevelTable.Instance.Reload();
		}
		www.Dispose();

		// The full image, the box icon and the cut-in are each fetched only if the patch check
		// reports them missing.
		if(AS_PatchCheckClass.CharFullExist(DownloadCharID)==false) {
			DownloadChar();
			while (!DownloadComplete) {
			    yield return null;
			}
		}

		if(AS_PatchCheckClass.CharIconExist(DownloadCharID)==false) {
			DownloadCharIcon();
			while (!DownloadComplete) {
			    yield return null;
			}
		}

		if(AS_PatchCheckClass.CharCutInExist(DownloadCharID)==false) {
			DownloadCharCutIn();
			while (!DownloadComplete) {
			    yield return null;
			}
		}

		// When voices are enabled, only the first appear-voice entry of the character is fetched,
		// and only if it is not already present.
		if(AS_GlobalData.Instance.CharVoiceEnabled) {
			AS_CharacterDefine def = AS_CharacterTable.Instance.characterTable[DownloadCharID];
			if(def.Voice.Appear!=null && def.Voice.Appear.Count>0 && !string.IsNullOrEmpty(def.Voice.Appear[0])) {
				if(AS_PatchCheckClass.VoiceExist(def.Voice.Appear[0])==false) {
					DownloadCharVoice(def.Voice.Appear[0]+".unity3d");
					while (!DownloadComplete) {
						yield return null;
					}
				}
			}
		}

		// Saves once after the chain, recording the MD5s stored by the callbacks.
		AS_PatchListClass.Instance.Save();

		// Download done
		AS_ConnectingMsgClass.hide();
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		Application.runInBackground = false;
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void DownloadCharDefind() {
		// Each DownloadX method sets the folder, the file name and the MD5 callback, and resets
		// the failure count before starting DownloadBase.
		DownloadFolder = "/GameData/";
		DownloadName = "AS_CharacterDefine.unity3d";
		DownLoadCB = DownloadCharDefindCallBack;
		DownloadError = 0;
		DownloadBase();
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void DownloadCharDefindCallBack() {
		// Records the file's MD5 in the patch list under its name without extension; it runs only
		// when the server returned a non-empty MD5.
		AS_PatchListClass.Instance.Md5GameData("AS_CharacterDefine", DownloadMD5);
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void DownloadStringTable() {
		DownloadFolder = "/GameData/";
		DownloadName = "AS_StringTable.unity3d";
		DownLoadCB = DownloadStringTableCallBack;
		DownloadError = 0;
		DownloadBase();
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void DownloadStringTableCallBack() {
		AS_PatchListClass.Instance.Md5GameData("AS_StringTable", DownloadMD5);
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void DownloadCharFullPos() {
		DownloadFolder = "/GameData/";
		DownloadName = "AS_CharacterFullPosDefine.unity3d";
		DownLoadCB = DownloadCharFullPosCallBack;
		DownloadError = 0;
		DownloadBase();
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void DownloadCharFullPosCallBack() {
		AS_PatchListClass.Instance.Md5GameData("AS_CharacterFullPosDefine", DownloadMD5);
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void DownloadCharLevelData() {
		DownloadFolder = "/GameData/";
		DownloadName = string.Format("AS_Char{0:D4}Level.unity3d", DownloadCharID);
		DownLoadCB = DownloadCharLevelDataCallBack;
		DownloadError = 0;
		DownloadBase();
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void DownloadCharLevelDataCallBack() {
		AS_PatchListClass.Instance.Md5GameData(string.Format("AS_Char{0:D4}Level", DownloadCharID), DownloadMD5);
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void DownloadChar() {
		DownloadFolder = "/CharFull/";
		DownloadName = string.Format("Mon_{0:D4}_n.unity3d", DownloadCharID);
		DownLoadCB = DownloadCharCallBack;
		DownloadError = 0;
		DownloadBase();
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void DownloadCharCallBack() {
		AS_PatchListClass.Instance.Md5CharFull(DownloadCharID, DownloadMD5);
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void DownloadCharIcon() {
		DownloadFolder = "/CharBox/";
		DownloadName = string.Format("Box_Mon_{0:D4}.unity3d", DownloadCharID);
		DownLoadCB = DownloadCharIconCallBack;
		DownloadError = 0;
		DownloadBase();
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void DownloadCharIconCallBack() {
		AS_PatchListClass.Instance.Md5CharBox(DownloadCharID, DownloadMD5);
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void DownloadCharCutIn() {
		DownloadFolder = "/CutIn/";
		DownloadName = string.Format("CutIn{0:D4}SpriteCollection.unity3d", DownloadCharID);
		DownLoadCB = DownloadCharCutInCallBack;
		DownloadError = 0;
		DownloadBase();
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void DownloadCharCutInCallBack() {
		AS_PatchListClass.Instance.Md5CharCutIn(DownloadCharID, DownloadMD5);
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void DownloadCharVoice(string id) {
		DownloadFolder = "/Voice/";
		DownloadName = id;
		DownLoadCB = DownloadCharVoiceCallBack;
		DownloadError = 0;
		DownloadBase();
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void DownloadCharVoiceCallBack() {
		// The voice key is the file name with ".unity3d" removed, the same name the caller
		// appended it to.
		AS_PatchListClass.Instance.Md5Voice(DownloadName.Replace(".unity3d",string.Empty), DownloadMD5);
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void DownloadBase() {
		// Also the reconnect target, so a retry repeats whatever folder and name are currently
		// stored.
		DownloadComplete = false;
		StartCoroutine(ClientDownloadBase());
	}
	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	IEnumerator ClientDownloadBase() {
		AS_ClientImageLoader	command = new AS_ClientImageLoader();
		AS_Log.Log("----------- Start Download "+DownloadFolder+" "+DownloadName);
		command.Execute(DownloadFolder, DownloadName);

		do {
			yield return null;

			// On timeout or parse error the request is retried through ReConnecting without
			// counting a failure, and DownloadComplete stays false, so the waiting loop in
			// coDownloadPatch keeps waiting.
			if(command.IsTimeout()) {
				AS_ConnectingMsgClass.ReConnecting(DownloadBase);
				yield break;
			}
		} while(!command.CheckReply());

		if(command.ParseError()) {
			AS_Log.Error("Parse Reply Fail - DownloadBase");
			AS_ConnectingMsgClass.ReConnecting(DownloadBase);
			yield break;
		}

		if(command.result) {
			// An empty MD5 skips the callback, but the download still counts as complete.
			DownloadMD5 = command.GetMd5();
			if(!string.IsNullOrEmpty(DownloadMD5)) {
				if(DownLoadCB != null) {
					DownLoadCB();
				}
			}
			DownloadComplete = true;
		} else {
			// Retries do not reset DownloadError, so a file gets up to three retries after its
			// first failure. The fourth failure marks it complete so the chain moves on.
			if(DownloadError<3) {
				DownloadError++;
				AS_ConnectingMsgClass.ReConnecting(DownloadBase);
			} else {
				DownloadComplete = true;	// error, but continue...
			}
		}
	}

	//-----------------------------------------------------
	//
	//-----------------------------------------------------
	private void debugGacha() {
		// Negative counts become 1 and anything above MaxGacha becomes 11.
		int count = debugCount;
		if(count<0) {
			count = 1;
		}
		if(count>MaxGacha) {
			count = MaxGacha;
		}

		CharList.Clear();
		for(var i=0; i<count; i++) {
			AS_CharData data = new AS_CharData();

			// Rare char & curr
			data.ID = (UnityEngine.Random.Range(0,3)!=0) ? 37 : (UnityEngine.Random.Range(0,3)!=0) ?	19 : (UnityEngine.Random.Range(0,1)==0) ? 287 : 288;

			// The sixth entry always gets a fixed ID.
			if(i==5) {
				data.ID = 105;
			}

			CharList.Add(data);
		}

		AS_BackBarClass.Hide();
		GameObject FullScreenLayer = GameObject.Find("FullScreenOverLay").transform.Find("FullScreen").gameObject;
		UIEffectColor UIeff = FullScreenLayer.transform.Find("ButtonGraphic").GetComponent<UIEffectColor>();
		FullScreenLayer.SetActive(true);
		UIeff.FadeIn(Step1BlackScreen);

		MainGachaInfo.SetActive(false);
		GachaConfirm.SetActive(false);
		GachaConfirm1.SetActive(false);

		AS_GachaEffectClass.CreateUI();
		// Marks the effect as a debug run, then plays either the friend or the rare reveal with
		// the fake list, as chosen by debugFriend.
		AS_GachaEffectClass.instance.isDebug = true;
		if(debugFriend==true) {
			AS_GachaEffectClass.instance.ShowFriend(CharList, count);
		} else {
			AS_GachaEffectClass.instance.ShowRare(CharList, 0, false, CharList.Count);
		}
	}
}
