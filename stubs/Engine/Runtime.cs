// Stand-in for the Unity engine (UnityEngine): application, time, settings, resources, input and the
// plain components the game calls. Unity cannot be had here; there is no renderer, so what only
// draws holds its values and does nothing else.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum RuntimePlatform { Android, IPhonePlayer, WindowsPlayer, LinuxPlayer }
	public enum SystemLanguage { German, English, Spanish, Portuguese, Russian, Polish, Japanese, French, Unknown }
	public enum DeviceType { Unknown, Handheld, Console, Desktop }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum KeyCode { None, Escape }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public static class Application
	{
		public static string loadedLevelName { get; internal set; } = string.Empty;
		public static int loadedLevel { get; internal set; } = -1;
		public static RuntimePlatform platform = RuntimePlatform.Android;
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static void LoadLevel(int index) { Engine.LoadScene(index); }
		public static void LoadLevel(string name) { Engine.LoadScene(name); }
		/// <summary>
		/// The level loads at once and the returned operation is already done, while Unity loads
		/// over later frames.
		/// </summary>
		public static AsyncOperation LoadLevelAsync(int index) { Engine.LoadScene(index); return new AsyncOperation(); }
		public static AsyncOperation LoadLevelAsync(string name) { Engine.LoadScene(name); return new AsyncOperation(); }
		/// <summary>
		/// Only logs the link, where Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
		public static void Quit() { Engine.quit = true; }
	}

	public class AsyncOperation : YieldInstruction { }

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	public static class Caching { public static bool ready { get { return true; } } }

	public static class PlayerPrefs
	{
		/// <summary>
		/// Values live in memory for this process only, while Unity keeps them on disk between
		/// runs.
		/// </summary>
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public static string GetString(string key, string defaultValue = "") { return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static void SetString(string key, string value) { values[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) { return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static float GetFloat(string key, float defaultValue = 0f) { return values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
		public static void SetFloat(string key, float value) { values[key] = value; }
		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void DeleteKey(string key) { values.Remove(key); }
		public static void DeleteAll() { values.Clear(); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Out.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine(message); }
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
		// The host's assets: a prefab under its path.
		public static void Register(string path, Object asset) { registered[path] = asset; }
		public static GameObject Prefab(string name) { return new GameObject(name, true); }
		// The host shapes a blank prefab as the project's assets are (a tag), by its path.
		public static Action<string, GameObject> blank;
		// An asset that nobody registered is a blank prefab named after the path's last part.
		public static Object Load(string path)
		{
			// Unity's Load gives null for a missing asset, but this stub never does.
			if (registered.TryGetValue(path, out Object asset)) return asset;
			GameObject prefab = Prefab(path.Substring(path.LastIndexOf('/') + 1));
			blank?.Invoke(path, prefab);
			return registered[path] = prefab;
		}
		public static Object[] LoadAll(string path)
		{
			return registered.Where(p => p.Key.StartsWith(path + "/")).Select(p => p.Value).ToArray();
		}
		public static void UnloadUnusedAssets() { }
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();
		/// <summary>
		/// Can never return max, while Unity's float Range includes it.
		/// </summary>
		public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
		public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
	}

	public static class Mathf
	{
		public const float Infinity = float.PositiveInfinity;
		public static float Ceil(float f) { return (float)Math.Ceiling(f); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static float Round(float f) { return (float)Math.Round(f, MidpointRounding.ToEven); }
		public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
		public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
		public static float Log(float f) { return (float)Math.Log(f); }
		public static float Max(float a, float b) { return Math.Max(a, b); }
		public static int Max(int a, int b) { return Math.Max(a, b); }
		public static int Min(int a, int b) { return Math.Min(a, b); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
	}

	public struct Touch { public TouchPhase phase; public Vector2 position; }

	public static class Input
	{
		internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		// The host presses a key for the next frame; it is down for that frame.
		public static void Press(KeyCode key) { down.Add(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		/// <summary>
		/// Always zero, so touch input never arrives, unlike Unity on a touch device.
		/// </summary>
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { return new Touch(); }
	}

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 800;
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier = "stand-in-device-0001";
	}

	public class WWW
	{
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? string.Empty).Replace("%20", "+"); }
	}

	public class WWWForm
	{
		public readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddField(string fieldName, int value) { AddField(fieldName, value.ToString()); }
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center, size;
	}

	public struct RaycastHit { public Vector3 point; public Collider collider; }

	public class Camera : Behaviour
	{
		static Camera _main;
		public static Camera main
		{
			get
			{
				GameObject go = GameObject.FindWithTag("MainCamera");
				// With no object tagged MainCamera, Unity gives null, but this stub makes and
				// keeps its own camera.
				return go != null ? go.GetComponent<Camera>() : (_main == null ? _main = new GameObject("Main Camera").AddComponent<Camera>() : _main);
			}
		}
		public Rect rect = new Rect(0, 0, 1, 1);
		public float orthographicSize = 1f;
		/// <summary>
		/// Ignores the camera's position and rect, which Unity's conversions use.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 p) { return new Vector3((p.x / orthographicSize + 1f) * Screen.width / 2f, (p.y / orthographicSize + 1f) * Screen.height / 2f, p.z); }
		public Vector3 WorldToViewportPoint(Vector3 p) { return new Vector3((p.x / orthographicSize + 1f) / 2f, (p.y / orthographicSize + 1f) / 2f, p.z); }
		public Vector3 ViewportToWorldPoint(Vector3 p) { return new Vector3((p.x * 2f - 1f) * orthographicSize, (p.y * 2f - 1f) * orthographicSize, p.z); }
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		/// <summary>
		/// No sound plays in this stub.
		/// </summary>
		public void Play() { }
		public void PlayOneShot(AudioClip clip) { }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices;
		public Vector2[] uv;
		public int[] triangles;
		public Vector3[] normals;
		public void Clear() { vertices = null; uv = null; triangles = null; normals = null; }
	}

	public class MeshFilter : Component { public Mesh mesh = new Mesh(); }
}
