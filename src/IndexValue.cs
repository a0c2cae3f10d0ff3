/*
 * Holds one index value as a byte array and converts typed inputs into it. Byte arrays, Guid,
 * bool, int, long, DateTime and decimal values are serialized and copied into a zero-filled buffer
 * of MaxValueByteLength bytes, while strings are encoded as UTF-16 and replaced by their SHA-256
 * hash. Equality compares the bytes, and Bytes returns a copy so callers cannot change the stored
 * buffer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace Sydavan.Client
{
    [Serializable]
    public class IndexValue
    {
        private byte[] _value;

        /// <summary>
        /// One SHA-256 instance shared by all string constructors.
        /// </summary>
        private static HashAlgorithm hashCodeProvider;

        private static HashAlgorithm HashCodeProvider
        {
            get
            {
                // Concurrent first callers may each create an instance, but CompareExchange
                // publishes only the first, and every caller returns that published one.
                if ( hashCodeProvider == null )
                {
                    HashAlgorithm tmp = SHA256.Create();
                    tmp.Initialize();
                    System.Threading.Interlocked.CompareExchange( ref hashCodeProvider, tmp, null );
                }
                return hashCodeProvider;
            }
        }

        /// <summary>
        /// Null passes this check; only arrays longer than MaxValueByteLength are rejected.
        /// </summary>
        private void CheckLength( byte[] value )
        {
            if ( ( value != null ) && ( value.Length > IndexValue.MaxValueByteLength ) )
            {
                throw new ArgumentException( String.Format(
                    DAStringResources.ERR_IndexValueTooLarge,
                    IndexValue.MaxValueByteLength ),
                    "value" );
            }
        }

        /// <summary>
        /// Pads to the full length: an int gives 4 bytes followed by zeros up to
        /// MaxValueByteLength.
        /// </summary>
        private byte[] CloneAndExtend( byte[] value )
        {
            CheckLength( value );

            byte[] clonedValue = new byte[ IndexValue.MaxValueByteLength ];
            value.CopyTo( clonedValue, 0 );

            return clonedValue;
        }

        internal IndexValue()
        {
            this._value = null;
        }

        /// <summary>
        /// Reads the bytes of a native index value.
        /// </summary>
        internal IndexValue( SydavanIndexValue sydavanIndexValue )
        {
            this._value = sydavanIndexValue.GetBytes();
        }

        /// <summary>
        /// Clears the target first, so a value with no bytes leaves it empty.
        /// </summary>
        internal virtual void CopyTo( SydavanIndexValue sydavanIndexValue )
        {
            sydavanIndexValue.Clear();
            if ( this._value == null )
            {
                return;
            }

            sydavanIndexValue.CopyFrom( this._value );
        }

        public static int MaxValueByteLength
        {
            get { return NativeLayout.IndexValueSize; }
        }

        public IndexValue( byte[] value )
        {
            _value = CloneAndExtend( value );
        }

        public IndexValue( string value )
        {
            // A HashAlgorithm instance keeps internal state, so calls on the shared instance are
            // serialized with this lock.
            lock ( HashCodeProvider )
            {
                _value = HashCodeProvider.ComputeHash( System.Text.Encoding.Unicode.GetBytes( value ) );
            }
        }

        public IndexValue( Guid value )
        {
            _value = CloneAndExtend( value.ToByteArray() );
        }

        public IndexValue( bool value )
        {
            _value = CloneAndExtend( BitConverter.GetBytes( value ) );
        }

        public IndexValue( int value )
        {
            _value = CloneAndExtend( BitConverter.GetBytes( value ) );
        }

        public IndexValue( DateTime value )
        {
            // Only Ticks is stored, so two DateTime values with the same ticks but different Kind
            // give equal index values.
            _value = CloneAndExtend( BitConverter.GetBytes( value.Ticks ) );
        }

        public IndexValue( long value )
        {
            _value = CloneAndExtend( BitConverter.GetBytes( value ) );
        }

        public IndexValue( decimal value )
        {
            // GetBits returns four ints, so the serialized decimal is 16 bytes before padding.
            int[] binaryRepresentation = decimal.GetBits( value );
            byte[] serializedValue = new byte[ binaryRepresentation.Length * 4 ]; ;

            for ( int idx = 0; idx < binaryRepresentation.Length; ++idx )
            {
                BitConverter.GetBytes( binaryRepresentation[ idx ] ).CopyTo( serializedValue, idx * 4 );
            }

            _value = CloneAndExtend( serializedValue );
        }

        public virtual void CopyTo( Array array, int index )
        {
            Array.Copy( _value, 0, array, index, _value.Length );
        }

        /// <summary>
        /// Walks from the last byte to the first, shifting left by one before each odd-indexed
        /// byte; for bytes {1, 2}: index 1 gives 0 shifted then xor 2 = 2, index 0 gives 2 xor 1 =
        /// 3.
        /// </summary>
        public override int GetHashCode()
        {
            // Avoid division as its implemented in software.  Assumes the low bit is the most random
            // bit of the hash value.
            if ( _value == null )
            {
                return 0;
            }
            else
            {
                int hashCode = 0;
                for ( int i = _value.Length - 1; i >= 0; i-- )
                {
                    if ( ( i & 0x01 ) != 0 )
                    {
                        hashCode <<= 1;
                    }
                    hashCode ^= _value[ i ];
                }

                return hashCode;
            }
        }

        public override bool Equals( object other )
        {
            if ( other == null )
            {
                return false;
            }

            // Requires the exact type, so an instance of a derived class never equals an
            // IndexValue.
            if ( other.GetType() != typeof( IndexValue ) )
            {
                return false;
            }

            IndexValue otherIndexValue = (IndexValue) other;

            if ( _value == null )
            {
                // "return true" if both are null
                return ( otherIndexValue._value == null );
            }
            else if ( otherIndexValue._value == null )
            {
                return false;
            }
            else
            {
                if ( _value.Length != otherIndexValue._value.Length )
                {
                    return false;
                }

                for ( int i = 0; i < _value.Length; ++i )
                {
                    if ( _value[ i ] != otherIndexValue._value[ i ] )
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public virtual byte[] Bytes
        {
            get
            {
                byte[] tmp = _value;
                if ( tmp == null )
                {
                    return null;
                }
                return (byte[]) tmp.Clone();
            }
        }
    }
}
