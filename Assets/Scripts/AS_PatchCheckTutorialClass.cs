/*
 * Checks that a fixed set of downloaded asset bundles exists under persistentDataPath and matches
 * AS_PatchListClass.Instance. Each *Exist method builds a category-specific file path and returns
 * false if the file is missing. Otherwise it asks the patch list to compare, and on a mismatch it
 * hashes the file with LoadMd5, records the hash with the matching Md5* call and compares once
 * more. PatchExist runs these checks over hard-coded id lists and stops at the first failure.
 * BattleCharExist is the one check where a missing file can still pass, for the ids DefaultChar
 * lists.
 */
using System;
using System.IO;
using UnityEngine;

public class AS_PatchCheckTutorialClass
{

	/// <summary>
	/// The id is zero-padded to four digits, so id 5 checks "CharFull/Mon_0005_n.unity3d". The file
	/// is hashed only when the first comparison fails.
	/// </summary>
	public static bool CharFullExist(int id)
	{
		var filepath = Application.persistentDataPath + "/CharFull/" + string.Format("Mon_{0:D4}_n.unity3d", id);
		if (!System.IO.File.Exists(filepath))
			return false;
		
		if (!AS_PatchListClass.Instance.CompareCharFull(id))
		{
			AS_PatchListClass.Instance.Md5CharFull(id, LoadMd5(filepath));
			if (!AS_PatchListClass.Instance.CompareCharFull(id))
				return false;
		}
		return true;
	}

	public static bool CharCutInExist(int id)
	{
		// Same check for cut-in bundles, for example id 36 gives
		// "CutIn/CutIn0036SpriteCollection.unity3d".
		var filepath = Application.persistentDataPath + "/CutIn/" + string.Format("CutIn{0:D4}SpriteCollection.unity3d", id);
		if (!System.IO.File.Exists(filepath))
			return false;
		
		if (!AS_PatchListClass.Instance.CompareCutIn(id))
		{
			AS_PatchListClass.Instance.Md5CharCutIn(id, LoadMd5(filepath));
			if (!AS_PatchListClass.Instance.CompareCutIn(id))
				return false;
		}
		return true;
	}

	public static bool CharIconExist(int id)
	{
		// Same check for icon bundles, for example id 182 gives "CharBox/Box_Mon_0182.unity3d".
		var filepath = Application.persistentDataPath + "/CharBox/" + string.Format("Box_Mon_{0:D4}.unity3d", id);
		if (!System.IO.File.Exists(filepath))
			return false;
		
		if (!AS_PatchListClass.Instance.CompareCharBox(id))
		{
			AS_PatchListClass.Instance.Md5CharBox(id, LoadMd5(filepath));
			if (!AS_PatchListClass.Instance.CompareCharBox(id))
				return false;
		}
		return true;
	}

	public static bool BattleCharExist(int id)
	{
		// A missing file passes for ids 6 and 38 through DefaultChar. An existing file is still
		// compared and hashed like the others.
		var filepath = Application.persistentDataPath + "/BattleChar/"+string.Format("BattleChar{0:D4}Prefab.unity3d", id);
		if (!System.IO.File.Exists(filepath))
			return DefaultChar(id);
		
		if(!AS_PatchListClass.Instance.CompareBattleChar(id))
		{
			AS_PatchListClass.Instance.Md5BattleChar(id, LoadMd5(filepath));
			if (!AS_PatchListClass.Instance.CompareBattleChar(id))
				return false;
		}
		return true;
	}

	public static bool GameDataExist(string id)
	{
		// String ids are used unchanged as file names, with ".unity3d" appended.
		var filepath = Application.persistentDataPath + "/GameData/" + id + ".unity3d";
		if (!System.IO.File.Exists(filepath))
			return false;
		
		if (!AS_PatchListClass.Instance.CompareGameData(id))
		{
			AS_PatchListClass.Instance.Md5GameData(id, LoadMd5(filepath));
			if (!AS_PatchListClass.Instance.CompareGameData(id))
				return false;
		}
		return true;
	}

	public static bool QuestIconExist(int id)
	{
		// This id is not padded, so id 0 checks "QuestIcon/QuestIcon_0.unity3d".
		var filepath = Application.persistentDataPath + "/QuestIcon/QuestIcon_" + id + ".unity3d";
		if (!System.IO.File.Exists(filepath))
			return false;
		
		if (!AS_PatchListClass.Instance.CompareQuestIcon(id))
		{
			AS_PatchListClass.Instance.Md5QuestIcon(id, LoadMd5(filepath));
			if (!AS_PatchListClass.Instance.CompareQuestIcon(id))
				return false;
		}
		return true;
	}

	public static bool QuestLayerExist(string id)
	{
		var filepath = Application.persistentDataPath + "/QuestLayer/" + id + ".unity3d";
		if (!System.IO.File.Exists(filepath))
			return false;
		
		if (!AS_PatchListClass.Instance.CompareQuestLayer(id))
		{
			AS_PatchListClass.Instance.Md5QuestLayer(id, LoadMd5(filepath));
			if (!AS_PatchListClass.Instance.CompareQuestLayer(id))
				return false;
		}
		return true;
	}

	public static bool BGMExist(string id)
	{
		var filepath = Application.persistentDataPath + "/BGM/" + id + ".unity3d";
		if (!System.IO.File.Exists(filepath))
			return false;
		
		if (!AS_PatchListClass.Instance.CompareBGM(id))
		{
			AS_PatchListClass.Instance.Md5BGM(id, LoadMd5(filepath));
			if (!AS_PatchListClass.Instance.CompareBGM(id))
				return false;
		}
		return true;
	}

