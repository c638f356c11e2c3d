/*
 * Sends every logging call, including warnings, errors and formatted messages, to Unity's plain
 * Debug.Log, so every severity shows up as an ordinary info message.
 */
using UnityEngine;

public class DebugLog
{
    public static void Log(string str)
    {
        Debug.Log(str);
    }

    public static void WriteLine(string str)
    {
        Log(str);
    }

    public static void LogWarning(string str)
    {
        Log(str);
    }

    public static void LogError(string str)
    {
        Log(str);
    }

    public static void LogFormat(string format, params object[] args)
    {
        Log(string.Format(format, args));
    }
}
