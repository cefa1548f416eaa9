/*
 * Loads quest definitions from a JSON text into a dictionary keyed by quest ID, which is held by a
 * single persistent MonoBehaviour. Awake keeps the first instance and creates the empty map. Start
 * calls LoadData, which clears the map and starts the GetJSONUpdate coroutine. That coroutine
 * first tries an asset bundle under the persistent data path, then falls back to the JSON file in
 * streaming assets. It then hands the text to ParseQuestTable, which fills one AS_QuestInfo per
 * array element through the reward and condition parsers. Readers of questMap must wait until
 * loaded is true, because the data arrives over several frames.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

/*===============================================
 * 작성일: 2016-11-08
 * 
 * 퀘스트 정보
 * - DataList에서 관리
===============================================*/
[System.SerializableAttribute]
public class AS_QuestInfo
{
    /// <summary>
    /// Used as the questMap key. When it is absent from the JSON it stays 0, and a second entry
    /// with an ID already in the map is logged and dropped, so the first one wins.
    /// </summary>
    public int ID;
    public int chapter;                             // 챕터
    public int zone;                                // 지역 
    public int stage;                               // 스테이지 
    public string name;                             // 퀘스트 이름
    public int stamina;                             // 소모 피로도
    public int depend;                              // 종속 퀘스트
    public int maxSection;                          // 한 판에 최대 섹션 수(한 판에 몇부할 할수 있는지 결정)
    public int icon;                                // 아이콘
    public AS_QuestReward reward;                   // 퀘스트 보수
    public AS_QuestReward firstReward;              // 초회 퀘스트 보수
    /// <summary>
    /// Filled only from an "upStartTime" string. When the key is absent or the parse fails, the
    /// value is DateTime.MinValue either way.
    /// </summary>
    public DateTime upStartTime;                    // 이벤트 퀘스트 시작시간
    public DateTime upEndTime;                      // 이벤트 퀘스트 종료시간
    public string Hints;                            // 간략한 설명
    public bool ShowIcon;                           // 배틀전 강적 아이콘 표시
    /// <summary>
    /// The -1 default survives whenever the JSON entry has no "timeLeft" key. The same holds for
    /// the other initialised defaults below.
    /// </summary>
    public int timeLeft = -1;                       // 마감 기한(남은 시간). -1은 무한
    public int staminaHalf = 0;                     // 소비 피로도가 반감 되는 종속 퀘스트 번호. 0은 없음';
    public int moneyUp = 0;                         // 보상 에나지 증가 계산 방법(거리) 0:증가없음, 1:유닛거리, 2:수직거리,...
    public int dropUp = 0;                          // 보상 드롭 증가 계산 방법(거리)
    public int rexpUp = 0;                          // 보상 eXpr 증가 계산 방법(거리)
    /// <summary>
    /// This flag and the other bool flags (Group, ShowIcon, noCont) become true only when the JSON
    /// number is greater than 0, so 0 or -1 give false. Group alone defaults to true when its key
    /// is missing.
    /// </summary>
    public bool Once = false;                       // 1회 제한
    public bool Group = true;                       // 조합술사 일부 퀘스트 게이트 파괴 개념
    public int Type = 0;                            // 0:스토리, 1:이벤트, 2:이벤트에서 스토리로 진입하는 퀘스트
    /// <summary>
    /// Stays null unless the entry has a "condition" key whose value is a JSON object. A condition
    /// given as any other JSON type is ignored.
    /// </summary>
    public AS_QuestCondition condition = null;      // 출격 조건
    public bool noCont = false;                     // 일부 퀘스트 완료시 이어하기 불가능하게 처리(사냥스토리)
};


/*=============================================
 * 작성일: 2016-11-13
 * 
 * 퀘스트 테이블
 * - Key: 퀘스트ID Value: 퀘스트 정보.
 * - 게임 시작 시점에 로드
 =============================================*/
