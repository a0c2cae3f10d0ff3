/*
 * Holds a state server key together with an integer version, both fixed at construction and
 * exposed read-only.
 */
using System;

namespace Sydavan.Client {
	class KeyAndVersion
	{
		private StateServerKey _key;
		private int _version;

		public KeyAndVersion(StateServerKey key, int version)
		{
			_key= key;
			_version = version;
		}

		public StateServerKey Key
		{
			get
			{
				return _key;
			}
		}

		public int Version
		{
			get
			{
				return _version;
			}
		}
	}
}
