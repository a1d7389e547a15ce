/*
 * Completion token for one pending request, backed by a manual-reset event that Connection signals
 * through Set once the reply is stored.
 */
using System;
using System.Threading;

namespace HttpComm
{
    internal class HttpAsyncResult : IAsyncResult
    {
        public HttpAsyncResult()
            : this(false)
        {
        }

        private ManualResetEvent _event = new ManualResetEvent(false);
        private bool       _completedSynchronously = false;

        public HttpAsyncResult(bool completed)
        {
        }

        public object AsyncState
        {
            get
            {
                return null;
            }
		}

		public void Set()
		{
			this._event.Set();
		}

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                return this._event;
            }
        }
        public bool CompletedSynchronously
        {
            get
            {
                return this._completedSynchronously;
            }
        }

        public bool IsCompleted
        {
            get
            {
                // A zero timeout polls the event without blocking; being manual-reset, it stays
                // signalled, so every later check is true.
                return this._event.WaitOne(0, false);
            }
        }
    }
}
