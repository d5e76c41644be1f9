/*
 * Typed wrappers over System.Enum, so callers get T back instead of object. T is unconstrained, so
 * every call except HasFlag throws ArgumentException at run time when T is not an enum.
 */
using System;
namespace FenriNor.Forms
{
	public static class Enum<T>
	{
		// String to T helpers

		public static T Parse(string value)
		{
			return (T)Enum.Parse(typeof(T), value, false);
		}

		public static T Parse(string value, bool ignoreCase)
		{
			return (T)Enum.Parse(typeof(T), value, ignoreCase);
		}

		// Type mapping helpers

		public static string[] GetNames()
		{
			return Enum.GetNames(typeof(T));
		}
		public static T[] GetValues()
		{
			return (T[])Enum.GetValues(typeof(T));
		}
		public static Type GetUnderlyingType()
		{
			return Enum.GetUnderlyingType(typeof(T));
		}

		// Utility methods

		public static bool IsDefined(object value)
		{
			return Enum.IsDefined(typeof(T), value);
		}
		public static object ToObject(object value)
		{
			return Enum.ToObject(typeof(T), value);
		}
		public static bool HasFlag(object value, object flag)
		{
			// Both operands are widened to Int64, and every bit of the flag must be set: value 5
			// with flag 4 gives 5 & 4 = 4, so the result is true. A flag of 0 always returns true.
			unchecked
			{
				return (Convert.ToInt64(value) & Convert.ToInt64(flag)) == Convert.ToInt64(flag);
			}
		}
	}
}
