/*
 * Wraps one public property or event of an object so callers can read its name, member type and
 * value in one shape. Properties are read and written by reflection on the stored instance. Events
 * report their handler type, always yield null from Value and ignore writes. The string
 * constructor resolves the member by name and rejects unknown names, while the copy constructor
 * reuses the same instance and member references.
 */
using System;
using System.Reflection;

namespace FenriNor.Forms
{
	public class PropertyContext
	{
		public PropertyContext(PropertyContext property)
		{
			m_instance = property.m_instance;
			m_property = property.m_property;
			m_isProperty = property.m_isProperty;
			m_propertyType = property.m_propertyType;
		}
		public PropertyContext(PropertyInfo property, object o)
		{
			m_instance = o;
			m_property = property;
			m_propertyType = property.PropertyType;
		}
		public PropertyContext(EventInfo property, object o)
		{
			m_instance = o;
			m_property = property;
			m_propertyType = property.EventHandlerType;
			m_isProperty = false;
		}
		public PropertyContext(string property, object o)
		{
			Type type = o.GetType();

			// Public instance and static members are both searched; when the match is an event,
			// m_isProperty is switched off so Value stays inert.
			if (Reflector.GetTypeMember(type, property, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, out m_property))
			{
				switch (m_property.MemberType)
				{
					case MemberTypes.Property:
						m_propertyType = ((PropertyInfo)m_property).PropertyType;
						break;
					case MemberTypes.Event:
						m_propertyType = ((EventInfo)m_property).EventHandlerType;
						m_isProperty = false;
						break;
				}
			}

			// Reached when no public member of that name exists on the runtime type of o.
			if (m_property == null)
			{
				throw new ArgumentException(string.Format("Public member '{0}' on type '{1}' not found.", property, type.FullName));
			}

			m_instance = o;
		}
		public object Instance
		{
			get { return m_instance; }
		}
		public string Name
		{
			get { return m_property.Name; }
		}
		public Type Type
		{
			get { return m_propertyType; }
		}
		public object Value
		{
			get
			{
				return (m_isProperty) ? ((PropertyInfo)m_property).GetValue(m_instance, null) : null;
			}
			set
			{
				if (m_isProperty)
				{
					((PropertyInfo)m_property).SetValue(m_instance, value, null);
				}
			}
		}
		private readonly object m_instance;
		private readonly MemberInfo m_property;
		private readonly Type m_propertyType;
		/// <summary>
		/// Starts true through the initializer, so only the event paths have to clear it.
		/// </summary>
		private readonly bool m_isProperty = true;
	}
}
