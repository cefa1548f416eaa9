/*
 * Plays a character upgrade result sequence on a UI layer. It loads the material icons and the
 * full character image, runs timed ball and flash effects, then animates the experience bar level
 * by level, followed by skill increments and the sync and stat-add popups, and finally shows a
 * close button. ShowUpgradeEff creates the layer from a prefab when needed, activates it and
 * starts coUpgradeEff. The shared isSkipClick flag, set by SkipButtonDown, is polled by every wait
 * helper and by the main coroutine, so one press shortens each remaining stage. CloseButtonClick
 * runs the stored callback, restores the top and button bars and destroys the layer.
 */
using UnityEngine;
using System.Collections;
using System;

public class AS_CharEffectUpgradeClass : MonoBehaviour 
{
	/// <summary>
	/// Root of the effect UI. Awake finds every child by path, so a renamed child makes
	/// Transform.Find return null and the following .gameObject or GetComponent access throws.
	/// </summary>
	public GameObject CharEffectUpgradeLayer; 	
	public bool isDebug = false;

	private GameObject Ball5;
	public float Step1BlackScreen = 0.25f;
	
	private GameObject CharFull;
	private GameObject BGEffect;
	private GameObject SpeedEffect;
	private GameObject StuffIcon5;
	private UIFadeInOut StuffFadeInOut;
	
	/// <summary>
	/// Anchors and balls are paired by index. Awake maps slot i to anchor Com_Icon0(5-i) and to
	/// BallObj(4-i), so i=0 pairs Com_Icon05 with BallObj4.
	/// </summary>
	private GameObject[] Ball5Anchor = new GameObject[5];
	private GameObject[] Ball5Obj = new GameObject[5];

	private GameObject SuccessLayer;
	private GameObject SuccessText;
	
	private GameObject SuccessLevelUp;
	private GameObject SuccessSkillUp;
	private GameObject SuccessSyncRate;

	private GameObject SuccessAdd;
	private GameObject[] SuccessAddList = new GameObject[4];
	
	private GameObject ExpEffect;
	private GameObject ExpBarCover;
	private tk2dTextMesh TextMeshLevel;
	private tk2dTextMesh TextMeshExp;
	private tk2dTextMesh TextMeshSkill;
	private GameObject CloseButton;
	
	
	/// <summary>
	/// Cleared before input is re-enabled, so taps made during loading are ignored. It is cleared
	/// again after the experience stage, so a skip there does not also skip the skill stage.
	/// </summary>
	private bool isSkipClick;
	/// <summary>
	/// Set in Awake and cleared both in OnDestroy and in DestroyUI.
	/// </summary>
	public static AS_CharEffectUpgradeClass instance;
	
	void Awake()
	{
		instance = this;	
		
		Ball5 = CharEffectUpgradeLayer.transform.Find("Ball5/Compose_Ani_main01").gameObject;
		
		for ( int i = 0; i < 5; ++i )
		{
			Ball5Anchor[i] 	= Ball5.transform.Find("Compose_Icon00/Com_Icon0"+(5-i)).gameObject;
			// Anchors start hidden. The ball-follow loop in coUpgradeEff later copies each
			// anchor's active state onto its ball.
			Ball5Anchor[i].SetActive(false); 
			Ball5Obj[i] 	= CharEffectUpgradeLayer.transform.Find("Ball5/BallObj"+(4-i)).gameObject;
		}
		
		CharFull 		= CharEffectUpgradeLayer.transform.Find("CharFull/Compose_Ani_main02").gameObject;
		BGEffect 		= CharEffectUpgradeLayer.transform.Find("bg_firefly").gameObject;
		SpeedEffect 	= CharEffectUpgradeLayer.transform.Find("Compose_eff01_starBG").gameObject;
		StuffIcon5 		= CharEffectUpgradeLayer.transform.Find("Icon5").gameObject;
		StuffFadeInOut 	= StuffIcon5.GetComponent<UIFadeInOut>();
		
		SuccessLayer	 	= CharEffectUpgradeLayer.transform.Find("Success").gameObject;
		SuccessText 	 	= SuccessLayer.transform.Find("TextSuccess").gameObject;
		
		SuccessLevelUp 	 	= SuccessLayer.transform.Find("TextLevelUp").gameObject;
		SuccessSkillUp 	 	= SuccessLayer.transform.Find("TextSkillUp").gameObject;
		SuccessSyncRate  	= SuccessLayer.transform.Find("TextSync").gameObject;
		
		SuccessAdd 		 	= SuccessLayer.transform.Find("TextAdd").gameObject;
		SuccessAddList[0] 	= SuccessAdd.transform.Find("AddHp").gameObject;
		SuccessAddList[1] 	= SuccessAdd.transform.Find("AddAtk").gameObject;
		SuccessAddList[2] 	= SuccessAdd.transform.Find("AddDef").gameObject;
		SuccessAddList[3] 	= SuccessAdd.transform.Find("AddHel").gameObject;
		
		ExpEffect  		= SuccessLayer.transform.Find("Exp").gameObject;	
		ExpBarCover 	= ExpEffect.transform.Find("ExpBarCover").gameObject;	
		TextMeshExp 	= ExpEffect.transform.Find("Exp").GetComponent<tk2dTextMesh>();
		TextMeshLevel 	= ExpEffect.transform.Find("Level").GetComponent<tk2dTextMesh>();
		TextMeshSkill = ExpEffect.transform.Find("SkillLevel").GetComponent<tk2dTextMesh>();	
		CloseButton 	= 	CharEffectUpgradeLayer.transform.Find("CloseButton").gameObject;
	}
	
