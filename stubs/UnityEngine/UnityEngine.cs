// A stand-in for the Unity engine, which these machines lack: only the members that src/ calls,
// plus Texture2D.GetPixels32 to read pixels back. GUI.DrawTexture renders nothing: it records its calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
	public struct Color32
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte r, byte g, byte b, byte a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public enum TextureFormat
	{
		RGBA32 = 4
	}

	public class Texture
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		private Color32[] _pixels;

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			this.width = width;
			this.height = height;
			_pixels = new Color32[width * height];
		}

		// Row 0 is the bottom row.
		public void SetPixel(int x, int y, Color32 color)
		{
			if(x >= 0 && x < width && y >= 0 && y < height)
				_pixels[y * width + x] = color;
		}

		public void Apply()
		{
		}

		public Color32[] GetPixels32()
		{
			return (Color32[])_pixels.Clone();
		}
	}

	public struct Rect
	{
		public float x { get; set; }
		public float y { get; set; }
		public float width { get; set; }
		public float height { get; set; }

		public void Set(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public static class Mathf
	{
		public static float Pow(float f, float p)
		{
			return (float)Math.Pow(f, p);
		}
	}

	public static class Time
	{
		private static readonly DateTime _start = Process.GetCurrentProcess().StartTime;

		public static float realtimeSinceStartup
		{
			get { return (float)(DateTime.Now - _start).TotalSeconds; }
		}
	}

	public static class SystemInfo
	{
		public const int maxTextureSize = 16384;
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}

	public static class GUI
	{
		// Every call, in order; the example and the tests read and clear it.
		public static readonly List<(Rect rect, Texture texture)> DrawCalls = new List<(Rect rect, Texture texture)>();

		public static void DrawTexture(Rect position, Texture image)
		{
			DrawCalls.Add((position, image));
		}
	}
}
