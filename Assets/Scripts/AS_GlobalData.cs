using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;

/// <summary>
/// The game's shared state: the player, characters, parties, items, friends, presents, quests,
/// the battle hand-off, server switches, settings and the scene to go to next. It lives across
/// scenes. The local save is read in Awake, after which started is true.
/// </summary>
public class AS_GlobalData : MonoBehaviour
{
	const string SETTING_FILENAME = "/AS_ServerSetting.json";
	const string SAVE_FILENAME = "/AS_GlobalData.json";
	const string BACKUP_FILENAME = "/AS_GlobalData.bak";
	const string BASE_FILENAME = "/AS_BaseData.json";

	private static AS_GlobalData instance;

	// lifecycle
	public bool started = false;
	public bool loaded = false;
	public bool baseLoaded = false;
	public bool isDirty = false;

	// server paths
	public string serverPath = "";
	public string eventDataPath = "";
	public string patchPath = "";
	public string debugServerPath = "";
	public string debugEventDataPath = "";
	public string debugPatchPath = "";
	public string debugNotice = "";

	// server time and content stamps
	public double serverTSOffset = 0;
	public int curYear;
	public int curMonth;
	private DateTime lastServerTime;
	private DateTime enterGameTime;
	public uint contentTS;
	public uint patchTS;
	public int charDataTS;
	public string md5Notice = "";
	public string md5Banner = "";
	public string md5GachaBanner = "";
	public string md5ShopBanner = "";
	public string md5LoginGift = "";
	public bool LoadFromCache = false;
	public int staminaRecoverTime;
	public int energyRecoverTime;

	// player
	public AS_PlayerData playerData;
	public AS_SystemItem systemItem;
	public int lastPlayerExp;
	public int lastPlayerRank;
	public int tutorialState;
	public bool firstLoginAfterTutorial;
	public int AgeConfirm;
	public int TotalExpense;
	public bool FirstBuyGoods;
	public int friendPointAdd;
	public int monthLoginCount;
	public int newMonthLoginCount;
	public List<AS_PurchaseLog> purchaseLogList;
	public bool purchaseLogChecked;

	// characters
	public List<AS_CharData> charData;
	public int charSortType;
	public List<int> charLockData;
	public int CharUIDSelect;
	public int[] CharUIDsSelect;
	public List<bool> charGain;
	public int charGainUploaded;
	public List<AS_EggDrop> newCharList;
	public List<int> validCharList;
	public List<int> himts;
	public bool isDirtyUIHimts;

	// parties and helper
	public List<AS_PartyData> partyData;
	public int curParty;
	public int partyUploaded;
	public AS_AssistData[] assistData;
	public AS_AssistData curAssist = null;

	// items and tickets
	public List<AS_ItemData> itemData;
	public List<AS_ItemData> exGachaTicket;
	public int[] itemCarryID;
	public List<AS_ItemData> newItemList;

	// friends, presents, mail, notices
	public List<AS_FriendData> friendData;
	public int friendRequest;
	public List<AS_Gift> giftList;
	public int giftCount;
	public List<AS_Mail> mailList;
	public int newMailCount;
	public bool noticeFlag;

	// quests, events, raids
	public Dictionary<int, int> questClearData;
	public Dictionary<int, int> questNewData;
	public int LastQuest;
	public int SelectQuest;
	public int openMainChapter;
	public List<AS_QuestInfo> eventList;
	public DateTime eventListTime;
	public bool reloadEventList;
	public bool isFirstClear;
	public int pointEventID;
	public int PointEventPoint;
	public int PointEventRank;
	public int PointEventGet;
	public int PointEventOverKill;
	public int raidEventID;
	public int raidBossPoint;
	public int raidKillCount;
	public int raidLevel;
	public int raidQuestComplete;
	public int newRaidQuestUID;
	public int newRaidLevel;
	public int newRaidBossHP;
	public AS_RaidBossInfo raidQuestInfo;
	public int raidUID;
	public int ownerUID;
	public int liveQuestID;
	public int liveDefaultPlayerUID;

	// battle hand-off
	public int addMoney;
	public int addSoul;
	public int addPlayerExp;
	public int firstRewardMagicStone;
	public int firstRewardExGachaTicketID;
	public int firstRewardExGachaTicketCount;
	public int firstRewardCharID;
	public int rewardItemID;
	public int rewardItemCount;
	public int rewardExGachaTicketID;
	public int rewardExGachaTicketCount;
	public int rewardCharID;
	public int questExGachaTicketID;
	public int questExGachaTicketAdded;
	public int continueCount;
	public int turnCount;
	public int sectionTurnCount;
	public float timePass;
	public int recordPlayerUID;
	public bool snapshotDecoded = false;
	public int enemyChecksum1;
	public int playerChecksum1;

