/*
 * Plays a full-screen animation for raising a character with material characters, in one of two
 * modes: gaining exp, levels and skill levels, or evolving into another character. The static Show
 * methods create the layer from a prefab when no instance exists, then the instance's setup
 * coroutine stores the run's values, loads the character art through LoadCharFull and lays out up
 * to five material icons. StartEffect waits for LockCharComplete, flies the materials into the
 * character, then branches on IsUpgrade to UpgradeEffect or EvolveEffect. tk2d input is switched
 * off in StartEffect and switched back on at the end. The close handler runs the caller's callback
 * and destroys the layer.
 */
using UnityEngine;
using System.Collections;

public class AS_CharSpecialEffectClass : MonoBehaviour 
{
	/// <summary>
	/// Root of the effect hierarchy. Awake finds every child below it by name, and DestroyUI
	/// destroys it.
	/// </summary>
	public GameObject 	CharSpecialEffectLayer;
	public bool			isDebug;

	/// <summary>
	/// Found by name in Awake and may stay null. They are hidden while an effect plays and shown
	/// again in CloseButtonClick.
	/// </summary>
	GameObject 	TopBarLayer = null;
	GameObject 	MainButtonBar = null;
	/// <summary>
	/// CharFull shows the current character. CharFullEff is a second quad: in upgrade mode it is a
	/// faint enlarged copy of the same texture, and in evolve mode it holds the new character's
	/// art.
	/// </summary>
	GameObject 	CharFull_;
	MeshRenderer MeshCharFull = null;
	GameObject 	CharFullEff_;
	MeshRenderer MeshCharFullEff = null;
	UIFadeInOut CharFullFadeInOut = null;
	UIFadeInOut CharFullEffFadeInOut = null;
	
	GameObject 	StuffCenter;
	UIFadeInOut	StuffFadeInOut = null;
	
	/// <summary>
	/// One entry per material slot, five slots in all. Index i in every array below refers to the
	/// same slot.
	/// </summary>
	GameObject[]	Stuff = new GameObject[5];
	GameObject[]	Icon = new GameObject[5];
	MeshRenderer[]	MeshCharIcon = new MeshRenderer[5];
	tk2dSprite[]	SpriteElement = new tk2dSprite[5]; 
	GameObject[]	StuffLight = new GameObject[5];
	tk2dSprite[]	SpriteStuffLight = new tk2dSprite[5];
	
	GameObject 	BGLight;
	tk2dSprite 	SpriteBGLight;
	GameObject 	Magic = null;
	GameObject 	Magic2 = null;
	UIFadeInOut MagicFadeInOut = null;
	UIFadeInOut Magic2FadeInOut = null;

	GameObject	SuccessLayer;
	GameObject	SuccessText;
	GameObject	SuccessSkillUp;
	GameObject	SuccessSyncRate;
	GameObject	SuccessAdd;
	/// <summary>
	/// Index order HP, Atk, Def, Hel. UpgradeEffect uses SyncAdd's indices to pick entries here.
	/// </summary>
	GameObject[]SuccessAddList = new GameObject[4];
	
	GameObject	ExpEffect;
	GameObject	ExpBarCover;
	tk2dTextMesh	TextMeshLevel;
	tk2dTextMesh 	TextMeshExp;
	tk2dTextMesh 	TextMeshSkill;
	
	GameObject	TextLevelUp;
	/// <summary>
	/// Eight sprites make up the level-up text. The fade and color arrays are filled in the same
	/// order.
	/// </summary>
	UIFadeInOut[] LevelUpFadeInOut = new UIFadeInOut[8];
	UIEffectColor[] LevelUpColor = new UIEffectColor[8];
	
	GameObject	TextSkillUp;
	/// <summary>
	/// Thirteen sprites make up the skill-up text, and they are revealed one after another.
	/// </summary>
	UIFadeInOut[] SkillUpFadeInOut = new UIFadeInOut[13];
	
	GameObject	CloseButton;
	GameObject	Close2Button;
	
	/// <summary>
	/// Set by the setup coroutine that ran last. StartEffect reads it to choose UpgradeEffect
	/// (true) or EvolveEffect (false).
	/// </summary>
	bool 	IsUpgrade = false;
	int		CharId = 0;
	int		Level = 0;
	/// <summary>
	/// A float so it can grow by a fraction each frame in UpgradeEffect. It is kept at or below
	/// TargetExp.
	/// </summary>
	float	Exp = 0;
	int		TargetExp = 0;
	int		SkillLevel = 0;
	/// <summary>
	/// Number of skill levels to animate. UpgradeEffect counts it down to zero.
	/// </summary>
	int		SkillUp = 0;
	bool	IsLevelMax = false;
	bool	IsSync = false;
	/// <summary>
	/// Bonus per stat, shown when greater than zero. UpgradeEffect reads its Length, so it must not
	/// be null, and it may have at most four entries because each index selects a SuccessAddList
	/// entry.
	/// </summary>
	int[]	SyncAdd;	
	
	public float	Step1BlackScreen = 0.25f;
	
	/// <summary>
	/// 0 plays the normal result sound, and any other value plays the other one. It also names the
	/// clip: 0 plays "Success01", 1 plays "Success02".
	/// </summary>
	int		BigSuccess = 0;

	/// <summary>
	/// LoadCharFull sets this to false when it starts and true when it finishes. StartEffect does
	/// not move the materials until it is true.
	/// </summary>
	bool	LockCharComplete = false;
	
	/// <summary>
	/// True while the skip button is held. UpgradeEffect reads it to jump straight to the final exp
	/// and cut short the level-up waits.
	/// </summary>
	bool	isSkipClick = false;

	/// <summary>
	/// Jagged layout table. RunePos[n-1] holds the n positions used when n materials are shown.
	/// </summary>
	Vector3[][]	RunePos = new Vector3[5][];


	/// <summary>
	/// Assigned with '=' on each show call, so only the latest caller's callback runs on close.
	/// </summary>
	event System.Action ReturnCallBack;
	

	public void	SkipButtonDown()
	{	
		isSkipClick = true;
	}
	
	public void	SkipButtonUp()
	{
		isSkipClick = false;
	}
	
