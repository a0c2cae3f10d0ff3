/*
 * Supplies localized text for this client library from one embedded resource table, looked up by
 * string key. A single ResourceManager is created lazily on first use behind a double-checked
 * lock, then kept in a static field and reused. Every public property is a thin getter that passes
 * a fixed key to GetString. GetString asks that shared manager for the text in the calling
 * thread's current UI culture. Apart from the manager itself nothing is cached here, so each
 * property read is a fresh lookup, and callers may also pass any key to GetString directly.
 */
namespace Sydavan.Client
{
	using System;
	using System.Reflection;
	using System.Resources;
	
	/// <summary>
	/// DAStringResources wraps a ResourceManager for the DataAccessor DLL.
	/// Using a class like this allows us to dynmically compute the namespace name
	/// rather than type it in each time.
	/// </summary>
	internal class DAStringResources
	{
		/// <summary>
		/// Shared manager for the whole class. It stays null until the ResourceManager getter first
		/// runs, is assigned at most once under the lock, and is never cleared or replaced
		/// afterwards, so every later lookup goes through the same instance.
		/// </summary>
		private static ResourceManager _resMgr;
		
		/// <summary>
		/// Lazy accessor that GetString, and therefore every property, depends on. No resource
		/// manager exists until the first string is requested.
		/// </summary>
		private static ResourceManager ResourceManager
		{
			get
			{
				// Fast path: once the field is set, callers return it without taking the lock. The
				// lock below is entered only while the field is still null.
				if (_resMgr == null)
				{
					// The type object of this class is the lock target. Two threads that both saw
					// null above must therefore enter one at a time.
					lock(typeof(DAStringResources))
					{
						// Re-checked inside the lock because another thread may have created the
						// manager between the first test and acquiring the lock. Without this
						// second test, the thread that waited would build a second ResourceManager
						// and overwrite the field.
						if (_resMgr == null)
						{
							Type t = typeof(DAStringResources);
							// The base name is built from this class's own namespace and name, so
							// it reads "Sydavan.Client.DAStringResources". It must equal the
							// manifest name of the embedded .resources file in this assembly.
							// Renaming or moving the class changes that name, and lookups then
							// fail at the first GetString call, not at compile time.
							_resMgr = new ResourceManager(t.Namespace + "." + t.Name, Assembly.GetExecutingAssembly());
						}
					}
				}
				// After initialization this returns the same object on every call. The
				// ResourceManager keeps the resource sets it has loaded for each culture, so
				// repeated lookups do not reread the embedded resources.
				return _resMgr;
			}
		}

		/// <summary>
		/// Looks up one entry by key, using the current thread's UI culture at the moment of the
		/// call. The manager tries the specific culture, then its parent, then the neutral
		/// resources in this assembly; for example, with fr-CA it tries fr-CA, then fr, then
		/// neutral. A key found in none of them yields null rather than an exception, while a null
		/// key throws ArgumentNullException. The result is not cached here, so a culture change
		/// between two calls can return different text for the same key.
		/// </summary>
		public static string GetString(string resourceName)
		{
			// ResourceManager here is the static property above, not the framework type of the
			// same name, so this call is what triggers lazy creation on first use.
			return ResourceManager.GetString(resourceName);
		}

		/// <summary>
		/// Every property below follows the same pattern: a read-only static getter that passes its
		/// key literal to GetString. The lookup uses the literal, not the property name. Renaming a
		/// property therefore leaves the key unchanged, while editing the literal without adding a
		/// matching resource entry still compiles and returns null at run time.
		/// </summary>
		public static string ASSERT_AttemptedToRetrieveImmediateValueFromNonImmediateParamKey
		{
			get
			{
				return GetString("ASSERT_AttemptedToRetrieveImmediateValueFromNonImmediateParamKey");
			}
		}

		public static string ASSERT_AttemptToReplaceCacheEntryWithDifferentKey
		{
			get
			{
				return GetString("ASSERT_AttemptToReplaceCacheEntryWithDifferentKey");
			}
		}

