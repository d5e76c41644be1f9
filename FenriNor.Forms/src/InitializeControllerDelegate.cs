/*
 * Controller setup callback that returns a bool and also reports through renderElements.
 */
namespace FenriNor.Forms
{
	public delegate bool InitializeControllerDelegate(object controller, object data, out bool renderElements);
}
