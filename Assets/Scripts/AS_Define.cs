using System.Text;
using System.Security.Cryptography;

/// <summary>
/// Shared sizes, sort kinds, version strings and small helpers.
/// </summary>
public class AS_Define
{
	public const string CLIENT_VERSION_STR = "11.2.7";
	public const string CLIENT_VERSION_STR_JP = "11.2.7";

	// Closed-beta switches: skip the server check, ask for a beta code on the new-game screen.
	public const bool DEBUG_CB_ACCOUNT = false;
	public const bool NEED_CLOSE_BETA_CODE = false;

	// Seconds a data file read or a server request may take.
	public const float DEFAULT_READ_TIMEOUT = 10f;

	// Character IDs run from 1 to MAX_CHARACTER_DEFINE - 1.
	public const int MAX_CHARACTER_DEFINE = 1000;
	public const int MAX_LEVEL = 99;
	// syncGroup of a material that counts for every group.
	public const int ALL_SYNC_GROUP = 99;

	// Teams, slots of a team (3x3, the helper's slot included) and real members of a team.
	public const int MAX_PARTY = 5;
	public const int MAX_PARTY_SLOT = 9;
	public const int MAX_PARTY_MEMBER = 5;
	// Material slots of the upgrade screen; the sale screen takes twice as many.
	public const int MAX_SELECT = 5;
	public const int MAX_BATTLE_ITEM_LIST = 5;
	public const int MAX_ASSIST_LIST = 10;

	public const int DEFAULT_FRIEND_GACHA_POINT = 200;

	// XOR mask under which AS_Attribute keeps MaxHP and MaxSP.
	public const int MASK_3 = 0x3C3C3C3C;

	// Hint badge of the character list.
	public const int UI_HIMTS_CHAR = 1;

	// Sort kinds of the character list, in the order of its sort menu.
	public const int SORT_DEFAULT = 0;
	public const int SORT_LV = 1;
	public const int SORT_RARE = 2;
	public const int SORT_COST = 3;
	public const int SORT_ELE = 4;
	public const int SORT_HP = 5;
	public const int SORT_ATK = 6;
	public const int SORT_DEF = 7;
	public const int SORT_HEL = 8;
	public const int SORT_TYPE = 9;
	public const int SORT_RACE = 10;

	// Element icon sprites, indexed by AS_Element; 0 and LIGHT share the light icon.
	static readonly string[] elementSprite = { "ele_light", "ele_fire", "ele_water", "ele_wind", "ele_light", "ele_dark" };

	/// <summary>
	/// Element of a table entry: its name ("fire", "water", "wind", "light", "dark", any case) or
	/// its number. Anything else is NONE.
	/// </summary>
	public static AS_Element ParseElement(string element)
	{
		AS_Element result;
		if (System.Enum.TryParse<AS_Element>(element, true, out result) && System.Enum.IsDefined(typeof(AS_Element), result))
			return result;
		return AS_Element.NONE;
	}

	/// <summary>
	/// Icon sprite name of an element; a special card has its own frame ("_sp").
	/// </summary>
	public static string ParseElement(AS_Element element, bool spCard = false)
	{
		int index = (int)element;
		string name = elementSprite[(index >= 0 && index < elementSprite.Length) ? index : 0];
		return spCard ? name + "_sp" : name;
	}

	/// <summary>
	/// MD5 of the data as lower-case hex, the form the patch list holds.
	/// </summary>
	public static string CalculateMD5(byte[] data)
	{
		using (MD5 md5 = MD5.Create()) {
			byte[] hash = md5.ComputeHash(data);
			StringBuilder sb = new StringBuilder();
			foreach (byte b in hash)
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}
	}

	// Battle: layer of the battle sprites, seconds between two AI actions, and the distance a
	// move of moveFrame frames covers (set by the battle from its slot positions).
	public const int BATTLE_SPRITE_LAYER = 8;
	public const float AI_TIME = 0.5f;
	public static float BATTLE_MOVE_REF_DIST = 1f;

	public static AS_Side GetOppositeSide(AS_Side side)
	{
		return side == AS_Side.PLAYER_SIDE ? AS_Side.ENEMY_SIDE : AS_Side.PLAYER_SIDE;
	}

	/// <summary>
	/// Row of a battle slot: a slot is column * 3 + row.
	/// </summary>
	public static int FindRowBySlot(int slot)
	{
		return slot % 3;
	}
}
