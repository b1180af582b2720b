/*
 * Wraps one SecHandle so that it is released at most once, whether through Dispose or the
 * finalizer. It also stores a group of values set by SetState and later compared by MatchesState.
 * Equality is based on the two words of the handle, not on object identity.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace HttpOpsl
{
    internal sealed class SecureHandle : IDisposable
    {
        private SecHandle handle;
        private bool disposed;
        private bool useOption;
        private bool useExtended;
        private string targetName;
        private IntPtr contextHandle;
        private ObjectList.ListState state;

        public SecureHandle(SecHandle handle)
        {
            state = new ObjectList.ListState();
            this.handle = null;
            disposed = false;
            this.handle = handle;
        }

        /// <summary>
        /// The finalizer passes false, but Dispose(bool) never reads that flag, so the handle is
        /// still released here.
        /// </summary>
        ~SecureHandle()
        {
            Dispose(false);
        }

        public SecHandle GetHandle()
        {
            return handle;
        }

        /// <summary>
        /// The handle is released first, and only then is this object passed to
        /// VersionInfoEncoder.DisposeObject.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            VersionInfoEncoder.DisposeObject<object>(this, 468, 'Ɖ');
        }

        /// <summary>
        /// The release call runs only on the first call while a handle is held. Exceptions from it
        /// are swallowed, and the finally block clears the handle even if the call throws. Because
        /// disposed is then set, later calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed && handle != null)
            {
                try
                {
                    try
                    {
                        DesEncryptor2.ReleaseCredentials<SecHandle>(handle, 672, 667);
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    handle = null;
                }
            }
            disposed = true;
        }

        /// <summary>
        /// Returns false if either side's handle is null. A disposed wrapper therefore never equals
        /// anything, not even itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            SecureHandle other = obj as SecureHandle;
            if (other == null)
            {
                return false;
            }
            if (handle == null || other.GetHandle() == null)
            {
                return false;
            }
            return handle.dwLower == other.GetHandle().dwLower && handle.dwUpper == other.GetHandle().dwUpper;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// The values are split between the shared ListState object and this instance's own fields.
        /// Each call overwrites all of them.
        /// </summary>
        public void SetState(int depth, bool isDone, bool useOption, bool useExtended, int index, string label, string targetName, IntPtr contextHandle)
        {
            state.depth = depth;
            state.isDone = isDone;
            this.useOption = useOption;
            this.useExtended = useExtended;
            state.index = index;
            state.label = label;
            this.targetName = targetName;
            this.contextHandle = contextHandle;
        }

        /// <summary>
        /// A null stored label or target matches only a null argument. For example, a stored null
        /// label with label "x" gives false.
        /// </summary>
        public bool MatchesState(int depth, bool isDone, bool useOption, bool useExtended, int index, string label, string targetName, IntPtr contextHandle)
        {
            return state.depth == depth
                && state.isDone == isDone
                && this.useOption == useOption
                && this.useExtended == useExtended
                && state.index == index
                && (state.label == null && label == null || state.label != null && CharsetComparer.Matches<string, string>(state.label, label, '\\', 31))
                && (this.targetName == null && targetName == null || this.targetName != null && CharsetComparer.Matches<string, string>(this.targetName, targetName, 'Đ', 339))
                && StreamBuffer.AreHandlesEqual(this.contextHandle, contextHandle, 'ŋ', 'Ŕ');
        }

        /// <summary>
        /// Holds a single Context field and has no logic of its own.
        /// </summary>
        internal sealed class StateHolder
        {
            internal Rc4RandomGenerator Context;

            internal StateHolder()
            {
            }
        }
    }
}
