/*
 * Shows one battle character as a slot button and turns touch gestures on that button into battle
 * commands. Init binds the button to AS_BattleMainClass and the character, and Update reads that
 * character every frame, so Init must run before the first Update. SetHP and SetSP set target
 * ratios, text and flags, and Update then animates those targets along with the shake, terrain,
 * charge, SP-flash and SP-pop effects on timers. A touch runs TouchDown, then TouchMove, then
 * TouchUp. A long hold picks the button up so it can be dropped on another slot. A quick release
 * instead fires a skill when swiped up, a charge when swiped down, or a normal attack.
 */
using System;
using System.Collections;
using Holoville.HOTween;
using UnityEngine;

public class AS_BattleButtonClass : MonoBehaviour
{
	/// <summary>
	/// Seconds the HP bar takes to slide from its previous ratio to its new one when there is no
	/// barrier.
	/// </summary>
	private const float HP_UPDATE_TOTAL_TIME = 0.5f;
	/// <summary>
	/// Width of the HP bar at scale 1; Update uses it to place the barrier segment just past the HP
	/// fill.
	/// </summary>
	private const float HP_BAR_SIZE = 292f;
	private const float BARRIER_BAR_X_OFFSET = 1f;

	public GameObject frameTopWhite;
	public GameObject charFace;

	/// <summary>
	/// Cached in Init; Shake, Update and Enable recolour it, so they rely on Init having run.
	/// </summary>
	private tk2dClippedSprite charFaceSprite;
	
	public GameObject hpBarColor;
	
	public GameObject hpBarColorBarrier;

	public tk2dBaseSprite barrierSprite;

	public tk2dTextMesh textHP;
	
	public tk2dTextMesh textSP;

	public tk2dSprite terrainEffect;
	public tk2dSprite terrainEffect2;
	public tk2dSprite deadIcon;
	public tk2dSprite chargeIcon;
	public tk2dSprite chargeEffect;
	public tk2dSprite flashEffect;
	public tk2dSprite dyingEffect;
	public tk2dSprite leaderIcon;
	public tk2dSprite itemArrow;
	public GameObject elementArrow;
	public GameObject chargeParticle;

	public tk2dSprite iconSP;

	Animator elementArrowAnimator;

	public tk2dSpriteCollectionData battleMainUISpriteCollection;

	Camera tk2dCamera;
	AS_BattleMainClass battleMain;
	AS_BattleCharacterClass battleChar;

	/// <summary>
	/// True from TouchDown until TouchUp, ClearSelected or a cancelled hold; TouchMove and TouchUp
	/// ignore input while it is false.
	/// </summary>
	bool isSelected = false;

	#region AS_BattleButtonClass/INFO

	public int slotID;
	public int charID;
	/// <summary>
	/// True while the button is being dragged toward another slot.
	/// </summary>
	bool isMoving = false;

	public bool actionEnabled = true;

	/// <summary>
	/// Rest position: the shake restores it and drop tweens return to it, so SetLocalPos or
	/// UpdateOriginalPos must follow any slot move.
	/// </summary>
	private Vector3 originalLocalPos = Vector3.zero;
	
	public AS_Element element1;
	/// <summary>
	/// Last SP values given to SetSP; the next call compares against them to detect a rise or the
	/// first fill.
	/// </summary>
	private int sp;
	
	private int maxSP;

	readonly float TOP_WHITE_TIME = 1.3f;
	/// <summary>
	/// Vertical swipe distance, measured from the touch-down point, that separates a skill swipe or
	/// a charge swipe from a tap.
	/// </summary>
	readonly int SKILL_INPUT_Y = 160;
	/// <summary>
	/// Stored squared (200 pixels) so TouchMove can compare it with sqrMagnitude and skip a square
	/// root.
	/// </summary>
	readonly int CHECK_MOVE_RANGE = 200 * 200;

	bool isShaking = false;
	float shakeTime = 0;

	/// <summary>
	/// Real time at TouchDown; TouchMove measures the hold time from it.
	/// </summary>
	float touchDownInterval = 0;

	/// <summary>
	/// Elapsed time of the HP slide; a value equal to HP_UPDATE_TOTAL_TIME means no slide is
	/// running.
	/// </summary>
	float targetHPUpdateTime = 0;

	readonly float MAX_SHAKE_TIME = 0.3f;
	readonly float MAX_TERRAIN_EFFECT_TIME = 1.5f;
	readonly float WAIT_SHOW_CHARGE_PARTICLE_TIME = 0.5f;
	readonly float SHOW_LOADING_WAIT_TIME = 0.3f;
	readonly float OVER_EFFECT_Z = -25f;
	
	/// <summary>
	/// HP ratio at or below which the text turns red and the dying overlay pulses.
	/// </summary>
	readonly float DYING_HP = 0.3f;

