/*
 * One decoded frame with its texture, offset, disposal method and delay in seconds.
 */
using UnityEngine;

namespace QuadeLin
{
	public class Frame
	{
		public int _xOffset;
		public int _yOffset;
		public Texture2D _texture;
		public DISPOSAL_METHOD _disposalMethod;
		public float _delayTime;
	}

}
