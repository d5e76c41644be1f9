/*
 * Loads an XML style sheet and resolves styles for a control type by merging matching elements in
 * a fixed order, with later merges overwriting earlier attribute values. Load must run before
 * GetStyle, because resolution reads the loaded document, its root strict flag and the prefixes it
 * declares. GetStyle collects the type and, outside strict mode, its base types up to Component,
 * then merges wildcard and type elements from the most base type to the most derived through the
 * MergeStyle overloads. Results are cached per name and inheritance flag, and callers always
 * receive a copy.
 */
using System.Xml;
using System.Text;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace FenriNor.Forms
{
	public class StyleSheet
	{
		#region Constants
		private const char PROPERTY_DELIMITER = '.';
		private const char XML_NAMESPACE_DELIMITER = ':';
		private const string STYLE_NAMESPACE = "FenriNor.Forms.Styles";

		public const string STYLE_PROPERTY_BASE = "Base";
		public const string STYLE_PROPERTY_STRICT = "Strict";
		public const string STYLE_WILDCARD = "_";
		public const string STYLE_TYPE_DELIMITER = ".";
		public const string STYLE_IGNORE_VALUE = "~";
		#endregion

		#region Fields
		private static readonly Type ComponentType = typeof(Component);
		private static readonly string XML_NAMESPACE_PREFIX = Renderer.XML_NAMESPACE_PREFIX;

		private string m_name;
		private bool m_strictMode = false;
		private readonly XmlDocument m_document = new XmlDocument();
		private readonly Dictionary<string, Style> m_styleCache = new Dictionary<string, Style>();
		/// <summary>
		/// These defaults hold until Load replaces them with names built from the prefix the
		/// document declares for the styles namespace.
		/// </summary>
		private string m_stylePrefix = XML_NAMESPACE_PREFIX;
		private string m_stylePropertyBase = (XML_NAMESPACE_PREFIX + XML_NAMESPACE_DELIMITER.ToString() + STYLE_PROPERTY_BASE);
		private string m_stylePropertyStrict = (XML_NAMESPACE_PREFIX + XML_NAMESPACE_DELIMITER.ToString() + STYLE_PROPERTY_STRICT);
		#endregion

		#region Constructors
		public StyleSheet()
		{
			m_document = new XmlDocument();
		}

		public StyleSheet(XmlNameTable nt)
		{
			m_document = new XmlDocument(nt);
		}
		#endregion

		#region Properties
		public string StyleSheetName
		{
			get
			{
				return m_name;
			}
		}

		public bool StrictMode
		{
			get
			{
				return m_strictMode;
			}
		}
		#endregion

		#region Methods
		public void Load(string location)
		{
			using (XmlReader reader = Renderer.GetResourceReader(location))
			{
				m_document.Load(reader);
			}
			m_name = location;
			// The comparison ignores case, so strict="TRUE" also turns strict mode on.
			m_strictMode = m_document.DocumentElement.GetAttribute("strict").Equals("true", StringComparison.InvariantCultureIgnoreCase);

			// When the document declares no prefix for the styles namespace, this is empty and the
			// Base and Strict names become null, which turns off Base inheritance and per-element
			// strict checks.
			m_stylePrefix = m_document.DocumentElement.GetPrefixOfNamespace(STYLE_NAMESPACE);
			m_stylePropertyBase = m_stylePrefix.Length == 0 ? null : (m_stylePrefix + XML_NAMESPACE_DELIMITER.ToString() + STYLE_PROPERTY_BASE);
			m_stylePropertyStrict = m_stylePrefix.Length == 0 ? null : (m_stylePrefix + XML_NAMESPACE_DELIMITER.ToString() + STYLE_PROPERTY_STRICT);
		}

		public Style GetStyle(Type type, object target, string styleName)
		{
			return GetStyle(type, target, styleName, true);
		}

		public Style GetStyle(Type type, object target, string styleName, bool includeInheritedStyles)
		{
			Style currentStyle = null;
			// The trailing "+" keeps inherited and non-inherited lookups of the same style apart
			// in the cache.
			var key = Style.GetFullName(type, styleName) + (includeInheritedStyles ? "+" : "");
			
			if (!m_styleCache.TryGetValue(key, out currentStyle))
			{
				// base class wildcard style
				List<Type> types = new List<Type>(6);
				types.Add(type);
				currentStyle = new Style(type, styleName);
				// Unprefixed wildcard elements are merged first, so every later and more specific
				// element overrides them. exactType is false here, so wildcard elements marked
				// Strict are skipped.
				MergeStyle(null, STYLE_WILDCARD, styleName, currentStyle, includeInheritedStyles, false);

				if (!m_strictMode 
					&& target is Component)
				{
					// base class styles
					var baseType = type.BaseType;
					// Stops at Component, which is itself excluded from the list.
					while (baseType != ComponentType)
					{
						types.Add(baseType);
						baseType = baseType.BaseType;
					}
				}
				string prefix, lastPrefix = "";

				// Walks from the most base type to the requested type, so derived styles overwrite
				// base ones. A type whose namespace has no declared prefix contributes nothing.
				for (int i = types.Count - 1; i > -1; i--)
				{
					Type baseType = types[i];

					prefix = m_document.DocumentElement.GetPrefixOfNamespace(baseType.Namespace);
					if (prefix.Length > 0)
					{
						// A prefix's wildcard is merged once per run of consecutive types that
						// share it, before the first type of the run. For types A and B under
						// prefix f with style Big, the order is f:_, f:_.Big, f:A, f:A.Big, f:B,
						// f:B.Big.
						if (prefix != lastPrefix)
						{
							// exactType is true only for the requested type, which lets its
							// elements apply even when they are marked Strict.
							MergeStyle(prefix, STYLE_WILDCARD, styleName, currentStyle, includeInheritedStyles, baseType == type);
						}
						MergeStyle(prefix, baseType.Name, styleName, currentStyle, includeInheritedStyles, baseType == type);
					}
					lastPrefix = prefix;
				}

				// cache style
				m_styleCache.Add(key, currentStyle);
			}

			// return a copy of the style by creating a new style
			return new Style(currentStyle);
		}

		private void MergeStyle(string namespacePrefix, string typeName, string styleName, Style currentStyle, bool exactType)
		{
			MergeStyle(namespacePrefix, typeName, styleName, currentStyle, false, exactType);
		}

		/// <summary>
		/// Merges the type element and then the type-plus-instance element, so instance values win.
		/// Prefix f, type Button and style Big give f:Button and then f:Button.Big; without a
		/// prefix the names are bare.
		/// </summary>
		private void MergeStyle(string namespacePrefix, string typeName, string styleName, Style currentStyle, bool recursive, bool exactType)
		{
			// start with class style name
			StringBuilder qualifiedStyleName = new StringBuilder();
			if (namespacePrefix != null && namespacePrefix.Length > 0)
			{
				qualifiedStyleName
					.Append(namespacePrefix)
					.Append(XML_NAMESPACE_DELIMITER);
			}
			qualifiedStyleName.Append(typeName);

			MergeStyle(qualifiedStyleName.ToString(), currentStyle, recursive, exactType);

			// Then apply the instance style
			if (!string.IsNullOrEmpty(styleName))
			{
				qualifiedStyleName
					.Append(PROPERTY_DELIMITER)
					.Append(styleName);
			}
			MergeStyle(qualifiedStyleName.ToString(), currentStyle, recursive, exactType);
		}

		private bool MergeStyle(string qualifiedStyleName, Style currentStyle, bool recursive, bool exactType)
		{
			var found = false;
			// GetElementsByTagName matches anywhere in the document, in document order, so an
			// element name that appears more than once merges each occurrence, with later ones
			// overriding earlier ones.
			foreach (XmlElement styleElement in m_document.DocumentElement.GetElementsByTagName(qualifiedStyleName))
			{
				// An element marked Strict="true" applies only to exactly the requested type, not
				// when it is reached through a base type or a wildcard.
				if (exactType
                    || m_stylePropertyStrict == null 
                    || !styleElement.GetAttribute(m_stylePropertyStrict).Equals("true", StringComparison.OrdinalIgnoreCase))
				{
					// recurse
					if (recursive && m_stylePropertyBase != null)
					{
						// Base holds a qualified element name that is merged before this element's
						// own attributes, so the element overrides what it inherits. Chains of
						// Base references are followed with the same exactType.
						string baseStyle = styleElement.GetAttribute(m_stylePropertyBase);
						if (baseStyle.Length > 0)
						{
							MergeStyle(baseStyle, currentStyle, recursive, exactType);
						}
					}


                    // get the attributes
                    var itemCount = styleElement.Attributes.Count;

                    for (int i = 0; i < itemCount; i++)
                    {
                        var styleAttribute = styleElement.Attributes[i];
                        // Attributes carrying the renderer's namespace prefix are not style values
                        // and are skipped.
                        if (!styleAttribute.Prefix.Equals(XML_NAMESPACE_PREFIX))
                        {
                            // A "~" value removes a property set by an earlier merge instead of
                            // storing the value.
                            if (styleAttribute.Value.Equals(STYLE_IGNORE_VALUE, StringComparison.Ordinal))
                            {
                                // remove it
                                currentStyle.Remove(styleAttribute.Name);
                            }
                            else
                            {
                                // overwrite or add
                                currentStyle[styleAttribute.Name] = styleAttribute.Value;
                            }
                        }
                    }

					found = true;
				}
			}
			return found;
		}
		#endregion
	}
}
