/*
 * A delegate that rebuilds an index-value object from its byte form.
 */
namespace Sydavan.Client
{
    internal delegate IConvertibleToIndexValue IndexValueTypeFactory(byte[] bytes);
}
