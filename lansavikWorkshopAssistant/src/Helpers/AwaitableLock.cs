/* * * * * * * * * * * * * * *
 * AwaitableLock.cs         *
 * * * * * * * * * * * * * *
 *    4 K
 * * * * * * * * * * * * * */

using System;
using System.Threading;
using System.Threading.Tasks;

namespace lansavik.WorkshopAssistant.Helpers {
    /**
     * A replica of the lock statement, but async friendly
     */
    public class AwaitableLock {
        /// <summary>
        /// A count of 1 with a maximum of 1 makes this a mutex; a second Release without a matching
        /// wait would throw.
        /// </summary>
        private SemaphoreSlim m_ssSemaphore;

        /**
         * Initializes a new instance of the AwaitableLock class.
         */
        public AwaitableLock() {
            m_ssSemaphore = new SemaphoreSlim(1, 1);
        }

        /**
         * Returns an IDisposable that you can use to lock.
         */
        public async Task<Lock> GetLock() {
            // The lock is returned only after it is acquired, so disposing it always releases a
            // held slot. It is not reentrant, so nested GetLock calls on one instance deadlock.
            Lock lLock = new Lock(m_ssSemaphore);
            await lLock.AquireAsync();
            return lLock;
        }

        /**
         * Encapsulates a lock, released when disposed,
         */
        public class Lock : IDisposable {
            private SemaphoreSlim m_ssSemaphore;
            private bool m_blnDisposed;

            /**
             * Initializes a new instance of the Lock class.
             */
            public Lock(SemaphoreSlim ssSemaphore) {
                m_ssSemaphore = ssSemaphore;
            }

            /**
             * Asynchronously obtain a lock.
             */
            public async Task AquireAsync() {
                await m_ssSemaphore.WaitAsync();
            }

            /**
             * Dispose the object and release the lock.
             */
            protected virtual void Dispose(bool disposing) {
                // The flag makes a repeated Dispose release only once.
                if(!m_blnDisposed) {

                    // Release happens only on explicit Dispose; with no finalizer, a Lock that is
                    // never disposed blocks all later waiters.
                    if(disposing) {
                        m_ssSemaphore.Release();
                    }

                    m_blnDisposed = true;
                }
            }

            /**
             * Dispose the object and release the lock.
             */
            public void Dispose() {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
