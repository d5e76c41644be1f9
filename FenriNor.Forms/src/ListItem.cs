/*
 * A value and display text pair. ToString returns Text, so the text is what shows wherever the
 * item is turned into a string, and null when Text is unset.
 */
namespace FenriNor.Forms
{
	public class ListItem
	{
		#region Fields

		private string m_value;
		private string m_text;

		#endregion

		#region Properties

		public string Value
		{
			get { return m_value; }
			set { m_value = value; }
		}

		//--------------------------------------------------------------------

		public string Text
		{
			get { return m_text; }
			set { m_text = value; }
		}
		#endregion

		#region Methods

		public override string ToString()
		{
			return m_text;
		}
		#endregion
	}
}
