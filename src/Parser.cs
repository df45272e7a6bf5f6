/*
 * Walks a whole GIF byte array: it checks the 6-byte header and reads the logical screen
 * descriptor and any global color table. It then loops over blocks until the trailer or the end of
 * the data. A graphic control extension is held in _lastReadGraphicControl until the next image
 * descriptor, which consumes it whether or not the image decodes. Afterwards it links each frame
 * to the earlier frames it must be drawn over, by disposal method, and builds a background
 * texture. Image.Load then reads the public fields.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace QuadeLin
{
	internal class Parser
	{
		//Internal
		public List<InternalFrame> _frames;
		public int _imageWidth;
		public int _imageHeight;

		//From LSD
		private bool _colorsSorted;
		private int _colorResolution;
		private bool _hasGlobalColorTable;
		private int _backgroundColorIndex;
		private int _transparentColorIndex;
		private float _pixelAspectRatio;

		//From GCT
		private int _globalColorTableSize;
		private Color32[] _globalColorTable;

		public Texture2D _background;

		private GraphicControlExtension _lastReadGraphicControl;

		/// <summary>
		/// Returns true only when at least one frame decoded.
		/// </summary>
		public bool Parse(byte[] data)
		{
			if(data == null)
				return false;

			_frames = new List<InternalFrame>();
			_transparentColorIndex = -1;
			_background = null;
			_lastReadGraphicControl = null;
			_globalColorTable = null;
			bool ret = false;
			int index = 0;
			int currentByte;
			if(ParseHeader(data, index))
			{
				index += CONST.SIGNATURE_SIZE + CONST.VERSION_SIZE;
				if(ParseLSD(data, index))
				{
					index += CONST.LSD_SIZE;
					if(_hasGlobalColorTable)
					{
						_globalColorTable = ParseColorTable(data, index, _globalColorTableSize);
						index += _globalColorTableSize * 3;
					}
					// Each byte read here is a block type. The extension and image parsers move
					// index past their block and restore it on failure, so scanning then resumes
					// at the byte after the type byte.
					if(index < data.Length)
					{
						currentByte = data[index++];
						while(currentByte != CONST.TRAILER)
						{
							switch(currentByte)
							{
								case CONST.EXTENSION_INTRODUCER:
									ParseExtension(data, ref index);
									break;
								case CONST.IMAGE_DESCRIPTOR_ID:
									ParseLocalImageDescriptor(data, ref index, _globalColorTable, _frames, _lastReadGraphicControl);
									// Each control block applies to one image at most.
									_lastReadGraphicControl = null;
									break;
								// Any other byte is passed over together with the byte after it.
								default:
									index++;
									break;
							}
							if(index < data.Length)
							{
								currentByte = data[index++];
							}
							else
							{
								// Running out of data ends the loop as if a trailer had been read.
								currentByte = CONST.TRAILER;
							}
						}
						if(_frames.Count > 0)
						{
							SetupBackgroundFrames();
							CreateBackgroundTexture();
							ret = true;
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Checks for "GIF" followed by "87a" or "89a". Index is passed by value, so the caller
		/// moves past the 6 bytes itself.
		/// </summary>
		private bool ParseHeader(byte[] data, int index)
		{
			if(data == null || index < 0)
				return false;
			if(data.Length - index < CONST.SIGNATURE_SIZE + CONST.VERSION_SIZE)
				return false;
			int i;
			string sign, ver;
			bool ret = false;
			sign = "";
			ver = "";
			for(i = 0; i < CONST.SIGNATURE_SIZE; i++)
			{
				sign += (char)data[index + i];
			}
			if(sign.Equals("GIF"))
			{
				index += CONST.SIGNATURE_SIZE;
				for(i = 0; i < CONST.VERSION_SIZE; i++)
				{
					ver += (char)data[index + i];
				}
				ret = ver.Equals("87a") || ver.Equals("89a");
			}
			return ret;
		}

		/// <summary>
		/// The logical screen descriptor is 7 bytes: width and height words, a packed byte, the
		/// background color index and the aspect ratio byte.
		/// </summary>
		private bool ParseLSD(byte[] data, int index)
		{
			if(data == null || index < 0)
				return false;
			if(data.Length - index < CONST.LSD_SIZE)
				return false;
			byte packedByte;
			int sizeOfGlobalColorTable;
			bool ret = true;

			_imageWidth = Word(data, index);
			index += CONST.WORD_SIZE;
			_imageHeight = Word(data, index);
			index += CONST.WORD_SIZE;
			packedByte = data[index];
			// The low three bits N give a global table of 2^(N+1) entries, so N=7 gives 256.
			sizeOfGlobalColorTable = (packedByte & 7) + 1;
			_colorsSorted = (packedByte & 8) == 0 ? false : true;
			// The three color resolution bits are summed into a value from 1 to 8.
			_colorResolution =
				((packedByte & 16) == 0 ? 0 : 2) + 
				((packedByte & 32) == 0 ? 0 : 1) + 
				((packedByte & 64) == 0 ? 0 : 4) + 1;
			_hasGlobalColorTable = (packedByte & 128) == 0 ? false : true;
			_globalColorTableSize = (int)Mathf.Pow(2, sizeOfGlobalColorTable);
			index += 1;
			_backgroundColorIndex = data[index];
			index += 1;
			int pixelAspectRatioInt = data[index];
			if(pixelAspectRatioInt != 0)
				_pixelAspectRatio = (float)(pixelAspectRatioInt + 15) / 64;
			else
				_pixelAspectRatio = 0;
			index += 1;
			return ret;
		}

		/// <summary>
		/// Reads RGB triplets as opaque colors. Returns null when fewer than elements * 3 bytes
		/// remain.
		/// </summary>
		public static Color32[] ParseColorTable(byte[] data, int index, int elements)
		{
			if(data == null || index < 0)
				return null;
			if(data.Length - index < elements * 3)
				return null;
			Color32[] colorTable = new Color32[elements];
			for(int i = 0; i < elements && index < data.Length - 3; index += 3, i++)
			{
				colorTable[i] = new Color32(data[index], data[index + 1], data[index + 2], 255);
			}
			return colorTable;
		}

		/// <summary>
		/// Each image gets a new LocalImageDescriptor and so a new decoder.
		/// </summary>
		private bool ParseLocalImageDescriptor(byte[] data, ref int index, Color32[] colorTable, List<InternalFrame> frames, GraphicControlExtension graphicControl)
		{
			bool result;
			int initialIndex = index;

			LocalImageDescriptor imageDescriptor = new LocalImageDescriptor();
			result = imageDescriptor.ParseLocalImageDescriptor(data, ref index, colorTable, frames, graphicControl);
			if(!result)
				index = initialIndex;

			return result;
		}

		/// <summary>
		/// Expects index on the label byte after 0x21. An unknown label or a failed parse returns
		/// false and puts index back on the label.
		/// </summary>
		private bool ParseExtension(byte[] data, ref int index)
		{
			if(data == null || index < 0)
				return false;
			if(index >= data.Length)
				return false;
			bool retValue = false;
			int extensionLabel;
			int initialIndex = index;
			extensionLabel = data[index++];
			switch(extensionLabel)
			{
				case CONST.APPLICATION_LABEL:
					retValue = ParseApplicationExtension(data, ref index);
					break;
				case CONST.PLAIN_TEXT_LABEL:
					retValue = ParsePlainTextExtension(data, ref index);
					break;
				case CONST.COMMENT_LABEL:
					retValue = ParseCommentExtension(data, ref index);
					break;
				case CONST.GRAPHIC_CONTROL_LABEL:
					retValue = ParseGraphicControlExtension(data, ref index);
					break;
				default:
					retValue = false;
					break;
			}
			if(!retValue)
				index = initialIndex;

			return retValue;
		}

		/// <summary>
		/// Every control block with the transparency flag set overwrites _transparentColorIndex, so
		/// the background checks use the last one seen.
		/// </summary>
		private bool ParseGraphicControlExtension(byte[] data, ref int index)
		{
			bool result;
			GraphicControlExtension graphicControl = new GraphicControlExtension();
			if(graphicControl.ParseGraphicControlExtension(data, ref index))
			{
				if(graphicControl._usesTransparentColorIndex)
					_transparentColorIndex = graphicControl._transparentColorIndex;
				_lastReadGraphicControl = graphicControl;
				result = true;
			}
			else
				result = false;
			return result;
		}

		/// <summary>
		/// After the size byte it skips 12 fixed bytes of text grid and color fields, then the data
		/// sub-blocks.
		/// </summary>
		private bool ParsePlainTextExtension(byte[] data, ref int index)
		{
			if(data == null || index < 0)
				return false;
			if(index >= data.Length)
				return false;
			bool ret = false;
			int skip = data[index++];
			if(data.Length - index >= skip)
			{
				index += 2;//txtGStepX
				index += 2;//txtGStepY
				index += 2;//txtGWidth
				index += 2;//txtGHeight
				index += 1;//txtCWidth
				index += 1;//txtCHeight
				index += 1;//txtFG color
				index += 1;//txtBG color
				int n;
				bool readError = false;
				// Each sub-block is a length byte plus that many bytes, and a zero length ends the
				// data. Running out of data at a length byte is a failure.
				do
				{
					if(index < data.Length)
					{
						n = data[index];
						index++;
						index += n;
					}
					else
					{
						n = 0;
						readError = true;
					}
				}
				while(n != 0 && !readError);
				if(!readError)
					ret = true;
			}
			return ret;
		}

		/// <summary>
		/// After the size byte it skips 8 identifier bytes and 3 code bytes, then the sub-blocks,
		/// whose contents are not read.
		/// </summary>
		private bool ParseApplicationExtension(byte[] data, ref int index)
		{
			if(data == null || index < 0)
				return false;
			if(index >= data.Length)
				return false;
			bool ret = false;
			int skip = data[index++];
			if(data.Length - index >= skip)
			{
				index += 8;//app identifier
				index += 3;//authentification code
				int n;
				bool readError = false;
				do
				{
					if(index < data.Length)
					{
						n = data[index];
						index++;
						index += n;
					}
					else
					{
						n = 0;
						readError = true;
					}
				}
				while(n != 0 && !readError);
				if(!readError)
					ret = true;
			}
			return ret;
		}

		/// <summary>
		/// Comment data consists only of sub-blocks, and all of them are skipped.
		/// </summary>
		private bool ParseCommentExtension(byte[] data, ref int index)
		{
			if(data == null || index < 0)
				return false;
			if(index > data.Length)
				return false;
			int n;
			bool ret = false;
			bool readError = false;
			do
			{
				if(index < data.Length)
				{
					n = data[index];
					index++;
					index += n;
				}
				else
				{
					n = 0;
					readError = true;
				}
			}
			while(n != 0 && !readError);
			if(!readError)
				ret = true;
			return ret;
		}

		/// <summary>
		/// Little-endian 16-bit value: bytes 0x40 then 0x01 give 320.
		/// </summary>
		public static int Word(byte[] data, int index)
		{
			return data[index + 1] * 256 + data[index];
		}

		/// <summary>
		/// Returns transparent black in three cases: the index is out of range, there is no global
		/// table, or the index equals the last transparency index seen.
		/// </summary>
		public Color32 GetBackgroundColor()
		{
			Color32 color = new Color32(0,0,0,0);
			if(_backgroundColorIndex != _transparentColorIndex && _globalColorTable != null && _backgroundColorIndex >= 0 && _backgroundColorIndex < _globalColorTable.Length)
				color = _globalColorTable[_backgroundColorIndex];
			return color;
		}

		/// <summary>
		/// For each frame from the second on, lists the earlier frames Image.Draw paints under it,
		/// based on the previous frame's disposal. The ascending order means each previous list is
		/// complete before it is copied. After an erase-to-background frame nothing is inherited,
		/// so only the background shows beneath the next frame.
		/// </summary>
		private void SetupBackgroundFrames()
		{
			int count = _frames.Count;

			if(count > 0)
			{
				for(int i = 1; i < count; i++)
				{
					InternalFrame current = _frames[i];
					InternalFrame previous = _frames[i - 1];

					// The previous frame and its own underlay are kept only when the current frame
					// has transparency or differs from the screen size. For three transparent
					// frames with unspecified disposal, frame 1 gets [0] and frame 2 gets [0, 1].
					if(previous._disposalMethod == DISPOSAL_METHOD.OVERWRITE || previous._disposalMethod == DISPOSAL_METHOD.UNSPECIFIED)
					{
						if(current._hasTransparency || _imageWidth != current._texture.width || _imageHeight != current._texture.height)
						{
							foreach(int prevBack in previous._backgroundFrames)
								current._backgroundFrames.Add(prevBack);
							current._backgroundFrames.Add(i - 1);
						}
					}
					else if(previous._disposalMethod == DISPOSAL_METHOD.OVERWRITE_WITH_PREVIOUS)
					{
						// Under restore-to-previous, the previous frame's underlay is kept but not
						// the previous frame itself.
						foreach(int prevBack in previous._backgroundFrames)
							current._backgroundFrames.Add(prevBack);
					}
				}
			}
		}

		/// <summary>
		/// Builds a 1x1 texture under the same conditions GetBackgroundColor checks. Image.Draw
		/// stretches it across the screen.
		/// </summary>
		private void CreateBackgroundTexture()
		{
			if(_backgroundColorIndex != _transparentColorIndex && _globalColorTable != null && _backgroundColorIndex >= 0 && _backgroundColorIndex < _globalColorTable.Length)
			{
				_background = new Texture2D(1, 1, TextureFormat.RGBA32, false);
				_background.SetPixel(0, 0, _globalColorTable[_backgroundColorIndex]);
				_background.Apply();
			}
		}
	}
}
