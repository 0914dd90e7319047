// Stand-in for the Unity engine: Application, Debug, PlayerPrefs, Screen, SystemInfo, Profiler, Handheld, Social.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5, WindowsEditor = 7,
		IPhonePlayer = 8, XBOX360 = 10, PS3 = 9, Android = 11, NaCl = 12, LinuxPlayer = 13, FlashPlayer = 15, LinuxEditor = 16,
		WebGLPlayer = 17, MetroPlayerX86 = 18, WSAPlayerX86 = 18, MetroPlayerX64 = 19, WSAPlayerX64 = 19, MetroPlayerARM = 20, WSAPlayerARM = 20,
		WP8Player = 21, BB10Player = 22, BlackBerryPlayer = 22, TizenPlayer = 23, PSP2 = 24, PS4 = 25, PSM = 26, XboxOne = 27
	}
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		static LogCallback s_log, s_logThreaded;
		internal static string s_loadedLevelName = "";
		internal static int s_loadedLevel = -1;

		/// <summary>
		/// These are fixed answers here: always a Windows player, never the editor, always playing,
		/// version 1.0; Unity reports the running build.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; } = -1;
		public static string version { get { return "1.0"; } }
		/// <summary>
		/// Both paths sit under the system temp directory and are created on every read; Unity uses
		/// the platform's per-application data folders.
		/// </summary>
		public static string persistentDataPath { get { return Dir("persistent"); } }
		public static string temporaryCachePath { get { return Dir("cache"); } }
		static string Dir(string sub) { var p = Path.Combine(Path.GetTempPath(), "unity-standin", sub); Directory.CreateDirectory(p); return p; }

		public static string loadedLevelName { get { return s_loadedLevelName; } }
		public static int loadedLevel { get { return s_loadedLevel; } }
		public static int levelCount { get { return StandInLoop.s_sceneOrder.Count; } }
		public static bool isLoadingLevel { get { return StandInLoop.Loading; } }
		public static void LoadLevel(string name) { StandInLoop.QueueLoad(name, false); }
		public static void LoadLevel(int index) { LoadLevel(StandInLoop.s_sceneOrder[index]); }
		public static void LoadLevelAdditive(string name) { StandInLoop.QueueLoad(name, true); }
		public static AsyncOperation LoadLevelAsync(string name) { return StandInLoop.QueueLoad(name, false); }
		public static AsyncOperation LoadLevelAsync(int index) { return LoadLevelAsync(StandInLoop.s_sceneOrder[index]); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return StandInLoop.QueueLoad(name, true); }
		public static void Quit() { StandInLoop.s_quit = true; }
		/// <summary>
		/// Only logs the URL; Unity opens it in the system browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		public static void RegisterLogCallback(LogCallback handler) { s_log = handler; }
		public static void RegisterLogCallbackThreaded(LogCallback handler) { s_logThreaded = handler; }
		internal static bool HasLogCallback { get { return s_log != null || s_logThreaded != null; } }
		[ThreadStatic] static bool s_inLog;
		internal static void Log(string condition, string stack, LogType type)
		{
			if (s_inLog) return;
			s_inLog = true;
			try { var h = s_log; if (h != null) h(condition, stack, type); var t = s_logThreaded; if (t != null) t(condition, stack, type); }
			catch (Exception e) { Console.WriteLine("Exception in log callback: " + e); }
			finally { s_inLog = false; }
		}
	}


	public static class Debug
	{
		static void Write(LogType type, string msg, string stack)
		{
			Console.WriteLine(type == LogType.Log ? msg : type + ": " + msg);
			Application.Log(msg, stack, type);
		}
		static string Stack() { return Application.HasLogCallback ? new System.Diagnostics.StackTrace(2, true).ToString() : ""; }
		public static void Log(object message) { Write(LogType.Log, message == null ? "Null" : message.ToString(), Stack()); }
		/// <summary>
		/// The context object is dropped here; in Unity it links the console entry to that object.
		/// </summary>
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message == null ? "Null" : message.ToString(), Stack()); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Write(LogType.Error, message == null ? "Null" : message.ToString(), Stack()); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? ""); if (exception.StackTrace != null) Console.WriteLine(exception.StackTrace); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", Stack()); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message == null ? "Assertion failed" : message.ToString(), Stack()); }
		/// <summary>
		/// DrawLine, DrawRay and Break do nothing here; in Unity they draw in the Scene view or
		/// pause the editor.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void Break() { }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
		static Dictionary<string, string> Values
		{
			get
			{
				if (s_values != null) return s_values;
				s_values = new Dictionary<string, string>();
				if (File.Exists(FilePath))
					foreach (var line in File.ReadAllLines(FilePath))
					{
						int i = line.IndexOf('\t');
						if (i > 0) s_values[Unescape(line.Substring(0, i))] = Unescape(line.Substring(i + 1));
					}
				return s_values;
			}
		}
		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 >= s.Length) { sb.Append(s[i]); continue; }
				char c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}
		/// <summary>
		/// Every write rewrites the whole file at once; Unity keeps changes in memory until Save is
		/// called or the application quits.
		/// </summary>
		static void Put(string key, string v) { Values[key] = v; Save(); }
		public static void SetString(string key, string value) { Put(key, "s" + value); }
		public static void SetInt(string key, int value) { Put(key, "i" + value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Put(key, "f" + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
		static string Get(string key, char kind) { string v; return Values.TryGetValue(key, out v) && v.Length > 0 && v[0] == kind ? v.Substring(1) : null; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, 's') ?? defaultValue; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { var v = Get(key, 'i'); return v == null ? defaultValue : int.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { var v = Get(key, 'f'); return v == null ? defaultValue : float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save()
		{
			var sb = new StringBuilder();
			foreach (var kv in Values) sb.Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value)).Append('\n');
			File.WriteAllText(FilePath, sb.ToString());
		}
	}


	public static class Screen
	{
		/// <summary>
		/// Fixed at 1024 by 768 here, whatever the window; Unity gives the real screen size.
		/// </summary>
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "PC"; } }
		public static string deviceUniqueIdentifier { get { return "standin-" + Environment.MachineName; } }
	}

	public static class Profiler
	{
		public static bool enabled { get; set; }
		/// <summary>
		/// Heap size and used size are both the managed GC total here, so they are always equal; in
		/// Unity the heap is at least as large as the used part.
		/// </summary>
		public static uint GetMonoHeapSize() { return (uint)GC.GetTotalMemory(false); }
		public static uint GetMonoUsedSize() { return (uint)GC.GetTotalMemory(false); }
	}

	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
	public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }
	public static class Handheld
	{
		/// <summary>
		/// Never plays a movie and always returns false here; Unity plays it full screen on
		/// handheld devices.
		/// </summary>
		public static bool PlayFullScreenMovie(string path) { return false; }
		public static bool PlayFullScreenMovie(string path, Color bgColor) { return false; }
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode) { return false; }
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode) { return false; }
	}

	public static class Social
	{
		static readonly SocialPlatforms.LocalUser s_user = new SocialPlatforms.LocalUser();
		public static SocialPlatforms.ILocalUser localUser { get { return s_user; } }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile { string userName { get; } string id { get; } }
	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}
	// Not signed in: authentication always answers false.
	internal sealed class LocalUser : ILocalUser
	{
		public string userName { get { return ""; } }
		public string id { get { return ""; } }
		public bool authenticated { get { return false; } }
		public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
	}
}

namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static bool raiseExceptions = false;
		static void Fail(string msg, string user)
		{
			var m = "Assertion failed. " + msg + (user != null ? "\n" + user : "");
			if (raiseExceptions) throw new AssertionException(m, user);
			Debug.LogError(m);
		}
		public static void IsTrue(bool c) { IsTrue(c, null); }
		public static void IsTrue(bool c, string message) { if (!c) Fail("Value was False", message); }
		public static void IsFalse(bool c) { IsFalse(c, null); }
		public static void IsFalse(bool c, string message) { if (c) Fail("Value was True", message); }
		public static void IsNull<T>(T value) where T : class { IsNull(value, null); }
		public static void IsNull<T>(T value, string message) where T : class { if (!(value is Object ? (Object)(object)value == null : value == null)) Fail("Value was not Null", message); }
		public static void IsNotNull<T>(T value) where T : class { IsNotNull(value, null); }
		public static void IsNotNull<T>(T value, string message) where T : class { if (value is Object ? (Object)(object)value == null : value == null) Fail("Value was Null", message); }
		public static void AreEqual<T>(T expected, T actual) { AreEqual(expected, actual, null); }
		public static void AreEqual<T>(T expected, T actual, string message) { if (!EqualityComparer<T>.Default.Equals(actual, expected)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message); }
		public static void AreNotEqual<T>(T expected, T actual) { AreNotEqual(expected, actual, null); }
		public static void AreNotEqual<T>(T expected, T actual, string message) { if (EqualityComparer<T>.Default.Equals(actual, expected)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message); }
	}
	public class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage) : base(message) { }
	}
}
