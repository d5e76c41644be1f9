using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Data.Linq;
using System.Web.UI;
namespace ValmeVel.Common
{

    /// <summary>
    /// Extension methods for view state storage, data conversion and code string handling.
    /// </summary>
   
    public static class  Extensions
    {
        /// <summary>
        /// Generic LoadFromViewState method for loading primitive types or generic objects from ViewState collection.
        /// In case of primitive types performs proper conversion so they could be easly added to data table without need 
        /// to convert them to string manually. This interface do not support TypeConverter class and implements its own 
        /// conversion mechanism.
        /// </summary>
        /// <typeparam name="T">Type of object to be returned. Type must be primitive typ (double,int, byte, string)</typeparam>
        /// <param name="viewstate">ViewState collection</param>
        /// <param name="key">Key of stored value in the ViewState</param>
        /// <returns>Object of type T from ViewState collection with given key</returns>
        public static T LoadFromViewState<T>(this StateBag viewstate, string key)
        {
            return viewstate.LoadFromViewState<T>(key, null);
        }

      
        /// <summary>
        /// Generic LoadFromViewState method for loading primitive types or generic objects from ViewState collection.
        /// In case of primitive types performs proper conversion so the could be easly added to data table without need 
        /// to convert them to string manually. This interface do not support TypeConverter class and implements its own 
        /// conversion mechanism.
        /// </summary>
        /// <typeparam name="T">Type of object to be returned. Type must be primitive typ (double,int, byte, string)</typeparam>
        /// <param name="viewstate">ViewState collection</param>
        /// <param name="key">Key of stored value in the ViewState</param>
        /// <param name="defaultvalue">Object to be returned if ViewState does not contain object stored by given key</param>
        /// <returns>Object of type T from ViewState collection with given key </returns>
        public static T LoadFromViewState<T>(this StateBag viewstate, string key, object defaultvalue)
        {
            if (typeof(T) == typeof(Guid))
            {
                if (viewstate[key] == null)
                {
                    if (defaultvalue == null)
                    {
                        return (T)(object)Guid.Empty;
                    }
                    else
                    {
                        return (T)defaultvalue;
                    }
                }
                else
                {
                    return (T)(object)(new Guid(viewstate[key].ToString()));
                }
            }
            else if (typeof(T) == typeof(double))
            {
                if (viewstate[key] == null)
                {
                    if (defaultvalue == null)
                    {
                        return (T)(object)double.Parse("0");
                    }
                    else
                    {
                        return (T)(object)Convert.ToDouble(defaultvalue);
                    }
                }
                else
                {
                    return (T)(object)double.Parse(viewstate[key].ToString());
                }
            }
            else if (typeof(T) == typeof(int))
            {
                if (viewstate[key] == null)
                {
                    if (defaultvalue == null)
                    {
                        return (T)(object)int.Parse("0");
                    }
                    else
                    {
                        return (T)defaultvalue;
                    }
                }
                else
                {
                    return (T)(object)int.Parse(viewstate[key].ToString());
                }
            }
            else if (typeof(T) == typeof(byte))
            {
                if (viewstate[key] == null)
                {
                    if (defaultvalue == null)
                    {
                        return (T)(object)byte.Parse("0");
                    }
                    else
                    {
                        return (T)defaultvalue;
                    }
                }
                else
                {
                    return (T)(object)byte.Parse(viewstate[key].ToString());
                }
            }
            else if (typeof(T) == typeof(bool))
            {
                if (viewstate[key] == null)
                {
                    if (defaultvalue == null)
                    {
                        return (T)(object)false;
                    }
                    else
                    {
                        return (T)defaultvalue;
                    }
                }
                else
                {
                    return (T)(object)bool.Parse(viewstate[key].ToString());
                }
            }
            else if (typeof(T) == typeof(DateTime))
            {
                if (viewstate[key] == null)
                {
                    if (defaultvalue == null)
                    {


                        return (T)(Object)DateTime.MinValue;
                    }
                    else
                    {
                        return (T)defaultvalue;
                    }
                }
                else
                {
                    return (T)(object)DateTime.Parse(viewstate[key].ToString());
                }
            }
            else if (typeof(T) == typeof(System.Web.UI.WebControls.Unit))
            {
                if (viewstate[key] == null)
                {
                    if (defaultvalue == null)
                    {
                        return (T)(object)System.Web.UI.WebControls.Unit.Empty;
                    }
                    else
                    {
                        return (T)defaultvalue;
                    }
                }
                else
                {
                    return (T)(object)System.Web.UI.WebControls.Unit.Parse(viewstate[key].ToString());
                }
            }
            else // generic types
            {
                if (viewstate[key] == null)
                {
                    if (defaultvalue == null)
                    {
                        return (T)(object)null;
                    }
                    else
                    {
                        return (T)defaultvalue;
                    }
                }
                else
                {
                    return (T)viewstate[key];
                }
            }

        }


