/*
 * Holds four integer side margins and parses them from comma-separated text; Horizontal and
 * Vertical give the left-plus-right and top-plus-bottom totals.
 */
using System;

namespace FenriNor.Forms
{
	public class Margin
	{
		public static readonly Margin Empty = new Margin(0);
		private int m_left;
		private int m_top;
		private int m_right;
		private int m_bottom;

		public Margin(int all)
		{
			m_left = m_top = m_right = m_bottom = all;
		}

		public Margin(int left, int top)
		{
			m_left = m_right = left;
			m_top = m_bottom = top;
		}

		public Margin(int left, int top, int right, int bottom)
		{
			m_left = left;
			m_top = top;
			m_right = right;
			m_bottom = bottom;
		}

		/// <summary>
		/// Null or empty text gives null, not Empty. One number sets all sides, two set left/right
		/// then top/bottom, and four are left, top, right, bottom. Five or more parts throw
		/// FormatException, as does any part Int32.Parse rejects. Example: "5,10" gives
		/// Left=Right=5 and Top=Bottom=10, so Horizontal is 10 and Vertical is 20.
		/// </summary>
		public static Margin Parse(string value)
		{
			if (!String.IsNullOrEmpty(value))
			{
				string[] parts = value.Split(',');
				switch (parts.Length)
				{
					case 1:
						return new Margin(Int32.Parse(parts[0]));
					case 2:
						return new Margin(Int32.Parse(parts[0]), Int32.Parse(parts[1]));
					case 3:
						return new Margin(Int32.Parse(parts[0]), Int32.Parse(parts[1]), Int32.Parse(parts[2]), Int32.Parse(parts[1]));
					case 4:
						return new Margin(Int32.Parse(parts[0]), Int32.Parse(parts[1]), Int32.Parse(parts[2]), Int32.Parse(parts[3]));
					default:
						throw new FormatException();
				}
			}
			return null;
		}


		#region Properties

		public int Left
		{
			get { return m_left; }
			set { m_left = value; }
		}

		public int Top
		{
			get { return m_top; }
			set { m_top = value; }
		}

		public int Right
		{
			get { return m_right; }
			set { m_right = value; }
		}

		public int Bottom
		{
			get { return m_bottom; }
			set { m_bottom = value; }
		}

		public int Horizontal
		{
			get { return m_left + m_right; }
		}

		public int Vertical
		{
			get { return m_top + m_bottom; }
		}
		#endregion
	}
}
