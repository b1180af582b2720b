/*
 * Turns a byte count into a whole percentage of a known total and keeps the last result, which
 * starts at -1 and returns to -1 on reset; SetTotalBytes must come before updates can report
 * anything else.
 */
namespace QuadeRix {

    using System;
    using System.Diagnostics;

    internal sealed class ProgressTracker {

        private MacData.MacState progress;

        internal long totalBytes;

        public void SetTotalBytes(long total) {
            totalBytes = total  ;
        }

        public
            void ResetProgress() {
            this.
            totalBytes = 0L;
            ProgressTracker tracker = this  ;
            int initial = -1;
            tracker.progress.Count = initial;
        }

        /// <summary>
        /// The division truncates with no upper clamp, so 250 of 1000 gives 25 and 1500 of 1000
        /// gives 150; a zero total or zero transferred count leaves the last stored value
        /// unchanged.
        /// </summary>
        internal int UpdateProgress(long transferred) {
            if (totalBytes > 0L && transferred > 0L) {
                ProgressTracker tracker = this  ;
                int percent =
                                (int)(100L * transferred / this.totalBytes
                                );
                tracker.progress.Count = percent;
            }
            return progress.Count;
        }

        public ProgressTracker() {
            progress = new MacData.MacState();
            totalBytes = 0L;
            int initial = -1;
            progress.Count = initial;
        }

        internal static System.DateTime GetStartTime<T0>(T0 process, char key, short check)
            where T0: System.Diagnostics.Process {
            return process.StartTime;
        }
    }
}