	/// <summary>
	/// The two ends of the HP slide; SetHP moves the old target into targetHPLastRatio before
	/// setting a new one.
	/// </summary>
	float targetHPLastRatio = 1.0f;
	float targetHPNextRatio = 1.0f;
	float targetBarrierRatio = 0;
	
	/// <summary>
	/// Both timers start at MAX_TERRAIN_EFFECT_TIME in Start, which Update treats as finished.
	/// </summary>
	float terrainEffectUpdateTime = 0;
	float chargeEffectUpdateTime = 0;

	/// <summary>
	/// Time since the SP-full white frame appeared; the frame fades over TOP_WHITE_TIME.
	/// </summary>
	float spTopColorTime = 0;
	
	/// <summary>
	/// Update pulses the flash only while this is true; SetSP clears it whenever SP is not full.
	/// </summary>
	public bool showSPFull = false;
	
	/// <summary>
	/// True until the hold decision in TouchMove is made, so that decision is taken once per touch.
	/// </summary>
	bool checkMoving = true;

	private static Color enableColor = new Color(255f / 255.0f, 255f / 255.0f, 255f / 255.0f, 255f / 255.0f);
	/// <summary>
	/// Same white as enableColor but with alpha 102/255, about 40%, which dims buttons that cannot
	/// act.
	/// </summary>
	private static Color disableColor = new Color(255f / 255.0f, 255f / 255.0f, 255f / 255.0f, 102f / 255.0f);
	
	/// <summary>
	/// Captured in Awake so the SP pop effect scales relative to the prefab's sizes.
	/// </summary>
	Vector3 originalIconSPScale;
	Vector3 originalTextSPScale;
	
	bool showSPAddEffect = false;
	readonly float SHOW_SP_ADD_EFFECT_TIME = 0.2f;
	readonly float SP_ADD_EFFECT_SCALE_ADD = 0.5f;
	readonly float SP_ICON_ADD_EFFECT_SCALE_ADD = 1f;
	float curSPAddEffectTime;
	#endregion

	private tk2dSpriteCollectionData collectionData;

	/// <summary>
	/// Drag state: buttonLastPos and lastPos are the button and touch positions at TouchDown, and
	/// delta is the finger's offset from lastPos.
	/// </summary>
	Vector3 buttonLastPos = Vector3.zero;
	Vector3 delta = Vector3.zero;
	Vector3 lastPos = Vector3.zero;
	
	void OnDestroy()
	{
		collectionData = null;
	}
	
	#region AS_BattleButtonClass/INIT_HPSP

	/// <summary>
	/// Hides every overlay and caches the SP scales before Init or Start can show anything.
	/// </summary>
	void Awake()
	{
		deadIcon.gameObject.SetActive(false);
		chargeIcon.gameObject.SetActive(false);
		chargeEffect.gameObject.SetActive(false);
		flashEffect.gameObject.SetActive(false);
		dyingEffect.gameObject.SetActive(false);
		leaderIcon.gameObject.SetActive(false);
		itemArrow.gameObject.SetActive(false);
		elementArrow.SetActive(false);
		frameTopWhite.SetActive(false);
		
		elementArrowAnimator = elementArrow.GetComponent<Animator>();
		
		originalIconSPScale = iconSP.transform.localScale;
		originalTextSPScale = textSP.scale;
	}

	/// <summary>
	/// Finds the camera by object name, which TouchUp uses to get the ray for swipe direction. It
	/// starts both effect timers at their end with alpha 0, so nothing plays until
	/// ShowTerrainEffect or ShowChargeEffect restarts them.
	/// </summary>
	void Start()
	{
		GameObject tk2dCameraObject = GameObject.Find("tk2dCamera");
		if (tk2dCameraObject != null)
		{
			tk2dCamera = tk2dCameraObject.GetComponent<Camera>();
		}

		terrainEffect.color = terrainEffect2.color = new Color(255f / 255.0f, 255f / 255.0f, 255f / 255.0f, 0f / 255.0f);
		terrainEffectUpdateTime = MAX_TERRAIN_EFFECT_TIME;
		
		chargeEffect.color = new Color(255f / 255.0f, 255f / 255.0f, 255f / 255.0f, 0f / 255.0f);
		chargeEffectUpdateTime = MAX_TERRAIN_EFFECT_TIME;

		// 現在色
		barrierSprite.color = barrierColor1;
	}
	
