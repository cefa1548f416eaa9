/// <summary>
/// Holds a unit's stats plus static battle constants shared by all units; MaxHP and MaxSP are kept
/// XOR-masked in their backing fields.
/// </summary>
public class AS_Attribute
{
	private int _MaxHP = 0;
	private int _MaxSP = 0;
	public int Atk = 0;
	public int Def = 0;
	public int Hel = 0;
	public int skillLevel = 1;

	public static readonly float DamageFactor = 1f;
	public static readonly float AttackDamageFactor = 1f;
	public static readonly float criticalRate = 8f;
	public static readonly float damageReflection = 0f;
	public static readonly float criticalPower = 1.5f;
	public static readonly float chargePower = 1.5f;
	public static readonly float chargeDefenceFactor = 0.7f;

	/// <summary>
	/// XOR with the same AS_Define.MASK_3 undoes itself, so setting 120 and reading back returns
	/// 120 while _MaxHP holds 120 ^ MASK_3.
	/// </summary>
	public int MaxHP {
		get {
			return _MaxHP ^ AS_Define.MASK_3;
		}
		set {
			_MaxHP = value ^ AS_Define.MASK_3;
		}
	}
	public int MaxSP {
		get {
			return _MaxSP ^ AS_Define.MASK_3;
		}
		set {
			_MaxSP = value ^ AS_Define.MASK_3;
		}
	}

}
