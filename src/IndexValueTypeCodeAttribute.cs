/*
 * Attribute that records a BlobValueTypeCode on an interface; it may be applied once per interface
 * and is inherited.
 */
using System;

namespace Sydavan.Client
{
    /// <summary>
    /// Associates a blob value type code with an interface.
    /// </summary>
    [AttributeUsage( AttributeTargets.Interface, Inherited = true, AllowMultiple = false )]
    internal sealed class IndexValueTypeCodeAttribute : Attribute
    {
        private BlobValueTypeCode _typeCode;

        public IndexValueTypeCodeAttribute( BlobValueTypeCode typeCode )
        {
            _typeCode = typeCode;
        }

        public BlobValueTypeCode TypeCode
        {
            get
            {
                return _typeCode;
            }
        }
    }
}