	void Update()
	{
		#region AS_BattleButtonClass/HP/SP

		// With a barrier the bars are drawn straight from the character each frame with no slide.
		// Example: HP 60, MaxHP 100, barrier 20 gives barrierHP 80, which is raised to 100. The HP
		// fill scale is 0.6, the barrier scale is 0.2, and the colour, from HP/MaxHP 0.6, is
		// orange.
		if (battleChar.barrier > 0)
		{
			// The total is never below MaxHP, so a small barrier doesn't stretch the HP fill. If
			// HP plus barrier exceeds MaxHP, both segments shrink to fit in one bar.
			int barrierHP = battleChar.HP + battleChar.barrier;
			if (barrierHP < battleChar.MaxHP)
			{
				barrierHP = battleChar.MaxHP;
			}

			float hpScaleRatio = 0;
			if (barrierHP > 0)
			{
				hpScaleRatio = battleChar.HP / (float)barrierHP;
			}
			hpBarColor.transform.localScale = new Vector3(hpScaleRatio, 1, 1); // 1 = 100%

			float hpBarScale = 0;
			if (battleChar.MaxHP > 0)
			{
				hpBarScale = battleChar.HP / (float)battleChar.MaxHP;	
			}
			SetHPBarColor(hpBarScale);
			
			float barrierScaleRatio = 0;
			if (barrierHP > 0)
			{
				barrierScaleRatio = battleChar.barrier / (float)barrierHP;
			}
			hpBarColorBarrier.transform.localScale = new Vector3(barrierScaleRatio, 1, 1); // 1 = 100%

			// バリアバーサイズ(292 * barrierScaleRatio) / 2 + 1(HPとバリアの間の白線) + HPバーサイズ(292 * hpScaleRatio) / 2
			hpBarColorBarrier.transform.position = new Vector3(hpBarColor.transform.position.x + (HP_BAR_SIZE * hpScaleRatio) + BARRIER_BAR_X_OFFSET,
				hpBarColorBarrier.transform.position.y,
				hpBarColorBarrier.transform.position.z);
		}
		else if (targetHPUpdateTime < HP_UPDATE_TOTAL_TIME)
		{
			// Slides the bar over 0.5 s. Example: from 1.0 to 0.4, at 0.25 s the scale is 0.7.
			// Once the time passes the total it is clamped and last is set to next, so the branch
			// stops on the following frame.
			targetHPUpdateTime += Time.deltaTime;
			if (targetHPUpdateTime > HP_UPDATE_TOTAL_TIME)
			{
				targetHPUpdateTime = HP_UPDATE_TOTAL_TIME;
				targetHPLastRatio = targetHPNextRatio;
			}
			
			float hpScaleRatio = Mathf.Lerp(targetHPLastRatio, targetHPNextRatio, 
				targetHPUpdateTime / HP_UPDATE_TOTAL_TIME);
			hpBarColor.transform.localScale = new Vector3(hpScaleRatio, 1, 1);
			
			SetHPBarColor(hpScaleRatio);
			
			// Without a barrier the barrier segment is collapsed to zero width.
			hpBarColorBarrier.transform.localScale = new Vector3(0, 1, 1);
		}
		// SetHP decides whether the dying overlay is shown; this only refreshes its pulsing alpha
		// each frame.
		float hpRatio = battleChar.HP / (float)battleChar.MaxHP;
		if (hpRatio <= DYING_HP)
		{
			dyingEffect.color = new Color(255f / 255.0f, 255f / 255.0f, 255f / 255.0f, battleMain.GetDyingColorFactor());
		}

		#endregion

		#region AS_BattleButtonClass/SHAKE

		// For 0.3 s the button jumps by up to ±35 units on each axis every frame. When the shake
		// ends it returns to its rest position and the face colour again reflects actionEnabled.
		if (isShaking)
		{
			shakeTime += Time.deltaTime;
			if (shakeTime > MAX_SHAKE_TIME)
			{
				isShaking = false;
				gameObject.transform.localPosition = originalLocalPos;
				if (actionEnabled)
				{
					charFaceSprite.color = enableColor;
				}
				else
				{
					charFaceSprite.color = disableColor;
				}
			}
			else
			{
				float randomX = UnityEngine.Random.Range(-35f, 35f);
				float randomY = UnityEngine.Random.Range(-35f, 35f);
				gameObject.transform.localPosition = originalLocalPos + new Vector3(randomX, randomY, 0);
			}
		}

		#endregion

		#region AS_BattleButtonClass/EFFECT

		// The terrain popup rises 40 units per second. Its alpha follows sin(π·t/1.5), so it fades
		// in, peaks at 0.75 s and is back to 0 at 1.5 s, when it is hidden.
		if (terrainEffectUpdateTime < MAX_TERRAIN_EFFECT_TIME && terrainEffect != null)
		{
			terrainEffectUpdateTime += Time.deltaTime;
			if (terrainEffectUpdateTime >= MAX_TERRAIN_EFFECT_TIME)
			{
				terrainEffectUpdateTime = MAX_TERRAIN_EFFECT_TIME;
				terrainEffect.gameObject.SetActive(false);
			}

			terrainEffect.gameObject.transform.localPosition += new Vector3(0, Time.deltaTime * 40f, 0);
			
			terrainEffect.color = terrainEffect2.color = new Color(255f / 255.0f, 255f / 255.0f, 255f / 255.0f,
				Mathf.Sin(terrainEffectUpdateTime * Mathf.PI / MAX_TERRAIN_EFFECT_TIME));

		}

		if (chargeEffectUpdateTime < MAX_TERRAIN_EFFECT_TIME && chargeEffect != null)
		{
			chargeEffectUpdateTime += Time.deltaTime;
			// At 0.5 s into the charge effect the icon, particles and sound start. Checking
			// activeSelf makes that happen once per effect.
			if (chargeEffectUpdateTime >= WAIT_SHOW_CHARGE_PARTICLE_TIME && chargeIcon.gameObject.activeSelf == false)
			{
				chargeIcon.gameObject.SetActive(true);
				chargeParticle.GetComponent<ParticleSystem>().Play();

				battleMain.PlaySound("se_guard01");
			}
			
			if (chargeEffectUpdateTime >= MAX_TERRAIN_EFFECT_TIME)
			{
				chargeEffectUpdateTime = MAX_TERRAIN_EFFECT_TIME;
				chargeEffect.gameObject.SetActive(false);
			}

			chargeEffect.gameObject.transform.localPosition += new Vector3(0, Time.deltaTime * 40f, 0);

			Color alpha = new Color(255f / 255.0f, 255f / 255.0f, 255f / 255.0f,
				Mathf.Sin(chargeEffectUpdateTime * Mathf.PI / MAX_TERRAIN_EFFECT_TIME));
			
			chargeEffect.color = alpha;
		}

		// The SP-ready flash uses the shared pulse from battleMain at 70% strength, and goes to
		// zero while the button cannot act.
		if (battleChar.charDefine.skill != 0 && battleChar.charDefine.SP > 0 && showSPFull)
		{
			float factor = battleMain.GetSPColorFactor();
			if (!actionEnabled)
			{
				factor = 0f;
			}
			
			flashEffect.color = new Color(255f / 255.0f, 255f / 255.0f, 255f / 255.0f, factor * 0.7f);

			if (frameTopWhite.activeSelf)
			{
				spTopColorTime += Time.deltaTime;
				if (spTopColorTime > TOP_WHITE_TIME)
				{
					spTopColorTime = TOP_WHITE_TIME;
					frameTopWhite.SetActive(false);
				}
				
				// The white frame's alpha falls linearly from 1 to 0 over 1.3 s, and the frame is
				// then hidden. The fade only runs while this SP-ready block is active.
				float a = 1f - spTopColorTime / TOP_WHITE_TIME;
				frameTopWhite.GetComponent<tk2dBaseSprite>().color = new Color(1f, 1f, 1f, a);
			}

		}

		if (itemArrow.gameObject.activeSelf)
		{
			// The item arrow bobs up from y 77 by GetDyingColorFactor times 15, reusing the dying
			// pulse.
			const float ORG_Y = 77f;
			const float Y_ADD = 15f;
			float orgX = itemArrow.gameObject.transform.localPosition.x;
			float orgZ = itemArrow.gameObject.transform.localPosition.z;
			float orgY = ORG_Y + battleMain.GetDyingColorFactor() * Y_ADD;
			itemArrow.gameObject.transform.localPosition = new Vector3(orgX, orgY, orgZ);
		}
		
		if (chargeIcon.gameObject.activeSelf)
		{
			// The charge icon's alpha stays at 0.5 or more and pulses with the SP factor.
			chargeIcon.GetComponent<tk2dBaseSprite>().color 
				= new Color(255f / 255.0f, 255f / 255.0f, 255f / 255.0f, battleMain.GetSPColorFactor() * 0.5f + 0.5f);
		}
		
		if (showSPAddEffect)
		{
			curSPAddEffectTime += Time.deltaTime;
			if (curSPAddEffectTime >= SHOW_SP_ADD_EFFECT_TIME)
			{
				curSPAddEffectTime = SHOW_SP_ADD_EFFECT_TIME;
				showSPAddEffect = false;
			}
			
			// The pop follows a half sine over 0.2 s. At 0.1 s the SP icon reaches twice its size
			// and the SP text 1.5 times its height, and both are back to their cached scales at
			// the end.
			float addEffectFactor = Mathf.Sin(Mathf.PI * curSPAddEffectTime / SHOW_SP_ADD_EFFECT_TIME);
			
			iconSP.transform.localScale = originalIconSPScale 
				* (1.0f + SP_ICON_ADD_EFFECT_SCALE_ADD * addEffectFactor);
			
			textSP.scale = new Vector3(originalTextSPScale.x, 
				originalTextSPScale.y * (1.0f + SP_ADD_EFFECT_SCALE_ADD * addEffectFactor), 
				originalTextSPScale.z);
		}

		#endregion
	}

