/*
 * Completed is 3, with both bits set. Failed is 0, so it tests as no flags. Canceled takes its own
 * bit 4.
 */
namespace FenriNor.Forms
{
	using System;

	[Flags]
	public enum RenderResult
	{
		Failed = 0,
		ControllerCreated = 1,
		Skipped = 2,
		Completed = Skipped | ControllerCreated,
		Canceled = 1 << 2
	}
}
