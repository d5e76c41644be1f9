/*
 * Resolves markup attribute strings that start with a reference prefix into live objects and
 * returns every other string unchanged. A caret reads from the display's resource dictionary. A
 * dollar sign reads a static member of a named type. An exclamation mark reads from the screen's
 * controller object. All three hand the member path after the prefix to GetNestedMemberValue,
 * which walks dotted members and bracketed indexers one segment at a time through GetMemberValue.
 * Parse always reports the value as handled, even when it returns it unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace FenriNor.Forms
{
	public class ObjectParser : IValueParser
	{
		private const char PROPERTY_DELIMITER = '.';
		private const char INDEXER_DELIMITER_START = '[';
		private const char INDEXER_DELIMITER_END = ']';
		private static readonly string NullValue = '$' + "Null";

		public object Parse(Type type, string value, RenderContext context, ref bool handled)
		{
			handled = true;

			// A null or empty value skips the switch and comes back as it is.
			if (value != null && value.Length > 0)
			{
				switch (value[0])
				{
					case '^':
						int indexOf;
						object retVal;
						
						// The resource key runs from the caret to the first dot; a missing key
						// throws, and a null resource is returned without walking any path.
						if ((retVal = context.Display.Resources[value.Substring(1).Split(PROPERTY_DELIMITER)[0]]) != null)
						{
							// A dot after the prefix means the text after the first dot is read
							// from the resource's public instance members.
							if ((indexOf = value.IndexOf(PROPERTY_DELIMITER, 1)) > 1)
								retVal = GetNestedMemberValue(retVal.GetType(), value.Substring(indexOf + 1), retVal, BindingFlags.Public | BindingFlags.Instance);
						}
						return retVal;

					case '$':
						indexOf = value.IndexOf(':');
						// Searches backwards from the end but never past a namespace colon, so the
						// last dot separates the type name from the member. Example:
						// "$System.DateTime.Now" gives type "System.DateTime" and member "Now",
						// while "$sys:DateTime.Now" looks up the prefix "sys" and qualifies
						// "DateTime" with it.
						int propertyDelimiter = value.LastIndexOf(PROPERTY_DELIMITER, value.Length - 1, value.Length - Math.Max(indexOf, 0));

						// A value with no dot after the prefix, or "$Null" in any letter case,
						// yields null.
						if (propertyDelimiter <= 1 || value.Equals(ObjectParser.NullValue, StringComparison.OrdinalIgnoreCase))
							return null;

						string nameSpace, typeName;

						if (indexOf > 1)
						{
							nameSpace = context.LookupNamespace(value.Substring(1, indexOf - 1));
							typeName = Reflector.GetQualifiedTypeName(nameSpace, value.Substring(indexOf + 1, propertyDelimiter - indexOf - 1));
						}
						else
						{
							typeName = value.Substring(1, propertyDelimiter - 1);
						}

						Type staticType;

						// A type name that cannot be resolved is an error rather than a literal
						// string.
						if ((staticType = Reflector.GetType(typeName)) == null)
							throw new MissingMemberException(string.Format("Unknown type '{0}'.", typeName));

						// The instance passed is null, so only a static member can be read here.
						return GetNestedMemberValue(staticType, value.Substring(propertyDelimiter + 1), null, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);

					case '!':
						// A bare "!" yields the controller itself.
						if (value.Length == 1)
							return context.Controller;

						// Only this path allows non-public members, and only for its first
						// segment.
						return GetNestedMemberValue(context.ControllerType, value.Substring(1), context.Controller, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
				}
			}
			return value;
		}
		/// <summary>
		/// Walks a dot-separated path, reading each segment from the previous result and moving on
		/// to that result's runtime type. Example: "Rows[1][Name]" reads member Rows, then indexes
		/// the result with "1", then indexes that result with "Name".
		/// </summary>
		private static object GetNestedMemberValue(Type type, string memberPath, object instance, BindingFlags flags)
		{
			int indexStart;
			int index = 0;
			string indexElement;
			bool useIndexer = false;
			PropertyInfo indexPropInfo = null;
			
			foreach (string memberName in memberPath.Split(PROPERTY_DELIMITER))
			{
				indexStart = memberName.IndexOf(INDEXER_DELIMITER_START);

				if (indexStart == -1)
				{
					instance = GetMemberValue(type, memberName, instance, flags);
					// A null member ends the path, so "Tag" or "Tag.Name" on a null Tag gives null.
					if (instance == null)
						return null;
					type = instance.GetType();
				}
				else
				{
					instance = GetMemberValue(type, memberName.Substring(0, indexStart), instance, flags);

					// Indexer lookup order is a custom type descriptor's property by name, then an
					// IList by integer position, then an IDictionary by string key, and otherwise
					// a one-parameter default indexer found by reflection.
					do
					{
						index = memberName.IndexOf(INDEXER_DELIMITER_END, indexStart);
						indexElement = memberName.Substring(indexStart + 1, index - indexStart - 1);

						if (instance == null)
							throw new NullReferenceException(string.Format("Member '{0}' on type '{1}' returned null.", memberName.Substring(0, indexStart), type.FullName));
						
						if (instance is ICustomTypeDescriptor)
						{
							PropertyDescriptorCollection properties = ((ICustomTypeDescriptor)instance).GetProperties();
							instance = properties[indexElement].GetValue(instance);
						}
						else if (instance is IList)
						{
							// int.Parse throws FormatException for a non-numeric element.
							instance = ((IList)instance)[int.Parse(indexElement)];
						}
						else if (instance is IDictionary)
						{
							instance = ((IDictionary)instance)[indexElement];
						}
						else
						{
							useIndexer = false;

							foreach (PropertyInfo prop in instance.GetType().GetDefaultMembers())
							{
								if (prop != null)
								{
									ParameterInfo[] indexParams = prop.GetIndexParameters();

									if (indexParams.Length == 1)
									{
										Type indexType = indexParams[0].ParameterType;

										// An int indexer is only remembered here and is called
										// after the loop with the parsed element. A string indexer
										// is called at once, and an exception thrown inside it is
										// ignored so the search continues.
										if (indexType == Reflector.IntType)
										{
											indexPropInfo = prop;
											useIndexer = true;
										}
										else
										{
											if (indexType == Reflector.StringType)
											{
												try
												{
													instance = prop.GetValue(instance, new object[] { indexElement });
													useIndexer = true;
													indexPropInfo = null;
												}
												catch (TargetInvocationException)
												{
												}
											}
										}
									}
								}
							}

							if (indexPropInfo != null)
							{
								instance = indexPropInfo.GetValue(instance, new object[] { int.Parse(indexElement) });
							}
							else if (useIndexer == false)
							{
								throw new MissingMemberException(string.Format("Type '{0}' does not contain a valid indexer.", instance.GetType().FullName));
							}
						}

						// Looks for another opening bracket after the closing one, so chained
						// indexers are applied from left to right.
						indexStart = memberName.IndexOf(INDEXER_DELIMITER_START, index + 1);
						type = instance.GetType();
					}
					while (indexStart > 0);
				}
				// NonPublic is passed in only by the "!" path.
				flags &= ~BindingFlags.NonPublic; // only the first element in the path may be non-public
			}
			return instance;
		}
		/// <summary>
		/// Reads a field or property found by Reflector.GetTypeMember. Any other member kind, or no
		/// match at all, throws MissingMemberException naming both the type and the member.
		/// </summary>
		private static object GetMemberValue(Type type, string memberName, object instance, BindingFlags flags)
		{
			MemberInfo member;

			if (Reflector.GetTypeMember(type, memberName, flags, out member))
			{
				switch (member.MemberType)
				{
					case MemberTypes.Field:
						return ((FieldInfo)member).GetValue(instance);

					case MemberTypes.Property:
						return ((PropertyInfo)member).GetValue(instance, null);
				}
			}
			throw new MissingMemberException(string.Format("Type '{0}' does not contain the property or field '{1}'.", type.FullName, memberName));
		}
	}
}