	/// <summary>
	/// The HP bar colours: green only at exactly full, yellow above 60%, orange above DYING_HP, red
	/// otherwise.
	/// </summary>
	private static Color green = new Color(130f / 255.0f, 242f / 255.0f, 105f / 255.0f, 255f / 255.0f);
	private static Color yellow = new Color(255f / 255.0f, 227f / 255.0f, 41f / 255.0f, 255f / 255.0f);
	private static Color orange = new Color(255f / 255.0f, 150f / 255.0f, 41f / 255.0f, 255f / 255.0f);
	private static Color red = new Color(228f / 255.0f, 44f / 255.0f, 24f / 255.0f, 255f / 255.0f);
	/// <summary>
	/// Barrier segment colour, applied once in Start.
	/// </summary>
	private static Color barrierColor1 = new Color(65f / 255.0f, 160f / 255.0f, 255f / 255.0f, 255f / 255.0f);

	#endregion

	#region TOUCH_MOVE

	/// <summary>
	/// Starts a possible drag or tap by recording the touch, the button position and the time.
	/// Disabled buttons ignore it.
	/// </summary>
	public void TouchDown(Vector3 touchPos)
	{
		if (!actionEnabled)
		{
			return;
		}

		isSelected = true;
		isMoving = false;
		lastPos = touchPos;
		buttonLastPos = transform.position;
		touchDownInterval = Time.realtimeSinceStartup;

		transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		checkMoving = true;
	}

