/*
 * Wraps AS_ClientImageLoader in a coroutine. It downloads one event image to local storage and
 * calls the callback with the file name only when the download succeeds.
 */
using UnityEngine;
using System.Collections;
using Boomlagoon.JSON;
public class AS_ImageLoader
{
    AS_ImageLoaderCallback Callback;
    /// <summary>
    /// A single loader is reused, so each call to Load replaces the previous request.
    /// </summary>
    AS_ClientImageLoader command = new AS_ClientImageLoader();

    public IEnumerator Load(string fileName, AS_ImageLoaderCallback _callback)
    {
        Callback = _callback;
        command.Execute(fileName);

        do
        {
            yield return null;
            if (command.IsTimeout())
            {
                // A timeout, a parse error or a failed result ends the coroutine without calling
                // the callback.
                yield break;
            }
        } while (!command.CheckReply());

        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            yield break;
        }

        if (command.result)
        {
            AS_Log.Log("SendClientLoadImageFromServer Success");
        }
        else
        {
            AS_Log.Error("SendClientLoadImageFromServer Fail");
            yield break;
        }
        if (Callback != null)
        {
            Callback(fileName);
        }
    }
}
