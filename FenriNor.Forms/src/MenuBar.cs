/*
 * Exposes the menu strip's item collection under the name MenuItems.
 */
namespace FenriNor.Forms
{
	public class MenuBar : System.Windows.Forms.MenuStrip
	{
		public System.Windows.Forms.ToolStripItemCollection MenuItems
		{
			get { return this.Items; }
		}
	}
}