	// server feature switches
	public bool abilityEnabled;
	public bool battleSnapshotEnabled;
	public bool buyQuestEnabled;
	public bool CharVoiceEnabled;
	public bool exchangeTerrainSkillUIEnabled;
	public bool GachaProbabilityUp;
	public bool keepLeaderSkillEnabled;
	public bool newGachaEnabled;
	public bool newQuestListEnabled;
	public bool partyTeamLimitEnabled;
	public bool sectionKeepSkillEnabled;
	public bool shopPartyTeamLimitEnabled;
	public bool syncRateUIEnabled;
	public bool writeLogEnabled;

	// debug switches, set in the inspector
	public bool isDebugSkill = false;
	public bool isDebugDamageNotFinalize = false;
	public bool isDebugEditorDownloadAssetBundle = false;
	public bool isDebugIPhoneAssetBundle = false;
	public bool isDebugNoHitSound = false;
	public bool isDebugShowLoadFileLog = false;
	public bool isDebugSkipLoadFileError = false;
	public bool isShowBattleDebugPanel = false;

	// settings
	public float mainVolume = 1f;
	public float bgmVolume = 1f;
	public float sfxVolume = 1f;
	public float voiceVolume = 1f;
	public float CharMoveSlotTime = 0.5f;

	// scene flow
	public AS_NextScene nextScene = AS_NextScene.NONE;
	public bool tipsWait = false;
	public bool firstDownloadPatch;
	public bool haveMiniGameReward;

	/// <summary>
	/// Finds the instance in the scene or creates one; AddComponent runs Awake at once, so the
	/// local save has been read when this returns.
	/// </summary>
	public static AS_GlobalData Instance {
		get {
			if (instance == null) {
				instance = (AS_GlobalData) FindObjectOfType (typeof(AS_GlobalData));

				if (instance == null) {
					GameObject container = new GameObject ();
					container.name = "GlobalData";
					instance = (AS_GlobalData)container.AddComponent (typeof(AS_GlobalData));
				}
			}

			return instance;
		}
	}

	void Awake ()
	{
		if (instance != null && instance != this) {
			Destroy (gameObject);
		} else {
			DontDestroyOnLoad (gameObject);
			instance = this;
			Init ();
			InitServerPath ();
			InitFolders ();
			Load ();
			started = true;
		}
	}

	/// <summary>
	/// The downloads write their files straight into these folders, so they must exist first.
	/// </summary>
	void InitFolders ()
	{
		string[] folders = { "Image", "Data", "Event", "GameData", "CharFull", "CutIn", "CharBox", "BattleChar",
			"QuestIcon", "QuestLayer", "BGM", "BattleBG", "ZoneMap", "Other", "Voice" };
		foreach (string folder in folders)
			System.IO.Directory.CreateDirectory (Application.persistentDataPath + "/" + folder);
	}

	/// <summary>
	/// Puts every player-related member back to an empty account. Settings are kept.
	/// </summary>
	void Init ()
	{
		playerData = new AS_PlayerData ();
		systemItem = new AS_SystemItem ();
		lastPlayerExp = lastPlayerRank = tutorialState = 0;
		firstLoginAfterTutorial = false;
		AgeConfirm = TotalExpense = friendPointAdd = monthLoginCount = newMonthLoginCount = 0;
		purchaseLogList = new List<AS_PurchaseLog> ();

		charData = new List<AS_CharData> ();
		charDataTS = 0;
		charSortType = AS_Define.SORT_DEFAULT;
		charLockData = new List<int> ();
		CharUIDSelect = 0;
		CharUIDsSelect = new int[AS_Define.MAX_SELECT];
		charGain = new List<bool> ();
		charGainUploaded = 0;
		newCharList = new List<AS_EggDrop> ();
		validCharList = new List<int> ();
		himts = new List<int> ();

		partyData = new List<AS_PartyData> ();
		for (int i = 0; i < AS_Define.MAX_PARTY; i++) {
			partyData.Add (new AS_PartyData ());
		}
		curParty = 0;
		partyUploaded = 0;
		assistData = new AS_AssistData[AS_Define.MAX_ASSIST_LIST];
		ResetAllAssist ();
		curAssist = null;

		itemData = new List<AS_ItemData> ();
		exGachaTicket = new List<AS_ItemData> ();
		itemCarryID = new int[AS_Define.MAX_BATTLE_ITEM_LIST];
		newItemList = new List<AS_ItemData> ();

		friendData = new List<AS_FriendData> ();
		giftList = new List<AS_Gift> ();
		mailList = new List<AS_Mail> ();
		friendRequest = giftCount = newMailCount = 0;

		questClearData = new Dictionary<int, int> ();
		questNewData = new Dictionary<int, int> ();
		LastQuest = SelectQuest = 0;
		eventList = new List<AS_QuestInfo> ();
		eventListTime = DateTime.Now;
		raidQuestInfo = new AS_RaidBossInfo ();
	}

	//------------------------------------------------------------------ local save

	/// <summary>
	/// Wipes the local account: the next Save writes an empty one with UID 0, and the base file is
	/// removed so the old account does not come back at the next start.
	/// </summary>
	public void Reset ()
	{
		Init ();
		loaded = false;
		baseLoaded = false;
		isDirty = true;
		if (File.Exists (GetBaseDataPath ())) {
			File.Delete (GetBaseDataPath ());
		}
	}