		public static string ASSERT_CacheEntryBackwardLinkDoesntExistInDictionary
		{
			get
			{
				return GetString("ASSERT_CacheEntryBackwardLinkDoesntExistInDictionary");
			}
		}

		public static string ASSERT_CacheEntryForwardLinkNotInDictionary
		{
			get
			{
				return GetString("ASSERT_CacheEntryForwardLinkNotInDictionary");
			}
		}

		public static string ASSERT_ClientCacheNextLinkIncorrrect
		{
			get
			{
				return GetString("ASSERT_ClientCacheNextLinkIncorrrect");
			}
		}

		public static string ASSERT_ClientCachePreviousLinkIncorrrect
		{
			get
			{
				return GetString("ASSERT_ClientCachePreviousLinkIncorrrect");
			}
		}

		public static string ASSERT_ClientCacheSizeDoesntMatchSumOfBackwardLinkEntries
		{
			get
			{
				return GetString("ASSERT_ClientCacheSizeDoesntMatchSumOfBackwardLinkEntries");
			}
		}

		public static string ASSERT_ClientCacheSizeDoesntMatchSumOfEntries
		{
			get
			{
				return GetString("ASSERT_ClientCacheSizeDoesntMatchSumOfEntries");
			}
		}

		public static string ASSERT_CountOfCacheEntryBackwardLinksDoesntMatchDictionaryCount
		{
			get
			{
				return GetString("ASSERT_CountOfCacheEntryBackwardLinksDoesntMatchDictionaryCount");
			}
		}

		public static string ASSERT_CountOfCacheEntryForwardLinksDoesntMatchDictionaryCount
		{
			get
			{
				return GetString("ASSERT_CountOfCacheEntryForwardLinksDoesntMatchDictionaryCount");
			}
		}

		public static string ASSERT_ExpectedLruHeadToBeNonNull
		{
			get
			{
				return GetString("ASSERT_ExpectedLruHeadToBeNonNull");
			}
		}

		public static string ASSERT_ExpectedLruHeadToBeNull
		{
			get
			{
				return GetString("ASSERT_ExpectedLruHeadToBeNull");
			}
		}

		public static string ASSERT_ExpectedLruTailToBeNonNull
		{
			get
			{
				return GetString("ASSERT_ExpectedLruTailToBeNonNull");
			}
		}

		public static string ASSERT_ExpectedLruTailToBeNull
		{
			get
			{
				return GetString("ASSERT_ExpectedLruTailToBeNull");
			}
		}

		public static string ASSERT_HandleAlreadyInPool
		{
			get
			{
				return GetString("ASSERT_HandleAlreadyInPool");
			}
		}

		public static string ASSERT_HandlePoolStackEmpty
		{
			get
			{
				return GetString("ASSERT_HandlePoolStackEmpty");
			}
		}

		public static string ASSERT_HandleReturnedToWrongPool
		{
			get
			{
				return GetString("ASSERT_HandleReturnedToWrongPool");
			}
		}

		public static string ASSERT_InternalErrorPrefix
		{
			get
			{
				return GetString("ASSERT_InternalErrorPrefix");
			}
		}

		public static string ASSERT_InUseHandlesNegative
		{
			get
			{
				return GetString("ASSERT_InUseHandlesNegative");
			}
		}

		public static string ASSERT_InvalidHandlePoolCounts
		{
			get
			{
				return GetString("ASSERT_InvalidHandlePoolCounts");
			}
		}

		public static string ASSERT_LastCacheEntryDoesntMatchLruTail
		{
			get
			{
				return GetString("ASSERT_LastCacheEntryDoesntMatchLruTail");
			}
		}

		public static string ASSERT_LastEntryDoesntMatchLruHead
		{
			get
			{
				return GetString("ASSERT_LastEntryDoesntMatchLruHead");
			}
		}

		public static string ASSERT_MaximumHandlePoolSizeExceeded
		{
			get
			{
				return GetString("ASSERT_MaximumHandlePoolSizeExceeded");
			}
		}

