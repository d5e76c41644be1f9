/*
 * A named set of property-name to value strings tied to a control type. GetFullName builds the
 * "Namespace.Type:name" form, or the bare name when no type is given; StyleSheet uses it to build
 * cache keys.
 */
#region Using Directives

using System.Collections.Generic;
using System;

#endregion

namespace FenriNor.Forms
{

	public class Style : Dictionary<string, string>
	{
		#region Fields
		private readonly string m_name = "";
		private readonly Type m_type;
		#endregion

		#region Constructors
		public Style(Type type, string name) : base()
		{
			m_name = name;
			m_type = type;
		}

		public Style(Type type, string name, int capacity) : base(capacity)
		{
			m_name = name;
			m_type = type;
		}

		public Style(Type type, string name, IDictionary<string, string> dictionary) : base(dictionary)
		{
			m_name = name;
			m_type = type;
		}

		/// <summary>
		/// Copies the entries, so changing the copy leaves the source untouched.
		/// </summary>
		public Style(Style style) : base(style)
		{
			m_name = style.m_name;
			m_type = style.m_type;
		}
		#endregion

		#region Static Methods
		public static string GetFullName(Type type, string styleName)
		{
			if (type == null)
				return styleName;
			else
				return string.Format("{0}:{1}", type.FullName, styleName);
		}
		#endregion

		#region Properties
		public string TypeName
		{
			get
			{
				return m_type.Name;
			}
		}

		public string Name
		{
			get
			{
				return m_name;
			}
		}

		public string FullName
		{
			get
			{
				return GetFullName(m_type, m_name);
			}
		}
		#endregion
	}
}
