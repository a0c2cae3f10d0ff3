/*
 * Exposes localized text from one embedded resource set through static properties, each passing
 * its own name as the lookup key to a single lazily created ResourceManager. The manager is built
 * on first use under a lock and then reused. Every property get performs a fresh lookup, so the
 * text follows the calling thread's current UI culture at that moment. Keys fall into ASSERT_,
 * ERR_, PM_ and S_ groups, and ProjectInstaller reads every PM_ entry to name and describe the
 * performance counters it installs.
 */
namespace Sydavan.Client.Resources { 
    using System;
    using System.Reflection;
    using System.Resources;
    using System.Runtime.ExceptionServices;


    /// <summary>
    /// Has only static members, so no instance is needed to read any string.
    /// </summary>
    internal class StringResources {
           
        /// <summary>
        /// Lets callers look up a key held as text. ResourceManager.GetString returns null when the
        /// resource set has no such key, and throws MissingManifestResourceException when no
        /// resources can be found for the culture or its fallbacks.
        /// </summary>
        public static string GetString(String resourceName) {
            return ResourceManager.GetString(resourceName);
        }
    
        /// <summary>
        /// Null until the first lookup, assigned once inside the lock and never reset afterwards.
        /// </summary>
        private static ResourceManager _resMgr = null;
        

        /// <summary>
        /// The unlocked first check lets every call after initialization skip the lock. The second
        /// check inside the lock stops two threads that both saw null from each creating a manager.
        /// </summary>
        private static ResourceManager ResourceManager{
            [HandleProcessCorruptedStateExceptions]
            get {
                if (_resMgr == null) {
                    lock(typeof(StringResources)) {
                        if (_resMgr == null)  {
                            // The base name is fixed text, not derived from this class's
                            // namespace, and must match the name of the resources embedded in the
                            // executing assembly. A mismatch is not reported here; it surfaces
                            // when a lookup throws MissingManifestResourceException.
                            _resMgr = new ResourceManager("Sydavan.Client.StringResources", Assembly.GetExecutingAssembly());        
                        }
                    }
                }  
                
                // The reference never changes once assigned, so returning it without the lock
                // gives every caller the same manager.
                return _resMgr;
            }
        }

        /// <summary>
        /// Each property passes a key spelled exactly as its own name, as every one in this class
        /// does. Keep the two identical when adding or renaming, because a mismatched key makes the
        /// getter return null instead of failing.
        /// </summary>
        public static string ASSERT_AttemptToReplaceCacheEntryWithDifferentKey {
            get {
                return ResourceManager.GetString("ASSERT_AttemptToReplaceCacheEntryWithDifferentKey");
            }
        }

        /// <summary>
        /// ResourceManager keeps the resource set for each culture after its first load, so
        /// repeated gets reuse it rather than reading the embedded resources again.
        /// </summary>
        public static string ASSERT_CacheEntryBackwardLinkDoesntExistInDictionary {
            get {
                return ResourceManager.GetString("ASSERT_CacheEntryBackwardLinkDoesntExistInDictionary");
            }
        }

        public static string ASSERT_CacheEntryForwardLinkNotInDictionary {
            get {
                return ResourceManager.GetString("ASSERT_CacheEntryForwardLinkNotInDictionary");
            }
        }

        public static string ASSERT_ClientCacheNextLinkIncorrrect {
            get {
                return ResourceManager.GetString("ASSERT_ClientCacheNextLinkIncorrrect");
            }
        }

        public static string ASSERT_ClientCachePreviousLinkIncorrrect {
            get {
                return ResourceManager.GetString("ASSERT_ClientCachePreviousLinkIncorrrect");
            }
        }

        /// <summary>
        /// Nothing here formats or checks the text; any placeholders it holds are filled by whoever
        /// uses the returned string.
        /// </summary>
        public static string ASSERT_ClientCacheSizeDoesntMatchSumOfBackwardLinkEntries {
            get {
                return ResourceManager.GetString("ASSERT_ClientCacheSizeDoesntMatchSumOfBackwardLinkEntries");
            }
        }

        public static string ASSERT_ClientCacheSizeDoesntMatchSumOfEntries {
            get {
                return ResourceManager.GetString("ASSERT_ClientCacheSizeDoesntMatchSumOfEntries");
            }
        }

