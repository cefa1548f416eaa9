using System.Collections.Generic;

/// <summary>
/// One row of AS_CharacterTable. The table keeps one entry per ID and clears it with Reset, so an
/// unlisted ID reads as a default character with ID 0.
/// </summary>
public class AS_CharacterDefine
{
	/// <summary>
	/// Voice file names per occasion (appear, attack, skill, win); battle and gacha pick from these.
	/// </summary>
	public class VoiceList
	{
		public List<string> Appear = new List<string> ();
		public List<string> Attack = new List<string> ();
		public List<string> Skill = new List<string> ();
		public List<string> Win = new List<string> ();
	}

	public int ID;
	public string name;
	public int rare;
	public int sex;
	public AS_Element element1;
	public AS_UnitType type1;
	public int race;
	public int race2;
	public int size;
	public int cost;
	public int maxLevel;
	public int skill;
	public int skillUpGroup;
	public int leaderSkill;
	public int SP;
	public int maxSkillLevel;
	public int expTableID;
	public int terrainSkillPool;
	public int fixedPrice;
	public int fixedExp;
	public List<int> abilityList = new List<int> ();
	public float cutInOffsetX;
	public float barrierOffsetX;
	public float barrierOffsetY;
	public bool UltraFlag;
	public bool AlbumFlag;
	public VoiceList Voice = new VoiceList ();
	public int syncGroup;
	public int keepFoodAdd;
	public int foodHpAdd;
	public int foodAtkAdd;
	public int foodDefAdd;
	public int foodHelAdd;
	public int downType;
	public bool spCard;

	// Slots 1 and 2 are used ("effectFile1", "effectFile2"); slot 0 stays empty.
	private string[] effectFile = { "", "", "" };

	public void SetEffectFile (int idx, string file)
	{
		effectFile [idx] = file;
	}

	public string GetEffectFile (int idx)
	{
		return effectFile [idx];
	}

	public void Reset ()
	{
		ID = 0;
		name = "";
		rare = sex = race = race2 = size = cost = maxLevel = 0;
		skill = skillUpGroup = leaderSkill = SP = maxSkillLevel = expTableID = 0;
		terrainSkillPool = fixedPrice = fixedExp = 0;
		element1 = default(AS_Element);
		type1 = default(AS_UnitType);
		abilityList.Clear ();
		cutInOffsetX = barrierOffsetX = barrierOffsetY = 0f;
		UltraFlag = AlbumFlag = spCard = false;
		Voice = new VoiceList ();
		syncGroup = keepFoodAdd = foodHpAdd = foodAtkAdd = foodDefAdd = foodHelAdd = downType = 0;
		effectFile = new string[] { "", "", "" };
	}
}
