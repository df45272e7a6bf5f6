/*
 * Byte sizes and marker values of the GIF layout. Parser and GraphicControlExtension compare data
 * against these while walking blocks. The labels follow the 0x21 introducer.
 */
using UnityEngine;

namespace QuadeLin
{
	internal class CONST
	{
		public const int SIGNATURE_SIZE = 3;
		public const int VERSION_SIZE = 3;
		public const int LSD_SIZE = 7;
		public const int WORD_SIZE = 2;
		public const int IMAGE_DESCRIPTOR_ID = 0x2c;
		public const int EXTENSION_INTRODUCER = 0x21;

		//Extension labels
		public const int GRAPHIC_CONTROL_LABEL = 0xf9;
		public const int PLAIN_TEXT_LABEL = 1;
		public const int APPLICATION_LABEL = 0xff;
		public const int COMMENT_LABEL = 0xfe;

		//GIF terminator
		public const int TRAILER = 0x3b;
	}
}
