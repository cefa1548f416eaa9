/// <summary>
/// Called when a character's lock is switched on its status screen.
/// </summary>
public delegate void AS_LockCharCallback(int UID);
