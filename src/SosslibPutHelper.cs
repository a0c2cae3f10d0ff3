using System;
using System.Threading;

namespace Sydavan.Client
{
	/// <summary>
	/// Used to simplify the work of setting up params for a 
	/// SydavanPut2 call.
	/// </summary>
	internal sealed class SosslibPutHelper : System.IDisposable
	{
		/// <summary>
		/// Flag values used to build the flags for create, update and put calls.
		/// </summary>
		private const uint ExtendedDataFlag = 64;
		private const uint ReceiveNotificationsKeyFlag = 16;
		private const uint CreateOnlyFlag = 1;
		private const uint CreateLockedFlags = 5;
		private const uint LockedUpdateFlags = 10;
		private const uint UnlockAfterUpdateFlags = 26;

		private ExtendedData			_extData;
		private SydavanObjMetadata			_objectMetadata;
		private SosslibObjParamsExt				_createParams;
		private PropertySpecBlobValueCollection	_propertySpecCollection;
		private uint					_extDataFlag;
		private bool					_isLocked;

		/// <summary>
		/// Builds the extended data, property specs, metadata and create parameters that a put
		/// needs. The order matters: _extDataFlag is set last so it reflects everything added to
		/// _extData.
		/// </summary>
		private void Init(DataAccessor dataAccessor, PutParams putParams, byte[] bytes, int offset, int count)
		{
            _extData = new ExtendedData(bytes, offset, count);

            // The key string is added only when the put may create the object, and only when the
            // key has the notifications flag set.
            if ((putParams.PutOptions & PutOptions.ObjectMustExist) == 0)
            {	// Not an update; can be a create or an upsert...
                if ((dataAccessor.Key.StorlibKey.flags & ReceiveNotificationsKeyFlag) != 0)
                {	// ... object can receive notifications from this process, include the key
                    _extData.Add(dataAccessor.Key.GetKeyString());
                }
            }

			if (putParams.PropertyCollection != null)
			{
				// Initialize and fill the property spec blob
				TypedIndexCollection propertyCollection = putParams.PropertyCollection as TypedIndexCollection;
				// Only a TypedIndexCollection produces a property spec blob. Other property
				// collection types are ignored here.
				if (propertyCollection != null)
				{
					_propertySpecCollection = new PropertySpecBlobValueCollection(propertyCollection);
					_extData.Add(_propertySpecCollection);
				}
			}

			if (putParams.ObjectMetadata != null)
			{
				// Objecy metadata should be marshalled outside the context lock
				_objectMetadata = new SydavanObjMetadata();
				putParams.ObjectMetadata.CopyTo(_objectMetadata);
			}

			if (putParams.CreateInfo == null)
			{
				_createParams = null;
			}
			else
			{
				_createParams = new SosslibObjParamsExt();
				putParams.CreateInfo.SetParams(_createParams);
			}

			if (_extData.UsesExtData)
			{
				_extDataFlag = ExtendedDataFlag;
			}
			else
			{
				_extDataFlag = 0;
			}
			// The lock state is captured once, here. Later changes to the accessor's lock are not
			// seen by the flag methods.
			_isLocked = dataAccessor.IsLocked;

		}

		/// <summary>
		/// Initialize a SydavanPutHelper, which allocates and fills a PutHelperType structure.
		/// </summary>
		/// <param name="dataAccessor">the DataAccessor to use</param>
		/// <param name="bytes">the buffer from which to copy data</param>
		/// <param name="offset">the offset into the buffer at which data begins</param>
		/// <param name="count">the number of bytes to copy from the buffer</param>
		/// <param name="metadata">metadata to use on this create</param>
		public SosslibPutHelper(DataAccessor dataAccessor, CreateInfo createInfo, byte[] bytes, int offset, int count) :
			this(dataAccessor, createInfo, bytes, offset, count, null) {}
		public SosslibPutHelper(DataAccessor dataAccessor, CreateInfo createInfo, byte[] bytes, int offset, int count, ObjectMetadata metadata)
		{
			PutParams putParams = new PutParams();
			putParams.CreateInfo = createInfo;
			putParams.ObjectMetadata = metadata;

			Init(dataAccessor, putParams, bytes, offset, count);
		}
		public SosslibPutHelper(DataAccessor dataAccessor, PutParams putParams, byte[] bytes, int offset, int count)
		{
			Init(dataAccessor, putParams, bytes, offset, count);
		}

