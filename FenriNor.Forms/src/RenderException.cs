/*
 * An exception type deriving from FrameworkException, with the usual empty, message, and
 * message-plus-inner-exception constructors.
 */
using System;

namespace FenriNor.Forms
{
	public class RenderException : FenriNor.FrameworkException
	{
		public RenderException()
		{
		}

		public RenderException(String message)
			: base(message)
		{
		}

		public RenderException(String message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