	/// <summary>
	/// Must run before any Show method uses instance. Every child lookup goes through
	/// Transform.Find(...).gameObject, so a missing child name throws a NullReferenceException
	/// here.
	/// </summary>
	void	Awake()
	{
		instance = this;
		if(GameObject.Find("TopBar") != null)
		{
			TopBarLayer = GameObject.Find("TopBar").gameObject;
		}
		if(GameObject.Find("MainButtonBar") != null)
		{
			MainButtonBar = GameObject.Find("MainButtonBar").gameObject;
		}

		CharFull_ = CharSpecialEffectLayer.transform.Find("CharFull").gameObject;
		MeshCharFull = CharFull_.transform.Find("CharFull").GetComponent<MeshRenderer>();
		MeshCharFull.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
		// The renderers stay hidden until LoadCharFull assigns a texture and enables them.
		MeshCharFull.renderer.enabled = false;
		CharFullEff_ = CharSpecialEffectLayer.transform.Find("CharFullEff").gameObject;
		MeshCharFullEff = CharFullEff_.transform.Find("CharFullEff").GetComponent<MeshRenderer>();
		MeshCharFullEff.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
		MeshCharFullEff.renderer.enabled = false;
		CharFullFadeInOut = CharFull_.gameObject.GetComponent<UIFadeInOut>();
		CharFullEffFadeInOut = CharFullEff_.gameObject.GetComponent<UIFadeInOut>();
		
		StuffCenter = CharSpecialEffectLayer.transform.Find("Center").gameObject;
		StuffFadeInOut = StuffCenter.GetComponent<UIFadeInOut>();
		// Slots start inactive. The setup coroutines activate only the slots that have a material
		// id.
		for(int i = 0; i < 5; i++)
		{
			Stuff[i] = StuffCenter.transform.Find("Stuff" + i).gameObject;
			Stuff[i].SetActive(false);
			Icon[i] = Stuff[i].transform.Find("Icon").gameObject;
			MeshCharIcon[i] = Icon[i].transform.Find("Char").GetComponent<MeshRenderer>();
			MeshCharIcon[i].renderer.material.shader = Shader.Find("Unlit/Transparent");
			SpriteElement[i] = Icon[i].transform.Find("Element").GetComponent<tk2dSprite>();
			StuffLight[i] = Stuff[i].transform.Find("Light").gameObject;
			SpriteStuffLight[i] = StuffLight[i].GetComponent<tk2dSprite>();
		}
		BGLight = CharSpecialEffectLayer.transform.Find("Light").gameObject;
		SpriteBGLight = BGLight.GetComponent<tk2dSprite>();
		
		SuccessLayer = CharSpecialEffectLayer.transform.Find("Success").gameObject;
		SuccessText = SuccessLayer.transform.Find("TextSuccess").gameObject;
		SuccessSkillUp = SuccessLayer.transform.Find("TextSkillUp").gameObject;
		SuccessSyncRate = SuccessLayer.transform.Find("TextSync").gameObject;
		
		SuccessAdd = SuccessLayer.transform.Find("TextAdd").gameObject;
		SuccessAddList[0] = SuccessAdd.transform.Find("AddHp").gameObject;
		SuccessAddList[1] = SuccessAdd.transform.Find("AddAtk").gameObject;
		SuccessAddList[2] = SuccessAdd.transform.Find("AddDef").gameObject;
		SuccessAddList[3] = SuccessAdd.transform.Find("AddHel").gameObject;
		
		ExpEffect = SuccessLayer.transform.Find("Exp").gameObject;
		ExpBarCover = ExpEffect.transform.Find("ExpBarCover").gameObject;
		TextMeshExp = ExpEffect.transform.Find("Exp").GetComponent<tk2dTextMesh>();
		TextMeshLevel = ExpEffect.transform.Find("Level").GetComponent<tk2dTextMesh>();
		TextMeshSkill = ExpEffect.transform.Find("SkillLevel").GetComponent<tk2dTextMesh>();
		
		TextLevelUp = SuccessLayer.transform.Find("TextLevelUp").gameObject;
		for(int i = 0; i < 8; i++)
		{
			LevelUpFadeInOut[i] = TextLevelUp.transform.Find("Sprite" + i).GetComponent<UIFadeInOut>();
			LevelUpColor[i] = TextLevelUp.transform.Find("Sprite" + i).GetComponent<UIEffectColor>();
		}
		
		TextSkillUp = SuccessLayer.transform.Find("TextSkillUp").gameObject;
		for(int i = 0; i < 13; i++)
		{
			SkillUpFadeInOut[i] = TextSkillUp.transform.Find("Sprite" + i).GetComponent<UIFadeInOut>();
		}
		
		CloseButton = CharSpecialEffectLayer.transform.Find("CloseButton").gameObject;
		Close2Button = CharSpecialEffectLayer.transform.Find("Close2Button").gameObject;
		
		for(int i = 0; i < 5; i++)
		{
			// Row i gets i+1 entries, so the rows have 1, 2, 3, 4 and 5 entries: 15 in all,
			// matching the coordinate tables below.
			RunePos[i] = new Vector3[i + 1];
		}
		
		// The coordinates are stored flat, one row after another: index 0 is the one-material
		// layout, indices 1-2 the two-material layout, 3-5 three, 6-9 four, and 10-14 five. For
		// example, two materials sit at (-250,0) and (250,0).
		float[]	arrX = new float[15] {
				0, -250, 250,
				0, 300, -300, 0,
				350, 0, -350, 0, 330, 200, -200, -330
		};
		float[] arrY = new float[15] {
				350, 0, 0,
				300, -150, -150, 350,
				0, -350, 0,350, 100, -270, -270, 100
		};
		
		int	idx = 0;
		// Walks idx through the flat tables row by row, so idx reaches 15 after the last row.
		for(int i = 0; i < 5; i++)
		{
			for(int j = 0; j < i + 1; j++)
			{
				RunePos[i][j].Set(arrX[idx], arrY[idx], 0);
				idx++;
			}
		}
	}
	
	void	OnDestroy()
	{
		// Clearing the static lets the next Show call build a new layer.
		instance = null;
	}
	