public class AS_QuestInfoTable : MonoBehaviour
{
    /// <summary>
    /// Set by Awake of the first component, or by the Instance getter. Every later duplicate
    /// compares itself against this field.
    /// </summary>
    static AS_QuestInfoTable _Instance;                         // 데이터 접근을 위한 인스턴스
    readonly string NAME = "AS_QuestInfo";                      // 데이터 이름(Json파일명)
    public Dictionary<int, AS_QuestInfo> questMap;              // 퀘스트 정보
    /// <summary>
    /// Goes false in Reset and true only at the end of GetJSONUpdate. It is never set on the early
    /// exits for a failed file open or a failed or timed-out download.
    /// </summary>
    public bool loaded = false;

    /// <summary>
    /// Returns the cached instance, else one found in the scene, else a new GameObject named
    /// "QuestInfoTable" with this component. AddComponent runs Awake at once, so the map exists on
    /// return, but the data only starts loading in Start on a later frame.
    /// </summary>
    public static AS_QuestInfoTable Instance
    {
        get
        {
            // Unity's bool conversion treats a destroyed object as false, so a destroyed instance
            // is looked up or created again.
            if (_Instance) return _Instance;
            else
            {
                _Instance = (AS_QuestInfoTable)FindObjectOfType(typeof(AS_QuestInfoTable));
                if (!_Instance)
                {
                    GameObject go = new GameObject();
                    go.name = "QuestInfoTable";
                    _Instance = (AS_QuestInfoTable)go.AddComponent(typeof(AS_QuestInfoTable));
                }
            }
            return _Instance;
        }
    }

    /// <summary>
    /// The condition reads as "an instance already exists and it is not this one". Only the first
    /// instance survives, persists across scenes and gets a map.
    /// </summary>
    void Awake()
    {
        // 인스턴스가 이미 있다면 파괴
        if (!_Instance == false && _Instance != this)
        {
            // Destroys the whole GameObject, so any other components on a duplicate's object go
            // with it.
            Destroy(this.gameObject);
        }
        else        // 첫생성인 경우 리셋
        {
            // 다음 Scene에 적용되도록 설정
            DontDestroyOnLoad(this.gameObject);

            _Instance = this;

            // Must run before Start, because LoadData calls Reset, which clears questMap and would
            // fail on a null map.
            Init();
        }
    }

    void Start()
    {
        LoadData();
    }

    // 초기화
    void Init()
    {
        questMap = new Dictionary<int, AS_QuestInfo>();
    }

