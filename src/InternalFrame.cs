/*
 * A Frame plus a transparency flag and the indices of earlier frames drawn beneath it.
 * GetBaseFrame shares the same texture.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuadeLin
{
	internal class InternalFrame : Frame
	{
		public bool _hasTransparency;
		public List<int> _backgroundFrames;

		public Frame GetBaseFrame()
		{
			Frame ret = new Frame();
			ret._xOffset = _xOffset;
			ret._yOffset = _yOffset;
			ret._texture = _texture;
			ret._disposalMethod = _disposalMethod;
			ret._delayTime = _delayTime;
			return ret;
		}
	}
}
