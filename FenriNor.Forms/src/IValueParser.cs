/*
 * Returns a parsed value; leaving handled false lets TypeParser try the parsers of base types.
 */
namespace FenriNor.Forms
{
	using System;

	public interface IValueParser
	{
		object Parse(Type type, string value, RenderContext context, ref bool handled);
	}
}