	public void Save ()
	{
		File.WriteAllText (Application.persistentDataPath + SAVE_FILENAME, BuildSaveJSON ().ToString ());
	}

	/// <summary>
	/// A second copy, read when the main save is missing or broken.
	/// </summary>
	public void BackupSave ()
	{
		File.WriteAllText (Application.persistentDataPath + BACKUP_FILENAME, BuildSaveJSON ().ToString ());
	}

	public string GetBaseDataPath ()
	{
		return Application.persistentDataPath + BASE_FILENAME;
	}

	/// <summary>
	/// The account's identity alone: UID, creation time and checksum.
	/// </summary>
	public void SaveBaseData (string path)
	{
		JSONObject obj = new JSONObject ();
		obj.Add ("UID", playerData.UID);
		obj.Add ("creationTime", playerData.creationTime);
		obj.Add ("checksum", playerData.checksum);
		File.WriteAllText (path, obj.ToString ());
	}

	/// <summary>
	/// Reads the save (or its backup), then the base file, which wins for the account identity.
	/// A UID other than 0 means there is an account to enter.
	/// </summary>
	void Load ()
	{
		if (!ReadSave (Application.persistentDataPath + SAVE_FILENAME)) {
			ReadSave (Application.persistentDataPath + BACKUP_FILENAME);
		}

		JSONObject baseObj = ReadJSON (GetBaseDataPath ());
		if (baseObj != null) {
			ParsePlayerJSONObject (baseObj);
		}
		baseLoaded = (playerData.UID != 0);
	}

	/// <summary>
	/// Null when the file is missing or is not JSON.
	/// </summary>
	static JSONObject ReadJSON (string path)
	{
		return File.Exists (path) ? JSONObject.Parse (File.ReadAllText (path)) : null;
	}

	JSONObject BuildSaveJSON ()
	{
		JSONObject obj = new JSONObject ();
		obj.Add ("UID", playerData.UID);
		obj.Add ("creationTime", playerData.creationTime);
		obj.Add ("checksum", playerData.checksum);
		obj.Add ("playerName", playerData.playerName);
		obj.Add ("charDataTS", charDataTS);
		JSONArray chars = new JSONArray ();
		foreach (AS_CharData c in charData) {
			chars.Add (CharToJSON (c));
		}
		obj.Add ("charData", chars);
		JSONArray parties = new JSONArray ();
		foreach (AS_PartyData p in partyData) {
			JSONObject party = new JSONObject ();
			party.Add ("charUID", IntArray (p.charUID));
			party.Add ("charLeader", p.charLeader);
			party.Add ("friendSlot", p.friendSlot);
			parties.Add (party);
		}
		obj.Add ("partyData", parties);
		obj.Add ("curParty", curParty);
		obj.Add ("partyUploaded", partyUploaded);
		obj.Add ("LastQuest", LastQuest);
		obj.Add ("itemCarryID", IntArray (itemCarryID));
		obj.Add ("questNewData", IntArray (new List<int> (questNewData.Keys)));
		obj.Add ("charLockData", IntArray (charLockData));
		obj.Add ("himts", IntArray (himts));
		List<int> gained = new List<int> ();
		for (int i = 0; i < charGain.Count; i++) {
			if (charGain [i]) {
				gained.Add (i);
			}
		}
		obj.Add ("charGain", IntArray (gained));
		obj.Add ("charGainUploaded", charGainUploaded);
		obj.Add ("charSortType", charSortType);
		obj.Add ("monthLoginCount", monthLoginCount);
		obj.Add ("AgeConfirm", AgeConfirm);
		obj.Add ("tutorialState", tutorialState);
		obj.Add ("firstLoginAfterTutorial", firstLoginAfterTutorial);
		obj.Add ("battleSnapshotEnabled", battleSnapshotEnabled);
		JSONArray logs = new JSONArray ();
		foreach (AS_PurchaseLog l in purchaseLogList) {
			JSONObject log = new JSONObject ();
			log.Add ("timestamp", l.timestamp);
			log.Add ("count", l.count);
			log.Add ("receipt", l.receipt);
			log.Add ("received", l.received);
			log.Add ("error", l.error);
			logs.Add (log);
		}
		obj.Add ("purchaseLogList", logs);
		obj.Add ("mainVolume", mainVolume);
		obj.Add ("bgmVolume", bgmVolume);
		obj.Add ("sfxVolume", sfxVolume);
		obj.Add ("voiceVolume", voiceVolume);
		obj.Add ("CharMoveSlotTime", CharMoveSlotTime);
		return obj;
	}

