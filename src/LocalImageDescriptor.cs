/*
 * Reads one image descriptor and its LZW data into an InternalFrame. The 9-byte header gives the
 * position, size, interlace flag and an optional local color table. The data sub-blocks are
 * streamed byte by byte through the decoder, and the result becomes a texture. The preceding
 * graphic control extension, if any, supplies the transparency, disposal and delay.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuadeLin
{
	internal class LocalImageDescriptor
	{
		private int _left;
		private int _top;
		private int _width;
		private int _height;
		private bool _interlaced;
		private LZWDecoder _decoder = new LZWDecoder();

		/// <summary>
		/// Expects index just past the 0x2c separator. On success index points past the zero-length
		/// sub-block that ends the data; on failure it is put back.
		/// </summary>
		public bool ParseLocalImageDescriptor(byte[] data, ref int index, Color32[] colorTable, List<InternalFrame> frames, GraphicControlExtension graphicControl)
		{
			byte packedByte;
			bool localColorTableFlag;
			bool ret = false;

			if(index < 0 || data == null)
				return false;
			// Requires the 9 header bytes plus at least the minimum code size byte after them.
			if(index + 9 >= data.Length)
				return false;

			int oldIndex = index;

			_left = Parser.Word(data, index);
			index += CONST.WORD_SIZE;
			_top = Parser.Word(data, index);
			index += CONST.WORD_SIZE;
			_width = Parser.Word(data, index);
			index += CONST.WORD_SIZE;
			_height = Parser.Word(data, index);
			index += CONST.WORD_SIZE;
			packedByte = data[index++];

			_interlaced = (packedByte & 64) == 0 ? false : true;
			localColorTableFlag = (packedByte & 128) == 0 ? false : true;

			if(localColorTableFlag)
			{
				// The low three bits N give 2^(N+1) entries of 3 bytes each, so N=7 gives 256
				// entries and 768 bytes. The local table replaces the passed one for this image
				// only.
				int localColorTableSize = packedByte & 7;
				localColorTableSize = (int)Mathf.Pow(2, localColorTableSize + 1);
				colorTable = Parser.ParseColorTable(data, index, localColorTableSize);
				index += localColorTableSize * 3;
				ret = ParseImage(data, ref index, colorTable, frames, graphicControl);
			}
			else
			{
				ret = ParseImage(data, ref index, colorTable, frames, graphicControl);
			}
			if(!ret)
				index = oldIndex;

			return ret;
		}

		/// <summary>
		/// Each sub-block is a length byte followed by that many bytes, and a zero length ends the
		/// data. No frame is added in two cases: a block longer than the remaining data, or
		/// reaching the end with no zero block.
		/// </summary>
		private bool ParseImage(byte[] data, ref int index, Color32[] colorTable, List<InternalFrame> frames, GraphicControlExtension graphicControl)
		{
			if(index < 0 || data == null)
				return false;
			if(index >= data.Length)
				return false;
			int skip;
			bool ret = false;
			int minimumCodeSize = data[index++];
			_decoder.Init(minimumCodeSize);
			bool readError = false;
			do
			{
				if(index < data.Length)
				{
					skip = data[index++];
					if(skip != 0)
					{
						if(data.Length - index < skip)
						{
							readError = true;
							skip = 0;
						}
						else
						{
							for(int i = 0; i < skip; i++)
								_decoder.Decode(data[index + i]);
							index = index + skip;
						}
					}
				}
				else
				{
					readError = true;
					skip = 0;
				}
			}
			while(skip != 0);

			// The dimensions must also fit in a texture on this device.
			if(_width <= 0 || _height <= 0 || _width > SystemInfo.maxTextureSize || _height > SystemInfo.maxTextureSize)
				readError = true;

			if(!readError)
			{
				InternalFrame frame = new InternalFrame();
				frame._backgroundFrames = new List<int>();
				frame._xOffset = _left;
				frame._yOffset = _top;
				// The transparency index is passed only when the control block enables it. The
				// value -1 matches no index.
				frame._texture = ImageDataToTexture.ToTexture(
					_decoder.ExtractIndexList(), 
					colorTable, 
					_width, 
					_height,
					graphicControl == null ? -1 : (graphicControl._usesTransparentColorIndex ? graphicControl._transparentColorIndex : -1),
					_interlaced);
				if(graphicControl != null)
				{
					frame._disposalMethod = graphicControl._disposalMethod;
					frame._hasTransparency = graphicControl._usesTransparentColorIndex;
					// The delay arrives in hundredths of a second, so 10 becomes 0.1 seconds.
					frame._delayTime = graphicControl._delayTime / 100.0f;
				}
				else
				{
					frame._disposalMethod = DISPOSAL_METHOD.UNSPECIFIED;
					frame._hasTransparency = false;
					frame._delayTime = 0.0f;
				}
				frames.Add(frame);
				ret = true;
			}
			return ret;
		}
	}
}