	/// <summary>
	/// Only builds the layer when no instance exists. instance itself is set in Awake, not here.
	/// </summary>
	static public void	CreateUI()
	{
		if(instance == null)
		{
			GameObject template = Resources.Load("UIPrefabs/CharSpecialEffectLayer", typeof(GameObject)) as GameObject;
			GameObject		propClone
					= (GameObject)Instantiate(template);
			
			// Setting parent keeps the world position, so the template's local position is copied
			// back afterwards. The clone is left inactive; UpgradeEff and EvolveEff activate the
			// layer.
			propClone.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (MiddleCenter)").transform;
			propClone.transform.localPosition = template.transform.localPosition;
			propClone.SetActive(false);
		}
	}
	
	static public void	DestroyUI()
	{
		if(instance != null)
		{
			// OnDestroy also clears instance, but it is cleared here right away so a Show call in
			// the same frame creates a new layer.
			Destroy(instance.CharSpecialEffectLayer);
			instance = null;
		}
	}

	/// <summary>
	/// Runs the caller's callback before anything is hidden or destroyed, then restores the bars,
	/// destroys the per-run Magic prefabs, destroys the layer, and asks Unity to unload assets that
	/// are no longer referenced.
	/// </summary>
	void	CloseButtonClick()
	{
		if(ReturnCallBack != null)
		{
			ReturnCallBack();
		}
		
		CharSpecialEffectLayer.SetActive(false);
		if(TopBarLayer != null)
		{
			TopBarLayer.gameObject.SetActive(true);
		}
		if(MainButtonBar != null)
		{	
			MainButtonBar.gameObject.SetActive(true);
		}
		if(Magic != null)
		{
			Destroy(Magic);
		}
		Magic = null;
		if(Magic2 != null)
		{
			Destroy(Magic2);
		}
		Magic2 = null;
		MagicFadeInOut = null;
		Magic2FadeInOut = null;
		
		DestroyUI();
		Resources.UnloadUnusedAssets();
	}
	
	static public AS_CharSpecialEffectClass instance = null;
	
	
	/// <summary>
	/// Creates the UI if needed. If instance is still null after CreateUI, nothing plays and
	/// callBack is never run.
	/// </summary>
	static public void	ShowUpgradeEff(int charId, int[] stuffId, int skillLevel, int skillUp, int bigSuccess, int exp, int targetExp, bool sync, int[] add, System.Action callBack)
	{
		if(instance == null)
		{
			CreateUI();
		}
		if(instance != null)
		{
			instance.UpgradeEff(charId, stuffId, skillLevel, skillUp, bigSuccess, exp, targetExp, sync, add, callBack);
		}
	}	
	
	public void		UpgradeEff(int charId, int[] stuffId, int skillLevel, int skillUp, int bigSuccess, int exp, int targetExp, bool sync, int[] add, System.Action callBack)
	{
		// The layer is activated before StartCoroutine because Unity cannot start coroutines on an
		// inactive GameObject.
		CharSpecialEffectLayer.SetActive(true);
		StartCoroutine(
			coUpgradeEff(charId, stuffId, skillLevel, skillUp, bigSuccess, exp, targetExp, sync, add, callBack)
			);
	}
	
	/// <summary>
	/// Resets all per-run state for upgrade mode, waits for the character art and material icons,
	/// then hands off to StartEffect without waiting for it.
	/// </summary>
	IEnumerator	coUpgradeEff(int charId, int[] stuffId, int skillLevel, int skillUp, int bigSuccess, int exp, int targetExp, bool sync, int[] add, System.Action callBack)
	{
		IsUpgrade = true;

		if(TopBarLayer != null)
		{
			TopBarLayer.gameObject.SetActive(false);
		}
		if(MainButtonBar != null)
		{	
			MainButtonBar.gameObject.SetActive(false);
		}

		CharId = charId;
		// Level starts at 1 as the search start for FindNextLevel. Exp is clamped, so exp 1200
		// with targetExp 1000 starts the bar at 1000.
		Level = 1;
		Exp = exp > targetExp ? targetExp : exp;
		SkillLevel = skillLevel;
		SkillUp = skillUp;
		BigSuccess = bigSuccess;
		
		IsSync = sync;
		SyncAdd = add;
		
		AS_CharacterDefine CharDef = AS_CharacterTable.Instance.characterTable[CharId];
		Level = AS_CharacterExpTable.instance.FindNextLevel(CharDef.expTableID, Level, (int)Exp);
		// Falls back to level 1 when the lookup gives zero or less.
		if(Level <= 0)
		{
			Level = 1;
		}
		int	TargetLevel = AS_CharacterExpTable.instance.FindNextLevel(CharDef.expTableID, Level, targetExp);
		IsLevelMax = false;
		// When the target is the maximum level and the animation still has exp to add, TargetExp
		// becomes the exp value for the maximum level rather than targetExp. When start and target
		// exp are already equal, the bar is drawn empty and the level reads MAX.
		if(TargetLevel == CharDef.maxLevel)
		{
			IsLevelMax = true;
			if(Exp != targetExp)
			{
				TargetExp = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID, TargetLevel);
				TextMeshLevel.text = Level + "/" + CharDef.maxLevel;
			}
			else
			{
				TextMeshExp.text = "0";
				TextMeshLevel.text = "MAX";
				ExpBarCover.transform.localScale = new Vector3(0, 1, 1);
			}
		}
		else
		{
			TargetExp = targetExp;
			TextMeshLevel.text = Level + "/" + CharDef.maxLevel;
		}
		TextMeshSkill.text = SkillLevel.ToString();
		
		ReturnCallBack = callBack;
		
		// A new Magic object is made on every run and destroyed in CloseButtonClick.
		Magic = (GameObject)Instantiate(Resources.Load("Prefabs/MagicPrefab"));
		Magic.transform.parent = this.CharSpecialEffectLayer.transform;
		MagicFadeInOut = Magic.GetComponent<UIFadeInOut>();
		
		CharFull_.gameObject.SetActive(false);
		CharFullEff_.gameObject.SetActive(false);

		// Waits here, so the art is in place before the slots are laid out. LoadCharFull sets
		// LockCharComplete for StartEffect.
		yield return StartCoroutine(LoadCharFull(charId));
		
