/*
 * Named list item keyed by a Guid. Equals and GetHashCode use only the Id, so two proxies with
 * different names but the same Id are equal, and ToString returns Name for display.
 */
using System;
using FenriNor.Forms;
namespace Brareza.Barcoder
{
	public class ItemProxy
	{
		private Guid m_id = Guid.Empty;
		private string m_name = String.Empty;
		
		public ItemProxy(Guid id, string name)
		{
			m_id = id;
			m_name = name;
		}

		public Guid Id
		{
			get { return m_id; }
		}

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public object Tag { get; set; }

		public override bool Equals(object obj)
		{
			ItemProxy other = obj as ItemProxy;
			if (other == null)
				return false;

			return this.m_id.Equals(other.m_id);
		}

		public override int GetHashCode()
		{
			return this.m_id.GetHashCode();
		}

		public override String ToString()
		{
			return m_name;
		}
	}
}
