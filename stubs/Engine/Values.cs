// Stand-in for the engine's API (time, math, values, logging, application, small components), written for this project.
using System;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;
	}

	public static class Mathf
	{
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Abs(int value) { return Math.Abs(value); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }
		public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
		public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
	}

	public static class Random
	{
		static readonly System.Random r = new System.Random();
		public static int Range(int min, int max) { return min < max ? r.Next(min, max) : min; }
		/// <summary>
		/// max is never returned because NextDouble stays below one, while Unity's float Range can
		/// return max.
		/// </summary>
		public static float Range(float min, float max) { return min + (float)r.NextDouble() * (max - min); }
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a) { return a * d; }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
		public static float Distance(Vector3 a, Vector3 b) { var d = a - b; return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z); }
	}

	public struct Rect
	{
		float w, h;
		/// <summary>
		/// x and y are dropped and only the size is kept, unlike Unity's Rect, which keeps its
		/// position.
		/// </summary>
		public Rect(float x, float y, float width, float height) { w = width; h = height; }
		public Vector2 size { get { return new Vector2(w, h); } }
	}

	public struct Bounds
	{
		public Vector3 center;
		/// <summary>
		/// The size argument is ignored, unlike Unity's Bounds, which stores its extents.
		/// </summary>
		public Bounds(Vector3 center, Vector3 size) { this.center = center; }
	}

	public static class Debug
	{
		public static void Log(object message) { Write(message, "", LogType.Log); }
		public static void LogError(object message) { Write(message, Environment.StackTrace, LogType.Error); }
		internal static void Write(object message, string stackTrace, LogType type)
		{
			var s = message == null ? "Null" : message.ToString();
			Console.Error.WriteLine(s);
			var h = Application.log;
			if (h != null) h(s, stackTrace, type);
		}
	}

	public static class Application
	{
		internal static Action<string, string, LogType> log;
		public static bool isEditor;
		public static RuntimePlatform platform = RuntimePlatform.Android;
		public static int targetFrameRate = -1;
		public static string persistentDataPath { get { return Engine.path; } }
		public static event Action<string, string, LogType> logMessageReceived { add { log += value; } remove { log -= value; } }
	}

	public static class QualitySettings { public static int antiAliasing; }
	/// <summary>
	/// Always the same fixed string, unlike Unity, which reports the actual device model.
	/// </summary>
	public static class SystemInfo { public static string deviceModel { get { return "Stand-in device"; } } }
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum RuntimePlatform { Android, IPhonePlayer, tvOS }
	public enum KeyCode { Escape = 27 }
	public sealed class HideInInspector : Attribute { }

	public static class Input
	{
		internal static bool back;
		/// <summary>
		/// The key is ignored and any key reads as pressed when the back flag is set, unlike Unity,
		/// which checks the given key.
		/// </summary>
		public static bool GetKeyDown(KeyCode key) { return back; }
	}

	public class Collider2D : Behaviour { }
	public class Rigidbody : Component { public Vector3 velocity; }
	public class Camera : Behaviour { }
	public class Flare : Object { }
	public class Texture : Object { }
	public class Texture2D : Texture { }
	public class Material : Object
	{
		internal Renderer owner;
		public Texture mainTexture;
	}
	public class Renderer : Component
	{
		Material m;
		public Material material
		{
			get
			{
				if (m == null || (object)m.owner != this) m = new Material { owner = this, mainTexture = m == null ? null : m.mainTexture };
				return m;
			}
			set { m = value; }
		}
	}
	public class AudioSource : Behaviour { public Audio.AudioMixerGroup outputAudioMixerGroup; }
}
