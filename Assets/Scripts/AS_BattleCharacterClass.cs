/*
 * Runs one battle character, player or enemy, from its entry onto the field until it fades out
 * after death: moving to a target, timing each hit of an action, computing damage, taking damage,
 * dropping loot, keeping buffs and choosing enemy actions. An attack goes from Attack through
 * InternalAttack, which moves the body by tween and then calls Action. The CoStartAction coroutine
 * then precomputes each target slot's damage into curActionDamageInfo and fires hits on their
 * frames through DoActionHit or ShotComplete into the target's Damage. It then applies the skill
 * and calls Back and BackComplete to set the turn state. Live attributes are rebuilt from baseAttr
 * by FinalizeAttribute, which most HP and buff changes reach through OnHPEvent, and the target's
 * refCount ties attacker and target together for the length of an action.
 */
using UnityEngine; 
using System.Collections; 
using System.Collections.Generic; 
using Holoville.HOTween; 
using Holoville.HOTween.Core; 
using Holoville.HOTween.Plugins; 
 
 
public class AS_BattleCharacterClass : AS_BattleCharacterBaseClass
{
  /// <summary>
  /// This is a real-time window in seconds. Damage compares Time.realtimeSinceStartup with
  /// lastDamageTime plus this value, so the window does not change with Time.timeScale.
  /// </summary>
  public const float SPARK_TIME			 =				0.05f; 
  public const float ANI_MAX_FRAME		 =				150; 
  public const float TARGET_DISAPPEAR_WAIT = 0.8f;
  /// <summary>
  /// Over the 0.5 s fade the body rises 4 * 0.5 = 2 local units, and yScale grows by the same 2, so
  /// it ends near 3.
  /// </summary>
  public const float DIED_MOVE_Y_SPEED    = 4.0f;
  public const float DIED_SCALE_ADD_Y_SPEED   = 4.0f;
  public const float DIED_TIME            = 0.5f; 
  /// <summary>
  /// Set by Init. InitAttribute reads the skill and base SP from it, and SetBarrierEffectObject
  /// reads the barrier offsets, so Init must run before either of them.
  /// </summary>
  public AS_CharacterDefine charDefine			 =				null;

  /// <summary>
  /// Filled only by SetEnemyDefine. Enemy-only paths such as overkill checks, spark and hit drops,
  /// enemy HP bars and action choice dereference these fields, so an enemy has to go through
  /// SetEnemyDefine before those paths run.
  /// </summary>
  private AS_EnemyDefine enemyDefine			 =				null; 
  private AS_EnemyConfig enemyConfig			 =				null;
  /// <summary>
  /// The body's shadow. Back detaches it so it can tween along its own flat path, and
  /// ShadowBackComplete attaches it again.
  /// </summary>
  public GameObject shadowObject			 =				null; 
  public GameObject bodyEffectObject		 =				null;
  public GameObject barrierEffectObject		 =				null;

  /// <summary>
  /// Common body effects, one object per mode. FinalizeAttribute adds and removes entries by
  /// comparing commonEffectIDList with its snapshot. Clear and SetPlayerDeadState stop every object
  /// in the map.
  /// </summary>
  public Dictionary<int, GameObject> commonEffectObjectMap	 =				new Dictionary<int, GameObject>(); 

  /// <summary>
  /// Clip names are looked up by casting AS_AniID values to int, so the position of each name here
  /// is what those values select.
  /// </summary>
  private string[] aniName					 =				{"Stand", "Attack1", "Run", "GetHit", "Win"}; 
  /// <summary>
  /// Home position. The return move, the shake and the FLASH_MOVE return all use it, and SINGLE
  /// attacks aim at the target's copy of it. UpdateOriginalPos refreshes it from the current
  /// transform.
  /// </summary>
  public Vector3 originalPos				 =				Vector3.zero;
  private AS_ActionDefine curAction 		 =				null; 
  /// <summary>
  /// Held only from InternalAttack to the end of CoStartAction. targetClass is the character whose
  /// refCount this attacker raised.
  /// </summary>
  private GameObject targetObject			 =				null; 
  private AS_BattleCharacterClass targetClass		 =				null;
  /// <summary>
  /// Slot of the current target, used for SINGLE damage and hits. It is set to -1 once the action
  /// ends.
  /// </summary>
  private int				targetSlotID		 =				0;
  private Vector3 			moveTargetPos		 =				Vector3.zero; 
  /// <summary>
  /// Real time of the last hit taken. Damage uses it for the spark test and then overwrites it.
  /// </summary>
  private float				lastDamageTime		 =				0.0f;
 
  private float[]				originalSpeed; 
  
  /// <summary>
  /// Starts true, so a new character neither fades nor shakes nor rebuilds attributes, and Damage
  /// does not lower its HP, until something clears the flag. InternalAttack also skips its
  /// wait-state check while it is set.
  /// </summary>
  public bool				isEditing			 =				true; 
  /// <summary>
  /// While this is set, CoStartAction keeps yielding without advancing time, so pending hits wait.
  /// Pause and Resume toggle it together with the clip speeds.
  /// </summary>
  public bool				isPause				 =				false;

  /// <summary>
  /// Skill ID handed in by Attack. A value of 0 lets CheckActionSkill fall back to action2SkillID
  /// for action 2.
  /// </summary>
  private int				curSkillID			 =				0;

  /// <summary>
  /// Terrain state launched on the opposing side when the action ends. A value of 0 launches none.
  /// </summary>
  private int				curTerrainStateID	 =				0;


  /// <summary>
  /// When set, CoStartAction asks battleMain to spawn a character with this one as its mother once
  /// the action is over.
  /// </summary>
  private AS_EnemySpawn		enemySpawn			 =				null; 
  /// <summary>
  /// Seconds since the current action's hit timing began. curFrame is that time at 30 frames per
  /// second, and curHit is the index of the next hit to fire.
  /// </summary>
  private float				curTime				 =				0;
  private int				curFrame			 =				0;
  private int				curHit				 =				0;
  /// <summary>
  /// Per-action counters for enemies, indexed by each action's uid: the use count, the remaining
  /// action cooldown and the remaining turn cooldown.
  /// </summary>
  public	AS_ActionRecord[]	actionRecordArray	 =				null;
  public	int					actionRecordSize	 =				0;
  /// <summary>
  /// Counts the attacks and charges made this turn. Once it reaches turnActionMax, the character
  /// moves to CHAR_FINISH instead of back to CHAR_WAIT. ResetWaitState sets it back to 0.
  /// </summary>
  public	int					turnActionCount		 =				0;
  public	int					turnActionMax		 =				1;
  /// <summary>
  /// Label of an enemy action chained to the last choice. A value of 0 means no chain, and
  /// EnemyChooseAction then uses its weighted draw.
  /// </summary>
  public    int                	nextMove            =               0;
  /// <summary>
  /// Damage precomputed for each target slot when an action starts. Hits read it by slot, so the
  /// slots used for damage and for hits must come from the same area rules.
  /// </summary>
  private	ActionDamageInfo[]	curActionDamageInfo	 =				new ActionDamageInfo[AS_BattleDefine.MAX_BATTLE_SLOT];
  
  /// <summary>
  /// CheckActionSkill rebuilds these for each action. They hold the main skill, the pre and post
  /// functions applied around the hits, and the hit function whose damage override changes
  /// per-target damage.
  /// </summary>
  private	AS_SkillInstance	curSkillInstance	 =				null;
  private	AS_SkillInstance	preFunctionInstance	 =				null;
  private	AS_SkillInstance	postFunctionInstance =				null;
  private	AS_SkillInstance	hitFunctionInstance	 =				null;

  /// <summary>
  /// Overall size. UpdateScale multiplies it by xScale and yScale, which the death fade drives.
  /// </summary>
  public float scale = 1f;
  public float xScale = 1f;
  public float yScale = 1f;

  /// <summary>
  /// Shake state. Update offsets the position from originalPos by a random point within
  /// shakeAmount. It lowers shakeAmount by shakeDecay per second until shakeTime runs out.
  /// </summary>
  private bool isShaking = false;
  private float                      shakeAmount                = 1f;
  private float                      shakeDecay                 = 0.002f;    // Initialize the decay value               
  private float                      shakeTime                  = 1f;

  public bool isAttributeDirty              =               false;
  /// <summary>
  /// Terrain effects reapplied to player characters on each FinalizeAttribute. The modifier applies
  /// only in the pass that matches its processOrder.
  /// </summary>
  public AS_Modifier terrainModifier     =               null;
  public AS_SkillInstance selfTerrainSkill     =               null;

  /// <summary>
  /// Lasting skills and items on this character. FinalizeAttribute reapplies the FOREVER and TURN
  /// entries on every rebuild, and the expiry and abnormal-state methods remove entries.
  /// </summary>
  public List<AS_SupportInstance> superSkillInstanceList =               new List<AS_SupportInstance>();
  /// <summary>
  /// Abilities checked per target during damage calculation (ATTACK and DEFENCE) and on every
  /// attribute rebuild (ALWAYS).
  /// </summary>
  public List<AS_AbilityDefine> abilityList              =               new List<AS_AbilityDefine>();


  /// <summary>
  /// Compared with enemyDefine.overKill in Damage to trigger the overkill reward. Revive sets it
  /// back to 0.
  /// </summary>
  public int curOverkill                                 =               0;
  /// <summary>
  /// Set once the overkill reward has been granted. HaveOverkillDrop reports false from then on.
  /// </summary>
  private bool isOverkill                                =               false; 

  /// <summary>
  /// Number of attackers whose action currently holds this character. InternalAttack raises it,
  /// CoStartAction lowers it and Revive zeroes it.
  /// </summary>
  public int refCount                                    =               0; 
  /// <summary>
  /// Seconds that a dead enemy has stayed selected before its fade begins. Revive zeroes it.
  /// </summary>
  public float disappearTimePassed = 0f;

  public GameObject buffIconObject                       =               null;

  /// <summary>
  /// Releases this character's effect objects through Clear when Unity destroys the object.
  /// </summary>
  void OnDestroy()
  {
    Clear();
  }


  /// <summary>
  /// Drops every reference this character holds. The effect objects are stopped through battleMain
  /// before battleMain itself is set to null, so that order has to stay.
  /// </summary>
  public void Clear()
  {
    charDefine				 =	null;
    enemyDefine				 =	null;
    enemyConfig				 =	null;

    if (bodyEffectObject != null)
    {
      battleMain.StopBodyEffectObject(bodyEffectObject);
      bodyEffectObject		 =	null;
    }
    if (barrierEffectObject != null)
    {
      battleMain.StopBodyEffectObject(barrierEffectObject);
      barrierEffectObject		 =	null;
    }
    // The map is enumerated first and cleared only after the loop, because a dictionary cannot
    // change while it is being enumerated.
    foreach (KeyValuePair<int, GameObject> kvPair in commonEffectObjectMap)
    {
      battleMain.StopBodyEffectObject(kvPair.Value);
    }
    commonEffectObjectMap.Clear();
    commonEffectIDList.Clear();
    previousEffectIDList.Clear();



    battleMain				 =	null; 
    shadowObject			 =	null; 
    curAction				 =	null; 
    curSkillID				 =	0;
    curTerrainStateID		 =	0;
    enemySpawn				 =	null;
    actionRecordArray		 =	null;
    actionRecordSize		 =	0;
    curSkillInstance		 =	null;
    preFunctionInstance		 =	null;
    postFunctionInstance	 =	null;
    hitFunctionInstance		 =	null;
    targetObject			 =	null;
    targetClass				 =	null;
    terrainModifier		 =	null;
    selfTerrainSkill		 =null;
    superSkillInstanceList	 =  null;
  }


  /// <summary>
  /// Sets up an unshrunk, waiting character, so IsDisappear is false before Init runs.
  /// </summary>
  void Awake()
  { 
    xScale = 1; 
    state = AS_CharacterState.CHAR_WAIT; 
  }

  // Use this for initialization

  void Start ()
  {
    // With the clock started here, a hit that lands within SPARK_TIME of Start already counts as a
    // spark.
    lastDamageTime = Time.realtimeSinceStartup;

    // Animation speeds are saved in enumeration order. Resume restores them in the same order
    // after Pause sets them all to 0.
    originalSpeed = new float[animation.GetClipCount()];
    int i = 0; 
    foreach (AnimationState state in animation)
    {
      originalSpeed[i] = state.speed;
      i++;
    }

    // Each run of Start adds one AudioSource to the object.
    gameObject.AddComponent<AudioSource>();

  } 
 
  /// <summary>
  /// Binds the character to its definition, battle and slot. The side decides the mirroring in
  /// UpdateScale and the opposite side used for targets. m_actionSide starts as the opposite side
  /// until an action picks its own.
  /// </summary>
  public void Init(AS_CharacterDefine _charDefine, AS_BattleMainBaseClass _battleMain, int _side, int _slot) 
  { 
    charDefine					 =	_charDefine;
    battleMain					=	_battleMain;
    charID = charDefine.ID;

    selfSide = (AS_Side)_side; 
    selfSlotID = _slot; 
    oppSide = AS_Define.GetOppositeSide(selfSide);
    m_actionSide = oppSide;
    UpdateScale();
  } 
  /// <summary>
  /// Stores the enemy's data. When no config is given, a fresh one carrying the define's ID and
  /// level is built, so later reads of enemyConfig do not meet null. The action records are rebuilt
  /// to match actionArray and stay null when the enemy has no actions.
  /// </summary>
  public void SetEnemyDefine(AS_EnemyDefine _enemyDefine, AS_EnemyConfig _enemyConfig)
  {
    enemyDefine = _enemyDefine;
    if (_enemyConfig != null)
    {
      enemyConfig = _enemyConfig;
    }
    else
    {
      enemyConfig = new AS_EnemyConfig();
      enemyConfig.ID = enemyDefine.ID;
      enemyConfig.level = enemyDefine.level;
    }
    actionRecordArray		=		null;
    actionRecordSize		=		0; 
    if (enemyDefine.actionArray	!=	null) 
    {
      actionRecordSize		=		enemyDefine.actionArray.Count;
      actionRecordArray		=		new AS_ActionRecord[actionRecordSize]; 
      for (int i=0; i<actionRecordSize; i++)
      {
        // Each record is reset through its array index.
        actionRecordArray[i].Reset();
      }
    } 
  }

  /// <summary>
  /// Per-frame work: the death fade and the hit shake. Nothing here runs while isEditing is set.
  /// </summary>
  void Update ()
  { 
    if (isEditing)
    {
      return;
    }

    // A dead character starts fading only when no attacker still holds it through refCount. This
    // keeps the target alive while its hits land. The fade stops once xScale reaches 0.
    if (HP <= 0 && refCount <= 0 && xScale > 0) 
    { 
      // If the dead enemy is the selected target, the selection is kept for TARGET_DISAPPEAR_WAIT
      // (0.8 s) before the fade begins.
      if (selfSide == AS_Side.ENEMY_SIDE && selfSlotID == battleMain.GetTargetSelected())
      {
        disappearTimePassed += Time.deltaTime;
        if (disappearTimePassed < TARGET_DISAPPEAR_WAIT)
        { 
          return;
        } 
        battleMain.ClearTargetSelected();
      } 
      // xScale shrinks from 1 to 0 over DIED_TIME (0.5 s). Over the same time the body stretches
      // upward and rises.
      xScale				 -=	Time.deltaTime/DIED_TIME; 
      yScale				 +=	DIED_SCALE_ADD_Y_SPEED * Time.deltaTime; 
      float yPos		 =	gameObject.transform.localPosition.y + DIED_MOVE_Y_SPEED * Time.deltaTime;
      gameObject.transform.localPosition = 
        new Vector3(gameObject.transform.localPosition.x, yPos, gameObject.transform.localPosition.z);
      // Clamping at 0 keeps IsDisappear true and leaves the x of localScale at exactly zero.
      if (xScale <= 0)
      { 
        xScale				 =	0;

        // Dead drops are paid once, on the frame the fade completes. After that the object is
        // deactivated, so this code does not run again.
        if (selfSide == AS_Side.ENEMY_SIDE && enemyConfig.deadDrop != null)
        {
          if (enemyConfig.deadDrop.deadDropID > 0)
          {
            battleMain.AddDeadDropSuccess(enemyConfig.deadDrop.deadDropID);
          }
          SpawnDeadOverkillDrop(enemyConfig.deadDrop, false);
        }

        // Deactivating the object stops Update, so the drops above are not paid twice. Revive
        // activates the object again.
        gameObject.SetActive(false); 
      } 
      // The scale is pushed on every frame of the fade so that the shrink shows.
      UpdateScale();
    } 

    // The shake also runs during the fade. It moves the world position, not the local one.
    if (isShaking)
    {
      shakeTime -= Time.deltaTime;
      if (shakeTime <= 0f)
      {
        isShaking = false;
        gameObject.transform.position = originalPos;
      }
      else
      {
        // Example: Shake(0.2, 0.5) sets the decay to 0.1, so the offset radius falls from 0.2 to
        // about 0.15 before the half second ends and the body snaps home.
        gameObject.transform.position = originalPos + Random.insideUnitSphere * shakeAmount;
        shakeAmount -= shakeDecay * Time.deltaTime;
        
      }
    }
  } 

  /// <summary>
  /// Pays each kind of drop the result holds. An ID or amount of 0 or less skips that kind. Every
  /// drop starts at the character's current position, and the flag tells battleMain whether the
  /// drop came from an overkill.
  /// </summary>
  private void SpawnDeadOverkillDrop(AS_DeadDropResult drop, bool _isOverkill)
  { 
    if (drop.eggID > 0)
    {
      battleMain.AddDropEgg(drop.eggID, drop.eggLevel, drop.eggSync, gameObject.transform.position, _isOverkill);
    }
    if (drop.itemID > 0)
    {
      battleMain.AddDropItem(drop.itemID, drop.itemCount, gameObject.transform.position, _isOverkill);
    }
    if (drop.point > 0)
    {
      battleMain.AddDropPoint(drop.point, gameObject.transform.position, _isOverkill);
    }
    if (drop.exGachaTicketID > 0)
    {
      battleMain.AddDropExGachaTicket(drop.exGachaTicketID, gameObject.transform.position, _isOverkill);
    }
  } 

  /// <summary>
  /// Stopping first makes the clip restart even when it is already playing. Stop and PlayAnime work
  /// the same way.
  /// </summary>
  public void Run()
  {
    gameObject.animation.Stop();
    gameObject.animation.Play(aniName[(int)AS_AniID.RUN]);
  }

