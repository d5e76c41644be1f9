/*
 * List source that also exposes a ListChanged event.
 */
using System.ComponentModel;

namespace FenriNor.Forms
{
	public interface IObservableListSource : IListSource
	{
		event ListChangedEventHandler ListChanged;
	}
}
