/*
 * Drives one button in the event map list. SetInfo fills it from an AS_QuestInfo: title text,
 * quest type, clear or new badge, a bonus plaque while the bonus window is open, a countdown and
 * an icon. The icon and countdown run as coroutines. A click goes to the battle stage for the
 * stored world, chapter and zone, and first asks for confirmation when the quest is marked noCont.
 */
using UnityEngine;
using System.Collections;

using System.Xml.Serialization;

public class AS_BattleListMapButtonClass : MonoBehaviour {

	public int BattleID;

	int		World;
	int		Chapter;
	int		Zone;

	GameObject MainObject = null;

	bool	noCont = false;

	void Start()
	{
		// Routes the tk2d click message to ButtonClick on this object.
		gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		gameObject.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ButtonClick";
	}
	
	WWW wwwIcon = null;
	static bool IconLoading = false;

	void OnDestroy()
	{
		if( wwwIcon != null ) {
			wwwIcon.Dispose();
		}
	}

	public void ButtonClick()
	{
		if( noCont )
		{
			// With noCont set, the player must confirm the dialog before the stage opens; only the
			// dialog callback navigates.
			AS_MessageDialogClass.Show (ST.sys(824), () => {
				AS_MainButtonBarClass.instance.ToBattleStage(World, Chapter, Zone );
			} );
		}else{
			AS_MainButtonBarClass.instance.ToBattleStage(World, Chapter, Zone );
		}
	}
	
	public void SetInfo( AS_QuestInfo info, GameObject mainObject )
	{
		MainObject = mainObject;
		
		// The world is always 2 for these buttons, whatever the quest says.
		World = 2;
		Chapter = info.chapter;
		Zone = info.zone;
		
		Transform buttonGrFx = transform.Find("ButtonGraphic");

		// A cleared zone shows Clear and never New; an uncleared one shows New only when the zone
		// is flagged new.
		if( AS_GlobalData.Instance.CheckEvenrQuestZoneClear(info.chapter, info.zone ) )
		{
			buttonGrFx.Find("Clear").gameObject.SetActive( true );
			buttonGrFx.Find("New").gameObject.SetActive( false );
		}else{
			buttonGrFx.Find("Clear").gameObject.SetActive( false );
			buttonGrFx.Find("New").gameObject.SetActive( AS_GlobalData.Instance.CheckEventQuestZoneNew(info.chapter, info.zone ) );
		}

		TextMesh nameField  = buttonGrFx.Find("Name").GetComponent<TextMesh>();
		// The string ID is built from the position: world 2, chapter 3, zone 4 gives 500000 +
		// 20000 + 300 + 40 = 520340.
		string str = ST.s(500000 + World * 10000 + Chapter * 100 + Zone * 10);
		buttonGrFx.Find("NameShd").GetComponent<TextMesh>().text = str; 
		nameField.text  = str;

		switch( info.Type ) 
		{
		case 1:
			buttonGrFx.Find("Type").GetComponent<tk2dTextMesh>().text = "DAILY QUEST";
			break;
		default:
			buttonGrFx.Find("Type").GetComponent<tk2dTextMesh>().text = "QUEST";
			break;
		}

		buttonGrFx.Find("Des").GetComponent<TextMesh>().text = info.Hints;
		
		tk2dTextMesh mesh = buttonGrFx.Find("Type").GetComponent<tk2dTextMesh>();
		mesh.color = new Color(0.58f, 0.47f, 0.26f, 1f);
		
		System.DateTime nowTime = new System.DateTime(); 
		// Equals local now minus serverTSOffset seconds, giving the time that is compared with the
		// bonus window.
		nowTime = nowTime.AddSeconds( (System.DateTime.Now - new System.DateTime()).TotalSeconds - AS_GlobalData.Instance.serverTSOffset ); 
		
		if( info.upStartTime <= nowTime && nowTime <= info.upEndTime ) 
		{
			GameObject obj = transform.Find("IconPlaque").gameObject;
			obj.SetActive( true );
			obj = obj.transform.Find("State").gameObject;
			
			// Only one bonus label is shown, chosen in the order half stamina, coin, drop rate,
			// exp; if none applies, the plaque is hidden.
			if( info.staminaHalf != 0 ) {
				obj.GetComponent<tk2dSprite>().SetSprite( "text_half_stamina" );
			}else if( info.moneyUp != 0 ) {
				obj.GetComponent<tk2dSprite>().SetSprite( "text_up_coin" );
			}else if( info.dropUp != 0 ) {
				obj.GetComponent<tk2dSprite>().SetSprite( "text_up_droprate" );				
			}else if( info.rexpUp != 0 ) {
				obj.GetComponent<tk2dSprite>().SetSprite( "text_up_exp" );
			}else {
				obj.SetActive( false );
			}
		}

		noCont = info.noCont;
		
		// A countdown starts only for a positive time limit.
		if( info.timeLeft > 0 ) {
			StartCoroutine( valiTime( info.timeLeft ) ); 
		}

		StartCoroutine( LoadQuestIcon( info.icon ) );
	}

