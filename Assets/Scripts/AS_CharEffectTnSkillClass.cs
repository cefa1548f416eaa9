/*
 * Plays an animated character screen for a terrain-skill change and then sends the player's choice
 * to the server. ShowTerrainSkill creates the layer if needed and calls StartTerrainSkill, which
 * sets the background and starts the coroutine coStartTerrainSkill. That coroutine shows the
 * character art and the material icon, then the old and new skill panels, and ends on one of three
 * confirm dialogs. The button methods switch between those dialogs and set UseNewSkill.
 * SendClientTerrainSkill then posts CharUID, TimeStamp and the chosen skill, and ExitButton tears
 * the layer down and runs the stored callback. State passes between these steps only through the
 * instance fields set in StartTerrainSkill and by the buttons.
 */
using System.Collections;
using UnityEngine;

public class AS_CharEffectTnSkillClass : MonoBehaviour {
	/// <summary>
	/// Root of the instantiated layer. Every child lookup in Awake starts here, and DestroyUI
	/// destroys this object rather than the component.
	/// </summary>
	public	GameObject			CharEffectTnSkillLayer;
	
	/// <summary>
	/// Template for the burst effect that is cloned under CharLayer, CharIcon and CharFull.
	/// </summary>
	public	GameObject			GachaEffect01Prefab;
	
	GameObject					TopBarLayer;
	GameObject					MainButtonBar;

	GameObject					CharLayer;
	GameObject					OldSkillLayer;
	GameObject					NewSkillLayer;
	
	GameObject					Confirm;
	GameObject					Confirm1;
	GameObject					Confirm2;
	
	/// <summary>
	/// Extra screen height over 1620 UI units. Half of it raises CharFull and half of it lowers the
	/// skill panels, so a value of 1920 moves each one by 150.
	/// </summary>
	int							height;
	
	/// <summary>
	/// CharUID, TimeStamp and NewSkillID are set by StartTerrainSkill and read later by the buttons
	/// and by SendClientTerrainSkill. A TimeStamp of 0 makes the confirm buttons exit without
	/// contacting the server.
	/// </summary>
	int							CharUID;
	int							TimeStamp;
	int							NewSkillID;
	
	GameObject					Effect;
	GameObject					Levelup;
	/// <summary>
	/// Set by the confirm buttons. SendClientTerrainSkill reads it to pick between NewSkillID and
	/// the current skill, and to pick the success message.
	/// </summary>
	bool						UseNewSkill;
	
    /// <summary>
    /// Single live instance, assigned in Awake and cleared in OnDestroy and DestroyUI. CreateUI and
    /// ShowTerrainSkill test it to decide whether to build the layer.
    /// </summary>
    public  static AS_CharEffectTnSkillClass		instance;
	
	/// <summary>
	/// Stored by coStartTerrainSkill and invoked once by ExitButton after the layer is torn down.
	/// </summary>
	System.Action	CallBack;
	
	/// <summary>
	/// Indexed by the character's element1 cast to int, so valid indexes are 0–5. Entries 0 and 4
	/// name the same texture.
	/// </summary>
	string[]	eleBG={
					"Gamebg_ele-light",
					"Gamebg_ele-fire",
					"Gamebg_ele-water",
					"Gamebg_ele-wood",
					"Gamebg_ele-light",
					"Gamebg_ele-dark",
				};
				
	/// <summary>
	/// Parallel to eleBG and indexed the same way, naming the background particle prefab under
	/// Resources/Prefabs.
	/// </summary>
	string[]	BGEff={
					"BG_Particle_light",
					"BG_Particle_fire",
					"BG_Particle_water",
					"BG_Particle_Wood",
					"BG_Particle_light",
					"BG_Particle_Dark",
				};
	
