using System;
using UnityEngine;
using Xunit;

public class JourneyTests
{
	static void Run(params string[] lines)
	{
		foreach (string line in lines) Program.Run(line);
	}

	// A new player, driven with the Player's commands: title, tutorial download, name and first
	// character, the drama, the loading scene's log-in, and the home screen's top bar.
	[Fact]
	public void NewPlayerReachesHomeWithTheNameAndCharacterChosen()
	{
		GameRun.Start();
		using (IDisposable server = Program.StartServer()) {
			Run("wait 4", "send TitleMainClass StarButtonClick", "wait 10");
			Assert.Equal("AS_NewGameScene", Application.loadedLevelName);
			Run("send NewGameMain NameKeyboardClick", "type Hero", "wait 1", "send NewGameMain NameOKButtonClick", "wait 2",
				"send NewGameMain Char0ButtonClick", "wait 2");
			Assert.Contains("CharConfirm/Name: Swordmaster", GameRun.Show());
			Run("send NewGameMain OKButtonClick", "wait 3");
			for (int page = 0; page < 3; page++)
				Run("send DramaMain StoryButtonDown", "send DramaMain StoryButtonUp", "wait 4");
			Assert.Equal("AS_HomeScene", Application.loadedLevelName);
			Assert.Contains("TopBar/TextName: Hero", GameRun.Show());
			Assert.Contains(AS_GlobalData.Instance.charData, c => c.ID == 3);
			Assert.Empty(Host.Errors);
		}
	}
}
