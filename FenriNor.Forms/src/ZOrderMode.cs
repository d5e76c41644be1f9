/*
 * Front is 1 and Back is 4, since Back is shifted by two bits; ByDesign takes the bit between.
 */
using System;

namespace FenriNor.Forms
{
	[Flags]
	public enum ZOrderMode
	{
		None = 0,
		Front = 1 << 0,
		ByDesign = 1 << 1,
		Back = 1 << 2
	}
}
