/*
 * Steps the logo scene through timed waits, checking which logo shows at 0.2 and 1.8 seconds, and
 * that the title is requested between 1.8 and 3.3 seconds.
 */
using UnityEngine;
using Xunit;

public class LogoTests
{
	[Fact]
	public void LogoSceneShowsItsLogosThenAsksForTheTitle()
	{
		GameRun.Start();
		Host.Wait(0.2f);
		Assert.Contains("Logo/LogoVelroVia", GameRun.Show());
		Host.Wait(1.6f);
		string shown = GameRun.Show();
		Assert.Contains("Logo/Logo:", shown);
		Assert.Contains("Logo/LogoEvtanix", shown);
		Assert.DoesNotContain("Logo/LogoVelroVia", shown);
		Assert.NotEqual("AS_TitleScene", Host.LastRequestedScene);
		Host.Wait(1.5f);
		Assert.Equal("AS_TitleScene", Host.LastRequestedScene);
	}
}
