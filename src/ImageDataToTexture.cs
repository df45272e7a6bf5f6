/*
 * Turns the decoder's index arrays into an RGBA texture by reading them as one stream of pixels in
 * row order. Rows are flipped, because Texture2D row 0 is the bottom row while GIF row 0 is the
 * top. Pixels past width times height are ignored.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuadeLin
{
	internal class ImageDataToTexture
	{
		public static Texture2D ToTexture(List<int[]> data, Color32[] colorTable, int width, int height, int alphaIndex, bool interlaced)
		{
			Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false, false);
			int x = 0, y = 0, currentLine = height - 1;
			Color32 color = new Color32();
			int[] deInterlaceTable;
			if(interlaced)
				deInterlaceTable = SetupDeInterlaceTable(height);
			else
				deInterlaceTable = null;

			foreach(int[] line in data)
			{
				if(line == null)
					continue;
				foreach(int index in line)
				{
					if(y >= height)
						break;
					// A missing table or an index outside it gives transparent black. The
					// transparency index gets alpha 0, and any other index gets 255.
					if(colorTable != null && index >= 0 && index < colorTable.Length)
					{
						color = colorTable[index];
						if(index == alphaIndex)
							color.a = 0;
						else
							color.a = 255;
					}
					else
					{
						color = new Color32(0, 0, 0, 0);
					}
					tex.SetPixel(x, currentLine, color);
					x++;
					if(x >= width)
					{
						x = 0;
						y++;
						// For interlaced data, the y-th decoded row goes to the image row that the
						// table gives.
						if(interlaced)
						{
							if(y < height)
								currentLine = height - 1 - deInterlaceTable[y];
						}
						else
						{
							currentLine = height - 1 - y;
						}
					}
				}
			}
			tex.Apply();
			return tex;
		}

		/// <summary>
		/// Maps decoded row order to image rows over four passes: every 8th row from 0, every 8th
		/// from 4, every 4th from 2, then every 2nd from 1. For height 10 the table is
		/// 0,8,4,2,6,1,3,5,7,9.
		/// </summary>
		private static int[] SetupDeInterlaceTable(int height)
		{
			int[] deInterlaceTable = new int[height];
			int currentSubLine = 0, dTableIndex = 0, skip = 8;
			for(int j = 0; j < 4; j++)
			{
				while(dTableIndex < height && currentSubLine < height)
				{
					deInterlaceTable[dTableIndex] = currentSubLine;
					currentSubLine += skip;
					dTableIndex++;
				}
				switch (j)
				{
					case 0: currentSubLine = 4; skip = 8; break;
					case 1: currentSubLine = 2; skip = 4; break;
					case 2: currentSubLine = 1; skip = 2; break;
				}
			}
			return deInterlaceTable;
		}
	}
}
