namespace FenriNor.Forms.Validation
{
	// When adding more, also be sure to update the CanConvert(value, type) function
	/// <summary>
	/// The type of validation data to check for.
	/// </summary>
	public enum ValidationDataType
	{
		/// <summary>
		/// <p>Specifies that data to be validated will be compared as type <see cref="Currency" />.</p>
		/// </summary>
		Currency,
		/// <summary>
		/// <p>Specifies that data to be validated will be compared as type <see cref="DateTime" />.</p>
		/// </summary>
		Date,
		/// <summary>
		/// <p>Specifies that data to be validated will be compared as type <see cref="Double" />.</p>
		/// </summary>
		Double,
		/// <summary>
		/// <p>Specifies that data to be validated will be compared as type <see cref="Int32" />.</p>
		/// </summary>
		Integer,
		/// <summary>
		/// <p>Specifies that data to be validated will be compared as type <see cref="String" />.</p>
		/// </summary>
		String
	}
}
