/*
 * A tool strip separator that adds nothing to ToolStripSeparator.
 */
using System.Windows.Forms;


namespace FenriNor.Forms
{
	public class MenuSeparator : ToolStripSeparator
	{
	}
}
