using System.IO;
using System.Text;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

public class TableTests
{
	static void WaitLoaded(System.Func<bool> loaded)
	{
		for (int i = 0; i < 20 && !loaded(); i++) Host.Wait(0.5f);
		Assert.True(loaded());
	}

	// Curves hold the total exp to reach each level from level 1 (curve A: 0, 10, 40, 90 ...);
	// past the curve's end there is no next level.
	[Fact]
	public void ExpToNextLevelAndRankCostCap()
	{
		GameRun.Start();
		AS_CharacterExpTable exp = AS_CharacterExpTable.instance;
		AS_PlayerRankTable rank = AS_PlayerRankTable.Instance;
		WaitLoaded(() => exp.loaded && rank.loaded);

		Assert.Equal(0, exp.GetExp(0, 1));
		Assert.Equal(10, exp.GetExp(0, 2));
		Assert.Equal(15, exp.GetExp(1, 2));
		Assert.Equal(0, exp.GetExp(0, AS_Define.MAX_LEVEL + 1));
		Assert.Equal(3, exp.FindNextLevel(0, 1, 89));
		Assert.Equal(4, exp.FindNextLevel(0, 1, 90));
		Assert.Equal(AS_Define.MAX_LEVEL, exp.FindNextLevel(0, 1, int.MaxValue));

		// Rank N is entry N: its cost cap, and the exp from it to the next rank (0 at the last).
		Assert.Equal(30, rank.rankTable[1].cost);
		Assert.Equal(32, rank.rankTable[2].cost);
		Assert.Equal(20, rank.GetNextRankExp(1));
		Assert.Equal(0, rank.GetNextRankExp(rank.rankTable.Length - 1));
	}

	// Day 1 is gift[1]; the table the server sent is read back from the local copy at the next start.
	[Fact]
	public void LoginGiftDaysAreOneBasedAndKeptLocally()
	{
		GameRun.Start();
		WaitLoaded(() => AS_LoginGiftTable.Instance.loaded);
		Assert.True(AS_LoginGiftTable.Instance.notExist);
		AS_LoginGiftTable.Instance.Parse(JSONObject.Parse("{\"year\":2026,\"month\":12,\"md5\":\"x1\",\"gift\":[{\"m\":1000},{\"s\":2},{\"gacha\":1,\"count\":3}]}"));

		Host.Reset();
		WaitLoaded(() => AS_LoginGiftTable.Instance.loaded);
		AS_LoginGiftTable table = AS_LoginGiftTable.Instance;
		Assert.False(table.notExist);
		Assert.Equal("x1", table.md5);
		Assert.Equal(12, table.loginGift.month);
		Assert.Equal(3, table.loginGift.totalDay);
		Assert.Equal(AS_LoginGiftType.MONEY, table.loginGift.gift[1].type);
		Assert.Equal(1000, table.loginGift.gift[1].number);
		Assert.Equal(AS_LoginGiftType.MAGIC_STONE, table.loginGift.gift[2].type);
		Assert.Equal(AS_LoginGiftType.GACHA_TICKET, table.loginGift.gift[3].type);
		Assert.Equal(3, table.loginGift.gift[3].count);
	}

	// A bundle is current while its md5 matches the patch list; a new list with a changed md5
	// makes it stale until the new file is on disk; the local md5s are kept across starts.
	[Fact]
	public void PatchListCompareFollowsAChangedMd5()
	{
		GameRun.Start();
		string dir = Application.persistentDataPath;
		Directory.CreateDirectory(dir + "/GameData");
		string bundle = dir + "/GameData/AS_TestTable.unity3d";
		System.Action<string> list = text => File.WriteAllText(dir + "/AS_Patch.json",
			"{\"GameData\":{\"AS_TestTable\":\"" + AS_Define.CalculateMD5(Encoding.UTF8.GetBytes(text)) + "\"}}");

		File.WriteAllText(bundle, "v1");
		list("v1");
		AS_PatchListClass.Instance.LoadSource();
		Assert.True(AS_PatchListClass.Instance.sourceValid);
		Assert.True(AS_PatchCheckClass.GameDataExist("AS_TestTable"));
		AS_PatchListClass.Instance.Save();

		Host.Reset();
		AS_PatchListClass.Instance.LoadSource();
		Assert.True(AS_PatchListClass.Instance.CompareGameData("AS_TestTable"));

		list("v2");
		AS_PatchListClass.Instance.LoadSource();
		Assert.False(AS_PatchListClass.Instance.CompareGameData("AS_TestTable"));
		Assert.False(AS_PatchCheckClass.GameDataExist("AS_TestTable"));
		File.WriteAllText(bundle, "v2");
		Assert.True(AS_PatchCheckClass.GameDataExist("AS_TestTable"));
	}
}
