/*
 * Parses color text in four forms: '#' followed by hex digits, '$' for a SystemColors member,
 * "Empty", or the name of a public static color property on the requested type. Empty or null text
 * yields Color.Empty. Text starting with '!' or '^' is left unhandled for other resolvers.
 */
namespace FenriNor.Forms
{
	using System;
	using System.Drawing;
	using System.Reflection;
	using System.Windows.Forms;

	public class ColorParser : IValueParser
	{
		private static readonly Type ColorType = typeof(Color);
		private static readonly Type SystemColorType = typeof(SystemColors);

		public object Parse(Type type, string value, RenderContext context, ref bool handled)
		{
			if (value != null && value.Length > 0)
			{
				switch (value[0])
				{
					case TypeParser.EMBEDDED_RESOURCE_PREFIX:
						handled = true;
						uint argb = uint.Parse(value.Substring(1), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
						// Text of up to seven characters gets full alpha added: "#FF0000" becomes
						// 0xFFFF0000, opaque red, while "#80FF0000" keeps its 0x80 alpha.
						return Color.FromArgb((int)((value.Length > 7) ? argb : 0xFF000000 + argb));
					case TypeParser.STATIC_MEMBER_PREFIX:
						type = SystemColorType;
						value = value.Substring(1);
						// Reuses the member lookup below, but against SystemColors, so "$Control"
						// gives SystemColors.Control.
						goto default;
					case TypeParser.CONTROLLER_PREFIX:
					case TypeParser.SHARED_RESOURCE_PREFIX:
						// Let resolvers parse it...
						break;
					default:
						if (value.Equals("Empty", StringComparison.Ordinal))
						{
							handled = true;
							return Color.Empty;
						}
						else
						{
							MemberInfo member;
							if (Reflector.GetTypeMember(type, value, BindingFlags.Public | BindingFlags.Static, out member))
							{
								PropertyInfo info = (PropertyInfo)member;
								// Only static properties returning Color are accepted; any other
								// name falls through unhandled.
								if (Reflector.Is(info.PropertyType, ColorType))
								{
									handled = true;
									return info.GetValue(null, null);
								}
							}
						}
						break;
				}
			}
			else
			{
				handled = true;
				return Color.Empty;
			}
			return null;
		}
	}
}
