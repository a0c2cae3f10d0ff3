using System;

namespace Sydavan.Client
{
    /// <summary>
    /// The native form of a decimal index value: a 96-bit integer (hi, m, lo), a sign and a
    /// power-of-ten exponent.
    /// </summary>
    internal sealed class DecimalValue
    {
        internal uint lo;
        internal uint m;
        internal uint hi;
        internal short sign;
        internal short exponent;

        internal static int NativeSize
        {
            get { return 16; }
        }
    }
}