	void OnDestroy()
	{
		instance = null;
	}
	
	public static void CreateUI()
	{
		if(instance == null)
		{
			GameObject CharEffectUpgradeLayer = Resources.Load("UIPrefabs/CharEffectUpgradeLayer", typeof(GameObject)) as GameObject;
			GameObject obj = Instantiate(CharEffectUpgradeLayer) as GameObject;
			obj.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			// Assigning transform.parent keeps the world position, so the prefab's local offset is
			// restored under the new anchor.
			obj.transform.localPosition = CharEffectUpgradeLayer.transform.localPosition;
			obj.SetActive(false);
		}
	}
	
	/// <summary>
	/// Destroy takes effect at the end of the frame, so instance is nulled at once and a CreateUI
	/// call in the same frame builds a new layer.
	/// </summary>
	public static void DestroyUI()
	{
		if(instance != null)
		{
			Destroy(instance.CharEffectUpgradeLayer);			
			instance = null;
		}
	}	
	
	public void SkipButtonDown()
	{
		isSkipClick = true;
	}
	public void SkipButtonUp()
	{
			
	}
	/// <summary>
	/// The callback runs before the layer is hidden and destroyed, and the top and button bars are
	/// shown again if they exist.
	/// </summary>
	void CloseButtonClick ()
	{
		if(ReturnCallBack!=null)
		{
			ReturnCallBack();
		}
		
		CharEffectUpgradeLayer.SetActive(false);	
		
		if(AS_TopBarClass.instance!=null)
		{
			AS_TopBarClass.instance.gameObject.SetActive(true);				
		}
			
		if(AS_MainButtonBarClass.instance!=null)
		{
			AS_MainButtonBarClass.instance.gameObject.SetActive(true);				
		}
		
		DestroyUI();
	}
	
    /// <summary>
    /// Replaced on every run of coUpgradeEff, so only the latest caller's callback fires on close.
    /// </summary>
    event System.Action ReturnCallBack;

    /// <summary>
    /// stuffId fills up to five slots; missing or non-positive entries leave a slot hidden.
    /// bigSuccess 0 picks the normal animation and sound, and any other value picks
    /// Success0(bigSuccess+1) with the good sound. Each add entry maps by index to the
    /// SuccessAddList rows HP, ATK, DEF, HEL.
    /// </summary>
    public static void ShowUpgradeEff(int charId, int[] stuffId, int skillLevel, int skillUp, int bigSuccess, int exp, int targetExp, bool sync, int[] add, Action callBack)
    {
		if(instance == null)
			CreateUI();	
		if(instance != null)
			instance.UpgradeEff(charId, stuffId , skillLevel , skillUp , bigSuccess ,exp , targetExp, sync , add , callBack);	
	}
	
	public void UpgradeEff(int charId, int[] stuffId, int skillLevel, int skillUp, int bigSuccess, int exp, int targetExp, bool sync, int[] add, Action callBack)
	{			
		CharEffectUpgradeLayer.SetActive(true);
		StartCoroutine(coUpgradeEff(charId, stuffId , skillLevel , skillUp , bigSuccess ,exp , targetExp, sync , add , callBack));							
	}
	
