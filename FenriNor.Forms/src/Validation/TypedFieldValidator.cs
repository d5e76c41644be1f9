/*
 * Field validator whose check is that the control's trimmed text passes the base class's Format
 * and CanConvert steps for the configured data type. Blank input is accepted outright only when
 * Required is false. With Required true, a blank value goes on to the conversion check like any
 * other text.
 */
using System;
using System.Windows.Forms;

namespace FenriNor.Forms.Validation
{
	/// <summary>
	/// Validates that the data in a validation control can be converted to a specified data
	/// type. The data types that can be validated against are strings, currency, date, double,
	/// and integers.
	/// </summary>
	
	public class TypedFieldValidator : BaseCompareValidator
	{
		#region Code Region TypedFieldValidator member functions
		/// <summary>
		/// Determines whether or not the data in the current control can be converted to another
		/// type based on the values of <see cref="ValidatorBase.ControlToValidate"/> and 
		/// <see cref="BaseCompareValidator.Type"/> properties.
		/// </summary>

		protected override bool EvaluateIsValid()
		{
			return EvaluateIsValid(ControlToValidate.Text);
		}

		/// <summary>
		/// Determines whether or not the data in the a string can be converted to another
		/// type based on the values of <see cref="ValidatorBase.ControlToValidate"/>, 
		/// <see cref="BaseCompareValidator.Type"/> and <see cref="Required"/> 
		/// properties.
		/// </summary>
		protected override bool EvaluateIsValid(string value)
		{
			// Blank means empty after trimming; in this branch the result is always true.
			if (value.Trim() == "" && !m_required)
				return !m_required;

			// The text is trimmed before formatting, so surrounding spaces never decide the
			// outcome.
			string compareValue = Format(value.Trim());

			if (!CanConvert(compareValue))
				return false;

			return true;
		}
		#endregion

		#region Code Region TypedFieldValidator public properties
		/// <summary>
		/// Defaults to true, so blank fields are not accepted unless this is switched off.
		/// </summary>
		private bool m_required = true;
		/// <summary>
		/// If this value is true then a value must be present in the validated control.
		/// </summary>
		public bool Required
		{
			get { return m_required; }
			set { m_required = value; }
		}
		#endregion
	}
}
