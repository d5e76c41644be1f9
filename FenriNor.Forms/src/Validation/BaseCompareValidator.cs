/*
 * Base of the validators that read the text as a value of a data type (ValidationDataType).
 * Format normalises the text for the type and CanConvert tells whether it reads as that type in the
 * current culture; an empty text reads as none.
 */
using System;
using System.Globalization;

namespace FenriNor.Forms.Validation
{
	public abstract class BaseCompareValidator : BaseValidator
	{
		private ValidationDataType m_type = ValidationDataType.String;

		/// <summary>
		/// Gets or sets the data type the text must convert to.
		/// </summary>
		public ValidationDataType Type
		{
			get { return m_type; }
			set { m_type = value; }
		}

		/// <summary>
		/// Drops the currency symbol from a Currency value, so "$12.50" is checked as "12.50".
		/// </summary>
		protected string Format(string value)
		{
			if (m_type == ValidationDataType.Currency)
				return value.Replace(NumberFormatInfo.CurrentInfo.CurrencySymbol, "").Trim();
			return value;
		}

		protected bool CanConvert(string value)
		{
			return CanConvert(value, m_type);
		}

		public static bool CanConvert(string value, ValidationDataType type)
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			switch (type)
			{
				case ValidationDataType.Currency:
					decimal currency;
					return decimal.TryParse(value, NumberStyles.Number, culture, out currency);
				case ValidationDataType.Date:
					DateTime date;
					return DateTime.TryParse(value, culture, DateTimeStyles.None, out date);
				case ValidationDataType.Double:
					double number;
					return double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, culture, out number);
				case ValidationDataType.Integer:
					int integer;
					return int.TryParse(value, NumberStyles.Integer, culture, out integer);
				default:
					return value.Length > 0;
			}
		}
	}
}