	/// <summary>
	/// Before the hold decision, a loading gauge appears after 0.3 s. Example: with
	/// CharMoveSlotTime 1.0, at 0.65 s the progress is 0.35/0.7 = 0.5. Once CharMoveSlotTime has
	/// passed, a finger still within 200 pixels picks the button up; otherwise the selection is
	/// cancelled.
	/// </summary>
	public void TouchMove(Vector3 touchPos)
	{
		if (!actionEnabled)
			return;

		if (!isSelected)
			return;

		if (battleMain.isCutIn)
			return;

		if (isMoving)
		{
			delta = touchPos - lastPos;
			// Moves the button by the finger's offset from the touch-down point, keeping the -100
			// z offset applied at pickup.
			transform.position = new Vector3(buttonLastPos.x + delta.x, buttonLastPos.y + delta.y, buttonLastPos.z - 100);
		}
		else if (checkMoving)
		{
			float passTime = Time.realtimeSinceStartup - touchDownInterval;
			if (passTime > AS_GlobalData.Instance.CharMoveSlotTime)
			{
				if ((touchPos - lastPos).sqrMagnitude < CHECK_MOVE_RANGE)
				{
					battleMain.PlaySound("se_pickup");
					
					isMoving = true;
					transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
					transform.position += new Vector3(0, 0, -100);

					battleMain.HideActionHint();
					battleMain.SetSkillHint(battleChar);
				}
				else
				{
					isSelected = false;
					transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
					
					battleMain.ClearSelectedButton();
				}
				checkMoving = false;
			}
			else
			{
				if (passTime > SHOW_LOADING_WAIT_TIME)
				{
					float loadDelta = AS_GlobalData.Instance.CharMoveSlotTime - SHOW_LOADING_WAIT_TIME;

					battleMain.actionHint.GetComponent<AS_ActionHint>().SetLoading((passTime - SHOW_LOADING_WAIT_TIME) / loadDelta);
				}
	
			}
		}
	}

	/// <summary>
	/// Ends a touch. After a drag the button is dropped: it tweens back if the nearest slot is its
	/// own or ChangeCharPos returns false. After a tap, and only during BATTLE_FIGHTING, a swipe up
	/// of more than SKILL_INPUT_Y fires the skill if SP is full or skill debugging is on. A swipe
	/// down of that size charges, and anything shorter is a normal attack.
	/// </summary>
	public void TouchUp(Vector3 touchPos)
	{
		if (!actionEnabled)
			return;

		if (!isSelected)
			return;

		isSelected = false;
		transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

		if (isMoving)
		{
			battleMain.PlaySound("se_dropdown");
			
			isMoving = false;
			battleMain.skillHint.GetComponent<UIFadeInOut>().ScaleHideEffect(false);

			int slotIDResult = battleMain.FindCloestButtonSlot(gameObject.transform.localPosition);

			if (slotID == slotIDResult)
			{
				HOTween.To(gameObject.transform, 0.2f, new TweenParms()
					.Prop("localPosition", originalLocalPos)
					.Ease(EaseType.EaseOutSine));
			}
			else if (!battleMain.ChangeCharPos(slotID, slotIDResult))
			{
				// if position change failed, rollback here
				HOTween.To(gameObject.transform, 0.2f, new TweenParms()
					.Prop("localPosition", originalLocalPos)
					.Ease(EaseType.EaseOutSine));
			}
		}
		else
		{
			if (battleMain == null || battleMain.battleState != AS_BattleState.BATTLE_FIGHTING)
			{
				return;
			}
			
			GameObject enemyObject = battleMain.GetValidEnemyObject();
			Ray ray = tk2dCamera.ScreenPointToRay(Input.mousePosition);

			if (ray.origin.y - lastPos.y > SKILL_INPUT_Y)
			{
				if (AS_GlobalData.Instance.isDebugSkill ||
				    (battleChar.charDefine.skill != 0 && battleChar.charDefine.SP > 0 && IsSPFull()))
				{
					chargeIcon.gameObject.SetActive(false);
					battleChar.ClearSP();

					// Skill ID is 1 unless the action table has an entry for this character under
					// action type 2, in which case it is 2.
					int skillID = 1;
					AS_ActionDefine actionDefine = null;
					int key = AS_ActionTable.Instance.GetKey(charID, 2 /* Skill action type*/);
					if (AS_ActionTable.Instance.actionMap.TryGetValue(key, out actionDefine))
					{
						skillID = 2;
					}

					if (enemyObject != null)
					{
						battleMain.CharCutInAttack(charID, element1, slotID, skillID, enemyObject);
					}

					// In skill-debug mode the button stays usable after acting.
					if (!AS_GlobalData.Instance.isDebugSkill)
					{
						Enable(false);
					}
				}
			}
			else 
			{
				if (battleMain.isCutIn)
					return; 

				// A tap or a downward swipe hides any charge icon before acting, whichever branch
				// follows.
				chargeIcon.gameObject.SetActive(false);

				if (lastPos.y - ray.origin.y > SKILL_INPUT_Y)
				{
					battleChar.Charge();
					ShowChargeEffect();
				}
				else
				{
					int skillID = 1;
					if (enemyObject != null)
					{
						battleMain.CharAttack(slotID, skillID, enemyObject);
					}
				}

				if (!AS_GlobalData.Instance.isDebugSkill)
				{
					Enable(false);
				}
			}
		}
	}