  /// <summary>
  /// Returns to the standing clip. CompleteEnterBattlefield uses it when the entry run ends.
  /// </summary>
  public void Stop()
  {
    gameObject.animation.Stop();
    gameObject.animation.Play(aniName[(int)AS_AniID.STAND]);
  }

  /// <summary>
  /// Plays any clip by name and restarts it.
  /// </summary>
  public void PlayAnime(string ani)
  {
    gameObject.animation.Stop();
    gameObject.animation.Play(ani);
  }

  /// <summary>
  /// Public entry for an action. All the work happens in InternalAttack.
  /// </summary>
  public void Attack(AS_ActionDefine action, int _skillID, int _terrainStateID, AS_EnemySpawn _enemySpawn, GameObject _targetObject)	 
  {	 
    InternalAttack(action, _skillID, _terrainStateID, _enemySpawn, _targetObject);
  }

  /// <summary>
  /// Starts an action. It records the action, holds the target and moves toward it in the way
  /// curAction.position asks. Each movement path ends by calling Action, which starts
  /// CoStartAction.
  /// </summary>
  private void InternalAttack(AS_ActionDefine action, int _skillID, int _terrainStateID, AS_EnemySpawn _enemySpawn, GameObject _targetObject)
  { 
    // The count goes up even when the attack is rejected because the character is not waiting.
    turnActionCount++;

    if (!isEditing) 
    {
      if (state != AS_CharacterState.CHAR_WAIT) 
        return; 
      // While the state is CHAR_ACTION, later calls return early until BackComplete sets the state
      // again.
      state = AS_CharacterState.CHAR_ACTION; 

    }
    // The coroutine and the damage code read these fields later, so they must be set before any
    // movement starts.
    curAction				 =	action;
    curSkillID				 =	_skillID;
    curTerrainStateID		 =	_terrainStateID;
    enemySpawn				 =	_enemySpawn;
    if (curAction.dimBG)
    {
      // Paired with EndOverlay at the end of CoStartAction.
      battleMain.StartOverlay();
    }
    targetObject			 =	_targetObject;
    // GetComponent gives null when the object has no character component, and Unity's bool check
    // on the result is then false.
    targetClass				 =	targetObject.GetComponent<AS_BattleCharacterClass>();
    if (!targetClass)
    {
      AS_Log.Error("Attack AS_BattleCharacterClass not exist");
      return;
    }
    // This pairs with the decrement at the end of CoStartAction. The target cannot fade away in
    // the middle of the attack.
    targetClass.refCount++;
    targetSlotID = targetClass.selfSlotID;
    if (curAction.actionArea == AS_ActionArea.SINGLE) 
    { 
      // Example: a player attacker whose target's home is at x = 10 stops at x = 6.
      moveTargetPos			 =	targetClass.originalPos;
      // The attacker stops 4 units in front of the target, on its own side.
      if (selfSide == AS_Side.PLAYER_SIDE) 
        moveTargetPos		 +=	new Vector3(-4, 0, 0); 
      else 
        moveTargetPos		 +=	new Vector3(4, 0, 0);
    } 
    else if (curAction.actionArea == AS_ActionArea.ROW)
    { 
      // A ROW attack moves to x = 0, the middle of the field, at its own home height and depth.
      moveTargetPos			 =	originalPos; 
      moveTargetPos.x		 =	0;
    }
    else if (curAction.actionArea == AS_ActionArea.ROW_1
      || curAction.actionArea == AS_ActionArea.ROW_2
      || curAction.actionArea == AS_ActionArea.ROW_3)
    { 
      // The comment below is the file's own. It states that ROW_1..ROW_3 map to row indices 0..2
      // by subtracting 18 from the enum value.
      int iRow				=	(int)curAction.actionArea - 18; // 0, 1, 2 
      // ROW_n takes the base position of that row on m_actionSide, which holds whatever Init or
      // the last action set. It then moves to x = 0.
      moveTargetPos			 =	battleMain.GetCharBasePos((int)m_actionSide, iRow); 
      moveTargetPos.x		 =	0;
    }
    else 
    { 
      // Every other area moves the attacker to the world origin.
      moveTargetPos			 =	Vector3.zero;
    } 
 
    if (curAction.position == AS_ActionPos.NORMAL_MOVE)
    { 
      gameObject.animation.Stop();
      gameObject.animation.Play(aniName[(int)AS_AniID.RUN]); 
      // The distance is measured from the current world position, not from originalPos.
      float dist			 =	Vector3.Distance(moveTargetPos, transform.position); 
      // Move time scales with distance. moveFrame frames at 30 fps cover BATTLE_MOVE_REF_DIST.
      // Twice that distance takes twice as long.
      float realMoveTime	 =	curAction.moveFrame/30.0f * dist/AS_Define.BATTLE_MOVE_REF_DIST; 
      // Example: moveFrame 15 over exactly BATTLE_MOVE_REF_DIST gives 0.5 s. OnComplete(Action)
      // means the hits begin only on arrival.
      TweenParms parms		 =	new TweenParms().Prop("position", moveTargetPos).Ease(EaseType.Linear).OnComplete(Action);
      HOTween.To(gameObject.transform, realMoveTime, parms); 
    }
    else if (curAction.position == AS_ActionPos.NOT_MOVE) 
    { 
      // With no movement, the action starts within this call.
      Action();
    } 
    else if (curAction.position == AS_ActionPos.FLASH_MOVE) 
    {
      gameObject.animation.Stop();
      // FLASH_MOVE fades the material alpha to 0 over 0.3 s. FlashOutComplete then teleports the
      // body and fades it back in over 0.3 s, so the action starts 0.6 s after the call.
      float time			 =	0.3f; 
      Color fadeColor		 =	gameObject.renderer.material.color; 
      fadeColor.a			 =	0;
      TweenParms parms		 =	new TweenParms().Prop("color", fadeColor).OnComplete(FlashOutComplete);
      HOTween.To(gameObject.renderer.material, time, parms); 
    } 
  } 
  /// <summary>
  /// Moves the body while it is invisible, then fades it back in.
  /// </summary>
  public void FlashOutComplete() 
  {
    gameObject.transform.position = moveTargetPos;
    float time				 =	0.3f;
    Color fadeColor			 =	gameObject.renderer.material.color; 
    fadeColor.a				 =	1;
    TweenParms parms		 =	new TweenParms().Prop("color", fadeColor).OnComplete(FlashInComplete); 
    HOTween.To(gameObject.renderer.material, time, parms);
  }
  
  /// <summary>
  /// Second half of the flash move. It starts the action.
  /// </summary>
  public void FlashInComplete() 
  { 
    Action();
  }

  /// <summary>
  /// Each call starts its own coroutine, and each movement path calls this once per action.
  /// </summary>
  public void Action() 
  { 
    StartCoroutine(CoStartAction());
  }

  /// <summary>
  /// Spawns a particle at the character's position plus a world-space offset and starts it. The
  /// offset is not mirrored by side.
  /// </summary>
  public void SpawnParticleEffect(string effectName, Vector3 offset)
  {
    bool MonoDependency = false;
    GameObject particleObject = battleMain.SpawnParticle(effectName, MonoDependency);
    if (particleObject)
    {
      particleObject.transform.position = gameObject.transform.position + offset;
      battleMain.StartParticle(particleObject, MonoDependency);
    }
  }

  /// <summary>
  /// Plays a hit's effect at the attacker's own position, with the hit's start offset mirrored on x
  /// for enemies. Animated effects come from this character's body effect table and play without
  /// StartParticle. Particles need that call.
  /// </summary>
  private void ProcSelfEffect()
  {
    float dir = 1;
    if (selfSide == AS_Side.ENEMY_SIDE)
    {
      dir = -1;
    }
    float posX	 =	gameObject.transform.position.x + dir * curAction.hit[curHit].startPosX; 
    float posY	 =	gameObject.transform.position.y + curAction.hit[curHit].startPosY;
    float posZ	 =	gameObject.transform.position.z + curAction.hit[curHit].startPosZ;
    bool MonoDependency = false;
    GameObject effectObject = null;
    if (curAction.hit[curHit].effectType == AS_BattleMainBaseClass.EFFECT_TYPE.ANIME_EFFECT)
    {
      if (curAction.hit[curHit].effect >= 0)
      {
        AS_BattleBodyEffectList body		 =	 AS_BattleBodyEffectTable.Instance.effectTable[charID];
        int iSpriteSheet		 =	curAction.hit[curHit].effectFileID;

        AS_Side effectSide = selfSide;
        // With noFlip, the effect spawns in player-side orientation whichever side attacks.
        if (curAction.hit[curHit].noFlip)
        {
          effectSide = AS_Side.PLAYER_SIDE;
        }
        effectObject			 =	battleMain.SpawnEffect( effectSide, body.GetEffectFile(iSpriteSheet), curAction.hit[curHit].effect, MonoDependency);
      }
    } 
    else 
    { 
      // An empty name means the hit has no particle.
      if (curAction.hit[curHit].particleName != "") 
      { 
        effectObject			 =	battleMain.SpawnParticle(curAction.hit[curHit].particleName, MonoDependency); 
      } 
    } 
 
    // Without an effect object there is nothing to place. No damage is involved in this method.
    if (!effectObject) 
      return; 
    effectObject.transform.position = new Vector3(posX, posY, posZ); 
    if (curAction.hit[curHit].effectType != AS_BattleMainBaseClass.EFFECT_TYPE.ANIME_EFFECT) 
      battleMain.StartParticle(effectObject, MonoDependency); 
  } 
 
  /// <summary>
  /// Plays the current hit's support effect on every slot of the ALL area on the character's own
  /// side. ProcActionSupport skips empty slots.
  /// </summary>
  private void ProcTeamEffect(AS_ActionDefine curAction) 
  {
    AS_ActionArea actionArea		 =	AS_ActionArea.ALL; 
    int count				 =	AS_AreaTarget.slot[(int)actionArea].GetLength(0);
    for (int index=0;index<count;++index) 
    {
      int targetSlotID			 =	AS_AreaTarget.slot[(int)actionArea][index];
      ProcTeamEffectByTargetSlot(selfSide, targetSlotID);
    }
  }
  /// <summary>
  /// Looks up the character at a slot and plays the current hit's support effect on it.
  /// </summary>
  private void ProcTeamEffectByTargetSlot(AS_Side _side, int slot)
  {
    GameObject targetObject = battleMain.GetCharObject((int)_side, slot);
    ProcActionSupport(curHit, targetObject);
  }

  /// <summary>
  /// Replaces the character's body effect with the one its table gives for a mode. The old object
  /// is stopped first, so a mode with no table data leaves no effect. The new object is parented to
  /// the character so it follows it, with its x offset mirrored for enemies.
  /// </summary>
  public override void SetBodyEffectObject(int mode)
  {
    AS_BattleBodyEffectList body = AS_BattleBodyEffectTable.Instance.effectTable[charID];
    AS_BattleBodyEffect bodyData = body.GetData(mode);
    if (bodyEffectObject != null)
    {
      battleMain.StopBodyEffectObject(bodyEffectObject);
      bodyEffectObject = null;
    }
    if (bodyData == null)
    {
      return;
    }
    float dir = 1;
    if (selfSide == AS_Side.ENEMY_SIDE)
    {
      dir = -1;
    }
    float posX = gameObject.transform.position.x + dir * bodyData.posX;
    float posY = gameObject.transform.position.y + bodyData.posY;
    float posZ = gameObject.transform.position.z + bodyData.posZ;
    bool MonoDependency = true;

    GameObject effectObject = null;
    if (bodyData.effectType == AS_BattleMainBaseClass.EFFECT_TYPE.ANIME_EFFECT) 
    {
      if (bodyData.effect >= 0) {
        int iSpriteSheet = bodyData.effectFileID;
        effectObject = battleMain.SpawnBodyEffect( selfSide, body.GetEffectFile(iSpriteSheet),bodyData.effect);
      }
    }
    else
    {
      if (bodyData.particleName != "")
      {
        effectObject = battleMain.SpawnBodyParticle(bodyData.particleName);
      }
    }

    if (!effectObject)
      return;
    bodyEffectObject = effectObject;
    effectObject.transform.position = new Vector3(posX, posY, posZ);
    effectObject.transform.parent = gameObject.transform;

    if (bodyData.effectType != AS_BattleMainBaseClass.EFFECT_TYPE.ANIME_EFFECT)
      battleMain.StartParticle(effectObject, MonoDependency);
  }

  /// <summary>
  /// Shows the barrier effect for a mode, taken from table entry 0 instead of this character's own
  /// entry. The old barrier object is stopped first. UpdateBarrier calls this with mode 0 once the
  /// barrier is gone.
  /// </summary>
  public override void SetBarrierEffectObject(int mode)
  {
    int barrierChar = 0;
    AS_BattleBodyEffectList body = AS_BattleBodyEffectTable.Instance.effectTable[barrierChar];
    AS_BattleBodyEffect bodyData = body.GetData(mode);
    if (barrierEffectObject != null)
    {
      battleMain.StopBodyEffectObject(barrierEffectObject);
      barrierEffectObject = null;
    }
    if (bodyData == null)
    {
      return;
    }
    float dir = 1;
    if (selfSide == AS_Side.ENEMY_SIDE)
    {
      dir = -1;
    }
    float posX = gameObject.transform.position.x + dir * bodyData.posX;
    float posY = gameObject.transform.position.y + bodyData.posY;
    float posZ = gameObject.transform.position.z + bodyData.posZ;
    // A nonzero per-character offset replaces the table offset for the barrier. Zero keeps the
    // table value.
    if (charDefine.barrierOffsetX != 0f)
    {
      posX = gameObject.transform.position.x + dir * charDefine.barrierOffsetX;
    }
    if (charDefine.barrierOffsetY != 0f)
    {
      posY = gameObject.transform.position.y + charDefine.barrierOffsetY;
    }
    bool MonoDependency = true;

    GameObject effectObject = null;
    if (bodyData.effectType == AS_BattleMainBaseClass.EFFECT_TYPE.ANIME_EFFECT) 
    {
      if (bodyData.effect >= 0) {
        int iSpriteSheet = bodyData.effectFileID;
        effectObject			 =	battleMain.SpawnBodyEffect( selfSide, body.GetEffectFile(iSpriteSheet),bodyData.effect);
      }
    }
    else
    {
      if (bodyData.particleName != "")
      {
        effectObject = battleMain.SpawnBodyParticle(bodyData.particleName);
      }
    }

    if (!effectObject)
      return;
    barrierEffectObject = effectObject;
    effectObject.transform.position = new Vector3(posX, posY, posZ);
    effectObject.transform.parent = gameObject.transform;

    // A scaled enemy's barrier effect is scaled by the same amount.
    if (selfSide == AS_Side.ENEMY_SIDE && enemyDefine.scale != 1f)
    {
      effectObject.transform.localScale = new Vector3(effectObject.transform.localScale.x * enemyDefine.scale,
                                              effectObject.transform.localScale.y * enemyDefine.scale,
                                              effectObject.transform.localScale.z * enemyDefine.scale);
    }

    if (bodyData.effectType != AS_BattleMainBaseClass.EFFECT_TYPE.ANIME_EFFECT)
      battleMain.StartParticle(effectObject, MonoDependency);
  }

  /// <summary>
  /// Stops the common effect of one mode and drops it from the map. It does nothing if that mode
  /// has no effect.
  /// </summary>
  public override void RemoveCommonBodyEffectObject(int mode)
  {
    GameObject bodyEffectObj;
    if (commonEffectObjectMap.TryGetValue(mode, out bodyEffectObj))
    {
      battleMain.StopBodyEffectObject(bodyEffectObj);
      commonEffectObjectMap.Remove(mode);
      bodyEffectObj = null;
    }
  }

  /// <summary>
  /// Spawns the common effect for a mode from table entry 0 and parents it to the character. The
  /// map gets an entry only when an object was actually spawned.
  /// </summary>
  public override void AddCommonBodyEffectObject(int mode)
  {
    int commonChar = 0;
    AS_BattleBodyEffectList body = AS_BattleBodyEffectTable.Instance.effectTable[commonChar];
    AS_BattleBodyEffect bodyData = body.GetData(mode);
    // Each mode keeps at most one common effect. Adding one that already exists does nothing.
    if (commonEffectObjectMap.ContainsKey(mode))
    {
      return;
    }

    if (bodyData == null)
    {
      return;
    }
    float dir = 1;
    if (selfSide == AS_Side.ENEMY_SIDE)
    {
      dir = -1;
    }
    float posX = gameObject.transform.position.x + dir * bodyData.posX;
    float posY = gameObject.transform.position.y + bodyData.posY;
    float posZ = gameObject.transform.position.z + bodyData.posZ;
    bool MonoDependency = true;

    GameObject effectObject = null;
    if (bodyData.effectType == AS_BattleMainBaseClass.EFFECT_TYPE.ANIME_EFFECT) 
    {
      if (bodyData.effect >= 0) {
        int iSpriteSheet = bodyData.effectFileID;
        effectObject			 =	battleMain.SpawnBodyEffect( selfSide, body.GetEffectFile(iSpriteSheet),bodyData.effect);
      }
    }
    else
    {
      if (bodyData.particleName != "")
      {
        effectObject = battleMain.SpawnBodyParticle(bodyData.particleName);
      }
    }

    if (!effectObject)
      return;
    commonEffectObjectMap.Add(mode, effectObject);
    effectObject.transform.position = new Vector3(posX, posY, posZ);
    effectObject.transform.parent = gameObject.transform;

    if (bodyData.effectType != AS_BattleMainBaseClass.EFFECT_TYPE.ANIME_EFFECT)
      battleMain.StartParticle(effectObject, MonoDependency);
  }

