/*
 * Appends created objects to an IList-typed property: BeginLayout claims the target when
 * Reflector.Is reports an IList type, and EndLayout adds it to the list already stored in that
 * property.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace FenriNor.Forms
{
	internal class CollectionLayoutEngine : ILayoutEngine
	{
		public void BeginLayout(object target, RenderContext args, out bool handled)
		{
			handled = Reflector.Is(args.Property.Type, IListType);
		}
		public void EndLayout(object target, RenderContext args)
		{
			IList list = (IList)args.Property.Value;

			list.Add(target);
		}
		private static readonly Type IListType = typeof(IList);
	}
}
