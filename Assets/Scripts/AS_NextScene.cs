/// <summary>
/// Where the loading scene goes next. Names from several versions of the code share a value by
/// meaning, so the loading scene acts on every name a screen sets before loading it.
/// </summary>
public enum AS_NextScene
{
	NONE = 0,
	CONNECTING = 1,

	// Log in (or log in again) and go to the home scene.
	ENTERGAME = 2,
	TOWN = ENTERGAME,
	MainScene = ENTERGAME,
	NEXT_INGAME = ENTERGAME,
	AS_NOWSTOCKROOM = ENTERGAME,

	// Back to the home scene, which then opens the last quest.
	HOME = 3,
	NEXT_HOME = HOME,
	GACHA = HOME,
	LAST_QUEST = HOME,

	BATTLE = 4,
	AS_BATTLE_SCENE = BATTLE,
	AS_BATTLE = BATTLE,

	// The tutorial download, then the new-game scene.
	AS_TUTORIAL = 5,
	NEW_GAME = AS_TUTORIAL,
}