        public static string ASSERT_CountOfCacheEntryBackwardLinksDoesntMatchDictionaryCount {
            get {
                return ResourceManager.GetString("ASSERT_CountOfCacheEntryBackwardLinksDoesntMatchDictionaryCount");
            }
        }

        public static string ASSERT_CountOfCacheEntryForwardLinksDoesntMatchDictionaryCount {
            get {
                return ResourceManager.GetString("ASSERT_CountOfCacheEntryForwardLinksDoesntMatchDictionaryCount");
            }
        }

        public static string ASSERT_ExpectedLruHeadToBeNonNull {
            get {
                return ResourceManager.GetString("ASSERT_ExpectedLruHeadToBeNonNull");
            }
        }

        public static string ASSERT_ExpectedLruHeadToBeNull {
            get {
                return ResourceManager.GetString("ASSERT_ExpectedLruHeadToBeNull");
            }
        }

        public static string ASSERT_ExpectedLruTailToBeNonNull {
            get {
                return ResourceManager.GetString("ASSERT_ExpectedLruTailToBeNonNull");
            }
        }

        public static string ASSERT_ExpectedLruTailToBeNull {
            get {
                return ResourceManager.GetString("ASSERT_ExpectedLruTailToBeNull");
            }
        }

        /// <summary>
        /// The returned string is the one stored for the current UI culture, falling back to the
        /// neutral resources when that culture has no entry for the key.
        /// </summary>
        public static string ASSERT_HandleAlreadyInPool {
            get {
                return ResourceManager.GetString("ASSERT_HandleAlreadyInPool");
            }
        }

        public static string ASSERT_HandlePoolStackEmpty {
            get {
                return ResourceManager.GetString("ASSERT_HandlePoolStackEmpty");
            }
        }

        public static string ASSERT_HandleReturnedToWrongPool {
            get {
                return ResourceManager.GetString("ASSERT_HandleReturnedToWrongPool");
            }
        }

        /// <summary>
        /// Returned as stored; this class joins it with no other text.
        /// </summary>
        public static string ASSERT_InternalErrorPrefix {
            get {
                return ResourceManager.GetString("ASSERT_InternalErrorPrefix");
            }
        }

        public static string ASSERT_InUseHandlesNegative {
            get {
                return ResourceManager.GetString("ASSERT_InUseHandlesNegative");
            }
        }

        public static string ASSERT_InvalidHandlePoolCounts {
            get {
                return ResourceManager.GetString("ASSERT_InvalidHandlePoolCounts");
            }
        }

        public static string ASSERT_LastCacheEntryDoesntMatchLruTail {
            get {
                return ResourceManager.GetString("ASSERT_LastCacheEntryDoesntMatchLruTail");
            }
        }

        public static string ASSERT_LastEntryDoesntMatchLruHead {
            get {
                return ResourceManager.GetString("ASSERT_LastEntryDoesntMatchLruHead");
            }
        }

        public static string ASSERT_MaximumHandlePoolSizeExceeded {
            get {
                return ResourceManager.GetString("ASSERT_MaximumHandlePoolSizeExceeded");
            }
        }

        public static string ASSERT_TooManyBackwardLinkedCacheEntries {
            get {
                return ResourceManager.GetString("ASSERT_TooManyBackwardLinkedCacheEntries");
            }
        }

        public static string ASSERT_TooManyForwardLinkedCacheEntries {
            get {
                return ResourceManager.GetString("ASSERT_TooManyForwardLinkedCacheEntries");
            }
        }

        public static string ASSERT_UnexpectedInvokeOpcode {
            get {
                return ResourceManager.GetString("ASSERT_UnexpectedInvokeOpcode");
            }
        }

        /// <summary>
        /// ASSERT_UnexpectedMetadataLength and ERR_UnexpectedMetadataLength are separate keys, so
        /// changing the text of one leaves the other unchanged.
        /// </summary>
        public static string ASSERT_UnexpectedMetadataLength {
            get {
                return ResourceManager.GetString("ASSERT_UnexpectedMetadataLength");
            }
        }

        /// <summary>
        /// ERR_ entries are read the same way. Because each get resolves the culture at call time,
        /// text fetched on a worker thread uses that thread's CurrentUICulture rather than the one
        /// active where the work started.
        /// </summary>
        public static string ERR_AppNamespaceAlreadyRegistered {
            get {
                return ResourceManager.GetString("ERR_AppNamespaceAlreadyRegistered");
            }
        }