		/// <summary>
		/// Returns the buffer
		/// </summary>
		public ExtendedData ExtendedData
		{
			get {return _extData;}
		}

		/// <summary>
		/// Return the flags to be used for a sydavan create
		/// </summary>
		/// <param name="leaveLocked">Indicates whether the object should be created locked</param>
		/// <returns>The sydavan flags to use on create</returns>
		public uint GetCreateFlags(bool leaveLocked)
		{
			// Note, for non-creates, this is not relevant, 
			// but can cause problems in unlocked Puts
			if (leaveLocked)
			{
				// Example: with extended data in use, leaveLocked gives 64 | 5 = 69, and otherwise
				// 64 | 1 = 65.
				return _extDataFlag | CreateLockedFlags;
			}
			else
			{
				return _extDataFlag | CreateOnlyFlag; // don't leave it locked
			}
		}
		
		/// <summary>
		/// Return the flags to be used for a sydavan update call.
		/// </summary>
		/// <param name="unlockAfterUpdate">Indicates whether the object should be unlocked after the update</param>
		/// <returns>The sydavan flags to use on update</returns>
		public uint GetUpdateFlags(bool unlockAfterUpdate)
		{
			// If the object was not locked when this helper was built, only the extended-data flag
			// is returned and unlockAfterUpdate is ignored.
			uint updateFlags = _extDataFlag;
			if (_isLocked) 
			{
				// Object is locked - must update using a different flag than create/unlocked update
				updateFlags |= LockedUpdateFlags;

				if (unlockAfterUpdate) 
				{
					// Object is locked - need options needed just to unlock
					updateFlags |= UnlockAfterUpdateFlags;
				}
			}
			return updateFlags;
		}

		/// <summary>
		/// Return the flags to be used on a sydavan put call.
		/// </summary>
		/// <param name="putOptions"></param>
		/// <returns>a usable collection of flags for the sydavan Put call</returns>
		public uint GetPutFlags(PutOptions putOptions)
		{
			// PutOptions is cast and ORed in directly, so its values must use the same bit
			// positions as these flags.
			uint putFlags = _extDataFlag | (uint)putOptions;
			// The locked-update flags are added only when the create-only bit is clear.
			if (_isLocked && ((putFlags & CreateOnlyFlag) == 0))
			{
				// Not a create!
				putFlags |= LockedUpdateFlags;
			}
			return putFlags;
		}
		internal SydavanObjMetadata GetMetadata()
		{
			return _objectMetadata;
		}
		internal SosslibObjParams GetParams()
		{
			if (_createParams == null)
				return null;
			return _createParams.AsSosslibObjParams;
		}	
		#region IDisposable Members

		/// <summary>
		/// Each field is swapped to null before it is disposed, so repeated or concurrent Dispose
		/// calls release each resource at most once.
		/// </summary>
		public void Dispose()
		{
			ExtendedData extData = Interlocked.Exchange(ref _extData, null);
			if (extData != null)
			{
				extData.Dispose();
			}
			SosslibObjParamsExt createParams = Interlocked.Exchange(ref _createParams, null);
			if (createParams != null)
			{
				createParams.Dispose();
			}
			SydavanObjMetadata objectMetadata = Interlocked.Exchange(ref _objectMetadata, null);
			if (objectMetadata != null)
				objectMetadata.Dispose();
			PropertySpecBlobValueCollection propertySpecCollection = Interlocked.Exchange(ref _propertySpecCollection, null);
			if (propertySpecCollection != null)
			{
				propertySpecCollection.Dispose();
			}
		}

		#endregion
}
}
