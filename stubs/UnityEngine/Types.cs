// Stand-in for the Unity engine (not the engine): value types, maths and the assets and built-in
// components that the scripts touch. Nothing is drawn and nothing sounds.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

		public Vector2 normalized
		{
			get
			{
				float m = magnitude;
				return m > 1e-5f ? new Vector2(x / m, y / m) : new Vector2(0, 0);
			}
		}

		public static implicit operator Vector3(Vector2 v)
		{
			return new Vector3(v.x, v.y, 0);
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ")";
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z = 0)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }

		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

		public Vector3 normalized
		{
			get
			{
				float m = magnitude;
				return m > 1e-5f ? this / m : zero;
			}
		}

		public void Normalize()
		{
			this = normalized;
		}

		public static float Dot(Vector3 a, Vector3 b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			return a + (b - a) * t;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator -(Vector3 a)
		{
			return new Vector3(-a.x, -a.y, -a.z);
		}

		public static Vector3 operator *(Vector3 a, float f)
		{
			return new Vector3(a.x * f, a.y * f, a.z * f);
		}

		public static Vector3 operator /(Vector3 a, float f)
		{
			return new Vector3(a.x / f, a.y / f, a.z / f);
		}

		public static bool operator ==(Vector3 a, Vector3 b)
		{
			// Equal within a distance of 1e-4, looser than Unity, which compares the squared
			// distance with 1e-10, that is a distance of 1e-5.
			return (a - b).magnitude < 1e-4f;
		}

		public static bool operator !=(Vector3 a, Vector3 b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Vector3 v && this == v;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
		}

		public override string ToString()
		{
			// Prints the floats in full, where Unity rounds each to a fixed number of decimals.
			return "(" + x + ", " + y + ", " + z + ")";
		}
	}

	/// <summary>
	/// Only translation: the stand-in's transforms neither turn nor scale their children.
	/// </summary>
	public struct Matrix4x4
	{
		private Vector3 m_Translation;

		public static Matrix4x4 Translate(Vector3 v)
		{
			return new Matrix4x4 { m_Translation = v };
		}

		public Vector3 MultiplyPoint3x4(Vector3 point)
		{
			return point + m_Translation;
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;
	}

	public enum TextAnchor
	{
		UpperCenter,
	}

	public static class Mathf
	{
		public const float Deg2Rad = (float)(Math.PI / 180);

		public static float Sqrt(float f)
		{
			return (float)Math.Sqrt(f);
		}

		public static float Min(float a, float b)
		{
			return Math.Min(a, b);
		}

		public static float Abs(float f)
		{
			return Math.Abs(f);
		}

		public static float Cos(float f)
		{
			return (float)Math.Cos(f);
		}

		public static float Clamp01(float f)
		{
			return Math.Max(0f, Math.Min(1f, f));
		}
	}

	public static class Random
	{
		private static readonly System.Random s_Random = new System.Random();

		/// <summary>
		/// An int from min up to max, max excluded.
		/// </summary>
		public static int Range(int min, int max)
		{
			return max <= min ? min : s_Random.Next(min, max);
		}

		public static float Range(float min, float max)
		{
			// NextDouble stays below 1, so max is never returned, unlike Unity, whose float Range
			// may return max.
			return min + (float)s_Random.NextDouble() * (max - min);
		}
	}

	public static class Time
	{
		private static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();

		public static float time { get { return Engine.s_Time; } }
		public static float deltaTime { get { return Engine.s_DeltaTime; } }
		public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Error.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.Error.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + message);
		}
	}

	public enum RuntimePlatform
	{
		WindowsEditor,
		WindowsPlayer,
		LinuxPlayer,
		IPhonePlayer,
		Android,
		WP8Player,
		WebGLPlayer,
	}

	public static class Application
	{
		/// <summary>
		/// Always LinuxPlayer here; Unity reports the platform actually running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

		public static void Quit()
		{
			Engine.QuitRequested = true;
		}

		public static void OpenURL(string url)
		{
			// Only logs the address, where Unity opens it in the browser.
			Debug.Log("OpenURL: " + url);
		}

		public static void LoadLevel(string name)
		{
			Engine.LoadLevel(name);
		}
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "PC"; } }
	}

	/// <summary>
	/// A portrait screen unless the example sets another size.
	/// </summary>
	public static class Screen
	{
		public static int width = 720;
		public static int height = 1280;
	}

	public class TextAsset : Object
	{
		public byte[] bytes { get; private set; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

		public TextAsset(byte[] bytes)
		{
			this.bytes = bytes;
		}
	}

	public class Texture2D : Object
	{
	}

	public class AudioClip : Object
	{
	}

	/// <summary>
	/// Nothing sounds: Play and Stop only keep isPlaying.
	/// </summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float pitch = 1f;
		public float volume = 1f;
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void PlayDelayed(float delay)
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	public class BoxCollider : Behaviour
	{
	}

	public class ParticleSystem : Component
	{
		public float startSize = 1f;

		/// <summary>
		/// Empty: nothing is emitted, unlike Unity's ParticleSystem.Play.
		/// </summary>
		public void Play()
		{
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text = string.Empty;
	}
}