        public static string ERR_BackingStoreIntervalOutOfRange {
            get {
                return ResourceManager.GetString("ERR_BackingStoreIntervalOutOfRange");
            }
        }

        public static string ERR_ByteStreamUnavailable {
            get {
                return ResourceManager.GetString("ERR_ByteStreamUnavailable");
            }
        }

        public static string ERR_CachedObjectUnavailable {
            get {
                return ResourceManager.GetString("ERR_CachedObjectUnavailable");
            }
        }

        public static string ERR_CannotCreateKeyInGlobalNamespace {
            get {
                return ResourceManager.GetString("ERR_CannotCreateKeyInGlobalNamespace");
            }
        }

        public static string ERR_DataAccessorFactoryAlreadyRegistered {
            get {
                return ResourceManager.GetString("ERR_DataAccessorFactoryAlreadyRegistered");
            }
        }

        public static string ERR_DelegateResultUnavailable {
            get {
                return ResourceManager.GetString("ERR_DelegateResultUnavailable");
            }
        }

        /// <summary>
        /// ERR_EndCreateBeforeBeginCreate and the three entries after it each have their own key,
        /// so each operation can be given its own wording.
        /// </summary>
        public static string ERR_EndCreateBeforeBeginCreate {
            get {
                return ResourceManager.GetString("ERR_EndCreateBeforeBeginCreate");
            }
        }

        public static string ERR_EndDeleteBeforeBeginDelete {
            get {
                return ResourceManager.GetString("ERR_EndDeleteBeforeBeginDelete");
            }
        }

        public static string ERR_EndReadBeforeBeginRead {
            get {
                return ResourceManager.GetString("ERR_EndReadBeforeBeginRead");
            }
        }

        public static string ERR_EndUpdateBeforeBeginUpdate {
            get {
                return ResourceManager.GetString("ERR_EndUpdateBeforeBeginUpdate");
            }
        }

        public static string ERR_EnumPositionNotStarted {
            get {
                return ResourceManager.GetString("ERR_EnumPositionNotStarted");
            }
        }

        public static string ERR_EnumPositionPastEnd {
            get {
                return ResourceManager.GetString("ERR_EnumPositionPastEnd");
            }
        }

        public static string ERR_IndexCollectionIsFixedSize {
            get {
                return ResourceManager.GetString("ERR_IndexCollectionIsFixedSize");
            }
        }

        public static string ERR_IndexOutOfRange {
            get {
                return ResourceManager.GetString("ERR_IndexOutOfRange");
            }
        }

        public static string ERR_IndexValueTooLarge {
            get {
                return ResourceManager.GetString("ERR_IndexValueTooLarge");
            }
        }

        public static string ERR_InsufficientlyInitialized {
            get {
                return ResourceManager.GetString("ERR_InsufficientlyInitialized");
            }
        }

        public static string ERR_InvalidHandleAcquire {
            get {
                return ResourceManager.GetString("ERR_InvalidHandleAcquire");
            }
        }

        public static string ERR_InvalidHandleRelease {
            get {
                return ResourceManager.GetString("ERR_InvalidHandleRelease");
            }
        }

        public static string ERR_InvalidKeyLength {
            get {
                return ResourceManager.GetString("ERR_InvalidKeyLength");
            }
        }

        public static string ERR_InvokeParameterDataMissing {
            get {
                return ResourceManager.GetString("ERR_InvokeParameterDataMissing");
            }
        }

        public static string ERR_LocalServiceUnavailable {
            get {
                return ResourceManager.GetString("ERR_LocalServiceUnavailable");
            }
        }

        public static string ERR_MaxCacheCannotBeNegative {
            get {
                return ResourceManager.GetString("ERR_MaxCacheCannotBeNegative");
            }
        }

        public static string ERR_MustBeNonNegative {
            get {
                return ResourceManager.GetString("ERR_MustBeNonNegative");
            }
        }

        public static string ERR_MustBeTypedAsIndexValue {
            get {
                return ResourceManager.GetString("ERR_MustBeTypedAsIndexValue");
            }
        }

        public static string ERR_NotAValidEnumValue {
            get {
                return ResourceManager.GetString("ERR_NotAValidEnumValue");
            }
        }

        public static string ERR_NotLicensed {
            get {
                return ResourceManager.GetString("ERR_NotLicensed");
            }
        }

        public static string ERR_OffsetCountArrayBoundsMismatch {
            get {
                return ResourceManager.GetString("ERR_OffsetCountArrayBoundsMismatch");
            }
        }