	/// <summary>
	/// Resolves all child panels once and hides them, so each later step only has to switch on the
	/// panel it shows. The bars found here by scene name may be absent, which is why every use
	/// checks for null.
	/// </summary>
	void Awake () {
		instance = this;
	
		if(GameObject.Find("TopBar")!=null){
			TopBarLayer = GameObject.Find("TopBar").gameObject;
		}
		
		if(GameObject.Find("MainButtonBar")!=null){
			MainButtonBar = GameObject.Find("MainButtonBar").gameObject;
		}

		CharLayer = CharEffectTnSkillLayer.transform.Find("Char").gameObject;
		OldSkillLayer = CharEffectTnSkillLayer.transform.Find("OldSkill").gameObject;
		NewSkillLayer = CharEffectTnSkillLayer.transform.Find("NewSkill").gameObject;
		
		Confirm = CharEffectTnSkillLayer.transform.Find("Confirm/Confirm").gameObject;
		Confirm1 = CharEffectTnSkillLayer.transform.Find("Confirm/Confirm1").gameObject;
		Confirm2 = CharEffectTnSkillLayer.transform.Find("Confirm/Confirm2").gameObject;
		
		Levelup =CharEffectTnSkillLayer.transform.Find("LevelUp").gameObject;
		
		CharLayer.SetActive(false);
		OldSkillLayer.SetActive(false);
		NewSkillLayer.SetActive(false);
		
		Confirm.SetActive(false);
		Confirm1.SetActive(false);
		Confirm2.SetActive(false);
	}
	
	
	// Use this for initialization
	void Start () {
		// Read by the coroutine to offset CharFull and the skill panels.
		height = ScreenCmd.HightUI()-1620;
		// Resets a static counter shared with the bundle loader class.
		AS_AssetsBundleLoaderClass.Count =0;
	}
	
	void OnDestroy(){
		instance = null;
		// Resets the full-art loader on the way out. This uses the same CharFull/CharFull path
		// that the coroutine loads through.
		AS_AssetsBundleLoaderClass Loader = CharLayer.transform.Find("CharFull/CharFull").GetComponent<AS_AssetsBundleLoaderClass>();
		Loader.Reset();
	}
	
	/// <summary>
	/// Builds the layer only when no instance exists. The clone is parented under the main UI
	/// anchor at the prefab's own local position and left inactive until StartTerrainSkill
	/// activates it.
	/// </summary>
	public	static	void	CreateUI(){
		if(instance==null){
			GameObject prefab = Resources.Load("UIPrefabs/CharEffectTnSkillLayer",typeof(GameObject)) as GameObject;
			GameObject go = Instantiate(prefab) as GameObject;
			go.transform.parent = GameObject.Find("tk2dCamera MainUI/Anchor (UpperCenter)").transform;
			go.transform.localPosition = prefab.transform.localPosition;
			go.SetActive(false);
		}
	}
	
	
	public	static	void	DestroyUI(){
		if(instance!=null){
			Destroy(instance.CharEffectTnSkillLayer);
			instance = null;
		}
	}
	
	/// <summary>
	/// If instance is still null after CreateUI, nothing is shown and callBack is never stored or
	/// invoked.
	/// </summary>
	public	static	void	ShowTerrainSkill(int UID,int StuffID , int newSkill , int timeStamp , System.Action callBack ){
		CreateUI();
		
		if(instance != null){
			instance.StartTerrainSkill(UID,StuffID,newSkill ,timeStamp, callBack);
		}
	}
	
	/// <summary>
	/// Shows the layer, hides the top and bottom bars, and sets the element background. If the
	/// character UID or its definition is not found, it logs and returns before the coroutine
	/// starts, so no dialog appears.
	/// </summary>
	void	StartTerrainSkill(int UID , int StuffID , int newSkill , int timeStamp , System.Action callBack ){
		CharUID = UID;
		TimeStamp = timeStamp;
		NewSkillID = newSkill;
		
		CharEffectTnSkillLayer.SetActive(true);
		CharLayer.SetActive(true);
		
		if(TopBarLayer!=null){
			TopBarLayer.gameObject.SetActive(false);
		}
		
		if(MainButtonBar!=null){
			MainButtonBar.gameObject.SetActive(false);
		}
		
		AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(CharUID);
		if(CharData==null){
			AS_Log.Log("no find Char UID"+CharUID);
			return;
		}
		
		AS_CharacterDefine def = AS_CharacterTable.Instance.characterTable[CharData.ID]; 
		if(def == null){
			AS_Log.Log("no find Char Define "+CharData.ID);
			return;
		}
		
		MeshRenderer	BGMesh = CharLayer.transform.Find("CharBG").GetComponent<MeshRenderer>();
		BGMesh.renderer.material.shader = Shader.Find("Unlit/Transparent");
		BGMesh.renderer.material.mainTexture = Resources.Load("CharBG/"+eleBG[(int)def.element1],typeof(Texture)) as Texture;
		// The background renderer is switched off when the element texture is missing, instead of
		// drawing an untextured quad.
		BGMesh.renderer.enabled = ( BGMesh.renderer.material.mainTexture != null );
		
		
		GameObject effectpref = Resources.Load("Prefabs/"+BGEff[(int)def.element1],typeof(GameObject)) as GameObject;
		// The particle object is kept inactive while it is renamed and parented under the
		// background mesh, then activated at the prefab's local position.
		GameObject effectObj = Instantiate(effectpref)as GameObject;
		effectObj.SetActive(false);
		effectObj.name = BGEff[(int)def.element1];
		effectObj.transform.parent = BGMesh.transform;
		effectObj.transform.localPosition = effectpref.transform.localPosition;
		effectObj.SetActive(true);
		
		StartCoroutine(coStartTerrainSkill(UID,StuffID,newSkill,timeStamp,callBack));
	}
	
