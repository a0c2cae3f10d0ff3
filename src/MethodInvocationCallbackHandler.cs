/*
 * A delegate type for handlers that receive method invocation arguments.
 */
namespace Sydavan.Client
{
    internal delegate void MethodInvocationCallbackHandler(MethodInvocationArgs invokeArgs);
}
