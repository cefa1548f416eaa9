using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Boomlagoon.JSON;

/// <summary>
/// The quest being played: its sections with their enemies and drops, as the server's enter-quest
/// reply predicts them. The reply is kept under persistentDataPath + PREDICTION_SAVE (encrypted
/// with SAVE_KEY/SAVE_IV unless snapshots are saved decoded), so an interrupted quest can resume.
/// Reply keys are the member names: ID, timestamp, BGID, exBossBGM, maxSection, battleTimeLimit,
/// bossCharID, raidBossHP, raidBattleCount, noCont, drop {money, soul, exp} and sectionList
/// [{enemyList [{ID, level, deadDrop {...}, overkillDrop {...}}], terrainStateLauncher [{ID,
/// startTurn, isRepeat, coolDown}]}], the drops with the fields of AS_DeadDropResult.
/// </summary>
public class AS_QuestPrediction
{
	public static string PREDICTION_SAVE = "/AS_TempData1.dat";

	private static AS_QuestPrediction instance;

	public static AS_QuestPrediction Instance {
		get {
			if (instance == null)
				instance = new AS_QuestPrediction ();
			return instance;
		}
	}

	// AES-256 key (32 bytes) and IV (16 bytes) of the saved prediction file.
	public readonly string SAVE_KEY = "AS_QuestPrediction.SaveKey.00001";
	public readonly string SAVE_IV = "AS_Prediction.IV";

	public int ID;
	public int timestamp;
	public int BGID;
	public int exBossBGM;
	public int maxSection;
	public int battleTimeLimit;
	public int bossCharID;
	public int raidBossHP;
	public int raidBattleCount;
	public bool noCont;
	public List<AS_QuestSection> sectionList = new List<AS_QuestSection> ();
	public AS_QuestDrop drop = new AS_QuestDrop ();
	public AS_QuestReward reward = new AS_QuestReward ();
	public bool loaded = false;
	public bool isSnapshot = false;

	public bool IsValid ()
	{
		return ID > 0 && maxSection > 0 && sectionList.Count > 0;
	}

	public void Reset ()
	{
		ID = 0;
		timestamp = 0;
		BGID = 0;
		exBossBGM = 0;
		maxSection = 0;
		battleTimeLimit = 0;
		bossCharID = 0;
		raidBossHP = 0;
		raidBattleCount = 0;
		noCont = false;
		sectionList.Clear ();
		drop = new AS_QuestDrop ();
		reward = new AS_QuestReward ();
		loaded = false;
		isSnapshot = false;
	}

	/// <summary>
	/// With no prediction in memory the saved one is read. loaded is set even when there is none,
	/// so the battle stops waiting and IsValid sends the player home.
	/// </summary>
	public void LoadData ()
	{
		LoadJSONFile (Application.persistentDataPath + PREDICTION_SAVE, AS_GlobalData.Instance.snapshotDecoded);
		loaded = true;
	}

	/// <summary>
	/// Reads a saved reply; loaded stays false when the file is missing or does not parse.
	/// </summary>
	public void LoadJSONFile (string path, bool decoded)
	{
		Reset ();
		if (!File.Exists (path))
			return;
		string text = File.ReadAllText (path);
		if (!decoded) {
			AS_BattleProtect.SetKey (SAVE_KEY);
			AS_BattleProtect.SetIV (SAVE_IV);
			AS_BattleProtect.keySize = 256;
			AS_BattleProtect.blockSize = 128;
			text = AS_BattleProtect.DecryptRJ256 (text);
		}
		JSONObject jsonObject = JSONObject.Parse (text);
		if (jsonObject == null) {
			AS_Log.Error ("Invalid file: " + path);
			return;
		}
		ParsePredictionJSONObject (jsonObject);
	}

