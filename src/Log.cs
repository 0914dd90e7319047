using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The game's log. Every line goes to UnityEngine.Debug and, unless the caller says otherwise
/// (toFile), to this session's log file under GetLogPath(), followed by the stack trace when
/// stackPrint is set. Files are named by their start time
/// (yyyy_MM_dd_HH_mm_ss.txt), so the newest, still open one sorts last; WServerThread.DoSendLogs
/// relies on that.
/// </summary>
public static class Log
{
    public enum Subsystems
    {
        General,
        Interface,
        SocialStats,
        Effects,
        Items,
        Logic,
        Tutorial,
        Events,
        Battle
    }

    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
        Fatal
    }

    private static readonly object fileLock = new object();
    private static StreamWriter file;
    private static bool fileOpening;
    private static readonly Dictionary<string, DateTime> throttled = new Dictionary<string, DateTime>();

    public static string GetLogPath()
    {
        return Useful.GetSavePath() + "Logs/";
    }

    public static void Print(object msg)
    {
        Write(LogLevel.Info, Subsystems.General, msg, false, true);
    }

    public static void PrintWarning(object msg)
    {
        Write(LogLevel.Warning, Subsystems.General, msg, false, true);
    }

    public static void PrintError(object msg)
    {
        Write(LogLevel.Error, Subsystems.General, msg, false, true);
    }

    public static void Warn(object msg)
    {
        Write(LogLevel.Warning, Subsystems.General, msg, false, true);
    }

    public static void Debug(object msg, bool stackPrint = true, bool toFile = true)
    {
        Write(LogLevel.Debug, Subsystems.General, msg, stackPrint, toFile);
    }

    public static void Debug(Subsystems subsystem, object msg, bool stackPrint = true, bool toFile = true)
    {
        Write(LogLevel.Debug, subsystem, msg, stackPrint, toFile);
    }

    public static void Info(object msg, bool stackPrint = true, bool toFile = true)
    {
        Write(LogLevel.Info, Subsystems.General, msg, stackPrint, toFile);
    }

    public static void Info(Subsystems subsystem, object msg, bool stackPrint = true, bool toFile = true)
    {
        Write(LogLevel.Info, subsystem, msg, stackPrint, toFile);
    }

    public static void Error(object msg, bool stackPrint = true, bool toFile = true)
    {
        Write(LogLevel.Error, Subsystems.General, msg, stackPrint, toFile);
    }

    public static void Error(Subsystems subsystem, object msg, bool stackPrint = true, bool toFile = true)
    {
        Write(LogLevel.Error, subsystem, msg, stackPrint, toFile);
    }

    public static void Fatal(object msg, bool stackPrint = true, bool toFile = true)
    {
        Write(LogLevel.Fatal, Subsystems.General, msg, stackPrint, toFile);
    }

    public static void Fatal(Subsystems subsystem, object msg, bool stackPrint = true, bool toFile = true)
    {
        Write(LogLevel.Fatal, subsystem, msg, stackPrint, toFile);
    }

    /// <summary>
    /// Logs msg at most once per interval seconds for the same key; calls in between are dropped.
    /// </summary>
    public static void LogThrottled(string key, LogLevel level, Subsystems subsystem, float interval, object msg)
    {
        var now = DateTime.UtcNow;
        lock (throttled)
        {
            DateTime last;
            if (throttled.TryGetValue(key, out last) && (now - last).TotalSeconds < interval)
                return;
            throttled[key] = now;
        }
        Write(level, subsystem, msg, false, true);
    }

    private static void Write(LogLevel level, Subsystems subsystem, object msg, bool stackPrint, bool toFile)
    {
        string text = "[" + level + "][" + subsystem + "] " + (msg == null ? "null" : msg.ToString());

        switch (level)
        {
            case LogLevel.Warning:
                UnityEngine.Debug.LogWarning(text);
                break;
            case LogLevel.Error:
            case LogLevel.Fatal:
                UnityEngine.Debug.LogError(text);
                break;
            default:
                UnityEngine.Debug.Log(text);
                break;
        }

        // The engine keeps its own stack trace of Debug messages; the file gets one on request.
        if (toFile)
            WriteToFile(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text + (stackPrint ? "\n" + Environment.StackTrace : string.Empty));
    }

    private static void WriteToFile(string line)
    {
        lock (fileLock)
        {
            // Opening the file asks for the save path, which may log; those lines are not written.
            if (fileOpening)
                return;
            try
            {
                if (file == null)
                {
                    fileOpening = true;
                    string dir = GetLogPath();
                    Directory.CreateDirectory(dir);
                    file = new StreamWriter(dir + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".txt", true);
                    file.AutoFlush = true;
                }
                file.WriteLine(line);
            }
            catch (IOException)
            {
            }
            finally
            {
                fileOpening = false;
            }
        }
    }
}
