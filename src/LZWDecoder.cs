/*
 * Decodes GIF LZW data as a stream. Init sets the code size and dictionary, and Decode is fed one
 * data byte at a time. Decode appends one index array per code, and ExtractIndexList hands the
 * arrays over. Codes are read least-significant bit first from a small bit buffer. The code width
 * grows from the initial size plus one up to 12 bits as the dictionary fills.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace QuadeLin
{
	internal class LZWDecoder
	{
		uint _bytes;
		uint _baseMask;
		int _EOFCode;
		int _clearCode;

		int _byteCount;
		int _bitCount;
		/// <summary>
		/// _bytes holds up to three buffered bytes. _startBitIndex is where the next code begins
		/// inside that buffer.
		/// </summary>
		int _startBitIndex;

		int _initialCodeSize;
		int _codeSize;
		int _increaseCode;

		int _previousCode;

		List<int[]> _dictionary;
		List<int[]> _indexList;

		private void FlushDictionary()
		{
			_dictionary = null;
			GC.Collect();
		}

		/// <summary>
		/// Hands the list to the caller. Later calls return null until Init runs again.
		/// </summary>
		public List<int[]> ExtractIndexList()
		{
			List<int[]> ret = _indexList;
			_indexList = null;
			return ret;
		}

		/// <summary>
		/// For example, initial size 2 gives clear code 4, end code 5 and codes that start 3 bits
		/// wide.
		/// </summary>
		public void Init(int initialCodeSize)
		{
			_initialCodeSize = initialCodeSize;
			_clearCode = (int)Mathf.Pow(2, _initialCodeSize);
			_EOFCode = _clearCode + 1;
			SetCodeSize(_initialCodeSize + 1);
			_byteCount = 0;
			_bitCount = 0;
			_startBitIndex = 0;
			_bytes = 0;
			_previousCode = -1;
			_indexList = new List<int[]>();
			InitializeDictionary();
		}

		private void SetCodeSize(int newCodeSize)
		{
			_codeSize = newCodeSize;
			// _increaseCode is the highest index that fits the current width, so 3 bits gives 7.
			_increaseCode = (int)Mathf.Pow(2, _codeSize) - 1;
			_baseMask = ((uint)1 << _codeSize) - 1;
		}

		public void Decode(byte newByte)
		{
			uint mask;
			uint code;
			int[] iData = null;
			int k = 0;
			int[] data;
			bool endOfInformation = false;

			if(_byteCount < 3)
			{
				_bytes += ((uint)newByte << _bitCount);
				_byteCount++;
				_bitCount += 8;
			}
			// Extracts every complete code the buffer holds. Fully used bytes are shifted out
			// after each code, which keeps the start index below 8.
			while(_bitCount >= _codeSize + _startBitIndex && !endOfInformation)
			{
				mask = _baseMask << _startBitIndex;
				code = (_bytes & mask);
				code >>= _startBitIndex;

				_startBitIndex += _codeSize;
				if(_startBitIndex > 15)
				{
					_startBitIndex -= 16;
					_byteCount -= 2;
					_bitCount -= 16;
					_bytes >>= 16;
				}
				else if(_startBitIndex > 7)
				{
					_startBitIndex -= 8;
					_byteCount -= 1;
					_bitCount -= 8;
					_bytes >>= 8;
				}

				// A clear code resets the dictionary and the width. An end code drops the
				// dictionary, so any later codes in this image are read but ignored.
				if(code == _clearCode)
				{
					InitializeDictionary();
				}
				else if(code == _EOFCode)
				{
					FlushDictionary();
					endOfInformation = true;
				}
				else if(_dictionary != null)
				{
					if(code < _dictionary.Count)
					{
						int cdlen = _dictionary[(int)code].Length;
						iData = new int[cdlen];
						for(int ci = 0; ci < cdlen; ci++)
							iData[ci] = _dictionary[(int)code][ci];
						k = iData[0];
					}
					else if(_previousCode < _dictionary.Count && _previousCode >= 0)
					{
						k = _dictionary[_previousCode][0];
						int cdlen = _dictionary[_previousCode].Length;
						iData = new int[cdlen + 1];
						for(int ci = 0; ci < cdlen; ci++)
							iData[ci] = _dictionary[_previousCode][ci];
						iData[cdlen] = _dictionary[_previousCode][0];
					}

					// Adds the previous string followed by the first index of the current output.
					// Growth stops at 4096 entries.
					if(_previousCode < _dictionary.Count && _previousCode >= 0 && _dictionary.Count < 4096)
					{
						data = new int[_dictionary[_previousCode].Length + 1];
						for(int j = 0; j < _dictionary[_previousCode].Length; j++)
							data[j] = _dictionary[_previousCode][j];
						data[_dictionary[_previousCode].Length] = k;
						_dictionary.Add(data);
					
						// For example, with 3-bit codes, adding entry 7 switches to 4-bit codes,
						// up to a limit of 12 bits.
						if((_dictionary.Count - 1) >= _increaseCode && _codeSize < 12)
							SetCodeSize(_codeSize + 1);
					}

					_previousCode = (int)code;

					// iData stays null when the code could not be resolved, and ImageDataToTexture
					// skips such entries.
					_indexList.Add(iData);
				}
			}
		}

		private void InitializeDictionary()
		{
			SetCodeSize(_initialCodeSize + 1);
			FlushDictionary();
			_dictionary = new List<int[]>();
			{
				int[] data;
				// Makes single-index entries for every literal and for the clear and end codes, so
				// new entries start at end code + 1.
				for(int i = 0; i < _EOFCode + 1; i++)
				{
					data = new int[1];
					data[0] = i;
					_dictionary.Add(data);
				}
			}
			_previousCode = -1;
		}

		/// <summary>
		/// Debug helper that logs the index list as hex, with width values per line.
		/// </summary>
		public void OutputList(int width)
		{
			string s = "";
			int x = 0, y = 0;
			Debug.Log("Index list length:" + _indexList.Count);
			for(var l = 0; l < _indexList.Count; l++)
			{
				foreach(int i in _indexList[l])
				{
					s += i.ToString("X2") + ",";
					x++;
					if(x == width)
					{
						Debug.Log("Index list:" + s);
						s = "";
						x = 0;
						y++;
					}
				}
			}
			Debug.Log("Total: " + x + " Lines:" + y);
		}
	}
}
