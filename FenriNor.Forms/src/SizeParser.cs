/*
 * Parses Size text with spaces removed first: one number gives a square, and two comma-separated
 * numbers give width and height. Empty text and text starting with '$', '^' or '!' are left
 * unhandled for other parsers.
 */
namespace FenriNor.Forms
{
	using System;
	using System.Drawing;

	public class SizeParser : IValueParser
	{
		public object Parse(Type type, string value, RenderContext context, ref bool handled)
		{
			if (value != null && value.Length > 0)
			{
				char firstChar = value[0];
				switch (firstChar)
				{
					case TypeParser.STATIC_MEMBER_PREFIX:
					case TypeParser.SHARED_RESOURCE_PREFIX:
					case TypeParser.CONTROLLER_PREFIX:
						break;

					default:
						handled = true;
						string[] split = value.Replace(" ", null).Split(',');
						// "12" gives 12x12 and "40, 20" gives 40x20; three or more parts throw
						// ArgumentException.
						switch (split.Length)
						{
							case 1:
								return new Size(int.Parse(split[0]), int.Parse(split[0]));
							case 2:
								return new Size(int.Parse(split[0]), int.Parse(split[1]));
							default:
								throw new ArgumentException(string.Format("Unable to parse Size value '{0}'.", value), "value");
						}
				}
			}
			return null;
		}
	}
}
