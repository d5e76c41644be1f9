/*
 * Handles a property of type ControlBindingsCollection whose target is a BindingProxy: BeginLayout
 * claims it, and EndLayout adds the binding that the proxy creates for the render controller to
 * that collection.
 */
using System;
using System.Windows.Forms;

namespace FenriNor.Forms
{
	class BindingLayoutEngine : ILayoutEngine
	{
		private static readonly Type ControlBindingsCollectionType = typeof(ControlBindingsCollection);
		
		public void BeginLayout(object target, RenderContext args, out bool handled)
		{
			handled = Reflector.Is(args.Property.Type, ControlBindingsCollectionType) && target is BindingProxy;
		}

		public void EndLayout(object target, RenderContext args)
		{
			ControlBindingsCollection bindings = (ControlBindingsCollection) args.Property.Value;
			bindings.Add(((BindingProxy) target).CreateBinding(args.Controller));
		}
	}
}
