/*
 * Loads the GIF named by the single argument, prints its size, background and each frame's offset,
 * texture size, disposal and delay, then ticks Animate and Draw every 10 ms. The stub GUI records
 * each DrawTexture call in a static list, which is cleared before every tick. The texture of the
 * last recorded call is matched against the frame textures to find which frame is on top. The loop
 * ends once as many distinct indices have been seen as there are frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

namespace QuadeLin.Example
{
	// Plays a GIF once through the library, doing the engine's part: each tick calls Animate, then Draw.
	internal class Program
	{
		private static int Main(string[] args)
		{
			if(args.Length != 1)
			{
				Console.Error.WriteLine("usage: dotnet run --project example -- FILE.gif");
				return 2;
			}
			byte[] data;
			try
			{
				data = File.ReadAllBytes(args[0]);
			}
			catch(Exception e) when(e is IOException || e is UnauthorizedAccessException)
			{
				Console.Error.WriteLine("cannot read " + args[0] + ": " + e.Message);
				return 1;
			}
			Image image = new Image();
			if(!image.Load(data))
			{
				Console.Error.WriteLine(args[0] + ": not a GIF image that loads");
				return 1;
			}

			Color32 background = image._backgroundColor;
			Console.WriteLine("size " + image._width + "x" + image._height + ", background rgba " + background.r + " " + background.g + " " + background.b + " " + background.a);
			for(int i = 0; i < image._frames.Count; i++)
			{
				Frame frame = image._frames[i];
				Console.WriteLine("frame " + i + ": offset " + frame._xOffset + "," + frame._yOffset + ", texture " + frame._texture.width + "x" + frame._texture.height + ", " + frame._disposalMethod + ", delay " + frame._delayTime + " s");
			}

			HashSet<int> shown = new HashSet<int>();
			int current = -1;
			float start = Time.realtimeSinceStartup;
			while(shown.Count < image._frames.Count)
			{
				// Without clearing, the last entry could be left over from an earlier tick.
				GUI.DrawCalls.Clear();
				image.Animate();
				image.Draw(0, 0);
				Texture top = GUI.DrawCalls[GUI.DrawCalls.Count - 1].texture;
				int index = image._frames.FindIndex(f => f._texture == top);
				// Only a change of frame is printed, with every draw call of that tick.
				if(index != current)
				{
					current = index;
					shown.Add(index);
					Console.WriteLine(string.Format("{0:F2} s: frame {1}", Time.realtimeSinceStartup - start, index));
					foreach((Rect rect, Texture texture) in GUI.DrawCalls)
						Console.WriteLine("  DrawTexture at " + rect.x + "," + rect.y + " size " + rect.width + "x" + rect.height + ", texture " + texture.width + "x" + texture.height);
				}
				Thread.Sleep(10);
			}
			return 0;
		}
	}
}
