/*
 * The Interlocked increment gives each caller a distinct, increasing value, starting at 1.
 */
using System.Threading;

namespace Sydavan.Client.Async
{
    internal static class CookieGenerator
    {
        private static long _cookieSource;

        public static long GetNextCookie()
        {
            return Interlocked.Increment(ref _cookieSource);
        }
    }
}
