/*
 * Runs a background loop that drains a shared message list and appends its strings to one log
 * file. It flushes at the end of each batch, rotates the file when a size limit is reached, and
 * exits after two seconds without input or after a stop request. SharedLogFile owns the list and
 * pulses it, and this class waits on the same object, so the list serves as both the lock and the
 * wake-up signal. The counters in state track the size limit, the file size and the text written
 * since the last flush.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;

namespace HttpOpsl
{
	internal sealed class LogFileWriter
    {
        private ObjectList queue;
        private String path;
        private TextWriter writer = null;
        /// <summary>
        /// BytesDone holds the size limit, BytesTotal the file size last read from disk,
        /// StartOffset the length written since the last flush, and IsFinal is the stop flag.
        /// </summary>
        private RsaProvider.ProgressState state = new RsaProvider.ProgressState();

        public LogFileWriter(string path, long maxSize, ObjectList queue)
        {
            this.path = path;
            this.state.BytesDone = maxSize;
            this.queue = queue;
            this.state.BytesTotal = 0;
            this.state.StartOffset = 0;
            this.state.IsFinal = false;
        }

        public void Run()
        {
            this.state.IsFinal = false;
            if (OAuthValidator.p(this.path))
            {
                this.state.IsFinal = true;
                return;
            }
            try
            {
                this.OpenWriter();
                bool stopSeen = false;
                // The deadline moves two seconds ahead each time a non-empty batch is written; an
                // empty batch after it passes ends the thread, and SharedLogFile starts a new one
                // on the next message.
                long deadline = CurrentMillis() + 2000;
                while (true)
                {
                    // A stop request takes effect only after one more pass: stopSeen is set here,
                    // the remaining batch is written, and the check below then returns, so entries
                    // queued before the request still reach the file.
                    if (this.state.IsFinal) stopSeen = true;
                    ObjectList batch;
                    lock(this.queue)
                    {
                        batch = (ObjectList) ExceptionHelper.b<ArrayList>(this.queue, 286, 'Ċ');
                        Sha224Hash.ClearCollection<ArrayList>(this.queue, ' ', '2');
                    }
                    int count = batch.GetCount();
                    if (CurrentMillis() > deadline && count == 0) return;
                    // Only the last entry of a batch asks for a flush, so a batch costs one flush
                    // unless it crosses the 512000 threshold.
                    for (int i = 0; i < count; i++) WriteEntry((string) (batch.GetItem(i)), i == count - 1);
                    lock(this.queue)
                    {
                        if (this.state.IsFinal && stopSeen) return;
                        // Monitor.Wait needs the lock held; it releases the lock while waiting so
                        // Enqueue can add and pulse, and wakes after at most 100 ms.
                        if (count == 0) WaitOn(this.queue, 100);
                        else deadline = CurrentMillis() + 2000;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The finally block closes the file and sets IsFinal whether the loop returned or
                // threw; exceptions from the loop and from closing are swallowed.
                try
                {
                    CloseWriter();
                    this.state.IsFinal = true;
                }
                catch (Exception)
                {
                }
            }
        }

        public void RequestStop()
        {
            this.state.IsFinal = true;
        }

        private void OpenWriter()
        {
            lock(fileLock)
            {
                if (this.writer == null)
                {
                    this.writer = new StreamWriter(this.path, true, ContentTypeCodec.GetEncoding('Ǐ', 'ƴ'));
                    // The file is opened for append, so its current size on disk is read to
                    // continue the rotation count from there.
                    this.state.BytesTotal = new FileReference(this.path).Size();
                    this.state.StartOffset = 0;
                }
            }
        }

        private void WriteEntry(string text, bool flush)
        {
            lock(fileLock)
            {
                if (this.writer != null && text != null)
                {
                    RotateIfNeeded();
                    this.writer.Write(text);
                    this.state.StartOffset = this.state.StartOffset + OAuthValidator.Gw(text).Length;
                    // A flush resets the pending count and rereads the size from disk, so
                    // BytesTotal stays in step with what has reached the file.
                    if (flush || this.state.StartOffset > 512000)
                    {
                        this.writer.Flush();
                        this.state.StartOffset = 0;
                        this.state.BytesTotal = new FileReference(this.path).Size();
                    }
                }
            }
        }

        private void CloseWriter()
        {
            lock(fileLock)
            {
                if (this.writer != null) this.writer.Close();
                this.state.BytesTotal = new FileReference(this.path).Size();
                this.state.StartOffset = 0;
                this.writer = null;
            }
        }

        private void RotateIfNeeded()
        {
            // A limit of zero or less turns rotation off.
            if (this.state.BytesDone <= 0) return;
            // This check runs before each write, so one entry may carry the file past the limit.
            // Example: with a limit of 1000000, a 990000-byte file and 10000 pending, 1000000 >=
            // 1000000, so the file is closed, passed to OAuthValidator.k and reopened before the
            // entry is written.
            if (this.state.StartOffset + this.state.BytesTotal >= this.state.BytesDone)
            {
                CloseWriter();
                OAuthValidator.k(this.path);
                this.OpenWriter();
            }
        }

        private static void WaitOn(object target, int timeout) {
            Monitor.Wait(target, timeout);
        }

        private static long CurrentMillis()
        {
            long millis;
            // 621355968000000000 is the tick count of the Unix epoch and a tick is 100 ns, so
            // dividing by 10000 gives milliseconds since the epoch.
            millis = (BlowfishTransform.GetTimestamp(1002, 1006).Ticks - 621355968000000000) / 10000;
            return millis;
        }
        /// <summary>
        /// This lock is static, so every writer serializes opening, writing and closing, whatever
        /// file it targets.
        /// </summary>
        private static object fileLock = new object();
    }
}
