/*
 * A collection keyed by string name, adding an indexer, add, remove and clear to ICollection.
 */
using System.Collections;

namespace ValmeVel.Barcode.Synchronization
{
	public interface IMinimalDictionary : ICollection
	{
		object this[string name] { get; set; }
		void Add(string name, object obj);
		void Remove(string name);
		void Clear();
	}
}