  /// <summary>
  /// Fires the current hit at the slots of the action area. ROW adds the attacker's own row to the
  /// area offsets, the same rule CalculateAllTargetTotalDamage used, so each hit finds the damage
  /// computed for its slot.
  /// </summary>
  private void ProcDirectHitShotHit(AS_ActionDefine curAction, AS_Side side, int targetSlotID) 
  {
  
    if (curAction.actionArea == AS_ActionArea.SINGLE)
    {
      ProcActionHitByTargetSlot(side, targetSlotID, 0);
    }
    else if (curAction.actionArea == AS_ActionArea.ROW)
    {
      // The row comes from the attacker's own slot, not the target's.
      int row = AS_Define.FindRowBySlot(selfSlotID);
      int count				 =	AS_AreaTarget.slot[(int)curAction.actionArea].GetLength(0);

      for (int index=0;index<count;++index)
      {
        int slot			 =	row + AS_AreaTarget.slot[(int)curAction.actionArea][index];
        // Targets in a row are staggered by 0.03 s each, so the hits do not land together.
        ProcActionHitByTargetSlot(side, slot, index * 0.03f);
      }
    }
    else if (curAction.actionArea == AS_ActionArea.ROW_1
      || curAction.actionArea == AS_ActionArea.ROW_2
      || curAction.actionArea == AS_ActionArea.ROW_3)
    {
      int count				 =	AS_AreaTarget.slot[(int)curAction.actionArea].GetLength(0);

      for (int index=0;index<count;++index)
      {
        // ROW_n areas hold absolute slots, so no row is added.
        int slot			 =	AS_AreaTarget.slot[(int)curAction.actionArea][index];
        ProcActionHitByTargetSlot(side, slot, index * 0.03f);
      }
    }
    else if (curAction.actionArea == AS_ActionArea.CROSS)
    {
      int count				 =	AS_AreaTarget.slot[(int)curAction.actionArea].GetLength(0);

      int slot			 =	AS_AreaTarget.slot[(int)curAction.actionArea][0];
      ProcActionHitByTargetSlot(side, slot, 0.0f);
      // In a cross, the first slot is hit immediately and every other slot after 0.03 s.
      for (int index=1; index<count; ++index)
      {
        slot			 =	AS_AreaTarget.slot[(int)curAction.actionArea][index];
        ProcActionHitByTargetSlot(side, slot, 0.03f);
      }
    }
    else
    {
      // Every other area hits all its slots at once.
      int count				 =	AS_AreaTarget.slot[(int)curAction.actionArea].GetLength(0);

      for (int index=0;index<count;++index)
      {
        int slot			 =	AS_AreaTarget.slot[(int)curAction.actionArea][index];
        ProcActionHitByTargetSlot(side, slot, 0.0f);
      }
    }
  }

  /// <summary>
  /// Plays one hit on one slot with the damage computed when the action began. The position is the
  /// slot's base position, not where the character stands now. A skill that is not an attack turns
  /// the hit into a support effect with no damage.
  /// </summary>
  private void ProcActionHitByTargetSlot(AS_Side side, int slot, float delay)
  {
    float totalDamage = curActionDamageInfo[slot].totalDamage;
    float totalNoDefenceDamage = curActionDamageInfo[slot].totalNoDefenceDamage;
    bool isCritical = curActionDamageInfo[slot].isCritical;
    bool isKiller = curActionDamageInfo[slot].isKiller;
    bool isDestroyBarrier = curActionDamageInfo[slot].isDestroyBarrier;
    Vector3 pos = battleMain.GetCharBasePos((int)side, slot);
    GameObject targetObject = battleMain.GetCharObject((int)side, slot);
    bool isActionValid = true;
    if (curSkillInstance != null)
    {
      isActionValid = curSkillInstance.GetSkillType() == AS_SkillType.ATTACK;
    }

    if (isActionValid)
    {
      float actionDelay = delay;
      if (curAction.hit[curHit].maxDelayFrame > 0)
      {
        // The upper bound is maxDelayFrame + 1 because the integer Random.Range excludes its
        // maximum. The delay is 0..maxDelayFrame frames at 30 fps.
        int delayFrame = Random.Range(0, curAction.hit[curHit].maxDelayFrame+1);
        // Example: maxDelayFrame 3 adds 0, 1, 2 or 3 frames, so up to 0.1 s comes on top of the
        // row stagger.
        actionDelay += delayFrame / 30.0f;
      }
      // With no delay the hit plays in this frame. Any delay goes through a coroutine.
      if (actionDelay <= 0)
      {
        DoActionHit(curAction, curHit, totalDamage, isCritical, isKiller, isDestroyBarrier, slot, pos, targetObject);
      }
      else
      {
        StartCoroutine(DelayDoActionHit(curAction, curHit, actionDelay, totalDamage, isCritical, isKiller, isDestroyBarrier, slot, pos, targetObject));
      }
    }
    else
    {
      ProcActionSupport(curHit, targetObject);
    }
  }

  /// <summary>
  /// Waits, then plays a hit. The hit index, damage and target are fixed when the hit is scheduled.
  /// The index is passed in because curHit has moved on by the time the wait ends.
  /// </summary>
  private IEnumerator DelayDoActionHit(AS_ActionDefine actionDefine, int iHit, float waitTime, float totalDamage, bool isCritical, bool isKiller, bool isDestroyBarrier, int slot, Vector3 oppositeBasePos, GameObject oppositeObject)
  { 
    yield return new WaitForSeconds(waitTime);
    DoActionHit(actionDefine, iHit, totalDamage, isCritical, isKiller, isDestroyBarrier, slot, oppositeBasePos, oppositeObject);
  }

  /// <summary>
  /// Plays one hit. It spawns the effect between the attacker and the target slot, then either
  /// deals damage at once (DIRECT_HIT) or sends a projectile that deals it on arrival (SHOT_HIT).
  /// </summary>
  private void DoActionHit(AS_ActionDefine actionDefine, int iHit, float totalDamage, bool isCritical, bool isKiller, bool isDestroyBarrier, int slot, Vector3 oppositeBasePos, GameObject oppositeObject)
  {
    AS_BattleCharacterClass targetChar;
    // With checkTargetExist set, a hit on an empty or vanished slot plays no effect at all.
    if (actionDefine.hit[iHit].checkTargetExist)
    {
      if (oppositeObject == null)
      {
        return;
      }
      targetChar = oppositeObject.GetComponent<AS_BattleCharacterClass>();
      if (targetChar && targetChar.IsDisappear())
      {
        return;
      }
    }
    float dir = 1;
    if (selfSide == AS_Side.ENEMY_SIDE)
    {
      dir = -1;
    }
    Vector3 terrainShotTargetPos = oppositeBasePos;

    terrainShotTargetPos += new Vector3(dir * -3, 0, 0);

    Vector3 effectStartPos;
    // The start point follows the attacker's current position, with x mirrored for enemies.
    effectStartPos.x = gameObject.transform.position.x + dir * actionDefine.hit[iHit].startPosX;
    effectStartPos.y = gameObject.transform.position.y + actionDefine.hit[iHit].startPosY;
    effectStartPos.z = gameObject.transform.position.z + actionDefine.hit[iHit].startPosZ;

    Vector3 effectEndPos;
    // The end point is jittered by up to plus or minus range on x and y. A range of 1 spreads
    // impacts over a 2 by 2 area.
    effectEndPos.x = oppositeBasePos.x + dir * (actionDefine.hit[iHit].posX + Random.Range(-1.0f * actionDefine.hit[iHit].range, actionDefine.hit[iHit].range));
    effectEndPos.y = oppositeBasePos.y + actionDefine.hit[iHit].posY + Random.Range(-1.0f * actionDefine.hit[iHit].range, actionDefine.hit[iHit].range);
    effectEndPos.z = oppositeBasePos.z + actionDefine.hit[iHit].posZ;

    // Each hit deals its share of the action's total. With total 1000, ratio 30 and totalRatio 100
    // the hit deals 300. Any hit rounding to 0 or less still deals 1.
    int damage				 =	(int)(totalDamage * actionDefine.hit[iHit].ratio / actionDefine.totalRatio); 
    if (damage <= 0)
    {
      damage = 1;
    }
    // how many percentage of the total damage this hit is goning to do

    bool MonoDependency = false;
    GameObject effectObject = null;
    if (actionDefine.hit[iHit].effectType == AS_BattleMainBaseClass.EFFECT_TYPE.ANIME_EFFECT)
    {
      if (actionDefine.hit[iHit].effect >= 0)
      {
        AS_BattleBodyEffectList body		 =	 AS_BattleBodyEffectTable.Instance.effectTable[charID];
        int iSpriteSheet = actionDefine.hit[iHit].effectFileID;

        AS_Side effectSide = selfSide;
        if (actionDefine.hit[iHit].noFlip)
        {
          effectSide = AS_Side.PLAYER_SIDE;
        }
        effectObject			 =	battleMain.SpawnEffect( effectSide, body.GetEffectFile(iSpriteSheet), actionDefine.hit[iHit].effect, MonoDependency);
      }
    }
    else
    {
      if (actionDefine.hit[iHit].particleName != "")
      {
        effectObject			 =	battleMain.SpawnParticle(actionDefine.hit[iHit].particleName, MonoDependency);
      }
    }

    // A direct hit deals damage at once. A hit with ratio 0 only shows its effect.
    if (actionDefine.hit[iHit].type == AS_HitType.DIRECT_HIT)
    {
      if (effectObject)
      {
        effectObject.transform.position = effectEndPos;
      }

      if (actionDefine.hit[iHit].ratio > 0 && oppositeObject != null)
      {
        AS_BattleCharacterClass cBat = oppositeObject.GetComponent<AS_BattleCharacterClass>(); 
        // A target that has fully faded takes no damage.
        if (cBat && !cBat.IsDisappear()) 
        {
          cBat.Damage( this, damage, isCritical, isKiller, isDestroyBarrier, effectEndPos); 
        }
      }
    }
    else if (actionDefine.hit[iHit].type == AS_HitType.SHOT_HIT)
    {
      // A projectile needs an effect object to tween. Without one, the hit logs and deals no
      // damage.
      if (!effectObject)
      {
        AS_Log.Error("Char ID:" + charID + " action:" + actionDefine.actionID + " hit:" + iHit + " create  effect FAIL. Please check!");
        return;
      }
      effectObject.transform.position = effectStartPos;
      if (actionDefine.hit[iHit].ratio > 0)
      {
        // Travel time is moveFrame at 30 fps, so 15 frames take 0.5 s. The damage arguments ride
        // with the tween to ShotComplete.
        TweenParms parms = new TweenParms().Prop("position", effectEndPos).Ease(EaseType.Linear).OnComplete(ShotComplete,
          new object[]{this, slot, damage, isCritical, isKiller, isDestroyBarrier, effectEndPos});
        HOTween.To(effectObject.transform, actionDefine.hit[iHit].moveFrame/30.0f, parms); 
      }
      else
      {
        // With ratio 0 the projectile flies without dealing damage.
        TweenParms parms = new TweenParms().Prop("position", effectEndPos).Ease(EaseType.Linear);
        HOTween.To(effectObject.transform, actionDefine.hit[iHit].moveFrame/30.0f, parms); 
      }
    }
    // Particle effects need StartParticle. Animated ones play as soon as they spawn.
    if (actionDefine.hit[iHit].effectType != AS_BattleMainBaseClass.EFFECT_TYPE.ANIME_EFFECT) 
      battleMain.StartParticle(effectObject, MonoDependency); 
  }

  /// <summary>
  /// Plays a support effect from the current action's hit on a character. The effect sits at the
  /// character's current position with the hit's offset and jitter. No damage is dealt.
  /// </summary>
  private void ProcActionSupport(int iHit, GameObject oppositeObject) 
  { 
    if (oppositeObject == null) 
      return; 

    AS_BattleCharacterClass cBat = oppositeObject.GetComponent<AS_BattleCharacterClass>(); 
    if (!cBat) 
    { 
      AS_Log.Error("Attack AS_BattleCharacterClass not exist"); 
      return; 
    } 
 
    float dir = 1; 
    if (selfSide == AS_Side.ENEMY_SIDE) 
      dir  = -1; 

    Vector3 terrainShotTargetPos			 =	cBat.originalPos; 
    terrainShotTargetPos		 +=	new Vector3(dir*-3, 0, 0); 

    float posStartX	 =	gameObject.transform.position.x + dir * curAction.hit[iHit].startPosX; 
    float posStartY	 =	gameObject.transform.position.y + curAction.hit[iHit].startPosY;
    float posStartZ	 =	gameObject.transform.position.z + curAction.hit[iHit].startPosZ;

    // The x offset and its jitter are mirrored for enemies, as in DoActionHit.
    float posX	 =	oppositeObject.transform.position.x + dir * (curAction.hit[iHit].posX + Random.Range(-1.0f * curAction.hit[iHit].range, curAction.hit[iHit].range));
    float posY	 =	oppositeObject.transform.position.y + curAction.hit[iHit].posY +
      Random.Range(-1.0f * curAction.hit[iHit].range, curAction.hit[iHit].range); 
    float posZ	 =	oppositeObject.transform.position.z + curAction.hit[iHit].posZ;  
 
    bool MonoDependency			 =	false; 
    GameObject effectObject			 =	null; 
    if (curAction.hit[iHit].effectType == AS_BattleMainBaseClass.EFFECT_TYPE.ANIME_EFFECT) 
    { 
      if (curAction.hit[iHit].effect >= 0) 
      { 
        AS_BattleBodyEffectList body		 =	 AS_BattleBodyEffectTable.Instance.effectTable[charID]; 
        int iSpriteSheet		 =	curAction.hit[iHit].effectFileID; 

        AS_Side effectSide = selfSide;
        if (curAction.hit[iHit].noFlip)
        {
          effectSide = AS_Side.PLAYER_SIDE;
        }
        effectObject			 =	battleMain.SpawnEffect( effectSide, body.GetEffectFile(iSpriteSheet), curAction.hit[iHit].effect, MonoDependency);
      }
    } 
    else 
    { 
      if (curAction.hit[iHit].particleName != "") 
      { 
        effectObject			 =	battleMain.SpawnParticle(curAction.hit[iHit].particleName, MonoDependency); 
      } 
    }
    if (!effectObject)
    {
      AS_Log.Error("Char ID:" + charID + " action:" + curAction.actionID + " hit:" + iHit + " create  effect FAIL. Please check!");
      return; 
    }

    effectObject.transform.position = new Vector3(posX, posY, posZ); 
    if (curAction.hit[iHit].effectType != AS_BattleMainBaseClass.EFFECT_TYPE.ANIME_EFFECT) 
      battleMain.StartParticle(effectObject, MonoDependency); 
  } 
 
  /// <summary>
  /// Builds the skill instances for the current action. An explicit skill ID wins. Otherwise action
  /// 2 uses action2SkillID from InitAttribute. All four instances are cleared first, so an action
  /// without a skill runs with none.
  /// </summary>
  private void CheckActionSkill()
  { 
    AS_SkillDefine skillDefine = null;

    if (curSkillID != 0)
    {
      skillDefine				 =	AS_SkillTable.Instance.GetSkillDefine(curSkillID);
    }
    else if (curAction.actionID == 2 && action2SkillID != 0)
    {
      skillDefine				 =	AS_SkillTable.Instance.GetSkillDefine(action2SkillID);
    }

    AS_BattleCharacterClass esClass = gameObject.GetComponent<AS_BattleCharacterClass>();
    curSkillInstance				 =	null;
    preFunctionInstance				 =	null;
    postFunctionInstance			 =	null;
    hitFunctionInstance				 =	null;
    if (skillDefine != null)
    {
      curSkillInstance				 =	new AS_SkillInstance(esClass, skillDefine);
      if (skillDefine.preFunction != null)
      {
        preFunctionInstance			 =	new AS_SkillInstance(esClass, skillDefine.preFunction);
        // The pre and post functions take the skill's ID and their own support types. The hit
        // function is given neither.
        preFunctionInstance.ID = skillDefine.ID;
        preFunctionInstance.supportType = AS_SupportInstanceType.AS_PRE_SKILL_INSTANCE;
      }
      if (skillDefine.postFunction != null)
      {
        postFunctionInstance			 =	new AS_SkillInstance(esClass, skillDefine.postFunction);
        postFunctionInstance.ID = skillDefine.ID;
        postFunctionInstance.supportType = AS_SupportInstanceType.AS_POST_SKILL_INSTANCE;
      }
      if (skillDefine.hitFunction != null)
      {
        hitFunctionInstance				 =	new AS_SkillInstance(esClass, skillDefine.hitFunction);
      }
    }
  }