	public static bool ZoneMapExist(string id)
	{
		var filepath = Application.persistentDataPath + "/ZoneMap/" + id + ".unity3d";
		if (!System.IO.File.Exists(filepath))
			return false;

		if (!AS_PatchListClass.Instance.CompareZoneMap(id))
		{
			AS_PatchListClass.Instance.Md5ZoneMap(id, LoadMd5(filepath));
			if (!AS_PatchListClass.Instance.CompareZoneMap(id))
				return false;
		}
		return true;
	}

	public static bool BattleBGExist(string id)
	{
		var filepath = Application.persistentDataPath + "/BattleBG/" + id + ".unity3d";
		if (!System.IO.File.Exists(filepath))
			return false;

		if (!AS_PatchListClass.Instance.CompareBattleBG(id))
		{
			AS_PatchListClass.Instance.Md5BattleBG(id, LoadMd5(filepath));
			if (!AS_PatchListClass.Instance.CompareBattleBG(id))
				return false;
		}
		return true;
	}

	public static bool OtherExist(string id)
	{
		var filepath = Application.persistentDataPath + "/Other/"+ id + ".unity3d";
		if (!System.IO.File.Exists(filepath))
			return false;

		if (!AS_PatchListClass.Instance.CompareOther(id))
		{
			AS_PatchListClass.Instance.Md5Other(id, LoadMd5(filepath));
			if (!AS_PatchListClass.Instance.CompareOther(id))
				return false;
		}
		return true;
	}
	public static bool VoiceExist(string id)
	{
		var filepath = Application.persistentDataPath + "/Voice/"+ id + ".unity3d";
		if (!System.IO.File.Exists(filepath))
			return false;
		
		if (!AS_PatchListClass.Instance.CompareVoice(id))
		{
			AS_PatchListClass.Instance.Md5Voice(id, LoadMd5(filepath));
			if (!AS_PatchListClass.Instance.CompareVoice(id))
				return false;
		}
		return true;
	}

	/// <summary>
	/// Linear search of a fixed list: only ids 6 and 38 return true.
	/// </summary>
	static bool DefaultChar(int id)
	{
		int[] ids = new int[] {6, 38};
		
		foreach (int i in ids)
		{
			if (i == id) return true;
		}
		return false;
	}

	/// <summary>
	/// Checks run in a fixed order: per character full art, cut-in and icon, then battle
	/// characters, quest icons, quest layers, music, zone maps, battle backgrounds, other bundles
	/// and voices. The first failing check returns false, so later files are not examined or
	/// hashed.
	/// </summary>
	public static bool PatchExist()
	{
		//char
		int[] charids = new int[]	{1, 2, 5, 6, 9, 10, 36, 38, 40, 182};
		// Ids 6 and 38 are absent here, though BattleCharExist would accept them without a file
		// anyway.
		int[] charbttids = new int[] {1, 2, 5, 9, 10, 36, 40, 182};
		int[] questIds = new int[] {0};
		string[] questLayers = new string[]{"World_00_001", "World_01"};
		string[] bgms = new string[] {"BigBoss", "WindElement", "Victory"};
		string[] zoneMaps = new string[] {"Zone00_00Prefab"};
		string[] battleBGs = new string[] {"bg06"};
		string[] others = new string[] {"BattleTutorial11", "BattleTutorial12", "BattleTutorial13", "BattleTutorial14", "BattleTutorial21", "BattleTutorial22", "BattleTutorial23", "BattleTutorial31", "BattleTutorial41", "BattleTutorial51"};
		string[] voicees = new string[] {"1-1", "1-2", "1-3", "1-4", "2-1", "2-2", "2-3", "2-4", "5-1", "5-2", "5-3", "5-4", "6-1", "6-2", "6-3", "6-4", "9-1", "9-2", "9-3", "9-4", "10-1", "10-2"};
		
		for (int i = 0; i < charids.Length; i++)
		{
			if (!CharFullExist(charids[i])) return false;
			if (!CharCutInExist(charids[i])) return false;
			if (!CharIconExist(charids[i])) return false;
		}
		for (int i = 0; i < charbttids.Length; i++)
		{
			if (!BattleCharExist(charbttids[i])) return false;
		}
		for (int i = 0; i < questIds.Length; i++)
		{
			if (!QuestIconExist(questIds[i])) return false;
		}
		for (int i = 0; i < questLayers.Length; i++)
		{
			if (!QuestLayerExist(questLayers[i])) return false;
		}
		for (int i = 0; i < bgms.Length; i++)
		{
			if (!BGMExist(bgms[i])) return false;
		}
		for (int i = 0; i < zoneMaps.Length; i++)
		{
			if (!ZoneMapExist(zoneMaps[i])) return false;
		}
		for (int i = 0; i < battleBGs.Length; i++)
		{
			if (!BattleBGExist(battleBGs[i])) return false;
		}
		for (int i = 0; i < others.Length; i++)
		{
			if (!OtherExist(others[i])) return false;
		}
		for (int i = 0; i < voicees.Length; i++)
		{
			if (!VoiceExist(voicees[i])) return false;
		}

		return true;
	}

	/// <summary>
	/// Reads the whole file into memory and returns the AS_Define.CalculateMD5 result for its
	/// bytes. On any exception it logs and returns an empty string, which the caller passes to the
	/// Md5* call before comparing again.
	/// </summary>
	static string LoadMd5(string url)
	{
		try
		{
			FileStream stream = new FileStream(url,FileMode.Open);
			BinaryReader reader = new BinaryReader(stream);
			string str = AS_Define.CalculateMD5(reader.ReadBytes((int)stream.Length));
			stream.Close();
			stream.Dispose();
			return str;
		}
		catch (Exception e)
		{
			AS_Log.Error(e.ToString());
		}
		return string.Empty;
	}
	
}
