/*
 * Presents a dictionary to data binding as a single object whose properties are its keys. Each key
 * becomes a read-only property named by the key's ToString, and its value is looked up in the
 * dictionary. The descriptor collection is built lazily from the current keys and cached; the
 * hiding indexer setter, Add, Remove and Clear drop the cache so the next request rebuilds it.
 * ITypedList and ICustomTypeDescriptor both return that same collection, so grids and simple
 * bindings see identical columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace FenriNor.Forms
{
    public class BindableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ITypedList, ICustomTypeDescriptor
    {
        /// <summary>
        /// Binds one key; the property name is the key's ToString text, so key 42 becomes property
        /// "42".
        /// </summary>
        public class ExtendedPropertyDescriptor : PropertyDescriptor
        {
            private readonly TKey m_key;

            public ExtendedPropertyDescriptor(TKey key)
                : base(key.ToString(), null)
            {
                m_key = key;
            }

            #region PropertyDescriptor Overrides

            public override Type ComponentType
            {
                get { return typeof(Dictionary<TKey, TValue>); }
            }

            public override Type PropertyType
            {
                get { return typeof(TValue); }
            }

            public override bool IsReadOnly
            {
                get { return true; }
            }

            /// <summary>
            /// The component must be a Dictionary with the same type arguments, otherwise
            /// NotSupportedException is thrown. A key removed since this descriptor was built makes
            /// the indexer throw KeyNotFoundException.
            /// </summary>
            public override object GetValue(object component)
            {
                if (!(component is Dictionary<TKey, TValue>))
                {
                    throw new NotSupportedException();
                }
                return ((Dictionary<TKey, TValue>)component)[m_key];
            }

            /// <summary>
            /// Writes through the base Dictionary indexer, which does not touch this class's
            /// descriptor cache; the value must cast to TValue.
            /// </summary>
            public override void SetValue(object component, object value)
            {
                if (!(component is Dictionary<TKey, TValue>))
                {
                    throw new NotSupportedException();
                }
                ((Dictionary<TKey, TValue>)component)[m_key] = (TValue)value;
            }

            public override Boolean CanResetValue(Object component)
            {
                return false;
            }

            public override void ResetValue(Object component)
            {
                ((Dictionary<TKey, TValue>)component)[m_key] = default(TValue);
            }

            public override Boolean ShouldSerializeValue(Object component)
            {
                return false;
            }

            #endregion PropertyDescriptor Overrides
        }

        /// <summary>
        /// Null means stale or never built; only GetExtendedProperties fills it.
        /// </summary>
        PropertyDescriptorCollection m_propertyDescriptorCollectionCache;

        /// <summary>
        /// Array size and order follow Count and Keys at the moment of the first call, so keys "a"
        /// and "b" give two properties in that enumeration order.
        /// </summary>
        PropertyDescriptorCollection GetExtendedProperties()
        {
            if (m_propertyDescriptorCollectionCache == null)
            {
                PropertyDescriptor[] props = new PropertyDescriptor[Count];
                Int32 i = 0;
                foreach (TKey key in Keys)
                {
                    props[i] = new ExtendedPropertyDescriptor(key);
                    i++;
                }

                m_propertyDescriptorCollectionCache = new PropertyDescriptorCollection(props);
            }

            return m_propertyDescriptorCollectionCache;
        }

        /// <summary>
        /// Clearing the old collection also empties it for any binder that still holds a reference,
        /// before the field is nulled to force a rebuild.
        /// </summary>
        void ClearExtendedPropertiesCache()
        {
            if (m_propertyDescriptorCollectionCache != null)
            {
                m_propertyDescriptorCollectionCache.Clear();
                m_propertyDescriptorCollectionCache = null;
            }
        }

        /// <summary>
        /// These members hide rather than override the Dictionary ones. Only calls through a
        /// BindableDictionary reference clear the cache; calls through a Dictionary or IDictionary
        /// reference go to the base directly.
        /// </summary>
        public new TValue this[TKey key]
        {
            get
            {
                return base[key];
            }
            set
            {
                // Cleared even when the key already exists and the set of keys is unchanged.
                ClearExtendedPropertiesCache();
                base[key] = value;
            }
        }

        public new void Add(TKey key, TValue value)
        {
            ClearExtendedPropertiesCache();
            base.Add(key, value);
        }

        public new bool Remove(TKey key)
        {
            ClearExtendedPropertiesCache();
            return base.Remove(key);
        }

        public new void Clear()
        {
            ClearExtendedPropertiesCache();
            base.Clear();
        }

        #region ITypedList Members

        /// <summary>
        /// With accessors, only the last one is used. Its value, read from this dictionary, is
        /// described by TypeDescriptor, which lets a binder drill into a nested value.
        /// </summary>
        PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            if (listAccessors == null || listAccessors.Length == 0)
            {
                return GetExtendedProperties();
            }
            else
            {
                return TypeDescriptor.GetProperties(listAccessors[listAccessors.Length - 1].GetValue(this));
            }
        }

        string ITypedList.GetListName(PropertyDescriptor[] listAccessors)
        {
            // Returns the same name for every accessor path, for example "String" when TValue is
            // string.
            return typeof(TValue).Name;
        }

        #endregion


        #region ICustomTypeDescriptor Members

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            return new AttributeCollection(null);
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return null;
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return null;
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return null;
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return null;
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return null;
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return null;
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return new EventDescriptorCollection(null);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return new EventDescriptorCollection(null);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return ((ICustomTypeDescriptor)this).GetProperties(null);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored; the key properties are returned in every case.
            return GetExtendedProperties();
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor propertyDescriptor)
        {
            // Returning the dictionary itself is what lets each descriptor's GetValue receive the
            // Dictionary it expects.
            return this;
        }

        #endregion        
    }
}