		// StartEffect spins StuffCenter and shrinks the slot lights, so those transforms are reset
		// before each run.
		StuffCenter.SetActive(false);
		StuffCenter.transform.localRotation = new Quaternion(0,0,0,0);
		Vector3	v = new Vector3(1, 1, 1);
		StuffCenter.transform.localScale = v;
		// The layout row is chosen by stuffId.Length, not by the count of nonzero ids, and each
		// material keeps its own index. stuffId must hold 1 to 5 entries. For {12, 0, 34},
		// RunePos[2] is used and slots 0 and 2 are filled, leaving the middle position empty.
		for(int i = 0; i < 5; i++)
		{
			if(i < stuffId.Length && stuffId[i] > 0)
			{
				Stuff[i].SetActive(true);
				Stuff[i].transform.localPosition = RunePos[stuffId.Length - 1][i];
				Icon[i].transform.localScale = v;
				Icon[i].transform.localRotation = new Quaternion(0,0,0,0);
				
				AS_CharacterDefine def = AS_CharacterTable.Instance.characterTable[stuffId[i]];
				SpriteElement[i].SetSprite(AS_Define.ParseElement(def.element1, def.spCard));
				
				// Icons load one after another. The coroutine polls once per frame until each one
				// reports Loaded.
				AssetsBundleObj	obj = AS_AssetsBundleManageClass.instance.LoadIcon(stuffId[i], false);
				while(!obj.Loaded)
				{
					yield return null;
				}
				MeshCharIcon[i].renderer.material.mainTexture = obj.texture;
				// The icon quad is hidden if the load gave no texture. The element sprite stays
				// visible.
				MeshCharIcon[i].renderer.enabled = (obj.texture != null) ? true : false;
				
				StuffLight[i].SetActive(false);
				StuffLight[i].transform.localScale = v;
			}
			else
			{
				Stuff[i].SetActive(false);
			}
		}
		
		Magic.SetActive(true);
		MagicFadeInOut.ScaleEffect(0.01f, 1.05f, 1.0f, false);
		
		SuccessLayer.SetActive(false);
		SuccessText.SetActive(false);
		SuccessSkillUp.SetActive(false);
		SuccessAdd.SetActive(false);
		SuccessSyncRate.SetActive(false);
		ExpEffect.SetActive(true);

		TextLevelUp.SetActive(false);
		TextSkillUp.SetActive(false);

		// EvolveEffect changes this light's alpha, so it is put back to its starting value here.
		SpriteBGLight.color = new Color(1, 1, 1, 0.375f);
		
		CloseButton.SetActive(false);
		
		Close2Button.SetActive(false);
		