	/// <summary>
	/// Fills the prediction from a reply; the caller resets it first. The reward comes from the
	/// quest table, an empty one when the quest is not listed.
	/// </summary>
	public void ParsePredictionJSONObject (JSONObject jsonObject)
	{
		foreach (KeyValuePair<string,JSONValue> p in jsonObject) {
			int n = Number (p.Value);
			switch (p.Key) {
			case "ID": ID = n; break;
			case "timestamp": timestamp = n; break;
			case "BGID": BGID = n; break;
			case "exBossBGM": exBossBGM = n; break;
			case "maxSection": maxSection = n; break;
			case "battleTimeLimit": battleTimeLimit = n; break;
			case "bossCharID": bossCharID = n; break;
			case "raidBossHP": raidBossHP = n; break;
			case "raidBattleCount": raidBattleCount = n; break;
			case "noCont": noCont = n > 0; break;
			case "drop":
				if (p.Value.Type == JSONValueType.Object) {
					drop.money = Number (p.Value.Obj.GetValue ("money"));
					drop.soul = Number (p.Value.Obj.GetValue ("soul"));
					drop.exp = Number (p.Value.Obj.GetValue ("exp"));
				}
				break;
			case "sectionList":
				if (p.Value.Type == JSONValueType.Array) {
					foreach (JSONValue section in p.Value.Array) {
						if (section.Type == JSONValueType.Object)
							sectionList.Add (ParseSection (section.Obj));
					}
				}
				break;
			}
		}

		AS_QuestInfo questInfo;
		if (AS_QuestInfoTable.Instance.questMap.TryGetValue (ID, out questInfo) && questInfo.reward != null)
			reward = questInfo.reward;
		else
			reward = new AS_QuestReward ();

		loaded = true;
	}

	static int Number (JSONValue value)
	{
		return (value != null && value.Type == JSONValueType.Number) ? (int)value.Number : 0;
	}

	AS_QuestSection ParseSection (JSONObject jsonObject)
	{
		AS_QuestSection section = new AS_QuestSection ();
		JSONArray enemies = jsonObject.GetArray ("enemyList");
		if (enemies != null) {
			foreach (JSONValue e in enemies) {
				if (e.Type != JSONValueType.Object)
					continue;
				AS_EnemyConfig config = new AS_EnemyConfig ();
				config.ID = Number (e.Obj.GetValue ("ID"));
				config.level = Number (e.Obj.GetValue ("level"));
				config.deadDrop = ParseDrop (e.Obj.GetObject ("deadDrop"));
				config.overkillDrop = ParseDrop (e.Obj.GetObject ("overkillDrop"));
				section.enemyList.Add (config);
			}
		}
		JSONArray launchers = jsonObject.GetArray ("terrainStateLauncher");
		if (launchers != null) {
			foreach (JSONValue t in launchers) {
				if (t.Type != JSONValueType.Object)
					continue;
				AS_TerrainStateLauncher launcher = new AS_TerrainStateLauncher ();
				launcher.ID = Number (t.Obj.GetValue ("ID"));
				launcher.startTurn = Number (t.Obj.GetValue ("startTurn"));
				launcher.isRepeat = Number (t.Obj.GetValue ("isRepeat")) > 0;
				launcher.coolDown = Number (t.Obj.GetValue ("coolDown"));
				section.terrainStateLauncher.Add (launcher);
			}
		}
		return section;
	}

	/// <summary>
	/// Null when the enemy has no such drop.
	/// </summary>
	static AS_DeadDropResult ParseDrop (JSONObject jsonObject)
	{
		if (jsonObject == null)
			return null;
		AS_DeadDropResult drop = new AS_DeadDropResult ();
		drop.eggID = Number (jsonObject.GetValue ("eggID"));
		drop.eggLevel = Number (jsonObject.GetValue ("eggLevel"));
		drop.eggSync = Number (jsonObject.GetValue ("eggSync"));
		drop.itemID = Number (jsonObject.GetValue ("itemID"));
		drop.itemCount = Number (jsonObject.GetValue ("itemCount"));
		drop.point = Number (jsonObject.GetValue ("point"));
		drop.exGachaTicketID = Number (jsonObject.GetValue ("exGachaTicketID"));
		drop.treasure = Number (jsonObject.GetValue ("treasure"));
		drop.deadDropID = Number (jsonObject.GetValue ("deadDropID"));
		drop.overkillID = Number (jsonObject.GetValue ("overkillID"));
		return drop;
	}
}