	/// <summary>
	/// False when the file is missing or is not JSON, so the caller can try the backup.
	/// </summary>
	bool ReadSave (string path)
	{
		JSONObject obj = ReadJSON (path);
		if (obj == null) {
			return false;
		}
		ParsePlayerJSONObject (obj);
		foreach (KeyValuePair<string, JSONValue> p in obj) {
			switch (p.Key) {
			case "charDataTS": charDataTS = (int)p.Value.Number; break;
			case "charData":
				charData.Clear ();
				foreach (JSONValue v in p.Value.Array) {
					AS_CharData c = new AS_CharData ();
					ParseCharDataJSONObject (v.Obj, c);
					charData.Add (c);
				}
				break;
			case "partyData":
				int n = 0;
				foreach (JSONValue v in p.Value.Array) {
					if (n >= partyData.Count) {
						partyData.Add (new AS_PartyData ());
					}
					ParsePartyJSONObject (v.Obj, partyData [n++]);
				}
				break;
			case "curParty": curParty = (int)p.Value.Number; break;
			case "partyUploaded": partyUploaded = (int)p.Value.Number; break;
			case "LastQuest": LastQuest = (int)p.Value.Number; break;
			case "itemCarryID": ReadIntArray (p.Value.Array, itemCarryID); break;
			case "questNewData":
				foreach (JSONValue v in p.Value.Array) {
					AddOldQuest ((int)v.Number);
				}
				break;
			case "charLockData":
				foreach (JSONValue v in p.Value.Array) {
					charLockData.Add ((int)v.Number);
				}
				break;
			case "himts":
				foreach (JSONValue v in p.Value.Array) {
					himts.Add ((int)v.Number);
				}
				break;
			case "charGain":
				foreach (JSONValue v in p.Value.Array) {
					AddCharGain ((int)v.Number);
				}
				break;
			case "charGainUploaded": charGainUploaded = (int)p.Value.Number; break;
			case "charSortType": charSortType = (int)p.Value.Number; break;
			case "monthLoginCount": monthLoginCount = (int)p.Value.Number; break;
			case "AgeConfirm": AgeConfirm = (int)p.Value.Number; break;
			case "tutorialState": tutorialState = (int)p.Value.Number; break;
			case "firstLoginAfterTutorial": firstLoginAfterTutorial = p.Value.Boolean; break;
			case "battleSnapshotEnabled": battleSnapshotEnabled = p.Value.Boolean; break;
			case "purchaseLogList":
				foreach (JSONValue v in p.Value.Array) {
					AS_PurchaseLog log = new AS_PurchaseLog ();
					log.timestamp = (int)v.Obj.GetNumber ("timestamp");
					log.count = (int)v.Obj.GetNumber ("count");
					log.receipt = v.Obj.GetString ("receipt");
					log.received = (int)v.Obj.GetNumber ("received");
					log.error = (int)v.Obj.GetNumber ("error");
					purchaseLogList.Add (log);
				}
				break;
			case "mainVolume": mainVolume = (float)p.Value.Number; break;
			case "bgmVolume": bgmVolume = (float)p.Value.Number; break;
			case "sfxVolume": sfxVolume = (float)p.Value.Number; break;
			case "voiceVolume": voiceVolume = (float)p.Value.Number; break;
			case "CharMoveSlotTime": CharMoveSlotTime = (float)p.Value.Number; break;
			}
		}
		return true;
	}

	static JSONArray IntArray (IEnumerable<int> values)
	{
		JSONArray array = new JSONArray ();
		foreach (int v in values) {
			array.Add (v);
		}
		return array;
	}

	static void ReadIntArray (JSONArray array, int[] values)
	{
		int i = 0;
		foreach (JSONValue v in array) {
			if (i < values.Length) {
				values [i++] = (int)v.Number;
			}
		}
	}

	//------------------------------------------------------------------ server paths and time

	/// <summary>
	/// Sets the server, event-data and patch paths from the game's settings file.
	/// </summary>
	public void InitServerPath ()
	{
		JSONObject obj = ReadJSON (Application.streamingAssetsPath + SETTING_FILENAME);
		if (obj == null) {
			AS_Log.Error ("AS_GlobalData: no server setting " + SETTING_FILENAME);
			return;
		}
		serverPath = obj.GetString ("serverPath");
		eventDataPath = obj.GetString ("eventDataPath");
		patchPath = obj.GetString ("patchPath");
	}

	/// <summary>
	/// serverTS is the server's Unix time. The offset is local minus server seconds, so server now
	/// is local now minus serverTSOffset. Entering the game also marks the day it was entered on.
	/// </summary>
	public void UpdateServerTime (uint serverTS, bool isEnterGame)
	{
		lastServerTime = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds (serverTS).ToLocalTime ();
		serverTSOffset = (DateTime.Now - lastServerTime).TotalSeconds;
		curYear = lastServerTime.Year;
		curMonth = lastServerTime.Month;
		if (isEnterGame) {
			enterGameTime = lastServerTime;
		}
	}

	/// <summary>
	/// True when the last server time heard is on a later day than the game was entered.
	/// </summary>
	public bool IsDayChanged ()
	{
		return enterGameTime != default(DateTime) && lastServerTime.Date != enterGameTime.Date;
	}

