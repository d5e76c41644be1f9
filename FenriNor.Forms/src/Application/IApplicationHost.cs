/*
 * Component contract exposing what a host needs: validation mode, child controls and layout
 * suspension.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace FenriNor.Forms.Application
{
	public interface IApplicationHost : IComponent
	{
		AutoValidate AutoValidate { get; set; }
		Control.ControlCollection Controls { get; }

		void SuspendLayout();
		void ResumeLayout();
		void ResumeLayout(bool performLayout);
	}
}
