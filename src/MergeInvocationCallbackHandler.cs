/*
 * A delegate type for handlers that receive merge invocation arguments.
 */
namespace Sydavan.Client
{
    internal delegate void MergeInvocationCallbackHandler(MergeInvocationArgs mergeArgs);
}