	/// <summary>
	/// Same as IsDayChanged, with the server time worked out from the client clock, for resuming.
	/// </summary>
	public bool IsClientDayChanged ()
	{
		return enterGameTime != default(DateTime) && DateTime.Now.AddSeconds (-serverTSOffset).Date != enterGameTime.Date;
	}

	//------------------------------------------------------------------ player

	/// <summary>
	/// Keys are the field names of the player data; absent keys keep their values.
	/// </summary>
	public void ParsePlayerJSONObject (JSONObject obj)
	{
		foreach (KeyValuePair<string, JSONValue> p in obj) {
			double v = p.Value.Number;
			switch (p.Key) {
			case "UID": playerData.UID = (int)v; break;
			case "creationTime": playerData.creationTime = (uint)v; break;
			case "checksum": playerData.checksum = (uint)v; break;
			case "playerName": playerData.playerName = p.Value.Str; break;
			case "playerRank": playerData.playerRank = (int)v; break;
			case "playerExp": playerData.playerExp = (int)v; break;
			case "playerMoney": playerData.playerMoney = (int)v; break;
			case "soul": playerData.soul = (int)v; break;
			case "magicStone": playerData.magicStone = (int)v; break;
			case "freeMagicStone": playerData.freeMagicStone = (int)v; break;
			case "friendPoint": playerData.friendPoint = (int)v; break;
			case "stamina": playerData.stamina = (float)v; break;
			case "maxStamina": playerData.maxStamina = (int)v; break;
			case "energy": playerData.energy = (float)v; break;
			case "maxEnergy": playerData.maxEnergy = (int)v; break;
			case "maxCost": playerData.maxCost = (int)v; break;
			case "characterListLimit": playerData.characterListLimit = (int)v; break;
			case "itemListLimit": playerData.itemListLimit = (int)v; break;
			case "friendListLimit": playerData.friendListLimit = (int)v; break;
			case "shopFriendLimit": playerData.shopFriendLimit = (int)v; break;
			case "partyTeamLimit": playerData.partyTeamLimit = (int)v; break;
			}
		}
	}

	/// <summary>
	/// Exp still needed from exp to the rank after lastPlayerRank; negative once exp is past it,
	/// 0 at the last rank.
	/// </summary>
	public int GetNextRankExpNeed (int exp)
	{
		if (lastPlayerRank + 1 >= AS_PlayerRankTable.Instance.rankTable.Length) {
			return 0;
		}
		return AS_PlayerRankTable.Instance.rankTable [lastPlayerRank + 1].exp - exp;
	}

	public bool CanRankUp ()
	{
		return lastPlayerRank < playerData.playerRank;
	}

	/// <summary>
	/// Moves lastPlayerRank one rank toward the player's rank; false once it has caught up.
	/// </summary>
	public bool RankUp ()
	{
		if (!CanRankUp ()) {
			return false;
		}
		lastPlayerRank++;
		return true;
	}

	public void AddPurchaseLog (int timestamp, int count, string receipt)
	{
		AS_PurchaseLog log = new AS_PurchaseLog ();
		log.timestamp = timestamp;
		log.count = count;
		log.receipt = receipt;
		purchaseLogList.Add (log);
		Save ();
	}

	public void SetPurchaseReceived (int timestamp, string receipt, int received, int error)
	{
		foreach (AS_PurchaseLog log in purchaseLogList) {
			if (log.timestamp == timestamp && log.receipt == receipt) {
				log.received = received;
				log.error = error;
			}
		}
		Save ();
	}

	public int TotalUnreceivedPurchase ()
	{
		return purchaseLogList.FindAll (l => l.received == 0).Count;
	}

	//------------------------------------------------------------------ characters

	static JSONObject CharToJSON (AS_CharData c)
	{
		JSONObject obj = new JSONObject ();
		obj.Add ("UID", c.UID);
		obj.Add ("ID", c.ID);
		obj.Add ("level", c.level);
		obj.Add ("exp", c.exp);
		obj.Add ("skillLevel", c.skillLevel);
		obj.Add ("breakMaxSync", c.breakMaxSync);
		obj.Add ("addHp", c.addHp);
		obj.Add ("addAtk", c.addAtk);
		obj.Add ("addDef", c.addDef);
		obj.Add ("addHel", c.addHel);
		obj.Add ("terrainSkillID", c.terrainSkillID);
		obj.Add ("terrainSkillLevel", c.terrainSkillLevel);
		return obj;
	}

	/// <summary>
	/// Keys are the field names of AS_CharData.
	/// </summary>
	public void ParseCharDataJSONObject (JSONObject obj, AS_CharData data)
	{
		foreach (KeyValuePair<string, JSONValue> p in obj) {
			int v = (int)p.Value.Number;
			switch (p.Key) {
			case "UID": data.UID = v; break;
			case "ID": data.ID = v; break;
			case "level": data.level = v; break;
			case "exp": data.exp = v; break;
			case "skillLevel": data.skillLevel = v; break;
			case "breakMaxSync": data.breakMaxSync = v; break;
			case "addHp": data.addHp = v; break;
			case "addAtk": data.addAtk = v; break;
			case "addDef": data.addDef = v; break;
			case "addHel": data.addHel = v; break;
			case "terrainSkillID": data.terrainSkillID = v; break;
			case "terrainSkillLevel": data.terrainSkillLevel = v; break;
			}
		}
	}

