/*
 * Throws ObjectDisposedException, named after the object's runtime type, when the caller's
 * disposed flag is true.
 */
using System;

namespace Cybevel.Core.Extensions;

public static class DisposableExtensions
{
    public static void ThrowExceptionIfDisposed(this IDisposable disposable, bool disposed)
    {
        if (disposed)
        {
            throw new ObjectDisposedException(disposable.GetType().Name);
        }
    }
}
