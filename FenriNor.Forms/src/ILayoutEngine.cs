/*
 * Two-step placement: BeginLayout reports through handled whether the engine takes the target, and
 * EndLayout places it.
 */
namespace FenriNor.Forms
{
	public interface ILayoutEngine
	{
		void BeginLayout(object target, RenderContext context, out bool handled);
		void EndLayout(object target, RenderContext context);
	}
}
