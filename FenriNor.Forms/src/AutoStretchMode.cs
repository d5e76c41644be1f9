/*
 * Flag set for stretching: Auto combines both auto bits as 3, and the uniform flags take the bits
 * 4 and 8. WidthSlave and HeightSlave are the names Panel uses for them.
 */
namespace FenriNor.Forms
{
	using System;

	[Flags]
	public enum AutoStretchMode
	{
		None = 0,
		AutoWidth = 1,
		AutoHeight = AutoWidth << 1,
		Auto = AutoWidth | AutoHeight,

		UniformWidth = 1 << 2,
		UniformHeight = UniformWidth << 1,
		WidthSlave = UniformWidth,
		HeightSlave = UniformHeight
	}
}
