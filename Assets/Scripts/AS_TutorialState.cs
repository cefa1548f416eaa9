/// <summary>
/// Values of AS_GlobalData.tutorialState; 1 is the first tutorial battle, where the menu is closed.
/// </summary>
public class AS_TutorialState
{
	public const int PLAYING = 1;
}
