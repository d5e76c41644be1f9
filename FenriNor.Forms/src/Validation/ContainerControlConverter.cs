/*
 * Designer type converter for ContainerValidator.ContainerToValidate that keeps only
 * container-like controls in the reference list. The tests use 'is', so subclasses also pass.
 * Panels, forms and any control derived from the Windows Forms TabControl, including
 * FenriNor.Forms.TabControl, are therefore offered.
 */
#region Using Directives
using System;
using System.ComponentModel;
using System.Windows.Forms;
#endregion

namespace FenriNor.Forms.Validation
{
	/// <summary>
	/// A TypeConverter which is used to determine to which controls
	/// a particular component can attach. In this case, it is used
	/// to determine which controls the ContinerValidator component can validate.
	/// </summary>
	#region Code Region ContainerControlConverter definition
	/// <remarks>
	/// Base on the ReferenceConverter class in .NET.
	/// </remarks>
	internal class ContainerControlConverter : ReferenceConverter
	{
		/// <summary>
		/// The type handed to ReferenceConverter picks which components are listed before
		/// IsValueAllowed filters them.
		/// </summary>
		public ContainerControlConverter(Type type)
			: base(type)
		{
		}

		/// <summary>
		/// Conditional check to see if the value parameter is one of 
		/// ScrollableControl, TabControl, or GroupBox.
		/// <remarks>
		/// These are the only valid controls ContainerValidator should
		/// be able to manage.
		/// </remarks>
		/// </summary>
		protected override bool IsValueAllowed(ITypeDescriptorContext context, object value)
		{
			return ((value is ScrollableControl) || (value is System.Windows.Forms.TabControl) || (value is GroupBox));
		}
	}
	#endregion
}