	/// <summary>
	/// Replaces the character with the same UID, or adds it.
	/// </summary>
	public void StoreNewCharacter (AS_CharData data)
	{
		int i = charData.FindIndex (c => c.UID == data.UID);
		if (i >= 0) {
			charData [i] = data;
		} else {
			charData.Add (data);
		}
	}

	public void UpdateCharacter (AS_CharData data)
	{
		StoreNewCharacter (data);
	}

	public void DeleteCharacter (int UID)
	{
		charData.RemoveAll (c => c.UID == UID);
		charLockData.Remove (UID);
	}

	public void DeleteAllCharacter ()
	{
		charData.Clear ();
	}

	public AS_CharData FindCharByUID (int UID)
	{
		return charData.Find (c => c.UID == UID);
	}

	public AS_CharData FindCharByID (int charID)
	{
		return charData.Find (c => c.ID == charID);
	}

	/// <summary>
	/// Sorts the characters by one of the AS_Define.SORT_* kinds, highest first, and keeps the
	/// kind. SORT_DEFAULT keeps the order they were got in (by UID). Ties go by ID, then UID.
	/// Unless forced, sorting again by the kind already in use does nothing.
	/// </summary>
	public void CharSorting (int sortType, bool force)
	{
		if (!force && sortType == charSortType) {
			return;
		}
		charSortType = sortType;
		charData.Sort ((a, b) => {
			int r = SortKey (b, sortType).CompareTo (SortKey (a, sortType));
			if (r == 0) r = a.ID.CompareTo (b.ID);
			if (r == 0) r = a.UID.CompareTo (b.UID);
			return r;
		});
	}

	static int SortKey (AS_CharData c, int sortType)
	{
		if (sortType == AS_Define.SORT_DEFAULT) {
			return -c.UID;
		}
		if (sortType == AS_Define.SORT_LV) {
			return c.level;
		}
		AS_CharacterDefine def = AS_CharacterTable.Instance.GetCharDefine (c.ID);
		if (sortType == AS_Define.SORT_RARE) return def.rare;
		if (sortType == AS_Define.SORT_COST) return def.cost;
		if (sortType == AS_Define.SORT_ELE) return -(int)def.element1;
		if (sortType == AS_Define.SORT_TYPE) return -(int)def.type1;
		if (sortType == AS_Define.SORT_RACE) return -def.race;
		AS_LevelStat stat = AS_LevelTable.Instance.levelTable [c.ID].stat [c.level];
		if (sortType == AS_Define.SORT_HP) return stat.HP;
		if (sortType == AS_Define.SORT_ATK) return stat.ATK;
		if (sortType == AS_Define.SORT_DEF) return stat.DEF;
		if (sortType == AS_Define.SORT_HEL) return stat.HEL;
		return -c.UID;
	}

	public void LockChar (int UID)
	{
		if (!charLockData.Contains (UID)) {
			charLockData.Add (UID);
		}
		Save ();
	}

	public void UnLockChar (int UID)
	{
		charLockData.Remove (UID);
		Save ();
	}

	public bool GetLockChar (int UID)
	{
		return charLockData.Contains (UID);
	}

	/// <summary>
	/// Marks a character ID as got at least once (the album). IDs outside the table are ignored.
	/// </summary>
	public void AddCharGain (int charID)
	{
		if (charID <= 0 || charID >= AS_Define.MAX_CHARACTER_DEFINE) {
			return;
		}
		while (charGain.Count < AS_Define.MAX_CHARACTER_DEFINE) {
			charGain.Add (false);
		}
		charGain [charID] = true;
	}

	public bool FindCharGain (int charID)
	{
		return charID >= 0 && charID < charGain.Count && charGain [charID];
	}

	public int CharGainTotal ()
	{
		return charGain.FindAll (g => g).Count;
	}

	/// <summary>
	/// Hint badges; each change raises isDirtyUIHimts for the button bar.
	/// </summary>
	public void AddHimts (int hintID)
	{
		if (!himts.Contains (hintID)) {
			himts.Add (hintID);
		}
		isDirtyUIHimts = true;
	}

	public bool FindHimts (int hintID)
	{
		return himts.Contains (hintID);
	}

	public void ClearHimts (int hintID)
	{
		himts.Remove (hintID);
		isDirtyUIHimts = true;
	}

	//------------------------------------------------------------------ parties and helper