	IEnumerator coStartTerrainSkill( int UID , int StuffID , int newSkill , int timeStamp , System.Action callBack ){
		
		// The callback is kept on the component so that ExitButton can run it later from a button
		// press.
		CallBack = callBack;
		
		AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(UID);
		// A missing character is only logged here. CharData.ID and the terrain-skill fields are
		// read further down.
		if(CharData==null){
			AS_Log.Log("no find Char UID"+UID);
		}
		
		// Reuse-or-create pattern, repeated three times. A clone named Gacha_Effect01_Prefab is
		// looked up first. Otherwise one is instantiated and copies the transform of the
		// Gacha_Effect placeholder. The fixed name is what lets a later lookup find it.
		Transform tf = CharLayer.transform.Find("Gacha_Effect01_Prefab");
		if(tf==null){
			GameObject obj = Instantiate(GachaEffect01Prefab) as GameObject;
			obj.name = "Gacha_Effect01_Prefab";
			
			tf = CharLayer.transform.Find("Gacha_Effect");
			obj.transform.parent = tf.transform.parent;
			obj.transform.localPosition = tf.transform.localPosition;
			obj.transform.localScale = tf.transform.localScale;
			tf = obj.transform;
		}
		
		// The clip is started while the object is inactive, and the object is shown one frame
		// later.
		tf.gameObject.SetActive(false);
		
		tf.GetComponent<Animation>().Play("Gacha_E_Magic");
		
		yield return null;
		tf.gameObject.SetActive(true);
			
		GameObject CharFull = CharLayer.transform.Find("CharFull").gameObject;
		GameObject CharIcon = CharLayer.transform.Find("CharIcon").gameObject;
		
		CharFull.SetActive(true);
		CharIcon.SetActive(false);

		// The element sprite comes from StuffID's definition, so the icon represents the material.
		// The full art uses CharData.ID.
		AS_CharacterDefine defdef = AS_CharacterTable.Instance.characterTable[StuffID];
		CharIcon.transform.Find("Element").GetComponent<tk2dSprite>().SetSprite(AS_Define.ParseElement(defdef.element1,defdef.spCard));

		// Additive shift, applied once per layer instance because ExitButton destroys the layer.
		CharFull.transform.localPosition +=  new Vector3(0,height*0.5f,0);
		
		Resources.UnloadUnusedAssets();
		
		yield return new WaitForSeconds(0.4f);
		
		// The full-art load is requested before the icon load, so both proceed together.
		// Loader.Loaded is polled only after the icon has arrived.
		AS_AssetsBundleLoaderClass Loader = CharFull.transform.Find("CharFull").GetComponent<AS_AssetsBundleLoaderClass>();
		Loader.Reset();
		Loader.CharFull(CharData.ID,false);

		AssetsBundleObj aobj = AS_AssetsBundleManageClass.instance.LoadIcon(StuffID ,true );
		while(aobj.Loaded == false ){
			yield return null;
		}

		CharIcon.SetActive(true);
		MeshRenderer IconMesh = CharIcon.transform.Find("Icon").GetComponent<MeshRenderer>();
		IconMesh.renderer.material.shader = Shader.Find("Unlit/Transparent");
		IconMesh.renderer.material.mainTexture=aobj.texture;
		IconMesh.renderer.enabled = ( IconMesh.renderer.material.mainTexture != null );
		
		while(Loader.Loaded == false ){
			yield return null;
		}
		
		// The same texture goes to two quads: a glow copy under CharFullEff at 40% alpha and the
		// main art under CharFull/CharFull. Each quad is scaled to the texture's pixel size and
		// raised by half its height so its bottom sits on the parent origin. For a 600×900 texture
		// the scale is (600, 900, 1) and y is 450.
		MeshRenderer CharMesh = CharLayer.transform.Find("CharFull/CharFullEff/Char").GetComponent<MeshRenderer>();
		CharMesh.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
		CharMesh.renderer.material.mainTexture=Loader.texture;
		CharMesh.renderer.enabled = ( CharMesh.renderer.material.mainTexture != null );
		
		if(CharMesh.renderer.material.mainTexture != null ){
			CharMesh.transform.localPosition = new Vector3(0,Loader.texture.height*0.5f,0);
			CharMesh.transform.localScale = new Vector3(Loader.texture.width,Loader.texture.height,1);
		}
		
		CharMesh.renderer.material.color = new Color(1,1,1,0.4f);
		
		CharMesh = CharLayer.transform.Find("CharFull/CharFull/Char").GetComponent<MeshRenderer>();
		CharMesh.renderer.material.shader = Shader.Find("Unlit Texture Alpha Blended");
		CharMesh.renderer.material.mainTexture=Loader.texture;
		CharMesh.renderer.enabled = ( CharMesh.renderer.material.mainTexture != null );
		
		if(CharMesh.renderer.material.mainTexture != null ){
			CharMesh.transform.localPosition = new Vector3(0,Loader.texture.height*0.5f,0);
			CharMesh.transform.localScale = new Vector3(Loader.texture.width,Loader.texture.height,1);
		}
		
		Loader.Reset();
		
		AS_CharPosDefine data;
		// A per-character entry replaces the earlier height shift completely, with y offset by
		// -1100. For example, Pos.y 1300 gives y 200. Characters without an entry keep the shifted
		// position and scale.
		if( AS_CharacterFullPosTable.Instance.PosTable.TryGetValue(CharData.ID, out data) ){
			CharFull.transform.localPosition = new Vector3(data.Pos.x, data.Pos.y-1100, CharFull.transform.localPosition.z);
			CharFull.transform.localScale = data.Scale;
		}
	
		// From here CharMesh refers to the main art quad. Its texture height drives the icon move
		// and the effect placement below.
		UIEffectColor EffColor = CharMesh.GetComponent<UIEffectColor>();
		EffColor.StartAlpha(0.75f,0,1);
		
		// The wait covers the alpha effect's LifeTime plus 0.25 s.
		yield return new WaitForSeconds(EffColor.LifeTime+0.25f);
		
		tf = CharIcon.transform.Find("Gacha_Effect01_Prefab");
		if(tf==null){
			GameObject obj = Instantiate(GachaEffect01Prefab) as GameObject;
			obj.name = "Gacha_Effect01_Prefab";
			
			tf = CharIcon.transform.Find("Gacha_Effect");
			obj.transform.parent = tf.transform.parent;
			obj.transform.localPosition = tf.transform.localPosition;
			obj.transform.localScale = tf.transform.localScale;
			tf = obj.transform;
		}
		
		tf.gameObject.SetActive(false);
		
		tf.GetComponent<Animation>().Play("Gacha_D_EFF01");
		
		yield return null;
		tf.gameObject.SetActive(true);
		
		yield return new WaitForSeconds(0.75f);
		
		// The icon's parts are hidden after the burst, but CharIcon stays active so it can move.
		CharIcon.transform.Find("Element").gameObject.SetActive(false);
		CharIcon.transform.Find("Icon").gameObject.SetActive(false);
		CharIcon.transform.Find("BG").gameObject.SetActive(false);
		
		yield return new WaitForSeconds(1);
		
		UIFadeInOut fadeInOutCharIcon = CharIcon.GetComponent<UIFadeInOut>();
		Vector3	v = CharFull.transform.localPosition;
		// The icon moves from CharFull's y up by half the art height at speed 2000. With y 200 and
		// a 900-pixel texture it ends at 650. With no texture the target equals the start.
		fadeInOutCharIcon.MoveEffectV(v.y,v.y+(CharMesh.renderer.material.mainTexture != null ? CharMesh.renderer.material.mainTexture.height : 0)*0.5f,2000f);
		
		while(!fadeInOutCharIcon.IsMoveEnd()){
			yield return null;
		}
		
		CharIcon.SetActive(false);
		
		UIFadeInOut fadeInOutCharFull = CharFull.transform.Find("CharFull").GetComponent<UIFadeInOut>();
		
		
		fadeInOutCharFull.ScaleEffect(1f,1.1f,5f);
		
		yield return new WaitForSeconds(0.05f);
		
		GameObject CharFullEff = CharLayer.transform.Find("CharFull/CharFullEff").gameObject;
		
		CharFullEff.SetActive(true);
		UIFadeInOut fadeinoutEff = CharFullEff.GetComponent<UIFadeInOut>();
		fadeinoutEff.ScaleEffect(1f,1.3f,5.5f);
		
		tf = CharFull.transform.Find("Gacha_Effect01_Prefab");
		if(tf==null){
			GameObject obj = Instantiate(GachaEffect01Prefab) as GameObject;
			obj.name = "Gacha_Effect01_Prefab";
			
			tf = CharFull.transform.Find("Gacha_Effect");
			obj.transform.parent = tf.transform.parent;
			obj.transform.localPosition = tf.transform.localPosition;
			obj.transform.localScale = tf.transform.localScale;
			tf = obj.transform;
		}

		Vector3 vGacha = tf.localPosition;
		// The burst's x is the negated x of the inner CharFull node, and its y is 40% of the art
		// height (360 for 900 pixels). The hit effect below uses the same formula.
		vGacha.x = -CharMesh.transform.parent.localPosition.x;
		vGacha.y = (CharMesh.renderer.material.mainTexture != null ? CharMesh.renderer.material.mainTexture.height : 0)*0.4f;
		tf.localPosition = vGacha;
		
		tf.gameObject.SetActive(false);
		tf.GetComponent<Animation>().Play("Gacha_A_Eff01");
		
		yield return null;
		tf.gameObject.SetActive(true);
		
		yield return new WaitForSeconds(0.2f);
		
		GameObject hitEffect = CharFull.transform.Find("HitEffect").gameObject;
		Vector3 vhit = hitEffect.transform.localPosition;
		vhit.x = -CharMesh.transform.parent.localPosition.x;
		vhit.y = (CharMesh.renderer.material.mainTexture != null ? CharMesh.renderer.material.mainTexture.height : 0)*0.4f;
		hitEffect.transform.localPosition = vhit;
		
		hitEffect.SetActive(true);
		
		
		
		yield return new WaitForSeconds(1f);
		CharFullEff.SetActive(false);
		
		
		// The skill panels move down by half of height. The Confirm container is then placed 750
		// units below the old panel, so all three dialogs share that spot.
		OldSkillLayer.transform.localPosition += new Vector3(0,height*-0.5f,0);
		NewSkillLayer.transform.localPosition += new Vector3(0,height*-0.5f,0);
		
		CharEffectTnSkillLayer.transform.Find("Confirm").transform.localPosition = OldSkillLayer.transform.localPosition - new Vector3(0,750,0);
		
		OldSkillLayer.SetActive(true);
		// The old panel shows the character's current skill at its current level.
		LoadTerrainSkill(OldSkillLayer,CharData.terrainSkillID,CharData.terrainSkillLevel);
		
		UIFadeInOut fadeinout = OldSkillLayer.GetComponent<UIFadeInOut>();
		fadeinout.ScaleEffect(0.1f,false);
		
		while(!fadeinout.IsScaleEnd()){
			yield return null;
		}
		
		yield return new WaitForSeconds(0.5f);

		// This local is used, not the field of the same name. It is the rankingUp object that the
		// later branches position and show.
		GameObject Effect = CharEffectTnSkillLayer.transform.Find("rankingUp").gameObject;
		// The level-up banner plays only when the offered skill equals the current one and the
		// level can still rise. Level 3 plays it, level 5 skips it. The banner moves from y-50 to
		// y+50, and its eight T1..T8 texts fade in over 0.5 s and out over 0.7 s.
		if(CharData.terrainSkillID == newSkill && CharData.terrainSkillLevel+1 <= 5 ){
			Effect.SetActive(true);
			fadeinout = Levelup.GetComponent<UIFadeInOut>();
			v = OldSkillLayer.transform.localPosition;
			v.z = -15;
			Levelup.SetActive(true);
			fadeinout.MoveEffectV(v.y-50,v.y+50,1000f);
			
			v.y += 100;
			Effect.transform.localPosition = v;
			for(int i=1;i<=8;i++){
				UIEffectColor effc = Levelup.transform.Find("T"+i).GetComponent<UIEffectColor>();
				effc.ColorStart.a = 0;
				effc.ColorEnd.a = 1;
				effc.LifeTime = 0.5f;
				effc.ReStart();
			}
		
			yield return new WaitForSeconds(0.5f);

			for(int i=1;i<=8;i++){
				UIEffectColor effc = Levelup.transform.Find("T"+i).GetComponent<UIEffectColor>();
				effc.ColorStart.a = 1;
				effc.ColorEnd.a = 0;
				effc.LifeTime = 0.7f;
				effc.ReStart();
			}
			
			
			
			while(!fadeinout.IsMoveEnd()){
				yield return null;
			}
		}
		
		NewSkillLayer.SetActive(true);
		// A different skill starts at level 0. The same skill shows level+1 capped at 5, so 4
		// becomes 5 and 5 stays 5.
		int level = CharData.terrainSkillID != newSkill?0:CharData.terrainSkillLevel+1>5?5:CharData.terrainSkillLevel+1;
		
		LoadTerrainSkill(NewSkillLayer,newSkill,level);
		fadeinout = NewSkillLayer.GetComponent<UIFadeInOut>();
		// The new panel slides 375 units down at the default speed. The dialogs wait until the
		// slide ends.
		fadeinout.MoveEffectV(NewSkillLayer.transform.localPosition.y,NewSkillLayer.transform.localPosition.y-375,UIFadeInOut.DefSpeed);
		
		while(!fadeinout.IsMoveEnd()){
			yield return null;
		}
		
		// For the same skill, Confirm1 is shown; at level 5 the effect plays for 2 s first and the
		// text differs. For a different skill, Confirm is shown, from which UseNewSkillButton or
		// UseOldSkillButton continue.
		if(CharData.terrainSkillID == newSkill){

			if(CharData.terrainSkillLevel == 5){
				Effect.SetActive(true);
				
				v = NewSkillLayer.transform.localPosition;
				v.y -=50;
				v.z =-15;
				Effect.transform.localPosition = v;

				yield return new WaitForSeconds(2);
			}

			Confirm1.SetActive(true);
			Confirm1.GetComponent<UIFadeInOut>().ScaleEffect(0.1f,false);
			
			if(CharData.terrainSkillLevel == 5){
				Confirm1.transform.Find("Text").GetComponent<TextMesh>().text = 
				StringCommand.LimitMultiLine(ST.sys(419),18);
			}
			else{
				Confirm1.transform.Find("Text").GetComponent<TextMesh>().text = 
				StringCommand.LimitMultiLine(ST.sys(412),18);
			}

		}
		else{
			Effect.SetActive(true);
				
			v = NewSkillLayer.transform.localPosition;
			v.y -=50;
			v.z =-15;
			Effect.transform.localPosition = v;
			yield return new WaitForSeconds(2);
			
			Confirm.SetActive(true);
			Confirm.transform.Find("Text").GetComponent<TextMesh>().text = 
				StringCommand.LimitMultiLine(ST.sys(413),18);
				
			Confirm.GetComponent<UIFadeInOut>().ScaleEffect(0.1f,false);
		}
		
	}
	