  /// <summary>
  /// Resets the damage record of every slot, then fills it for each slot the action area covers.
  /// Slots outside the area keep zero damage and no flags, and so does every slot for a non-attack
  /// action.
  /// </summary>
  private void CalculateAllTargetTotalDamage()
  {
    for (int i=0; i<AS_BattleDefine.MAX_BATTLE_SLOT; i++)
    {
      curActionDamageInfo[i].totalDamage = 0.0f;
      curActionDamageInfo[i].totalNoDefenceDamage = 0.0f;
      curActionDamageInfo[i].isCritical = false;
      curActionDamageInfo[i].isKiller = false;
      curActionDamageInfo[i].isDestroyBarrier = false;
    }
    curActionTotalDamage = 0.0f; 
    // The action type decides whether damage is dealt. When a skill is attached, the skill's type
    // decides instead.
    bool isActionValid = curAction.actionType == AS_ActionType.ATTACK;
    if (curSkillInstance != null)
    {
      isActionValid = curSkillInstance.GetSkillType() == AS_SkillType.ATTACK;
    }
    if (isActionValid)
    {
      AS_ActionArea actionArea = curAction.actionArea;
      if (actionArea == AS_ActionArea.SINGLE) 
      { 
        // SINGLE uses the slot the attacker chose in InternalAttack.
        CalculateSingleTotalDamage(targetSlotID);
      }
      else if (actionArea == AS_ActionArea.ROW)
      {
        int row = AS_Define.FindRowBySlot(selfSlotID);
        int count				 =	AS_AreaTarget.slot[(int)actionArea].GetLength(0);
        for (int index=0;index<count;++index)
        {
          // Same row rule as ProcDirectHitShotHit.
          int slot			 =	row + AS_AreaTarget.slot[(int)actionArea][index];
          CalculateSingleTotalDamage(slot);
        }
      }
      else
      {
        int count				 =	AS_AreaTarget.slot[(int)actionArea].GetLength(0);
        for (int index=0;index<count;++index)
        {
          int slot			 =	AS_AreaTarget.slot[(int)actionArea][index];
          CalculateSingleTotalDamage(slot);
        }
      }
      AS_Log.Log("curActionTotalDamage: " + curActionTotalDamage);
    }
  }
  /// <summary>
  /// Computes one target's total damage for this action in a fixed chain. It starts from Atk
  /// against halved defence, applies the power percentage, adds flat and HP-based amounts, then
  /// multiplies by charge, element, chain, damage factors, abilities, critical and raid, and
  /// finally applies HP-percentage overrides. The result goes to curActionDamageInfo for the
  /// target's slot and lowers the target's predicted newHP.
  /// </summary>
  private void CalculateSingleTotalDamage(int iSlot)
  {
    // Targets come from the opposing side here, whatever m_actionSide holds. An empty slot adds
    // nothing.
    GameObject oppositeObject		 =	battleMain.GetCharObject((int)oppSide, iSlot);
    if (oppositeObject == null)
      return;
    AS_BattleCharacterClass oppositeChar = oppositeObject.GetComponent<AS_BattleCharacterClass>(); 
    if (oppositeChar == null) 
      return;
    // defaultValue applies to every target the hit function does not cover.
    AS_DamageOverride damageOverride = AS_DamageOverride.defaultValue;
    // The hit function changes damage only for a target on which its condition holds. Other
    // targets keep the default override.
    if (hitFunctionInstance != null && hitFunctionInstance.ConditionValid(oppositeChar) && hitFunctionInstance.skillDefine.damageOverride != null)
    {
      damageOverride = hitFunctionInstance.skillDefine.damageOverride;
    }

    float actionPower		 =	curAction.power;
    // A skill power above 0 replaces the action's power.
    if (curSkillInstance != null && curSkillInstance.skillDefine.power > 0)
    {
      actionPower = curSkillInstance.skillDefine.power;
    }

    // An override power of 100 means no override. Any other value replaces both the action's power
    // and the skill's power.
    if (damageOverride.actionPower != 100)
    {
      actionPower			 =	damageOverride.actionPower;
    }

    int oppositeDef			 =	oppositeChar.Def;
    if (attackRaceDefOverrideList.Count > 0)
    {
      foreach (AS_AttributeOverride defOverride in attackRaceDefOverrideList)
      {
        // A race can match several overrides. Each one can only lower the defence used, so the
        // smallest cap wins. An override value of 0 drops the defence to zero.
        if (defOverride.conditionValue == oppositeChar.charDefine.race || defOverride.conditionValue == oppositeChar.charDefine.race2)
        {
          // Example: Def 400 with an override of 0.5 caps the defence at 200. A second match with
          // 0 lowers it to 0.
          int maxDef = (int)(oppositeChar.Def * defOverride.overrideValue);
          if (oppositeDef > maxDef)
          {
            oppositeDef = maxDef;
          }
        }
      }
    }

    AS_Log.Log("===### CharID: " + charID + " Atk:" + Atk + ". target slot:" + oppositeChar.selfSlotID +
      " Def:" + oppositeDef + " action power:" + curAction.power + " overrided power:" + actionPower + " ###===");

    // Defence counts at half strength and the result never goes below zero. With Atk 1000 and Def
    // 400 this gives 1000 - 200 = 800.
    float rawDamage			 =	Atk - oppositeDef * 0.5f;	// consider the def
    if (rawDamage < 0)
    {
      rawDamage			 =	0;
    }
    // Action power is a percentage. With rawDamage 800 and power 150 the result is 800 * 1.5 =
    // 1200. The no-defence value uses Atk alone, so the same numbers give 1500.
    float rawTotalDamage		 =	rawDamage * actionPower * 0.01f;
    float rawTotalNoDefenceDamage		 =	Atk * actionPower * 0.01f;
    // A fixed damage replaces both the defended and the undefended value. The additions below
    // still stack on it.
    if (damageOverride.fixedDamage > 0)
    {
      rawTotalDamage = damageOverride.fixedDamage;
      rawTotalNoDefenceDamage = damageOverride.fixedDamage;
      AS_Log.Log("***** Fixed damage:" + rawTotalDamage);
    }
    if (damageOverride.additionFixedDamage > 0)
    {
      rawTotalDamage += damageOverride.additionFixedDamage;
      rawTotalNoDefenceDamage += damageOverride.additionFixedDamage;
      AS_Log.Log("***** Addition Fixed damage:" + damageOverride.additionFixedDamage);
    }
    if (damageOverride.HPExchangeDamageRate > 0)
    {
      // The HP used here was snapshotted when the action started. HP lost during the action does
      // not change it.
      int exDiff = (int)(hpBeforeAction * damageOverride.HPExchangeDamagePercent * 0.01f);
      // Example: hpBeforeAction 2000 with percent 10 gives 200, and rate 3 turns that into 600.
      int exDamage = exDiff * damageOverride.HPExchangeDamageRate;
      rawTotalDamage += exDamage;
      rawTotalNoDefenceDamage += exDamage;
      AS_Log.Log("***** HP Exhange damage:" + exDamage);
    }
    if (damageOverride.HPLossDamageRate > 0)
    {
      // This uses the attacker's current HP. MaxHP 1000 with HP 400 means 600 lost, and rate 2
      // adds 1200.
      int hpLoss = MaxHP - HP;
      int hpLossDamage = hpLoss * damageOverride.HPLossDamageRate;
      rawTotalDamage += hpLossDamage;
      rawTotalNoDefenceDamage += hpLossDamage;
      AS_Log.Log("***** HP Loss damage:" + hpLossDamage);
    }
    // From here on, lastTotalDamage takes each multiplier directly. It is the value the hits will
    // deal.
    float lastTotalDamage = rawTotalDamage;
 
    if (AS_GlobalData.Instance.abilityEnabled)
    {
      // Both factor sets are reset before each target's calculation. The ability bonuses therefore
      // apply per target and are rolled again for every target.
      abilityFactor.Reset();
      oppositeChar.abilityFactor.Reset();
      // An ATTACK ability needs both its rate roll and its condition against this target.
      foreach (AS_AbilityDefine ability in abilityList)
      {
        if (ability.applyType == AS_AbilityApplyType.ATTACK)
        {
          if (ability.CheckRate())
          {
            AS_Log.Log("Attack Char: " + charID + " Ability: " + ability.ID + " rate HAVE triggered");
            if (ability.ConditionValid(this, oppositeChar))
            {
              AS_Log.Log("Attack Char: " + charID + " Ability: " + ability.ID + " Condition VALID");
              ability.Apply(this);
            }
          }
          else
          {
            AS_Log.Log("Attck Char: " + charID + " Ability: " + ability.ID + " rate NOT triggered");
          }
        }
      }
      if (oppositeChar != null)
      {
        // The target's DEFENCE abilities are checked the same way, with the roles swapped.
        foreach (AS_AbilityDefine ability in oppositeChar.abilityList)
        {
          if (ability.applyType == AS_AbilityApplyType.DEFENCE)
          {
            if (ability.CheckRate())
            {
              AS_Log.Log("Defence Char: " + oppositeChar.charID + " Ability: " + ability.ID + " rate HAVE triggered");
              if (ability.ConditionValid(oppositeChar, this))
              {
                AS_Log.Log("Defence Char: " + oppositeChar.charID + " Ability: " + ability.ID + " Condition VALID");
                ability.Apply(oppositeChar);
              }
            }
            else
            {
              AS_Log.Log("Defence Char: " + oppositeChar.charID + " Ability: " + ability.ID + " rate NOT triggered");
            }
          }
        }
      }
    }

    // This collects every later multiplier in one product so that it can also be applied to
    // rawTotalDamage and rawTotalNoDefenceDamage at the end. lastTotalDamage takes each factor
    // directly as it goes.
    float rawTotalNoDefenceLastTotalDamage = 1;

    if (isCharge)
    {
      // The charge bonus adds the ability's charge add to the base charge power.
      float chargeFactor = chargePower + abilityFactor.ChargePowerAdd;
      // Example: chargePower 1.5 plus a ChargePowerAdd of 0.5 gives a factor of 2, which doubles
      // the damage.
      rawTotalNoDefenceLastTotalDamage *= chargeFactor;
      lastTotalDamage *= chargeFactor;
    }

    if (oppositeChar.isCharge)
    {
      // A charging defender scales incoming damage by its charge defence factor.
      rawTotalNoDefenceLastTotalDamage *= oppositeChar.chargeDefenceFactor;
      lastTotalDamage *= oppositeChar.chargeDefenceFactor;
    }

    // The element multiplier is the table entry for the attacker's element1 against the target's
    // element1. GetElementPower reads the same entry.
    lastTotalDamage *= AS_ElementPower.power[(int)element1, (int)oppositeChar.element1];
    rawTotalNoDefenceLastTotalDamage *= AS_ElementPower.power[(int)element1, (int)oppositeChar.element1];

    // The chain bonus is skipped when a fixed damage override is set, and for action IDs below 2.
    if (damageOverride.fixedDamage == 0 && curAction.actionID >= 2)
    {
      lastTotalDamage *= battleMain.chainSuperFactor;
      rawTotalNoDefenceLastTotalDamage *= battleMain.chainSuperFactor;
    }

    if (damageOverride.chainSkillTable != 0)
    {
      // Counts the chain characters that pass every filter. An empty filter list does not filter
      // at all.
      int chainSkillCounter = 0;
      foreach (int charID in battleMain.chainSkillCharIDList)
      {
        AS_CharacterDefine charDef = AS_CharacterTable.Instance.characterTable[charID];
        if (damageOverride.chainSkillCharTypeList.Count > 0 && !damageOverride.chainSkillCharTypeList.Contains((int)charDef.type1))
        {
          continue;
        }
        if (damageOverride.chainSkillRaceList.Count > 0 && !damageOverride.chainSkillRaceList.Contains(charDef.race) && !damageOverride.chainSkillRaceList.Contains(charDef.race2))
        {
          continue;
        }
        if (damageOverride.chainSkillCharIDList.Count > 0 && !damageOverride.chainSkillCharIDList.Contains(charID))
        {
          continue;
        }
        if (damageOverride.chainSkillNotCharIDList.Count > 0 && damageOverride.chainSkillNotCharIDList.Contains(charID))
        {
          continue;
        }
        chainSkillCounter++;
      }
      AS_Log.Log("### damageOverride.chainSkillTable: " + damageOverride.chainSkillTable + " chainSkillCounter: " + chainSkillCounter);
      AS_ChainSkillFactor chainSkillFactor = AS_ChainSkillFactorTable.Instance.GetChainSkillFactor(damageOverride.chainSkillTable);
      if (chainSkillFactor != null && chainSkillCounter > 0)
      {
        // damageUp is indexed by the count of matching chain characters minus one. One match uses
        // entry 0. The guard on chainSkillCounter > 0 keeps the index from going to -1.
        lastTotalDamage *= chainSkillFactor.damageUp[chainSkillCounter - 1];
        rawTotalNoDefenceLastTotalDamage *= chainSkillFactor.damageUp[chainSkillCounter - 1];
        AS_Log.Log("### damageUp: " + chainSkillFactor.damageUp[chainSkillCounter - 1]);
      }
    }

    // The target's damage factor, the attacker's attack factor and both ability factors multiply
    // in turn.
    lastTotalDamage *= oppositeChar.DamageFactor;
    rawTotalNoDefenceLastTotalDamage *= oppositeChar.DamageFactor;
 
    lastTotalDamage *= AttackDamageFactor;
    rawTotalNoDefenceLastTotalDamage *= AttackDamageFactor;

    lastTotalDamage *= abilityFactor.AttackDamageFactor;
    lastTotalDamage *= oppositeChar.abilityFactor.DefenceDamageFactor;

    rawTotalNoDefenceLastTotalDamage *= abilityFactor.AttackDamageFactor;
    rawTotalNoDefenceLastTotalDamage *= oppositeChar.abilityFactor.DefenceDamageFactor;

    float rate				 =	criticalRate; 
    rate				 +=	abilityFactor.CriticalRateUp;
    bool isCritical			 =	false;
    // criticalRate is a percentage, and it is compared on a 0..9999 scale. A rate of 5 gives 500,
    // and draws 0..500 succeed, which is 501 out of 10000, about 5.01%. A rate of 100 or more
    // always crits.
    int iRand				 =	(int)(rate * 100); 
    int iRand2				 =	Random.Range(0, 10000); 
    if (iRand >= iRand2) 
    {
      isCritical			 =	true;
      float power			 =	criticalPower + abilityFactor.CriticalPowerAdd;
      // The critical multiplier comes after every other factor except the raid factor.
      lastTotalDamage		 *=	power; 
      rawTotalNoDefenceLastTotalDamage		 *=	power;
    }

    if (selfSide == AS_Side.PLAYER_SIDE)
    {
      // Each raid battle adds 10% to player damage. A count of 3 gives a factor of 1.3.
      float raidFactor = 1.0f + 0.1f * AS_QuestPrediction.Instance.raidBattleCount;
      if (raidFactor > 1.0f)
      {
        lastTotalDamage *= raidFactor;
        rawTotalNoDefenceLastTotalDamage *= raidFactor;
      }
    }

    // Only these two values receive the combined multiplier. The value stored for the hit is
    // lastTotalDamage, not rawTotalDamage.
    rawTotalDamage *= rawTotalNoDefenceLastTotalDamage;
    rawTotalNoDefenceDamage *= rawTotalNoDefenceLastTotalDamage;
    // A percentage-of-HP override replaces everything computed above, including the critical flag.
    // It uses the predicted newHP, so earlier hits in the same action already lower the base.
    if (damageOverride.hpPercentageDamage > 0)
    {
      isCritical = false;
      lastTotalDamage = oppositeChar.newHP * damageOverride.hpPercentageDamage * 0.01f;
      if (damageOverride.hpPercentageDamageLimit > 0 && oppositeChar.abilityFactor.isDefenceWithHPPercentageDamageLimit)
      {
        // The cap applies only when the defender's ability enables it. Otherwise the percentage
        // damage is unlimited.
        lastTotalDamage = lastTotalDamage >= damageOverride.hpPercentageDamageLimit ? damageOverride.hpPercentageDamageLimit : lastTotalDamage;
      }
      rawTotalNoDefenceDamage = lastTotalDamage;
      AS_Log.Log("***** hpPercentageDamage:" + damageOverride.hpPercentageDamage + ",  totalDamage: " + lastTotalDamage);
    }
    if (damageOverride.additionHPPercentageDamage > 0)
    {
      int percentageDamage = (int)(oppositeChar.newHP * damageOverride.additionHPPercentageDamage * 0.01f);
      if (damageOverride.additionHPPercentageDamageLimit > 0 && oppositeChar.abilityFactor.isDefenceWithHPPercentageDamageLimit)
      {
        percentageDamage = percentageDamage >= damageOverride.additionHPPercentageDamageLimit ? damageOverride.additionHPPercentageDamageLimit : percentageDamage;
      }
      lastTotalDamage += percentageDamage;
      rawTotalNoDefenceDamage += percentageDamage;
      AS_Log.Log("***** Addition HP Percentage damage:" + percentageDamage);
    }
    AS_Log.Log("### Total damage: " + lastTotalDamage + " isCritical: " + isCritical);
    AS_Log.Log("### lastTotalDamage: " + rawTotalDamage + " isCritical: " + isCritical);
    AS_Log.Log("### totalNoDefenceDamage: " + rawTotalNoDefenceDamage);
    // Stored as a float. DoActionHit splits it by hit ratio and truncates each share.
    curActionDamageInfo[oppositeChar.selfSlotID].totalDamage = lastTotalDamage;
    curActionDamageInfo[oppositeChar.selfSlotID].isCritical = isCritical;
    // isKiller changes only when the effect is enabled. Otherwise it keeps the false set at the
    // start of the calculation.
    if (abilityFactor.AttackDamageEffectEnabled)
    {
      curActionDamageInfo[oppositeChar.selfSlotID].isKiller = abilityFactor.AttackDamageFactor > 1.0f;
    }
    // Either the ability or the override can set the barrier-breaking flag.
    if (abilityFactor.DestroyBarrier || damageOverride.DestroyBarrier)
    {
      curActionDamageInfo[oppositeChar.selfSlotID].isDestroyBarrier = true;
    }

    curActionTotalDamage += lastTotalDamage; 
    // newHP is the HP predicted after this action. It is lowered here, before any hit plays, so
    // later calculations in the same action see it. It is clamped at 0.
    oppositeChar.newHP -= (int)lastTotalDamage;
    if (oppositeChar.newHP <= 0)
    {
      oppositeChar.newHP = 0;
    }
  }