	/// <summary>
	/// Same as the tap attack in TouchUp, without the cut-in or battle-state checks.
	/// </summary>
	public void NormalActtack()
	{
		chargeIcon.gameObject.SetActive(false);

		int skillID = 1;
		GameObject enemyObject = battleMain.GetValidEnemyObject();
		if (enemyObject != null)
		{
			battleMain.CharAttack(slotID, skillID, enemyObject);
		}

		if (!AS_GlobalData.Instance.isDebugSkill)
		{
			Enable(false);
		}
	}
	#endregion

	#region INIT

	/// <summary>
	/// Binds the button and draws the HP bar at once. The face stays hidden until StartLoadFace
	/// finishes.
	/// </summary>
	public void Init(AS_BattleMainClass _battleMain, GameObject charObject, int _slot, int _charID, AS_Element _element1)
	{
		battleMain = _battleMain;
		battleChar = charObject.GetComponent<AS_BattleCharacterClass>();

		slotID = _slot;
		charID = _charID;
		element1 = _element1;
		
		charFaceSprite = charFace.GetComponent<tk2dClippedSprite>();
		charFace.renderer.enabled = false;

		float hpScaleRatio = 0;
		if (battleChar.MaxHP > 0)
		{
			hpScaleRatio = battleChar.HP / (float)battleChar.MaxHP;
		}
		hpBarColor.transform.localScale = new Vector3(hpScaleRatio, 1, 1);
		SetHPBarColor(hpScaleRatio);

		// The slide is marked finished so Update leaves the bar as drawn. Both ends are then set
		// to 0, so the first SetHP slides the bar up from empty.
		targetHPUpdateTime = HP_UPDATE_TOTAL_TIME;
		targetHPLastRatio = hpScaleRatio;
		targetHPNextRatio = hpScaleRatio;

		targetHPLastRatio = 0;
		targetHPNextRatio = 0;

		// HP text is squeezed to 85% width when MaxHP has five or more digits.
		if (battleChar.MaxHP >= 10000)
		{
			textHP.scale = new Vector3(0.85f, 1.0f, 1.0f);
		}
		else
		{
			textHP.scale = new Vector3(1, 1, 1);
		}

		float barrierFactor = 0;
		hpBarColorBarrier.transform.localScale = new Vector3(barrierFactor, 1, 1);
	}
	#endregion

	#region CHAR_FACE_LOADING
	public bool faceLoaded = false;

	/// <summary>
	/// faceLoaded stays false until the coroutine has loaded and set the face sprite.
	/// </summary>
	public void StartLoadFace(int charID)
	{
		faceLoaded = false;
		StartCoroutine(LoadCuteIn(charID));
	}

	/// <summary>
	/// Polls the loader once per frame until it reports Loaded. The sprite name pads the id to four
	/// digits, e.g. 7 becomes Cut-in_Monster0007.
	/// </summary>
	IEnumerator LoadCuteIn(int id)
	{
		TextureLoaderClass Loader = charFace.GetComponent<TextureLoaderClass>();
		Loader.Reset();
		Loader.CharCutin(id);
		do
		{
			yield return null;
		} while (!Loader.Loaded);
		
		charFace.renderer.enabled = true;

		if (Loader.Collection != null)
		{
			charFaceSprite.SetSprite(Loader.Collection, string.Format("Cut-in_Monster{0:D4}", id));
		}
		
		Loader.Reset();
		faceLoaded = true;
	}
	#endregion

