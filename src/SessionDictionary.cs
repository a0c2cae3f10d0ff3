/*
 * Wraps ASP.NET session store data and exposes its item collection through dictionary-style
 * members, each forwarding directly to Items. Dirty lets callers decide whether the session must
 * be written back.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Web.SessionState;

using Sydavan.Client;

namespace Sydavan.Client
{
	/// <summary>
	/// SessionDictionary exposed via the SYDAVAN IHttpSessionState object for ASP.NET hosting.
	/// </summary>
	internal class SessionDictionary : SessionStateStoreData, ISessionDictionary, IEnumerable
	{
		/// <summary>
		/// SessionExpiredEventArgs.UpdateSession reads this flag and writes the session only when
		/// it is true.
		/// </summary>
		internal bool Dirty { get { return base.Items.Dirty; }}

		/// <summary>
		/// Reuses storeData's item collection and static objects instead of copying them, so
		/// changes made here are seen through storeData as well.
		/// </summary>
		public SessionDictionary(SessionStateStoreData storeData) 
            : base(storeData.Items, storeData.StaticObjects, storeData.Timeout)
        {}

		public virtual IEnumerator GetEnumerator()
		{
			return Items.GetEnumerator();
		}

		public virtual void Clear()
		{
			Items.Clear();
		}

		public virtual int Count
		{
			get { return Items.Count; }
		}

		public virtual object SyncRoot
		{
			get { return Items.SyncRoot; }
		}

		public virtual NameObjectCollectionBase.KeysCollection Keys
		{
			get { return Items.Keys; }
		}

		/// <summary>
		/// Returns the key at the specified index.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public string GetKey(int index)
		{
			return Items.Keys[index];
		}

		public virtual void Remove(string name)
		{
			Items.Remove(name);
		}

		public virtual void RemoveAt(int index)
		{
			Items.RemoveAt(index);
		}

		public virtual object this[int index] 
		{
			get { return Items[index]; }
			set { Items[index] = value; }
		}

		public virtual object this[string name]
		{
			get { return Items[name]; }
			set { Items[name] = value; }
		}
	}
}
