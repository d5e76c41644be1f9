/*
 * Carries the RenderContext for a layout pass together with a string-keyed dictionary of extension
 * values. The context is fixed at construction. The dictionary starts empty and the same instance
 * is returned to every caller of Extensions.
 */
using System.Collections.Generic;


namespace FenriNor.Forms
{
	public class LayoutArgs
	{
		protected RenderContext          m_context;
		protected Dictionary<string, string> m_extensions  = new Dictionary<string, string>(); 

		//--------------------------------------------------------------------

		public LayoutArgs(RenderContext context)
		{ 
			m_context = context;
		}

		//--------------------------------------------------------------------

		public RenderContext Context
		{
			get { return m_context; }
		}

		//--------------------------------------------------------------------

		public Dictionary<string, string> Extensions
		{
			get { return m_extensions; }
		}

		//--------------------------------------------------------------------
	}
}
