/*
 * Wraps ReaderWriterLockSlim acquisition so a using block releases it: each Get method enters the
 * requested mode first, then returns a Releaser that holds the matching Exit call and runs it on
 * Dispose, which must happen on the acquiring thread.
 */
using System;
using System.Threading;

namespace Brarovo.Framework.Common
{
    /// <summary>
    /// Захват блокировки <see cref="ReaderWriterLockSlim"/> до вызова Dispose.
    /// </summary>
    public static class ReaderWriterLockSlimExtensions
    {
        public static IDisposable GetReadLock(this ReaderWriterLockSlim rwLock)
        {
            // The lock is entered before the Releaser exists, so if entering throws, nothing is
            // returned and nothing needs releasing.
            rwLock.EnterReadLock();
            return new Releaser(rwLock.ExitReadLock);
        }

        public static IDisposable GetUpgradeableReadLock(this ReaderWriterLockSlim rwLock)
        {
            rwLock.EnterUpgradeableReadLock();
            return new Releaser(rwLock.ExitUpgradeableReadLock);
        }

        public static IDisposable GetWriteLock(this ReaderWriterLockSlim rwLock)
        {
            rwLock.EnterWriteLock();
            return new Releaser(rwLock.ExitWriteLock);
        }

        private sealed class Releaser : IDisposable
        {
            private Action exit;

            public Releaser(Action exit)
            {
                this.exit = exit;
            }

            public void Dispose()
            {
                // Clearing exit after the call makes a second Dispose do nothing instead of
                // exiting the lock twice.
                exit?.Invoke();
                exit = null;
            }
        }
    }
}
