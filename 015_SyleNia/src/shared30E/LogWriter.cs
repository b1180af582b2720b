using System;
using System.Collections;
using System.Threading;

namespace shared30E
{
    /// <summary>
    /// Shared, reference counted log writer
    /// </summary>
    internal class LogWriter
    {
        private const string TimeStampFormarRfc3339 = "yyyy-MM-dd'T'HH:mm:ss.fffzzzz"; //RFC3339 complaint format, eg: "2018-05-01T09:42:10.899-05:00"

        /// <summary>
        /// The normalized key under which Acquire stores this writer, not the name passed to
        /// Acquire; Release expects this value.
        /// </summary>
        private string _mname = null;
        /// <summary>
        /// Highest level requested by any Acquire on this writer; WriteEntry passes entries at or
        /// below it.
        /// </summary>
        private int _level = 0;
        /// <summary>
        /// Number of Acquire calls not yet matched by Release; Release does its cleanup only when
        /// this reaches zero.
        /// </summary>
        private int _references = 0;
        private LogWorker _worker = null;  //async logging worker
        private Thread _thWorker = null;   //async logging thread
        private ILimitedWriter _cback = null;
        /// <summary>
        /// Groups the buffer (Source), the log path (Subject) and the value ValueUtils.Sl derives
        /// from limit (Timestamp); the same Source object is given to LogWorker, so writer and
        /// worker share one buffer.
        /// </summary>
        private CredentialAcquirer.SessionState _i = new CredentialAcquirer.SessionState();
        /// <summary>
        /// Static table of writers keyed by normalized path; it is also the object passed to
        /// MonitorHelper.u and Monitor.Exit in Acquire, Peek and Release.
        /// </summary>
        private static LockToken LoggerWatcherHashtable = new LockToken();

        /// <summary>
        /// Private, so instances come only from Acquire and Peek, and both pass the normalized key
        /// as name.
        /// </summary>
        private LogWriter(String name, String path)
        {
            _i.Source = new LogBuffer();
            _mname = name;
            _i.Subject = path;
            _level = 0;
            _i.Timestamp = 0L;
            _references = 0;
            _worker = null;
            _thWorker = null;
        }

        /// <summary>
        /// Set Listener
        /// </summary>
        public void SetListener(ILimitedWriter callback)
        {
            _cback = callback;
        }

        /// <summary>
        /// Get Name
        /// </summary>
        public string GetName()
        {
            return _mname;
        }

        /// <summary>
        /// Get Source
        /// </summary>
        public string GetSource()
        {
            return _i.Subject;
        }

        /// <summary>
        /// Get Level
        /// </summary>
        public int GetLevel()
        {
            return _level;
        }

        /// <summary>
        /// Get or register a shared object and add a reference to it
        /// </summary>
        public static LogWriter Acquire(String name, Int32 level, string limit)
        {
            LockToken sync = LoggerWatcherHashtable;
            MonitorHelper.u<object>(sync, 159, 174);
            try
            {
                LogWriter g = null;
                string path = new PathResolver(name).ER() as string;
                // A null path, or one for which TextMeasure.I is not positive, skips registration
                // and returns null without touching any counts.
                if (path != null && TextMeasure.I<string>(path, 553, 627) > 0)
                {
                    // Entries are keyed by the normalized path, so names whose paths normalize to
                    // the same key share one writer.
                    string key = TextNormalizer.k<string>(path, 1023, 914) as string;
                    if (MelmeTro.BeldeVio.GetInfo.x<Hashtable, object>(LoggerWatcherHashtable, key, 'ā', 350))
                    {
                        g = (LogWriter)LoggerWatcherHashtable.s(key);
                        g._references++;
                        // The level only rises: with a stored level of 2, Acquire at 1 leaves 2
                        // and Acquire at 3 raises it to 3; limit is ignored for an existing entry.
                        if (level > g._level)
                        {
                            g._level = level;
                        }
                    }
                    else
                    {
                        g = new LogWriter(key, path);
                        g._level = level;
                        g._i.Timestamp = ValueUtils.Sl(limit);
                        g._references = 1;
                        LoggerWatcherHashtable.s(key, g);
                    }
                }

                return g;
            }
            finally
            {
                // Runs on every way out of the try, including a throw.
                Monitor.Exit(sync);
            }
        }

