using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using QuadeLin;
using UnityEngine;
using Xunit;

// GUI.DrawTexture records into one static list: the tests that draw must not run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuadeLin.Tests
{
	// The GIFs in data/ were made with ImageMagick:
	// static.gif      3x2, rows red lime blue / white black yellow, background yellow
	// interlaced.gif  2x10 interlaced, grey rows from white down to black
	// anim.gif        2x2 frames red (global table), lime, blue (local tables), delays 30, 20, 10 cs
	// disposal.gif    4x4, 7 frames with partial frames and every disposal method, delays 10 cs
	// noise.gif       80x80 random noise in 256 colours: 12-bit codes and a clear code
	// unspecified.gif disposal.gif with each do-not-dispose frame's disposal left unspecified
	public class LoadTests
	{
		[Fact]
		public void StaticGifGivesSizeOneFramePixelsAndBackground()
		{
			Image image = ImageTests.Load("static.gif");

			Assert.Equal(3, image._width);
			Assert.Equal(2, image._height);
			Frame frame = Assert.Single(image._frames);
			Assert.Equal("ff0000ff00ff00ff0000ffff" + "ffffffff000000ffffff00ff", ImageTests.Hex(frame._texture));
			Assert.Equal(new Color32(255, 255, 0, 255), image._backgroundColor);
		}

		[Fact]
		public void InterlacedRowsLandInPlace()
		{
			Image image = ImageTests.Load("interlaced.gif");

			string expected = "";
			foreach(int grey in new[] { 255, 227, 198, 170, 142, 113, 85, 57, 28, 0 })
				expected += string.Concat(Enumerable.Repeat(grey.ToString("x2") + grey.ToString("x2") + grey.ToString("x2") + "ff", 2));
			Assert.Equal(expected, ImageTests.Hex(image._frames[0]._texture));
		}

		[Fact]
		public void FramesUseTheirOwnColourTableAndDelay()
		{
			Image image = ImageTests.Load("anim.gif");

			Assert.Equal(new[] { "ff0000ff", "00ff00ff", "0000ffff" }.Select(c => string.Concat(Enumerable.Repeat(c, 4))),
				image._frames.Select(f => ImageTests.Hex(f._texture)));
			Assert.Equal(new[] { 0.3f, 0.2f, 0.1f }, image._frames.Select(f => f._delayTime));
		}

		[Fact]
		public void FramesKeepDisposalMethodAndTransparentIndex()
		{
			Image image = ImageTests.Load("disposal.gif");

			Assert.Equal(new[] {
				DISPOSAL_METHOD.OVERWRITE, DISPOSAL_METHOD.OVERWRITE_WITH_PREVIOUS, DISPOSAL_METHOD.ERASE_WITH_BACKGROUND_COLOR,
				DISPOSAL_METHOD.OVERWRITE, DISPOSAL_METHOD.OVERWRITE, DISPOSAL_METHOD.OVERWRITE, DISPOSAL_METHOD.UNSPECIFIED
			}, image._frames.Select(f => f._disposalMethod));
			// Frame 4 is white with its top-left pixel transparent.
			Assert.Equal("00000000" + string.Concat(Enumerable.Repeat("ffffffff", 15)), ImageTests.Hex(image._frames[4]._texture));
		}

		[Fact]
		public void TwelveBitCodesAndClearCodeDecodeAsImageMagickDoes()
		{
			Image image = ImageTests.Load("noise.gif");

			// sha256 of `convert noise.gif -depth 8 rgba:-`
			Assert.Equal("7a3e86566f7d5c13af13b0ea234d888e70739e03521202ceba8f44d2d2b559df",
				Convert.ToHexString(SHA256.HashData(ImageTests.TopDown(image._frames[0]._texture))).ToLowerInvariant());
		}

		[Fact]
		public void RejectsWhatIsNoGifImage()
		{
			byte[] signature = ImageTests.Data("static.gif");
			signature[0] = (byte)'J';
			byte[] version = ImageTests.Data("static.gif");
			version[4] = (byte)'8';
			byte[] noImage = { (byte)'G', (byte)'I', (byte)'F', (byte)'8', (byte)'9', (byte)'a', 1, 0, 1, 0, 0, 0, 0, 0x3b };

			Assert.False(new Image().Load(null), "null");
			Assert.False(new Image().Load(new byte[0]), "empty");
			Assert.False(new Image().Load(signature), "signature");
			Assert.False(new Image().Load(version), "version");
			Assert.False(new Image().Load(noImage), "no image");
		}
	}

	public class AnimateTests
	{
		[Fact]
		public void EachFrameShowsForItsDelayThenWraps()
		{
			Image image = ImageTests.Load("anim.gif");

			float before = Time.realtimeSinceStartup;
			int shown = ImageTests.Tick(image);
			Assert.Equal(0, shown);
			for(int frame = 0; frame < 3; frame++)
			{
				// The frame was shown no earlier than this, so it may leave no earlier than this plus its delay.
				float shownSince = before;
				while(shown == frame && Time.realtimeSinceStartup < shownSince + 5)
				{
					Thread.Sleep(1);
					before = Time.realtimeSinceStartup;
					shown = ImageTests.Tick(image);
				}
				Assert.Equal((frame + 1) % 3, shown);
				Assert.True(Time.realtimeSinceStartup >= shownSince + image._frames[frame]._delayTime, "frame " + frame + " left before its delay");
			}
		}
	}

	public class DrawTests
	{
		[Theory]
		[InlineData("disposal.gif")]
		[InlineData("unspecified.gif")]
		public void DrawsBackgroundKeptFramesThenCurrentFrame(string name)
		{
			Image image = ImageTests.Load(name);
			string[] at = { "10,20 4x4", "11,21 2x2", "12,22 2x2", "10,20 4x4", "10,20 4x4", "10,20 2x2", "10,20 4x4" };
			int[][] kept = {
				new int[0],
				new[] { 0 },    // a smaller frame over a do-not-dispose frame
				new[] { 0 },    // restore-to-previous: what was under the previous frame
				new int[0],     // erase-to-background
				new[] { 3 },    // a transparent frame over a do-not-dispose frame
				new[] { 3, 4 }, // a do-not-dispose frame keeps what was under it too
				new int[0]      // a whole opaque frame hides the do-not-dispose frame
			};

			for(int frame = 0; frame < kept.Length; frame++)
			{
				float start = Time.realtimeSinceStartup;
				while(ImageTests.Tick(image) != frame && Time.realtimeSinceStartup < start + 5)
					Thread.Sleep(1);
				GUI.DrawCalls.Clear();
				image.Draw(10, 20);

				List<string> expected = new List<string> { "background ff0000ff at 10,20 4x4" };
				expected.AddRange(kept[frame].Concat(new[] { frame }).Select(k => "frame " + k + " at " + at[k]));
				Assert.Equal(expected, GUI.DrawCalls.Select(call => Describe(image, call.rect, call.texture)));
			}
		}

		private static string Describe(Image image, Rect rect, Texture texture)
		{
			int index = image._frames.FindIndex(f => f._texture == texture);
			string what = index >= 0 ? "frame " + index : "background " + ImageTests.Hex((Texture2D)texture);
			return what + " at " + rect.x + "," + rect.y + " " + rect.width + "x" + rect.height;
		}
	}

	internal static class ImageTests
	{
		public static byte[] Data(string name)
		{
			return File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", name));
		}

		public static Image Load(string name)
		{
			Image image = new Image();
			Assert.True(image.Load(Data(name)));
			return image;
		}

		// RGBA bytes with the top row first, as ImageMagick writes them.
		public static byte[] TopDown(Texture2D texture)
		{
			Color32[] pixels = texture.GetPixels32();
			List<byte> bytes = new List<byte>();
			for(int y = texture.height - 1; y >= 0; y--)
				for(int x = 0; x < texture.width; x++)
				{
					Color32 c = pixels[y * texture.width + x];
					bytes.AddRange(new[] { c.r, c.g, c.b, c.a });
				}
			return bytes.ToArray();
		}

		public static string Hex(Texture2D texture)
		{
			return Convert.ToHexString(TopDown(texture)).ToLowerInvariant();
		}

		// One engine frame: Animate, then Draw; gives the index of the frame drawn last, or -1.
		public static int Tick(Image image)
		{
			GUI.DrawCalls.Clear();
			image.Animate();
			image.Draw(0, 0);
			return GUI.DrawCalls.Count == 0 ? -1 : image._frames.FindIndex(f => f._texture == GUI.DrawCalls[GUI.DrawCalls.Count - 1].texture);
		}
	}
}
