/*
 * Base of the field validators. A validator checks one control, ControlToValidate, and keeps the
 * outcome of its last check in IsValid. It registers with BaseValidatorManager when created and
 * deregisters in Dispose, so ContainerValidator finds it by where its control sits. Subclasses
 * supply the check through EvaluateIsValid; a disabled validator always counts as valid.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace FenriNor.Forms.Validation
{
	public abstract class BaseValidator : Component
	{
		private Control m_controlToValidate;
		private string m_errorMessage = "";
		private bool m_enabled = true;
		private bool m_isValid = true;

		protected BaseValidator()
		{
			BaseValidatorManager.RegisterBaseValidator(this);
		}

		/// <summary>
		/// Gets or sets the input control to validate.
		/// </summary>
		[TypeConverter(typeof(ValidatableControlConverter))]
		public Control ControlToValidate
		{
			get { return m_controlToValidate; }
			set { m_controlToValidate = value; }
		}

		/// <summary>
		/// Gets or sets the text shown for a failed validation.
		/// </summary>
		public string ErrorMessage
		{
			get { return m_errorMessage; }
			set { m_errorMessage = value; }
		}

		public bool Enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}

		/// <summary>
		/// The outcome of the last Validate; true until the first one.
		/// </summary>
		public bool IsValid
		{
			get { return m_isValid; }
		}

		/// <summary>
		/// The tab indices from the outermost parent down to the control, written one after another
		/// behind "0." so they compare as one decimal number: a control at 2 in a panel at 1 gives
		/// "0.12", which comes before "0.2".
		/// </summary>
		public string FlattenedTabIndex
		{
			get
			{
				StringBuilder index = new StringBuilder();
				for (Control control = m_controlToValidate; control != null; control = control.Parent)
					index.Insert(0, control.TabIndex);
				return index.Insert(0, "0" + NumberFormatInfo.CurrentInfo.NumberDecimalSeparator).ToString();
			}
		}

		/// <summary>
		/// Checks the control's current value.
		/// </summary>
		public void Validate()
		{
			m_isValid = !m_enabled || EvaluateIsValid();
		}

		/// <summary>
		/// Checks the given text instead of the control's value, as grid cells need.
		/// </summary>
		public void Validate(string value)
		{
			m_isValid = !m_enabled || EvaluateIsValid(value);
		}

		protected abstract bool EvaluateIsValid();

		/// <summary>
		/// Validators that check the control itself rather than its text ignore the value.
		/// </summary>
		protected virtual bool EvaluateIsValid(string value)
		{
			return EvaluateIsValid();
		}

		protected override void Dispose(bool disposing)
		{
			BaseValidatorManager.DeRegisterBaseValidator(this);
			base.Dispose(disposing);
		}
	}
}
