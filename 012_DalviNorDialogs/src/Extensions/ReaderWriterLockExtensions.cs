/*
 * Runs an action under a writer or reader lock and releases the lock in a finally, even when the
 * action throws. If the lock is not acquired within timeoutMsec, the acquire throws and the action
 * never runs.
 */
using System;
using System.Threading;

namespace DalviNor.Dialogs.Extensions
{
    public static class ReaderWriterLockExtensions
    {
        public static void ExecuteExclusively(this ReaderWriterLock rwl, Action action, int timeoutMsec)
        {
            rwl.AcquireWriterLock(timeoutMsec);

            try
            {
                action();
            }
            finally
            {
                rwl.ReleaseWriterLock();
            }
        }

        public static void ExecuteConcurrently(this ReaderWriterLock rwl, Action action, int timeoutMsec)
        {
            rwl.AcquireReaderLock(timeoutMsec);

            try
            {
                action();
            }
            finally
            {
                rwl.ReleaseReaderLock();
            }
        }
    }
}
