namespace FenriNor.Forms.Validation
{
	/// <summary>
	/// The comparison operation to perform.
	/// </summary>
	public enum ValidationCompareOperator
	{
		/// <summary>
		/// Performs a <B>DataType</B> check.  That means that no type conversion
		/// with any other input is done.  <B>DataType</B> can be used to to 
		/// check if input is a valid data type.
		/// </summary>
		DataTypeCheck,
		/// <summary>
		/// <p>Performs an equal string comparison.</p>
		/// </summary>
		Equal,
		/// <summary>
		/// <p>Performs a greater than string comparison.</p>
		/// </summary>
		GreaterThan,
		/// <summary>
		/// <p>Performs a greater than or equal to string comparison.</p>
		/// </summary>
		GreaterThanEqual,
		/// <summary>
		/// <p>Performs a less than to string comparison.</p>
		/// </summary>
		LessThan,
		/// <summary>
		/// <p>Performs a less than or equal to string comparison.</p>
		/// </summary>
		LessThanEqual,
		/// <summary>
		/// <p>Performs a not equal string comparison.</p>
		/// </summary>
		NotEqual
	}
}
