/*
 * Keeps a process-wide table of loggers keyed by a value derived from a resolved file path, with a
 * count that Open raises and Close lowers. Each logger formats entries and hands them either to an
 * attached sink or to a pending list shared with a LogFileWriter. A background thread runs that
 * writer, drains the list into an appended file, flushes and optionally rolls the file, and ends
 * after an idle period or a stop request. Expression turns infix text into a tree with a two-stack
 * operator-precedence parse and renders evaluated results as strings.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;

namespace shared30f
{
	class Logger
	{
		private const string TimestampFormat = "yyyy-MM-dd'T'HH:mm:ss.fffzzzz";
		/// <summary>
		/// Shared with the LogFileWriter as its queue, and used as the lock and signal object
		/// between Enqueue and the writer thread.
		/// </summary>
		private Gu pending;
		private long maxFileSize;
		private LogFileWriter writer;
		private IIA sink;
		/// <summary>
		/// Holds the key (y), resolved path (i), level (d), open count (N) and writer thread (T).
		/// </summary>
		private MelmeTro.FeedOps.Union.EL.W state = new MelmeTro.FeedOps.Union.EL.W();
		/// <summary>
		/// Private, so loggers come only from Open and Get.
		/// </summary>
		private Logger(string key, string path)
		{
			pending = new global::shared30f.Gu();
			state.y = key;
			state.i = path;
			state.d = 0;
			maxFileSize = 0;
			state.N = 0;
			writer = null;
			state.T = null;
		}
		public void SetSink(IIA value)
		{
			sink = value;
		}
		public string GetKey()
		{
			string key = (state.y);
			return (key);
		}
		public string GetPath()
		{
			string path = (string)(state.i);
			return (path);
		}
		public int GetLevel()
		{
			int level = (int)(state.d);
			return (level);
		}
		/// <summary>
		/// Returns null when the file name resolves to a null or empty path. A repeat open of the
		/// same key raises the count and keeps the highest level asked for. Example: opened at
		/// level 2 and then at 5 gives level 5, and a later open at 3 leaves it at 5. maxSize is
		/// parsed only when the entry is first created.
		/// </summary>
		public static shared30f.Logger Open(string fileName, int level, string maxSize)
		{
			global::shared30f.Logger log;
			lock (global::shared30f.Logger.Logs)
			{
				log = null;
				string path = (string)((new global::shared30f.GC(fileName)).GM());
				if (path != null && path.Length > 0)
				{
					string key = ov.K<string>(path, 866, 802);
					if (global::shared30f.Logger.Logs.ContainsKey(key))
					{
						log = (global::shared30f.Logger)(global::shared30f.Logger.Logs.r(key));
						log.state.N = log.state.N + 1;
						if (level > log.state.d)
						{
							log.state.d = level;
						}
					}
					else
					{
						log = new global::shared30f.Logger(key, path);
						log.state.d = level;
						log.maxFileSize = (IQY.LN(maxSize));
						log.state.N = 1;
						global::shared30f.Logger.Logs.w(key, log);
					}
				}
			}
			return (log);
		}
		/// <summary>
		/// Unlike Open, this neither raises the count nor registers a new logger. A logger made
		/// here keeps level 0 and maxFileSize 0, so its file is never rolled, and Close cannot find
		/// it by key.
		/// </summary>
		public static shared30f.Logger Get(string fileName)
		{
			global::shared30f.Logger log;
			lock (global::shared30f.Logger.Logs)
			{
				log = null;
				string path = (string)((new global::shared30f.GC(fileName)).GM());
				if (path != null && path.Length > 0)
				{
					string key = ov.K<string>(path, 665, 729);
					if (global::shared30f.Logger.Logs.ContainsKey(key))
					{
						log = (global::shared30f.Logger)(global::shared30f.Logger.Logs.r(key));
					}
					else
					{
						log = new global::shared30f.Logger(key, path);
					}
				}
			}
			return (log);
		}
		/// <summary>
		/// Takes the key from GetKey, not a file name. Only the call that brings the count to zero
		/// stops the writer, waits for it and removes the entry. Open and Get on any file block
		/// meanwhile because the table lock is held.
		/// </summary>
		public static void Close(string key)
		{
			lock (global::shared30f.Logger.Logs)
			{
				if (!(IQY.jC(key)) && global::shared30f.Logger.Logs.ContainsKey(key))
				{
					global::shared30f.Logger log = (global::shared30f.Logger)(global::shared30f.Logger.Logs.r(key));
					log.state.N = log.state.N - 1;
					if (log != null && log.state.N == 0)
					{
						log.StopWriter();
						log.WaitForWriter();
						if (global::shared30f.Logger.Logs.ContainsKey(key))
						{
							global::shared30f.Logger.Logs.Y(key);
						}
					}
				}
			}
		}
		public void WaitForWriter()
		{
			if (state.T != null)
			{
				// The loop body is empty and has no sleep, so the caller spins until the check on
				// the thread returns false.
				while (MelmeTro.FileOps.Write.g(state.T, 451, 'ǖ'))
				{
					;
				}
			}
		}
		public void Write(int level, string message)
		{
			WriteEntry(level, message, null, true);
		}
		public void Write(int level, string message, string[] args)
		{
			WriteEntry(level, message, args, true);
		}
		/// <summary>
		/// Entries are dropped when the path is empty or the message is null.
		/// </summary>
		public void WriteEntry(int level, string message, string[] args, bool addTimestamp)
		{
			if (IQY.jC(state.i) || message == null)
			{
				return;
			}
			// Level -1 always passes. Any level passes when a sink is set. Otherwise the entry
			// must not exceed the configured level, e.g. with level 2 an entry at 3 is dropped and
			// one at 1 is kept.
			if (level == -1 || level <= state.d || null != sink)
			{
				string text = message;
				if (args != null && args.Length > 0)
				{
					text = IQY.mN(message, args);
				}
				global::shared30f.WQ entry = new global::shared30f.WQ();
				// The timestamp prefix is added only for file output. Entries sent to a sink get
				// the bare text.
				if (addTimestamp && null == sink)
				{
					string timestamp = DateTime.Now.ToString(global::shared30f.Logger.TimestampFormat);
					int start;
					// Leading CR, LF and tab characters are copied ahead of the timestamp.
					// Example: "\nStarted" at level 1 becomes "\n", then the timestamp, a tab,
					// "1", a tab and "Started". No line ending is appended.
					for (start = 0; start < text.Length; ++start)
					{
						char ch = text[start];
						if (ch == '\r' || ch == '\n' || ch == '\t')
						{
							entry.tI(ch);
						}
						else
						{
							break;
						}
					}
					entry.tI(timestamp).tI("\t").tI((object)level).tI("\t").tI(text.Substring(start));
				}
				else
				{
					entry.tI(text);
				}
				if (sink != null)
				{
					sink.K(entry.ToString(), level);
				}
				else
				{
					Enqueue(entry.ToString());
				}
			}
		}
		/// <summary>
		/// Reads both conditions under the queue lock, so an Enqueue cannot slip in between them.
		/// </summary>
		public bool IsIdle()
		{
			lock (pending)
			{
				bool stopped = writer == null || writer.IsStopped();
				return pending.f() == 0 && stopped;
			}
		}
		private void StopWriter()
		{
			if (writer != null)
			{
				// Sets the stop flag under the same lock the writer takes before it checks that
				// flag.
				lock (pending)
				{
					writer.Stop();
				}
			}
		}
		private void Enqueue(string text)
		{
			// Adding, starting the writer and signalling happen in one locked step. The list
			// passed to Signal is the same object the writer waits on.
			lock (pending)
			{
				MelmeTro.FeedOps.Union.EL.M<System.Collections.ArrayList, object>(pending, text, 'ċ', 290);
				EnsureWriter();
				Signal(pending);
			}
		}
		private void EnsureWriter()
		{
			// The writer object is created once per logger and reused.
			if (writer == null)
			{
				writer = new global::shared30f.LogFileWriter(state.i, maxFileSize, pending);
			}
			// A new thread runs the same writer's Run when there is no thread yet or the check on
			// the existing one fails. Run clears the stop flag when it starts, so the writer can
			// be run again.
			if (state.T == null || !MelmeTro.FileOps.Write.g(state.T, 693, 'ʠ'))
			{
				state.T = new Thread(new ThreadStart(writer.Run));
				global::shared30f.IlG.F(state.T, 871, 891);
			}
		}
		private static void Signal(object target)
		{
			jB.I(target, 48, 'e');
		}
		private static global::shared30f.Gv Logs = new global::shared30f.Gv();
	}
	sealed class LogFileWriter
	{
		/// <summary>
		/// Milliseconds without any entries after which Run ends.
		/// </summary>
		private const int IdleTimeout = 2000;
		private const int FlushThreshold = 512000;
		private string path;
		/// <summary>
		/// Holds the open TextWriter (j), size limit (m), shared queue (y), the size read from
		/// GC(path).a_ at the last open or flush (bst), the count added since then (k), and the
		/// stop flag (A).
		/// </summary>
		private IQs.I state;
		public LogFileWriter(string path, long maxFileSize, Gu queue)
		{
			state = new IQs.I();
			state.j = (null as System.IO.TextWriter);
			this.path = path;
			state.m = maxFileSize;
			state.y = queue;
			state.bst = 0;
			state.k = 0;
			state.A = false;
		}
		public void Run()
		{
			state.A = false;
			// With no path there is nothing to write, so the writer reports itself stopped at
			// once.
			if (IQY.jC(path))
			{
				state.A = true;
				return;
			}
			try
			{
				Open();
				bool stopping = false;
				long deadline = CurrentMillis() + global::shared30f.LogFileWriter.IdleTimeout;
				while (true)
				{
					// A stop request is latched here, so the writer drains one more batch before
					// the check below can return.
					if (state.A)
					{
						stopping = true;
					}
					Gu batch;
					lock (state.y)
					{
						// Both calls run under the queue lock, so Enqueue cannot add an entry
						// between taking the batch and the call after it.
						batch = (Gu)(nI.G<System.Collections.ArrayList>(state.y, 698, 742));
						global::shared30f.YI.n<System.Collections.ArrayList>(state.y, 719, 664);
					}
					int count = batch.f();
					// Exits only when the deadline has passed and the batch is empty. Any batch
					// with entries pushes the deadline 2000 ms further out.
					if (CurrentMillis() > deadline && count == 0)
					{
						break;
					}
					for (int index = 0; index < count; ++index)
					{
						// Each entry is written in order, and only the last one of a batch forces
						// a flush.
						Write((string)(batch.Lt(index)), index == count - 1);
					}
					lock (state.y)
					{
						// Returning inside the lock still runs the finally block, which closes the
						// file.
						if (state.A && stopping)
						{
							return;
						}
						if (count == 0)
						{
							// Sleeps on the queue for up to 100 ms when nothing came in, so an
							// idle writer polls about ten times a second until the deadline.
							global::shared30f.LogFileWriter.Wait(state.y, 100);
						}
						else
						{
							deadline = CurrentMillis() + LogFileWriter.IdleTimeout;
						}
					}
				}
			}
			catch (System.Exception)
			{
			}
			finally
			{
				// Any exception in the loop ends it silently. Closing the file and setting the
				// stop flag here lets IsIdle and EnsureWriter see that the writer has finished.
				try
				{
					this.CloseFile();
					state.A = true;
				}
				catch (System.Exception)
				{
				}
			}
		}
		public void Stop()
		{
			state.A = true;
		}
		public bool IsStopped()
		{
			return state.A;
		}
		private void Open()
		{
			// FileLock is static, so file operations of every writer in the process are
			// serialized.
			lock (FileLock)
			{
				if (state.j == null)
				{
					// Opens the file in append mode, so existing content is kept across runs and
					// after a roll.
					state.j = new System.IO.StreamWriter(path, true, Ps.m('s', 'H'));
					state.bst = new global::shared30f.GC(path).a_;
					state.k = 0;
				}
			}
		}
		private void Write(string text, bool flush)
		{
			lock (FileLock)
			{
				if (state.j != null && text != null)
				{
					// The limit is checked before the write, so one write can take the file past
					// the limit. The lock is re-entrant, so the nested locks in CloseFile and Open
					// do not block.
					this.RollIfNeeded();
					state.j.Write(text);
					state.k += IQY.db(text).Length;
					// Uses the same 512000 as FlushThreshold. After a flush, bst is re-read and k
					// reset, so bst plus k tracks the current size.
					if (flush || state.k > 512000)
					{
						state.j.Flush();
						state.k = 0;
						state.bst = new global::shared30f.GC(path).a_;
					}
				}
			}
		}
		private void CloseFile()
		{
			lock (FileLock)
			{
				if (state.j != null)
				{
					MelmeTro.FeedOps.RSBItemSorter.X(state.j, 221, 217);
				}
				state.bst = new global::shared30f.GC(path).a_;
				state.k = 0;
				state.j = null;
			}
		}
		private void RollIfNeeded()
		{
			// A limit of zero or less turns rolling off. Get-created loggers always have 0.
			if (state.m <= 0)
			{
				return;
			}
			// Example: limit 1000000, bst 990000, k 12000 gives 1002000, which reaches the limit.
			// The file is closed, IQY.Ld runs on the path, and a new file is opened at the same
			// path.
			if (state.k + state.bst >= state.m)
			{
				this.CloseFile();
				IQY.Ld(path);
				Open();
			}
		}
		private static void Wait(object target, int timeout)
		{
			Km.l(target, timeout, 'γ', 'Ϲ');
		}
		private static long CurrentMillis()
		{
			// Counts milliseconds from 1970-01-01 in local time. It is used only to measure
			// intervals against the deadline.
			return ((DateTime.Now.Ticks - (new DateTime(1970, 1, 1).Ticks)) / 10000);
		}
		private static object FileLock = new object();
	}
	/// <summary>
	/// Operator codes keep their precedence band in the tens digit. Each Level constant starts a
	/// band, and lower bands bind tighter.
	/// </summary>
	abstract class Expression
	{
		public const string ErrorValue = "#Error!";
		public const int OpenParen = 1;
		public const int CloseParen = 2;
		public const int ParenLimit = 10;
		public const int Negate = 11;
		public const int Not = 12;
		public const int BitNot = 13;
		public const int PowerLevel = 20;
		public const int Power = 21;
		public const int MultiplicativeLevel = 30;
		public const int Multiply = 31;
		public const int Divide = 32;
		public const int Modulo = 33;
		public const int IntegerDivide = 34;
		public const int AdditiveLevel = 40;
		public const int Add = 41;
		public const int Subtract = 42;
		public const int RelationalLevel = 50;
		public const int Less = 51;
		public const int LessOrEqual = 52;
		public const int GreaterOrEqual = 53;
		public const int Greater = 54;
		public const int EqualityLevel = 60;
		public const int Equal = 61;
		public const int NotEqual = 62;
		public const int RegexMatch = 63;
		public const int HashMatch = 64;
		public const int BitAndLevel = 70;
		public const int BitAnd = 71;
		public const int BitXorLevel = 80;
		public const int BitXor = 81;
		public const int BitOrLevel = 90;
		public const int BitOr = 91;
		public const int AndLevel = 100;
		public const int And = 101;
		public const int OrLevel = 110;
		public const int Or = 111;
		public const int LastLevel = 120;
		/// <summary>
		/// Sentinel pushed first onto the operator stack. It is larger than every operator code, so
		/// the final drain stops at it.
		/// </summary>
		public const int StackBottom = 100000;
		public const int NoFlags = 0;
		public const int StringMode = 1;
		internal string Text;
		internal Expression Parent;
		public abstract int GetIndex();
		protected internal abstract object Evaluate(string[] values);
		/// <summary>
		/// Set to the last operator reduced while parsing, which decides whether EvaluateToString
		/// prints a boolean.
		/// </summary>
		internal int ResultOperator = -1;
		protected internal int Flags = 0;
		protected internal Expression(int flags)
		{
			this.Flags = flags;
		}
		public static Expression Parse(string text)
		{
			object result = Parse(text, 0);
			return (Expression)(result);
		}
		public static Expression Parse(string text, int flags)
		{
			if (IQY.jC(text))
			{
				return null;
			}
			int lastOperator = -1;
			mQ operands = new global::shared30f.mQ();
			mQ operators = new global::shared30f.mQ();
			operators.q((object)(StackBottom));
			IIf tokens = new global::shared30f.IIf(text, flags);
			int current = global::shared30f.Expression.StackBottom;
			int previousType = -1;
			try
			{
				// Token type 2 makes an IIv operand, type 3 an IIG operand, type 1 an operator,
				// and any other type is an error.
				string token = tokens.P();
				while (!IQY.jC(token))
				{
					switch (tokens.q())
					{
					case 2:
						operands.q(new global::shared30f.IIv(tokens.f(), token, flags));
						break;
					case 3:
						operands.q(new global::shared30f.IIG(tokens.f(), token, flags));
						break;
					case 1:
						current = global::shared30f.Expression.GetOperator(token, previousType, current);
						if (current > global::shared30f.Expression.ParenLimit)
						{
							// The limit is the start of the next band. Example: Multiply 31 gives
							// 40, so pending operators with codes 11 to 39 are reduced first, and
							// Add 41 gives 50, which also reduces pending + and -. Equal bands
							// reduce first, so binary operators group left to right: 2**3**2 is
							// (2**3)**2.
							int limit = (int)((current / global::shared30f.Expression.ParenLimit + 1) * global::shared30f.Expression.ParenLimit);
							// Unary operators give a limit of 20, which is turned into 10. Nothing
							// is then reduced, so prefixes like "- - x" stack up. Power 21 gives
							// 30, which reduces a pending Negate first, making -2**2 into (-2)**2.
							if (limit == global::shared30f.Expression.PowerLevel)
							{
								limit = global::shared30f.Expression.ParenLimit;
							}
							int top = global::shared30f.Expression.PopOperator(operators);
							while (top < limit && top > global::shared30f.Expression.ParenLimit)
							{
								global::shared30f.Expression.Reduce(operands, top, flags);
								top = global::shared30f.Expression.PopOperator(operators);
							}
							// The value that stopped the loop is pushed back before the new
							// operator.
							operators.q((object)(top));
							operators.q((object)(current));
						}
						else if (current == global::shared30f.Expression.OpenParen)
						{
							// Code 1 is below ParenLimit, so it stops every reduction loop until
							// its close paren.
							operators.q((object)(current));
						}
						else if (current == global::shared30f.Expression.CloseParen)
						{
							int top = global::shared30f.Expression.PopOperator(operators);
							// The value that ends this loop, normally the matching open paren, is
							// not pushed back, which removes it from the stack.
							while (top > global::shared30f.Expression.ParenLimit)
							{
								lastOperator = top;
								global::shared30f.Expression.Reduce(operands, top, flags);
								top = global::shared30f.Expression.PopOperator(operators);
							}
						}
						break;
					default:
						throw new global::shared30f.IIj((int)(tokens.f()), "Unknown token: " + token + ".");
					}
					// Kept for GetOperator, which uses the previous token type to tell binary
					// minus from Negate.
					previousType = tokens.q();
					token = tokens.P();
				}
				while ((current = global::shared30f.Expression.PopOperator(operators)) < global::shared30f.Expression.StackBottom)
				{
					lastOperator = current;
					global::shared30f.Expression.Reduce(operands, current, flags);
				}
			}
			catch (global::shared30f.IIj error)
			{
				// Errors raised without a position get the tokenizer's current position before
				// they are rethrown.
				if (error.r() == -1)
				{
					error.C(tokens.f());
				}
				throw (global::shared30f.IIj)(error);
			}
			catch (System.Exception error)
			{
				throw new global::shared30f.IIj(tokens.f(), IQY.dh(error));
			}
			// Exactly one tree must remain. Text such as "1 2" leaves two operands and fails here.
			if (operands.C() != 1)
			{
				throw new global::shared30f.IIj((int)(-1), "Invalid expression");
			}
			Expression result = (Expression)(operands.f());
			result.ResultOperator = lastOperator;
			return (global::shared30f.Expression)(result);
		}
		public string EvaluateToString(string[] values)
		{
			object value = Evaluate(values);
			// The value is compared with ErrorValue through IlQ.G, and a match raises an error
			// that names this node's index.
			if (global::shared30f.IlQ.G<object, object>(value, ErrorValue, 791, 781))
			{
				throw new global::shared30f.IIj(this.GetIndex(), "Unable to evaluate the expr. index: " + (this.GetIndex()) + ".");
			}
			// In string mode a non-numeric result is returned as text. Without that flag it
			// becomes NaN through ToNumber.
			if (IsStringMode() && !IsNumber(value))
			{
				return (value.ToString());
			}
			double number = ToNumber(value);
			// Results of comparison, logical, Not and match operators print as "true" when
			// positive and "false" otherwise. The literals 51 and 54 are Less and Greater.
			// Example: "1 < 2" giving a positive number prints "true".
			if (IsNumber(value) && (ResultOperator == LessOrEqual || ResultOperator == 51 || ResultOperator == GreaterOrEqual || ResultOperator == 54 || ResultOperator == Equal || ResultOperator == NotEqual || ResultOperator == And || ResultOperator == global::shared30f.Expression.Or || ResultOperator == Not || ResultOperator == RegexMatch || ResultOperator == HashMatch))
			{
				return (number > 0d ? "true" : "false");
			}
			return (IQY.jL(number));
		}
		protected internal bool IsStringMode()
		{
			return (this.Flags & global::shared30f.Expression.StringMode) == global::shared30f.Expression.StringMode;
		}
		private static int PopOperator(mQ operators)
		{
			return ((int)(operators.f()));
		}
		/// <summary>
		/// Whole-token equality is used, so the tokenizer must deliver "**", "&lt;=", "&amp;&amp;"
		/// and the other two-character operators as single tokens.
		/// </summary>
		private static int GetOperator(string token, int previousType, int previousOperator)
		{
			if (token.Equals("("))
			{
				return OpenParen;
			}
			if (token.Equals(")"))
			{
				return CloseParen;
			}
			if (token.Equals("-"))
			{
				// A minus counts as binary only after a value token (type 2) or after a paren,
				// unless the token right before it is an open paren. After any other operator,
				// or at the very start, it is unary Negate.
				return (previousType == 2 || previousOperator == CloseParen || (previousOperator == OpenParen && previousType != 1)) ? Subtract : Negate;
			}
			if (token.Equals("!"))
			{
				return (global::shared30f.Expression.Not);
			}
			if (token.Equals("~"))
			{
				return global::shared30f.Expression.BitNot;
			}
			if (token.Equals("**"))
			{
				return global::shared30f.Expression.Power;
			}
			if (token.Equals("*"))
			{
				return global::shared30f.Expression.Multiply;
			}
			if (token.Equals("/"))
			{
				return global::shared30f.Expression.Divide;
			}
			if (token.Equals("%"))
			{
				return global::shared30f.Expression.Modulo;
			}
			if (token.Equals("\\"))
			{
				return global::shared30f.Expression.IntegerDivide;
			}
			if (token.Equals("+"))
			{
				return global::shared30f.Expression.Add;
			}
			if (token.Equals("<"))
			{
				return global::shared30f.Expression.Less;
			}
			if (token.Equals("<="))
			{
				return global::shared30f.Expression.LessOrEqual;
			}
			if (token.Equals(">="))
			{
				return global::shared30f.Expression.GreaterOrEqual;
			}
			if (token.Equals(">"))
			{
				return global::shared30f.Expression.Greater;
			}
			if (token.Equals("=="))
			{
				return global::shared30f.Expression.Equal;
			}
			if (token.Equals("!="))
			{
				return global::shared30f.Expression.NotEqual;
			}
			if (token.Equals("=~"))
			{
				return global::shared30f.Expression.RegexMatch;
			}
			if (token.Equals("=#"))
			{
				return global::shared30f.Expression.HashMatch;
			}
			if (token.Equals("&"))
			{
				return global::shared30f.Expression.BitAnd;
			}
			if (token.Equals("^"))
			{
				return global::shared30f.Expression.BitXor;
			}
			if (token.Equals("|"))
			{
				return global::shared30f.Expression.BitOr;
			}
			if (token.Equals("&&"))
			{
				return global::shared30f.Expression.And;
			}
			if (token.Equals("||"))
			{
				return global::shared30f.Expression.Or;
			}
			throw new global::shared30f.IIj((-1), "Cannot parse operator: " + token + ".");
		}
		private static string GetOperatorText(int op)
		{
			switch(op)
			{
			case OpenParen:
				return "(";
			case CloseParen:
				return ")";
			case Negate:
				return "-";
			case global::shared30f.Expression.Not:
				return "!";
			case global::shared30f.Expression.BitNot:
				return "~";
			case global::shared30f.Expression.Power:
				return "**";
			case global::shared30f.Expression.Multiply:
				return "*";
			case global::shared30f.Expression.Divide:
				return "/";
			case global::shared30f.Expression.Modulo:
				return "%";
			case global::shared30f.Expression.IntegerDivide:
				return "\\";
			case Add:
				return "+";
			case global::shared30f.Expression.Subtract:
				return "-";
			case global::shared30f.Expression.Less:
				return "<";
			case global::shared30f.Expression.LessOrEqual:
				return "<=";
			case global::shared30f.Expression.GreaterOrEqual:
				return ">=";
			case global::shared30f.Expression.Greater:
				return ">";
			case global::shared30f.Expression.Equal:
				return "==";
			case global::shared30f.Expression.NotEqual:
				return "!=";
			case global::shared30f.Expression.RegexMatch:
				return "=~";
			case global::shared30f.Expression.HashMatch:
				return "=#";
			case global::shared30f.Expression.BitAnd:
				return "&";
			case global::shared30f.Expression.BitXor:
				return "^";
			case global::shared30f.Expression.BitOr:
				return "|";
			case global::shared30f.Expression.And:
				return "&&";
			case global::shared30f.Expression.Or:
				return "||";
			}
			throw new global::shared30f.IIj(-1, "Unknown operator index.");
		}
		/// <summary>
		/// Unary codes take one operand and binary codes take two. Too few operands raise an error
		/// that names the operator, e.g. "1 +" gives "Missing operands for +.".
		/// </summary>
		private static void Reduce(mQ operands, int op, int flags)
		{
			if(operands.C() < 1)
			{
				throw new global::shared30f.IIj(-1, "Missing operands for " + GetOperatorText(op) + ".");
			}
			Expression first = (Expression)(operands.f());
			if (op == Expression.Negate || op == Expression.Not || op == Expression.BitNot)
			{
				operands.q(new global::shared30f.IIm(op, first, flags));
				return;
			}
			if (operands.C() < 1)
			{
				throw new global::shared30f.IIj(-1, "Missing operands for " + GetOperatorText(op) + ".");
			}
			Expression second = (Expression)(operands.f());
			operands.q(new global::shared30f.IIW(op, first, second, flags));
		}
		protected internal static bool IsNumber(object value)
		{
			// Only boxed double and int count as numbers. Other numeric types fall to NaN in
			// ToNumber.
			return (value is double || value is int);
		}
		protected internal static double ToNumber(object value)
		{
			if(value is double)
			{
				return (double)(value);
			}
			if(value is int)
			{
				return ((int)(value));
			}
			else
			{
				return double.NaN;
			}
		}
		internal sealed class Frame
		{
			internal nG Node;
			internal int Index;
			internal bool Done;
			internal Frame()
			{
			}
		}
	}
}
