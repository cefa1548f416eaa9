/*
 * Static logger that sends messages to the Unity console and, when writeFile is set, appends them
 * to a file in persistent data. In the editor, Log and Warning always print. On devices they print
 * only when logLevel is at or below their own level. Error always prints.
 */
using UnityEngine;
using System.IO;
using System;

public class AS_Log {
    static string logFilePath = Application.persistentDataPath + "/AS_Log.log";

    public static AS_LogLevel logLevel = AS_LogLevel.WARNING;

    private static StreamWriter sw = null;

    public static bool writeFile = false;

    public static void Log(string msg) {
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
            Debug.Log(msg);
            WriteLogFile(msg);
        }
        else {
            if (logLevel <= AS_LogLevel.DEBUG) {
                Debug.Log(msg);
                WriteLogFile(msg);
            }
        }
    }

    public static void Warning(string msg) {
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
            Debug.LogWarning(msg);
            WriteLogFile(msg);
        }
        else {
            if (logLevel <= AS_LogLevel.WARNING) {
                Debug.LogWarning(msg);
                WriteLogFile(msg);
            }
        }
    }

    public static void Error(string msg) {
        Debug.LogError(msg);
        WriteLogFile(msg);
    }

    /// <summary>
    /// The writer is opened on first use and kept for the rest of the run. Flushing after each line
    /// puts it on disk at once.
    /// </summary>
    public static void WriteLogFile(string line) {
        if (!writeFile) return;
		if (sw == null) sw = File.AppendText(logFilePath);
        try {
            sw.WriteLine(line);
            sw.Flush();
        }
        catch (Exception e) {
            Debug.LogError("WriteLogFile Exception:" + e.ToString());
        }
    }
}
