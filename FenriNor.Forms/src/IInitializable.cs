/*
 * Contract for objects that are handed a controller to set themselves up.
 */
namespace FenriNor.Forms
{
	public interface IInitializable
	{
		void Initialize(object controller);
	}
}
