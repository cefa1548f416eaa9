/// <summary>
/// Steps of the quest tutorial (AS_TutorialClass.Quest).
/// </summary>
public class TutorialID
{
	public const int PartyUI = 4;
}