    // JSON 데이터 파일 로딩
    IEnumerator GetJSONUpdate()
    {
        // Accumulated per-frame time in seconds. It is used only to give up on the
        // streaming-assets download.
        float elapsedTime = 0.0f;
        // An empty string marks "no text obtained yet". Every fallback below tests for this.
        string dataText = "";

        // 다운로드된 에셋 번들이 있는경우,
        if (AS_GlobalData.Instance.isDebugEditorDownloadAssetBundle || (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor))
        {
            // The bundle is expected at persistentDataPath/GameData/AS_QuestInfo.unity3d. When
            // that file is absent, the code goes straight to the JSON fallback.
            string target = Application.persistentDataPath + "/GameData/" + NAME + ".unity3d";
            if (System.IO.File.Exists(target))
            {
                target = "file://" + target;
                WWW www = new WWW(target);
                yield return www;
                if (www.assetBundle != null)
                {
                    if (www.assetBundle.mainAsset != null)
                    {
                        // The bundle's main asset is copied and cast to TextAsset. Its text
                        // becomes the JSON source, and a bundle with no main asset leaves dataText
                        // empty.
                        TextAsset textAsset = (TextAsset)Instantiate(www.assetBundle.mainAsset);      // 텍스트를 load
                        dataText = textAsset.text;                                                              // json 문자열
                    }
                    // Unload(false) frees the bundle but keeps objects already loaded from it.
                    // dataText was copied beforehand in any case.
                    www.assetBundle.Unload(false);                                                          // 번들 반환
                    AS_Log.Log(">>> " + NAME + " load asset bundle");
                }

                www.Dispose();		// 메모리 누수 방지
            }
        }

        // 에셋 번들에서 정보를 얻지 못한경우,
        if (dataText == "")
        {
            string target = Application.streamingAssetsPath + "/Data/" + NAME + ".json";
            // Only the Windows editor reads the file directly. The OSX editor and all devices take
            // the WWW branch.
            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                // Waits one frame before the synchronous read, so the coroutine never finishes in
                // the frame it was started.
                yield return null;

                System.IO.StreamReader sr = null;
                try
                {
                    sr = System.IO.File.OpenText(target);
                }
                catch (Exception e)
                {
                    AS_Log.Error("ERROR: Data parsing error. File:" + target);
                    AS_Log.Error("Exception:" + e.ToString());
                    // Ends the coroutine without parsing and without setting loaded.
                    yield break;
                }

                dataText = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
            }
            else
            {
                if (Application.platform != RuntimePlatform.Android)
                {
                    target = "file://" + target;
                }

                // 파일에서 읽어들인다
                WWW www = new WWW(target);
                // Polls once per frame. It stops when the request completes or when elapsedTime
                // reaches AS_Define.DEFAULT_READ_TIMEOUT seconds, whichever comes first.
                while (!www.isDone)
                {
                    elapsedTime += Time.deltaTime;
                    if (elapsedTime >= AS_Define.DEFAULT_READ_TIMEOUT)
                    {
                        break;
                    }
                    yield return null;
                }

                // Covers both the timeout (not done) and a request error. Either one logs and
                // leaves the map empty with loaded still false.
                if (!www.isDone || !string.IsNullOrEmpty(www.error))
                {
                    AS_Log.Error(string.Format("www fail!\n{0}", www.error));
                    yield break;
                }

                dataText = www.text;

                if (AS_GlobalData.Instance.isDebugShowLoadFileLog)
                    AS_Log.Log("Elapased Time: " + elapsedTime + " to load: " + NAME);
            }
        }

        // Any exception thrown while parsing is logged here. Entries added before it stay in the
        // map, and loaded still becomes true.
        try
        {
            JSONObject jsonObj = JSONObject.Parse(dataText);

            if (jsonObj != null) ParseQuestTable(jsonObj);
            else AS_Log.Error("ERROR: Fail to parse JSON file:" + NAME);
            jsonObj = null;
        }
        catch (Exception e)
        {
            AS_Log.Error("ERROR: Data parsing error. File:" + NAME);
            AS_Log.Error("Exception:" + e.ToString());
        }

