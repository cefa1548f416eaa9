/*
 * Reads a saved battle snapshot into battle state and runs the battle scene's Unity lifecycle.
 * ParseSnapshotJSONObject matches each top-level key case-insensitively and sends its value to one
 * of three places: the snapshot field's counters and lists, this class's own battle state
 * (section, side, items, rewards, drops), or the shared AS_GlobalData.Instance singleton. Awake
 * caches UI references and builds the terrain modifier table. Start resets the shared counters,
 * and then both Start and DebugStart pick a tutorial state, build the scene, start music and
 * launch the WaitDataAndStart coroutine. ClearScene tears all of that down and clears isInit,
 * while MemoryWarningClear frees only part of it.
 */
using UnityEngine;
using System;
using Prime31;
using SmoothMoves;
using Boomlagoon.JSON;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{
	/// <summary>
	/// Each top-level key is compared with string.Compare ignoring case, so "questid" and "QuestID"
	/// reach the same branch, and unknown keys are passed over. Numbers arrive as JSONValue.Number
	/// doubles, and the int casts truncate toward zero, so 3.9 becomes 3.
	/// </summary>
	private void ParseSnapshotJSONObject( JSONObject jsonObject )
	{
		// saveVersion is read once before the loop, and only when it is a JSON number. If it is
		// absent, curSaveVersion keeps its earlier value. The loop below has no branch for this
		// key.
		JSONValue saveVersion = jsonObject.GetValue( "saveVersion" );
		if( saveVersion != null && saveVersion.Type == JSONValueType.Number )
		{
			snapshot.curSaveVersion = (float)saveVersion.Number;
		}
		// Key order mostly does not matter. Each list branch clears its target before filling it,
		// so a key that repeats keeps only its last array.
		foreach ( var item in jsonObject )
		{
			if ( string.Compare( item.Key, "UID", true ) == 0 )
			{
			}
			else if ( string.Compare( item.Key, "complete", true ) == 0 )
			{
				snapshot.complete = (int)item.Value.Number;
			}
			else if ( string.Compare( item.Key, "uploaded", true ) == 0 )
			{
				snapshot.uploaded = (int)item.Value.Number;
			}
			else if ( string.Compare( item.Key, "questID", true ) == 0 )
			{
				snapshot.questID = (int)item.Value.Number;
			}
			else if ( string.Compare( item.Key, "timestamp", true ) == 0 )
			{
				snapshot.timestamp = (int)item.Value.Number;
			}
			else if ( string.Compare( item.Key, "sectionIndex", true ) == 0 )
			{
				// sectionIndex goes straight into this class's curBattleSectionIndex field, not
				// into the snapshot object.
				curBattleSectionIndex = (int)item.Value.Number;
			}
			else if ( string.Compare( item.Key, "curSide", true ) == 0 )
			{
				// curSide and battleState are stored as integers and cast to their enums. A number
				// outside the defined members still casts without error and yields an unnamed enum
				// value.
				curSide = (AS_Side)((int)item.Value.Number);
			}
			else if ( string.Compare( item.Key, "battleState", true ) == 0 )
			{
				battleState = (AS_BattleState)((int)item.Value.Number);
			}
			else if ( string.Compare( item.Key, "turnCount", true ) == 0 )
			{
				// These counters are written to the shared singleton. Start writes zero to
				// turnCount, timePass, continueCount and sectionTurnCount, so the call order
				// between Start and this method decides which value survives.
				AS_GlobalData.Instance.turnCount = (int)item.Value.Number;
			}
			else if ( string.Compare( item.Key, "timePass", true ) == 0 )
			{
				// timePass keeps its fractional part as a float, unlike the int counters around
				// it.
				AS_GlobalData.Instance.timePass = (float)item.Value.Number;
			}
			else if ( string.Compare( item.Key, "continueCount", true ) == 0 )
			{
				AS_GlobalData.Instance.continueCount = (int)item.Value.Number;
			}
			else if ( string.Compare( item.Key, "recordPlayerUID", true ) == 0 )
			{
				AS_GlobalData.Instance.recordPlayerUID = (int)item.Value.Number;
			}
			else if ( string.Compare( item.Key, "sectionTurnCount", true ) == 0 )
			{
				AS_GlobalData.Instance.sectionTurnCount = (int)item.Value.Number;
			}
			else if ( string.Compare( item.Key, "liveDefaultPlayerUID", true ) == 0 )
			{
				AS_GlobalData.Instance.liveDefaultPlayerUID = (int)item.Value.Number;
			}
			else if ( string.Compare( item.Key, "curParty", true ) == 0 )
			{
				AS_GlobalData.Instance.curParty = (int)item.Value.Number;
			}
			else if ( string.Compare( item.Key, "party", true ) == 0 )
			{
				int party = AS_GlobalData.Instance.curParty;
			}
			else if ( string.Compare( item.Key, "playerSkill", true ) == 0 )
			{
				// The list is cleared before the type check, so a value that is not an array
				// leaves the list empty rather than stale. Array entries that are not objects are
				// skipped, and each object becomes one AS_SkillSnapshot whose missing keys keep
				// the values a new instance starts with.
				snapshot.playerSkillList.Clear();
				if ( item.Value.Type == JSONValueType.Array )
				{
					foreach ( var item2 in item.Value.Array )
					{
						if ( item2.Type == JSONValueType.Object )
						{
							JSONObject obj = item2.Obj;
							AS_SkillSnapshot snapshot2 = new AS_SkillSnapshot();
							foreach ( var item3 in obj )
							{
								if ( string.Compare( item3.Key, "type", true ) == 0 )
								{
									snapshot2.type = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "ID", true ) == 0 )
								{
									snapshot2.ID = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "curTurn", true ) == 0 )
								{
									snapshot2.curTurn = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "maxTurn", true ) == 0 )
								{
									snapshot2.maxTurn = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "sourceSide", true ) == 0 )
								{
									snapshot2.sourceSide = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "sourceSlot", true ) == 0 )
								{
									snapshot2.sourceSlot = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "targetSlot", true ) == 0 )
								{
									// targetSlot is cleared before it is filled, so if the key
									// appears twice in one object, only the last array is kept.
									// Each entry is added in array order.
									snapshot2.targetSlot.Clear();
									if ( item3.Value.Type == JSONValueType.Array )
									{
										foreach ( var item4 in item3.Value.Array )
										{
											snapshot2.targetSlot.Add( (int)item4.Number );
										}
									}
								}
							}
							snapshot.playerSkillList.Add( snapshot2 );
						}
					}
				}
			}
			else if ( string.Compare( item.Key, "enemySkill", true ) == 0 )
			{
				// This branch parses exactly like playerSkill but fills enemySkillList. The two
				// branches have to be changed together when a skill field is added.
				snapshot.enemySkillList.Clear();
				if ( item.Value.Type == JSONValueType.Array )
				{
					foreach ( var item2 in item.Value.Array )
					{
						if ( item2.Type == JSONValueType.Object )
						{
							JSONObject obj = item2.Obj;
							AS_SkillSnapshot snapshot2 = new AS_SkillSnapshot();
							foreach ( var item3 in obj )
							{
								if ( string.Compare( item3.Key, "type", true ) == 0 )
								{
									snapshot2.type = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "ID", true ) == 0 )
								{
									snapshot2.ID = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "curTurn", true ) == 0 )
								{
									snapshot2.curTurn = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "maxTurn", true ) == 0 )
								{
									snapshot2.maxTurn = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "sourceSide", true ) == 0 )
								{
									snapshot2.sourceSide = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "sourceSlot", true ) == 0 )
								{
									snapshot2.sourceSlot = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "targetSlot", true ) == 0 )
								{
									snapshot2.targetSlot.Clear();
									if ( item3.Value.Type == JSONValueType.Array )
									{
										foreach ( var item4 in item3.Value.Array )
										{
											snapshot2.targetSlot.Add( (int)item4.Number );
										}
									}
								}
							}
							snapshot.enemySkillList.Add( snapshot2 );
						}
					}
				}
			}
			else if ( string.Compare( item.Key, "assist", true ) == 0 )
			{
				// Assist fields are written into the existing AS_GlobalData.Instance.curAssist
				// object, not into a new one, so any field missing from the snapshot keeps its
				// current value. After a restart there is none yet, so one is made.
				if ( item.Value.Type == JSONValueType.Object )
				{
					if ( AS_GlobalData.Instance.curAssist == null )
					{
						AS_GlobalData.Instance.curAssist = new AS_AssistData();
					}
					JSONObject obj = item.Value.Obj;
					foreach ( var item2 in obj )
					{
						if ( string.Compare( item2.Key, "friend", true ) == 0 )
						{
							// friend is true for any nonzero number, such as 1 or 2, and false
							// only for 0.
							AS_GlobalData.Instance.curAssist.friend = item2.Value.Number != 0 ? true : false;
						}
						else if ( string.Compare( item2.Key, "UID", true ) == 0 )
						{
							// These writes go through curAssist.data and data.leaderChar, and this
							// method never creates either of those nested objects.
							AS_GlobalData.Instance.curAssist.data.UID = (int)item2.Value.Number;
						}
						else if ( string.Compare( item2.Key, "leaderChar", true ) == 0 && item2.Value.Type == JSONValueType.Object )
						{
							JSONObject obj2 = item2.Value.Obj;
							foreach ( var item3 in obj2 )
							{
								if ( string.Compare( item3.Key, "ID", true ) == 0 )
								{
									AS_GlobalData.Instance.curAssist.data.leaderChar.ID = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "exp", true ) == 0 )
								{
									AS_GlobalData.Instance.curAssist.data.leaderChar.exp = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "level", true ) == 0 )
								{
									AS_GlobalData.Instance.curAssist.data.leaderChar.level = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "breakMaxSync", true ) == 0 )
								{
									AS_GlobalData.Instance.curAssist.data.leaderChar.breakMaxSync = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "addHp", true ) == 0 )
								{
									AS_GlobalData.Instance.curAssist.data.leaderChar.addHp = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "addAtk", true ) == 0 )
								{
									AS_GlobalData.Instance.curAssist.data.leaderChar.addAtk = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "addDef", true ) == 0 )
								{
									AS_GlobalData.Instance.curAssist.data.leaderChar.addDef = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "addHel", true ) == 0 )
								{
									AS_GlobalData.Instance.curAssist.data.leaderChar.addHel = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "skillLevel", true ) == 0 )
								{
									AS_GlobalData.Instance.curAssist.data.leaderChar.skillLevel = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "terrainSkillID", true ) == 0 )
								{
									AS_GlobalData.Instance.curAssist.data.leaderChar.terrainSkillID = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "terrainSkillLevel", true ) == 0 )
								{
									AS_GlobalData.Instance.curAssist.data.leaderChar.terrainSkillLevel = (int)item3.Value.Number;
								}
							}
						}
					}
				}
			}
			else if ( string.Compare( item.Key, "team", true ) == 0 )
			{
				// Player team entries become AS_CharSnapshot records. This side reads identity
				// fields (charID, level, UID, leader and assist flags) that the enemy branch below
				// does not read.
				snapshot.charList.Clear();
				if ( item.Value.Type == JSONValueType.Array )
				{
					foreach ( var item2 in item.Value.Array )
					{
						if ( item2.Type == JSONValueType.Object )
						{
							JSONObject obj = item2.Obj;
							AS_CharSnapshot snapshot2 = new AS_CharSnapshot();
							foreach ( var item3 in obj )
							{
								if ( string.Compare( item3.Key, "charID", true ) == 0 )
								{
									snapshot2.charID = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "level", true ) == 0 )
								{
									snapshot2.level = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "isLeader", true ) == 0 )
								{
									// isLeader and isAssist use the same rule as friend: nonzero
									// means true.
									snapshot2.isLeader = item3.Value.Number != 0 ? true : false;
								}
								else if ( string.Compare( item3.Key, "isAssist", true ) == 0 )
								{
									snapshot2.isAssist = item3.Value.Number != 0 ? true : false;
								}
								else if ( string.Compare( item3.Key, "Slot", true ) == 0 )
								{
									snapshot2.Slot = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "UID", true ) == 0 )
								{
									snapshot2.UID = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "MaxHP", true ) == 0 )
								{
									snapshot2.MaxHP = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "HP", true ) == 0 )
								{
									snapshot2.HP = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "SP", true ) == 0 )
								{
									snapshot2.SP = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "charge", true ) == 0 )
								{
									// The JSON key is "charge" but the field is isCharge, and the
									// value stays an int rather than becoming a bool.
									snapshot2.isCharge = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "normalAction", true ) == 0 )
								{
									snapshot2.normalAction = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "normalSkill", true ) == 0 )
								{
									snapshot2.normalSkill = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "mode", true ) == 0 )
								{
									snapshot2.mode = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "barrier", true ) == 0 )
								{
									snapshot2.barrier = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "barrierEffect", true ) == 0 )
								{
									snapshot2.barrierEffect = (int)item3.Value.Number;
								}
							}
							snapshot.charList.Add( snapshot2 );
						}
					}
				}
			}
			else if ( string.Compare( item.Key, "enemy", true ) == 0 )
			{
				// Enemy entries reuse AS_CharSnapshot but read a different set of keys. They have
				// no identity fields, and they add turnActionCount, turnActionMax and nextMove,
				// which the team branch ignores.
				snapshot.enemyList.Clear();
				if ( item.Value.Type == JSONValueType.Array )
				{
					foreach ( var item2 in item.Value.Array )
					{
						if ( item2.Type == JSONValueType.Object )
						{
							JSONObject obj = item2.Obj;
							AS_CharSnapshot snapshot2 = new AS_CharSnapshot();
							foreach ( var item3 in obj )
							{
								if ( string.Compare( item3.Key, "Slot", true ) == 0 )
								{
									snapshot2.Slot = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "MaxHP", true ) == 0 )
								{
									snapshot2.MaxHP = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "HP", true ) == 0 )
								{
									snapshot2.HP = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "SP", true ) == 0 )
								{
									snapshot2.SP = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "charge", true ) == 0 )
								{
									snapshot2.isCharge = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "normalAction", true ) == 0 )
								{
									snapshot2.normalAction = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "normalSkill", true ) == 0 )
								{
									snapshot2.normalSkill = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "mode", true ) == 0 )
								{
									snapshot2.mode = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "barrier", true ) == 0 )
								{
									snapshot2.barrier = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "barrierEffect", true ) == 0 )
								{
									snapshot2.barrierEffect = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "turnActionCount", true ) == 0 )
								{
									snapshot2.turnActionCount = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "turnActionMax", true ) == 0 )
								{
									snapshot2.turnActionMax = (int)item3.Value.Number;
								}
								else if ( string.Compare( item3.Key, "nextMove", true ) == 0 )
								{
									snapshot2.nextMove = (int)item3.Value.Number;
								}
							}
							snapshot.enemyList.Add( snapshot2 );
						}
					}
				}
			}
			else if ( string.Compare( item.Key, "itemCarry", true ) == 0 )
			{
				// Unlike the other list branches, itemCarry is not cleared. Entries are written
				// into the fixed itemCarry slots by position, so slots past the array's length
				// keep their earlier values. index advances only for object entries, and the loop
				// stops once MAX_BATTLE_ITEM_LIST slots are filled. For example, with a limit of 4
				// and six objects, only the first four are read.
				if ( item.Value.Type == JSONValueType.Array )
				{
					int index = 0;
					foreach ( var item2 in item.Value.Array )
					{
						if ( item2.Type == JSONValueType.Object )
						{
							JSONObject obj = item2.Obj;
							// Each entry object must supply both itemID and count, which are read
							// by key.
							itemCarry[index].itemID = (int)obj["itemID"].Number;
							itemCarry[index].count = (int)obj["count"].Number;
							++index;
							if ( index >= AS_Define.MAX_BATTLE_ITEM_LIST )
							{
								break;
							}
						}
					}
				}
			}
			else if ( string.Compare( item.Key, "itemUsed", true ) == 0 )
			{
				// itemUsed is filled by position in the same way. Here every array entry counts
				// toward the limit, because entries are not checked for being objects.
				if ( item.Value.Type == JSONValueType.Array )
				{
					int index = 0;
					foreach ( var item2 in item.Value.Array )
					{
						itemUsed[index] = (int)item2.Number;
						++index;
						if ( index >= AS_Define.MAX_BATTLE_ITEM_LIST )
						{
							break;
						}
					}
				}
			}
			else if ( string.Compare( item.Key, "rewardMoney", true ) == 0 )
			{
				// Reward totals are stored in battleReward, keyed by AS_RewardType, rather than in
				// separate fields.
				battleReward[AS_RewardType.MONEY] = (int)item.Value.Number;
			}
			else if ( string.Compare( item.Key, "rewardSoul", true ) == 0 )
			{
				battleReward[AS_RewardType.SOUL] = (int)item.Value.Number;
			}
			else if ( string.Compare( item.Key, "rewardExp", true ) == 0 )
			{
				battleReward[AS_RewardType.EXP] = (int)item.Value.Number;
			}
			else if ( string.Compare( item.Key, "eggGet", true ) == 0 )
			{
				eggGet = (int)item.Value.Number;
			}
			else if ( string.Compare( item.Key, "coinGet", true ) == 0 )
			{
				coinGet = (int)item.Value.Number;
			}
			else if ( string.Compare( item.Key, "exTicketGet", true ) == 0 )
			{
				exTicketGet = (int)item.Value.Number;
			}
			else if ( string.Compare( item.Key, "typeEggGet", true ) == 0 )
			{
				// typeEggGet is a flat list of numbers. Clearing it first makes a reload replace
				// the list rather than append to it.
				typeEggGet.Clear();
				if ( item.Value.Type == JSONValueType.Array )
				{
					foreach ( var item2 in item.Value.Array )
					{
						typeEggGet.Add( (int)item2.Number );
					}
				}
			}
			else if ( string.Compare( item.Key, "eggDrop", true ) == 0 )
			{
				// Each egg drop object is read with the fixed keys UID, eggID, eggLevel and
				// eggSync. Entries that are not objects are skipped.
				eggDropList.Clear();
				if ( item.Value.Type == JSONValueType.Array )
				{
					foreach ( var item2 in item.Value.Array )
					{
						if ( item2.Type == JSONValueType.Object )
						{
							JSONObject obj = item2.Obj;
							AS_EggDrop data = new AS_EggDrop();
							data.UID = (int)obj["UID"].Number;
							data.eggID = (int)obj["eggID"].Number;
							data.eggLevel = (int)obj["eggLevel"].Number;
							data.eggSync = (int)obj["eggSync"].Number;
							eggDropList.Add(data);
						}
					}
				}
			}
			else if ( string.Compare( item.Key, "itemDrop", true ) == 0 )
			{
				itemDropList.Clear();
				if ( item.Value.Type == JSONValueType.Array )
				{
					foreach ( var item2 in item.Value.Array )
					{
						if ( item2.Type == JSONValueType.Object )
						{
							JSONObject obj = item2.Obj;
							AS_ItemData data = new AS_ItemData();
							data.itemID = (int)obj["itemID"].Number;
							data.count = (int)obj["count"].Number;
							itemDropList.Add(data);
						}
					}
				}
			}
			else if ( string.Compare( item.Key, "overkillSuccess", true ) == 0 )
			{
				// overkillSuccessList holds plain integers, one per array entry, in array order.
				overkillSuccessList.Clear();
				if ( item.Value.Type == JSONValueType.Array )
				{
					foreach ( var item2 in item.Value.Array )
					{
						overkillSuccessList.Add((int)item2.Number);
					}
				}
			}
		}
	}
	/// <summary>
	/// Unity calls this when the app is sent to the background or resumed. It logs the call and
	/// returns early while isInit is false.
	/// </summary>
	private void OnApplicationPause( bool pause )
	{
		AS_Log.Warning("OnApplicationPause");
		if ( !isInit )
		{
			return;
		}
		if ( pause )
		{
		}
	}
	/// <summary>
	/// Unity calls this when the app quits. It logs the call and does nothing more while isInit is
	/// false.
	/// </summary>
	private void OnApplicationQuit()
	{
		AS_Log.Warning("OnApplicationQuit");
		if ( !isInit )
		{
			return;
		}
	}
	/// <summary>
	/// Unity runs Awake before Start, so the references and scales cached here are in place when
	/// Start builds the scene.
	/// </summary>
	private void Awake()
	{
		Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
		
		// vSync is turned off because Unity ignores targetFrameRate while vSyncCount is nonzero.
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 60;
		
		InitObjectReference();
		
		// The nine terrain slots share only three modifier instances. Slots 0-2 hold one
		// defence-up object, slots 3-5 one heal-up object and slots 6-8 one attack-up object, so
		// any state changed through one slot is seen by its two partners.
		terrainModifier[0] = new AS_DefenceUpModifier( 5.0f );		//	Fire
		terrainModifier[ 1 ] = terrainModifier[ 0 ];	// Light
		terrainModifier[ 2 ] = terrainModifier[ 0 ];	// Dark
		terrainModifier[ 3 ] = new AS_HealUpModifier( 5.0f );		// Water
		terrainModifier[ 4 ] = terrainModifier[ 3 ];	// Nature
		// Slot 4 already holds the slot 3 instance, so Earth shares it as well.
		terrainModifier[ 5 ] = terrainModifier[ 4 ];	// Earth
		terrainModifier[ 6 ] = new AS_AttackUpModifier( 5.0f );	// Wind
		terrainModifier[ 7 ] = terrainModifier[ 6 ];	// Physic
		terrainModifier[ 8 ] = terrainModifier[ 7 ];	// Void
		
		// The revive count text meshes are found by child path under ReviveDialog. Renaming those
		// children breaks the lookups. Without a ReviveDialog, these references are left unset.
		if( ReviveDialog != null )
		{
			ReviveFadeInOut = ReviveDialog.GetComponent< UIFadeInOut >();
			textReviveItem = ReviveDialog.transform.Find( "ItemButton/ButtonGraphic/Count" ).GetComponent< tk2dTextMesh >();
			textMagicStone = ReviveDialog.transform.Find( "MagicStoneButton/ButtonGraphic/Count" ).GetComponent< tk2dTextMesh >();
		}
		
		// Records the starting local scales of the money and egg icons and texts before anything
		// else changes them.
		originalIconMoneyScale = iconMoney.transform.localScale;
		originalTextMoneyScale = textMoney.transform.localScale;
		originalIconEggScale = iconEgg.transform.localScale;
		originalTextEggScale = textEgg.transform.localScale;
		
		// debugNotice is found by name and hidden here. SetDebugNotice later shows it only when a
		// debug option is on.
		debugNotice = GameObject.Find( "DebugNotice2" );
		debugNotice.SetActive( false );
	}
	
	private void OnDestroy()
	{
	}
	/// <summary>
	/// Tears down everything the battle scene built. The black cover is shown first so it hides the
	/// screen while the background, characters, buttons, pools, cached prefabs and audio are
	/// released. Unused assets are then unloaded and isInit is cleared, which sends the pause and
	/// quit hooks back to their early return.
	/// </summary>
	public void ClearScene()
	{
		blackCover.SetActive( true );
		
		if( battleBG )
		{
			Destroy( battleBG );
			battleBG = null;
		}
		
		leaderBattleChar = null;
		assistBattleChar = null;
		
		// charObject is indexed [side, slot] with two sides. Each character's component gets
		// Clear() before its GameObject is destroyed, and the slot is set to null so later null
		// checks treat it as empty.
		for( int i = 0; i < 2; ++i )
		{
			for( int j = 0; j < AS_BattleDefine.MAX_BATTLE_SLOT; ++j )
			{
				if( charObject[ i, j ] != null )
				{
					AS_BattleCharacterClass charObjectClass = charObject[ i, j ].GetComponent< AS_BattleCharacterClass >();
					
					if( charObjectClass != null )
					{
						charObjectClass.Clear();
					}
					
					Destroy( charObject[ i, j ] );
					charObject[ i, j ] = null;
				}
			}
		}
		
		// charButton and charButtonBase are single rows of MAX_BATTLE_SLOT entries, one per slot,
		// unlike the two-side charObject grid.
		for( int i = 0; i < AS_BattleDefine.MAX_BATTLE_SLOT; ++i )
		{
			if( charButton[ i ] != null )
			{
				Destroy( charButton[ i ] );
				charButton[ i ] = null;
			}
			
			if( charButtonBase[ i ] != null )
			{
				Destroy( charButtonBase[ i ] );
				charButtonBase[ i ] = null;
			}
		}
		for( int i = 0; i < AS_Define.MAX_BATTLE_ITEM_LIST; ++i )
		{
			if( itemButton[ i ] != null )
			{
				Destroy( itemButton[ i ] );
				itemButton[ i ] = null;
			}
		}
		
		// Prefab references are only dropped, not destroyed, so Resources.UnloadUnusedAssets below
		// can release those assets once nothing else holds them.
		basicButtonPrefab = null;
		
		for( int i = 0; i < 6; ++i )
		{
			if( battleButtonPrefab[ i ] != null )
			{
				battleButtonPrefab[ i ] = null;
			}
		}
		
		itemButtonPrefab = null;
		
		shadowPrefab = null;
		
		// Each pool family (player, enemy and body) has an effect pool and a particle pool, and
		// all six are cleared.
		ClearEffectPool( effectPool );
		ClearParticlePool( particlePool );
		
		ClearEffectPool( enemyEffectPool );
		ClearParticlePool( enemyParticlePool );
		
		ClearEffectPool( bodyEffectPool );
		ClearParticlePool( bodyParticlePool );
		
		ClearHitNumPool();
		ClearHitTextPool();
		
		ClearDrop();
		
		ClearEffectPrefab( effectPrefabMap );
		ClearParticlePrefab( particlePrefabMap );
		ClearEffectPrefab( enemyEffectPrefabMap );
		ClearParticlePrefab( enemyParticlePrefabMap );
		
		ClearAudioClip();
		
		VoicePlayer.GetComponent<AS_VoicePlayer>().ClearAudioClip();
		SoundPlayer.GetComponent<AS_SoundPlayer>().ClearAudioClip();
		
		if( actionHint )
		{
			Destroy( actionHint );
			actionHint = null;
		}
		
		if( TutorialUI != null )
		{
			Destroy( TutorialUI );
			TutorialUI = null;
		}
		
		TutorialUIPrefab = null;
		
		// UnloadUnusedAssets runs after every reference above has been cleared, because Unity does
		// not unload assets that are still referenced. GC.Collect then reclaims the released
		// managed objects.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		
		isInit = false;
	}
	
	/// <summary>
	/// A lighter cleanup for low memory. It clears only the enemy effect and particle pools and
	/// prefab maps, the hit number and hit text pools, and the drops. Player and body pools and the
	/// scene itself stay, and isInit is left unchanged.
	/// </summary>
	public void MemoryWarningClear()
	{
		ClearEffectPool( enemyEffectPool );
		ClearParticlePool( enemyParticlePool );
		
		ClearEffectPrefab( enemyEffectPrefabMap );
		ClearParticlePrefab( enemyParticlePrefabMap );
		
		ClearHitNumPool();
		ClearHitTextPool();
		
		ClearDrop();
	}
	
	/// <summary>
	/// Starts a battle the way Start does, with these differences: it does not reset the shared
	/// turn and time counters, it always plays WindElement instead of looking up bgid2Bgm, it
	/// leaves AudioListener.volume alone, and it does not hide the turn texts when there is no time
	/// limit.
	/// </summary>
	public void DebugStart()
	{
		isDebugNotStart = false;
		
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		
		enemyNameText.text = string.Empty;
		
		iconElement.renderer.enabled = false;
		
		iconTreasure.SetActive( false );
		treasureEffect.SetActive( false );
		
		AS_GlobalData.Instance.tutorialState = 0;
		
		// tutorialState is reset to 0 above, then set to 1, 2 or 3 only for quests 1000, 10112 and
		// 10113, and only if that quest is not yet cleared. For example, replaying an already
		// cleared quest 1000 leaves it at 0.
		switch( AS_QuestPrediction.Instance.ID )
		{
		case 1000:
		{
			if( !AS_GlobalData.Instance.CheckQuestClear( AS_QuestPrediction.Instance.ID ) )
			{
				AS_GlobalData.Instance.tutorialState = 1;
			}
		}
			break;
			
		case 10112:
		{
			if( !AS_GlobalData.Instance.CheckQuestClear( AS_QuestPrediction.Instance.ID ) )
			{
				AS_GlobalData.Instance.tutorialState = 2;
			}
		}
			break;
			
		case 10113:
		{
			if( !AS_GlobalData.Instance.CheckQuestClear( AS_QuestPrediction.Instance.ID ) )
			{
				AS_GlobalData.Instance.tutorialState = 3;
			}
		}
			break;
			
		default:
			break;
		}
		
		autoButton.SetActive( false );
		
		if( !IsEditing )
		{
			// The menu button is hidden only in tutorial state 1.
			buttonMenu.SetActive( ( AS_GlobalData.Instance.tutorialState == 1 ) ? false : true );
			loadingUI.SetActive( true );
		}
		
		// Load Battle Scene
		InitBattleScene();
		
		if( bgmClip != null )
		{
			// The previous BGM clip is unloaded before the next track starts, so the old clip is
			// not kept in memory alongside the new one.
			Resources.UnloadAsset( bgmClip );
		}
		
		PlayBGM( "BGM/" + "WindElement" );
		
		// Sound
		tk2dUIAudioManager.Instance.Volume( AS_GlobalData.Instance.sfxVolume );
		
		SetDebugNotice();
		StartCoroutine( "WaitDataAndStart" );
	}
	
	/// <summary>
	/// Zeroes the shared battle counters on AS_GlobalData.Instance and sets the debug flags to
	/// false. It then prepares the HUD, picks the tutorial state, builds the scene through
	/// InitBattleScene and finally starts the WaitDataAndStart coroutine.
	/// </summary>
	private void Start()
	{
		AS_GlobalData.Instance.turnCount = 0;
		AS_GlobalData.Instance.timePass = 0.0f;
		AS_GlobalData.Instance.continueCount = 0;
		AS_GlobalData.Instance.sectionTurnCount = 0;
		
		isDebugSection = false;		// Debug only
		isDebugCutin = false;
		isDebugNotStart = false;
		isDebugNotPreloadEffect = false;
		
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		
		if( isDebugNotStart )
		{
			AS_Log.Log("Battle debug not start");
			return;
		}
		
		// Logs the tk2dCamera's pixel size as width x height.
		AS_Log.Log( "" + GameObject.Find("tk2dCamera").camera.pixelWidth + " x " + GameObject.Find("tk2dCamera").camera.pixelHeight );
		
		// The HP and overkill bars are set to zero directly, with showOverkill off, before the
		// scene is built.
		SetHPBarDirectly( 0.0f, 0.0f );
		SetOverkillBarDirectly( 0.0f );
		showOverkill = false;
		
		enemyNameText.text = string.Empty;
		
		iconElement.renderer.enabled = false;
		
		iconTreasure.SetActive( false );
		treasureEffect.SetActive( false );
		
		AS_GlobalData.Instance.tutorialState = 0;
		
		switch( AS_QuestPrediction.Instance.ID )
		{
		case 1000:
		{
			if( !AS_GlobalData.Instance.CheckQuestClear( AS_QuestPrediction.Instance.ID ) )
			{
				AS_GlobalData.Instance.tutorialState = 1;
			}
		}
			break;
			
		case 10112:
		{
			if( !AS_GlobalData.Instance.CheckQuestClear( AS_QuestPrediction.Instance.ID ) )
			{
				AS_GlobalData.Instance.tutorialState = 2;
			}
		}
			break;
			
		case 10113:
		{
			if( !AS_GlobalData.Instance.CheckQuestClear( AS_QuestPrediction.Instance.ID ) )
			{
				AS_GlobalData.Instance.tutorialState = 3;
			}
		}
			break;
			
		default:
			break;
		}
		
		autoButton.SetActive( false );
		
		// In editing mode, the menu button and loading UI are left as they are.
		if( !IsEditing )
		{
			buttonMenu.SetActive( ( AS_GlobalData.Instance.tutorialState == 1 ) ? false : true );
			loadingUI.SetActive( true );
		}
		
		// Load Battle Scene
		InitBattleScene();
		
		if( bgmClip != null )
		{
			Resources.UnloadAsset( bgmClip );
		}
		
		string bgmKey;
		// Music is chosen from the quest's BGID through bgid2Bgm. A BGID with no entry falls back
		// to WindElement and plays "BGM/WindElement".
		if( !bgid2Bgm.TryGetValue( AS_QuestPrediction.Instance.BGID, out bgmKey) )
		{
			bgmKey = "WindElement";
		}
		
		// The master listener volume and the UI sound volume are applied from the saved settings
		// before the music starts.
		AudioListener.volume = AS_GlobalData.Instance.mainVolume;
		tk2dUIAudioManager.Instance.Volume( AS_GlobalData.Instance.sfxVolume );
		PlayBGM( "BGM/" + bgmKey );
		
		SetDebugNotice();
		
		// A battleTimeLimit of 0 hides the turn and remaining-count texts, and each text is
		// checked for null separately.
		if( AS_QuestPrediction.Instance.battleTimeLimit == 0 )
		{
			if( textTurn != null )
			{
				textTurn.gameObject.SetActive( false );
			}
			if( textRemain != null )
			{
				textRemain.gameObject.SetActive( false );
			}
		}
		
		// Starting the coroutine by its string name lets StopCoroutine stop it later using the
		// same name.
		StartCoroutine( "WaitDataAndStart" );
	}
	/// <summary>
	/// Shows the debug banner when either debug flag is set or either debug string is non-empty. A
	/// custom debugNotice string takes priority over the fixed "DEBUG MODE" text, and Commit
	/// applies the new text to the mesh.
	/// </summary>
	private void SetDebugNotice()
	{
		if( debugNotice )
		{
			bool isDebug = (
				AS_GlobalData.Instance.isDebugSkill || 
				AS_GlobalData.Instance.isDebugDamageNotFinalize ||
				AS_GlobalData.Instance.debugServerPath != string.Empty ||
				AS_GlobalData.Instance.debugNotice != string.Empty
			);
			debugNotice.SetActive( isDebug );
			if( isDebug )
			{
				tk2dTextMesh textMesh = debugNotice.GetComponent<tk2dTextMesh>();
				if( AS_GlobalData.Instance.debugNotice != string.Empty )
				{
					textMesh.text = AS_GlobalData.Instance.debugNotice;
				}
				else
				{
					textMesh.text = "DEBUG MODE";
				}
				textMesh.Commit();
			}
		}
	}
	/// <summary>
	/// BATTLE_MOVE_REF_DIST is the distance between slot 0 of side 0 and slot 0 of side 1, stored
	/// on the shared AS_Define. For example, base positions (0,0,0) and (3,4,0) give 5. charBasePos
	/// must already be filled when this runs.
	/// </summary>
	private void CalculateBattleMoveRefDist()
	{
		AS_Define.BATTLE_MOVE_REF_DIST = Vector3.Distance( charBasePos[ 0, 0 ], charBasePos[ 1, 0 ] );
	}
}