	/// <summary>
	/// Keys: charUID (an array, one UID a slot), charLeader and friendSlot.
	/// </summary>
	public void ParsePartyJSONObject (JSONObject obj, AS_PartyData party)
	{
		foreach (KeyValuePair<string, JSONValue> p in obj) {
			switch (p.Key) {
			case "charUID": ReadIntArray (p.Value.Array, party.charUID); break;
			case "charLeader": party.charLeader = (int)p.Value.Number; break;
			case "friendSlot": party.friendSlot = (int)p.Value.Number; break;
			}
		}
	}

	/// <summary>
	/// Members in a team, the helper not counted; 0 for a team that does not exist.
	/// </summary>
	public int PartySize (int team)
	{
		if (team < 0 || team >= partyData.Count) {
			return 0;
		}
		int size = 0;
		foreach (int UID in partyData [team].charUID) {
			if (UID > 0) {
				size++;
			}
		}
		return size;
	}

	/// <summary>
	/// Members over all teams.
	/// </summary>
	public int PartyMemberCount ()
	{
		int count = 0;
		for (int i = 0; i < partyData.Count; i++) {
			count += PartySize (i);
		}
		return count;
	}

	/// <summary>
	/// Drops characters that are no longer owned from every team, gives a team whose leader slot
	/// is empty its first member as leader, then checks the current team.
	/// </summary>
	public void PartyVali ()
	{
		foreach (AS_PartyData party in partyData) {
			for (int i = 0; i < party.charUID.Length; i++) {
				if (party.charUID [i] > 0 && FindCharByUID (party.charUID [i]) == null) {
					party.charUID [i] = 0;
				}
			}
			if (party.charLeader < 0 || party.charLeader >= party.charUID.Length || party.charUID [party.charLeader] == 0) {
				party.charLeader = Math.Max (0, Array.FindIndex (party.charUID, UID => UID > 0));
			}
		}
		PartyValiTeam ();
	}

	/// <summary>
	/// An empty current team falls back to the first team with members.
	/// </summary>
	public void PartyValiTeam ()
	{
		if (PartySize (curParty) > 0) {
			return;
		}
		for (int i = 0; i < partyData.Count; i++) {
			if (PartySize (i) > 0) {
				curParty = i;
				return;
			}
		}
		curParty = 0;
	}

	/// <summary>
	/// For a new account: the first team holds the characters got so far, the first one leading,
	/// and the next start counts as the first login after the tutorial.
	/// </summary>
	public void SetDefaultParty ()
	{
		foreach (AS_PartyData party in partyData) {
			party.Reset ();
		}
		AS_PartyData first = partyData [0];
		int slot = 0;
		foreach (AS_CharData c in charData) {
			if (slot == first.friendSlot) {
				slot++;
			}
			if (slot >= AS_Define.MAX_PARTY_SLOT || PartySize (0) >= AS_Define.MAX_PARTY_MEMBER) {
				break;
			}
			first.charUID [slot++] = c.UID;
		}
		curParty = 0;
		firstLoginAfterTutorial = true;
	}

	/// <summary>
	/// Empties every helper slot in place of new ones, so curAssist keeps the helper chosen before.
	/// </summary>
	public void ResetAllAssist ()
	{
		for (int i = 0; i < assistData.Length; i++) {
			assistData [i] = new AS_AssistData ();
		}
	}

	/// <summary>
	/// Keys: friend (0/1), data (a friend data object for the helper player) and pointAdd.
	/// </summary>
	public void ParseAssistDataJSONObject (JSONObject obj, AS_AssistData assist)
	{
		foreach (KeyValuePair<string, JSONValue> p in obj) {
			switch (p.Key) {
			case "friend": assist.friend = (int)p.Value.Number != 0; break;
			case "data": ParseFriendDataJSONObject (p.Value.Obj, assist.data); break;
			case "pointAdd": assist.pointAdd = (int)p.Value.Number; break;
			}
		}
	}

	//------------------------------------------------------------------ items and tickets

	/// <summary>
	/// The object maps each item ID (a key) to its count.
	/// </summary>
	public void ParseItemList (JSONObject obj)
	{
		ParseCountList (obj, itemData);
	}

	public void ParseExGachaTicketList (JSONObject obj)
	{
		ParseCountList (obj, exGachaTicket);
	}

	static void ParseCountList (JSONObject obj, List<AS_ItemData> list)
	{
		foreach (KeyValuePair<string, JSONValue> p in obj) {
			int id;
			if (int.TryParse (p.Key, out id)) {
				SetCount (list, id, (int)p.Value.Number);
			}
		}
	}

	static void SetCount (List<AS_ItemData> list, int id, int count)
	{
		AS_ItemData data = new AS_ItemData ();
		data.itemID = id;
		data.count = count;
		int i = list.FindIndex (d => d.itemID == id);
		if (i >= 0) {
			list [i] = data;
		} else {
			list.Add (data);
		}
	}

	/// <summary>
	/// An item not owned gives itemID 0 and count 0.
	/// </summary>
	public AS_ItemData GetItemData (int itemID)
	{
		return itemData.Find (d => d.itemID == itemID);
	}

	public int GetTotalItemCount ()
	{
		int total = 0;
		foreach (AS_ItemData d in itemData) {
			total += d.count;
		}
		return total;
	}

