/*
 * Defines a data class column that also records a referenced type Id and a Strict flag, and
 * carries both, plus its caption, across when copied onto another column of the same kind.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using FenriNor.Application;
using FenriNor.Forms;
using FenriNor.Scanning;
using Brareza.Barcoder.Controls;

#endregion

#pragma warning disable 1591

namespace Brareza.Barcoder
{
	#region AssetTagData (class)

	internal class ForeignKeyDataColumn : DataClassColumn
	{
		private Guid m_referencedTypeId = Guid.Empty;

		public Guid ReferencedTypeId
		{
			get
			{
				return m_referencedTypeId;
			}
			set
			{
				m_referencedTypeId = value;
			}
		}

		public bool Strict { get; set; }

		public override void CopyTo(DataClassColumn column)
		{
			base.CopyTo(column);

			// A target that is not a ForeignKeyDataColumn receives only the base copy.
			ForeignKeyDataColumn fkColumn = column as ForeignKeyDataColumn;
			if (fkColumn != null)
			{
				fkColumn.ReferencedTypeId = this.ReferencedTypeId;
				fkColumn.Strict = this.Strict;
				fkColumn.Caption = Caption;
			}
		}
	}

	#endregion
}