	/// <summary>
	/// Fills a skill panel with its title, description and 3×3 grid. The level only affects the
	/// title suffix and the displayed value: 5 gives " Lv.Max", 1–4 give " Lv.n", and 0 gives no
	/// suffix.
	/// </summary>
	void	LoadTerrainSkill(GameObject go ,int TnSkill , int level ){
		
		string asLv = string.Empty;
		if(level==5){
			asLv = " Lv.Max";
		}
		else if( level>0 ){
			asLv = " Lv."+level;
		}
		
		go.transform.Find("AreaName").GetComponent<TextMesh>().text = 
			ST.s(TnSkill + 800000)+asLv;
		
		// The shown value is displayValue plus level, so 10 at level 3 displays 13, coloured green
		// whenever level is above 0. The description text is blank for skill 0.
		float value = ((AS_SupportDefine)AS_SkillTable.Instance.GetSkillDefine(TnSkill)).displayValue + level;
		string SkillDesc = value.ToString();
		if(level>0){
			SkillDesc = "<color=#00F000FF>"+SkillDesc+"</color>";
		}
			
		SkillDesc =string.Format(ST.s(TnSkill + 900000), SkillDesc);
		go.transform.Find("AreaDes").GetComponent<TextMesh>().text = TnSkill!=0 ?		
				StringCommand.LimitMultiLine(SkillDesc,12) : string.Empty;
		
		
		// Grid cells use index (col-1)*3 + (row-1). A row condition r marks r-1, r+2 and r+5, so
		// row 2 marks 1, 4 and 7. A column c marks (c-1)*3 through +2, so column 3 marks 6, 7 and
		// 8. A position p marks p-1. Row and column must be 1–3 and position 1–9, or the index
		// falls outside the array. Condition types not tested here are ignored.
		bool[]	targets = new bool[9];	
		
		bool[]	sources = new bool[9];	
		
		AS_SkillDefine def = AS_SkillTable.Instance.GetSkillDefine(TnSkill);
		
		foreach(AS_SkillCondition cond in def.sourceCondition){
			
			if(typeof(AS_RowCondition) == cond.GetType() ){
				int row = ((AS_RowCondition)cond).row-1;
				sources[row] = sources[row+3] = sources[row+6] = true;
				continue;
			}
			
			if(typeof(AS_ColCondition) == cond.GetType() ){
				int col = (((AS_ColCondition)cond).col-1)*3;
				sources[col]=sources[col+1]=sources[col+2] = true;
				continue;
			}
			
			if(typeof(AS_PosCondition) == cond.GetType() ){
				sources[((AS_PosCondition)cond).pos-1] = true;
				continue;
			}
		}
		
		
		targets = new bool[9];
		foreach(AS_SkillCondition cond in def.targetCondition){
			
			if(typeof(AS_RowCondition) == cond.GetType() ){
				int row = ((AS_RowCondition)cond).row-1;
				targets[row] = targets[row+3] = targets[row+6] = true;
				continue;
			}
		
			
			if(typeof(AS_ColCondition) == cond.GetType() ){
				int col = (((AS_ColCondition)cond).col-1)*3;
				targets[col]=targets[col+1]=targets[col+2] = true;
				continue;
			}
			
			if(typeof(AS_PosCondition) == cond.GetType() ){
				targets[((AS_PosCondition)cond).pos-1] = true;
				continue;
			}
			
			// HP and unit-type target conditions do not name cells, so they mark all nine.
			if(
				typeof(AS_HPUnderCondition) == cond.GetType() ||
				typeof(AS_HPOverCondition) == cond.GetType() ||
				typeof(AS_UnitTypeCondition) == cond.GetType()
			){
				for(int i=0;i<targets.Length;i++){
					targets[i] = true;
				}
				continue;
			}
		}
		
		Transform TF3x3 = go.transform.Find("Slot3x3");
		
		// Only target cells show a slot. Jewels mark source cells, or the target cells when the
		// skill has no source conditions.
		for(int i=0;i<targets.Length;i++){
			tk2dSprite sprite = TF3x3.Find("Slot"+i).GetComponent<tk2dSprite>();
			sprite.gameObject.SetActive(targets[i] );
			sprite.SetSprite("SkillGrid_Blue");
			
			TF3x3.Find("jewel"+i).gameObject.SetActive( 
				def.sourceCondition.Count==0?targets[i]:sources[i] 
			);
		}
	}

	
	