	public void Show(bool isShow)
	{
		if (charFace)
		{
			charFace.renderer.enabled = isShow;
		}	
	}
	#region ACTION_ENABLE

	/// <summary>
	/// Moves the button and makes that spot its rest position.
	/// </summary>
	public void SetLocalPos(Vector3 pos)
	{
		transform.localPosition = pos;
		originalLocalPos = pos;
	}

	public void UpdateOriginalPos()
	{
		originalLocalPos = transform.localPosition;
	}

	/// <summary>
	/// Recolours the face only when the state changes, but always hides the item arrow.
	/// </summary>
	public void Enable(bool val)
	{
		if (actionEnabled != val)
		{
			if (val)
			{
				charFaceSprite.color = enableColor;
			}
			else
			{
				charFaceSprite.color = disableColor;
			}
		}
		
		actionEnabled = val;
		
		SetItemArrow(false);
	}

	public bool CanAction()
	{
		return actionEnabled && battleChar.CanInputAction();
	}

	/// <summary>
	/// Enabled buttons and dead ones (HP 0 or less) accept a dropped button.
	/// </summary>
	public bool CanBeMoveTarget()
	{
		return actionEnabled || battleChar.HP <= 0;
	}
	#endregion

	public void UpdateHPSP()
	{
		SetHP(battleChar.HP, battleChar.MaxHP, battleChar.barrier);
		SetSP(battleChar.SP, battleChar.MaxSP);
	}

	#region REAL_UPDATE_HPSP

	/// <summary>
	/// Starts a new slide from the previous target to the new ratio. With a barrier, the ratio is
	/// taken against the larger of HP plus barrier and MaxHP, and that ratio also drives the dying
	/// and dead states. Example: HP 25, MaxHP 100, no barrier gives 0.25, so the text is red and
	/// the dying overlay shows.
	/// </summary>
	public void SetHP(int HP, int MaxHP, int barrier)
	{
		targetHPUpdateTime = 0;
		targetHPLastRatio = targetHPNextRatio;
		if (MaxHP > 0)
		{
			targetHPNextRatio = HP / (float)MaxHP;
		}
		else
		{
			targetHPNextRatio = 0;
		}

		targetBarrierRatio = 0;
		if (barrier > 0)
		{
			int barrierHP = HP + barrier;
			if (barrierHP < MaxHP)
			{
				barrierHP = MaxHP;
			}

			if (barrierHP > 0)
			{
				targetHPNextRatio = HP / (float)barrierHP;
				targetBarrierRatio = barrier / (float)barrierHP;
			}
		}
		
		textHP.text = string.Empty + HP + "/" + MaxHP;
		
		if (targetHPNextRatio > DYING_HP)
		{
			textHP.color = new Color(1, 1, 1);
			dyingEffect.gameObject.SetActive(false);
		}
		else
		{
			textHP.color = new Color(1, 0, 0);
			dyingEffect.gameObject.SetActive(true);
		}
		
		// At 0 the dead or down icon is chosen by downType, and the other overlays are hidden.
		if (targetHPNextRatio <= 0) // dead
		{
			deadIcon.gameObject.SetActive(true);

			if (battleChar.charDefine.downType == 0)
			{
				deadIcon.SetSprite(battleMainUISpriteCollection, "icon_Dead");
			}
			else
			{
				deadIcon.SetSprite(battleMainUISpriteCollection, "icon_Down");
			}
			
			dyingEffect.gameObject.SetActive(false);
			flashEffect.gameObject.SetActive(false);
			chargeIcon.gameObject.SetActive(false);
			elementArrow.SetActive(false);
		}
		else
		{
			deadIcon.gameObject.SetActive(false);
		}
		
		textHP.Commit();
	}

	/// <summary>
	/// isSPIncess starts the pop effect. originalSPFull lets the white frame appear only when SP
	/// becomes full, not on repeated full updates.
	/// </summary>
	public void SetSP(int _SP, int _MaxSP)
	{
		bool originalSPFull = sp >= maxSP;
		bool isSPIncess = _SP > sp;

		sp = _SP;
		maxSP = _MaxSP;

		textSP.text = string.Empty + sp + "/" + maxSP;
		textSP.color = new Color(1, 1, 1);
		textSP.Commit();
		
		if (IsSPFull())
		{
			textSP.color = new Color(0, 1, 1);
			textSP.Commit();

			// The flash becomes active at alpha 0, and Update then pulses its alpha.
			flashEffect.color = new Color(1, 1, 1, 0);
			flashEffect.gameObject.SetActive(true);
            
			if (originalSPFull == false)
			{
				spTopColorTime = 0;
                frameTopWhite.SetActive(true);
			}
		}
		else
		{
			textSP.color = new Color(1, 1, 1);
			textSP.Commit();
			
			flashEffect.gameObject.SetActive(false);
			
			frameTopWhite.SetActive(false);
			
			showSPFull = false;
		}
		
		if (isSPIncess)
		{
			showSPAddEffect = true;
			curSPAddEffectTime = 0f;
		}
	}
	#endregion

