/*
 * Renders a named definition with data onto an IDisplay, optionally with a given controller, and
 * reports RenderResult flags.
 */
namespace FenriNor.Forms
{
	public interface IRenderer
	{
		RenderResult Render(string definition, string name, object data, IDisplay display);
		RenderResult Render(string definition, string name, object data, IDisplay display, object controller);
	}
}