	/// <summary>
	/// Destroy takes effect at the end of the frame, so CallBack is still readable after DestroyUI.
	/// Because instance is already null when it runs, a callback that calls ShowTerrainSkill builds
	/// a new layer.
	/// </summary>
	void	ExitButton(){
		CharEffectTnSkillLayer.SetActive(false);
		
		if(TopBarLayer!=null){
			TopBarLayer.gameObject.SetActive(true);
		}
		
		if(MainButtonBar!=null){
			MainButtonBar.gameObject.SetActive(true);
		}
		
		DestroyUI();
		
		if(CallBack!=null){
			CallBack();
		}
		
	}
	/// <summary>
	/// Used from Confirm1. A TimeStamp of 0 exits without a request. Otherwise a new sequence
	/// number is taken before sending.
	/// </summary>
	void	SkillLevelUpButton(){
		if(TimeStamp==0){
			ExitButton();
			return;
		}
		
		UseNewSkill = true;
		AS_Client.NewSeqNo();
		ClientTerrainSkill();
	}
	
	/// <summary>
	/// Swaps Confirm for Confirm2 and records the choice. Nothing is sent until ConfirmButton.
	/// </summary>
	void	UseNewSkillButton(){
		UseNewSkill = true;
		Confirm.SetActive(false);
		
		Confirm2.SetActive(true);
		Confirm2.GetComponent<UIFadeInOut>().ScaleEffect(0.1f,false);
		
		Confirm2.transform.Find("Text").GetComponent<TextMesh>().text =
			StringCommand.LimitMultiLine(ST.sys(414),18);
		Confirm2.transform.Find("Text2").GetComponent<TextMesh>().text =
			StringCommand.LimitMultiLine(ST.sys(415),18);
	}
	