  /// <summary>
  /// Runs one action over time. It picks the clip and computes all damage up front. Each frame it
  /// checks whether the next hit's frame has come, and it stops once the hit frames and the clip
  /// are done. It then applies the skill, launches terrain, spawns, releases the target and calls
  /// Back.
  /// </summary>
  IEnumerator CoStartAction()
  { 
    // Snapshot read by the HPExchange damage in CalculateSingleTotalDamage.
    hpBeforeAction = HP;
    curTime = 0.0f; 
    curFrame = 0; 
    curHit = 0; 
 
    gameObject.animation.Stop(); 
    // Attack1 is the default clip. A non-empty actionAniName replaces it.
    string curAniName = aniName[(int)AS_AniID.ATTACK];
    if (curAction.actionAniName != "")
    {
      curAniName = curAction.actionAniName;
    }
    AnimationClip curClip;
    // A missing clip falls back to Stand, which then also serves for the end-of-action check.
    if (gameObject.animation.GetClip(curAniName))
    {
      gameObject.animation.Play(curAniName);
      curClip = gameObject.animation.GetClip(curAniName);
    }
    else
    {
      AS_Log.Warning("ERROR to call gameObject.animation.Play(" + curAniName + ")");
      gameObject.animation.Play(aniName[(int)AS_AniID.STAND]);
      curClip = gameObject.animation.GetClip(aniName[(int)AS_AniID.STAND]);
    }
    // 0 play normal attack voice 
    if (curAction.actionID != 2)
    {
      // A draw of 0..25 out of 0..99 gives about a 26% chance of an attack voice. Action 2 never
      // plays it.
      int randValue = Random.Range(0, 100);
      if (randValue <= 25)
      {
        battleMain.PlayVoice(charID, AS_VoiceType.ATTACK);
      }
    }
 
    if (curAction.hit != null) 
    { 
      int maxHitFrame			 =	0;
 
      // Example: a last hit at frame 20 that is a shot with 10 travel frames gives 30, so the
      // action lasts at least 1 s.
      int maxHit				 =	curAction.hit.Count; 
      if (maxHit > 0)
      { 
        // The action is expected to end after its last hit frame. For a projectile, the hit frame
        // plus its travel frames is used.
        maxHitFrame			 =	curAction.hit[maxHit-1].frame;
        if (curAction.hit[maxHit-1].type == AS_HitType.SHOT_HIT)
        {
          maxHitFrame		 +=	curAction.hit[maxHit-1].moveFrame;
        }
      } 
      // The skill instances must exist before damage is calculated, because the hit function's
      // damage override is read during the calculation.
      CheckActionSkill();
      CalculateAllTargetTotalDamage(); // 2 calculate totalDamage 
      // This side is used for hits in this action. It switches to the own side for skills aimed at
      // self or allies.
      m_actionSide = oppSide;
      if (curSkillInstance != null)
      {
        if (curSkillInstance.skillDefine.targetType == AS_SkillTargetType.SELF
          || curSkillInstance.skillDefine.targetType == AS_SkillTargetType.TEAM
          || curSkillInstance.skillDefine.targetType == AS_SkillTargetType.ALLY
          || curSkillInstance.skillDefine.targetType == AS_SkillTargetType.TEAM_EXCLUDE_SELF)
        {
          m_actionSide = selfSide;
        }
      }
      if (maxHit == 0 && preFunctionInstance != null)
      {
        ProcSkillAndHPUpdateEvent(preFunctionInstance);
      }
      while (true) 
      { 
        yield return null; 
 
        if (isPause) 
        { 
          continue; 
        } 
        curTime			 +=	Time.deltaTime; 
        // Example: 0.5 s into the action gives frame 15.
        curFrame		 =	(int)(curTime * 30); 
   
        // At most one hit fires per frame, even when several hit frames have already passed. Hits
        // with a negative frame never fire, and they block every hit after them.
        if ( curHit < maxHit && curAction.hit[curHit].frame >= 0 && curAction.hit[curHit].frame <= curFrame ) 
        {
          // The pre-function runs just before the first hit. When the action has no hits it runs
          // up front instead, in the block above.
          if (curHit == 0 && preFunctionInstance != null)
          {
            ProcSkillAndHPUpdateEvent(preFunctionInstance);
          }
					
          // Hits go to m_actionSide, which was set above from the skill's target type.
          AS_Side side			                  =	m_actionSide; 
 
          if (curAction.hit[curHit].type == AS_HitType.SELF_EFFECT) 
          { 
            ProcSelfEffect(); 
          } 
          else if (curAction.hit[curHit].type == AS_HitType.TEAM_EFFECT) 
          { 
            ProcTeamEffect(curAction); 
          } 
          else
          {
            // targetSlotID matters only for SINGLE areas.
            ProcDirectHitShotHit(curAction, side, targetSlotID); 
          }
          // Each hit can shake the camera and play a sound once, when it fires.
          if (curAction.hit[curHit].shakeID > 0)
          {
            battleMain.ShakeCamera(curAction.hit[curHit].shakeID);
          }
          if (curAction.hit[curHit].soundName != "")
          {
            battleMain.PlaySound(curAction.hit[curHit].soundName);
          }
          // Advancing curHit is what lets the next frame test the next hit.
          curHit++;
        } 
        // A non-looping clip ends the action once it stops playing after the last hit. If it is
        // still playing, the action ends when curFrame passes the clip length. A looping or
        // missing clip ends the action right after the last hit frame.
        if (curClip != null && curClip.wrapMode != WrapMode.Loop)
        {
          if (curFrame > maxHitFrame)
          {
            if (!gameObject.animation.isPlaying)
            {
              break;
            }
            else
            {
              if (curFrame > curClip.length * 30)
              {
                AS_Log.Warning("CHECK: StartAction: Char: charID:" + charID + ", actionID:" + curAction.actionID + 
                               " action stop by curClip.length : " + curClip.length);
                break;
              }
            }
          }
        }
        else
        {
          if (curFrame > maxHitFrame)
          {
            break;
          }
        }
      } 
    } 
    else 
    { 
      // Without a hit list, no damage is computed and no skill instances are rebuilt. The
      // coroutine just waits for the clip to stop.
      while (true) 
      { 
        yield return null; 
 
        if (gameObject.animation.isPlaying)
        { 
          continue; 
        } 
        break; 
      } 
 
    } 

    // Skill effects and the HP update are applied only after every hit has played. The
    // post-function is applied after the main skill.
    if (!AS_GlobalData.Instance.isDebugDamageNotFinalize)
    {
      ProcSkillAndHPUpdateEvent(curSkillInstance);

      if (postFunctionInstance != null)
      {
        ProcSkillAndHPUpdateEvent(postFunctionInstance);
      }
    }
    // The terrain state goes to the opposing side once the skills have been applied.
    if (curTerrainStateID != 0)
    {
      battleMain.LaunchTerrainState(oppSide, curTerrainStateID);
    }

    if (enemySpawn != null)
    { 
      // The spawn passes this character's own ID as the mother ID.
      int motherCharID			 =	charID; 
      battleMain.SpawnChar((AS_Side)selfSide, motherCharID, enemySpawn);
    } 
    if (curAction.dimBG)
    {
      battleMain.EndOverlay();
    }
    // This releases the hold taken in InternalAttack, which lets a dead target begin its fade.
    targetClass.refCount--;
    targetObject = null;
    targetClass = null;
    // -1 marks that no target is held.
    targetSlotID = -1;
    Back();
  }

  /// <summary>
  /// Runs when a projectile reaches its end point. The arguments come from the array built in
  /// DoActionHit. The target is whatever character is now at that slot on the opposing side.
  /// </summary>
  private void ShotComplete(TweenEvent e)
  {
    if (e.parms == null)
    {
      AS_Log.Error("ERROR: ShotComplete parameters is null");
      return;
    }
    // The argument order must match the array built in DoActionHit: attacker, slot, damage,
    // critical, killer, destroy-barrier, position.
    AS_BattleCharacterClass attacker = (AS_BattleCharacterClass)((object[])(e.parms))[0];
    int slot = (int)((object[])(e.parms))[1];
    int damage = (int)((object[])(e.parms))[2];
    bool isCritical = (bool)((object[])(e.parms))[3];
    bool isKiller = (bool)((object[])(e.parms))[4];
    bool isDestroyBarrier = (bool)((object[])(e.parms))[5];
    Vector3 pos = (Vector3)((object[])(e.parms))[6];

    // The target is looked up again by slot when the shot lands, so a character that has left or
    // faded meanwhile takes no damage.
    GameObject targetObject		 =	battleMain.GetCharObject((int)oppSide, slot);
    if (targetObject != null)
    { 
      AS_BattleCharacterClass cBat = targetObject.GetComponent<AS_BattleCharacterClass>(); 
      if (cBat && !cBat.IsDisappear()) 
      { 
        cBat.Damage( attacker, damage, isCritical, isKiller, isDestroyBarrier, pos); 
      } 
    } 
  }

  /// <summary>
  /// Returns the character home after an action. Clearing isCharge here means a charge boosts only
  /// the next action. NORMAL_MOVE arcs back, FLASH_MOVE fades out and in, and any other position
  /// finishes at once. Each path ends in BackComplete.
  /// </summary>
  public void Back() 
  {
    ResetCharge();
    gameObject.animation.Stop(); 
    gameObject.animation.Play(aniName[(int)AS_AniID.STAND]); 
    if (curAction.position == AS_ActionPos.NORMAL_MOVE)
    { 
      // The shadow is unparented so it can follow its own flat path home while the body arcs.
      // ShadowBackComplete parents it again.
      shadowObject.transform.parent = null;
      // Both the body and the shadow take 0.3 s, so they arrive together.
      float time = 0.3f;
      Vector3[] path		 =	new Vector3[2];
      // The return arc peaks 5 units above a point a quarter of the way from home toward the
      // current position.
      path[0]				 =	Vector3.Lerp(originalPos, gameObject.transform.position, 0.25f) + new Vector3(0, 5, 0);
      path[1]				 =	originalPos;
      TweenParms parms		 =	new TweenParms().Prop("position", new PlugVector3Path(path, PathType.Curved)).Ease(EaseType.EaseInOutSine)
                    .OnComplete(BackComplete);
      HOTween.To(gameObject.transform, time, parms);

      Vector3[] shadowPath		 =	new Vector3[2];
      // The shadow uses the same start and end points without the lift, so it stays on the ground.
      shadowPath[0]				 =	Vector3.Lerp(originalPos, gameObject.transform.position, 0.25f);
      shadowPath[1]				 =	originalPos;
      TweenParms shadowParms		 =	new TweenParms().Prop("position", new PlugVector3Path(shadowPath, PathType.Curved)).Ease(EaseType.EaseInOutSine)
        .OnComplete(ShadowBackComplete);
      HOTween.To(shadowObject.transform, time, shadowParms);

    } 
    else if (curAction.position == AS_ActionPos.FLASH_MOVE) 
    { 
      // Fades out over 0.5 s. FlashOutBackComplete then teleports home and fades in over 0.3 s.
      float time			 =	0.5f; 
      Color fadeColor		 =	gameObject.renderer.material.color; 
      fadeColor.a			 =	0;
      TweenParms parms		 =	new TweenParms().Prop("color", fadeColor).OnComplete(FlashOutBackComplete);
      HOTween.To(gameObject.renderer.material, time, parms); 
    }
    else
    {
      BackComplete();
    }
  }
  /// <summary>
  /// Moves home while invisible and fades back in.
  /// </summary>
  public void FlashOutBackComplete() 
  { 
    gameObject.transform.position = originalPos;
    float time			 =	0.3f; 
    Color fadeColor		 =	gameObject.renderer.material.color; 
    fadeColor.a			 =	1;

    TweenParms parms		 =	new TweenParms().Prop("color", fadeColor).OnComplete(FlashInBackComplete);
    HOTween.To(gameObject.renderer.material, time, parms); 
  } 
 
  /// <summary>
  /// Ends the flash return.
  /// </summary>
  public void FlashInBackComplete() 
  { 
    BackComplete(); 
  }

  /// <summary>
  /// Sets the turn state once the character is home. It also runs the death path if the character
  /// ended the action with no HP.
  /// </summary>
  private void BackComplete() 
  
  { 
    // The character finishes for the turn only after turnActionMax actions. In skill debug mode it
    // stays ready to act.
    if (turnActionCount >= turnActionMax)
    {
      if (!AS_GlobalData.Instance.isDebugSkill)
      {
        state = AS_CharacterState.CHAR_FINISH;
      }
      else
      {
        state = AS_CharacterState.CHAR_WAIT;
      }
    }
    else
    {
      state = AS_CharacterState.CHAR_WAIT;
    }
    // A character that finishes its action with no HP enters the dead state here.
    // SetPlayerDeadState does nothing if it has already done so.
    if (HP <= 0)
    {
      HP = 0;
      SetPlayerDeadState();
    }
  }

  /// <summary>
  /// Reattaches the shadow under the body at local z -0.1.
  /// </summary>
  private void ShadowBackComplete() 
  { 
    shadowObject.transform.parent = gameObject.transform; 
    shadowObject.transform.localPosition = -Vector3.forward * 0.1f;
  }
  /// <summary>
  /// Rolls one drop for a hit on this enemy. The attacker's drop bonuses update the rate table
  /// first. A spark uses the spark table with money and soul bonuses, and an ordinary hit uses the
  /// hit table with stone bonuses only. The quantity stays 1 unless a stone range sets it.
  /// </summary>
  private void ProcHitSparkDrop(AS_BattleCharacterClass sourceChar, bool isSpark)
  {
    AS_DropType dropType = AS_DropType.INVALID;
    int dropValue = 1; 
    int quantity = 1; 
    if (isSpark)
    { 
      if (enemyDefine.sparkDrop != null)
      { 
        enemyDefine.sparkDrop.UpdateRateTable(sourceChar.sparkMoneyDropUp,
          sourceChar.sparkSoulDropUp,
          sourceChar.sparkSStoneDropUp,
          sourceChar.sparkRStoneDropUp); 
        // Slot 0 of the rate table is never chosen. The first later slot whose rate reaches the
        // draw is used.
        float randValue		 =	Random.Range(0, enemyDefine.sparkDrop.totalRate); 
        AS_Log.Log("###1 Spark drop: totalRate: " + enemyDefine.sparkDrop.totalRate + " randValue: " + randValue); 
        for (int i=1; i<AS_SparkDropDefine.TABLE_SIZE; i++) 
        { 
          if (randValue <= enemyDefine.sparkDrop.rateTable[i]) 
          { 
            dropType		 =	AS_SparkDropDefine.typeTable[i]; 
            AS_Log.Log("###1 Spark drop: type: " + dropType);
            if (dropType == AS_DropType.BS_STONE)
            { 
              // The maximum is inclusive here, hence the + 1 on the integer Random.Range.
              quantity		 =	Random.Range(enemyDefine.sparkDrop.bigSkillStoneMin, enemyDefine.sparkDrop.bigSkillStoneMax+1); 
            } 
            else if (dropType == AS_DropType.BR_STONE)
            { 
              quantity		 =	Random.Range(enemyDefine.sparkDrop.bigRecoverStoneMin, enemyDefine.sparkDrop.bigRecoverStoneMax+1); 
            } 
            break; 
          } 
        } 
      } 
    } 
    else
    { 
      if (enemyDefine.hitDrop != null)
      {
        // The first two bonuses are passed as 0 for ordinary hits.
        enemyDefine.hitDrop.UpdateRateTable(0,
          0,
          sourceChar.hitSStoneDropUp,
          sourceChar.hitRStoneDropUp); 
        float randValue		 =	Random.Range(0, enemyDefine.hitDrop.totalRate); 
        for (int i=1; i<AS_HitDropDefine.TABLE_SIZE; i++) 
        { 
          if (randValue <= enemyDefine.hitDrop.rateTable[i]) 
          { 
            dropType		 =	AS_HitDropDefine.typeTable[i]; 
            if (dropType == AS_DropType.S_STONE)
            { 
              // Example: min 1 and max 3 give 1, 2 or 3 stones.
              quantity		 =	Random.Range(enemyDefine.hitDrop.skillStoneMin, enemyDefine.hitDrop.skillStoneMax+1); 
            } 
            else if (dropType == AS_DropType.R_STONE)
            { 
              quantity		 =	Random.Range(enemyDefine.hitDrop.recoverStoneMin, enemyDefine.hitDrop.recoverStoneMax+1); 
            } 
            break; 
          } 
        } 
      } 
    }

    // Money, soul and exp drops take their amount from the quest prediction, not from the table.
    if (dropType == AS_DropType.MONEY)
    {
      dropValue = AS_QuestPrediction.Instance.drop.money;
    }
    else if (dropType == AS_DropType.SOUL)
    {
      dropValue = AS_QuestPrediction.Instance.drop.soul;
    }
    else if (dropType == AS_DropType.EXP)
    {
      dropValue = AS_QuestPrediction.Instance.drop.exp;
    }

    // INVALID means no row matched or the table was missing.
    if (dropType != AS_DropType.INVALID)
    { 
      battleMain.SpawnDrop((int)dropType, dropValue, quantity, gameObject.transform.position); 
    } 
  } 