		public static string ASSERT_TooManyBackwardLinkedCacheEntries
		{
			get
			{
				return GetString("ASSERT_TooManyBackwardLinkedCacheEntries");
			}
		}

		public static string ASSERT_TooManyForwardLinkedCacheEntries
		{
			get
			{
				return GetString("ASSERT_TooManyForwardLinkedCacheEntries");
			}
		}

		public static string ASSERT_TypedIndexCollectionNotSupportedForMetadataQuery
		{
			get
			{
				return GetString("ASSERT_TypedIndexCollectionNotSupportedForMetadataQuery");
			}
		}

		public static string ASSERT_UnexpectedInvokeOpcode
		{
			get
			{
				return GetString("ASSERT_UnexpectedInvokeOpcode");
			}
		}

		public static string ASSERT_UnexpectedMetadataLength
		{
			get
			{
				return GetString("ASSERT_UnexpectedMetadataLength");
			}
		}

		/// <summary>
		/// The ERR_ keys begin here. Like the others, each read returns whatever the resource table
		/// holds for that key in the current UI culture, so the wording a caller sees can vary by
		/// culture while the key stays fixed.
		/// </summary>
		public static string ERR_AppNamespaceAlreadyRegistered
		{
			get
			{
				return GetString("ERR_AppNamespaceAlreadyRegistered");
			}
		}

		public static string ERR_BackingStoreIntervalOutOfRange
		{
			get
			{
				return GetString("ERR_BackingStoreIntervalOutOfRange");
			}
		}

		public static string ERR_BadCredentials
		{
			get
			{
				return GetString("ERR_BadCredentials");
			}
		}

		public static string ERR_ByteStreamUnavailable
		{
			get
			{
				return GetString("ERR_ByteStreamUnavailable");
			}
		}

		public static string ERR_CachedObjectUnavailable
		{
			get
			{
				return GetString("ERR_CachedObjectUnavailable");
			}
		}

		public static string ERR_CannotCreateKeyInGlobalNamespace
		{
			get
			{
				return GetString("ERR_CannotCreateKeyInGlobalNamespace");
			}
		}
		
		public static string ERR_CreateInfoMustBeSpecified
		{
			get
			{
				return GetString("ERR_CreateInfoMustBeSpecified");
			}
		}

		public static string ERR_DataAccessorFactoryAlreadyRegistered
		{
			get
			{
				return GetString("ERR_DataAccessorFactoryAlreadyRegistered");
			}
		}

		public static string ERR_DelegateResultUnavailable
		{
			get
			{
				return GetString("ERR_DelegateResultUnavailable");
			}
		}

		public static string ERR_DestinationArrayTooSmall
		{
			get
			{
				return GetString("ERR_DestinationArrayTooSmall");
			}
		}

		public static string ERR_DestinationArryMustBeIndexValue
		{
			get
			{
				return GetString("ERR_DestinationArryMustBeIndexValue");
			}
		}

		public static string ERR_DestinationMustBeOneDimensional
		{
			get
			{
				return GetString("ERR_DestinationMustBeOneDimensional");
			}
		}

		public static string ERR_EndCreateBeforeBeginCreate
		{
			get
			{
				return GetString("ERR_EndCreateBeforeBeginCreate");
			}
		}

		public static string ERR_EndDeleteBeforeBeginDelete
		{
			get
			{
				return GetString("ERR_EndDeleteBeforeBeginDelete");
			}
		}

		public static string ERR_EndReadBeforeBeginRead
		{
			get
			{
				return GetString("ERR_EndReadBeforeBeginRead");
			}
		}

		public static string ERR_EndUpdateBeforeBeginUpdate
		{
			get
			{
				return GetString("ERR_EndUpdateBeforeBeginUpdate");
			}
		}

		public static string ERR_EnumPositionNotStarted
		{
			get
			{
				return GetString("ERR_EnumPositionNotStarted");
			}
		}

