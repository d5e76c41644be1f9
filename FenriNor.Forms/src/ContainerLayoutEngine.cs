/*
 * Adds created components to an IContainer property. BeginLayout claims the target only when the
 * property type is IContainer and the target is an IComponent, and EndLayout adds it to the
 * container already stored there.
 */
using System;
using System.ComponentModel;

namespace FenriNor.Forms
{
	internal class ContainerLayoutEngine : ILayoutEngine
	{
		public void BeginLayout(object target, RenderContext args, out bool handled)
		{
			handled = (Reflector.Is(args.Property.Type, IContainerType) && (target is IComponent));
		}
		public void EndLayout(object target, RenderContext args)
		{
			IContainer container = (IContainer)args.Property.Value;
			container.Add((IComponent)target);
		}
		private static readonly Type IContainerType = typeof(IContainer);
	}
}