        /// <summary>
        /// Get Object without adding a reference
        /// </summary>
        public static LogWriter Peek(String name)
        {
            LockToken sync = LoggerWatcherHashtable;
            MonitorHelper.u<object>(sync, 879, 862);
            try
            {
                LogWriter g = null;
                string path = new PathResolver(name).ER() as string;
                if (path != null && TextMeasure.I<string>(path, 796, 838) > 0)
                {
                    string key = TextNormalizer.k<string>(path, 80, 61) as string;
                    if (MelmeTro.BeldeVio.GetInfo.x<Hashtable, object>(LoggerWatcherHashtable, key, 'ι', 998))
                    {
                        g = (LogWriter)LoggerWatcherHashtable.s(key);
                    }
                    else
                    {
                        // When the key is not found, a fresh writer with level 0, no references
                        // and Timestamp 0 is returned but not stored, so it is never shared and
                        // Release never finds it.
                        g = new LogWriter(key, path);
                    }
                }

                return g;
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        /// <summary>
        /// Release a reference, closing the object when none are left
        /// </summary>
        public static void Release(String name)
        {
            LockToken sync = LoggerWatcherHashtable;
            MonitorHelper.u<object>(sync, 836, 885);
            try
            {
                // The name is used directly as the table key, with no path resolution, so callers
                // pass the writer's GetName() value and not the name given to Acquire.
                if (!ValueUtils.Wk(name) && MelmeTro.BeldeVio.GetInfo.x<Hashtable, object>(LoggerWatcherHashtable, name, 'Ǥ', 443))
                {
                    LogWriter g = (LogWriter)LoggerWatcherHashtable.s(name);
                    g._references--;
                    // Only the release that brings the count to zero flushes and waits; earlier
                    // releases just decrement.
                    if (g != null && 0 == g._references)
                    {
                        g.LoggerFlush();
                        g.WaitForWorker();
                        if (MelmeTro.BeldeVio.GetInfo.x<Hashtable, object>(LoggerWatcherHashtable, name, '\u0005', 90))
                        {
                            LoggerWatcherHashtable.t(name);
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        /// <summary>
        /// Wait for the worker thread
        /// </summary>
        public void WaitForWorker()
        {
            // Loops until ThreadStatus.f returns false for the thread, with no sleep or yield
            // between checks, so the caller stays busy for the whole wait; if no thread was ever
            // started it returns at once.
            if (_thWorker != null)
            {
                bool running;
                do
                {
                    running = ThreadStatus.f<Thread>(_thWorker, 'Ú', 144);
                } while (running);
            }
        }

        /// <summary>
        /// Append Line
        /// </summary>
        public void Log(int level, string line)
        {
            // Log and LogFormat both pass includeChLineEndings as true, so their entries get the
            // time stamp prefix unless a listener is set.
            this.WriteEntry(level, line, null, true);
        }

        /// <summary>
        /// Append formatted Line
        /// </summary>
        public void LogFormat(int level, string line, string[] data)
        {
            this.WriteEntry(level, line, data, true);
        }

        /// <summary>
        /// Append Line
        /// </summary>
        public void WriteEntry(int level, string line, string[] data, bool includeChLineEndings)
        {
            //check that log is configured
            if (ValueUtils.Wk(_i.Subject) || line == null)
                return;

            // Level -1 passes regardless of _level; otherwise level must not exceed _level, so
            // with _level 2, levels 0 to 2 pass and 3 is dropped, and with a listener set every
            // level passes.
            if (level == -1 || level <= _level || null != _cback)
            {
                string text = line;
                // With null or empty data, the line is used unchanged.
                if (data != null && data.Length > 0)
                {
                    text = ValueUtils.pU(line, data);
                }

                TextBuilder sb = new TextBuilder();
                // The time stamp and level columns are added only when no listener is set; a
                // listener gets the text without them, with the level as a separate argument.
                if (includeChLineEndings && _cback == null)
                {
                    DateTime now = DateTimeProvider.g(218, 'ß');
                    string d = MelmeTro.BeldeVio.ListAssemblyFeeds.D<string>(ref now, TimeStampFormarRfc3339, 'ș', 579);

                    //leading line breaks and tabs stay in front of the time stamp
                    int i = 0;
                    // i stops at the first character that is not a carriage return, line feed or
                    // tab, or at the loop bound from TextMeasure.I if every character is one of
                    // these.
                    for (; i < TextMeasure.I<string>(text, 44, 118); i++)
                    {
                        char c = StringIndexer.G<string>(text, i, '˿', 701);
                        if (c != '\r' && c != '\n' && c != '\t')
                        {
                            break;
                        }

                        sb.dG(c);
                    }

                    sb.dG(d).dG("\t").dG((object)level).dG("\t").dG(StringSlicer.Sw(text, i));
                }
                else
                {
                    sb.dG(text);
                }

                if (_cback != null)
                {
                    _cback.WriteLimited(ObjectFormatter.y<object>(sb, 126, '\u0019'), level);
                }
                else
                {
                    // Without a listener, the finished line goes to Logging, which also ensures a
                    // worker thread exists.
                    this.Logging(sb.ToString());
                }
            }
        }

        /// <summary>
        /// Check whether everything has been written
        /// </summary>
        public bool IsIdle()
        {
            LogBuffer buffer = _i.Source;
            bool idle;
            MonitorHelper.u<object>(buffer, 18, 35);
            try
            {
                // finished is true when there is no buffer, no worker yet, or the worker's s()
                // returns true; the writer is idle only if Source.Q() also returns 0.
                bool finished = _i.Source == null || _worker == null || _worker.s();
                idle = _i.Source.Q() != 0 ? false : finished;
            }
            finally
            {
                MonitorReleaser.w<object>(buffer, 704, 'ʌ');
            }

            return idle;
        }

        private void LoggerFlush()
        {
            // Only EnsureWorker creates _worker, so a writer that has never written through
            // Logging does nothing here.
            if (_worker != null)
            {
                LogBuffer buffer = _i.Source;
                MonitorHelper.u<object>(buffer, 757, 708);
                try
                {
                    _worker.H();
                }
                finally
                {
                    MonitorReleaser.w<object>(buffer, 28, 'P');
                }
            }
        }

        private void Logging(string line)
        {
            LogBuffer buffer = _i.Source;
            MonitorHelper.u<object>(buffer, 828, 781);
            try
            {
                // The line is handed to BufferWriter.G before EnsureWorker runs, so a worker
                // created now receives the same Source object the line was given to.
                BufferWriter.G<ArrayList, object>(_i.Source, line, 860, 773);
                EnsureWorker();
                // This enters the buffer monitor a second time, and that entry is exited right
                // after it.
                LockBuffer(_i.Source);
                Monitor.Exit(_i.Source);
            }
            finally
            {
                Monitor.Exit(buffer);
            }
        }

        private void EnsureWorker()
        {
            // The LogWorker is created once and kept; every later thread runs the same instance
            // over the same buffer.
            if (_worker == null)
            {
                _worker = new LogWorker(_i.Subject, _i.Timestamp, _i.Source);
            }

            // A new thread is started when none exists or when ThreadStatus.f returns false for
            // the current one, and the previous Thread object is then replaced.
            if (!(_thWorker != null && ThreadStatus.f<Thread>(_thWorker, '\u0308', 834)))
            {
                _thWorker = new Thread(new ThreadStart(_worker.I));
                ThreadStarter.u<Thread>(_thWorker, 174, 'Ö');
            }
        }

        /// <summary>
        /// Has no exit of its own; Logging follows each call with Monitor.Exit on the same object.
        /// </summary>
        private static void LockBuffer(object buffer)
        {
            MonitorHelper.u<object>(buffer, 239, 221);
        }
    }
}
