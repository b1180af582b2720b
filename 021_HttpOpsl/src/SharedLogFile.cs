using System;
using System.Collections.Generic;
using System.Threading;

namespace HttpOpsl
{
	public class SharedLogFile
    {
        private ObjectList messages;
        private string key;
        private int level;
        private long maxSize;
        private Thread writerThread;
        private long droppedCount = 0;
        /// <summary>
        /// info.Name holds the path, info.Index the reference count, info.Info the LogFileWriter
        /// once created, and info.IsActive marks a SINKEVENT path.
        /// </summary>
        private HmacSha1.AlgorithmInfo info = new HmacSha1.AlgorithmInfo();

        private SharedLogFile(string key, string path)
        {
            this.messages = new ObjectList();
            this.key = key;
            this.info.Name = path;
            this.level = 0;
            this.maxSize = 0;
            this.info.Index = 0;
            this.info.Info = null;
            this.writerThread = null;
            // The prefix test runs on the upper-cased path, so it matches any letter case, unlike
            // the case-sensitive tests in Acquire and Find.
            this.info.IsActive = (path != null && path.ToUpper().StartsWith("SINKEVENT://"));
        }

        public string GetPath()
        {
            return key;
        }

        public static SharedLogFile Acquire(string path, int logLevel, string maxSizeText)
        {
            lock(instances)
            {
                object entry = null;
                String resolved = path;
                // Sink paths are kept as given; file paths are resolved through FileReference, so
                // different spellings of one file map to one key.
                if (resolved != null && !resolved.StartsWith("SINKEVENT://"))
                {
                    resolved = new FileReference(path).GetPath();
                }

                // A null or empty path returns null and leaves the table untouched.
                if (resolved != null && resolved.Length > 0)
                {
                    String upperKey = resolved.ToUpper();
                    if (instances.ContainsKey(upperKey))
                    {
                        entry = (SharedLogFile) instances.Get(upperKey);
                        ((SharedLogFile)entry).info.Index = ((SharedLogFile)entry).info.Index + 1;
                        // A shared entry keeps the highest level any caller asked for: once one
                        // caller acquires at level 3, messages up to level 3 are written for every
                        // caller.
                        if (logLevel > ((SharedLogFile)entry).level) ((SharedLogFile)entry).level = logLevel;
                    }
                    else
                    {
                        entry = new SharedLogFile(upperKey, resolved);
                        ((SharedLogFile) entry).level = logLevel;
                        ((SharedLogFile) entry).maxSize = OAuthValidator.h(maxSizeText);
                        ((SharedLogFile) entry).info.Index = 1;
                        instances.Set(upperKey, (SharedLogFile)entry);
                    }
                }
                return (SharedLogFile) entry;
            }
        }

        public static SharedLogFile Find(string path)
        {
            lock(instances)
            {
                Object entry = null;
                object resolved = path;

                if (resolved is String && !(resolved as String).StartsWith("SINKEVENT://"))
                {
                    resolved = new FileReference(path).GetPath();
                }

                if (resolved is String && (resolved as String).Length > 0)
                {
                    String upperKey = (resolved as String).ToUpper();
                    if (instances.ContainsKey(upperKey))
                    {
                        entry = (SharedLogFile) instances.Get(upperKey);
                    }
                    else
                    {
                        // An unknown path yields a new instance that is not stored in the table
                        // and holds no reference, so later Acquire calls do not share it.
                        entry = new SharedLogFile(upperKey, resolved as String);
                    }
                }
                return entry as SharedLogFile;
            }
        }

        /// <summary>
        /// key must be the upper-cased key from GetPath, because the table lookup here neither
        /// resolves nor upper-cases it.
        /// </summary>
        public static void Release(String key)
        {
            lock(instances)
            {
                Object entry = null;
                if (!OAuthValidator.p(key) && instances.ContainsKey(key))
                {
                    entry = (SharedLogFile) instances.Get(key);
                    ((SharedLogFile)entry).info.Index = ((SharedLogFile)entry).info.Index - 1;
                    // Only the last release stops the writer, waits for its thread to end and
                    // removes the entry; earlier releases only lower the count.
                    if (entry is SharedLogFile && ((SharedLogFile)entry).info.Index == 0)
                    {
                        ((SharedLogFile) entry).StopWriter();
                        (entry as SharedLogFile).WaitForWriterExit();
                        if (instances.ContainsKey(key)) instances.Remove(key);
                    }
                }
            }
        }

