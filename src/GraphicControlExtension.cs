/*
 * Decodes a graphic control extension into a disposal method, a delay and transparency settings.
 * Parser holds the result so that the next image descriptor can apply it to its frame.
 */
using UnityEngine;

namespace QuadeLin
{
	public enum DISPOSAL_METHOD : int
	{
		UNSPECIFIED = 0x0,
		OVERWRITE = 0x1,
		ERASE_WITH_BACKGROUND_COLOR = 0x2,
		OVERWRITE_WITH_PREVIOUS = 0x3
	}

	internal class GraphicControlExtension
	{
		public DISPOSAL_METHOD _disposalMethod;
		public int 		_delayTime;
		public int		_transparentColorIndex;
		public bool		_usesTransparentColorIndex;
		public bool		_userInput;
		
		/// <summary>
		/// Expects index on the block size byte. Only a size of 4 with more than four bytes left is
		/// accepted. Otherwise it returns false with index just past the size byte.
		/// </summary>
		public bool ParseGraphicControlExtension(byte[] data, ref int index)
		{
			int blockSize, packedByte;
			bool ret = false;
			if(index < 0 || data == null)
				return false;
			if(index >= data.Length)
				return false;
			blockSize = data[index];
			index += 1;
			if(blockSize == 4 && (data.Length - index) > blockSize)
			{
				packedByte = data[index];
				index += 1;
				_usesTransparentColorIndex = (packedByte & 0x1) == 0 ? false : true;
				_userInput = (packedByte & 0x2) == 0 ? false : true;

				// Bits 2-4 hold the disposal method. Values 4 to 7 (0x10 to 0x1C) fall back to
				// UNSPECIFIED.
				switch(packedByte & 0x1C)
				{
					case 0x0: _disposalMethod = DISPOSAL_METHOD.UNSPECIFIED; break;
					case 0x4: _disposalMethod = DISPOSAL_METHOD.OVERWRITE; break;
					case 0x8: _disposalMethod = DISPOSAL_METHOD.ERASE_WITH_BACKGROUND_COLOR; break;
					case 0xC: _disposalMethod = DISPOSAL_METHOD.OVERWRITE_WITH_PREVIOUS; break;
					default: _disposalMethod = DISPOSAL_METHOD.UNSPECIFIED; break;
				}

				// The delay is in hundredths of a second, and LocalImageDescriptor divides it by
				// 100.
				_delayTime = Parser.Word(data, index);
				index += CONST.WORD_SIZE;
				_transparentColorIndex = data[index];
				index += 1;
				index += 1; //skip 0x0
				ret = true;
			}
			return ret;
		}

	}
}
