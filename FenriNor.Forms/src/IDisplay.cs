/*
 * Screen contract that adds a named resource dictionary, a component container and an EventManager
 * to the host members. ResourceLayoutEngine recognizes its Resources property.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace FenriNor.Forms
{
	public interface IDisplay : IComponent
	{
		AutoValidate AutoValidate { get; set; }
		Control.ControlCollection Controls { get; }

		void SuspendLayout();
		void ResumeLayout();
		void ResumeLayout(bool performLayout);

		Dictionary<string, object> Resources { get; }
		IContainer Components { get; }
		void ClearAllResources();

		EventManager AttachmentManager { get; }
	}
}