        public void WaitForWriterExit()
        {
            if (writerThread != null)
            {
                while (writerThread.IsAlive)
                {
                }
            }
        }

        public void Write(int logLevel, string message)
        {
            WriteCore(logLevel, message, null, true);
        }

        public void WriteFormat(int logLevel, String message, String[] args)
        {
            WriteCore(logLevel, message, args, true);
        }

        public void WriteCore(int logLevel, string message, String[] args, bool addTimestamp)
        {
            if (OAuthValidator.p(this.info.Name) || message == null)
            {
                return;
            }
            // Level -1 always passes; any other level above the entry's level is dropped unless
            // info.Parameters is set, which then receives every level.
            if (this.info.Parameters == null && logLevel != -1 && logLevel > this.level)
            {
                return;
            }

            object text = message;
            if (args != null && args.Length > 0)
            {
                text = OAuthValidator.Sk(message, args);
            }

            object line = new TextBuilder();
            if (addTimestamp && null == this.info.Parameters)
            {
                String stamp = BlowfishTransform.GetTimestamp(178, 182).ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzzz");
                // Leading line breaks and tabs are moved ahead of the timestamp, so "\nDone" at
                // level 2 becomes "\n", the stamp, a tab, "2", a tab, then "Done".
                int i = 0;
                for (; i < (text as string).Length; i++)
                {
                    char c = (text as string)[i];
                    if (c == '\n' || c == '\r' || c == '\t')
                    {
                        (line as TextBuilder).Append(c);
                    }
                    else
                    {
                        break;
                    }
                }
                (line as TextBuilder).Append(stamp).Append("\t").Append((object)logLevel).Append("\t").Append(EncodingHelper.SubstringFrom(text as string, i));
            }
            else
            {
                (line as TextBuilder).Append(text as string);
            }
            
            if (this.info.Parameters != null)
            {
                this.info.Parameters.v((line as TextBuilder).ToString(), logLevel);
            }

            // Sink paths stop here; only file-backed entries queue lines.
            if (!this.info.IsActive)
            {
                // At most 25000 lines wait in the queue; further lines are only counted in
                // droppedCount.
                if (this.messages.GetCount() < 25000)
                {
                    if (this.droppedCount > 0)
                    {
                        object notice = ("Dropped " + this.droppedCount + " messages due to exceeding the maximum log messages size.");
                        // The count is cleared before the notice is written, so the recursive
                        // Write queues the notice instead of returning here, and the notice lands
                        // ahead of the current line.
                        this.droppedCount = 0;
                        this.Write(logLevel, notice as String);
                    }
                    this.Enqueue((line as TextBuilder).ToString());
                }
                else
                {
                    this.droppedCount++;
                }
            }
        }

        private void StopWriter()
        {
            if (this.info.Info != null)
            {
                // The stop flag is set under the queue lock, the same lock the writer holds when
                // it checks the flag before waiting.
                lock(this.messages)
                {
                    this.info.Info.RequestStop();
                }
            }
        }

        private void Enqueue(string message)
        {
            lock(this.messages)
            {
                this.messages.Add(message);
                // This runs under the queue lock, so the writer cannot take a batch between the
                // add and the thread check.
                this.EnsureWriter();
                Signal(this.messages);
            }
        }

        private void EnsureWriter()
        {
            if (this.info.Info == null)
            {
                this.info.Info = new LogFileWriter(this.info.Name, this.maxSize, this.messages);
            }
            // The writer thread exits after two idle seconds, so a dead thread is replaced here by
            // a new one running the same LogFileWriter.
            if (writerThread == null || !writerThread.IsAlive)
            {
                this.writerThread = new Thread(new ThreadStart(this.info.Info.Run));
                this.writerThread.Start();
            }
        }

        private static void Signal(object target)
        {
            VersionInfoEncoder.PulseWaiters<object>(target, 'Ʉ', 591);
        }

        /// <summary>
        /// Shared by all instances and also used as the lock for Acquire, Find and Release.
        /// </summary>
        private static PropertyTable instances = new PropertyTable();
    }
}