	#region EFFECT_SHAKE

	/// <summary>
	/// Restarts a 0.3 s shake. The face shows the enabled colour until the shake ends.
	/// </summary>
	public void Shake()
	{
		isShaking = true;
		shakeTime = 0;
		charFaceSprite.color = enableColor;
	}

	/// <summary>
	/// Chooses the popup sprite by exact runtime type, so subclasses of these modifiers match none
	/// of the three. An unlisted type keeps the previous sprite. The popup restarts at (-80, -40)
	/// in front of the button.
	/// </summary>
	public void ShowTerrainEffect(AS_Modifier modifier)
	{
		if (terrainEffect == null)
		{
			return;
		}
		
		if (modifier == null)
		{
			AS_Log.Error("ERROR: ShowTerrainEffect:  terrain modifier is null");
			return;
		}

		if (modifier.GetType() == typeof(AS_AttackUpModifier))
		{
			terrainEffect.SetSprite("ATKup");
		}
		else if (modifier.GetType() == typeof(AS_DefenceUpModifier))
		{
			terrainEffect.SetSprite("DEFup");
		}
		else if (modifier.GetType() == typeof(AS_HealUpModifier))
		{
			terrainEffect.SetSprite("HEAup");
		}
		
		terrainEffect.gameObject.SetActive(true);
		terrainEffect.gameObject.transform.localPosition = new Vector3(-80, -40, OVER_EFFECT_Z);

		terrainEffectUpdateTime = 0;	
	}

	/// <summary>
	/// Restarts the rising charge popup. Update shows the charge icon 0.5 s later.
	/// </summary>
	public void ShowChargeEffect()
	{

		if (chargeEffect == null)
		{
			return;
		}
		
		chargeEffect.gameObject.SetActive(true);
		chargeEffect.gameObject.transform.localPosition = new Vector3(0, -40, OVER_EFFECT_Z);

		chargeEffectUpdateTime = 0;
	}

	public void ShowChargeIcon()
	{
		chargeIcon.gameObject.SetActive(true);
	}
	#endregion

	/// <summary>
	/// A maxSP of 0 never counts as full.
	/// </summary>
	public bool IsSPFull()
	{
		return sp >= maxSP && maxSP != 0;
	}
	#region CLEAR_SELECTED

	/// <summary>
	/// Cancels a touch from outside the button. A dragged button tweens back to its rest position.
	/// </summary>
	public void ClearSelected()
	{
		isSelected = false;
		transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

		if (isMoving)
		{
			isMoving = false;
			HOTween.To(gameObject.transform, 0.2f, new TweenParms()
				.Prop("localPosition", originalLocalPos)
				.Ease(EaseType.EaseOutSine));
		}
	}
	#endregion

	#region hpbarColor
	void SetHPBarColor(float hpBarScale)
	{
		tk2dBaseSprite hpSprite = hpBarColor.GetComponent<tk2dBaseSprite>();
		
		if (hpBarScale == 1) // 満タンの時
		{
			hpSprite.color = green;	
		}
		else if (hpBarScale > 0.6f)
		{
			hpSprite.color = yellow;
		}
		else if (hpBarScale > DYING_HP)
		{
			hpSprite.color = orange;
		}
		else
		{
			hpSprite.color = red;
		}
	}
	#endregion

	#region LeaderIcon

	public void SetLeaderIcon(bool isLeader)
	{
		leaderIcon.gameObject.SetActive(isLeader);
	}
	#endregion

	#region ITEM_ARROW

	public void SetItemArrow(bool val)
	{
		itemArrow.gameObject.SetActive(val);
	}

	#endregion

	/// <summary>
	/// A power above 1 shows an up arrow and one below 1 a down arrow; exactly 1 hides it. Each
	/// call restarts the animation.
	/// </summary>
	public void SetElementArrow(float power)
	{
		if (power > 1.0f)
		{
			elementArrow.SetActive(true);
			elementArrow.GetComponent<tk2dSpriteAnimator>().StopAndResetFrame();
			elementArrow.GetComponent<tk2dSpriteAnimator>().Play("ArrowUp");
			if (elementArrowAnimator)
			{
				elementArrowAnimator.SetTrigger("Restart");
			}
		}
		else if (power < 1.0f)
		{
			elementArrow.SetActive(true);
			elementArrow.GetComponent<tk2dSpriteAnimator>().StopAndResetFrame();
			elementArrow.GetComponent<tk2dSpriteAnimator>().Play("ArrowDown");
			if (elementArrowAnimator)
			{
				elementArrowAnimator.SetTrigger("Restart");
			}
		}
		else
		{
			elementArrow.SetActive(false);
		}
	}
}
