/*
 * BeginLayout claims objects meant for the Resources property of an IDisplay. EndLayout does
 * nothing, so this engine never places what it claims.
 */
using System;

namespace FenriNor.Forms
{
	internal class ResourceLayoutEngine : ILayoutEngine
	{
		#region ILayoutEngine Members

		public void BeginLayout(object target, RenderContext args, out bool handled)
		{
			PropertyContext property = args.Property;
			handled = ((property.Instance is IDisplay) && property.Name.Equals("Resources", StringComparison.Ordinal));
		}
		public void EndLayout(object target, RenderContext args)
		{
		}
		#endregion
	}
}
