/*
 * Declares a session data dictionary. Its entries can be read and written by position or by name,
 * removed, cleared and enumerated, and it exposes a SyncRoot object.
 */
using System.Collections;
using System.Collections.Specialized;

namespace Sydavan.Client
{
	/// <summary>	
	/// Session data dictionary interface.	
	/// </summary>
	public interface ISessionDictionary : IEnumerable{
        void Clear();
        int Count { get; }
        object this[int index]{set;get;}
        object this[string name]{set;get;}
        NameObjectCollectionBase.KeysCollection Keys {get; }
        void Remove(string name);
        void RemoveAt(int index);
        object SyncRoot { get; }
    }
}
