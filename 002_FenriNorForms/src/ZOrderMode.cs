/*
 * Front is 1 and Back is 4, since Back is shifted by two bits.
 */
using System;

namespace FenriNor.Forms
{
	[Flags]
	public enum ZOrderMode
	{
		None = 0,
		Front = 1 << 0,
		Back = 1 << 2
	}
}