		public static string ERR_EnumPositionPastEnd
		{
			get
			{
				return GetString("ERR_EnumPositionPastEnd");
			}
		}

		public static string ERR_FailedToDeleteExceptionList
		{
			get
			{
				return GetString("ERR_FailedToDeleteExceptionList");
			}
		}

		public static string ERR_FailedToDeleteResultsObject
		{
			get
			{
				return GetString("ERR_FailedToDeleteResultsObject");
			}
		}

		public static string ERR_FixedSizeCollectionCannotBeExpanded
		{
			get
			{
				return GetString("ERR_FixedSizeCollectionCannotBeExpanded");
			}
		}

		public static string ERR_IndexCollectionIsFixedSize
		{
			get
			{
				return GetString("ERR_IndexCollectionIsFixedSize");
			}
		}

		public static string ERR_IndexMustBeNonNegative
		{
			get
			{
				return GetString("ERR_IndexMustBeNonNegative");
			}
		}

		public static string ERR_IndexNotInReservedRange
		{
			get
			{
				return GetString("ERR_IndexNotInReservedRange");
			}
		}

		public static string ERR_IndexOutOfRange
		{
			get
			{
				return GetString("ERR_IndexOutOfRange");
			}
		}

		public static string ERR_IndexValueTooLarge
		{
			get
			{
				return GetString("ERR_IndexValueTooLarge");
			}
		}

		public static string ERR_InsufficientlyInitialized
		{
			get
			{
				return GetString("ERR_InsufficientlyInitialized");
			}
		}

		public static string ERR_InvalidHandleAcquire
		{
			get
			{
				return GetString("ERR_InvalidHandleAcquire");
			}
		}

		public static string ERR_InvalidHandleRelease
		{
			get
			{
				return GetString("ERR_InvalidHandleRelease");
			}
		}

		public static string ERR_InvalidKeyLength
		{
			get
			{
				return GetString("ERR_InvalidKeyLength");
			}
		}

		public static string ERR_InvalidTypeCodeValue
		{
			get
			{
				return GetString("ERR_InvalidTypeCodeValue");
			}
		}

		public static string ERR_InvalidTypeForNull
		{
			get
			{
				return GetString("ERR_InvalidTypeForNull");
			}
		}

		public static string ERR_InvalidTypeForTypeFactory
		{
			get
			{
				return GetString("ERR_InvalidTypeForTypeFactory");
			}
		}

		public static string ERR_InvokeParameterDataMissing
		{
			get
			{
				return GetString("ERR_InvokeParameterDataMissing");
			}
		}

		public static string ERR_LinqSubsystemRequired
		{
			get
			{
				return GetString("ERR_LinqSubsystemRequired");
			}
		}

		public static string ERR_LocalServiceUnavailable
		{
			get
			{
				return GetString("ERR_LocalServiceUnavailable");
			}
		}

		public static string ERR_LockTicketMustBeSpecified
		{
			get
			{
				return GetString("ERR_LockTicketMustBeSpecified");
			}
		}
		
		public static string ERR_LoginFailed
		{
			get
			{
				return GetString("ERR_LoginFailed");
			}
		}

		public static string ERR_NotAuthorized
		{
			get
			{
				return GetString("ERR_NotAuthorized");
			}
		}

		public static string ERR_MultiLogin
		{
			get
			{
				return GetString("ERR_MultiLogin");
			}
		}
		
		public static string ERR_AuthNotNeeded
		{
			get
			{
				return GetString("ERR_AuthNotNeeded");
			}
		}

		public static string ERR_MaxCacheCannotBeNegative
		{
			get
			{
				return GetString("ERR_MaxCacheCannotBeNegative");
			}
		}

		public static string ERR_MustBeNonNegative
		{
			get
			{
				// ERR_MustBeNonNegative and ERR_MustBeNonNegativeAndLessThan are separate keys.
				// This class returns only the raw text and fills in no values, so any placeholders
				// in the stored text are left for the caller to format.
				return GetString("ERR_MustBeNonNegative");
			}
		}