	IEnumerator coUpgradeEff (int charId, int[] stuffId, int skillLevel, int skillUp, int bigSuccess, int exp, int targetExp, bool sync, int[] add, Action callBack)
	{									  		
		if(AS_TopBarClass.instance!=null)
		{
			AS_TopBarClass.instance.gameObject.SetActive(false);		
		}
		if(AS_MainButtonBarClass.instance!=null)
		{
			AS_MainButtonBarClass.instance.gameObject.SetActive(false);		
		}
		// Input stays off while the images load, so the skip button cannot act until it is
		// re-enabled below.
		if(tk2dUIManager.Instance!=null)
		{
			tk2dUIManager.Instance.InputEnabled = false;		
		}

		
		CloseButton.SetActive(false); 				
		ReturnCallBack = callBack;
		
		Resources.UnloadUnusedAssets();		
		
		// stuffId[i] goes to slot Stuff(4-i), so the first entry fills Stuff4. The icon loads run
		// in parallel and are not awaited.
		for ( int i = 0; i < 5; ++i )
		{
			if(i < stuffId.Length && stuffId[i] > 0)
				StartCoroutine(LoadStuffIcon(4- i, stuffId[i]));
			else
				StartCoroutine(LoadStuffIcon(4- i, 0));
		}

		// Only the character image is awaited before the timed stages begin.
		yield return StartCoroutine(LoadCharFull(charId));

		yield return new WaitForSeconds(0.6f);
		
		isSkipClick = false;
		
		if(tk2dUIManager.Instance!=null)
		{
			tk2dUIManager.Instance.InputEnabled = true;		
		}
		
		yield return StartCoroutine(WaitTime(0.6f));
		if(!isSkipClick)		
			StuffIcon5.SetActive(true);			
		
		// 0.33*2+0.29 adds up to a 0.95 second pause.
		yield return StartCoroutine(WaitTime(0.33f*2+0.29f));
		if(!isSkipClick)		
			Ball5.SetActive(true);		
		
		// Both run alongside the rest of the sequence. Their own WaitTime calls also end early on
		// a skip.
		StartCoroutine(ShowCharFull());		
		StartCoroutine(ShowSpeedEffect()); 
				
		AudioClip adc = Resources.Load("Sound/light")as AudioClip;
		audio.PlayOneShot(adc , AS_GlobalData.Instance.sfxVolume );
		
		yield return StartCoroutine(WaitTime(0.25f));	
					
		// A skip during the wait above may come after ShowSpeedEffect has already turned the
		// effect on, so it is turned off here.
		if(isSkipClick)
		{
			SpeedEffect.SetActive(false);	
		}
		
		
		if(!isSkipClick)
		{
			
			for ( int i = 0; i < 5; ++i )
			{
				Ball5Obj[i].transform.position = Ball5Anchor[i].transform.position; 
				
				if(i<stuffId.Length && stuffId[i] > 0)
					Ball5Obj[i].SetActive(true);		
			}
			
			// Each frame, balls follow their anchors' positions and visibility until
			// Compose_Icon00 deactivates or a skip is pressed.
			GameObject go = Ball5.transform.Find("Compose_Icon00").gameObject;
			
			do
			{
				for ( int i = 0; i < 5; ++i )
				{
					Ball5Obj[i].transform.position = Ball5Anchor[i].transform.position ;
					
					if(i<stuffId.Length && stuffId[i] > 0)
						Ball5Obj[i].SetActive(Ball5Anchor[i].activeSelf);								
				}
				yield return null;
			}while(go.activeSelf && !isSkipClick);
		}
		
		// The same hides are repeated after each later wait, since a skip can arrive during any of
		// them.
		if(isSkipClick)
		{
			SpeedEffect.SetActive(false);
			StuffIcon5.SetActive(false);	
		}
		
		
		yield return StartCoroutine(WaitTime(0.5f));
		
		if(isSkipClick)
		{
			SpeedEffect.SetActive(false);
			StuffIcon5.SetActive(false);
		}
		
		for ( int i = 0; i < 5; ++i )
		{	
			if(i<stuffId.Length && stuffId[i] > 0)
				Ball5Obj[i].SetActive(false);		
		}
		
		SuccessLayer.SetActive(true);
		// bigSuccess 0 plays Success01 and 1 plays Success02.
		SuccessText.transform.Find("Compose_Eff01").GetComponent<Animation>().Play("Success0"+(bigSuccess+1));
		SuccessText.SetActive(true);	
		
		
		if(bigSuccess==0)
			adc = Resources.Load("Sound/Comp_Normal")as AudioClip;
		else
			adc = Resources.Load("Sound/Comp_Good")as AudioClip;
		
		audio.PlayOneShot(adc, AS_GlobalData.Instance.sfxVolume);		
		BGEffect.SetActive(true);					
		
		int Level=1;
		
		
		int TargetExp = 0;		
		// Start experience is capped at the final value, so exp 120 with targetExp 80 starts the
		// bar at 80.
		float Exp = (exp>targetExp) ? targetExp : exp;
		
		AS_CharacterDefine CharDef = AS_CharacterTable.Instance.characterTable[charId];
		Level = AS_CharacterExpTable.instance.FindNextLevel(CharDef.expTableID ,Level ,(int)Exp);
		// A FindNextLevel result of zero or less is treated as level 1.
		Level = (Level <= 0) ? 1 : Level;		
			
		int TargetLevel = AS_CharacterExpTable.instance.FindNextLevel(CharDef.expTableID ,Level ,targetExp); 
		
		bool IsLevelMax = false;
		// When the final level is the maximum and experience still moves, the bar target is capped
		// at the max level's GetExp value. If experience does not move, the label shows MAX with
		// an empty cover.
		if(TargetLevel == CharDef.maxLevel)
		{
			IsLevelMax = true;			
			if(Exp != targetExp)
			{
				TargetExp = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID ,TargetLevel);		
				TextMeshLevel.text = Level + "/"+ CharDef.maxLevel;
			}
			else
			{		
				TextMeshExp.text = "0";
				TextMeshLevel.text = "MAX";					
				ExpBarCover.transform.localScale = new Vector3(0,1,1);
			}
		}
		else
		{
			TargetExp = targetExp;
			TextMeshLevel.text = Level + "/"+ CharDef.maxLevel;
		}
		
