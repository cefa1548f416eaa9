/// <summary>
/// Called by AS_DataFileLoader when an event-data file has been downloaded, or has failed to.
/// </summary>
public delegate void EventDataLoaderCallback(string fileName, bool isSuccess);
