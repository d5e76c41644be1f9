/*
 * Two modes, 0 and 1, for filling the center image.
 */
namespace FenriNor.Forms
{
	public enum TriImageButtonRenderMode
	{
		Repeat, // Repeat the center image to fit the desired size
		Stretch // Stretch the center image to fit the desired size
	}
}
