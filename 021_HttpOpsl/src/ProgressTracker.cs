using System.Runtime.CompilerServices;
using HttpOpsl;

namespace HttpOpsl
{
    internal sealed class ProgressTracker
    {
        internal long Total;
        private ListCursor.CursorState state;

        internal int ComputePercent(long a)
        {
            int _ret;

                if ((this.Total > 0) && (a > 0))
                    this.state.index = (int)(100 * a / this.Total);

            _ret = state.index;

            return _ret;
        }

        public ProgressTracker()
        {
            this.Total = 0L;
            int num = -1;
            state.index = num;
        }
    }

}