	IEnumerator LoadQuestIcon( int icon )
	{
		Transform IconQuest = transform.Find("ButtonGraphic/Icon");
		MeshRenderer MeshIcon = IconQuest.GetComponent<MeshRenderer>();
		
		MeshIcon.renderer.material.shader = Shader.Find( "Unlit/Transparent" );
		// The icon stays hidden until a texture is found, so no blank quad is drawn while it
		// loads.
		MeshIcon.renderer.enabled = false;
 		
		AssetsBundleObj obj = AS_AssetsBundleManageClass.instance.LoadQuestIcon( icon ); 
		// Polls the bundle manager once per frame until the load finishes, whether or not it
		// produced a texture.
		while( !obj.Loaded )
		{
			yield return null;
		}

		MeshIcon.renderer.material.mainTexture = obj.texture;
		if( MeshIcon.renderer.material.mainTexture == null )
		{
			// Falls back to the Resources icon named by the icon number when the bundle gave no
			// texture.
			MeshIcon.renderer.material.mainTexture = (Texture)Resources.Load( "QuestIcon/QuestIcon_" + icon, typeof(Texture) );	
		}
		
		if( MeshIcon.renderer.material.mainTexture != null )
		{
			MeshIcon.renderer.enabled = true;
			// The quad is scaled to the texture size times 1.6, e.g. 64 by 64 pixels becomes 102.4
			// by 102.4.
			float w = MeshIcon.renderer.material.mainTexture.width * 1.6f;
			float h = MeshIcon.renderer.material.mainTexture.height * 1.6f;
			
			IconQuest.transform.localScale = new Vector3(w, h, 1.0f);
		}
	}

	IEnumerator valiTime( int count )
	{
		GameObject ZoneTime = transform.Find("ButtonGraphic/Time").gameObject;
		ZoneTime.SetActive( true );
		
		GameObject goD = ZoneTime.transform.Find("TimeD").gameObject;
		GameObject goH = ZoneTime.transform.Find("TimeH").gameObject;
		GameObject goM = ZoneTime.transform.Find("TimeM").gameObject;
		
		do
		{
			// Remaining time is count minus the seconds since eventListList was fetched, so the
			// countdown is measured from eventListTime, not from when the button was built.
			System.TimeSpan dif = ( System.DateTime.Now - AS_GlobalData.Instance.eventListTime );
			if( count > dif.TotalSeconds )
			{
				ZoneTime.SetActive( true );
				System.TimeSpan ts = new System.TimeSpan( 0, 0, (int)(count - dif.TotalSeconds) );
				goD.SetActive( false );goH.SetActive( false );goM.SetActive( false );
				// Shows only the largest whole unit: 90000 s left displays 1 with the day label,
				// and under a minute displays 1 with the minute label.
				if( (int)ts.TotalDays > 0 )
				{
					ZoneTime.GetComponent<tk2dTextMesh>().text = "" + (int)ts.TotalDays;
					goD.SetActive( true );
				}else if( (int)ts.TotalHours > 0 ){
					ZoneTime.GetComponent<tk2dTextMesh>().text = "" + (int)ts.TotalHours;
					goH.SetActive( true );
				}else if( (int)ts.TotalMinutes > 0 )
				{
					ZoneTime.GetComponent<tk2dTextMesh>().text = "" + (int)ts.TotalMinutes;
					goM.SetActive( true );
				}else if( (int)ts.TotalSeconds > 0 )
				{
					ZoneTime.GetComponent<tk2dTextMesh>().text = "1";
					goM.SetActive( true );
				}
			}else{
				// Once time runs out the timer is hidden, which also ends the loop below.
				ZoneTime.SetActive( false );
			}
			yield return new WaitForSeconds( 1.0f );
		}while( ZoneTime.activeSelf );
	}
}
