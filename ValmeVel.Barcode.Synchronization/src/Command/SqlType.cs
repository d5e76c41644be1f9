/*
 * Splits a SQL type text such as "nvarchar(50)" into a type name and an optional size, and writes
 * it back in the same form.
 */
using System;

namespace ValmeVel.Barcode.Synchronization.Command
{
    public class SqlType
    {
        public SqlType(string type)
            : this(type, "")
        {
        }

        public SqlType(string type, string size)
        {
            Type = type;
            Size = size;
        }

        public string Type { get; set; }

        public string Size { get; set; }

        public static SqlType Parse(string value)
        {
            if (string.IsNullOrEmpty(value)) throw new ArgumentException("value is null or empty", "value");
            // Spaces are removed before splitting, so "decimal (18, 2)" gives Type "decimal" and
            // Size "18,2".
            string[] pieces = value.Replace(" ", null).Split(new[] { '(' });
            switch (pieces.Length)
            {
                case 0:
                    throw new ArgumentException("value is null or empty", "value");
                case 1:
                    return new SqlType(pieces[0]);
                default:
                    return new SqlType(pieces[0], pieces[1].TrimEnd(new[] { ')' }));
            }
        }

        public override string ToString()
        {
            // An empty Size gives the bare type name.
            return Type + ((!string.IsNullOrEmpty(Size)) ? "(" + Size + ")" : "");
        }
    }
}