		// Not waited on, so this coroutine ends here while StartEffect runs the rest of the
		// sequence.
		StartCoroutine(StartEffect());
	}
	
	
	/// <summary>
	/// Creates the UI if needed. If instance is still null afterwards, nothing plays.
	/// </summary>
	static public void	ShowEvolveEff(int charId, int[] stuffId, int newCharId, System.Action callBack)
	{
		if(instance == null)
		{
			CreateUI();
		}
		if(instance != null)
		{
			instance.EvolveEff(charId, stuffId, newCharId, callBack);
		}
	}	
	
	public void		EvolveEff(int charId, int[] stuffId, int newCharId, System.Action callBack)
	{
		CharSpecialEffectLayer.SetActive(true);
		StartCoroutine(
			coEvolveEff(charId, stuffId, newCharId, callBack)
			);
	}	
	
	/// <summary>
	/// Same setup as coUpgradeEff, but with no exp or skill state, the Magic2 prefab, and both the
	/// old and new character art loaded.
	/// </summary>
	IEnumerator	coEvolveEff(int charId, int[] stuffId, int newCharId, System.Action callBack)
	{
		IsUpgrade = false;
		
		if(TopBarLayer != null)
		{
			TopBarLayer.gameObject.SetActive(false);
		}
		if(MainButtonBar != null)
		{	
			MainButtonBar.gameObject.SetActive(false);
		}
		
		ReturnCallBack = callBack;
		
		Magic2 = (GameObject)Instantiate(Resources.Load("Prefabs/Magic2Prefab"));
		Magic2.transform.parent = this.CharSpecialEffectLayer.transform;
		Magic2FadeInOut = Magic2.GetComponent<UIFadeInOut>();
		
		CharFull_.gameObject.SetActive(false);
		CharFullEff_.gameObject.SetActive(false);

		yield return StartCoroutine(LoadCharFull(charId, newCharId));
		
		StuffCenter.SetActive(false);
		StuffCenter.transform.localRotation = new Quaternion(0,0,0,0);
		Vector3	v = new Vector3(1, 1, 1);
		StuffCenter.transform.localScale = v;
		// Unlike the upgrade layout, this counts only nonzero ids and fills positions packed
		// together. For {12, 0, 34}, stuffCount is 2, so slots 0 and 2 go to (-250,0) and (250,0).
		int	stuffCount = 0;
		for(int i = 0; i < 5; i++)
		{
			if(i < stuffId.Length && stuffId[i] > 0)
			{
				stuffCount++;
			}
		}
		int	slot = 0;
		for(int i = 0; i < 5; i++)
		{
			if(i < stuffId.Length && stuffId[i] > 0)
			{
				Stuff[i].SetActive(true);
				Stuff[i].transform.localPosition = RunePos[stuffCount - 1][slot++];
				Icon[i].transform.localScale = v;
				Icon[i].transform.localRotation = new Quaternion(0,0,0,0);
				
				AS_CharacterDefine def = AS_CharacterTable.Instance.characterTable[stuffId[i]];
				SpriteElement[i].SetSprite(AS_Define.ParseElement(def.element1, def.spCard));
				
				AssetsBundleObj	obj = AS_AssetsBundleManageClass.instance.LoadIcon(stuffId[i], false);
				while(!obj.Loaded)
				{
					yield return null;
				}
				MeshCharIcon[i].renderer.material.mainTexture = obj.texture;
				MeshCharIcon[i].renderer.enabled = (obj.texture != null) ? true : false;
				
				StuffLight[i].SetActive(false);
				StuffLight[i].transform.localScale = v;
			}
			else
			{
				Stuff[i].SetActive(false);
			}
		}
		
		Magic2.SetActive(true);
		Magic2FadeInOut.ScaleEffect(0.01f, 1.1f, 1.0f, false);
		
		SuccessLayer.SetActive(false);
		SuccessText.SetActive(false);
		SuccessSkillUp.SetActive(false);
		ExpEffect.SetActive(false);
		
		TextLevelUp.SetActive(false);
		TextSkillUp.SetActive(false);
		
		CloseButton.SetActive(false);
		Close2Button.SetActive(false);
		
		StartCoroutine(StartEffect());
	}
	
	/// <summary>
	/// The shared middle part of both modes. Input stays off from here until the final button
	/// appears.
	/// </summary>
	IEnumerator		StartEffect()
	{
		if (tk2dUIManager.Instance != null) 
		{
			tk2dUIManager.Instance.InputEnabled = false;
		}
		
		while(!LockCharComplete)
		{
			yield return null;
		}
		// One more frame after LockCharComplete before the materials start moving.
		yield return null;
		
		StuffFadeInOut.MoveEffectV(1500, 0, 3000, false);
		StuffCenter.SetActive(true);
		
		do
		{	
			yield return null;
		} while(!StuffFadeInOut.IsMoveEnd());

		yield return new WaitForSeconds(0.5f);
		
		for(int i = 0; i < 5; i++)
		{
			if(Stuff[i].activeSelf == true)
			{
				StuffLight[i].GetComponent<UIFadeInOut>().ScaleEffect(0.01f, 1.05f, 2f, false);
				StuffLight[i].SetActive(true);
				Icon[i].GetComponent<UIFadeInOut>().ScaleHideEffect(2f, false);
			}
		}
		// Completion is judged by slot 0's light alone. The other slots were started in the same
		// frame with the same duration.
		UIFadeInOut lastF = StuffLight[0].GetComponent<UIFadeInOut>();
		
		do
		{	
			yield return null;
		} while(!lastF.IsScaleEnd());
		
		yield return new WaitForSeconds(0.5f);
	
		AudioClip	adc = Resources.Load("Sound/light") as AudioClip;
		base.audio.PlayOneShot(adc, AS_GlobalData.Instance.sfxVolume);
		
		// Spins only when slot 1 is shown. At 50 × 15 = 750 degrees per second for 0.2 s, that is
		// about 150 degrees before the pull-in starts.
		if(Stuff[1].activeSelf == true)
		{
			float	RotateTime = 0.2f;
			do
			{
				RotateTime -= Time.deltaTime;
				StuffCenter.transform.Rotate(0, 0, -Time.deltaTime * 50 * 15);
				yield return null;
			} while(RotateTime >= 0);
		}
		
		// Moves the whole material group up to 80 above the character's base while each slot also
		// moves toward the group's center.
		StuffFadeInOut.MoveEffectV(0, CharFull_.transform.localPosition.y + 80, 4000, false);
		bool	RotEnd = false;
		// Each shown slot steps toward the center at 4 × 300 = 1200 units per second, which at 60
		// fps is 20 units a frame. The loop ends as soon as any slot's next step would reach or
		// pass the center, so a slot at (0,350) ends it after about 18 frames.
		do
		{
			if(Stuff[1].activeSelf == true)
			{
				StuffCenter.transform.Rotate(0, 0, -Time.deltaTime * 50 * 15);
			}
			for(int i = 0; i < 5; i++)
			{
				if(Stuff[i].activeSelf == true)
				{
					Vector3	pos = Stuff[i].transform.localPosition;
					Vector3	v = pos;

					v.Normalize();
					v = v * (Time.deltaTime * 4 * 300);
					
					if(v.x * v.x + v.y * v.y < pos.x * pos.x + pos.y * pos.y)
					{
						Stuff[i].transform.localPosition -= v;
					}
					else
					{
						RotEnd = true;
						break;
					}
					v = StuffLight[i].transform.localScale;
					// The light shrinks by 1.5 per second along with the move, so each light gets
					// smaller as its slot reaches the center.
					v.y = v.x = v.x - Time.deltaTime * 1.5f;
					StuffLight[i].transform.localScale = v;
				}
			}
			yield return null;
		} while(RotEnd == false);
		StuffCenter.SetActive(false);
		
		// Started without waiting, so StartEffect finishes here.
		if(IsUpgrade)
		{
			StartCoroutine(UpgradeEffect());
		}
		else
		{
			StartCoroutine(EvolveEffect());
		}
	}
	
	
	IEnumerator		UpgradeEffect()
	{
	
		// Only the main quad's scale is waited on. The glow copy runs a longer scale and is hidden
		// as soon as the main one ends.
		CharFullFadeInOut.ScaleEffect(1, 1.1f, 6.500f, false);
		CharFullEff_.gameObject.SetActive(true);
		CharFullEffFadeInOut.ScaleEffect(0.8f, 1.4f, 7.5f, false);
        do
		{
			yield return null;
		} while(!CharFullFadeInOut.IsScaleEnd());
		CharFullEff_.gameObject.SetActive(false);
		yield return new WaitForSeconds(0.25f);
		
		SuccessLayer.SetActive(true);
		
		SuccessText.transform.Find("Compose_Eff01").GetComponent<Animation>().Play("Success0" + (BigSuccess + 1));
		SuccessText.SetActive(true);

		AudioClip	adc = null;
		if(BigSuccess == 0)
		{
			adc = Resources.Load("Sound/Comp_Normal") as AudioClip;
		}
		else
		{
			adc = Resources.Load("Sound/Comp_Good") as AudioClip;
		}	
		base.audio.PlayOneShot(adc, AS_GlobalData.Instance.sfxVolume);
		
		// Input is switched on here so the skip button can be used during the exp count.
		// isSkipClick is then cleared so a press made earlier does not skip.
		if (tk2dUIManager.Instance != null) 
		{
			tk2dUIManager.Instance.InputEnabled = true;
		}
		
		isSkipClick = false;
		
		AS_CharacterDefine CharDef = AS_CharacterTable.Instance.characterTable[CharId];
		// Recomputes the level from the current Exp before reading the exp values for this level
		// and the next.
		Level = AS_CharacterExpTable.instance.FindNextLevel(CharDef.expTableID, Level, (int)Exp);
		
		int		expCur = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID, Level);
		int		expNext = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID, Level + 1);
		// A next-level value of 0, or a level at or above the maximum, means there is no bar to
		// fill, so Exp jumps to the target and the bar is drawn empty.
		if(expNext == 0 || Level >= CharDef.maxLevel)
		{
			Exp = TargetExp;
			TextMeshExp.text = "0";
			ExpBarCover.transform.localScale = new Vector3(0, 1, 1);
		}
		else
		{
			// Each frame adds 1.5 × (expNext - expCur) per second, so one level takes about 0.67
			// s. With expCur 100 and expNext 300 that is 300 exp per second. The cover scale is 1
			// - (Exp - expCur)/(expNext - expCur), so Exp 200 gives 0.5, and the text shows
			// expNext - Exp.
			do
			{
				Vector3		scale;
				// Holding skip jumps to TargetExp, finds the final level, draws the final bar and
				// leaves the loop without any level-up animation.
				if(isSkipClick == true)
				{
					Exp = TargetExp;
					Level = AS_CharacterExpTable.instance.FindNextLevel(CharDef.expTableID, Level, (int)Exp);
					if(Level >= CharDef.maxLevel)
					{
						TextMeshExp.text = "0";
						ExpBarCover.transform.localScale = new Vector3(0, 1, 1);
						TextMeshLevel.text = "" + CharDef.maxLevel + "/" + CharDef.maxLevel;
						break;
					}
					else
					{
						expCur = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID, Level);
						expNext = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID, Level + 1);
						TextMeshExp.text = "" + (int)(expNext - Exp);
						TextMeshLevel.text = "" + Level + "/" + CharDef.maxLevel;
						scale = new Vector3(1, 1, 1);
						scale.x = 1 - (Exp - expCur) / (expNext - expCur);
						if(scale.x < 0)
						{
							scale.x = 0;
						}
						ExpBarCover.transform.localScale = scale;
						break;
					}
				}
				Exp += Time.deltaTime * (expNext - expCur) * 1.5f;
				if(isSkipClick == true)
				{
					Exp = TargetExp;
				}
				// Clamping to expNext first makes Exp stop exactly on the level boundary, so the
				// equality check below can fire. The TargetExp clamp then ends the count at the
				// target.
				if(Exp > expNext)
				{
					Exp = expNext;
				}
				if(Exp > TargetExp)
				{
					Exp = TargetExp;
				}
				scale = new Vector3(1, 1, 1);
				TextMeshExp.text = "" + (int)(expNext - Exp);
				scale.x = 1 - (Exp - expCur) / (expNext - expCur);
				if(scale.x < 0)
				{
					scale.x = 0;
				}
				ExpBarCover.transform.localScale = scale;
				// Each boundary starts the level-up text. Before starting a second move on each
				// sprite, the loop waits for that sprite's current move to end, and holding skip
				// cuts the waits short.
				if(Exp == expNext)
				{
					if(Level + 1 <= CharDef.maxLevel)
					{
						Level++;
					}
					TextMeshLevel.text = "" + Level + "/" + CharDef.maxLevel;
					StartCoroutine(LevelUpEffect());
					for(int i = 0; i < 8; i++)
					{
						do
						{
							if(isSkipClick == true)
							{
								break;
							}
							yield return null;
						} while(!LevelUpFadeInOut[i].IsMoveEnd());
						LevelUpFadeInOut[i].MoveEffectV(150, 50, 2500, false);
					}
					do
					{
						if(isSkipClick == true)
						{
							break;
						}
						yield return null;
					} while(!LevelUpFadeInOut[7].IsMoveEnd());
					
					// Hiding TextLevelUp also stops a still-running LevelUpEffect, which checks
					// activeSelf before each sprite.
					TextLevelUp.SetActive(false);
					if(Level >= CharDef.maxLevel)
					{
						break;
					}
					expCur = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID, Level);
					expNext = AS_CharacterExpTable.instance.GetExp(CharDef.expTableID, Level + 1);
					if(expNext == 0)
					{
						break;
					}
				}
				// While skip is held, the next pass runs in the same frame instead of waiting.
				if(isSkipClick == false)
				{
					yield return null;
				}
			} while(Exp < TargetExp);
		}

		isSkipClick = false;
		
		// Plays the thirteen-sprite reveal once per skill level, adding one to the shown level
		// each time.
		while(SkillUp > 0)
		{
			TextSkillUp.SetActive(true);
			SkillUp--;
			SkillLevel++;
			
			TextMeshSkill.text = SkillLevel.ToString();
			for(int i = 0; i < 13; i++)
			{
				SkillUpFadeInOut[i].gameObject.SetActive(false);
			}
			for(int i = 0; i < 13; i++)
			{
				SkillUpFadeInOut[i].gameObject.SetActive(true);
				SkillUpFadeInOut[i].ScaleEffect(0.01f, 1.5f, 3.0f, false);
				
				// Each sprite starts 0.03 s after the one before. The wait below is on the last
				// sprite, index 12.
				yield return new WaitForSeconds(0.03f);
			}
			do
			{
				yield return null;
			} while(!SkillUpFadeInOut[12].IsScaleEnd());
			yield return new WaitForSeconds(1.0f);
			TextSkillUp.SetActive(false);
		}
		
		if(IsSync)
		{
			SuccessSyncRate.SetActive(true);
			
			yield return new WaitForSeconds(0.75f);
		}
		
		// Each positive stat bonus slides in 0.4 s after the previous one. The second loop then
		// waits for each slide to finish before hiding that bonus.
		for(int i = 0; i < SyncAdd.Length; i++)
		{
			if(SyncAdd[i] > 0)
			{
				SuccessAdd.SetActive(true);
				SuccessAddList[i].SetActive(true);
				SuccessAddList[i].GetComponent<UIFadeInOut>().MoveEffectV(-400, -250, 1000, false);
				SuccessAddList[i].transform.Find("Value").GetComponent<tk2dTextMesh>().text = "+" + SyncAdd[i];
				
				yield return new WaitForSeconds(0.4f);
			}
		}
		
		for(int i = 0; i < SyncAdd.Length; i++)
		{
			if(SyncAdd[i] > 0)
			{
				while(!SuccessAddList[i].GetComponent<UIFadeInOut>().IsMoveEnd())
				{
					yield return null;
				}
				SuccessAddList[i].SetActive(false);
			}
		}
		
		SuccessAdd.SetActive(false);

		yield return new WaitForSeconds(0.75f);
		if (tk2dUIManager.Instance != null) 
		{
			tk2dUIManager.Instance.InputEnabled = true;
		}
		// CloseButton appears only after every part has played. It is the only way out of upgrade
		// mode shown here.
		CloseButton.SetActive(true);
	}
	
	/// <summary>
	/// Runs alongside UpgradeEffect's level-up wait. It stops revealing sprites when skip is held
	/// or when UpgradeEffect has already hidden TextLevelUp.
	/// </summary>
	IEnumerator 	LevelUpEffect()
	{
		TextLevelUp.SetActive(true);
		for(int i = 0; i < 8; i++)
		{
			LevelUpFadeInOut[i].gameObject.SetActive(false);
		}
		
		
		for(int i = 0; i < 8; i++)
		{
			if(isSkipClick == true)
			{
				break;
			}
			if(TextLevelUp.activeSelf == false)
			{
				break;
			}
			LevelUpFadeInOut[i].gameObject.SetActive(true);
			LevelUpFadeInOut[i].MoveEffectV(0, 150, 3500, false);

			// Each sprite fades from transparent to opaque over 0.35 s while moving. Sprites start
			// 0.025 s apart.
			LevelUpColor[i].ColorStart.a = 0;
			
			LevelUpColor[i].ColorEnd.a = 1;
			LevelUpColor[i].LifeTime = 0.35f;
			LevelUpColor[i].ReStart();
			
			yield return new WaitForSeconds(0.025f);
		}
	}
	
	/// <summary>
	/// The old character darkens from white to black while the background light fades in and grows.
	/// Then the old art fades to transparent as the new art fades from transparent black to full
	/// color, and the light shrinks back.
	/// </summary>
	IEnumerator		EvolveEffect()
	{
		UIEffectColor	eff = MeshCharFull.GetComponent<UIEffectColor>();
		eff.ColorStart = new Color(1, 1, 1, 1);
		eff.ColorEnd = new Color(0, 0, 0, 1);
		eff.LifeTime = 0.5f;
		eff.ReStart();
		
		eff = BGLight.GetComponent<UIEffectColor>();
		eff.ColorStart.a = 0.0f;
		eff.ColorEnd.a = 1;
		eff.LifeTime = 0.5f;
		eff.ReStart();
		
		Vector3	v;
		// Grows at 5 × 2 = 10 scale units per second until past 4. From a scale of 1 that takes
		// about 0.3 s.
		do
		{
			v = BGLight.transform.localScale;
			v.x += Time.deltaTime * 5 * 2;
			v.y = v.x;
			BGLight.transform.localScale = v;
			yield return null;
		} while(v.x < 4);
		
		yield return new WaitForSeconds(0.5f);
		
		eff = MeshCharFull.GetComponent<UIEffectColor>();
		eff.ColorStart = new Color(0, 0, 0, 1);
		eff.ColorEnd = new Color(0, 0, 0, 0);
		eff.LifeTime = 0.5f;
		eff.ReStart();
		
		// CharFullEff holds the new character's art, loaded by the two-id LoadCharFull overload.
		// This fade is the one waited on.
		eff = MeshCharFullEff.GetComponent<UIEffectColor>();
		eff.ColorStart = new Color(0, 0, 0, 0);
		eff.ColorEnd = new Color(1, 1, 1, 1);
		eff.LifeTime = 0.5f;
		eff.ReStart();
		do
		{
			yield return null;
		} while(!eff.IsEnd());
		
		yield return new WaitForSeconds(0.5f);
		
		eff = BGLight.GetComponent<UIEffectColor>();
		eff.ColorStart.a = 1;
		eff.ColorEnd.a = 0.7f;
		eff.LifeTime = 0.5f;
		eff.ReStart();
		
		do
		{
			v = BGLight.transform.localScale;
			v.x -= Time.deltaTime * 5 * 2;
			// Clamped so the loop ends with the light at exactly scale 1.
			if(v.x < 1)
			{
				v.x = 1;
			}
			v.y = v.x;
			BGLight.transform.localScale = v;
			yield return null;
		} while(v.x > 1);
		
		AudioClip	adc = Resources.Load("Sound/Evolve") as AudioClip;
		base.audio.PlayOneShot(adc, AS_GlobalData.Instance.sfxVolume);
		
		yield return new WaitForSeconds(0.3f);
		
		if (tk2dUIManager.Instance != null) 
		{
			tk2dUIManager.Instance.InputEnabled = true;
		}
				
		// Close2Button ends evolve mode, just as CloseButton ends upgrade mode.
		Close2Button.SetActive(true);
	}
	
	/// <summary>
	/// Loads the art from Resources under a zero-padded id: 7 gives "CharFull/Mon_0007_n". If that
	/// is missing, it falls back to the shared TextureLoaderClass, polling once per frame.
	/// LockCharComplete is set at the end even when no texture was found.
	/// </summary>
	IEnumerator		LoadCharFull(int charID)
	{
		LockCharComplete = false;
		
		MeshCharFull.renderer.material.mainTexture = (Texture)Resources.Load("CharFull/Mon_" + string.Format("{0:D4}", charID) + "_n", typeof(Texture));
		if(MeshCharFull.renderer.material.mainTexture == null)
		{
			TextureLoaderClass	tlc = this.gameObject.GetComponent<TextureLoaderClass>();
			tlc.Reset();
			tlc.CharFull(charID, false);
			while(tlc.Loaded == false)
			{
				yield return null;
			}
			MeshCharFull.renderer.material.mainTexture = tlc.texture;
			tlc.Reset();
		}
		if(MeshCharFull.renderer.material.mainTexture != null)
		{
			CharFull_.gameObject.SetActive(true);
			// In this mode both quads show the same texture. The effect copy stays inactive until
			// UpgradeEffect turns it on.
			MeshCharFullEff.renderer.material.mainTexture = MeshCharFull.renderer.material.mainTexture;
			CharFullEff_.gameObject.SetActive(false);
			MeshCharFull.renderer.enabled = true;
			MeshCharFullEff.renderer.enabled = true;
			
			// The base height is chosen by texture height: 256 or less gives -390, exactly 512
			// gives -420 (effect copy -440), and any other height gives -450 (-490). The effect
			// copy is also 0.5 further along z.
			if(MeshCharFull.renderer.material.mainTexture.height <= 256)
			{
				CharFull_.transform.localPosition = new Vector3(0, -390, -1);
				CharFullEff_.transform.localPosition = new Vector3(0, -390, -1.5f);
			}
			else if(MeshCharFull.renderer.material.mainTexture.height == 512)
			{
				CharFull_.transform.localPosition = new Vector3(0, -420, -1);
				CharFullEff_.transform.localPosition = new Vector3(0, -440, -1.5f);
			}
			else
			{
				CharFull_.transform.localPosition = new Vector3(0, -450, -1);
				CharFullEff_.transform.localPosition = new Vector3(0, -490, -1.5f);
			}
			
			// The quad is scaled to the texture's pixel size and raised by half its height, so the
			// art stands on the base position set above.
			MeshCharFull.transform.localPosition = new Vector3(0, MeshCharFull.renderer.material.mainTexture.height * 0.5f, 0);
			MeshCharFullEff.transform.localPosition = new Vector3(0, MeshCharFull.renderer.material.mainTexture.height * 0.5f, 0);
			MeshCharFull.transform.localScale = new Vector3(MeshCharFull.renderer.material.mainTexture.width, MeshCharFull.renderer.material.mainTexture.height, 1);
			MeshCharFullEff.transform.localScale = MeshCharFull.transform.localScale;
		}
		else
		{
			MeshCharFull.renderer.enabled = false;
			MeshCharFullEff.renderer.enabled = false;
		}
		MeshCharFull.renderer.material.color = new Color(1, 1, 1, 1);
		// The effect copy becomes a faint copy at 0.375 alpha and 1.2 scale behind the main art.
		MeshCharFullEff.renderer.material.color = new Color(1, 1, 1, 0.375f);
		CharFullEff_.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
		LockCharComplete = true;
	}
	
	/// <summary>
	/// Loads the old art onto CharFull and the new art onto CharFullEff, one after the other,
	/// through the same TextureLoaderClass. Each texture's height chooses its own base position.
	/// </summary>
	IEnumerator		LoadCharFull(int charID, int newCharId)
	{
		LockCharComplete = false;
		
		MeshCharFull.renderer.material.mainTexture = (Texture)Resources.Load("CharFull/Mon_" + string.Format("{0:D4}", charID) + "_n", typeof(Texture));
		if(MeshCharFull.renderer.material.mainTexture == null)
		{
			TextureLoaderClass	tlc = this.gameObject.GetComponent<TextureLoaderClass>();
			tlc.Reset();
			tlc.CharFull(charID, false);
			while(tlc.Loaded == false)
			{
				yield return null;
			}
			MeshCharFull.renderer.material.mainTexture = tlc.texture;
			tlc.Reset();
		}
		
		if(MeshCharFull.renderer.material.mainTexture != null)
		{
			CharFull_.gameObject.SetActive(true);
			MeshCharFull.renderer.enabled = true;
			
			CharFull_.transform.localPosition = new Vector3(0, -390, -1);
			MeshCharFull.transform.localPosition = new Vector3(0, MeshCharFull.renderer.material.mainTexture.height * 0.5f, 0);
			MeshCharFull.transform.localScale = new Vector3(MeshCharFull.renderer.material.mainTexture.width, MeshCharFull.renderer.material.mainTexture.height, 1);
		}
		else
		{
			MeshCharFull.renderer.enabled = false;
		}
		MeshCharFull.renderer.material.color = new Color(1, 1, 1, 1);
		// This block sets the final base position. A missing texture or one 256 or less tall gives
		// -190, exactly 512 gives -290, and anything else gives -390.
		if(MeshCharFull.renderer.material.mainTexture == null || MeshCharFull.renderer.material.mainTexture.height <= 256)
		{
			CharFull_.transform.localPosition = new Vector3(0, -190, -1);
		}
		else if(MeshCharFull.renderer.material.mainTexture.height == 512)
		{
			CharFull_.transform.localPosition = new Vector3(0, -290, -1);
		}
		else
		{
			CharFull_.transform.localPosition = new Vector3(0, -390, -1);
		}
		
		// The new character uses the same Resources path format and the same loader fallback as
		// the old one.
		MeshCharFullEff.renderer.material.mainTexture = (Texture)Resources.Load("CharFull/Mon_" + string.Format("{0:D4}", newCharId) + "_n", typeof(Texture));
		if(MeshCharFullEff.renderer.material.mainTexture == null)
		{
			TextureLoaderClass	tlc = this.gameObject.GetComponent<TextureLoaderClass>();
			tlc.Reset();
			tlc.CharFull(newCharId, false);
			while(tlc.Loaded == false)
			{
				yield return null;
			}
			MeshCharFullEff.renderer.material.mainTexture = tlc.texture;
			tlc.Reset();
		}
		
		if(MeshCharFullEff.renderer.material.mainTexture != null)
		{
			CharFullEff_.gameObject.SetActive(true);
			MeshCharFullEff.renderer.enabled = true;
			
			CharFullEff_.transform.localPosition = new Vector3(0, -390, -1.5f);
			MeshCharFullEff.transform.localPosition = new Vector3(0, MeshCharFullEff.renderer.material.mainTexture.height * 0.5f, 0);
			MeshCharFullEff.transform.localScale = new Vector3(MeshCharFullEff.renderer.material.mainTexture.width, MeshCharFullEff.renderer.material.mainTexture.height, 1);
		}
		else
		{
			MeshCharFullEff.renderer.enabled = false;
		}
		// The new art starts as fully transparent black, so it stays invisible until EvolveEffect
		// fades it in.
		MeshCharFullEff.renderer.material.color = new Color(0, 0, 0, 0);
		CharFullEff_.transform.localScale = new Vector3(1, 1, 1);
		if(MeshCharFullEff.renderer.material.mainTexture == null || MeshCharFullEff.renderer.material.mainTexture.height <= 256)
		{
			CharFullEff_.transform.localPosition = new Vector3(0, -190, -1.5f);
		}
		else if(MeshCharFullEff.renderer.material.mainTexture.height == 512)
		{
			CharFullEff_.transform.localPosition = new Vector3(0, -290, -1.5f);
		}
		else
		{
			CharFullEff_.transform.localPosition = new Vector3(0, -390, -1.5f);
		}
		
		// Set only after both textures are loaded, so StartEffect waits for the new art as well.
		LockCharComplete = true;
	}
}
