/// <summary>
/// Build language. Names from several versions of the code share a value by meaning.
/// </summary>
public enum AS_Localization
{
	TraditionalChinese = 0,
	TW = TraditionalChinese,
	Taiwan = TraditionalChinese,

	JAPANESE = 1,
	JAPAN = JAPANESE,
	Japan = JAPANESE,
	JP = JAPANESE,
	kJp = JAPANESE,

	ENG = 2,
}
