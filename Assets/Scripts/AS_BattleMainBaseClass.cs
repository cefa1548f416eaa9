/*
 * Keeps the battle state that characters, skills and modifiers share, and declares as abstract
 * every service they call on the scene: effects, hit numbers, HP and SP display, drops, sounds,
 * snapshots and debug commands. Its own logic is only the side check and the overlay counter.
 * StartOverlay and EndOverlay work in pairs, one pair per dimming action. isOverlay flips only
 * when the count leaves zero or returns to it, and overlayTime is reset at each flip. Effects to
 * preload and loaded prefabs are kept in dictionaries by file name, with separate maps for the
 * enemy.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The battle scene as the characters, skills and modifiers see it. AS_BattleMainClass, on the
/// battle scene's "Main Camera", does the work; this holds the state they share: the side whose
/// turn it is, the dimmed background during an action, the chain of skills, and the skills that
/// last over the battle.
/// </summary>
public abstract class AS_BattleMainBaseClass : MonoBehaviour
{
	/// <summary>
	/// Kind of an effect: an animated effect, or else a particle effect.
	/// </summary>
	public class EFFECT_TYPE
	{
		/// <summary>
		/// Aliases the AS_EffectType value so code can compare against EFFECT_TYPE.ANIME_EFFECT.
		/// </summary>
		public const AS_EffectType ANIME_EFFECT = AS_EffectType.ANIME_EFFECT;
	}

	// Particle effects under Resources/BattleEffect.
	public const string SP_FULL_EFFECT = "SPFull";
	public const string SP_ADD_EFFECT = "SPAdd";
	public const string HEALING_EFFECT = "Healing";
	public const string KILLER_EFFECT = "Killer";

	/// <summary>
	/// Side whose turn it is; CheckSide compares against it, and the player moves first by default.
	/// </summary>
	public AS_Side curSide = AS_Side.PLAYER_SIDE;
	public bool isAuto = false;
	/// <summary>
	/// True in the effect editor, where characters act without the battle's turns.
	/// </summary>
	public bool IsEditing = false;

	// The background is dimmed while at least one action with dimBG runs (overlayCount of them).
	protected bool isOverlay = false;
	/// <summary>
	/// overlayTime starts at 0.3 and is set to 0 at each change of isOverlay. Nothing in this class
	/// advances it.
	/// </summary>
	protected float overlayTime = 0.3f;
	protected float overlayAlpha = 0f;
	/// <summary>
	/// Number of running dimming actions.
	/// </summary>
	protected int overlayCount = 0;

	/// <summary>
	/// Damage factor of the current chain of skills, and the characters taking part in it.
	/// </summary>
	public float chainSuperFactor = 1f;
	/// <summary>
	/// Starts empty, with chainSuperFactor at 1.
	/// </summary>
	public List<int> chainSkillCharIDList = new List<int>();

	protected List<AS_SupportInstance> playerSuperSkillInstanceList = new List<AS_SupportInstance>();
	protected List<AS_SupportInstance> enemySuperSkillInstanceList = new List<AS_SupportInstance>();
	/// <summary>
	/// Two slots, both null until filled.
	/// </summary>
	protected AS_SkillInstance[] leaderSkillInstanceArray = new AS_SkillInstance[2];
	protected List<AS_TerrainSkillInstance> terrainSkillInstanceList = new List<AS_TerrainSkillInstance>();

	// Effects to preload, by file name, with the number of copies needed.
	protected Dictionary<string, int> toPreloadEffectCount = new Dictionary<string, int>();
	protected Dictionary<string, int> toPreloadParticleCount = new Dictionary<string, int>();
	/// <summary>
	/// Enemy effects and particles have their own maps, so the same file name is cached separately
	/// for each side.
	/// </summary>
	protected Dictionary<string, GameObject> effectPrefabMap = new Dictionary<string, GameObject>();
	protected Dictionary<string, GameObject> particlePrefabMap = new Dictionary<string, GameObject>();
	protected Dictionary<string, GameObject> enemyEffectPrefabMap = new Dictionary<string, GameObject>();
	protected Dictionary<string, GameObject> enemyParticlePrefabMap = new Dictionary<string, GameObject>();

	public bool CheckSide(AS_Side side)
	{
		return curSide == side;
	}

	public void StartOverlay()
	{
		// The count rises on every call, even while the background is already dimmed, so
		// overlapping actions each need their own EndOverlay.
		overlayCount++;
		if (!isOverlay)
		{
			isOverlay = true;
			// overlayTime is reset only on the first start, so a second action that begins
			// mid-fade does not restart the fade.
			overlayTime = 0f;
		}
	}

	public void EndOverlay()
	{
		// The guard keeps an unmatched EndOverlay from taking the count below zero.
		if (overlayCount > 0)
		{
			overlayCount--;
		}
		// The background clears only when the last action ends. For example, two starts give count
		// 2; the first end leaves 1 and the background stays dimmed; the second reaches 0 and
		// clears it.
		if (overlayCount == 0 && isOverlay)
		{
			isOverlay = false;
			overlayTime = 0f;
		}
	}

	/// <summary>
	/// Scene services implemented by the concrete battle class.
	/// </summary>
	public abstract void SaveSnapshot(bool isDecode);
	public abstract bool LoadSnapshot();
	public abstract void StartBattle();
	public abstract void OnCharDisable(AS_BattleCharacterClass battleChar);
	public abstract void OnCharEnable(AS_BattleCharacterClass battleChar);
	public abstract void ApplyGlobalSkillAlwaysModifier(AS_BattleCharacterClass battleChar, AS_ModifierProcessOrder processOrder);
	public abstract void ApplyGlobalSkillTurnModifier(AS_BattleCharacterClass battleChar);
	public abstract void ApplyGlobalSkillSectionModifier(AS_BattleCharacterClass battleChar);
	public abstract GameObject GetCharObject(int side, int slot);
	public abstract Vector3 GetCharBasePos(int side, int slot);
	public abstract void SetButtonSPFull(int iSlot);
	/// <summary>
	/// Takes the previous and new HP and overkill values together with their maximums, so the bar
	/// can move from the old value to the new one.
	/// </summary>
	public abstract void SetTargetHPBar(AS_BattleCharacterClass battleChar, int targetSlot, int lastHP, int HP, int maxHP, int barrier, AS_Element element, int lastOverkill, int curOverkill, int maxOverkill);
	public abstract void SetAllyHP(int slot, int HP, int MaxHP, int barrier);
	public abstract void SetAllySP(int slot, int SP, int MaxSP);
	public abstract void EnablePlayerButton(int iSlot, bool isEnable);
	public abstract void ShakeButton(int iSlot);
	public abstract GameObject LoadEffectPrefab(string effectName, Dictionary<string, GameObject> map);
	public abstract GameObject SpawnEffect(AS_Side side, string fileName, int effectID, bool isLoop);
	public abstract GameObject SpawnBodyEffect(AS_Side side, string fileName, int effectID);
	public abstract GameObject LoadParticlePrefab(string effectName, Dictionary<string, GameObject> map);
	public abstract GameObject SpawnParticle(string fileName, bool isLoop);
	public abstract GameObject SpawnBodyParticle(string fileName);
	public abstract void StartParticle(GameObject newObject, bool isLoop);
	public abstract void StartParticle(GameObject newObject, bool isLoop, bool isScaleUpStart);
	public abstract GameObject SpawnHitNum(int number, float x, float y, float z, bool isCritical);
	public abstract GameObject SpawnReflectHitNum(int number, float x, float y, float z);
	public abstract GameObject SpawnHealNum(int number, float x, float y, float z);
	public abstract GameObject SpawnPoisonNum(int number, float x, float y, float z);
	public abstract GameObject SpawnBleedNum(int number, float x, float y, float z);
	public abstract GameObject SpawnHitText(AS_HitTextType _type, float x, float y, float z, bool isRandomPos);
	public abstract void PlayOverkillEffect();
	public abstract void SpawnDrop(int dropType, int dropValue, int dropCount, Vector3 pos);
	public abstract void SpawnOverkillDrop(int dropType, int dropValue, int dropCount, Vector3 pos);
	public abstract void PlaySound(string resName);
	public abstract void PlayVoice(int CharID, AS_VoiceType type);
	public abstract UnityEngine.Object LoadSound(string resName);
	public abstract void AddSuperSkillInstance(AS_Side side, AS_SupportInstance skillInstance);
	public abstract void RemoveAllSkill(AS_Side side);
	public abstract void LaunchTerrainState(AS_Side side, int terrainStateID);
	public abstract void SpawnChar(AS_Side _side, int motherCharID, AS_EnemySpawn spawnChar);
	public abstract void CheckMotherKillSpawn(AS_Side _side, int motherCharID);
	public abstract void AddDropEgg(int eggID, int eggLevel, int eggSync, Vector3 pos, bool isOverkill);
	public abstract void AddDropItem(int itemID, int itemCount, Vector3 pos, bool isOverkill);
	public abstract void AddDropPoint(int point, Vector3 pos, bool isOverkill);
	public abstract void AddDropExGachaTicket(int exGachaTicketID, Vector3 pos, bool isOverkill);
	public abstract void AddOverkillSuccess(int overkillID);
	public abstract void AddDeadDropSuccess(int deadDropID);
	public abstract void EnableAuto();
	public abstract void ShakeCamera(int shakeID);
	public abstract void DebugSetSPFull();
	public abstract void DebugSetHPFull();
	public abstract void DebugSetPlayerDying();
	public abstract void DebugSetPlayerHPPercentage(float percentage);
	public abstract void DebugSetPlayerCharge();
	public abstract void DebugSetEnemyDying();
	public abstract void DebugSetEnemyHPPercentage(float percentage);
	public abstract void DebugSetEnemyDead();
	public abstract void EditorClearEffect();
	public abstract int GetTargetSelected();
	public abstract void ClearTargetSelected();
	public abstract void DebugLog();
	public abstract void UpdateBuffIcon(AS_BattleCharacterClass battleChar);
	public abstract void StopBodyEffectObject(GameObject effectObject);
	public abstract void StopEffectObject(GameObject effectObject);
	public abstract void BuildMemberElementList();
	public abstract bool HaveMemberElement(AS_Element element);
	public abstract void BuildMemberRaceList();
	public abstract int GetMemberRaceCount();
}
