/*
 * Declares the constants, tuning values and shared fields of the battle scene controller, a
 * partial class deriving from AS_BattleMainBaseClass, with no methods declared here. The fields
 * fall into scene object and prefab references, object lists, HP, barrier and overkill bar
 * animation state, battle flow flags and counters, reward tallies, BGM caching and snapshot flags.
 * Several arrays are sized by AS_BattleDefine.MAX_BATTLE_SLOT or AS_Define.MAX_BATTLE_ITEM_LIST,
 * so a single slot or item index addresses each of them. Many fields start at marker values such
 * as -1, false or Vector3.zero until they are set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class AS_BattleMainClass : AS_BattleMainBaseClass
{

    #region static constants

    /// <summary>
    /// Full width of the HP bar; a ratio of 0.5 against it corresponds to 371 units.
    /// </summary>
    private const float HP_BAR_SIZE = 742f;
    private const float BARRIER_BAR_X_OFFSET = 1f;

    /// <summary>
    /// These are static but neither const nor readonly, so every instance shares them and any
    /// assignment changes them for all. The hide phase starts at 0.8 and lasts 0.8, so it ends
    /// exactly at the 1.6 total.
    /// </summary>
    public static float ELEMENT_EFFECT_TIME = 1.6f;
    public static float ELEMENT_EFFECT_START_HIDE = 0.8f;
    public static float ELEMENT_EFFECT_HIDE_TIME = 0.8f;

    /// <summary>
    /// Indexed by element number: index 0 holds no sprite name, and indices 1 to 5 name the fire,
    /// water, wind, light and dark icons. Its six entries match the length of memberElementExist.
    /// </summary>
    private static readonly string[] ElementSpriteName = new string[] {
        string.Empty, "ElementC-fire-s", "ElementC-water-s", "ElementC-wind-s", "ElementC-light-s", "ElementC-dark-s" };

    /// <summary>
    /// The add-effect pulse lasts 0.2. The icon grows by 1 and the text by 0.5, so the icon's added
    /// scale is twice the text's.
    /// </summary>
    private const float SHOW_ADD_EFFECT_TIME = 0.2f;
    private const float ADD_EFFECT_SCALE_ADD = 0.5f;
    private const float ADD_ICON_EFFECT_SCALE_ADD = 1f;

    /// <summary>
    /// The first HP bar moves over 0.5, with a 0.3 speed-up window inside it. The second bar waits
    /// 1.5 and then takes 3, so both its timings are longer.
    /// </summary>
    private const float HP_UPDATE_TOTAL_TIME = 0.5f;
    private const float HP_UPDATE_TOTAL_TIME_2 = 3f;
    private const float HP_UPDATE_SPEED_UP_TIME = 0.3f;
    private const float HP_WAIT_TOTAL_TIME_2 = 1.5f;

    private const int DEFAULT_MAX_COIN_DROP = 150;

    private const float OVERKILL_BAR_TIME = 1.0f;

    /// <summary>
    /// These are instance readonly fields rather than consts, so each is fixed per object after
    /// construction. The three colour cycles last 1.3, 2.6 and 1.7; the flash cycle is exactly
    /// twice the dying cycle.
    /// </summary>
    private readonly float DYING_COLOR_TIME = 1.3f;
    private readonly float FLASH_COLOR_TIME = 2.6f;
    private readonly float BARRIER_COLOR_TIME = 1.7f;

    /// <summary>
    /// The item panel travels between y 0 and y 210. At 500 per second the full 210 takes 0.42 s.
    /// </summary>
    private const int PANEL_OPEN_Y = 210;
    private const int PANEL_CLOSE_Y = 0;
    private const float ITEM_PANEL_SPEED = 500f;

    private const float OVERLAY_TIME = 0.3f;
    private const float OVERLAY_ALPHA = 0.5f;

    /// <summary>
    /// Meet scrolling runs at 36, three times the normal scroll speed of 12. The first-meet time
    /// and speed equal the regular meet values.
    /// </summary>
    private const float MEET_TIME = 0.5f;
    private const float FIRST_MEET_TIME = 0.5f;
    private const float SCROLL_SPEED = 12.0f;
    private const float MEET_SPEED = 36.0f;
    private const float FIRST_MEET_SPEED = 36.0f;

    /// <summary>
    /// A win keeps the clear panel for 7.5 instead of 3.5, which is 4 longer.
    /// </summary>
    private const float CLEAR_PANEL_TIME = 3.5f;
    private const float WIN_CLEAR_PANEL_TIME = 7.5f;

    private const float CUT_IN_TIME = 1.0f;
    #endregion

    #region debug data

    /// <summary>
    /// Inspector debug switches, all false by default.
    /// </summary>
    public bool isDebugSection = false;
    public bool isDebugCutin = false;
    public bool isDebugNotStart = false;
    public bool isDebugNotPreloadEffect = false;
    public bool isInit = false;

    #endregion

    /// <summary>
    /// Raises the target mark by 3 units on the y axis.
    /// </summary>
    Vector3 targetMarkOffset = new Vector3(0f, 3f, 0f);

    /// <summary>
    /// Nine slot numbers laid out as three rows of three. Each value from 0 to 8 appears exactly
    /// once, so position 0 gives slot 4, position 2 gives slot 0, and no two positions share a
    /// slot.
    /// </summary>
    protected int[] enemySpawnSlot = new int[] {
            4, 2, 0,
            8, 6, 3,
            7, 1, 5 };

    /// <summary>
    /// Keys are sparse: 8, 9, 11 to 15 and 17 to 19 have no entry, and Dictionary's indexer throws
    /// KeyNotFoundException for an absent key. Names repeat, so the map cannot be reversed; ids 3,
    /// 6 and 22 all give WindElement.
    /// </summary>
    Dictionary<int, string> bgid2Bgm = new Dictionary<int, string>() {
        {1, "FireElement"},
        {2, "EarthElement"},
        {3, "WindElement"},
        {4, "WaterElement"},
        {5, "MetalElement"},
        {6, "WindElement"},
        {7, "EarthElement"},
        {10, "WaterElement"},
        {16, "ExtraBGM"},
        {20, "FireElement"},
        {21, "WaterElement"},
        {22, "WindElement"},
        {23, "MetalElement"},
        {24, "EarthElement"},
        {25, "ExtraBGM"},
    };

    /////////////////////////
    /// AS_BattleMain data
    /////////////////////////
    #region AS_BattleMain data
    UnityEngine.GameObject debugNotice = null;

    /// <summary>
    /// The per-slot arrays have length MAX_BATTLE_SLOT. charObject and charBasePos are two rows by
    /// MAX_BATTLE_SLOT: the first index picks one of the two rows and the second picks the slot.
    /// </summary>
    private GameObject[] charButton = new GameObject[AS_BattleDefine.MAX_BATTLE_SLOT];
    private GameObject[] charButtonBase = new GameObject[AS_BattleDefine.MAX_BATTLE_SLOT];
    private GameObject[,] charObject = new GameObject[2, AS_BattleDefine.MAX_BATTLE_SLOT];
    private GameObject[] itemButton = new GameObject[AS_Define.MAX_BATTLE_ITEM_LIST];
    public GameObject skillHint = null; // 技石の使用をお知らせするヒント自体にタップしなくても隠れる
    private Vector3[,] charBasePos = new Vector3[2, AS_BattleDefine.MAX_BATTLE_SLOT];

    public GameObject actionHint = null; // 行動選択をお知らせするヒント 自分か相手を選ぶと隠れる
    public GameObject blackCover = null;

    // only for effect calculation
    AS_BattleCharacterClass leaderBattleChar = null;
    AS_BattleCharacterClass assistBattleChar = null;

    // button
    private AS_BattleButtonClass charButtonSelected = null;
    private AS_BattleItemClass itemButtonSelected = null;

    private GameObject basicButtonPrefab = null;
    /// <summary>
    /// Six prefab entries, the same length as ElementSpriteName and memberElementExist.
    /// </summary>
    private GameObject[] battleButtonPrefab = new GameObject[6];
    private GameObject itemButtonPrefab = null;
    public tk2dSpriteCollectionData itemSpriteCollection = null;

    private GameObject shadowPrefab = null;
    public GameObject hitNumberPrefab = null;
    public GameObject hitTextPrefab = null;
    public GameObject cutInPrefab = null;
    public GameObject dropPrefab = null;
    public GameObject overkillDropPrefab = null;
    public GameObject elitePrefab;

    public GameObject modifierIconPrefab = null;

    public int hitDropTotal = 0;

    /// <summary>
    /// Each list starts empty. cutInList is the only private list; the rest are public.
    /// </summary>
    public List<GameObject> effectPool = new List<GameObject>();
    public List<GameObject> particlePool = new List<GameObject>();
    public List<GameObject> enemyEffectPool = new List<GameObject>();
    public List<GameObject> enemyParticlePool = new List<GameObject>();
    public List<GameObject> bodyEffectPool = new List<GameObject>();
    public List<GameObject> bodyParticlePool = new List<GameObject>();
    public List<GameObject> hitNumPool = new List<GameObject>();
    public List<GameObject> hitTextPool = new List<GameObject>();
    public List<GameObject> dropPool = new List<GameObject>();
    public List<GameObject> overkillDropPool = new List<GameObject>();
    private List<GameObject> cutInList = new List<GameObject>();

    /////////////////////////
    /// AS_BattleCommonClass data
    /////////////////////////
    #region AS_BattleCommonClass data

    private float cutInEndTime = 0f;
    public GameObject cutInBG;
    public bool isCutIn = false;

    public GameObject battleBG;
    public GameObject charGroup;
    public GameObject enemyGroup;
    public GameObject effectGroup;
    public GameObject effectHitGroup;
    public GameObject enemyEffectGroup;
    public GameObject itemBG;
    public GameObject targetMark;

    public GameObject hpBarColor;
    public GameObject hpBarColor2;
    public GameObject hpBarBarrier;
    public GameObject overkillBar;

    public tk2dSprite iconElement;
    public TextMesh enemyNameText;
    public GameObject iconTreasure;

    public GameObject root;
    public tk2dTextMesh textMoney;
    public tk2dTextMesh textSoul;
    public tk2dTextMesh textEgg;
    public tk2dTextMesh textExp;
    public GameObject fullOverlay;
    public GameObject itemOverlay;
    public GameObject battleMainUI;
    public GameObject loadingUI;
    public GameObject TopBarRoot;
    public GameObject iconMoney;
    public GameObject iconEgg;
    public GameObject sectionPanel;
    public GameObject startPanel;
    public GameObject bossPanel;
    public GameObject clearPanel;
    public GameObject failPanel;
    public GameObject warningUI;
    public GameObject ReviveDialog;
    private UIFadeInOut ReviveFadeInOut;
    public tk2dTextMesh textReviveItem;
    public tk2dTextMesh textMagicStone;
    private GameObject charButtonPanel;
    private GameObject InfoLayer;
    private GameObject bgCameraObj;
    private GameObject bgCameraFrontObj;
    private GameObject charCameraObj;
    private Camera charCamera;
    private Camera uiCamera;
    public GameObject ConfirmLayer;
    private UIFadeInOut ConfirmFadeInOut;
    private Action confirmCallback;
    private Action cancelCallback;
    public Transform uiAnchorMiddleCenter;
    public Transform uiAnchorTopCenter;
    private GameObject TutorialUIPrefab;
    private GameObject TutorialUI;
    private ScrollAreaPage TutorialPageClass;
    private GameObject TutorialOkButton;
    private bool isCharButtonPanelMoving = false;
    private bool isItemPanelOpened = false;

    /// <summary>
    /// The HP timer starts at HP_UPDATE_TOTAL_TIME (0.5) and the wait starts at
    /// HP_WAIT_TOTAL_TIME_2 (1.5). The ratio fields start at the float default of 0, and the _2
    /// fields belong to the second bar.
    /// </summary>
    private float targetHPUpdateTime = HP_UPDATE_TOTAL_TIME;
    private float targetHPLastRatio;
    private float targetHPNextRatio;
    private float targetHPLastRatio_2;
    private float targetHPNextRatio_2;
    private float waitHPUpdateTime_2 = HP_WAIT_TOTAL_TIME_2; // HP bar logic only
    private float targetBarrierRatio;

    /// <summary>
    /// The overkill bar reuses HP_UPDATE_TOTAL_TIME, so its timer starts at the same 0.5 as the HP
    /// bar. showOverkill starts false.
    /// </summary>
    private float targetOverkillUpdateTime = HP_UPDATE_TOTAL_TIME;
    private float targetOverkillLastRatio;
    private float targetOverkillNextRatio;
    private bool showOverkill = false;

    private float spColorFactor = 1f; // to control the speed to change SP color
    private float spColorTime = 0f; // the setted calling time of spColorFactor
    private float dyingColorFactor = 1f; // to control the speed to change dying color
    private float dyingColorTime = 0f; // the setted calling time of dyingColorFactor
    private float barrierColorFactor = 1f; // to control the speed to change barrier color
    private float barrierColorTime = 0f; // the setted calling time of barrierColorFactor
    private float buttonElementEffectTime = 0f;

    #region battle start

    public int curBattleSectionIndex = 0;
    /// <summary>
    /// -1 lies outside every slot index, so targetSelected and lastValidEnemySlot both start with
    /// no slot chosen.
    /// </summary>
    public int targetSelected = -1;
    public int lastValidEnemySlot = -1;
    public AS_QuestSection curBattleSection = null;

    /// <summary>
    /// Six flags, one per element index used by ElementSpriteName. memberRaceSet, being a HashSet,
    /// keeps each race id only once, however many members share it.
    /// </summary>
    public bool[] memberElementExist = new bool[6];
    public HashSet<int> memberRaceSet = new HashSet<int>();

    /// <summary>
    /// Readiness flags for the player, the player buttons and the enemies, all false at start.
    /// </summary>
    private bool playerInitOk = false;
    private bool playerButtonOk = false;
    private bool enemyInitOk = false;

    // battle state
    private float enemyAITime = 0; // set the AI thinking time, 0: finish thinking, 1+: thinking
    private float charAITime = 0;
    /// <summary>
    /// battleStateBackup also starts at INIT, so both fields hold the same state until one is
    /// changed. nextSectionMoveTime starts at 2.
    /// </summary>
    public AS_BattleState battleState = AS_BattleState.INIT;
    private float stateTime = 0;
    private AS_BattleState battleStateBackup = AS_BattleState.INIT;
    private float nextSectionMoveTime = 2.0f;

    private int moveCharFromSlot;
    private int moveCharToSlot;

    /// <summary>
    /// One entry per battle slot, each null until assigned, because reference array elements
    /// default to null.
    /// </summary>
    private AS_Modifier[] terrainModifier = new AS_Modifier[AS_BattleDefine.MAX_BATTLE_SLOT]; // for modifier toggle usage

    // 持ち込んだアイテム
    private AS_ItemData[] itemCarry = new AS_ItemData[AS_Define.MAX_BATTLE_ITEM_LIST];
    // 使用したアイテムの数
    private int[] itemUsed = new int[AS_Define.MAX_BATTLE_ITEM_LIST];

    // 獲得報酬
    public int[] battleReward = new int[AS_RewardType.MAX_TYPE];

    // 獲得卵
    public int eggGet = 0;
    public int coinGet = 0;
    public int exTicketGet = 0;
    public List<int> typeEggGet = new List<int>();

    // for drop process
    public List<AS_EggDrop> eggDropList = new List<AS_EggDrop>();
    public List<AS_ItemData> itemDropList = new List<AS_ItemData>();
    public List<int> overkillSuccessList = new List<int>();
    public List<int> deadDropSuccessList = new List<int>();

    // BGM
    private AudioClip bgmClip;
    /// <summary>
    /// AudioClip cache keyed by BGM name, starting empty.
    /// </summary>
    private string curBGMName = string.Empty;
    private Dictionary<string, AudioClip> audioClipMap = new Dictionary<string, AudioClip>();

    #endregion
    #endregion

    /////////////////////////
    /// AS_BattleCharClass data
    /////////////////////////
    #region AS_BattleCharClass data

    // NOTE: This is for UI menu button which is used during battle
    public GameObject buttonMenu = null;
    private GameObject autoButton = null;

    private ParticleSystem overkillEffectPS;

    public GameObject treasureEffect;

    public tk2dBaseSprite iconAuto;

    #endregion
    #endregion

    /////////////////////////
    /// AS_BattleMainUIClass data
    /////////////////////////
    #region AS_BattleMainUIClass data

    private bool charButtonMoving = false;

    private bool enableBattleUI = false;

    // money add effect
    public GameObject coinDummyPos; // endpoint of gold fly particle. note: leader show will change it
    /// <summary>
    /// The original scales start at Vector3.zero. Applying one before it has been recorded would
    /// shrink the object to nothing.
    /// </summary>
    private Vector3 originalIconMoneyScale = Vector3.zero;
    private Vector3 originalTextMoneyScale = Vector3.zero;
    private Vector3 originalIconEggScale = Vector3.zero;
    private Vector3 originalTextEggScale = Vector3.zero;
    /// <summary>
    /// Each add effect pairs an on/off flag with an elapsed timer, compared against
    /// SHOW_ADD_EFFECT_TIME (0.2). The flags start false and the timers start at 0.
    /// </summary>
    private bool showMoneyAddEffect = false;
    private float curMoneyAddEffectTime = 0f;
    private bool showEggAddEffect = false;
    private float curEggAddEffectTime = 0f;

    #endregion

    /////////////////////////
    /// AS_BattleCutInClass data
    /////////////////////////
    #region AS_BattleCutInClass data
    private bool UseItemRevive;
    #endregion

    /// <summary>
    /// Slot-number lists that all start empty; as ints, they can hold the same slot more than once.
    /// </summary>
    public List<int> canGetSPSlotList = new List<int>();
    public List<int> canGetHPSlotList = new List<int>();
    // for chars and enemies
    public List<int> allCharSlotList = new List<int>();

    private AS_AssetsBundleBattleCharLoaderClass bundleLoader = null;

    public GameObject VoicePlayer = null;
    public GameObject SoundPlayer = null;

    public string debug3 = string.Empty;
    public string debug4 = string.Empty;

    #region snapshot

    /// <summary>
    /// The name begins with a slash so it can be appended directly to a directory path string. It
    /// is static and not readonly, so an assignment changes it for all instances.
    /// </summary>
    public static string SNAPSHOT_FILENAME = "/AS_TempData2.dat";
    public bool snapshotLoaded = false;
    public bool snapshotWait = false;
    /// <summary>
    /// All snapshot flags start false, and the snapshot object exists from construction, so it is
    /// never null before use.
    /// </summary>
    public bool snapshotSkipSectionSkill = false; // this will speed up when loaded
    public AS_BattleSnapshot snapshot = new AS_BattleSnapshot();

    #endregion

    /// <summary>
    /// Damage total, starting at 0.
    /// </summary>
    private int bossDamage = 0;

    public tk2dTextMesh textTurn;
    public tk2dTextMesh textRemain;

    /// <summary>
    /// Starts false.
    /// </summary>
    private bool isTimeout = false;

    #region test data

    private int debugCharID = 0;

    #endregion
}
