using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The game server stand-in on the port the game's settings name, and requests polled as the screens poll them.</summary>
public static class Net
{
	public static IDisposable Server(string root = null)
	{
		int port = new Uri(AS_GlobalData.Instance.serverPath).Port;
		return GameServer.Start(port, root ?? Path.Combine(Host.ProjectRoot, "stubs", "GameServer"));
	}

	/// <summary>A stand-in root whose one endpoint answers with the given text.</summary>
	public static string Root(string endpoint, string reply)
	{
		string root = Path.Combine(Host.PersistentDataPath, "server");
		Directory.CreateDirectory(Path.Combine(root, "replies"));
		File.WriteAllText(Path.Combine(root, "replies", endpoint + ".json"), reply);
		return root;
	}

	/// <summary>The stand-in's own replies and files, but the endpoints given here answer with the given text.</summary>
	public static string StockRoot(string endpoint, string reply)
	{
		string stock = Path.Combine(Host.ProjectRoot, "stubs", "GameServer"), root = Root(endpoint, reply);
		foreach (string file in Directory.GetFiles(Path.Combine(stock, "replies")))
			if (!File.Exists(Path.Combine(root, "replies", Path.GetFileName(file)))) File.Copy(file, Path.Combine(root, "replies", Path.GetFileName(file)));
		if (!Directory.Exists(Path.Combine(root, "files"))) Directory.CreateSymbolicLink(Path.Combine(root, "files"), Path.Combine(stock, "files"));
		return root;
	}

	/// <summary>As the screens' coroutines do: a frame, the timeout check, then CheckReply. False on timeout.</summary>
	public static bool Poll(Func<bool> checkReply, Func<bool> isTimeout)
	{
		for (int i = 0; i < 100000; i++) {
			Host.Frame();
			if (isTimeout()) return false;
			if (checkReply()) return true;
		}
		throw new TimeoutException();
	}
}

public class NetworkTests
{
	static AS_ClientEnterGame EnterGame()
	{
		AS_ClientEnterGame command = new AS_ClientEnterGame();
		command.Execute(AS_GlobalData.Instance.playerData.UID);
		Assert.True(Net.Poll(command.CheckReply, command.IsTimeout));
		return command;
	}

	static void LoadingSceneEntersTheGame()
	{
		AS_GlobalData.Instance.nextScene = AS_NextScene.TOWN;
		Application.LoadLevel("AS_LoadingScene");
	}

	// The loading scene enters the game as the title sends it there; the reply fills the player data.
	[Fact]
	public void EnterGameFillsThePlayerDataFromTheReply()
	{
		GameRun.Start();
		AS_GlobalData data = AS_GlobalData.Instance;
		data.playerData.UID = 4242;
		using (Net.Server()) {
			LoadingSceneEntersTheGame();
			for (int i = 0; i < 1200 && Host.LastRequestedScene == "AS_LoadingScene"; i++) Host.Frame();
		}
		Assert.True(data.loaded);
		Assert.Equal(4242, data.playerData.UID);
		Assert.Equal(10000, data.playerData.playerMoney);
		Assert.Equal(30, data.playerData.maxCost);
		Assert.Equal(AS_Define.MAX_PARTY, data.partyData.Count);
		Assert.True(data.CheckQuestClear(1003));
		Assert.NotEqual("AS_TitleScene", Host.LastRequestedScene);
	}

	[Fact]
	public void ARefusalShowsTheServersMessageAndKeepsNoPlayerData()
	{
		GameRun.Start();
		using (Net.Server(Net.Root("as_enter_game", "{\"result\":0,\"promptMsg\":\"Closed for upkeep\",\"player\":{\"playerMoney\":5}}"))) {
			LoadingSceneEntersTheGame();
			Host.Wait(1f);
		}
		Assert.Contains("MessageDialog/Text: Closed for upkeep", GameRun.Show());
		Assert.Equal("AS_LoadingScene", Host.LastRequestedScene);
		Assert.Equal(0, AS_GlobalData.Instance.playerData.playerMoney);
		Assert.False(AS_GlobalData.Instance.loaded);
	}

	// Text that is no JSON, and the server's own parse failure, both take the ParseError path.
	[Fact]
	public void AReplyThatDoesNotParseTakesTheParseErrorPath()
	{
		GameRun.Start();
		foreach (string reply in new[] { "<html>500 Internal Server Error</html>", "{\"result\":0,\"serverParseError\":1}" }) {
			AS_ClientEnterGame command;
			using (Net.Server(Net.Root("as_enter_game", reply))) command = EnterGame();
			Assert.True(command.ParseError(), reply);
			Assert.False(command.result);
			Assert.False(AS_GlobalData.Instance.loaded);
		}
	}

	// The server is not up yet: the reconnect dialog comes once the read timeout has passed, and
	// its retry enters the game once the server answers.
	[Fact]
	public void AServerThatDoesNotAnswerTimesOutToTheReconnectDialog()
	{
		GameRun.Start();
		AS_GlobalData data = AS_GlobalData.Instance;
		LoadingSceneEntersTheGame();
		Host.Wait(AS_Define.DEFAULT_READ_TIMEOUT - 0.5f);
		Assert.DoesNotContain("FailLayer", GameRun.Show());
		Host.Wait(1f);
		Assert.Contains("MessageConnect(Clone)/FailLayer/Text", GameRun.Show());
		Assert.False(data.loaded);

		using (Net.Server()) {
			Host.Find("Anchor (MiddleCenter)/MessageConnect(Clone)").SendMessage("TryAgainButtonClick");
			for (int i = 0; i < 1200 && Host.LastRequestedScene == "AS_LoadingScene"; i++) Host.Frame();
		}
		Assert.True(data.loaded);
		Assert.NotEqual("AS_LoadingScene", Host.LastRequestedScene);
		Assert.NotEqual("AS_TitleScene", Host.LastRequestedScene);
	}

	// A refused answer while entering the game (the friend list) offers the retry; its cancel goes
	// back to the title.
	[Fact]
	public void ARefusedFriendListOffersTheRetryAndCancelGoesToTheTitle()
	{
		GameRun.Start();
		using (Net.Server(Net.StockRoot("as_get_all_friend", "{\"result\":0}"))) {
			LoadingSceneEntersTheGame();
			Host.Wait(3f);
			Assert.Contains("MessageConnect(Clone)/FailLayer/Text", GameRun.Show());
			Host.Find("Anchor (MiddleCenter)/MessageConnect(Clone)").SendMessage("CancelButtonClick");
			Host.Wait(1f);
		}
		Assert.Equal("AS_TitleScene", Host.LastRequestedScene);
	}
}
