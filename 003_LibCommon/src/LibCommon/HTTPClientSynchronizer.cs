/*
 * Counts outstanding HTTP requests in a static counter under a type lock. AddRef raises the count
 * before requests start, and Release lowers it as each one finishes. When the count reaches zero,
 * Release signals an event, and Wait blocks on that event up to a timeout. Reset clears the count
 * but leaves the event alone.
 */
using System.Threading;

namespace LibCommon
{
    /// <summary>
    /// Summary description for HTTPClientSynchronizer.
    /// </summary>
    public class HTTPClientSynchronizer
    {
        // Member variables
        private static int m_nbRef = 0; // Nombre de reference
        private static AutoResetEvent httpEvent = new AutoResetEvent(false);

        public HTTPClientSynchronizer()
        {
        }

        public static void Reset()
        {
            lock (typeof(HTTPClientSynchronizer))
            {
                m_nbRef = 0;
            }
        }

        public static void AddRef()
        {
            // Lock
            lock (typeof(HTTPClientSynchronizer))
            {
                m_nbRef++;
                // Unlock
            }
        }

        public static void AddRef(int nb)
        {
            // Lock
            lock (typeof(HTTPClientSynchronizer))
            {
                // AddRef(3) followed by three Release calls gives counts of 2, 1 and 0, and only
                // the third call signals.
                m_nbRef = m_nbRef + nb;
                // Unlock
            }
        }

        public static void Release()
        {
            // Lock
            lock (typeof(HTTPClientSynchronizer))
            {
                m_nbRef--;
                // Release is clamped at zero, so extra calls cannot push the count negative. Each
                // of those extra calls still signals the event again.
                if (m_nbRef < 0)
                {
                    m_nbRef = 0;
                }

                // Unlock
            }
            if (m_nbRef == 0)
            {
                httpEvent.Set();
            }
        }

        /// <summary>
        /// Returns true when signalled before the timeout, false on timeout.
        /// </summary>
        public static bool Wait(int timeout)
        {
            bool bSignaled = httpEvent.WaitOne(timeout, false);
            // Clears any signal that is still pending, so the next Wait needs a new Release to
            // reach zero.
            httpEvent.Reset();
            return bSignaled;
        }
    }
}