	void	UseOldSkillButton(){
		UseNewSkill = false;
		Confirm.SetActive(false);
		
		Confirm2.SetActive(true);
		Confirm2.GetComponent<UIFadeInOut>().ScaleEffect(0.1f,false);
		
		Confirm2.transform.Find("Text").GetComponent<TextMesh>().text =
			StringCommand.LimitMultiLine(ST.sys(416),18);
		
		Confirm2.transform.Find("Text2").GetComponent<TextMesh>().text =
			string.Empty;
	}
	
	/// <summary>
	/// Returns from Confirm2 to Confirm without clearing UseNewSkill. The next Use*Button call sets
	/// it again.
	/// </summary>
	void	CancelButton(){
		Confirm.SetActive(true);
		Confirm.GetComponent<UIFadeInOut>().ScaleEffect(0.1f,false);
		
		Confirm2.SetActive(false);
	}
	
	/// <summary>
	/// Sends with the UseNewSkill value left by the last Use*Button call.
	/// </summary>
	void	ConfirmButton(){
		if(TimeStamp==0){
			ExitButton();
			return;
		}
		
		AS_Client.NewSeqNo();
		ClientTerrainSkill();
	}

	public	void	ClientTerrainSkill(){
		StartCoroutine(SendClientTerrainSkill());
	}
	