  /// <summary>
  /// Applies one landed hit to this character. Outside editing, the barrier absorbs first and HP
  /// below zero turns into overkill and death. Enemies then roll sparks, overkill rewards and
  /// drops, and the HP bar and checksums update. The hit animation, the damage number and any
  /// reflection happen in both cases.
  /// </summary>
  public void Damage(AS_BattleCharacterClass sourceChar, int damage, bool isCritical, bool isKiller, bool isDestroyBarrier, Vector3 pos)
  {
    // Real time keeps the spark window free of time scale.
    float time				 =	Time.realtimeSinceStartup;
    // In a no-action state the animation is disabled, so a shake stands in for the get-hit
    // animation.
    if (IsNoActionState())
    {
      Shake(0.2f, 0.5f);
    }
    else
    {
      gameObject.animation.Stop();
      gameObject.animation.Play(aniName[(int)AS_AniID.GET_HIT]);
      StartCoroutine(WaitPlayingGetHit());
    }
    // The old values let the HP bar animate from where it stood before the hit.
    int oldHP = HP;
    int oldOverkill = curOverkill;
    if (!isEditing)
    {
      bool isBarrierBroken = false;
      if (barrier > 0)
      {
        // A barrier-breaking hit removes the barrier and deals its full damage to HP.
        if (isDestroyBarrier)
        {
          barrier = 0;
          HP -= damage;
        }
        else
        {
          barrier -= damage;
          if (barrier < 0)
          {
            // Damage that goes past the barrier reaches HP at 70%. With barrier 100 and damage
            // 300, the barrier goes to -200 and HP loses 140.
            HP -= (int)(barrier * -1 * 0.7f);
            barrier = 0;
          }
        }
        // Any hit that empties the barrier marks it broken, so UpdateBarrier removes its effect.
        if (barrier <= 0)
        {
          isBarrierBroken = true;
        }
      }
      else
      {
        HP -= damage;
      }

      AS_Log.Log(">>>>> CharID: " + charID + " Damage: " + damage + " barrier: " + barrier + " HP: " + HP);

      if (HP <= 0) 
      {
        // HP below zero counts as overkill. HP of -50 adds 50 to curOverkill before HP is clamped
        // to 0.
        curOverkill -= HP;
        HP = 0;
        // Animation may have been disabled by a no-action state. It is switched back on here so
        // the death fade still works.
        if (!gameObject.animation.enabled)
        {
          gameObject.animation.enabled = true;
        }
        SetPlayerDeadState();
      }

      if (isBarrierBroken)
      {
        UpdateBarrier();
      }

      
      if (selfSide == AS_Side.ENEMY_SIDE)
      {
        bool isSpark         =  false;
        // A hit that lands within SPARK_TIME (0.05 s of real time) of the previous hit on this
        // character is a spark. It shows fusion text and uses the spark drop table.
        if (time <= lastDamageTime + SPARK_TIME)
        {
          battleMain.SpawnHitText(AS_HitTextType.FUSION, gameObject.transform.position.x,
                                  gameObject.transform.position.y + 5,
                                  gameObject.transform.position.z, false);
          isSpark          =  true;
        }
        // isOverkill latches, so the overkill text and drop happen at most once for each life.
        if (!isOverkill && curOverkill >= enemyDefine.overKill)
        {
          isOverkill = true;
          battleMain.SpawnHitText(AS_HitTextType.OVERKILL, gameObject.transform.position.x,
                                  gameObject.transform.position.y + 7,
                                  gameObject.transform.position.z, false);
          if (enemyConfig.overkillDrop != null)
          {
            battleMain.PlayOverkillEffect();
            if (enemyConfig.overkillDrop.overkillID > 0)
            {
              battleMain.AddOverkillSuccess(enemyConfig.overkillDrop.overkillID);
              SpawnDeadOverkillDrop(enemyConfig.overkillDrop, true);
            }
          }
        }
        // Every hit on an enemy rolls for a drop, whether it is a spark or not.
        ProcHitSparkDrop(sourceChar, isSpark);
      }

      if (isCritical)
      {
        battleMain.SpawnHitText(AS_HitTextType.CRITICAL, pos.x, pos.y, pos.z, false);
      }

      if (isKiller)
      {
        SpawnParticleEffect(AS_BattleMainBaseClass.KILLER_EFFECT, new Vector3(0, 3, 0));
      }

      if (selfSide == AS_Side.ENEMY_SIDE)
      {
        // Damage dealt to each side is summed into that side's checksum.
        AS_GlobalData.Instance.enemyChecksum1 += damage;
        battleMain.SetTargetHPBar(this, selfSlotID, oldHP, HP, MaxHP, barrier, element1, oldOverkill, curOverkill, enemyDefine.overKill);
      }
      else
      {
        AS_GlobalData.Instance.playerChecksum1 += damage;
        battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
        battleMain.ShakeButton(selfSlotID);
        // On the player side, the defender gains SP when hit.
        if (abilityFactor.defenceHitAddSP > 0)
        {
          AddSP(abilityFactor.defenceHitAddSP);
        }
      }
    }
    // The attacker gains SP for a landed hit only on the player side. This runs even while
    // editing.
    if (sourceChar.selfSide == AS_Side.PLAYER_SIDE && sourceChar.abilityFactor.attackHitAddSP > 0)
    {
      sourceChar.AddSP(sourceChar.abilityFactor.attackHitAddSP);
    }
    battleMain.SpawnHitNum(damage, gameObject.transform.position.x, gameObject.transform.position.y, gameObject.transform.position.z, isCritical);
    // Recorded even while editing, so the spark window starts from this hit.
    lastDamageTime = time;
    // Reflection goes back through ReflectDamage, which does not reflect again, so hits never
    // reflect back and forth.
    if (damageReflection > 0)
    {
      // Example: 300 damage with reflection 0.1 sends 30 back. Truncation turns very small amounts
      // into 0.
      sourceChar.ReflectDamage(this, (int)(damage * damageReflection));
    }
  }
  /// <summary>
  /// Applies reflected damage without the hit animation, drops, overkill, spark text or a further
  /// reflection. isDestroyBarrier is fixed at false, so a barrier always absorbs first.
  /// </summary>
  public void ReflectDamage(AS_BattleCharacterClass sourceChar, int damage)
  {
    bool isSpark          =  false;
    bool isDestroyBarrier = false;
    float time				 =	Time.realtimeSinceStartup;
    int oldHP = HP;
    int oldOverkill = curOverkill;
    if (!isEditing)
    {
      bool isBarrierBroken = false;
      if (barrier > 0)
      {
        if (isDestroyBarrier)
        {
          barrier            =  0;
          HP                 -= damage;
        }
        else
        {
          barrier            -= damage;
          if (barrier < 0)
          {
            HP               -= (int)(barrier * -1 * 0.7f);
            barrier          =  0;
          }
        }
        if (barrier <= 0)
        {
          isBarrierBroken = true;
        }
      }
      else
      {
        HP                     -= damage;
      }

      AS_Log.Log(">>>>> CharID: " + charID + " Damage: " + damage + " barrier: " + barrier + " HP: " + HP);

      if (HP <= 0) 
      {
        // Reflected damage never kills. HP bottoms out at 1.
        HP                     = 1;
      }

      if (isBarrierBroken)
      {
        UpdateBarrier();
      }

      if (selfSide == AS_Side.ENEMY_SIDE)
      {
        AS_GlobalData.Instance.enemyChecksum1 += damage;
        battleMain.SetTargetHPBar(this, selfSlotID, oldHP, HP, MaxHP, barrier, element1, oldOverkill, curOverkill,
                                  enemyDefine.overKill);
      }
      else
      {
        AS_GlobalData.Instance.playerChecksum1 += damage;
        battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
        battleMain.ShakeButton(selfSlotID);
        if (abilityFactor.defenceHitAddSP > 0)
        {
          AddSP(abilityFactor.defenceHitAddSP);
        }
      }
    }
    if (sourceChar.selfSide == AS_Side.PLAYER_SIDE && sourceChar.abilityFactor.attackHitAddSP > 0)
    {
      sourceChar.AddSP(sourceChar.abilityFactor.attackHitAddSP);
    }
    battleMain.SpawnReflectHitNum(damage, gameObject.transform.position.x, gameObject.transform.position.y,
                           gameObject.transform.position.z);
    lastDamageTime = time;
  }
  /// <summary>
  /// Puts the character into the dead state once, and later calls do nothing. It drops lasting
  /// skills, rebuilds attributes, clears the barrier and all effect objects and updates the buff
  /// icons. For players it also disables the button.
  /// </summary>
  private void SetPlayerDeadState() 
  { 
    if (state != AS_CharacterState.CHAR_DEAD) 
    { 
      state = AS_CharacterState.CHAR_DEAD; 
      ClearSuperSkillInstance();
      ResetAttribute();
      previousEffectIDList.Clear();
      barrier = 0;
      barrierEffect = 1;
      if (bodyEffectObject != null)
      {
        battleMain.StopBodyEffectObject(bodyEffectObject);
        bodyEffectObject = null;
      }
      if (barrierEffectObject != null)
      {
        battleMain.StopBodyEffectObject(barrierEffectObject);
        barrierEffectObject = null;
      }
      foreach (KeyValuePair<int, GameObject> kvPair in commonEffectObjectMap)
      {
        battleMain.StopBodyEffectObject(kvPair.Value);
      }
      commonEffectObjectMap.Clear();
      battleMain.UpdateBuffIcon(this);
      if (selfSide == AS_Side.PLAYER_SIDE)
      {
        battleMain.EnablePlayerButton(selfSlotID, false);
        battleMain.OnCharDisable(this);
      }
      // Lets battleMain react to this character's death by its side and ID.
      battleMain.CheckMotherKillSpawn(selfSide, charID); 
    } 
  }
  /// <summary>
  /// Waits for the get-hit clip to stop, then returns to Stand unless the character died in the
  /// meantime.
  /// </summary>
  private IEnumerator WaitPlayingGetHit()
  {
    while (true)
    {
      yield return null;
      if (!gameObject.animation.isPlaying) 
      {
        break;
      }
    }
    gameObject.animation.Stop();
    if (state != AS_CharacterState.CHAR_DEAD) 
    { 
      gameObject.animation.Play(aniName[(int)AS_AniID.STAND]);
    }
  }
  /// <summary>
  /// Input is accepted only from a living, waiting character that is not in a no-action state.
  /// </summary>
  public override bool CanInputAction()
  {
    return (HP > 0 && state == AS_CharacterState.CHAR_WAIT && !IsNoActionState());
  }
 
  public override AS_ActionDefine GetCurAction() 
  { 
    return curAction; 
  } 
 
  /// <summary>
  /// Counting as alive needs both a state other than dead and HP above 0.
  /// </summary>
  public bool NotDead() 
  {
    return (state != AS_CharacterState.CHAR_DEAD && HP > 0);
  }
  /// <summary>
  /// The character has fully faded once xScale reaches 0.
  /// </summary>
  public bool IsDisappear()
  {
    return (xScale <= 0.0f);
  }
  public bool IsDying()
  {
    // Dying covers the fade between its start and full disappearance.
    if ((xScale < 1.0f && xScale > 0.0f) && HP <= 0)
      return true;
    return false;
  }
 
  /// <summary>
  /// Freezes every clip by setting its speed to 0. CoStartAction also stops counting time while
  /// isPause is set.
  /// </summary>
  public void Pause() 
  { 
    isPause = true; 
    foreach (AnimationState aniState in animation) 
    { 
      aniState.speed = 0.0f; 
    } 
  } 
 
  /// <summary>
  /// Restores the speeds that Start saved, matched by enumeration order. The set of clips must be
  /// the same one Start saw.
  /// </summary>
  public void Resume() 
  { 
    isPause = false; 
    int animeIndex = 0;
    foreach (AnimationState aniState in animation) 
    { 
      aniState.speed = originalSpeed[animeIndex]; 
      animeIndex++;
    } 
  } 
 
  /// <summary>
  /// SP can be added to any character that is not dead.
  /// </summary>
  public bool CanAddSP() 
  { 
    return (state != AS_CharacterState.CHAR_DEAD); 
  } 
 
 
  public bool IsSPFull() 
  {
    return (SP >= MaxSP); 
  } 
 
  /// <summary>
  /// A dead character can never pay SP. Any other character needs at least _sp.
  /// </summary>
  public bool CanSubSP(int _sp) 
  { 
    if (state == AS_CharacterState.CHAR_DEAD) 
    { 
      return false; 
    }
    return _sp <= SP; 
  }

  /// <summary>
  /// Adds or removes SP and clamps it to 0..MaxSP. Example: SP 8, MaxSP 10 and val 5 give 10.
  /// </summary>
  public override void AddSP(int val) 
  { 
    SP                     +=	val;

    if (SP > MaxSP) 
    { 
      SP                   =	MaxSP; 
    } 
    else if (SP < 0) 
    { 
      SP                   =	0; 
    }
    battleMain.SetAllySP(selfSlotID, SP, MaxSP);
  }

  /// <summary>
  /// Fills SP, updates the slot's bar and button, and plays the full effect.
  /// </summary>
  public override void FillSP() 
  { 
    SP                     =	MaxSP;
    battleMain.SetAllySP(selfSlotID, SP, MaxSP);
    battleMain.SetButtonSPFull(selfSlotID);
    SpawnParticleEffect(AS_BattleMainBaseClass.SP_FULL_EFFECT, new Vector3(0, 0, 0));
  }

  public void ClearSP() 
  { 
    SP                     =	0;
    battleMain.SetAllySP(selfSlotID, SP, MaxSP);
  }
 
  public bool CanAddHP() 
  { 
    return state != AS_CharacterState.CHAR_DEAD;
  }

  public bool IsHPFull() 
  { 
    return (HP >= MaxHP);
  }

  /// <summary>
  /// Sets full HP and empty SP, then rebuilds attributes.
  /// </summary>
  public void ResetHPSP()
  {
    SP = 0;
    HP = MaxHP;
    OnHPEvent();
  }

  /// <summary>
  /// Writes the raid boss maximum into baseAttr as well, so the rebuild in OnHPEvent keeps it
  /// instead of restoring the define's HP.
  /// </summary>
  public void ResetRaidBossHPSP(int raidBossHP, int raidBossMaxHP)
  {
    baseAttr.MaxHP = raidBossMaxHP;
    MaxHP = raidBossMaxHP;
    SP = 0;
    HP = raidBossHP;
    OnHPEvent();
  }

  /// <summary>
  /// Heals by val, clamped to 0..MaxHP, and refreshes the bar. A dead character is left untouched.
  /// A negative val can bring HP to 0, and OnHPEvent then runs FinalizeAttribute, whose HP check
  /// puts the character into the dead state.
  /// </summary>
  public override void AddHP(int val) 
  { 
    if (!CanAddHP())
    {
      return;
    }
    int oldHP = HP;
    int oldOverkill = curOverkill;
    HP							 +=	val; 
   
    if (HP >= MaxHP) 
    { 
      HP						 =	MaxHP; 
      
    } 
    else if (HP < 0) 
    { 
      HP						 =	0; 
    } 
    if (selfSide == AS_Side.PLAYER_SIDE)
    {
      battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
    }
    else
    {
     battleMain.SetTargetHPBar(this, selfSlotID, oldHP, HP, MaxHP, barrier, element1, oldOverkill, curOverkill, enemyDefine.overKill);
    }

    // The number appears within 2 units of the character on x and y.
    float fRandX					 =	gameObject.transform.position.x + UnityEngine.Random.Range( -2.0f, 2.0f); 
    float fRandY					 =	gameObject.transform.position.y + UnityEngine.Random.Range( -2.0f, 2.0f); 
    float fRandZ					 =	gameObject.transform.position.z; 
    battleMain.SpawnHealNum(val, fRandX, fRandY, fRandZ);

    // newHP is synced both before and after FinalizeAttribute, because reapplying buffs can clamp
    // HP or kill.
    newHP = HP;
    OnHPEvent();
    newHP = HP;
  }
  /// <summary>
  /// Same healing path as AddHP, kept as a separate entry point.
  /// </summary>
  public override void RegenAddHP(int val)
  {
    if (!CanAddHP())
    {
      return;
    }
    int oldHP = HP;
    int oldOverkill = curOverkill;
    HP += val;

    if (HP >= MaxHP)
    {
      HP = MaxHP;

    }
    else if (HP < 0)
    {
      HP = 0;
    }
    if (selfSide == AS_Side.PLAYER_SIDE)
    {
      battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
    }
    else
    {
      battleMain.SetTargetHPBar(this, selfSlotID, oldHP, HP, MaxHP, barrier, element1, oldOverkill, curOverkill, enemyDefine.overKill);
    }

    float fRandX = gameObject.transform.position.x + UnityEngine.Random.Range(-2.0f, 2.0f);
    float fRandY = gameObject.transform.position.y + UnityEngine.Random.Range(-2.0f, 2.0f);
    float fRandZ = gameObject.transform.position.z;
    battleMain.SpawnHealNum(val, fRandX, fRandY, fRandZ);

    newHP = HP;
    OnHPEvent();
    newHP = HP;
  }
  /// <summary>
  /// Removes HP, clamped at 0, adds it to the side's checksum and shows a hit number. Death follows
  /// from FinalizeAttribute through OnHPEvent.
  /// </summary>
  public override void SubHP(int val)
  {
    int oldHP = HP;
    int oldOverkill = curOverkill;
    HP -= val;
    
    if (HP <= 0) 
    { 
      HP = 0; 
    } 
    if (selfSide == AS_Side.PLAYER_SIDE)
    {
      AS_GlobalData.Instance.playerChecksum1 += val;
      battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
    }
    else
    {
      AS_GlobalData.Instance.enemyChecksum1 += val;
      battleMain.SetTargetHPBar(this, selfSlotID, oldHP, HP, MaxHP, barrier, element1, oldOverkill, curOverkill, enemyDefine.overKill);
    }
    float fRandX = gameObject.transform.position.x + UnityEngine.Random.Range(-2.0f, 2.0f);
    float fRandY = gameObject.transform.position.y + UnityEngine.Random.Range(-2.0f, 2.0f);
    float fRandZ = gameObject.transform.position.z;
    battleMain.SpawnHitNum(val, fRandX, fRandY, fRandZ, false);

    newHP = HP;
    OnHPEvent();
    newHP = HP;

  }
  
  /// <summary>
  /// Removes HP for a poison or other abnormal state and shows a poison or bleed number. HP is not
  /// clamped and attributes are not rebuilt here. HP can therefore stay negative until the next
  /// FinalizeAttribute, which adds the negative part to curOverkill and kills.
  /// </summary>
  public override void AbnormalSubHP(int val, uint abnormalState)
  {
    int oldHP = HP;
    int oldOverkill = curOverkill;
    HP -= val;
    
    if (selfSide == AS_Side.PLAYER_SIDE)
    {
      AS_GlobalData.Instance.playerChecksum1 += val; 
      battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
    }
    else
    {
      AS_GlobalData.Instance.enemyChecksum1 += val;
      battleMain.SetTargetHPBar(this, selfSlotID, oldHP, HP, MaxHP, barrier, element1, oldOverkill, curOverkill, enemyDefine.overKill);
    }
    float fRandX = gameObject.transform.position.x + UnityEngine.Random.Range(-2.0f, 2.0f);
    float fRandY = gameObject.transform.position.y + UnityEngine.Random.Range(-2.0f, 2.0f);
    float fRandZ = gameObject.transform.position.z;
    if (abnormalState == AS_Modifier.POISON)
    {
      battleMain.SpawnPoisonNum(val, fRandX, fRandY, fRandZ);
    }
    else
    {
      battleMain.SpawnBleedNum(val, fRandX, fRandY, fRandZ);
    }
    newHP = HP;
  }
  /// <summary>
  /// Sets HP to a percentage of MaxHP. Example: MaxHP 1000 and 35 give 350. A result of 0 kills,
  /// and a positive result revives a dead character.
  /// </summary>
  public override void SetHPPercentage(float percentage)
  {
    int oldHP = HP;
    int oldOverkill = curOverkill;
    HP = (int)(MaxHP * percentage / 100.0f);
    if (HP <= 0)
    {
      HP = 0;
      SetPlayerDeadState();
    }
    else if (state == AS_CharacterState.CHAR_DEAD)
    {
      // Revive resets HP, so the percentage is applied again afterwards.
      Revive(false);
      HP = (int)(MaxHP * percentage / 100.0f);
    }
    if (selfSide == AS_Side.PLAYER_SIDE)
    {
      battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
    }
    else
    {
      battleMain.SetTargetHPBar(this, selfSlotID, oldHP, HP, MaxHP, barrier, element1, oldOverkill, curOverkill, enemyDefine.overKill);
    }
    newHP = HP;
    OnHPEvent();
    newHP = HP;
  }
 
  /// <summary>
  /// Heals by recover stone. Dead characters are skipped, and HP clamps at MaxHP.
  /// </summary>
  public void AddRecover(float factor) 
  { 
    if (!CanAddHP())
    {
      return;
    }
    // Healing is RStoneFactor * factor * Hel / 4. With Hel 400 and both factors 1 this heals 100.
    int val						 =	(int)(RStoneFactor * factor * Hel/4); 
    HP							 +=	val; 

    if (HP >= MaxHP) 
    { 
      HP						 =	MaxHP; 
    }
    battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
    float fRandX					 =	gameObject.transform.position.x + UnityEngine.Random.Range( -2.0f, 2.0f); 
    float fRandY					 =	gameObject.transform.position.y + UnityEngine.Random.Range( -2.0f, 2.0f); 
    float fRandZ					 =	gameObject.transform.position.z; 
    battleMain.SpawnHealNum(val, fRandX, fRandY, fRandZ); 

    newHP = HP;
    OnHPEvent();
    newHP = HP;
  } 
 
  /// <summary>
  /// Spends an action on charging. isCharge stays set until Back at the end of the next action.
  /// Until then it boosts this character's damage and scales the damage it takes by
  /// chargeDefenceFactor.
  /// </summary>
  public void Charge() 
  { 
    // A charge uses up one action of the turn, the same way an attack does.
    turnActionCount++;
    isCharge = true; 
    if (turnActionCount >= turnActionMax)
    {
      if (!AS_GlobalData.Instance.isDebugSkill)
      {
        state = AS_CharacterState.CHAR_FINISH;
      }
      else
      {
        state = AS_CharacterState.CHAR_WAIT;
      }
    }
    else
    {
      state = AS_CharacterState.CHAR_WAIT;
    }
    float fRandX					 =	gameObject.transform.position.x; 
    float fRandY					 =	gameObject.transform.position.y + 3;
    float fRandZ					 =	gameObject.transform.position.z; 
    battleMain.SpawnHitText(AS_HitTextType.CHARGE, fRandX, fRandY, fRandZ, false); 
  } 