	public void UpdateItemCount (int itemID, int newCount)
	{
		SetCount (itemData, itemID, newCount);
	}

	public AS_ItemData GetExGachaTicketData (int ticketID)
	{
		return exGachaTicket.Find (d => d.itemID == ticketID);
	}

	public void UpdateExGachaTicketCount (int ticketID, int count)
	{
		SetCount (exGachaTicket, ticketID, count);
	}

	//------------------------------------------------------------------ friends and presents

	/// <summary>
	/// Keys: UID, playerName, playerRank, leaderChar (a character object) and onlineTimeDiff.
	/// </summary>
	public void ParseFriendDataJSONObject (JSONObject obj, AS_FriendData data)
	{
		foreach (KeyValuePair<string, JSONValue> p in obj) {
			switch (p.Key) {
			case "UID": data.UID = (int)p.Value.Number; break;
			case "playerName": data.playerName = p.Value.Str; break;
			case "playerRank": data.playerRank = (int)p.Value.Number; break;
			case "leaderChar": ParseCharDataJSONObject (p.Value.Obj, data.leaderChar); break;
			case "onlineTimeDiff": data.onlineTimeDiff = (int)p.Value.Number; break;
			}
		}
	}

	public bool CheckFriend (int UID)
	{
		return friendData.Exists (f => f.UID == UID);
	}

	public void DeleteGift (int giftUID)
	{
		giftList.RemoveAll (g => g.giftUID == giftUID);
		giftCount = giftList.Count;
	}

	//------------------------------------------------------------------ quests and events

	public bool CheckQuestClear (int questID)
	{
		return questClearData.ContainsKey (questID);
	}

	/// <summary>
	/// A quest is new until it has been played (AddOldQuest) or cleared.
	/// </summary>
	public bool CheckQuestNew (int questID)
	{
		return !questNewData.ContainsKey (questID) && !CheckQuestClear (questID);
	}

	public void AddClearQuest (int questID)
	{
		if (!questClearData.ContainsKey (questID)) {
			questClearData.Add (questID, questID);
		}
	}

	public void AddOldQuest (int questID)
	{
		if (!questNewData.ContainsKey (questID)) {
			questNewData.Add (questID, questID);
		}
	}

	/// <summary>
	/// A quest can be played once the quest it depends on is cleared.
	/// </summary>
	bool QuestOpen (AS_QuestInfo quest)
	{
		return quest.depend == 0 || CheckQuestClear (quest.depend);
	}

	IEnumerable<AS_QuestInfo> MainQuests ()
	{
		return AS_QuestInfoTable.Instance.questMap.Values;
	}

	/// <summary>
	/// Whether any quest in the list, in the chapter (and zone, unless zone is 0), matches test;
	/// all selects "every quest does" (false when there is none).
	/// </summary>
	static bool Any (IEnumerable<AS_QuestInfo> quests, int chapter, int zone, Predicate<AS_QuestInfo> test, bool all)
	{
		bool found = false;
		foreach (AS_QuestInfo q in quests) {
			if (q.chapter != chapter || (zone != 0 && q.zone != zone)) {
				continue;
			}
			if (test (q) != all) {
				return !all;
			}
			found = true;
		}
		return all && found;
	}

	public bool CheckQuestZoneClear (int chapter, int zone)
	{
		return Any (MainQuests (), chapter, zone, q => CheckQuestClear (q.ID), true);
	}

	public bool CheckQuestZoneNew (int chapter, int zone)
	{
		return Any (MainQuests (), chapter, zone, q => QuestOpen (q) && CheckQuestNew (q.ID), false);
	}

	public bool CheckQuestChapterClear (int chapter)
	{
		return Any (MainQuests (), chapter, 0, q => CheckQuestClear (q.ID), true);
	}

	public bool QuestChapterState (int chapter)
	{
		return Any (MainQuests (), chapter, 0, QuestOpen, false);
	}

	public bool QuestZoneState (int chapter, int zone)
	{
		return Any (MainQuests (), chapter, zone, QuestOpen, false);
	}

	/// <summary>
	/// Event zones take event quests as the event map does: by their own chapter with the new
	/// quest list, otherwise chapters under 50 share the event quests under 50.
	/// </summary>
	public bool QuestEventZoneState (int chapter, int zone)
	{
		foreach (AS_QuestInfo q in eventList) {
			bool match = (newQuestListEnabled || chapter >= 50) ? q.chapter == chapter : q.chapter < 50;
			if (match && q.zone == zone && QuestOpen (q)) {
				return true;
			}
		}
		return false;
	}

	public bool CheckEvenrQuestZoneClear (int chapter, int zone)
	{
		return Any (eventList, chapter, zone, q => CheckQuestClear (q.ID), true);
	}

	public bool CheckEventQuestZoneNew (int chapter, int zone)
	{
		return Any (eventList, chapter, zone, q => QuestOpen (q) && CheckQuestNew (q.ID), false);
	}
}