		TextMeshSkill.text = skillLevel.ToString();
		
		
		Level = AS_CharacterExpTable.instance.FindNextLevel(CharDef.expTableID ,Level,(int)Exp);			
		
		// expCur and expNext are the thresholds of the current and next level. An expNext of 0 is
		// treated as no further level.
		int expCur = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID ,Level	 );
		int expNext = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID ,Level+1);
		
		if(expNext == 0 || Level >= CharDef.maxLevel)
		{
			Exp = TargetExp;
			
			TextMeshExp.text = "0";
			ExpBarCover.transform.localScale = new Vector3(0,1,1);
		}
		else
		{
			do
			{				
				if(isSkipClick)
				{
					SpeedEffect.SetActive(false);
					StuffIcon5.SetActive(false);
				}
				
				float timeCount = 0;
				
				// timeCount rises by 2*deltaTime, so each segment takes about half a second. For
				// expCur 100, expNext 200 and TargetExp 150, the bar moves 100 to 150 and the loop
				// ends. With TargetExp 350 it reaches 200, the level rises and the thresholds
				// advance.
				while(timeCount < 1f && !isSkipClick)
				{			
					timeCount +=Time.deltaTime*2; 	
					Exp = Mathf.Lerp(expCur,(expNext<TargetExp) ? expNext:TargetExp, timeCount);
					SetExpBar(Exp , expCur , expNext);	
					
					yield return null;
				}
	
				if(isSkipClick)
					Exp = TargetExp;
				
				if(Exp == expNext)
				{
					if(Level+1<=CharDef.maxLevel)
						Level++;
					
					
					TextMeshLevel.text = Level + "/"+ CharDef.maxLevel;
					
					// ShowLevel is started by name so that it can be stopped by name, which
					// restarts the level-up banner on each consecutive level-up.
					StopCoroutine("ShowLevel");
					StartCoroutine("ShowLevel");
					
					if(Level >= CharDef.maxLevel)
						break;		
						
					
					expCur = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID ,Level);
					expNext = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID ,Level+1);		
					
					if(expNext == 0)
						break;
				}
				
				yield return null;
				
				// On a skip, experience jumps straight to TargetExp, the level is recomputed, and
				// the label and bar are set once before leaving the loop.
				if(isSkipClick)
				{
					Exp = TargetExp;
					Level = AS_CharacterExpTable.instance.FindNextLevel(CharDef.expTableID,Level,(int)Exp);
					if(Level >= CharDef.maxLevel)
					{	
						TextMeshExp.text = "0";
						ExpBarCover.transform.localScale = new Vector3(0,1,1);
						TextMeshLevel.text = CharDef.maxLevel + "/"+ CharDef.maxLevel;		
						break;							
					}
						
					TextMeshLevel.text = Level + "/"+ CharDef.maxLevel;
					SetExpBar(Exp , AS_CharacterExpTable.instance.GetExp(CharDef.expTableID ,Level)
						, AS_CharacterExpTable.instance.GetExp(CharDef.expTableID ,Level+1));	
					break;
				}		
			
			}while(Exp<TargetExp && !isSkipClick);
		}
		
		isSkipClick = false;
		
		
		int SkillUp = skillUp;		
      
		// Each skill point waits 0.5 seconds, re-triggers the banner by deactivating and
		// reactivating it, and then holds for up to 1.2 seconds. After a skip, the remaining
		// points are added at once below, so skillLevel 3 with skillUp 2, skipped after the first
		// point, shows 4 and then 5.
		while(SkillUp > 0 && !isSkipClick)
		{            
			yield return new WaitForSeconds(0.5f);
            SuccessSkillUp.SetActive(false);
            SuccessSkillUp.SetActive(true);
			SkillUp--;	
			skillLevel++;
			TextMeshSkill.text =  skillLevel.ToString();
			
			float tc = 0;
			do
			{			
				yield return null;
				tc+=Time.deltaTime;				
			}while(tc<1.2f && !isSkipClick );				
		}
		
		if(SkillUp > 0)
		{
			skillLevel += SkillUp;
			TextMeshSkill.text = skillLevel.ToString();
		}
		
		//skill Up Always show
		if(SuccessSkillUp.activeSelf)
		{
			yield return new WaitForSeconds(0.5f);
		}
		
		if(sync)
		{
			SuccessSyncRate.SetActive(true);
			yield return new WaitForSeconds(0.7f);				
		}
	
		// Each positive entry starts its slide popup with the text "+N", staggered by 0.25
		// seconds. The next loop waits for each slide to finish before hiding its row.
		for(int i = 0 ; i < add.Length ; i++)
		{
			if(add[i] > 0)
			{
				SuccessAdd.SetActive(true);
				SuccessAddList[i].SetActive(true);		
				
				SuccessAddList[i].GetComponent<UIFadeInOut>().MoveEffectV(-400 ,-250 ,1500 , false);				
				(SuccessAddList[i].transform.Find("Value")).GetComponent<tk2dTextMesh>().text = "+" + add[i];		
				yield return new WaitForSeconds(0.25f);			
			}
		}
		
		
		for(int i = 0 ; i < add.Length ; i++)
		{
			if(add[i] > 0)
			{				
				while(!SuccessAddList[i].GetComponent<UIFadeInOut>().IsMoveEnd())
				{
					yield return null;	
				}
				SuccessAddList[i].SetActive(false);
			}
		}
		
		SuccessAdd.SetActive(false);
		
		if(!isSkipClick)
			yield return new WaitForSeconds(0.75f);
		
		// Input is enabled again in case it was turned off, and then the close button appears.
		if(tk2dUIManager.Instance!=null)
		{
			tk2dUIManager.Instance.InputEnabled = true;		
		}
		
		CloseButton.SetActive(true); 				
	}
	
	/// <summary>
	/// The text shows the experience left to expEnd, truncated to an integer. The cover's x scale
	/// is 1 minus progress and is floored at 0. For exp 150 between 100 and 200, the text is "50"
	/// and the scale is 0.5.
	/// </summary>
	void SetExpBar(float exp , float expStart , float expEnd)
	{  
		TextMeshExp.text = (int)(expEnd-exp)+"";
		Vector3 scale = new Vector3(1,1,1);
		scale.x = 1 - (exp-expStart)/(expEnd-expStart);
		scale.x = (scale.x < 0)? 0 : scale.x;
		ExpBarCover.transform.localScale = scale;		
	}
	
	
	/// <summary>
	/// The do-while always yields at least one frame. It ends when t seconds have passed or a skip
	/// is pressed.
	/// </summary>
	IEnumerator WaitTime(float t)
	{
		float wait = 0;
		do
		{
			wait+=Time.deltaTime;		
			yield return null;		
		}
		while(wait < t && !isSkipClick );
	}
	
	/// <summary>
	/// Shows the level-up banner for about 1.17 seconds, or until a skip.
	/// </summary>
	IEnumerator ShowLevel()
	{
		SuccessLevelUp.SetActive(true);
	
		float tc = 0;
		do
		{			
			yield return null;
			tc+=Time.deltaTime;				
		}while(tc<1.17f && !isSkipClick );		
		
		SuccessLevelUp.SetActive(false);	
	}
	
	/// <summary>
	/// On a skip, the animator's current state jumps to normalized time 0.9, so the character
	/// appears near the end of its entrance.
	/// </summary>
	IEnumerator ShowCharFull()
	{
		yield return StartCoroutine(WaitTime(2.2f));
		CharFull.SetActive(true);		
		
		if(isSkipClick)
		{
			CharFull.GetComponent<Animator>().Play(0 , -1 , 0.9f );					
		}
	}
	
	IEnumerator ShowSpeedEffect()
	{
		yield return StartCoroutine(WaitTime(1.2f));
		if(!isSkipClick)
			SpeedEffect.SetActive(true);
	}

	/// <summary>
	/// Reuses or adds the loader component, requests the image and polls Loaded each frame. It then
	/// resets the loader after taking the texture. The mesh is scaled to the texture's pixel size
	/// and raised by half its height. A 1024-high texture is lowered another 50 units, so a
	/// 512x1024 image sits at (0,462,-2). A missing texture hides the renderer.
	/// </summary>
	IEnumerator LoadCharFull(int charID)
	{
		AS_AssetsBundleLoaderClass tlc = gameObject.GetComponent<AS_AssetsBundleLoaderClass>();
		
		if(tlc == null)
			tlc = gameObject.AddComponent<AS_AssetsBundleLoaderClass>();
	
		tlc.Reset();
		tlc.CharFull(charID, false);
				
		while(!tlc.Loaded)
		{
			yield return null;
		}
		
		//switch image...
		Transform tfChar = CharFull.transform.Find("Char_dummy/CharFull");	
		MeshRenderer MeshCharFull = tfChar.GetComponent<MeshRenderer>();
		
		MeshCharFull.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
		MeshCharFull.renderer.material.mainTexture = tlc.texture;
		tlc.Reset();
		
		if(MeshCharFull.renderer.material.mainTexture != null)
		{
			MeshCharFull.renderer.enabled = true;
			
			MeshCharFull.transform.localPosition = new Vector3(0,(float)MeshCharFull.renderer.material.mainTexture.height*0.5f,-2);				
			
			if(MeshCharFull.renderer.material.mainTexture.height == 1024)
				MeshCharFull.transform.localPosition += new Vector3(0,-50f,0);								
			
			MeshCharFull.transform.localScale =  new Vector3(MeshCharFull.renderer.material.mainTexture.width ,MeshCharFull.renderer.material.mainTexture.height ,1.0f);						
		}
		else
			MeshCharFull.renderer.enabled = false;
		
		MeshCharFull.renderer.material.color = new Color(1,1,1,1);
	}
	
	/// <summary>
	/// index picks the Stuff slot, and charID 0 hides it and stops. The element sprite is set from
	/// the character table before the icon bundle is awaited. The renderer is enabled only when a
	/// texture arrives, and it is drawn at a fixed 192 by 192 size.
	/// </summary>
	IEnumerator LoadStuffIcon(int index , int charID)
	{
		
		Transform tf = StuffIcon5.transform.Find("Stuff"+index);

		if(charID == 0)
		{			
			tf.gameObject.SetActive(false);
			yield break;
		}
			
		tf.gameObject.SetActive(true);
			
		MeshRenderer mr = tf.Find("Icon/Char").GetComponent<MeshRenderer>();
		mr.renderer.material.shader = Shader.Find("Unlit/Transparent");	
		
		AS_CharacterDefine def = AS_CharacterTable.Instance.characterTable[charID];
		tf.Find("Icon/Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(def.element1,def.spCard));
		
		
		AssetsBundleObj tlc = AS_AssetsBundleManageClass.instance.LoadIcon(charID, false);
		while(!tlc.Loaded)
		{
			yield return null;
		}
	
		mr.renderer.material.mainTexture = tlc.texture;
		
		mr.transform.localScale = new Vector3(192, 192,1);
		mr.renderer.enabled = (tlc.texture!=null);
	}
	
}
