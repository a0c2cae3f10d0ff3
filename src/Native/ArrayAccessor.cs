using System;

namespace Sydavan.Client
{
    /// <summary>
    /// Indexed access to a fixed-length native array, the way the native structs expose theirs.
    /// </summary>
    internal interface IArrayAccessor<T>
    {
        int Length { get; }

        T this[int index] { get; set; }
    }

    /// <summary>
    /// An accessor over a managed array of elements.
    /// </summary>
    internal sealed class ArrayAccessor<T> : IArrayAccessor<T>
    {
        private readonly T[] _items;

        internal ArrayAccessor(T[] items)
        {
            _items = items;
        }

        public int Length
        {
            get { return _items.Length; }
        }

        public T this[int index]
        {
            get { return _items[index]; }
            set { _items[index] = value; }
        }
    }

    /// <summary>
    /// An accessor that reads and writes integers of one width in place in a region of a byte
    /// buffer, little-endian, as a native union of byte, uint and ulong components does.
    /// </summary>
    internal sealed class ByteRegionAccessor<T> : IArrayAccessor<T>
    {
        private readonly byte[] _bytes;
        private readonly int _offset;
        private readonly int _width;
        private readonly int _length;

        internal ByteRegionAccessor(byte[] bytes, int offset, int count, int width)
        {
            _bytes = bytes;
            _offset = offset;
            _width = width;
            _length = count / width;
        }

        public int Length
        {
            get { return _length; }
        }

        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= _length)
                    throw new IndexOutOfRangeException();
                ulong value = 0;
                for (int i = _width - 1; i >= 0; --i)
                    value = (value << 8) | _bytes[_offset + index * _width + i];
                return (T)Convert.ChangeType(value, typeof(T));
            }
            set
            {
                if (index < 0 || index >= _length)
                    throw new IndexOutOfRangeException();
                ulong v = Convert.ToUInt64(value);
                for (int i = 0; i < _width; ++i, v >>= 8)
                    _bytes[_offset + index * _width + i] = (byte)v;
            }
        }
    }
}
