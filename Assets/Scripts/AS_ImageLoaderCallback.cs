/// <summary>
/// Called by AS_ImageLoader once the file is downloaded.
/// </summary>
public delegate void AS_ImageLoaderCallback(string fileName);
