/*
 * Validator whose check is left to the controller: each validation raises Validating with
 * arguments that start valid, and the handler, wired by name from the markup, sets Valid to false
 * (and usually ErrorMessage) to fail the value.
 */
using System;
using System.Windows.Forms;

namespace FenriNor.Forms.Validation
{
	public class CustomValidator : BaseValidator
	{
		public class ValidationCancelEventArgs : EventArgs
		{
			private readonly Control m_controlToValidate;
			private bool m_valid = true;

			public ValidationCancelEventArgs(Control controlToValidate)
			{
				m_controlToValidate = controlToValidate;
			}

			public Control ControlToValidate
			{
				get { return m_controlToValidate; }
			}

			public bool Valid
			{
				get { return m_valid; }
				set { m_valid = value; }
			}
		}

		public event EventHandler<ValidationCancelEventArgs> Validating;

		/// <summary>
		/// Without a handler every value is valid.
		/// </summary>
		protected override bool EvaluateIsValid()
		{
			ValidationCancelEventArgs e = new ValidationCancelEventArgs(ControlToValidate);
			if (Validating != null)
				Validating(this, e);
			return e.Valid;
		}
	}
}
