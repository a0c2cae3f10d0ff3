using System;
using System.Runtime.InteropServices;

namespace Sydavan.Client {

    /// <summary>
    /// <c>DeleteOptions</c> provides a way to specify options that apply when a cached
    /// object is deleted from a cache.
    /// </summary>
    [Serializable, ComVisible(true), Guid("8A6F9A9C-7D7F-4640-BB81-BE6052003F64")]
    [Flags]
    public enum DeleteOptions : int{
        /// <summary>
        /// Specifies that no special delete options apply.
        /// </summary>
        None = 0,

        /// <summary>
        /// Overrides that server behavior of returning an error if the cache
        /// entry to be deleted does not exist.  When this option is
        /// specified, the server will return a value of ObjectDoesNotExist
        /// indicating that the object to be deleted was not present on the server
        /// under the key specified.
        /// </summary>
        ObjectMayNotExist = 1,
        /// <summary>
        /// When this option is specified, the server will return a value of
        /// <c>ObjectUnchanged</c> indicating that the version number stored
        /// on the server is different from the version specified and the
        /// object will not be deleted.
        /// </summary>
        DeleteIfSameVersion = 2,
    }

	/// <summary>
	/// <c>DeleteResult</c> identifies the cache entry deletion result code.
	/// </summary>
	[Serializable, ComVisible(true), Guid("2C60AE8D-4EE1-4a67-BB74-86BA6E2C5E98")]
    public enum DeleteResult {
        /// <include file='CstateXmlTags.xml' path='TOP/CommonValues/Value[@name="Success"]/DoEnums/*' />
        Success = 0,
        /// <summary>
        /// A cache <c>Delete</c> has failed because the cache
        /// entry was not found.
        /// </summary>
        ObjectNotFound = 1,
    }
}
