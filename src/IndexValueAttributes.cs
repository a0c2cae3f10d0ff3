/*
 * Bit flags describing an index value; they combine, so IsHashFilter | IsHashed is 6.
 */
using System;

namespace Sydavan.Client
{
    [Flags]
    internal enum IndexValueAttributes
    {
        None = 0,
        IsQueryExpression = 1,
        IsHashFilter = 2,
        IsHashed = 4
    }
}
