/*
 * Converts markup text into typed values and holds the parser table used for that. Enums and
 * IConvertible types other than string go through the framework converters. Every other type is
 * matched against parsers registered per type, walking from the requested type through its base
 * classes until one reports handled. Parsers can be replaced or removed at run time, and
 * GetResourceName splits the resource references shared by the individual parsers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;

namespace FenriNor.Forms
{
	using Font = System.Drawing.Font;

	public static class TypeParser
	{
		public const char STATIC_MEMBER_PREFIX = '$';
		public const char SHARED_RESOURCE_PREFIX = '^';
		public const char CONTROLLER_PREFIX = '!';
		public const char EMBEDDED_RESOURCE_PREFIX = '#';
		public const char FILE_PREFIX = '@';

		/// <summary>
		/// Keyed by exact type. Interfaces such as IFormatProvider are found only when requested
		/// directly, since the base-class walk never visits interfaces.
		/// </summary>
		private static readonly Dictionary<Type, IValueParser> s_parsers;

		static TypeParser()
		{
			s_parsers = new Dictionary<Type, IValueParser>();
			s_parsers.Add(Reflector.ObjectType, new ObjectParser());
			s_parsers.Add(Reflector.StringType, new StringParser());
			s_parsers.Add(typeof(Guid), new GuidParser());
			s_parsers.Add(typeof(Point), new PointParser());
			s_parsers.Add(typeof(Size), new SizeParser());
			s_parsers.Add(typeof(Color), new ColorParser());
			s_parsers.Add(typeof(Font), new FontParser());
			s_parsers.Add(typeof(Image), new ImageParser());
			s_parsers.Add(typeof(IFormatProvider), new FormatInfoParser());
			s_parsers.Add(typeof(Padding), new PaddingParser());
		}

		public static bool Add(Type target, IValueParser parser)
		{
			// Replaces any parser already registered for the type; a null parser is refused with
			// false.
			if (parser != null)
			{
				s_parsers[target] = parser;
				return true;
			}
			return false;
		}
		public static bool Remove(Type target)
		{
			return s_parsers.Remove(target);
		}
		public static bool RemoveAll(Type parser)
		{
			// Keys are collected first because the dictionary cannot be changed while it is being
			// enumerated.
			List<Type> keys = new List<Type>();
			foreach (var pair in s_parsers)
			{
				// Matches by the parser's runtime type, so one call removes every type served by
				// that parser class or its subclasses.
				if (parser.IsInstanceOfType(pair.Value))
				{
					keys.Add(pair.Key);
				}
			}
			foreach (Type key in keys)
			{
				if (!Remove(key))
				{
					return false;
				}
			}
			return true;
		}

		public static object Parse(Type type, string value, RenderContext context)
		{
			return Parse(type, value, context, false);
		}
		public static object Parse(Type type, string value, RenderContext context, bool strict)
		{
			if (type.IsEnum)
			{
				// Member names are case-sensitive; unknown names throw from Enum.Parse.
				return Enum.Parse(type, value, false);
			}
			if (!Reflector.StringType.Equals(type) && Reflector.Is(type, typeof(IConvertible)))
			{
				try
				{
					// Uses the current UI culture, so "1,5" and "1.5" read differently by locale.
					// Only InvalidCastException is wrapped; format errors propagate unchanged.
					return Convert.ChangeType(value, type, System.Globalization.CultureInfo.CurrentUICulture);
				}
				catch (InvalidCastException e)
				{
					throw new RenderException(string.Format("Parser not found for type '{0}'.", type.FullName), e);
				}
			}

			// Normal processing for all other values types...
			bool handled = false;
			IValueParser parser = null;
			object targetValue = null;
			// A Bitmap request, for example, has no entry of its own, so the walk reaches Image
			// and calls ImageParser with the original Bitmap type. In strict mode the walk stops
			// after the exact type.
			for (Type t = type; t != null; t = t.BaseType)
			{
				if (s_parsers.TryGetValue(t, out parser))
				{
					targetValue = parser.Parse(type, value, context, ref handled);
					if (handled)
					{
						return targetValue;
					}
				}
				if (strict)
				{
					break;
				}
			}
			// Reached when no parser along the chain set handled.
			throw new RenderException(string.Format("Parser not found for type '{0}'.", type.FullName));
		}
		public static Delegate Parse(Type type, object target, string method)
		{
			// Binds the named method on target to the given delegate type; CreateDelegate throws
			// if no matching method exists.
			return Delegate.CreateDelegate(type, target, method);
		}
		
		#region Helper methods
		internal static string GetResourceName(string value, RenderContext context, out string namespaceName)
		{
			// The search starts at 1 so the prefix character itself is skipped.
			int nsIndex = value.IndexOf(':', 1);
			namespaceName = null;
			// "#Title" gives "Title" with no namespace, and "#:Title" also gives "Title".
			// "#ui:Title" gives prefix "ui", which is resolved through context or, without a
			// context, used as-is, and then returns "Title".
			switch (nsIndex)
			{
				case -1:
					return value.Substring(1);
				case 0:
					return value.Substring(2);
				case 1:
					return value.Substring(2);
				default:
					string nsPrefix = value.Substring(1, nsIndex - 1);
					if (context == null)
					{
						namespaceName = nsPrefix;
					}
					else
					{
						namespaceName = context.LookupNamespace(nsPrefix);
						if (namespaceName == null)
						{
							throw new ArgumentException(string.Format("Namespace prefix '{0}' not found.", nsPrefix), "value");
						}
					}
					return value.Substring(nsIndex + 1);
			}
		}
		#endregion
	}
}
