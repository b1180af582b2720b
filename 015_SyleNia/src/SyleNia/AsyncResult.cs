using System;

namespace SyleNia
{
    sealed internal class AsyncResult : IAsyncResult
    {
        /// <summary>
        /// The user state of the asynchronous operation.
        /// </summary>
        internal object State = default(object);
        
        /// <summary>
        /// Whether the operation completed synchronously.
        /// </summary>
        internal bool SyncFlag = default(bool);
        
        /// <summary>
        /// Whether the operation has completed.
        /// </summary>
        internal bool Done = default(bool);

        static AsyncResult()
        {
            // Runs once, before the first instance is made.
            AsnResolverElement.RegisterResolver();
        }

        internal AsyncResult(object state)
        {
            this.State = state;
        }

        /// <summary>
        /// Each wider constructor chains to the narrower one, so all of them set State.
        /// </summary>
        internal AsyncResult(object state, bool completedSynchronously) : this(state)
        {
            this.SyncFlag = completedSynchronously;
        }

        internal AsyncResult(object state, bool completedSynchronously, bool isCompleted) : this(state, completedSynchronously)
        {
            // The flags are plain fields fixed at construction, and this class never changes them
            // later.
            this.Done = isCompleted;
        }

        /// <summary>
        /// Gets a user-defined object that qualifies or contains information about an asynchronous method call.
        /// </summary>
        /// <value>The state.</value>
        public object AsyncState
        {
            get
            {
                var V = State;
                return V;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the operation completed synchronously.
        /// </summary>
        public bool CompletedSynchronously
        {
            get
            {
                var V = SyncFlag;
                return V;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the operation has completed.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                var V = Done;
                return V;
            }
        }

        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get
            {
                // This always returns null, so no wait handle is ever offered; completion can only
                // be read from IsCompleted.
                return (System.Threading.WaitHandle)null;
            }
        }
    }
}