        public static string ERR_PoolSizeOutOfRange {
            get {
                return ResourceManager.GetString("ERR_PoolSizeOutOfRange");
            }
        }

        public static string ERR_QueryResultIsReadOnly {
            get {
                return ResourceManager.GetString("ERR_QueryResultIsReadOnly");
            }
        }

        public static string ERR_ReadOnly {
            get {
                return ResourceManager.GetString("ERR_ReadOnly");
            }
        }

        public static string ERR_ReadOnlyPoolSize {
            get {
                return ResourceManager.GetString("ERR_ReadOnlyPoolSize");
            }
        }

        public static string ERR_ReadThroughTimeout {
            get {
                return ResourceManager.GetString("ERR_ReadThroughTimeout");
            }
        }

        public static string ERR_ServerNotReady {
            get {
                return ResourceManager.GetString("ERR_ServerNotReady");
            }
        }

        /// <summary>
        /// ERR_StateServerExceptionNoKey and ERR_StateServerExceptionWithKey are separate entries;
        /// choosing between them is left to the caller.
        /// </summary>
        public static string ERR_StateServerExceptionNoKey {
            get {
                return ResourceManager.GetString("ERR_StateServerExceptionNoKey");
            }
        }

        public static string ERR_StateServerExceptionObjectExists {
            get {
                return ResourceManager.GetString("ERR_StateServerExceptionObjectExists");
            }
        }

        public static string ERR_StateServerExceptionObjectLocked {
            get {
                return ResourceManager.GetString("ERR_StateServerExceptionObjectLocked");
            }
        }

        public static string ERR_StateServerExceptionObjectNotFound {
            get {
                return ResourceManager.GetString("ERR_StateServerExceptionObjectNotFound");
            }
        }

        public static string ERR_StateServerExceptionObjReading {
            get {
                return ResourceManager.GetString("ERR_StateServerExceptionObjReading");
            }
        }

        public static string ERR_StateServerExceptionWithKey {
            get {
                return ResourceManager.GetString("ERR_StateServerExceptionWithKey");
            }
        }

        public static string ERR_Timeout {
            get {
                return ResourceManager.GetString("ERR_Timeout");
            }
        }

        public static string ERR_TimeoutOutOfRange {
            get {
                return ResourceManager.GetString("ERR_TimeoutOutOfRange");
            }
        }

        public static string ERR_TooManyDependencies {
            get {
                return ResourceManager.GetString("ERR_TooManyDependencies");
            }
        }

        public static string ERR_UnexpectedMetadataLength {
            get {
                return ResourceManager.GetString("ERR_UnexpectedMetadataLength");
            }
        }
            
        public static string ERR_UnexpectedMetadataParentDependencyCount {
            get {
                return ResourceManager.GetString("ERR_UnexpectedMetadataParentDependencyCount");
            }
        }
            
        public static string ERR_UnexpectedReadStatus {
            get {
                return ResourceManager.GetString("ERR_UnexpectedReadStatus");
            }
        }

        /// <summary>
        /// The last ERR_ entry; the PM_ entries that follow are read by ProjectInstaller when it
        /// builds its counter installer.
        /// </summary>
        public static string ERR_UnexpectedBackingStoreMode {
            get {
                return ResourceManager.GetString("ERR_UnexpectedBackingStoreMode");
            }
        }            
        /// <summary>
        /// ProjectInstaller uses this text as the name of an AverageCount64 counter. The installed
        /// name is whatever this lookup returns under the culture active when the installer runs.
        /// </summary>
        public static string PM_BytesRead {
            get {
                return ResourceManager.GetString("PM_BytesRead");
            }
        }
            
        /// <summary>
        /// Names the AverageBase counter that ProjectInstaller places directly after the
        /// PM_BytesRead counter; it gets empty help text, not a description entry.
        /// </summary>
        public static string PM_BytesReadBase {
            get {
                return ResourceManager.GetString("PM_BytesReadBase");
            }
        }
            
        /// <summary>
        /// Help text for the PM_BytesRead counter.
        /// </summary>
        public static string PM_BytesReadDescription {
            get {
                return ResourceManager.GetString("PM_BytesReadDescription");
            }
        }
            
        /// <summary>
        /// Names the second AverageCount64 counter in ProjectInstaller.
        /// </summary>
        public static string PM_BytesWritten {
            get {
                return ResourceManager.GetString("PM_BytesWritten");
            }
        }
            
