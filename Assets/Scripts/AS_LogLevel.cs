/// <summary>
/// Ordered: AS_Log prints a message when logLevel is at or below the message's level. The server
/// sends the level as a number.
/// </summary>
public enum AS_LogLevel
{
	DEBUG = 0,
	WARNING = 1,
}
