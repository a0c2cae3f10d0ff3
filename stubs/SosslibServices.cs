// Stand-in for the native client library's store-level services (see README: stubs/): app names
// and ids, backing-store modes, and plain stand-ins for what no host here provides: remote
// stores, sign-in, the invocation callbacks, the partition map, error texts and the log string.
using System;
using System.Collections.Generic;
using System.Text;

namespace Sydavan.Client
{
    internal static partial class Sosslib
    {
        private const int BAD_ARGS = (int)StatusCodes.BAD_ARGS;
        private const int MULTI_LOGIN = (int)StatusCodes.MULTI_LOGIN;
        private const int NO_ACTIVE_REM = (int)StatusCodes.NO_ACTIVE_REM;
        private const int CANT_ACCESS_REM = (int)StatusCodes.CANT_ACCESS_REM;
        private const int NO_MAX_CACHE = ClientCache.SSERR_NO_MAX_CACHE;
        private const uint MaxAppId = 0x0FFFFFFF;

        private static readonly Dictionary<string, uint> appIds = new Dictionary<string, uint>();
        private static readonly Dictionary<uint, string> appNames = new Dictionary<uint, string>();
        private static readonly Dictionary<uint, bool[]> backingStoreModes = new Dictionary<uint, bool[]>();
        private static readonly HashSet<uint> remoteStoreApps = new HashSet<uint>();
        private static readonly HashSet<uint> logins = new HashSet<uint>();

        #region App names

        /// <summary>
        /// Each name gets one id for the life of the store, counted up from 1.
        /// </summary>
        internal static int RegisterAppname(string appName, uint length)
        {
            string name = appName.Substring(0, (int)length);
            lock (appIds)
            {
                uint appId;
                if (!appIds.TryGetValue(name, out appId))
                {
                    appId = (uint)appIds.Count + 1;
                    if (appId > MaxAppId)
                        return (int)StatusCodes.LOW_MEM;
                    appIds[name] = appId;
                    appNames[appId] = name;
                }
                return (int)appId;
            }
        }

        internal static int ConvertAppnameToAppId(string appName, uint length, out uint appId)
        {
            int result = RegisterAppname(appName, length);
            appId = result > 0 ? (uint)result : 0;
            return result > 0 ? OK : result;
        }

        internal static int ReadAppname(SosslibHandle handle, uint appId, IntPtr context, ref uint size)
        {
            string name;
            lock (appIds)
            {
                if (!appNames.TryGetValue(appId, out name))
                    return OBJ_NOT_FOUND;
            }
            size = SetPending(handle, Encoding.ASCII.GetBytes(name));
            return OK;
        }

        #endregion

        #region Backing store and remote stores

        internal static int SetAppBackingStoreMode(uint appId, bool enableReadThrough, bool enableWriteThrough, bool backingStoreAdapterPresent)
        {
            lock (backingStoreModes)
                backingStoreModes[appId] = new bool[] { enableReadThrough, enableWriteThrough };
            return OK;
        }

        private static bool IsReadThrough(uint appId)
        {
            bool[] modes;
            lock (backingStoreModes)
                return backingStoreModes.TryGetValue(appId, out modes) && modes[0];
        }

        private static bool IsWriteThrough(uint appId)
        {
            bool[] modes;
            lock (backingStoreModes)
                return backingStoreModes.TryGetValue(appId, out modes) && modes[1];
        }

        internal static int SetAppRemstoreAccess(SosslibHandle handle, uint appId, bool enable, uint count, string[] remoteStoreNames)
        {
            lock (remoteStoreApps)
            {
                if (enable)
                    remoteStoreApps.Add(appId);
                else
                    remoteStoreApps.Remove(appId);
            }
            return OK;
        }

        /// <summary>
        /// No remote store runs here: without names there is none active, with names none can be
        /// reached.
        /// </summary>
        private static int RemoteOnlyRead(uint appId)
        {
            lock (remoteStoreApps)
                return remoteStoreApps.Contains(appId) ? CANT_ACCESS_REM : NO_ACTIVE_REM;
        }

        #endregion

        #region Sign-in

        /// <summary>
        /// Accepts any credentials; a namespace stays logged in until it logs out.
        /// </summary>
        internal static int Login(SosslibHandle handle, uint appId, string userName, byte[] encodedCreds, uint length)
        {
            lock (logins)
                return logins.Add(appId) ? OK : MULTI_LOGIN;
        }

        internal static int Logout(SosslibHandle handle, uint appId, string userName, byte[] encodedCreds, uint length, bool storeWide)
        {
            lock (logins)
                logins.Remove(appId);
            return OK;
        }

        #endregion

        #region Method invocation

        /// <summary>
        /// The stand-in starts no invocations, so no invocation context is ever known.
        /// </summary>
        internal static int GetInvokeKeys(uint context, IArrayAccessor<SydavanObjKey> keys)
        {
            return BAD_ARGS;
        }

        internal static int CompleteInvoke(SosslibHandle handle, uint context, uint successCount, uint failCount)
        {
            return BAD_ARGS;
        }

        internal static void FlushInvoke(uint context)
        {
        }

        internal static int StartIgEventHandling(SosslibHandle handle, SydavanObjKey invocationGridKey)
        {
            return NOT_IMPLEMENTED;
        }

        #endregion

        #region Configuration and diagnostics

        internal static int GetMaxClientCacheSz(SosslibHandle handle)
        {
            return NO_MAX_CACHE;
        }

        /// <summary>
        /// Every partition maps to the one local store, number 0.
        /// </summary>
        internal static int GetPartmap(int[] partmap)
        {
            Array.Clear(partmap, 0, partmap.Length);
            return OK;
        }

        internal static uint GetMaxSvrConn()
        {
            return HandlePool.MaxClientPoolSize;
        }

        internal static string GetErrorMsg(int statusCode)
        {
            if (!Enum.IsDefined(typeof(StatusCodes), statusCode))
                return "unknown status " + statusCode;
            return ((StatusCodes)statusCode).ToString().Replace('_', ' ').ToLowerInvariant();
        }

        /// <summary>
        /// The stand-in writes no log, so the string is not kept.
        /// </summary>
        internal static int SetLogstr(string format, uint length)
        {
            return OK;
        }

        internal static void ClearLogstr()
        {
        }

        #endregion
    }
}
