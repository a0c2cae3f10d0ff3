using System.Runtime.InteropServices;

namespace Sydavan.Client {
    // Note: These are duplicate from Sosslib.h - the values *must* stay in sync.
    //
	/// <summary>
	/// <c>StatusCodes</c> defines status codes that are returned from lower layers of software including the
    /// native client interface (<c>SOSSLIB.DLL/.so</c>).
    /// In general all Status codes are negative.  Zero or higher is considered a Success. 
	/// </summary>
	[ComVisible(true), Guid("41f14d89-2087-4a47-be66-cadd45601ab8")]
    public enum StatusCodes {
        /// <summary>
        /// Values must match the native library; -130 and below are not listed.
        /// </summary>
        CANT_INIT = -101,
        BAD_HANDLE = -102,
        HANDLE_BUSY = -103,
        CANT_CONNECT = -104,
        BAD_KEY = -105,
        BAD_ARGS = -106,
        CANT_ACCESS = -107,
        OBJ_EXISTS = -108,
        OBJ_NOT_FOUND = -109,
        NOT_READING = -110,
        APPNAME_INUSE = -111,
        OBJ_LOCKED = -112,
        NO_SUCH_APPID = -113,
        LOW_MEM = -114,
        OP_FAILED = -115,
        NOT_LICENSED = -116,
        NOT_READY = -117,
        TIMEOUT = -118,
        OBJ_READING = -119,
        VERSION_MISMATCH = -120,
        BAD_PROPERTIES = -121,
        AUTH_NOT_NEEDED = -122,
        MULTI_LOGIN = -123,
        NOT_AUTHORIZED = -124,
        CANT_ACCESS_REM = -125,
        NO_ACTIVE_REM = -126,
        LCL_NAME_NOT_SET = -127,
        PROXY_FOUND = -128,
        NOT_IMPLEMENTED = -129,
        DA_NO_ERROR = 0,
	}
}
