/*
 * Load runs Parser over raw GIF bytes and keeps its frames, screen size and background. Animate
 * must then be called repeatedly to move the current frame index on by real time. Draw paints the
 * background, then the current frame's listed earlier frames, then the current frame. Until
 * Animate runs after a Load, the index is -1 and Draw shows only the background.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace QuadeLin
{
	public class Image
	{
		public int _width;
		public int _height;
		public List<Frame> _frames;
		public Color32 _backgroundColor;

		private Texture2D _background;
		private List<InternalFrame> _internalFrames;

		private int _currentFrameIndex = -1;
		private float _timeForNextImage;
		private Rect _drawRect;

		private bool _resetAnimation;

		/// <summary>
		/// Returns false on null, empty or unparseable data and leaves the earlier state untouched.
		/// On success the public Frame copies hold the same texture objects as the internal frames.
		/// </summary>
		public bool Load(byte[] rawData)
		{
			if (rawData == null)
				return false;

			if (rawData.Length <= 0)
				return false;

			bool ret = false;

			Parser parser = new Parser();

			if(parser.Parse(rawData))
			{
				_internalFrames = parser._frames;

				_frames = new List<Frame>();
				for(int i = 0; i < _internalFrames.Count; i++)
					_frames.Add(_internalFrames[i].GetBaseFrame());

				_width = parser._imageWidth;
				_height = parser._imageHeight;
				_backgroundColor = parser.GetBackgroundColor();
				_background = parser._background;

				System.GC.Collect();

				// Makes the next Animate call restart at frame 0.
				_resetAnimation = true;

				ret = true;
			}

			return ret;
		}

		public void Animate()
		{
			if(_resetAnimation)
			{
				_resetAnimation = false;

				if(_internalFrames != null && _internalFrames.Count > 0)
				{
					_currentFrameIndex = 0;
					_timeForNextImage = Time.realtimeSinceStartup + _internalFrames[0]._delayTime;
				}
			}

			// With a zero delay the frame advances on every call, including the reset call itself,
			// which moves straight on to frame 1.
			if(_internalFrames != null && Time.realtimeSinceStartup >= _timeForNextImage)
			{
				_currentFrameIndex++;
				if(_currentFrameIndex >= _internalFrames.Count)
					_currentFrameIndex = 0;

				if(_currentFrameIndex < _internalFrames.Count)
					_timeForNextImage = Time.realtimeSinceStartup + _internalFrames[_currentFrameIndex]._delayTime;
			}
		}

		public void Draw(float x, float y)
		{
			if(_background != null)
			{
				// The 1x1 background texture is stretched over the whole logical screen.
				_drawRect.Set(x, y, _width, _height);
				GUI.DrawTexture(_drawRect, _background);
			}

			if(_internalFrames != null && _currentFrameIndex >= 0 && _currentFrameIndex < _internalFrames.Count)
			{
				Texture tex;
				InternalFrame frame = _internalFrames[_currentFrameIndex];


				// The earlier frames listed by Parser.SetupBackgroundFrames are repainted in
				// order, each at its own offset, beneath the current frame.
				foreach(int backIndex in frame._backgroundFrames)
				{
					tex = _internalFrames[backIndex]._texture;
					_drawRect.Set(x + _internalFrames[backIndex]._xOffset, y + _internalFrames[backIndex]._yOffset, tex.width, tex.height);
					GUI.DrawTexture(_drawRect, tex);
				}

				tex = frame._texture;
				_drawRect.Set(x + frame._xOffset, y + frame._yOffset, tex.width, tex.height);
				GUI.DrawTexture(_drawRect, tex);
			}
		}
	}
}