        /// <summary>
        /// Conversion extension method for converting BCP to string if ViewState is regenerated and not rendered correctly
        /// after postback(When string decoded back to byte array encoding is lost).
        /// </summary>
        /// <param name="binary">Input BCP code</param>
        /// <returns></returns>
        public static string ToASCIIString(this System.Data.Linq.Binary binary)
        {
            return System.Text.Encoding.ASCII.GetString(binary.ToArray());
        }



        /// <summary>
        /// Generic SaveToViewState method for storing primitive types in ViewState collection.
        /// In case of Double data types it performs conversion using various string formating options 
        /// so result string could be correctly converted back to double for database operations.
        /// This interface do not support TypeConverter class and implements its own
        /// conversion mechanism.
        /// </summary>
        /// <param name="viewstate">ViewState collection</param>
        /// <param name="key">Object key</param>
        /// <param name="value">Object to be serialized in  ViewState collection</param>
        public static void SaveToViewState(this StateBag viewstate, string key, object value)
        {
            if (value != null && value.GetType() == typeof(double))
            {
                viewstate[key] = ((double)value).ToString("R");
            }
            else
            {
                viewstate[key] = value;
            }
        }
        
        /// <summary>
        /// Adds the Guid to a list keyed by display name. A name already in the list gets the Guid
        /// appended, so two items with the same localized name both stay.
        /// </summary>
        public static void AddByDisplayName(this System.Collections.SortedList list, string name, Guid guid)
        {
            if (list.ContainsKey(name))
            {
                name = name + " (" + guid + ")";
            }
            list.Add(name, guid);
        }

        /// <summary>
        /// Generic method for generation DataTable from target type usually bussines object with containt multiple CodeIdDescription objecs.
        /// </summary>
        /// <typeparam name="T">Type of objects stored in IEnumerable list</typeparam>
        /// <param name="data">List of objects</param>
        /// <returns>DataTable</returns>
        public static System.Data.DataTable ToDataTable<T>(this IEnumerable<T> data)
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
            DataTable table = new DataTable();
            for (int i = 0; i < properties.Count; i++)
            {
                PropertyDescriptor descriptor = properties[i];
                Type t = descriptor.PropertyType;
                if (t.IsGenericType && t.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                {
                    t = Nullable.GetUnderlyingType(t);
                }
                table.Columns.Add(descriptor.Name, t);
            }
            object[] values = new object[properties.Count];
            foreach (T item in data)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = properties[i].GetValue(item);
                }
                table.Rows.Add(values);
            }
            return table;
        }





        /// <summary>
        /// Extension for removing unwanted characters from code string.
        /// </summary>
        /// <param name="originalString">String from which characters should be removed</param>
        /// <param name="charactes">Characters that should be removed</param>
        /// <returns>Input string with removed characters</returns>
        public static string RemoveCharacters(this string originalString, params char[] charactes)
        {
            if (string.IsNullOrEmpty(originalString))
                return originalString;
            var sb = new StringBuilder();
            foreach (char c in originalString )
            {
                if (!charactes.Contains(c))
                    sb.Append(c);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Removes dashes, underscores and whitespace characters from input string
        /// </summary>
        /// <param name="originalString">Input original string</param>
        /// <returns>Input string with dashes, underscores and whitespace removed</returns>
        public static string RemoveNoiseCharsFromCodes(this string originalString)
        {
            return RemoveCharacters(originalString, '-', '_', ' ', '\t' , '\r', '\n');
        }

        /// <summary>
        /// Adds dash delimiter character - on each input string sequence defined by BatchLength
        /// </summary>
        /// <param name="originalString">Source string</param>
        /// <param name="batchLenght">Length of string</param>
        /// <returns>String with added dash delimiters</returns>
        public static string AddDashDelimiter(this string originalString, int batchLenght)
        {
            int return_count = 0;
            StringBuilder sb = new StringBuilder();
            foreach(char chr in originalString)
            {
                if (return_count > 0 && return_count < (originalString.Length -1) && return_count % batchLenght == 0)
                    sb.Append("-");
                sb.Append(chr);
                return_count++;
            }
            return sb.ToString();

        }
    }
}