  public void ResetCharge() 
  { 
    isCharge = false; 
  }
  /// <summary>
  /// Records the current position as home.
  /// </summary>
  public void UpdateOriginalPos() 
  { 
    originalPos				 =	transform.position; 
  }
  /// <summary>
  /// Builds a player's base stats from level stats, extra bonuses and break levels, and chooses the
  /// skill for action 2. It then resets the live values to full HP with no SP or barrier. Example:
  /// stat HP 500 plus addHp 50, with breakHp 20 at break level 2, gives MaxHP 590.
  /// </summary>
  public void InitAttribute(AS_LevelStat stat, AS_CharData charData) 
  { 
    AS_SyncRateDefine syncRate = AS_SyncRateTable.instance.Find(charData.ID);
    baseAttr.skillLevel			 =	charData.skillLevel;
    baseAttr.MaxHP				 =	stat.HP + charData.addHp;
    // MaxHP is kept at least 1 so the HP percentage and death checks never divide by zero or start
    // dead.
    if (baseAttr.MaxHP <= 0)
    {
      baseAttr.MaxHP = 1;
      AS_Log.Error("ERROR: InitAttribute player: charID: " + charID + " UID: " + UID + " level: " + level + " HP is 0");
    }
    baseAttr.Atk				 =	stat.ATK + charData.addAtk; 
    baseAttr.Def				 =	stat.DEF + charData.addDef; 
    baseAttr.Hel				 =	stat.HEL + charData.addHel; 
    baseAttr.MaxSP				 =	charDefine.SP;

    if (charData.breakMaxSync > 0)
    {
      // Each break level adds the per-level bonus once. Level 3 adds 3 times breakAtk.
      baseAttr.MaxHP += syncRate.breakHp * charData.breakMaxSync;
      baseAttr.Atk += syncRate.breakAtk * charData.breakMaxSync;
      baseAttr.Def += syncRate.breakDef * charData.breakMaxSync;
      baseAttr.Hel += syncRate.breakHel * charData.breakMaxSync;
      // Break levels beyond the length of the skill list use the last entry.
      if (charData.breakMaxSync <= syncRate.breakSkill.Count)
      {
        // Break level 1 uses entry 0. Example: a list of 3 at level 5 uses entry 2.
        action2SkillID = syncRate.breakSkill[charData.breakMaxSync - 1];
      }
      else
      {
        action2SkillID = syncRate.breakSkill[syncRate.breakSkill.Count - 1];
      }
    }
    else
    {
      action2SkillID = charDefine.skill;
    }

    ResetAttribute();
    SP							 =	0;
    HP							 =	MaxHP;
    newHP                        =  HP;
    barrier                     =   0;
    limitBuffStateCurCount       =  0;
  }

  /// <summary>
  /// Builds an enemy's base stats from its define plus raid growth. Example: hp 1000 with growth 50
  /// at raid level 4 gives MaxHP 1200. Enemies get no SP.
  /// </summary>
  public void InitAttribute(AS_EnemyDefine enemyDefine, int raidQuestLevel, AS_EnemyStatGrowth statGrowth)
  {
    baseAttr.skillLevel = 1; 
    baseAttr.MaxHP = enemyDefine.hp; 
    if (baseAttr.MaxHP <= 0)
    {
      baseAttr.MaxHP = 1;
      AS_Log.Error("ERROR: InitAttribute enemy: charID: " + charID + " UID: " + UID + " level: " + level + " HP is 0");
    }

    baseAttr.Atk = enemyDefine.atk;
    baseAttr.Def = enemyDefine.def;
    baseAttr.Hel = enemyDefine.hel;
    baseAttr.MaxSP = 0;
    if (raidQuestLevel > 0 && statGrowth != null)
    {
      // Raid growth adds the per-level stat for every quest level. Hel does not grow.
      baseAttr.MaxHP += statGrowth.hp * raidQuestLevel;
      baseAttr.Atk += statGrowth.atk * raidQuestLevel;
      baseAttr.Def += statGrowth.def * raidQuestLevel;
    }
    action2SkillID = charDefine.skill;

    ResetAttribute();
    SP = 0;
    HP = MaxHP;
    newHP = HP;
    barrier = 0;
    limitBuffStateCurCount = 0;
  }

  /// <summary>
  /// Copies the base values into the live attributes and resets every buff-driven value, state mask
  /// and list. FinalizeAttribute calls this first, so anything a skill or ability does not reapply
  /// on each rebuild is lost.
  /// </summary>
  public void ResetAttribute() 
  { 
    MaxHP                        =	baseAttr.MaxHP;
    Atk                          =	baseAttr.Atk; 
    Def                          =	baseAttr.Def; 
    Hel                          =	baseAttr.Hel; 
    // The maximum SP falls by one for each skill level above 1. A base of 10 at skill level 3
    // gives 8.
    MaxSP                        =	baseAttr.MaxSP - baseAttr.skillLevel + 1;
    DamageFactor                 =	AS_Attribute.DamageFactor; 
    AttackDamageFactor           =	AS_Attribute.AttackDamageFactor; 
    criticalRate                 =	AS_Attribute.criticalRate;
    damageReflection             =	AS_Attribute.damageReflection;
    criticalPower                =	AS_Attribute.criticalPower; 
    chargePower                  =	AS_Attribute.chargePower; 
    chargeDefenceFactor          =	AS_Attribute.chargeDefenceFactor; 
 
    sparkMoneyDropUp             =	0; 
    sparkSoulDropUp              =	0; 
    sparkSStoneDropUp            =	0; 
    sparkRStoneDropUp            =	0; 
    hitSStoneDropUp              =	0; 
    hitRStoneDropUp              =	0;
    RStoneFactor                 =	1.0f;
    buffState                    =	0;
    resistState                  =	0;
    limitBuffState               =  0;
    limitBuffStateMaxCount       =  0;
    normalAction				 =	AS_AniID.ATTACK;
    normalSkill					 =	0;
    mode						 =	0;
    commonEffectIDList.Clear(); 
    attackRaceDefOverrideList.Clear();
  }
 
  /// <summary>
  /// Reapplies the lasting modifiers for one process order. Global and terrain effects apply only
  /// to player characters, while FOREVER and TURN skills apply on either side.
  /// </summary>
  private void FinalizeApplySkill(AS_ModifierProcessOrder processOrder) 
  {
    if (selfSide == AS_Side.PLAYER_SIDE)
    {
      battleMain.ApplyGlobalSkillAlwaysModifier(this, processOrder); 
      if (selfTerrainSkill != null)
      {
        selfTerrainSkill.ApplyAlways(this, processOrder);
      }
      if (terrainModifier != null)
      {
        if (terrainModifier.processOrder == processOrder)
        {
          terrainModifier.Apply(null, this, 0);
        }
      }
    }


    foreach (AS_SupportInstance skill in superSkillInstanceList)
    {
      if (skill.GetApplyType() == AS_SkillApplyType.FOREVER || skill.GetApplyType() == AS_SkillApplyType.TURN)
      {
        if (skill.ApplyAlways(this, processOrder))
        {
          // Buff state bits are rebuilt here on each finalize, after ResetAttribute clears them.
          buffState |= skill.GetBuffStateType();
        }
      }
    }
  }

  /// <summary>
  /// Reapplies the ALWAYS abilities for one process order. Their rate is rolled again on every
  /// rebuild.
  /// </summary>
  private void FinalizeApplyAbility(AS_ModifierProcessOrder processOrder)
  {
    foreach (AS_AbilityDefine ability in abilityList)
    {
      if (ability.applyType == AS_AbilityApplyType.ALWAYS)
      {
        if (ability.CheckRate())
        {
          if (ability.ConditionValid(this, this))
          {
            ability.Apply(this, processOrder);
          }
        }
      }
    }
  }

  /// <summary>
  /// Rebuilds every live attribute and syncs what depends on them: the HP clamp and death, the HP
  /// bar, the body, barrier and common effects, the animation lock and the player button. Nothing
  /// happens while editing.
  /// </summary>
  public void FinalizeAttribute() 
  {
    if (isEditing)
    {
      return;
    }
    // The old values let the bar and the effects react only to real changes.
    int oldMaxHP = MaxHP;
    int oldHP = HP;
    int oldOverkill = curOverkill;
    int oldMode                  =	mode;
    // The effect IDs are snapshotted before ResetAttribute clears commonEffectIDList. The lists
    // are compared afterwards, so only effects that actually changed are stopped or spawned.
    previousEffectIDList.Clear();
    foreach (int effectMode in commonEffectIDList)
    {
      previousEffectIDList.Add(effectMode);
    }

    // Attributes are rebuilt from the base values every time. Skills and abilities apply in PRE,
    // then NORMAL, then POST order. Abilities have no POST pass.
    ResetAttribute();
    FinalizeApplySkill(AS_ModifierProcessOrder.PRE_PROCESS);
    FinalizeApplyAbility(AS_ModifierProcessOrder.PRE_PROCESS);

    FinalizeApplySkill(AS_ModifierProcessOrder.NORMAL);
    FinalizeApplyAbility(AS_ModifierProcessOrder.NORMAL);

    FinalizeApplySkill(AS_ModifierProcessOrder.POST_PROCESS);
    bool isHPChanged = false;
    // MaxHP may have shrunk after buffs are reapplied, so HP is clamped here. HP at or below zero
    // adds to overkill and kills.
    if (HP > MaxHP) 
    { 
      HP						 =	MaxHP; 
      isHPChanged = true;
    } 
    else if (HP <= 0) 
    {
      curOverkill -= HP;
      HP						 =	0;
      isHPChanged = true;
      SetPlayerDeadState();
    }
    if (oldHP != HP)
    {
      isHPChanged = true;
    }
    else if (oldMaxHP != MaxHP)
    {
      isHPChanged = true;
    }

    if (isHPChanged)
    {
      if (selfSide == AS_Side.PLAYER_SIDE)
      {
        battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
      }
      else
      {
        battleMain.SetTargetHPBar(this, selfSlotID, oldHP, HP, MaxHP, barrier, element1, oldOverkill, curOverkill, enemyDefine.overKill);
      }
    }

    // The body effect is replaced only when the mode changed.
    if (oldMode != mode)
    {
      SetBodyEffectObject(mode);
    }
    UpdateBarrier();

    if (commonEffectIDList.Count > 0)
    {
      AS_Log.Log("commonEffectIDList.Count: " + commonEffectIDList.Count);
    }

    // Effects that are no longer listed are stopped first and new ones are spawned after. Effects
    // on both lists stay in place.
    foreach (int effectMode in previousEffectIDList)
    {
      if (!commonEffectIDList.Contains(effectMode))
      {
        RemoveCommonBodyEffectObject(effectMode);
      }
    }

    foreach (int effectMode in commonEffectIDList)
    {
      if (!previousEffectIDList.Contains(effectMode))
      {
        AddCommonBodyEffectObject(effectMode);
      }
    }

    // In a no-action state the animation is frozen on the standing pose by disabling the animation
    // component.
    if (IsNoActionState())
    {
      AS_Log.Log("###1 CharID: " + charID + " Set PARALYSIS");
      gameObject.animation.Stop();
      gameObject.animation.Play(aniName[(int)AS_AniID.STAND]);
      gameObject.animation.enabled = false;
    }
    else
    {
      gameObject.animation.enabled = true;
    }
    if (selfSide == AS_Side.PLAYER_SIDE)
    {
      battleMain.EnablePlayerButton(selfSlotID, CanInputAction());
    }
  }
  /// <summary>
  /// Shows the barrier effect while a barrier exists and removes it once the barrier is gone. An
  /// effect already showing is kept even if barrierEffect has changed since.
  /// </summary>
  public void UpdateBarrier()
  {
    if (barrier > 0)
    {
      if (barrierEffectObject == null)
      {
        SetBarrierEffectObject(barrierEffect);
      }
    }
    else if (barrierEffectObject != null)
    {
      SetBarrierEffectObject(0);
    }
  }
  /// <summary>
  /// Runs the per-turn effects of global skills (players only) and of every lasting skill.
  /// </summary>
  public void ApplyTurnSkill()
  {
    if (selfSide == AS_Side.PLAYER_SIDE)
    {
      battleMain.ApplyGlobalSkillTurnModifier(this);
    }
    foreach (AS_SupportInstance skill in superSkillInstanceList)
    {
      skill.ApplyTurn(this);
    }
  }

  /// <summary>
  /// Same as ApplyTurnSkill, for section boundaries.
  /// </summary>
  public void ApplySectionSkill()
  {
    if (selfSide == AS_Side.PLAYER_SIDE)
    {
      battleMain.ApplyGlobalSkillSectionModifier(this);
    }
    foreach (AS_SupportInstance skill in superSkillInstanceList)
    {
      skill.ApplySection(this);
    }
  }

  /// <summary>
  /// Stores the terrain modifier and flags attributes as dirty. The modifier takes effect on the
  /// next FinalizeAttribute.
  /// </summary>
  public void SetTerrainModifier(AS_Modifier modifier)
  {
    terrainModifier = modifier;
    isAttributeDirty = true;
  }

  public void AddSuperSkillInstance(AS_SupportInstance skillInstance)
  {
    superSkillInstanceList.Add(skillInstance);
  }

  public void ClearSuperSkillInstance()
  {
    superSkillInstanceList.Clear();
  }

  /// <summary>
  /// Removes expired lasting skills in two passes, because the list cannot change during its own
  /// enumeration. Attributes are rebuilt only if something was removed, and the result reports
  /// whether anything was.
  /// </summary>
  public bool RemoveExpiredSkillInstance()
  {
    List<AS_SupportInstance> removeList = new List<AS_SupportInstance>();
    foreach (AS_SupportInstance skill in superSkillInstanceList)
    {
      if (skill.IsExpired())
      {
        removeList.Add(skill);
      }
    }
    foreach (AS_SupportInstance skill in removeList)
    {
      superSkillInstanceList.Remove(skill);
    }
    if (removeList.Count > 0)
    {
      FinalizeAttribute();
      return true;
    }
    return false;
  }

  /// <summary>
  /// Same as RemoveExpiredSkillInstance, using section expiry.
  /// </summary>
  public bool RemoveSectionExpiredSkillInstance()
  {
    List<AS_SupportInstance> removeList = new List<AS_SupportInstance>();
    foreach (AS_SupportInstance skill in superSkillInstanceList)
    {
      if (skill.IsSectionExpired())
      {
        removeList.Add(skill);
      }
    }
    foreach (AS_SupportInstance skill in removeList)
    {
      superSkillInstanceList.Remove(skill);
    }
    if (removeList.Count > 0)
    {
      FinalizeAttribute();
      return true;
    }
    return false;
  }

  /// <summary>
  /// Chooses how many actions the enemy takes this turn. The count is 1 unless actionCountArray
  /// picks another. The HP windows include both of their ends.
  /// </summary>
  public void EnemyUpdateTurnMaxAction()
  {
    turnActionMax = 1;
    if (enemyDefine.actionCountArray != null)
    {
      // Action count is a weighted choice among the entries whose HP window contains the current
      // HP%. With rates 30 and 70, the cumulative values are 30 and 100, and a draw of 0..100
      // picks the first entry whose cumulative value reaches it.
      float hpPercent = 100f * HP / MaxHP;
      List<AS_ActionCountOption> optionList = new List<AS_ActionCountOption>();
      
      float accumulatedRate = 0f;
      foreach (AS_ActionCount rateDefine in enemyDefine.actionCountArray)
      {
        if (hpPercent >= rateDefine.triggerHPAbove && hpPercent <= rateDefine.triggerHPUnder)
        {
          accumulatedRate += rateDefine.triggerRate;
          AS_ActionCountOption option;
          option.count = rateDefine.count;
          option.accumulatedRate = accumulatedRate;
          optionList.Add(option);
        }
      }

      // If no entry matches, the range is 0..0 and the list is empty, so turnActionMax stays 1.
      float randValue = Random.Range(0f, accumulatedRate);
      foreach (AS_ActionCountOption option in optionList)
      {
        if (randValue <= option.accumulatedRate)
        {
          turnActionMax = option.count;
          break;
        }
      }
    }
  }

 /// <summary>
 /// Chooses an enemy's next action. Action cooldowns tick first on every call. A chained nextMove
 /// wins; otherwise eligible actions are drawn by weight. Example: rates 20, 30 and 50 give
 /// cumulative values 20, 50 and 100, and a draw of 35 picks the second.
 /// </summary>
 public AS_ActionRate EnemyChooseAction() 
  { 
    EnemyUpdateActionCooldown();
    if (enemyDefine.actionArray != null) 
    {
      // A chained next move bypasses cooldowns, HP windows and rates. It still starts that
      // action's cooldown and then follows its own next link.
      if (nextMove != 0)
      {
        foreach(AS_ActionRate option in enemyDefine.actionArray)
        {
          if (nextMove == option.label)
          {
            int actionUID = option.uid; 
            // Indexing relies on each action's uid being a valid index into actionRecordArray,
            // which is sized from actionArray.
            actionRecordArray[actionUID].count++;
            actionRecordArray[actionUID].cooldownActionCount = option.cooldownActionCount;
            actionRecordArray[actionUID].cooldownTurnCount = option.cooldownTurnCount;
            nextMove = option.next;
            AS_Log.Log(">>>> EnemyChooseAction by nextMove: side:" + selfSide + " slot:" + selfSlotID + " action uid: " + actionUID);
            return option;
          }
        }
      }
      float hpPercent = 100f * HP / MaxHP;
      List<AS_ActionOption> optionList = new List<AS_ActionOption>();
      float randExceed = 0f;
      foreach (AS_ActionRate rateDefine in enemyDefine.actionArray) 
      { 
        int index = rateDefine.uid;
        if (actionRecordArray[index].cooldownActionCount > 0)
          continue;
        if (actionRecordArray[index].cooldownTurnCount > 0)
          continue;
        if (rateDefine.startTurn > AS_GlobalData.Instance.sectionTurnCount)
          continue;
        // sectionMax of 0 means unlimited uses.
        if (rateDefine.sectionMax != 0 && actionRecordArray[index].count >= rateDefine.sectionMax)
          continue;
        // A nonzero move limits the action to that position within the turn. 1 means the first
        // action of the turn.
        if (rateDefine.move != 0 && rateDefine.move != turnActionCount+1)
          continue;
        if (hpPercent < rateDefine.triggerHPAbove ||
          hpPercent > rateDefine.triggerHPUnder)
          continue;
        randExceed += rateDefine.triggerRate; 
        AS_ActionOption option;
        option.actionRate = rateDefine;
        option.accumulatedRate = randExceed;
        optionList.Add(option);
      }
      // This is a weighted draw over the cumulative rates. With no eligible action, the list is
      // empty and the default action is returned.
      float randValue = Random.Range(0, randExceed); 
      foreach (AS_ActionOption option in optionList)
      {
        if (randValue <= option.accumulatedRate)
        {
          int actionUID = option.actionRate.uid; 
          actionRecordArray[actionUID].count++; 
          actionRecordArray[actionUID].cooldownActionCount = option.actionRate.cooldownActionCount;
          actionRecordArray[actionUID].cooldownTurnCount = option.actionRate.cooldownTurnCount;

          nextMove = option.actionRate.next;
          AS_Log.Log(">>>> EnemyChooseAction : side:" + selfSide + " slot:" + selfSlotID + " action uid: " + actionUID);
          return option.actionRate;
        }
      }
    } 
    return AS_ActionRate.defaultAction; 
  }

