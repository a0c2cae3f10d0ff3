namespace Sydavan.Client.Resources { 
    using System;
    using System.Reflection;
    using System.Resources;
    using System.Runtime.ExceptionServices;


    /// <summary>
    /// Gives access to localized messages; each property looks up the resource whose name matches
    /// the property name.
    /// </summary>
    internal class StringResources {
           
        /// <summary>
        /// Lookup uses the current UI culture of the calling thread, because no culture is passed
        /// in.
        /// </summary>
        public static string GetString(String resourceName) {
            return ResourceManager.GetString(resourceName);
        }
    
        /// <summary>
        /// Created on first use, not in a static initializer.
        /// </summary>
        private static ResourceManager _resMgr = null;
        

        private static ResourceManager ResourceManager{
            [HandleProcessCorruptedStateExceptions]
            get {
                // Double-checked locking: the unlocked check skips the lock once the manager
                // exists, and the locked check ensures only one manager is ever created.
                if (_resMgr == null) {
                    // Locking on the type object means any other code that locks
                    // typeof(StringResources) shares this lock.
                    lock(typeof(StringResources)) {
                        if (_resMgr == null)  {
                            // The base name must match the embedded resource name in this
                            // assembly, or every lookup below fails at run time.
                            _resMgr = new ResourceManager("Sydavan.Client.StringResources", Assembly.GetExecutingAssembly());        
                        }
                    }
                }  
                
                return _resMgr;
            }
        }

        /// <summary>
        /// The ASSERT_ resources hold text for internal consistency checks on the client cache and
        /// the handle pool.
        /// </summary>
        public static string ASSERT_AttemptToReplaceCacheEntryWithDifferentKey {
            get {
                string resourceName = "ASSERT_AttemptToReplaceCacheEntryWithDifferentKey";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_CacheEntryBackwardLinkDoesntExistInDictionary {
            get {
                string resourceName = "ASSERT_CacheEntryBackwardLinkDoesntExistInDictionary";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_CacheEntryForwardLinkNotInDictionary {
            get {
                string resourceName = "ASSERT_CacheEntryForwardLinkNotInDictionary";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_ClientCacheNextLinkIncorrrect {
            get {
                string resourceName = "ASSERT_ClientCacheNextLinkIncorrrect";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_ClientCachePreviousLinkIncorrrect {
            get {
                string resourceName = "ASSERT_ClientCachePreviousLinkIncorrrect";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_ClientCacheSizeDoesntMatchSumOfBackwardLinkEntries {
            get {
                string resourceName = "ASSERT_ClientCacheSizeDoesntMatchSumOfBackwardLinkEntries";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_ClientCacheSizeDoesntMatchSumOfEntries {
            get {
                string resourceName = "ASSERT_ClientCacheSizeDoesntMatchSumOfEntries";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_CountOfCacheEntryBackwardLinksDoesntMatchDictionaryCount {
            get {
                string resourceName = "ASSERT_CountOfCacheEntryBackwardLinksDoesntMatchDictionaryCount";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_CountOfCacheEntryForwardLinksDoesntMatchDictionaryCount {
            get {
                string resourceName = "ASSERT_CountOfCacheEntryForwardLinksDoesntMatchDictionaryCount";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_ExpectedLruHeadToBeNonNull {
            get {
                string resourceName = "ASSERT_ExpectedLruHeadToBeNonNull";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_ExpectedLruHeadToBeNull {
            get {
                string resourceName = "ASSERT_ExpectedLruHeadToBeNull";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_ExpectedLruTailToBeNonNull {
            get {
                string resourceName = "ASSERT_ExpectedLruTailToBeNonNull";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_ExpectedLruTailToBeNull {
            get {
                string resourceName = "ASSERT_ExpectedLruTailToBeNull";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_HandleAlreadyInPool {
            get {
                string resourceName = "ASSERT_HandleAlreadyInPool";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_HandlePoolStackEmpty {
            get {
                string resourceName = "ASSERT_HandlePoolStackEmpty";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_HandleReturnedToWrongPool {
            get {
                string resourceName = "ASSERT_HandleReturnedToWrongPool";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_InternalErrorPrefix {
            get {
                string resourceName = "ASSERT_InternalErrorPrefix";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_InUseHandlesNegative {
            get {
                string resourceName = "ASSERT_InUseHandlesNegative";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_InvalidHandlePoolCounts {
            get {
                string resourceName = "ASSERT_InvalidHandlePoolCounts";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_LastCacheEntryDoesntMatchLruTail {
            get {
                string resourceName = "ASSERT_LastCacheEntryDoesntMatchLruTail";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_LastEntryDoesntMatchLruHead {
            get {
                string resourceName = "ASSERT_LastEntryDoesntMatchLruHead";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_MaximumHandlePoolSizeExceeded {
            get {
                string resourceName = "ASSERT_MaximumHandlePoolSizeExceeded";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_TooManyBackwardLinkedCacheEntries {
            get {
                string resourceName = "ASSERT_TooManyBackwardLinkedCacheEntries";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_TooManyForwardLinkedCacheEntries {
            get {
                string resourceName = "ASSERT_TooManyForwardLinkedCacheEntries";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_UnexpectedInvokeOpcode {
            get {
                string resourceName = "ASSERT_UnexpectedInvokeOpcode";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ASSERT_UnexpectedMetadataLength {
            get {
                string resourceName = "ASSERT_UnexpectedMetadataLength";
                return ResourceManager.GetString(resourceName);
            }
        }

        /// <summary>
        /// The ERR_ resources hold text for errors reported to callers of the client.
        /// </summary>
        public static string ERR_AppNamespaceAlreadyRegistered {
            get {
                string resourceName = "ERR_AppNamespaceAlreadyRegistered";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_BackingStoreIntervalOutOfRange {
            get {
                string resourceName = "ERR_BackingStoreIntervalOutOfRange";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_ByteStreamUnavailable {
            get {
                string resourceName = "ERR_ByteStreamUnavailable";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_CachedObjectUnavailable {
            get {
                string resourceName = "ERR_CachedObjectUnavailable";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_CannotCreateKeyInGlobalNamespace {
            get {
                string resourceName = "ERR_CannotCreateKeyInGlobalNamespace";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_DataAccessorFactoryAlreadyRegistered {
            get {
                string resourceName = "ERR_DataAccessorFactoryAlreadyRegistered";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_DelegateResultUnavailable {
            get {
                string resourceName = "ERR_DelegateResultUnavailable";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_EndCreateBeforeBeginCreate {
            get {
                string resourceName = "ERR_EndCreateBeforeBeginCreate";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_EndDeleteBeforeBeginDelete {
            get {
                string resourceName = "ERR_EndDeleteBeforeBeginDelete";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_EndReadBeforeBeginRead {
            get {
                string resourceName = "ERR_EndReadBeforeBeginRead";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_EndUpdateBeforeBeginUpdate {
            get {
                string resourceName = "ERR_EndUpdateBeforeBeginUpdate";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_EnumPositionNotStarted {
            get {
                string resourceName = "ERR_EnumPositionNotStarted";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_EnumPositionPastEnd {
            get {
                string resourceName = "ERR_EnumPositionPastEnd";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_IndexCollectionIsFixedSize {
            get {
                string resourceName = "ERR_IndexCollectionIsFixedSize";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_IndexOutOfRange {
            get {
                string resourceName = "ERR_IndexOutOfRange";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_IndexValueTooLarge {
            get {
                string resourceName = "ERR_IndexValueTooLarge";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_InsufficientlyInitialized {
            get {
                string resourceName = "ERR_InsufficientlyInitialized";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_InvalidHandleAcquire {
            get {
                string resourceName = "ERR_InvalidHandleAcquire";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_InvalidHandleRelease {
            get {
                string resourceName = "ERR_InvalidHandleRelease";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_InvalidKeyLength {
            get {
                string resourceName = "ERR_InvalidKeyLength";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_InvokeParameterDataMissing {
            get {
                string resourceName = "ERR_InvokeParameterDataMissing";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_LocalServiceUnavailable {
            get {
                string resourceName = "ERR_LocalServiceUnavailable";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_MaxCacheCannotBeNegative {
            get {
                string resourceName = "ERR_MaxCacheCannotBeNegative";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_MustBeNonNegative {
            get {
                string resourceName = "ERR_MustBeNonNegative";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_MustBeTypedAsIndexValue {
            get {
                string resourceName = "ERR_MustBeTypedAsIndexValue";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_NotAValidEnumValue {
            get {
                string resourceName = "ERR_NotAValidEnumValue";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_NotLicensed {
            get {
                string resourceName = "ERR_NotLicensed";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_OffsetCountArrayBoundsMismatch {
            get {
                string resourceName = "ERR_OffsetCountArrayBoundsMismatch";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_PoolSizeOutOfRange {
            get {
                string resourceName = "ERR_PoolSizeOutOfRange";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_QueryResultIsReadOnly {
            get {
                string resourceName = "ERR_QueryResultIsReadOnly";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_ReadOnly {
            get {
                string resourceName = "ERR_ReadOnly";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_ReadOnlyPoolSize {
            get {
                string resourceName = "ERR_ReadOnlyPoolSize";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_ReadThroughTimeout {
            get {
                string resourceName = "ERR_ReadThroughTimeout";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_ServerNotReady {
            get {
                string resourceName = "ERR_ServerNotReady";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_StateServerExceptionNoKey {
            get {
                string resourceName = "ERR_StateServerExceptionNoKey";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_StateServerExceptionObjectExists {
            get {
                string resourceName = "ERR_StateServerExceptionObjectExists";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_StateServerExceptionObjectLocked {
            get {
                string resourceName = "ERR_StateServerExceptionObjectLocked";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_StateServerExceptionObjectNotFound {
            get {
                string resourceName = "ERR_StateServerExceptionObjectNotFound";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_StateServerExceptionObjReading {
            get {
                string resourceName = "ERR_StateServerExceptionObjReading";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_StateServerExceptionWithKey {
            get {
                string resourceName = "ERR_StateServerExceptionWithKey";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_Timeout {
            get {
                string resourceName = "ERR_Timeout";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_TimeoutOutOfRange {
            get {
                string resourceName = "ERR_TimeoutOutOfRange";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_TooManyDependencies {
            get {
                string resourceName = "ERR_TooManyDependencies";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_UnexpectedMetadataLength {
            get {
                string resourceName = "ERR_UnexpectedMetadataLength";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string ERR_UnexpectedMetadataParentDependencyCount {
            get {
                string resourceName = "ERR_UnexpectedMetadataParentDependencyCount";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string ERR_UnexpectedReadStatus {
            get {
                string resourceName = "ERR_UnexpectedReadStatus";
                return ResourceManager.GetString(resourceName);
            }
        }

        public static string ERR_UnexpectedBackingStoreMode {
            get {
                string resourceName = "ERR_UnexpectedBackingStoreMode";
                return ResourceManager.GetString(resourceName);
            }
        }            
        /// <summary>
        /// The PM_ resources name the performance counter category and its counters;
        /// ProjectInstaller registers them under these localized names.
        /// </summary>
        public static string PM_BytesRead {
            get {
                string resourceName = "PM_BytesRead";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        /// <summary>
        /// This is the base counter that pairs with PM_BytesRead for the average calculation.
        /// </summary>
        public static string PM_BytesReadBase {
            get {
                string resourceName = "PM_BytesReadBase";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string PM_BytesReadDescription {
            get {
                string resourceName = "PM_BytesReadDescription";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string PM_BytesWritten {
            get {
                string resourceName = "PM_BytesWritten";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        /// <summary>
        /// This is the base counter that pairs with PM_BytesWritten for the average calculation.
        /// </summary>
        public static string PM_BytesWrittenBase {
            get {
                string resourceName = "PM_BytesWrittenBase";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string PM_BytesWrittenDescription {
            get {
                string resourceName = "PM_BytesWrittenDescription";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        /// <summary>
        /// The category name is resolved in the installer's culture, so code that opens these
        /// counters later must resolve it the same way.
        /// </summary>
        public static string PM_Category {
            get {
                string resourceName = "PM_Category";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string PM_CategoryDescription {
            get {
                string resourceName = "PM_CategoryDescription";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string PM_Creates {
            get {
                string resourceName = "PM_Creates";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string PM_CreatesDescription {
            get {
                string resourceName = "PM_CreatesDescription";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string PM_Deletes {
            get {
                string resourceName = "PM_Deletes";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string PM_DeletesDescription {
            get {
                string resourceName = "PM_DeletesDescription";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string PM_Reads {
            get {
                string resourceName = "PM_Reads";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string PM_ReadsDescription {
            get {
                string resourceName = "PM_ReadsDescription";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string PM_TotalObjects {
            get {
                string resourceName = "PM_TotalObjects";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string PM_TotalObjectsDescription {
            get {
                string resourceName = "PM_TotalObjectsDescription";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string PM_Updates {
            get {
                string resourceName = "PM_Updates";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string PM_UpdatesDescription {
            get {
                string resourceName = "PM_UpdatesDescription";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        /// <summary>
        /// The S_ resources hold labels and fragments used to build messages.
        /// </summary>
        public static string S_AllowCaching {
            get {
                string resourceName = "S_AllowCaching";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string S_GlobalNamespace {
            get {
                string resourceName = "S_GlobalNamespace";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string S_Key {
            get {
                string resourceName = "S_Key";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string S_LockTicket {
            get {
                string resourceName = "S_LockTicket";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string S_LockWhenReading {
            get {
                string resourceName = "S_LockWhenReading";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string S_Open {
            get {
                string resourceName = "S_Open";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string S_Operation {
            get {
                string resourceName = "S_Operation";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string S_OpReadMetadata {
            get {
                string resourceName = "S_OpReadMetadata";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string S_StatusCode {
            get {
                string resourceName = "S_StatusCode";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string S_UnknownOperation {
            get {
                string resourceName = "S_UnknownOperation";
                return ResourceManager.GetString(resourceName);
            }
        }
            
        public static string S_UnnamedApplicationName {
            get {
                string resourceName = "S_UnnamedApplicationName";
                return ResourceManager.GetString(resourceName);
            }
        }     
    } // class StringResources
} // namespace 
