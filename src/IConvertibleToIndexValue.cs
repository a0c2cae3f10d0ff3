/*
 * Declares converting a value to bytes for use as an index value.
 */
namespace Sydavan.Client
{
    internal interface IConvertibleToIndexValue
    {
        byte[] ToByteArray();
    }
}
