/*
 * A picker that accepts only OwnerReferences as its data source and registers itself as their
 * PickerControl; any other value, including null, throws an ArgumentException.
 */
using FenriNor.Forms;
using System;
using System.Windows.Forms;

namespace Brareza.Barcoder.Controls
{
	public class OwnerPicker : global::FenriNor.Forms.Picker
	{
		public override object DataSource
		{
			get { return base.DataSource; }
			set 
			{
				OwnerReferences owners = value as OwnerReferences;
				if (owners != null)
				{
					base.DataSource = value;
					owners.PickerControl = this;
				}
				else
					throw new ArgumentException("Incorrect data source supplied. Only OnwerReferences type supported.");
			}
		} //DataSource

		#region Constructors
		public OwnerPicker() : base() {} //OwnerPicker
		#endregion
	}
}
