// Stands in for the Unity engine: Application (Android, scene loads at the end of the frame), Screen (480 x 800),
// Time (fixed 1/30 s frames), Random (seedable), Debug, SystemInfo, and plain Social and AndroidJavaObject.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, WindowsWebPlayer = 5, WindowsEditor = 7,
		IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, MetroPlayerX86 = 18, WP8Player = 20, BlackBerryPlayer = 22
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
	}

	public static class Application
	{
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static int targetFrameRate { get; set; }
		public static string loadedLevelName { get { return EngineHost.SceneName; } }

		public static void OpenURL(string url) { EngineHost.Print("url " + url); }

		// The scene changes at the end of the frame.
		public static void LoadLevel(string name) { EngineHost.pendingLevel = name; }
		public static AsyncOperation LoadLevelAsync(string name) { LoadLevel(name); return new AsyncOperation(); }

		// OnApplicationQuit runs on every object, PlayerPrefs are written, and the host is told to stop.
		public static void Quit() { EngineHost.Quit(); }
	}

	public static class Screen
	{
		public static int width { get { return 480; } }
		public static int height { get { return 800; } }
		public static int sleepTimeout { get; set; }
	}

	public static class Time
	{
		static float scale = 1f;
		public static float time { get { return (float)EngineHost.now; } }
		public static float fixedTime { get { return (float)EngineHost.now; } }
		public static float deltaTime { get { return (float)EngineHost.frameTime; } }
		public static float smoothDeltaTime { get { return (float)EngineHost.frameTime; } }
		public static int frameCount { get; internal set; }
		public static float timeScale { get { return scale; } set { scale = Math.Max(0f, value); } }
	}

	public static class Random
	{
		static int currentSeed = Environment.TickCount;
		static System.Random rng = new System.Random(currentSeed);

		public static int seed { get { return currentSeed; } set { currentSeed = value; rng = new System.Random(value); } }
		public static float value { get { return (float)rng.NextDouble(); } }

		// Max exclusive for ints (min when they are equal; (max, min] when reversed), inclusive for floats, as in Unity.
		public static int Range(int min, int max) { return min == max ? min : min < max ? rng.Next(min, max) : rng.Next(max + 1, min + 1); }
		public static float Range(float min, float max) { return min + (max - min) * (float)(rng.Next(0, (1 << 24) + 1) / (double)(1 << 24)); }
	}

	public static class Debug
	{
		public static void Log(object message) { EngineHost.Print("log " + (message ?? "Null")); }
		public static void LogWarning(object message) { Log(message); }
		public static void LogError(object message) { Log(message); }
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get { return "Android OS 4.4.2 / API-19"; } }
	}

	// Game Center is only reached on iPhone: a player who never signs in.
	public static class Social
	{
		static readonly LocalUser user = new LocalUser();
		public static ILocalUser localUser { get { return user; } }
		public static void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
		public static void ShowAchievementsUI() { }
		public static void ShowLeaderboardUI() { }

		class LocalUser : ILocalUser
		{
			public bool authenticated { get { return false; } }
			public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
		}
	}

	// Java calls are not made here: every call answers the type's default.
	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) { return default(T); }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}
}