		public static string ERR_MustBeNonNegativeAndLessThan
		{
			get
			{
				return GetString("ERR_MustBeNonNegativeAndLessThan");
			}
		}

		public static string ERR_MustBeTypedAsIndexValue
		{
			get
			{
				return GetString("ERR_MustBeTypedAsIndexValue");
			}
		}

		public static string ERR_NonNullIndexValueRequired
		{
			get
			{
				return GetString("ERR_NonNullIndexValueRequired");
			}
		}

		public static string ERR_NotAValidEnumValue
		{
			get
			{
				return GetString("ERR_NotAValidEnumValue");
			}
		}

		public static string ERR_NotLicensed
		{
			get
			{
				return GetString("ERR_NotLicensed");
			}
		}

		public static string ERR_NullableTypeNotSupported
		{
			get
			{
				return GetString("ERR_NullableTypeNotSupported");
			}
		}

		public static string ERR_OffsetCountArrayBoundsMismatch
		{
			get
			{
				return GetString("ERR_OffsetCountArrayBoundsMismatch");
			}
		}

		public static string ERR_OptimisticLockVersionMismatch
		{
			get
			{
				return GetString("ERR_OptimisticLockVersionMismatch");
			}
		}
		
		/// <summary>
		/// A distinct key from ERR_OptimisticLockVersionMismatch above. The trailing 2 is part of
		/// the key, so both entries must exist in the resource table for both properties to return
		/// text.
		/// </summary>
		public static string ERR_OptimisticLockVersionMismatch2
		{
			get
			{
				return GetString("ERR_OptimisticLockVersionMismatch2");
			}
		}

		public static string ERR_PoolSizeOutOfRange
		{
			get
			{
				return GetString("ERR_PoolSizeOutOfRange");
			}
		}

		public static string ERR_QueryResultIsReadOnly
		{
			get
			{
				return GetString("ERR_QueryResultIsReadOnly");
			}
		}

		public static string ERR_ReadOnly
		{
			get
			{
				return GetString("ERR_ReadOnly");
			}
		}

		public static string ERR_ReadOnlyPoolSize
		{
			get
			{
				return GetString("ERR_ReadOnlyPoolSize");
			}
		}

		public static string ERR_ReadThroughTimeout
		{
			get
			{
				return GetString("ERR_ReadThroughTimeout");
			}
		}
		
		public static string ERR_ServerNotReady
		{
			get
			{
				return GetString("ERR_ServerNotReady");
			}
		}
		
		public static string ERR_SinglesAndDoublesNotSupportedInIndexValues
		{
			get
			{
				return GetString("ERR_SinglesAndDoublesNotSupportedInIndexValues");
			}
		}

		public static string ERR_StateServerExceptionNoKey
		{
			get
			{
				return GetString("ERR_StateServerExceptionNoKey");
			}
		}

		public static string ERR_StateServerExceptionObjectExists
		{
			get
			{
				return GetString("ERR_StateServerExceptionObjectExists");
			}
		}

		public static string ERR_StateServerExceptionObjectLocked
		{
			get
			{
				return GetString("ERR_StateServerExceptionObjectLocked");
			}
		}

		public static string ERR_StateServerExceptionObjectNotFound
		{
			get
			{
				return GetString("ERR_StateServerExceptionObjectNotFound");
			}
		}
		
		public static string ERR_StateServerExceptionObjReading
		{
			get
			{
				return GetString("ERR_StateServerExceptionObjReading");
			}
		}

		public static string ERR_StateServerExceptionWithKey
		{
			get
			{
				return GetString("ERR_StateServerExceptionWithKey");
			}
		}

		public static string ERR_Timeout
		{
			get
			{
				return GetString("ERR_Timeout");
			}
		}

		/// <summary>
		/// Lookups match the whole key, and they are case-sensitive because IgnoreCase is never set
		/// on the manager. ERR_Timeout and ERR_TimeoutOutOfRange are unrelated entries despite the
		/// shared start, and each literal must match its entry's casing exactly.
		/// </summary>
		public static string ERR_TimeoutOutOfRange
		{
			get
			{
				return GetString("ERR_TimeoutOutOfRange");
			}
		}