	/// <summary>
	/// The skill sent is NewSkillID or the current one, depending on UseNewSkill. skillOld is read
	/// before the request so that the reply handling can tell an upgrade from a replacement.
	/// </summary>
	IEnumerator SendClientTerrainSkill(){
		AS_ClientCharConfirmTerrain command = new AS_ClientCharConfirmTerrain();
		
		int skill = NewSkillID;
		int skillOld =0;
		AS_CharData CharData = AS_GlobalData.Instance.FindCharByUID(CharUID);
		if(CharData!=null){
			if(!UseNewSkill){
				skill = CharData.terrainSkillID;
			}
			skillOld = CharData.terrainSkillID;
		}
		else{
			AS_Log.Log("Error no find char UID "+CharUID);
		}
		
		
		
		AS_Log.Log("AS_ClientCharConfirmTerrain : "+ CharUID +" "+TimeStamp+" "+ skill);
		command.Execute(CharUID, TimeStamp, skill );
		
		// The reply is polled once per frame. On timeout, ReConnecting is given
		// ClientTerrainSkill, which restarts this whole coroutine and recomputes the skill,
		// without calling AS_Client.NewSeqNo.
		while(true){
			yield return null;
			
			if(command.IsTimeout()){
				AS_ConnectingMsgClass.ReConnecting(ClientTerrainSkill,null);
				yield break;
			}
			
			if(command.CheckReply()) break;
		}
		
		AS_ConnectingMsgClass.hide();
		
		if(command.ParseError()){
			AS_Log.Error("Parse Reply Fail");
			AS_ConnectingMsgClass.Show();
			AS_ConnectingMsgClass.ReConnecting(ClientTerrainSkill,null);
			yield break;
		}
		
		// On success, Confirm2 closes and a message is chosen. An upgrade shows 420 only if the
		// level read after the reply is below 5, and a replacement shows 417 or 418 by choice. The
		// layer exits after 1 s. On failure, the server prompt is shown and the layer stays open.
		if(command.result){
			Confirm2.SetActive(false);
			CharData = AS_GlobalData.Instance.FindCharByUID(CharUID);
			if(CharData!=null){
				if(skillOld == NewSkillID){
					if(CharData.terrainSkillLevel < 5){
						AS_MessageClass.ShowSys(420);
					}
				}
				else{
					AS_MessageClass.ShowSys(UseNewSkill?417:418);
				}
			}
			
			yield return new WaitForSeconds(1);
			
			ExitButton();
		}
		else{
			AS_MessageDialogClass.Show(command.promptMsg, null, null, true);
			AS_Log.Error("Fail");
		}
	}
	
}
