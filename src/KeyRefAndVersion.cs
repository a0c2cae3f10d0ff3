/*
 * Pairs a key reference with a version and records whether a version was actually given.
 */
using System;
using System.Web;
using System.Web.Configuration;

namespace Sydavan.Client
{
	internal struct KeyRefAndVersion
	{
		private readonly SydavanObjKeyRef _key;
		private readonly int _version;
		private readonly bool _isVersionValid;

		public KeyRefAndVersion(SydavanObjKeyRef key, int version)
		{
			_key = key;
			_version = version;
			this._isVersionValid = true;
		}

		/// <summary>
		/// Without a version, Version reads Int32.MinValue and IsValidVersion is false, so check
		/// IsValidVersion before using Version.
		/// </summary>
		public KeyRefAndVersion(SydavanObjKeyRef key)
		{
			this._key = key;
			this._version = Int32.MinValue;
			this._isVersionValid = false;
		}

		public SydavanObjKeyRef Key
		{
			get
			{
				return _key;
			}
		}

		public StateServerKey SskFromKeyRef
		{
			get
			{
				// Each read builds a new StateServerKey from the referenced key.
				return new StateServerKey((SydavanObjKey)_key);
			}
		}

		public bool IsValidVersion
		{
			get
			{
				return this._isVersionValid;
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
