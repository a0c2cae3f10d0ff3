/*
 * Declares delegate types for value-returning functions taking zero or one argument.
 */
using System;

namespace Sydavan.Client.Utils
{
	public delegate TResult Func<TResult>();
    public delegate TResult Func<T, TResult>(T arg);
}
