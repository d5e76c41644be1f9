/*
 * Format choices for NullableDateTimePicker; the first four reuse DateTimePickerFormat values
 * directly.
 */
namespace FenriNor.Forms
{
	using System.Windows.Forms;

	/// <summary>
	/// Denotes which format should be used for the <see cref="NullableDateTimePicker"/> control.
	/// </summary>
	public enum NullableDateTimePickerFormat
	{
		LongDate = (int)DateTimePickerFormat.Long,

		ShortDate = (int)DateTimePickerFormat.Short,

		Time = (int)DateTimePickerFormat.Time,

		Custom = (int)DateTimePickerFormat.Custom,

		/// <summary>
		/// Combines Long (1), Time (4) and Custom (8) into 13, which names no DateTimePickerFormat
		/// member when cast back.
		/// </summary>
		LongDateTime = (int)(DateTimePickerFormat.Long | DateTimePickerFormat.Time | DateTimePickerFormat.Custom),

		/// <summary>
		/// Same scheme built from Short (2): 2 | 4 | 8 = 14.
		/// </summary>
		ShortDateTime = (int)(DateTimePickerFormat.Short | DateTimePickerFormat.Time | DateTimePickerFormat.Custom)
	}
}
