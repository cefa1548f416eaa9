/// <summary>
/// Timing shared by the stage scenes.
/// </summary>
public class AS_StageBaseClass
{
	public static float SHOW_ADD_EFFECT_TIME = 0.2f;
}