		public static string ERR_TooManyDependencies
		{
			get
			{
				return GetString("ERR_TooManyDependencies");
			}
		}

		public static string ERR_TooManyPropertiesForIndexSpec
		{
			get
			{
				return GetString("ERR_TooManyPropertiesForIndexSpec");
			}
		}

		public static string ERR_TypedIndexValueRequired
		{
			get
			{
				return GetString("ERR_TypedIndexValueRequired");
			}
		}

		public static string ERR_TypeInvalidForImmediateValue
		{
			get
			{
				return GetString("ERR_TypeInvalidForImmediateValue");
			}
		}

		public static string ERR_TypeNotSupportedAsTypedIndexValue
		{
			get
			{
				return GetString("ERR_TypeNotSupportedAsTypedIndexValue");
			}
		}

		public static string ERR_UnexpectedBackingStoreMode
		{
			get
			{
				return GetString("ERR_UnexpectedBackingStoreMode");
			}
		}

		public static string ERR_UnexpectedCoherencyMode
		{
			get 
			{
				return GetString("ERR_UnexpectedCoherencyMode");
			}
		}

		public static string ERR_UnexpectedLength
		{
			get
			{
				return GetString("ERR_UnexpectedLength");
			}
		}

		/// <summary>
		/// Shares its tail with ASSERT_UnexpectedMetadataLength but uses a different key. The two
		/// properties read separate resource entries and can hold different text.
		/// </summary>
		public static string ERR_UnexpectedMetadataLength
		{
			get
			{
				return GetString("ERR_UnexpectedMetadataLength");
			}
		}

		public static string ERR_UnexpectedMetadataParentDependencyCount
		{
			get
			{
				return GetString("ERR_UnexpectedMetadataParentDependencyCount");
			}
		}

		public static string ERR_UnexpectedReadStatus
		{
			get
			{
				return GetString("ERR_UnexpectedReadStatus");
			}
		}

		public static string ERR_UnknownTypeIndexValueType
		{
			get
			{
				return GetString("ERR_UnknownTypeIndexValueType");
			}
		}

		public static string ERR_ZeroLengthCredentials
		{
			get
			{
				return GetString("ERR_ZeroLengthCredentials");
			}
		}
		
		public static string ERR_RemStoreNameInvalid
		{
			get
			{
				return GetString("ERR_RemStoreNameInvalid");
			}
		}
		
		public static string ERR_TooManyRemStores
		{
			get
			{
				return GetString("ERR_TooManyRemStores");
			}
		}
		
		public static string ERR_DuplicateRemStore
		{
			get
			{
				return GetString("ERR_DuplicateRemStore");
			}
		}
		
		public static string ERR_LocalStoreNameConfiguration
		{
			get
			{
				return GetString("ERR_LocalStoreNameConfiguration");
			}
		}
		
		public static string ERR_NoActiveRemoteStore
		{
			get
			{
				return GetString("ERR_NoActiveRemoteStore");
			}
		}

		public static string ERR_RemoteStoreAccess
		{
			get
			{
				return GetString("ERR_RemoteStoreAccess");
			}
		}

		public static string ERR_CoherencyIntervalOutOfRange
		{
			get
			{
				return GetString("ERR_CoherencyIntervalOutOfRange");
			}
		}

		public static string ERR_StaleDataRetrieved
		{
			get
			{
				return GetString("ERR_StaleDataRetrieved");
			}
		}

		public static string ERR_OperationNotImplemented
		{
			get
			{
				return GetString("ERR_OperationNotImplemented");
			}
		}

		/// <summary>
		/// The PM_ keys begin here. Names with a Base or Description suffix are separate keys, so
		/// PM_BytesRead, PM_BytesReadBase and PM_BytesReadDescription are three independent
		/// lookups, each needing its own entry.
		/// </summary>
		public static string PM_BytesRead
		{
			get
			{
				return GetString("PM_BytesRead");
			}
		}