  /// <summary>
  /// Ticks the action cooldowns once per EnemyChooseAction. Because the tick comes before the
  /// check, a cooldown of 2 blocks only the next choice and a cooldown of 1 blocks none.
  /// </summary>
  private void EnemyUpdateActionCooldown()
  {
    if (actionRecordArray != null)
    {
      for (int i = 0; i < actionRecordSize; i ++)
      {
        if (actionRecordArray[i].cooldownActionCount > 0)
        {
          actionRecordArray[i].cooldownActionCount--;
        }
      }
    }
  }

  /// <summary>
  /// Lowers each turn cooldown above 0 by one for each call.
  /// </summary>
  public void EnemyUpdateTurnCooldown()
  {
    if (actionRecordArray != null)
    {
      for (int i = 0; i < actionRecordSize; i ++)
      {
        if (actionRecordArray[i].cooldownTurnCount > 0)
        {
          actionRecordArray[i].cooldownTurnCount--;
        }
      }
    }
  }

  /// <summary>
  /// Applies a skill instance to the targets of the current action, or just an HP refresh when the
  /// instance is null. ENVIRONMENT skills go to this character alone. Other target types pick a
  /// side and an area, and the default is the action's area on the opposing side around
  /// targetSlotID. Lasting skills with modifiers are also handed to battleMain.
  /// </summary>
  private void ProcSkillAndHPUpdateEvent(AS_SkillInstance supportInstance)
  {
    AS_ActionArea area				 =	curAction.actionArea;
    int tgtSlot						 =	targetSlotID;
    AS_Side tgtSide                  =  oppSide;
    if (supportInstance != null)
    {
      if (supportInstance.skillDefine.targetType == AS_SkillTargetType.ENVIRONMENT)
      {
        AddAndApplySupportInstance(supportInstance);
        return;
      }
      else if (supportInstance.skillDefine.targetType == AS_SkillTargetType.SELF)
      {
        tgtSide = selfSide;
        area = AS_ActionArea.SINGLE;
        tgtSlot = selfSlotID;
      }
      else if (supportInstance.skillDefine.targetType == AS_SkillTargetType.TEAM
        || supportInstance.skillDefine.targetType == AS_SkillTargetType.ALLY)
      {
        tgtSide = selfSide;
        area = AS_ActionArea.ALL;
      }
      else if (supportInstance.skillDefine.targetType == AS_SkillTargetType.TEAM_EXCLUDE_SELF)
      {
        tgtSide = selfSide;
        area = AS_ActionArea.ALL_EXCLUDE_SELF;
      }
      // Lasting skills with modifiers are also registered with the battle for the target side.
      if (supportInstance.skillDefine.HaveModifier() && supportInstance.GetApplyType() != AS_SkillApplyType.ONCE)
      {
        battleMain.AddSuperSkillInstance(tgtSide, supportInstance);
      }
    }
    if (area == AS_ActionArea.SINGLE)
    {
      AddSkillAndUpdateHPEventByTargetSlot(tgtSide, tgtSlot, supportInstance);
    }
    else if (area == AS_ActionArea.ROW)
    {
      int row = AS_Define.FindRowBySlot(selfSlotID);
      int count				 =	AS_AreaTarget.slot[(int)area].GetLength(0);
      for (int index=0;index<count;++index)
      {
        int slot			 =	row + AS_AreaTarget.slot[(int)area][index];
        AddSkillAndUpdateHPEventByTargetSlot(tgtSide, slot, supportInstance);
      }
    }
    else if (area == AS_ActionArea.ALL_EXCLUDE_SELF)
    {
      // Every slot except the caster's own is targeted, so the same slot index on the target side
      // is also skipped.
      for (int slot = 0; slot < AS_BattleDefine.MAX_BATTLE_SLOT; slot++)
      {
        if (slot != selfSlotID)
        {
          AddSkillAndUpdateHPEventByTargetSlot(tgtSide, slot, supportInstance);
        }
      }
    }
    else
    {
      int count				 =	AS_AreaTarget.slot[(int)area].GetLength(0);
      for (int index=0;index<count;++index)
      {
        int slot			 =	AS_AreaTarget.slot[(int)area][index];
        AddSkillAndUpdateHPEventByTargetSlot(tgtSide, slot, supportInstance);
      }
    }
  }

  /// <summary>
  /// Gives the character in one slot the skill if it is alive and accepts it, and otherwise just an
  /// HP refresh. The same instance object is passed to every target in the area. Empty slots and
  /// dead characters are skipped.
  /// </summary>
  private void AddSkillAndUpdateHPEventByTargetSlot(AS_Side side, int slot, AS_SkillInstance supportInstance)
  {
    GameObject targetObject		 =	battleMain.GetCharObject((int)side, slot);
    if (targetObject != null)
    {
      AS_BattleCharacterClass esClass  = targetObject.GetComponent<AS_BattleCharacterClass>();
      if (esClass.NotDead())
      {
        bool isSkillApplied = false;
        // A skill is applied only if it has modifiers, passes its first check on the target and
        // wins its rate roll. Resist, the buff limit and an existing skill with the same singleID
        // all block it.
        if (supportInstance != null && supportInstance.skillDefine.HaveModifier() && supportInstance.FirstCheckValid(esClass) && supportInstance.skillDefine.CheckRate())
        {
          bool isResisted = esClass.IsResistSkill(supportInstance);
          bool isLimited = esClass.IsLimitBuffState(supportInstance);
          if (isResisted || isLimited)
          {
            Vector3 pos = targetObject.transform.position;
            float posY = pos.y + 6;
            battleMain.SpawnHitText(AS_HitTextType.RESIST, pos.x, posY, pos.z, false);
            AS_Log.Warning("Cannot apply skill with singleID: " + supportInstance.GetSingleID() +
                           " Battle char side:" + side + " slot:" + selfSlotID + " buffState:" + buffState);
          }
          bool isHaveSingleSkill = false;
          if (supportInstance.GetSingleID() != 0)
          {
            isHaveSingleSkill = esClass.IsHavingSingleSkill(supportInstance.GetSingleID());
          }
          if (!isResisted && !isLimited && !isHaveSingleSkill)
          {
            esClass.AddAndApplySupportInstance(supportInstance);
            isSkillApplied = true;
            battleMain.UpdateBuffIcon(esClass);
            esClass.AddLimitBuffStateCount(supportInstance);
          }
        }

        // Targets that received no skill still refresh their attributes and HP through OnHPEvent.
        if (!isSkillApplied)
        {
          esClass.OnHPEvent();
        }
      }
    }
  }

  /// <summary>
  /// Stores a lasting skill when its condition holds, applies the one-time part of any skill, then
  /// rebuilds attributes. It returns what ApplyOnce returns.
  /// </summary>
  public bool AddAndApplySupportInstance(AS_SupportInstance supportInstance)
  {
    bool applied = false;
    if (supportInstance != null)
    {
      // ONCE skills are applied once and never stored. Lasting skills are stored only when their
      // condition holds on this character.
      if (supportInstance.GetApplyType() != AS_SkillApplyType.ONCE && supportInstance.ConditionValid(this))
      {
        AddSuperSkillInstance(supportInstance);
      }
      applied = supportInstance.ApplyOnce(this);   
    }
    OnHPEvent();
    return applied;
  }

  /// <summary>
  /// HP and buff changes funnel through here into a full attribute rebuild.
  /// </summary>
  public void OnHPEvent()
  {
    FinalizeAttribute();
  }
 
  // If isFullHP is true, the character revives with max HP, else 20% HP
  public override void Revive(bool isFullHP)
  {
    // Brings the character back at home in a waiting, unshrunk state with no SP, then refreshes
    // its attributes. refCount, overkill and the disappear timer are reset as well.
    gameObject.SetActive(true); 
    gameObject.transform.position = originalPos;
    curAction				 =	null; 
    curSkillInstance = null;
    preFunctionInstance = null;
    postFunctionInstance = null;
    hitFunctionInstance = null;
    targetObject			 =	null; 
    targetClass				 =	null; 
    curTime					 =	0; 
    xScale					 =	1; 
    yScale					 =	1; 
    ResetWaitState();
    curOverkill              =  0;
    refCount                 =  0;
    disappearTimePassed = 0f;
    UpdateScale();

    gameObject.animation.Stop();
    gameObject.animation.Play(aniName[(int)AS_AniID.STAND]);
    SP = 0;
    HP							 =	MaxHP; 
    if (selfSide == AS_Side.PLAYER_SIDE)
    {
      battleMain.OnCharEnable(this);
    }
    if (isFullHP)
    {
      HP							 =	MaxHP; 
    }
    else
    {
      // Without full HP, revival gives 20% of MaxHP. MaxHP 1000 gives 200.
      HP							 =	(int)(MaxHP * 0.2f); 
    }
    newHP = HP;
    OnHPEvent();
    newHP = HP;
    if (selfSide == AS_Side.PLAYER_SIDE)
    {
      battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
    }
  }

  public void SetScale(float _scale)
  {
    scale = _scale;
    UpdateScale();
  }

  /// <summary>
  /// Applies scale with the fade factors, and enemies get a negative x. Example: an enemy at scale
  /// 2 halfway through its fade has a localScale x of -1.
  /// </summary>
  public void UpdateScale()
  {
    if (selfSide == AS_Side.PLAYER_SIDE)
    {
      transform.localScale = new Vector3(scale * xScale, scale * yScale, scale);
    }
    else
    {
      // Enemies are mirrored by a negative x scale. xScale also drives the death shrink.
      transform.localScale = new Vector3(-1.0f * scale * xScale, scale * yScale, scale);
    }
  }

  /// <summary>
  /// True until the overkill reward is taken, provided the config has an overkill drop with an ID.
  /// </summary>
  public override bool HaveOverkillDrop()
  {
    return !isOverkill && enemyConfig.overkillDrop != null && enemyConfig.overkillDrop.overkillID > 0;
  }
  
  public float GetElementPower(AS_BattleCharacterClass targetClass)
  {
    return AS_ElementPower.power[(int)element1, (int)targetClass.element1];
  }
  /// <summary>
  /// Tests the buff state bitmask against the given bits.
  /// </summary>
  public override bool HaveAbnormalState(uint _state)
  {
    return (buffState & _state) != 0;
  }
  /// <summary>
  /// Removes every lasting skill whose state bits overlap the removed ones, and rebuilds attributes
  /// if any went.
  /// </summary>
  public override void ClearAbnormalState(uint stateRemoved)
  {
    bool change = false;
    List<AS_SupportInstance> removeList = new List<AS_SupportInstance>();
    foreach (AS_SupportInstance skill in superSkillInstanceList)
    {
      if (skill.GetApplyType() == AS_SkillApplyType.FOREVER || skill.GetApplyType() == AS_SkillApplyType.TURN)
      {
        // Every lasting skill that carries any of the removed state bits is removed as a whole.
        if ((skill.GetBuffStateType() & stateRemoved) != 0)
        {
          removeList.Add(skill);
          change = true;
        }
      }
    }
    foreach (AS_SupportInstance skill in removeList)
    {
      superSkillInstanceList.Remove(skill);
    }
    if (change)
    {
      FinalizeAttribute();
      AS_Log.Warning("Battle char ClearAbnormalState: side:" + selfSide + " slot:" + selfSlotID + " buffState:" + buffState);
    }
  }
  /// <summary>
  /// Adds to the resist mask. ResetAttribute clears the mask, so it lasts only until the next
  /// rebuild unless something reapplies it.
  /// </summary>
  public override void ResistAbnormalState(uint toResist)
  {
    resistState |= toResist;
  }
  /// <summary>
  /// True if a lasting item instance with this item ID is active.
  /// </summary>
  public override bool IsUsingItem(int itemID)
  {
    foreach (AS_SupportInstance skill in superSkillInstanceList)
    {
      if (skill.GetApplyType() == AS_SkillApplyType.FOREVER || skill.GetApplyType() == AS_SkillApplyType.TURN)
      {
        if (skill.supportType == AS_SupportInstanceType.AS_ITEM_INSTANCE)
        {
          AS_ItemInstance itemInstance = (AS_ItemInstance)skill;
          if (itemInstance.itemDefine.ID == itemID)
          {
            return true;
          }
        }
      }
    }
    return false;
  }
  /// <summary>
  /// True if a lasting non-item skill with this singleID is active.
  /// </summary>
  public override bool IsHavingSingleSkill(int singleID)
  {
    foreach (AS_SupportInstance skill in superSkillInstanceList)
    {
      if (skill.GetApplyType() == AS_SkillApplyType.FOREVER || skill.GetApplyType() == AS_SkillApplyType.TURN)
      {
        if (skill.supportType != AS_SupportInstanceType.AS_ITEM_INSTANCE)
        {
          AS_SkillInstance skillInstance = (AS_SkillInstance)skill;
          if (skillInstance.skillDefine.singleID == singleID)
          {
            return true;
          }
        }
      }
    }
    return false;
  }
  /// <summary>
  /// A skill with no state bits, or a character with no resistances, is never resisted.
  /// </summary>
  public override bool IsResistSkill(AS_SupportInstance skill)
  {
    if (skill.GetBuffStateType() == 0 || resistState == 0)
    {
      return false;
    }
    return (skill.GetBuffStateType() & resistState) != 0;
  }
  public override bool IsLimitBuffState(AS_SupportInstance skill)
  {
    if (skill.GetBuffStateType() == 0 || limitBuffState == 0)
    {
      return false;
    }
    // A limited buff is refused only once the per-character count has reached its maximum. A buff
    // state of 0 is never limited.
    return (skill.GetBuffStateType() & limitBuffState) != 0 && limitBuffStateCurCount >= limitBuffStateMaxCount;
  }
  /// <summary>
  /// Counts a limited buff as applied. Only InitAttribute resets this count; the attribute rebuild
  /// does not.
  /// </summary>
  public override void AddLimitBuffStateCount(AS_SupportInstance skill)
  {
    if (skill.GetBuffStateType() == 0 || limitBuffState == 0)
    {
      return;
    }
    if ((skill.GetBuffStateType() & limitBuffState) != 0)
    {
      limitBuffStateCurCount++;
    }
  }

  /// <summary>
  /// Returns the character to waiting with no actions used, and matches newHP to HP again.
  /// </summary>
  public override void ResetWaitState()
  {
    state = AS_CharacterState.CHAR_WAIT;
    turnActionCount = 0;
    newHP = HP;
  }
  /// <summary>
  /// Drops any predicted damage by matching newHP to HP.
  /// </summary>
  public void SyncTargetHP()
  {
    newHP = HP;
  }
  /// <summary>
  /// ResetAttribute restores normalAction, normalSkill and mode on every rebuild, so values set by
  /// these setters last only as long as something reapplies them.
  /// </summary>
  public override void ChangeNormalAction(int _actionID)
  {
    normalAction = _actionID;
  }

  public override void ChangeNormalSkill(int _skill)
  {
    normalSkill = _skill;
  }

  public override void ChangeMode(int _mode)
  {
    mode = _mode;
  }

  /// <summary>
  /// ResetAttribute clears this list too, so IDs must be added again on each rebuild.
  /// </summary>
  public override void AddCommonBodyEffectID(int _mode)
  {
    commonEffectIDList.Add(_mode);
  }

  /// <summary>
  /// The enemy bar gets the same HP and overkill as both old and new values, so only the barrier
  /// changes on it.
  /// </summary>
  public override void SetBarrier(int _barrier)
  {
    // A new barrier only raises the current one. A smaller value leaves it as it is.
    if (barrier < _barrier)
    {
      barrier = _barrier;
    }
    if (selfSide == AS_Side.PLAYER_SIDE)
    {
      battleMain.SetAllyHP(selfSlotID, HP, MaxHP, barrier);
    }
    else
    {
      battleMain.SetTargetHPBar(this, selfSlotID, HP, HP, MaxHP, barrier, element1, curOverkill, curOverkill, enemyDefine.overKill);
    }
  }
  /// <summary>
  /// Used the next time UpdateBarrier spawns a barrier effect.
  /// </summary>
  public override void SetBarrierEffect(int _effect)
  {
    barrierEffect = _effect;
  }

  /// <summary>
  /// ResetAttribute clears the override list, so the cap must be reapplied on each rebuild.
  /// </summary>
  public override void ForceDefZeroRace(int _race)
  {
    attackRaceDefOverrideList.Add(new AS_AttributeOverride(_race, 0));
  }
  public override void ForceDefHalfRace(int _race)
  {
    attackRaceDefOverrideList.Add(new AS_AttributeOverride(_race, 0.5f));
  }
  public override void Shake(float amount, float time)
  {
    shakeAmount = amount;
    // The shake fades at half its starting amount per second until shakeTime runs out. The
    // position then snaps back to originalPos.
    shakeDecay = shakeAmount * 0.5f;
    isShaking = true;
    shakeTime = time;
  }
  /// <summary>
  /// A button can be enabled for any character that is not dead and not in a no-action state.
  /// Unlike CanInputAction, this ignores HP and the turn state.
  /// </summary>
  public bool CanEnableButton()
  {
    return (state != AS_CharacterState.CHAR_DEAD && !IsNoActionState());
  }

  /// <summary>
  /// Runs the character to its base slot position over 0.5 s. CompleteEnterBattlefield then stands
  /// it and sets CHAR_FINISH.
  /// </summary>
  public override void EnterBattlefield()
  { 
    AS_Log.Log("BattleCharacterClass: EnterBattlefield");
    state = AS_CharacterState.CHAR_ENTER; 
    Run(); 
    moveTargetPos			 =	battleMain.GetCharBasePos((int)selfSide, selfSlotID); 
    float time			 =	0.5f; 
    TweenParms parms		 =	new TweenParms().Prop("position", moveTargetPos).Ease(EaseType.Linear)
      .OnComplete(CompleteEnterBattlefield); 
    HOTween.To(gameObject.transform, time, parms); 
  } 
 
  public void CompleteEnterBattlefield() 
  { 
    Stop(); 
    state = AS_CharacterState.CHAR_FINISH; 
  } 
}
