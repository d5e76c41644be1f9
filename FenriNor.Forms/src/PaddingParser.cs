/*
 * Turns comma-separated numbers into a Padding in left, top, right, bottom order. It always marks
 * the value as handled, so no other parser sees padding text.
 */
namespace FenriNor.Forms
{
	using System;
	using System.Windows.Forms;

	public class PaddingParser : IValueParser
	{
		public object Parse(Type type, string value, RenderContext context, ref bool handled)
		{
			string[] split = value.Split(',');
			handled = true;
			// "5" pads every side by 5. "1,2" gives left 1, top 2, right 1, bottom 2. "1,2,3"
			// gives left 1, top 2, right 3, bottom 2. More than four parts give zero padding, and
			// empty text throws from int.Parse.
			switch (split.Length)
			{
				case 1:
					return new Padding(int.Parse(split[0]));
				case 2:
					return new Padding(int.Parse(split[0]), int.Parse(split[1]), int.Parse(split[0]), int.Parse(split[1]));
				case 3:
					return new Padding(int.Parse(split[0]), int.Parse(split[1]), int.Parse(split[2]), int.Parse(split[1]));
				case 4:
					return new Padding(int.Parse(split[0]), int.Parse(split[1]), int.Parse(split[2]), int.Parse(split[3]));
				default:
					return new Padding(0);
			}
		}
	}
}