		public static string PM_BytesReadBase
		{
			get
			{
				return GetString("PM_BytesReadBase");
			}
		}

		public static string PM_BytesReadDescription
		{
			get
			{
				return GetString("PM_BytesReadDescription");
			}
		}

		public static string PM_BytesWritten
		{
			get
			{
				return GetString("PM_BytesWritten");
			}
		}

		public static string PM_BytesWrittenBase
		{
			get
			{
				return GetString("PM_BytesWrittenBase");
			}
		}

		public static string PM_BytesWrittenDescription
		{
			get
			{
				return GetString("PM_BytesWrittenDescription");
			}
		}

		/// <summary>
		/// PM_Category and PM_CategoryDescription are two more fixed keys read the same way. Like
		/// every property here, they return null if the table has no entry for the key in any
		/// culture tried.
		/// </summary>
		public static string PM_Category
		{
			get
			{
				return GetString("PM_Category");
			}
		}

		public static string PM_CategoryDescription
		{
			get
			{
				return GetString("PM_CategoryDescription");
			}
		}

		public static string PM_Creates
		{
			get
			{
				return GetString("PM_Creates");
			}
		}

		public static string PM_CreatesDescription
		{
			get
			{
				return GetString("PM_CreatesDescription");
			}
		}

		public static string PM_Deletes
		{
			get
			{
				return GetString("PM_Deletes");
			}
		}

		public static string PM_DeletesDescription
		{
			get
			{
				return GetString("PM_DeletesDescription");
			}
		}

		public static string PM_Reads
		{
			get
			{
				return GetString("PM_Reads");
			}
		}

		public static string PM_ReadsDescription
		{
			get
			{
				return GetString("PM_ReadsDescription");
			}
		}

		public static string PM_TotalObjects
		{
			get
			{
				return GetString("PM_TotalObjects");
			}
		}

		public static string PM_TotalObjectsDescription
		{
			get
			{
				return GetString("PM_TotalObjectsDescription");
			}
		}

		public static string PM_Updates
		{
			get
			{
				return GetString("PM_Updates");
			}
		}

		public static string PM_UpdatesDescription
		{
			get
			{
				return GetString("PM_UpdatesDescription");
			}
		}

		/// <summary>
		/// The S_ keys begin here. They are read the same way as the message keys above: one
		/// GetString call per access with no caching, so reading a property in a loop repeats the
		/// lookup each time.
		/// </summary>
		public static string S_AllowCaching
		{
			get
			{
				return GetString("S_AllowCaching");
			}
		}
		
		public static string S_GlobalNamespace
		{
			get
			{
				return GetString("S_GlobalNamespace");
			}
		}
		
		public static string S_Key
		{
			get
			{
				return GetString("S_Key");
			}
		}
		
		public static string S_LockTicket
		{
			get
			{
				return GetString("S_LockTicket");
			}
		}
		
		public static string S_LockWhenReading
		{
			get
			{
				return GetString("S_LockWhenReading");
			}
		}

		public static string S_Open
		{
			get
			{
				return GetString("S_Open");
			}
		}

		public static string S_Operation
		{
			get 
			{
				return GetString("S_Operation");
			}
		}

		public static string S_OpReadMetadata
		{
			get
			{
				return GetString("S_OpReadMetadata");
			}
		}

		public static string S_StatusCode
		{
			get
			{
				return GetString("S_StatusCode");
			}
		}

		public static string S_UnknownOperation
		{
			get
			{
				return GetString("S_UnknownOperation");
			}
		}
		
		/// <summary>
		/// Last property of the class. Adding a new string means adding a resource entry with the
		/// new key and a getter of this same shape whose literal matches it exactly.
		/// </summary>
		public static string S_UnnamedApplicationName
		{
			get
			{
				return GetString("S_UnnamedApplicationName");
			}
		}
	}
}