        /// <summary>
        /// Names the AverageBase counter placed directly after the PM_BytesWritten counter, again
        /// with empty help text.
        /// </summary>
        public static string PM_BytesWrittenBase {
            get {
                return ResourceManager.GetString("PM_BytesWrittenBase");
            }
        }
            
        /// <summary>
        /// Help text for the PM_BytesWritten counter.
        /// </summary>
        public static string PM_BytesWrittenDescription {
            get {
                return ResourceManager.GetString("PM_BytesWrittenDescription");
            }
        }
            
        /// <summary>
        /// Becomes the CategoryName of the installed counter category, under which all nine
        /// counters are created.
        /// </summary>
        public static string PM_Category {
            get {
                return ResourceManager.GetString("PM_Category");
            }
        }
            
        /// <summary>
        /// Becomes the category's CategoryHelp.
        /// </summary>
        public static string PM_CategoryDescription {
            get {
                return ResourceManager.GetString("PM_CategoryDescription");
            }
        }
            
        /// <summary>
        /// Names a RateOfCountsPerSecond32 counter, as do PM_Reads, PM_Updates and PM_Deletes.
        /// </summary>
        public static string PM_Creates {
            get {
                return ResourceManager.GetString("PM_Creates");
            }
        }
            
        /// <summary>
        /// Help text for the PM_Creates counter.
        /// </summary>
        public static string PM_CreatesDescription {
            get {
                return ResourceManager.GetString("PM_CreatesDescription");
            }
        }
            
        /// <summary>
        /// Names the last of the four per-second rate counters, in the order ProjectInstaller lists
        /// them.
        /// </summary>
        public static string PM_Deletes {
            get {
                return ResourceManager.GetString("PM_Deletes");
            }
        }
            
        public static string PM_DeletesDescription {
            get {
                return ResourceManager.GetString("PM_DeletesDescription");
            }
        }
            
        public static string PM_Reads {
            get {
                return ResourceManager.GetString("PM_Reads");
            }
        }
            
        /// <summary>
        /// Help text for the PM_Reads counter.
        /// </summary>
        public static string PM_ReadsDescription {
            get {
                return ResourceManager.GetString("PM_ReadsDescription");
            }
        }
            
        /// <summary>
        /// Names the only NumberOfItems32 counter, first in ProjectInstaller's list.
        /// </summary>
        public static string PM_TotalObjects {
            get {
                return ResourceManager.GetString("PM_TotalObjects");
            }
        }
            
        public static string PM_TotalObjectsDescription {
            get {
                return ResourceManager.GetString("PM_TotalObjectsDescription");
            }
        }
            
        public static string PM_Updates {
            get {
                return ResourceManager.GetString("PM_Updates");
            }
        }
            
        public static string PM_UpdatesDescription {
            get {
                return ResourceManager.GetString("PM_UpdatesDescription");
            }
        }
            
        /// <summary>
        /// S_ entries are fetched the same way; ProjectInstaller uses none of them.
        /// </summary>
        public static string S_AllowCaching {
            get {
                return ResourceManager.GetString("S_AllowCaching");
            }
        }
            
        public static string S_GlobalNamespace {
            get {
                return ResourceManager.GetString("S_GlobalNamespace");
            }
        }
            
        public static string S_Key {
            get {
                return ResourceManager.GetString("S_Key");
            }
        }
            
        public static string S_LockTicket {
            get {
                return ResourceManager.GetString("S_LockTicket");
            }
        }
            
        public static string S_LockWhenReading {
            get {
                return ResourceManager.GetString("S_LockWhenReading");
            }
        }
            
        public static string S_Open {
            get {
                return ResourceManager.GetString("S_Open");
            }
        }
            
        public static string S_Operation {
            get {
                return ResourceManager.GetString("S_Operation");
            }
        }
            
        public static string S_OpReadMetadata {
            get {
                return ResourceManager.GetString("S_OpReadMetadata");
            }
        }
            
        public static string S_StatusCode {
            get {
                return ResourceManager.GetString("S_StatusCode");
            }
        }
            
        public static string S_UnknownOperation {
            get {
                return ResourceManager.GetString("S_UnknownOperation");
            }
        }
            
        public static string S_UnnamedApplicationName {
            get {
                return ResourceManager.GetString("S_UnnamedApplicationName");
            }
        }     
    } // class StringResources
} // namespace 
