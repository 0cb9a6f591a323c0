// Stand-in for the rest of the Unity engine that the game calls: audio, renderers, canvases,
// render textures and PNG encoding, Application, Debug, PlayerPrefs and the attributes. A
// renderer here only keeps the state (sprite, colour, text) that it would show.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool isPlaying { get; private set; }
		/// <summary>
		/// Play only sets isPlaying and Stop clears it; no sound plays. In Unity isPlaying also
		/// turns false when a clip that does not loop ends, but here it stays true until Stop is
		/// called.
		/// </summary>
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}
	public class AudioListener : Behaviour { }

	public class SpriteRenderer : Behaviour
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class TextMesh : Component
	{
		public float characterSize = 1f;
		public int fontSize;
	}

	public class ParticleSystem : Component
	{
		/// <summary>
		/// This stub's Play has an empty body and emits nothing.
		/// </summary>
		public void Play() { }
	}

	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public class Canvas : Behaviour
	{
		public RenderMode renderMode;
		public Camera worldCamera;
	}

	public enum TextureFormat { RGB24 = 3 }

	public class RenderTexture : Object
	{
		public static RenderTexture active;
		public readonly int width, height;
		internal readonly Color[] m_pixels;
		/// <summary>
		/// The depth argument is ignored in this stub.
		/// </summary>
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			m_pixels = Enumerable.Repeat(Color.black, width * height).ToArray();
		}
	}

	public class Texture2D : Object
	{
		readonly int m_width, m_height;
		readonly Color[] m_pixels;
		/// <summary>
		/// The format and mipChain arguments are ignored; EncodeToPNG always writes 8-bit RGB.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			m_width = width;
			m_height = height;
			m_pixels = new Color[width * height];
		}

		// Copies a block of the active render texture; rows count from the bottom.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture rt = RenderTexture.active;
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					m_pixels[(destY + y) * m_width + destX + x] = rt.m_pixels[((int)source.y + y) * rt.width + (int)source.x + x];
		}

		// An 8-bit RGB PNG of the pixels, top row first.
		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			for (int y = m_height - 1; y >= 0; y--) {
				raw.WriteByte(0);
				for (int x = 0; x < m_width; x++) {
					Color c = m_pixels[y * m_width + x];
					raw.Write(new[] { Byte(c.r), Byte(c.g), Byte(c.b) }, 0, 3);
				}
			}
			MemoryStream packed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true))
				raw.WriteTo(z);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			Chunk(png, "IHDR", BigEndian(m_width).Concat(BigEndian(m_height)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
			Chunk(png, "IDAT", packed.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static byte Byte(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }
		static byte[] BigEndian(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] body = type.Select(ch => (byte)ch).Concat(data).ToArray();
			s.Write(BigEndian(data.Length), 0, 4);
			s.Write(body, 0, body.Length);
			uint crc = 0xFFFFFFFF;
			foreach (byte b in body) {
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			s.Write(BigEndian((int)~crc), 0, 4);
		}
	}

	public static class Application
	{
		static string s_persistentDataPath;
		static string Folder(string name)
		{
			string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "digit-pieces", name);
			Directory.CreateDirectory(dir);
			return dir;
		}
		/// <summary>Where saves go; a test may point it at another folder.</summary>
		public static string persistentDataPath
		{
			get { return s_persistentDataPath ?? (s_persistentDataPath = Folder("data")); }
			set { Directory.CreateDirectory(value); s_persistentDataPath = value; }
		}
		public static string temporaryCachePath { get { return Folder("cache"); } }
		/// <summary>
		/// This stub only writes "open " and the URL to standard output, whereas Unity opens the
		/// URL with the system's handler.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("open " + url); }
	}

	// Log lines go to standard error, so that standard output shows only what the screen would.
	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine("error: " + message); }
	}

	// Kept as JSON in a file under persistentDataPath.
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }
		static Dictionary<string, object> Values
		{
			get {
				if (s_values == null)
					s_values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : new Dictionary<string, object>();
				return s_values;
			}
		}
		public static int GetInt(string key) { object v; return Values.TryGetValue(key, out v) ? Convert.ToInt32(v) : 0; }
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static float GetFloat(string key) { object v; return Values.TryGetValue(key, out v) ? Convert.ToSingle(v) : 0f; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values)); }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type m_Type;
		public RequireComponent(Type requiredComponent) { m_Type = requiredComponent; }
	}
}