        // Set after both a successful and a failed parse, so loaded means "the attempt finished",
        // not "the map is complete".
        loaded = true;
    }

    // Json 오브젝트 파싱(Quest 테이블)
    void ParseQuestTable(JSONObject jsonObject)
    {
        // Only a top-level "quest" key, matched case-insensitively, with an array value is read.
        // Array elements that are not objects are skipped, and every other top-level key is
        // ignored.
        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            if (string.Compare(pair.Key, "quest", true) == 0 && pair.Value.Type == JSONValueType.Array)
            {
                foreach (var obj in pair.Value.Array)
                {
                    if (obj.Type == JSONValueType.Object)
                    {
                        AS_QuestInfo info = new AS_QuestInfo();
                        ParseQuestInfoJSONObject(obj.Obj, info);
                        
                        // Dictionary.Add throws on a repeated ID. The throw is caught, so the
                        // earlier quest is kept and parsing continues with the next element.
                        try{ questMap.Add(info.ID, info); }
                        catch (ArgumentException) { AS_Log.Log("AS_QuestTable : ID=" + info.ID + "alreadys exists"); }
                    }
                }
            }
        }
    }

    // Json Reward 오브젝트 파싱
    AS_QuestReward ParseRewardJSONObject(JSONObject jsonObject)
    {
        // Unknown keys are ignored, and missing keys keep AS_QuestReward's own defaults. "rexp"
        // goes to rankExp and "exp" to charExp, because keys are compared whole rather than by
        // prefix. Numbers are truncated by the int cast, so 12.7 becomes 12.
        AS_QuestReward reward = new AS_QuestReward();
        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            if (string.Compare(pair.Key, "money", true) == 0)
            {
                reward.money = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "soul", true) == 0)
            {
                reward.soul = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "rexp", true) == 0)
            {
                reward.rankExp = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "exp", true) == 0)
            {
                reward.charExp = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "itemID", true) == 0)
            {
                reward.itemID = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "itemCount", true) == 0)
            {
                reward.itemCount = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "stone", true) == 0)
            {
                reward.stone = (int)pair.Value.Number;
            }
        }

        return reward;
    }

    // Json 퀘스트 정보 파싱(Quest 하나)
    public void ParseQuestInfoJSONObject(JSONObject jsonObject, AS_QuestInfo quest)
    {
        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            // Every key is compared case-insensitively, and unknown keys are ignored. If a key is
            // repeated, the later value overwrites the earlier one, since the fields are assigned
            // in iteration order.
            if (string.Compare(pair.Key, "id", true) == 0)
            {
                quest.ID = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "chapter", true) == 0)
            {
                quest.chapter = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "zone", true) == 0)
            {
                quest.zone = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "stage", true) == 0)
            {
                quest.stage = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "name", true) == 0)
            {
                quest.name = pair.Value.Str;
            }
            else if (string.Compare(pair.Key, "maxSection", true) == 0)
            {
                quest.maxSection = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "stamina", true) == 0)
            {
                quest.stamina = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "depend", true) == 0)
            {
                quest.depend = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "reward", true) == 0)
            {
                // A new reward object is built for each occurrence, so reward and firstReward
                // never share an instance. Either one stays null if its key is absent.
                quest.reward = ParseRewardJSONObject(pair.Value.Obj);
            }
            else if (string.Compare(pair.Key, "firstReward", true) == 0)
            {
                quest.firstReward = ParseRewardJSONObject(pair.Value.Obj);
            }
            else if (string.Compare(pair.Key, "icon", true) == 0)
            {
                quest.icon = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "timeLeft", true) == 0)
            {
                quest.timeLeft = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "moneyUp", true) == 0)
            {
                quest.moneyUp = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "dropUp", true) == 0)
            {
                quest.dropUp = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "rexpUp", true) == 0)
            {
                quest.rexpUp = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "staminaHalf", true) == 0)
            {
                quest.staminaHalf = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "upStartTime", true) == 0)
            {
                DateTime result;
                // The format is day first, then month, with a 24-hour clock, and fields may be
                // single digits. The invariant culture applies. When
                // parsing fails, result is DateTime.MinValue and that is stored.
                DateTime.TryParseExact(pair.Value.Str, "d-M-yyyy H:m:s", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out result);
                quest.upStartTime = result;
            }
            else if (string.Compare(pair.Key, "upEndTime", true) == 0)
            {
                DateTime result;
                DateTime.TryParseExact(pair.Value.Str, "d-M-yyyy H:m:s", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out result);
                quest.upEndTime = result;
            }
            else if (string.Compare(pair.Key, "once", true) == 0)
            {
                // Any positive number counts as true. The value is compared, not truncated, so 0.5
                // also gives true.
                quest.Once = pair.Value.Number > 0;
            }
            else if (string.Compare(pair.Key, "group", true) == 0)
            {
                quest.Group = pair.Value.Number > 0;
            }
            else if (string.Compare(pair.Key, "Type", true) == 0)
            {
                quest.Type = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "Hints", true) == 0)
            {
                quest.Hints = pair.Value.Str;
            }
            else if (string.Compare(pair.Key, "showIcon", true) == 0)
            {
                quest.ShowIcon = pair.Value.Number > 0;
            }
            else if (string.Compare(pair.Key, "condition", true) == 0)
            {
                if (pair.Value.Type == JSONValueType.Object)
                {
                    quest.condition = new AS_QuestCondition();
                    // The condition object is created before parsing, so an empty JSON object
                    // still gives a non-null condition with default fields.
                    ParseQuestConditionJSONObject(pair.Value.Obj, quest.condition);
                }
            }
            else if (string.Compare(pair.Key, "noCont", true) == 0)
            {
                quest.noCont = (pair.Value.Number > 0);
            }
        }
    }

    // Json 출격 조건 파싱(AS_QuestCondition 하나)
    public void ParseQuestConditionJSONObject(JSONObject jsonObject, AS_QuestCondition condition)
    {
        // Each list key replaces that list with a new one. A value that is not an array leaves an
        // empty list, and array elements are cast to int without a type check. maxRare and
        // totalCost are truncated to int the same way as the quest fields.
        foreach (KeyValuePair<string, JSONValue> pair in jsonObject)
        {
            if (string.Compare(pair.Key, "elementOnly", true) == 0)
            {
                condition.elementOnly = new List<int>();
                if (pair.Value.Type == JSONValueType.Array)
                {
                    foreach (var obj in pair.Value.Array)
                    {
                        condition.elementOnly.Add((int)obj.Number);
                    }
                }
            }
            else if (string.Compare(pair.Key, "raceOnly", true) == 0)
            {
                condition.raceOnly = new List<int>();
                if (pair.Value.Type == JSONValueType.Array)
                {
                    foreach (var obj in pair.Value.Array)
                    {
                        condition.raceOnly.Add((int)obj.Number);
                    }
                }
            }
            else if (string.Compare(pair.Key, "typeOnly", true) == 0)
            {
                condition.typeOnly = new List<int>();
                if (pair.Value.Type == JSONValueType.Array)
                {
                    foreach (var obj in pair.Value.Array)
                    {
                        condition.typeOnly.Add((int)obj.Number);
                    }
                }
            }
            else if (string.Compare(pair.Key, "charNeed", true) == 0)
            {
                condition.charNeed = new List<int>();
                if (pair.Value.Type == JSONValueType.Array)
                {
                    foreach (var obj in pair.Value.Array)
                    {
                        condition.charNeed.Add((int)obj.Number);
                    }
                }
            }
            else if (string.Compare(pair.Key, "charBan", true) == 0)
            {
                condition.charBan = new List<int>();
                if (pair.Value.Type == JSONValueType.Array)
                {
                    foreach (var obj in pair.Value.Array)
                    {
                        condition.charBan.Add((int)obj.Number);
                    }
                }
            }
            else if (string.Compare(pair.Key, "maxRare", true) == 0)
            {
                condition.maxRare = (int)pair.Value.Number;
            }
            else if (string.Compare(pair.Key, "totalCost", true) == 0)
            {
                condition.totalCost = (int)pair.Value.Number;
            }
        }
    }

    // 퀘스트 데이터 로드
    public void LoadData()
    {
        // Clearing first means the coroutine refills the map from scratch, and loaded reads false
        // until that coroutine reaches its end.
        Reset();
        StartCoroutine(GetJSONUpdate());
    }

    public void Reset()
    {
        // Relies on Init having created questMap. The dictionary instance is kept and only
        // emptied, so code holding a reference to it sees the new entries after a reload.
        questMap.Clear();
        loaded = false;
    }

    public void Reload()
    {
        Reset();
        // Forces a garbage collection after the old entries are dropped and before the new load
        // builds fresh quest objects.
        System.GC.Collect();
        LoadData();
    }
}
