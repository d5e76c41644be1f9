/*
 * Resolves string values for markup: text starting with '#' is looked up as a string resource, and
 * "##" escapes a literal '#'. Any other text returns null with handled left false, so TypeParser
 * moves on to the next parser.
 */
namespace FenriNor.Forms
{
	using System;

	public class StringParser : IValueParser
	{
		public object Parse(Type type, string value, RenderContext context, ref bool handled)
		{
			if (value != null && value.Length > 0)
			{
				char firstChar = value[0];

				switch (firstChar)
				{
					case TypeParser.EMBEDDED_RESOURCE_PREFIX:
						handled = true;
						if (value.Length > 1)
						{
							// "##Save" returns "#Save" without any resource lookup.
							if (value[1].Equals(value[0]))
							{
								return value.Substring(1);
							}
						}

						string namespaceName;
						string resourceName = TypeParser.GetResourceName(value, context, out namespaceName);
						return Reflector.GetStringResource(resourceName, namespaceName);
				}
			}
			return null;
		}
	}
}
