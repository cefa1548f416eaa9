/// <summary>
/// Values the server or the client use for missing data.
/// </summary>
public class ERROR_CODE
{
	// AgeConfirm when no age has been chosen yet, so the shop asks for it.
	public const int NOT_FEOUND_AGE = 0;
}
