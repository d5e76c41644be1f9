/*
 * Designer type converter that narrows the candidates offered for a validator's target control to
 * text boxes, list boxes, combo boxes and user controls. It reuses ReferenceConverter's listing of
 * components and only filters the candidates.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace FenriNor.Forms.Validation
{
	/// <summary>
	/// A TypeConverter which is used to determine to which controls
	/// a particular component can attach. In this case, it is used
	/// to determine which controls the Validator components can validate.
	/// </summary>
	/// <remarks>
	/// Base on the ReferenceConverter class in .NET.
	/// </remarks>
	#region Code Region ValidatableControlConverter class definition
	internal class ValidatableControlConverter : ReferenceConverter
	{
		/// <summary>
		/// The given type is passed to ReferenceConverter, which lists the components of that type
		/// as candidates.
		/// </summary>
		public ValidatableControlConverter(Type type)
			: base(type)
		{
		}

		/// <summary>
		/// Determines whether the passed in value is a control that can
		/// be validated.
		/// </summary>
		protected override bool IsValueAllowed(ITypeDescriptorContext context, object value)
		{
			return ((value is TextBox) || (value is ListBox) || (value is ComboBox) || (value is UserControl));
		}
	}
	#endregion
}
