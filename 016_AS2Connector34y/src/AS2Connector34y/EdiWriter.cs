/*
 * Writes EDI output as nested interchange, functional group, transaction and segment levels. The
 * current level is kept in state.Reserved (0 to 3) and the segment being built in state.Input.
 * SetCulture, StartFunctionalGroup and StartTransaction open levels; StartSegment/CreateSegment
 * and the element and component writers fill segments; EndTransaction, IsOpen3 and EndInterchange
 * close levels and write trailer segments that carry counts. Each opener first closes deeper
 * levels through CloseToLevel, and each new segment flushes the previous one, so a segment reaches
 * the stream only when the next one starts or a level closes. FlushSegment renders the segment,
 * writes it to u and reports the bytes to the listener given to the constructor.
 */
using AS2Connector34y;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace AS2Connector34y
{
	internal sealed class EdiWriter : EdiSchemaSettings, IFormatWriter
	{
		/// <summary>
		/// Kept in 0..2 by SetStage. In OpenOutput, 0 makes a named target that passes
		/// EdiUtility.IsWellFormed an error, and 2 passes true as LocalFileWriter's second
		/// argument.
		/// </summary>
		private int fileWriteMode;
		/// <summary>
		/// Receives the bytes of an in-memory StreamBuffer when CloseOutput closes an output it
		/// owns; cleared by ResetState.
		/// </summary>
		private HeaderEntry outputData;
		/// <summary>
		/// Set once SetCulture has written the syntax declaration, so it is written only once per
		/// target. It is cleared when the file name or stream changes.
		/// </summary>
		private bool syntaxWritten;
		/// <summary>
		/// Number of groups started in the current interchange. EndInterchange writes it as the
		/// trailer count, or j when it is zero.
		/// </summary>
		private int groupCount;
		private int segmentCount;
		/// <summary>
		/// Running number given to each segment through SetLevel in BeginSegment; only
		/// ResetCounters sets it back to 0.
		/// </summary>
		private int segmentIndex;
		/// <summary>
		/// Index of the last component written into the open element. -1 means none yet, so the
		/// pre-increment in WriteComponent puts the first component at 0.
		/// </summary>
		private int componentIndex;
		/// <summary>
		/// Header segment of the open transaction. It is passed to the trailer writer and
		/// recognised by ValidateSegment.
		/// </summary>
		private EdiSegment transactionHeader;
		/// <summary>
		/// Schema found for the open transaction name. While it is null, CreateSegment builds
		/// segments without a schema lookup.
		/// </summary>
		private EdiDocumentInfo transactionSchema;
		private SegmentBuilder segmentBuilder;
		/// <summary>
		/// Decides whether CloseOutput closes u and drops it. It is true when OpenOutput created
		/// the stream; otherwise it is copied from state.IsDisposed, the
		/// CloseStreamAfterInterchange setting.
		/// </summary>
		private bool ownsStream;
		/// <summary>
		/// Receives errors and written bytes. It stays null when the owner is not an IRawWriter,
		/// and every notification is then skipped.
		/// </summary>
		private IRawWriter listener;
		private HeaderEntry encoding;
		/// <summary>
		/// Shared state. Reserved is the nesting level, Input the segment being built, Output the
		/// interchange header, SearchLimit the line-ending choice and IsOpen the
		/// CrossFieldValidationEnabled flag.
		/// </summary>
		private BoundaryReadStream.BufferState state;

		public EdiWriter(object owner, object config) : base(config)
		{
			this.state = new BoundaryReadStream.BufferState();
			base.H = new HeaderEntry();
			this.outputData = new HeaderEntry();
			this.state.Reader = new ContentSource();
			this.segmentBuilder = new SegmentBuilder();
			this.u = null;
			this.ownsStream = false;
			this.listener = null;
			this.encoding = new HeaderEntry();
			this.state.IsDisposed = false;
			if (owner != null && owner is IRawWriter)
			{
				this.listener = (IRawWriter)owner;
			}
			this.ResetState();
			this.encoding.L("ascii");
			this.aco = true;
			this.acp = false;
			this.state.IsOpen = false;
			this.state.IsDisposed = false;
		}
		/// <summary>
		/// Any exception from closing is swallowed, so disposal never throws. With disposing false,
		/// nothing is done.
		/// </summary>
		public override void ReleaseResources(bool disposing)
		{
			try
			{
				if (disposing)
				{
					this.CloseOutput();
				}
			}
			catch (Exception ex)
			{
			}
		}
		/// <summary>
		/// Returns state.IsOpen, which FlushSegment checks before calling WriteElements on each
		/// segment.
		/// </summary>
		public bool GetBufferSize()
		{
			return this.state.IsOpen;
		}
		public void SetSuppressed(bool value)
		{
			this.state.IsOpen = value;
		}
		public int GetDoubleByteFlag()
		{
			return this.fileWriteMode;
		}
		/// <summary>
		/// Out-of-range values fall back to 0; for example, 5 or -1 become 0.
		/// </summary>
		public void SetStage(int value)
		{
			this.fileWriteMode = value;
			if (this.fileWriteMode < 0 || this.fileWriteMode > 2)
			{
				this.fileWriteMode = 0;
			}
		}
		public bool IsTransactionOnly()
		{
			return this.acp;
		}
		public void SetTransactionOnly(bool value)
		{
			this.acp = value;
		}
		public string AttachCurrentThread()
		{
			return this.encoding.b() as string;
		}
		public void AppendToBuffer(string value)
		{
			this.encoding.L(value);
		}
		/// <summary>
		/// Stores the text in H that OpenOutput uses as a file path. It also clears syntaxWritten,
		/// so the next interchange writes the syntax declaration into the new target.
		/// </summary>
		public void GetConfigValue(string value)
		{
			base.H.L(value);
			this.syntaxWritten = false;
		}
		public int GetNewlineStyle()
		{
			return this.state.SearchLimit;
		}
		/// <summary>
		/// Ignored while any level is open, so an interchange keeps one line ending throughout.
		/// Values: 0 none, 1 "\r", 2 "\n", any other "\r\n".
		/// </summary>
		public void SetNewlineStyle(int value)
		{
			if (this.state.Reserved == 0)
			{
				this.state.SearchLimit = value;
			}
		}
		public bool GetUICulture()
		{
			return this.aco;
		}
		public void SetAutoFlush(bool value)
		{
			this.aco = value;
		}
		public void SetAcknowledged(bool value)
		{
			this.syntaxWritten = value;
		}
		public bool GetCulture()
		{
			return this.state.IsDisposed;
		}
		public void SetCloseStreamAfterInterchange(bool value)
		{
			this.state.IsDisposed = value;
		}
		/// <summary>
		/// Full reset through ResetState, which also closes u even when it was supplied by
		/// SetOutputStream.
		/// </summary>
		public void IsAcknowledged()
		{
			this.ResetState();
		}
		/// <summary>
		/// The pending segment is written first so that it is included in what the stream flushes.
		/// </summary>
		public void Flush()
		{
			if (this.state.Input != null)
			{
				this.FlushSegment();
			}
			if (this.u != null)
			{
				try
				{
					this.u.Flush();
				}
				catch (IOException e)
				{
					throw EdiUtility.WrapParseError(e);
				}
			}
		}
		/// <summary>
		/// Starts an interchange. Every open level is closed first, then the output is opened. The
		/// syntax declaration is written when aco is true and it has not been written yet. The
		/// interchange header then becomes both state.Output and the current segment. A
		/// ConnectorException2 is reported to the listener through OnError and then rethrown.
		/// </summary>
		public void SetCulture(string reference)
		{
			HeaderEntry syntaxText = new HeaderEntry();
			object syntax = this.ThrowPending();
			ConnectorException2 error = null;
			this.CloseToLevel(0);
			try
			{
				this.OpenOutput();
				((EdifactSyntaxBase)syntax).SetMessageReference(reference);
				if (this.aco && !this.syntaxWritten)
				{
					this.syntaxWritten = true;
					((EdifactSyntaxBase)syntax).WriteSyntaxDeclaration(syntaxText);
					this.WriteText(syntaxText.b());
				}
				// Level 1: interchange open, no group or transaction.
				this.state.Reserved = 1;
				this.state.Output = (EdiSegment)this.segmentBuilder.CreateSegment();
				((EdifactSyntaxBase)syntax).WriteInterchangeHeader(this.state.Output);
				this.BeginSegment(this.state.Output);
				// Group count starts again for each interchange.
				this.groupCount = 0;
			}
			catch (ConnectorException2 ex)
			{
				error = ex;
			}
			finally
			{
				if (error != null)
				{
					this.OnError(error.GetCode(), error.GetDescription());
				}
			}
			if (error != null)
			{
				throw error;
			}
		}
		/// <summary>
		/// Starts a functional group at level 2, closing any open group or transaction but keeping
		/// the interchange. j is reset so that it counts the transactions in this group for the
		/// group trailer.
		/// </summary>
		public void StartFunctionalGroup()
		{
			ConnectorException2 error = null;
			object syntax = this.ThrowPending();
			this.CloseToLevel(1);
			try
			{
				this.OpenOutput();
				if (this.state.Input != null)
				{
					this.FlushSegment();
				}
				this.state.Reserved = 2;
				base.J = (EdiSegment)this.segmentBuilder.CreateSegment();
				((EdifactSyntaxBase)syntax).WriteGroupHeader(base.J);
				this.BeginSegment(base.J);
				base.j = 0;
				this.groupCount = this.groupCount + 1;
			}
			catch (ConnectorException2 ex)
			{
				error = ex;
			}
			finally
			{
				if (error != null)
				{
					this.OnError(error.GetCode(), error.GetDescription());
				}
			}
			if (error != null)
			{
				throw error;
			}
		}
		/// <summary>
		/// Starts a transaction at level 3 after closing any open transaction. The level it was
		/// opened from is saved in T so that EndTransaction can return there: 2 inside a group, 1
		/// directly in an interchange, 0 with nothing open.
		/// </summary>
		public void StartTransaction(string name)
		{
			ConnectorException2 error = null;
			object syntax = this.ThrowPending();
			this.CloseToLevel(2);
			try
			{
				this.OpenOutput();
				if (this.state.Input != null)
				{
					this.FlushSegment();
				}
				this.transactionSchema = this.FindSegment(name);
				if (this.transactionSchema == null)
				{
					HeaderEntry message = new HeaderEntry();
					message.F("Could not find schema for transaction set ");
					message.F(name);
					// A missing schema is reported to the listener but not thrown, so the
					// transaction goes on with a null schema.
					this.OnError(1005, message.b());
				}
				this.T = this.state.Reserved;
				this.state.Reserved = 3;
				this.transactionHeader = (EdiSegment)this.segmentBuilder.CreateSegment();
				((EdifactSyntaxBase)syntax).WriteMessageHeader(this.transactionSchema, name, this.transactionHeader);
				this.BeginSegment(this.transactionHeader);
				// Starts at 1 so that the header counts toward the trailer's segment total.
				this.segmentCount = 1;
				// j counts transactions; StartFunctionalGroup resets it per group, OpenOutput per
				// output.
				base.j = base.j + 1;
				this.state.Reader.V();
			}
			catch (ConnectorException2 ex)
			{
				error = ex;
			}
			finally
			{
				if (error != null)
				{
					this.OnError(error.GetCode(), error.GetDescription());
				}
			}
			if (error != null)
			{
				throw error;
			}
		}
		public void StartSegment(string name)
		{
			this.CreateSegment(name, null, null, false);
		}
		/// <summary>
		/// TA1 is allowed only directly at interchange level. Any other segment needs an open
		/// transaction unless force is set. With a schema, the name must resolve to a CertRef, and
		/// content and rawValue are applied only when non-empty. Without a schema, the content
		/// defaults to the name. Every call adds one to segmentCount.
		/// </summary>
		public void CreateSegment(string name, string content, string rawValue, bool force)
		{
			if (ConnectorBase.AreEqual<string, string>(name, "TA1", 946, '\u038B'))
			{
				if (this.state.Reserved != 1)
				{
					throw EdiUtility.CreateUnknownError("Can't create a new TA1 segment before creating a interchange first.");
				}
			}
			else if (this.state.Reserved != 3 && !force)
			{
				throw EdiUtility.CreateUnknownError("Can't create a new segment before creating a transaction first.");
			}
			if (this.state.Input != null)
			{
				this.FlushSegment();
			}
			if (this.transactionSchema != null)
			{
				object schema = this.transactionSchema.ResolvePath(name);
				if (!(schema is CertRef))
				{
					throw EdiUtility.CreateSegmentNotFound(name);
				}
				EdiSegment segment = (EdiSegment)this.segmentBuilder.CreateSegment();
				segment.SetLoop((CertRef)schema);
				if (!EdiUtility.IsNullOrEmpty(content))
				{
					segment.SetContent(content);
				}
				if (!EdiUtility.IsNullOrEmpty(rawValue))
				{
					segment.SetRawValue(rawValue);
				}
				this.BeginSegment(segment);
			}
			else
			{
				EdiSegment segment = (EdiSegment)this.segmentBuilder.CreateSegment();
				segment.SetContent(EdiUtility.IsNullOrEmpty(content) ? name : content);
				if (!EdiUtility.IsNullOrEmpty(rawValue))
				{
					segment.SetRawValue(rawValue);
				}
				this.BeginSegment(segment);
			}
			this.segmentCount = this.segmentCount + 1;
		}
		public void EndSegment()
		{
			this.FlushSegment();
		}
		/// <summary>
		/// Writes the transaction trailer only when level 3 is open. Otherwise it only clears the
		/// transaction fields and restores the level. Example: header (count 1), four segments
		/// (count 5), trailer (count 6), so 6 is written into element 0. With TransactionOnly set,
		/// the output is closed at level 0 instead of returning to T.
		/// </summary>
		public void EndTransaction()
		{
			this.FlushSegment();
			if (this.state.Reserved == 3)
			{
				this.segmentCount = this.segmentCount + 1;
				this.state.Input = (EdiSegment)this.segmentBuilder.CreateSegment();
				object syntax = this.ThrowPending();
				((EdifactSyntaxBase)syntax).WriteMessageSegment(this.transactionSchema, this.transactionHeader, this.state.Input);
				this.state.Input.SetNumericValue(0, this.segmentCount);
				this.FlushSegment();
			}
			this.transactionSchema = null;
			this.transactionHeader = null;
			if (this.IsTransactionOnly())
			{
				this.state.Reserved = 0;
				this.CloseOutput();
				return;
			}
			this.state.Reserved = this.T;
		}
		/// <summary>
		/// Ends the functional group. Any open transaction is ended first. If that transaction sat
		/// directly under the interchange, the level drops to 1 and the call throws. The group
		/// trailer carries j, the number of transactions in the group. The level then returns to 1.
		/// </summary>
		public void IsOpen3()
		{
			this.FlushSegment();
			if (this.state.Reserved == 3)
			{
				this.EndTransaction();
			}
			if (this.state.Reserved != 2)
			{
				throw EdiUtility.CreateUnknownError("There is no open functional group");
			}
			this.state.Input = (EdiSegment)this.segmentBuilder.CreateSegment();
			object syntax = this.ThrowPending();
			((EdifactSyntaxBase)syntax).WriteHeaderSegment(base.J, this.state.Input);
			this.state.Input.SetNumericValue(0, base.j);
			this.FlushSegment();
			this.state.Reserved = 1;
			base.J = null;
		}
		/// <summary>
		/// Closes inner levels before writing the interchange trailer. A transaction inside a group
		/// goes through IsOpen3, which ends both. The trailer count is groupCount, or j when no
		/// groups were used; for example, three transactions without groups give 3. The output is
		/// closed afterwards.
		/// </summary>
		public void EndInterchange()
		{
			this.FlushSegment();
			if (this.state.Reserved == 2)
			{
				this.IsOpen3();
			}
			else if (this.state.Reserved == 3)
			{
				if (this.T == 2)
				{
					this.IsOpen3();
				}
				else
				{
					this.EndTransaction();
				}
			}
			if (this.state.Reserved == 1)
			{
				this.state.Input = (EdiSegment)this.segmentBuilder.CreateSegment();
				object syntax = this.ThrowPending();
				((EdifactSyntaxBase)syntax).WriteTrailer(this.state.Output, this.state.Input);
				this.state.Input.SetNumericValue(0, (this.groupCount == 0) ? base.j : this.groupCount);
				this.FlushSegment();
			}
			this.state.Reserved = 0;
			this.state.Output = null;
			this.CloseOutput();
		}
		/// <summary>
		/// With previous true, targets the element just closed by EndElement (v - 1). The element
		/// is created when it is missing or null at that position.
		/// </summary>
		public void SetElementValue(string value, bool previous)
		{
			int position = (previous ? (base.v - 1) : base.v);
			object element = null;
			if (position < this.state.Input.GetElementCount())
			{
				element = this.state.Input.GetElementAt(position);
			}
			if (element == null)
			{
				this.state.Input.EnsureElementExists(position);
				element = this.state.Input.GetElementAt(position);
			}
			(element as ElementCursor).SetText(value);
		}
		/// <summary>
		/// Needs an open transaction and flushes the pending segment before pushing the loop name.
		/// When AttachCurrentThread() is 2, it writes an opening tag; for example, "N1" gives
		/// &lt;N1 type="Loop"&gt;.
		/// </summary>
		public void StartLoop(string name)
		{
			if (this.state.Reserved != 3)
			{
				throw EdiUtility.CreateUnknownError("Can't start a loop before creating a transaction first.");
			}
			if (this.state.Input != null)
			{
				this.FlushSegment();
			}
			this.state.Reader.H(name);
			if (base.AttachCurrentThread() == 2)
			{
				HeaderEntry tag = new HeaderEntry();
				tag.F("<");
				tag.F(name);
				tag.F(" ");
				tag.F("type");
				tag.F("=\"");
				tag.F("Loop");
				tag.F("\">");
				this.WriteText(tag.b());
			}
		}
		/// <summary>
		/// Ends the innermost loop and throws when Reader.P() is 0. The name is read at P() - 1
		/// before t() is called, and in mode 2 a closing tag such as &lt;/N1&gt; is written.
		/// </summary>
		public void GetException()
		{
			if (this.state.Reader.P() == 0)
			{
				throw EdiUtility.CreateUnknownError("No loop need to end.");
			}
			if (this.state.Input != null)
			{
				this.FlushSegment();
			}
			string loopName = (string)this.state.Reader.A(this.state.Reader.P() - 1);
			this.state.Reader.t();
			if (base.AttachCurrentThread() == 2)
			{
				HeaderEntry tag = new HeaderEntry();
				tag.F("</");
				tag.F(loopName);
				tag.F(">");
				this.WriteText(tag.b());
			}
		}
		public void WriteElement(string value)
		{
			this.EnsureSegmentStarted();
			this.StartElement();
			this.state.Input.SetValue(base.v, value);
			this.EndElement();
		}
		public void WriteEmptyElement()
		{
			this.EnsureSegmentStarted();
			this.StartElement();
			this.EndElement();
		}
		/// <summary>
		/// An element still open (acn) is ended first, so back-to-back StartElement calls move to
		/// the next position. When the segment has a schema, the position must hold a SchemaNode3,
		/// or error 1010 is thrown.
		/// </summary>
		public void StartElement()
		{
			this.EnsureSegmentStarted();
			if (this.acn)
			{
				this.EndElement();
			}
			object component = this.state.Input.GetComponent(base.v);
			if (!(component is SchemaNode3) && this.state.Input.GetCharsetName() != null)
			{
				HeaderEntry message = new HeaderEntry();
				message.L("Transaction schema does not include a data element at position ");
				message.n(base.v);
				throw new ConnectorException2(1010, message.b());
			}
			this.componentIndex = -1;
			this.acn = true;
		}
		/// <summary>
		/// v advances only when an element is open, so repeated calls do not skip positions.
		/// </summary>
		public void EndElement()
		{
			this.EnsureSegmentStarted();
			if (this.acn)
			{
				base.v++;
				this.acn = false;
			}
		}
		/// <summary>
		/// Needs syntax support and a non-zero character from GetComponentSeparator. When no
		/// element is open, v steps back to reopen the element just ended, so the new repetition
		/// joins it. Component numbering then restarts.
		/// </summary>
		public void StartRepeatingElement()
		{
			this.EnsureSegmentStarted();
			object syntax = this.ThrowPending();
			if (!((EdifactSyntaxBase)syntax).SupportsSyntaxDeclaration())
			{
				throw new ConnectorException2(1010, "The current EDI standard/version does not support repeatable elements.");
			}
			SyntaxCharacters chars = new SyntaxCharacters();
			this.WriteSegment(chars);
			if (chars.GetComponentSeparator() == '\0')
			{
				throw new ConnectorException2(1010, "A RepeatDelimiter must be set before starting a new document if repeated elements are used.");
			}
			if (!this.acn)
			{
				base.v--;
			}
			object element = this.state.Input.GetElementAt(base.v);
			(element as ElementCursor).AddRepetition();
			this.componentIndex = -1;
		}
		public void WriteComponent(string value)
		{
			this.EnsureSegmentStarted();
			if (!this.acn)
			{
				throw new ConnectorException2(1010, "StartElement must be called before calling WriteComponentString.");
			}
			// Pre-increment: the first component after StartElement or a new repetition lands at
			// index 0.
			this.state.Input.SetComponentValue(base.v, this.componentIndex = this.componentIndex + 1, value);
		}
		/// <summary>
		/// A stream supplied here is not created by OpenOutput, so whether it is closed at the end
		/// follows CloseStreamAfterInterchange.
		/// </summary>
		public void SetOutputStream(EdiStream stream)
		{
			this.u = stream;
			this.syntaxWritten = false;
		}
		/// <summary>
		/// Each branch matches one option name. When M() is true, the branch returns the current
		/// value as text; otherwise it applies the value from the query and returns "". Names not
		/// matched here go to the base class.
		/// </summary>
		protected internal override string ApplyConfig(IOptionReader query)
		{
			if (query.e("ElementDelimiter"))
			{
				if (query.M())
				{
					return RandomAccessFile.JoinStrings<object, object>("", this.GetElementDelimiter(), '\u038B', 943);
				}
				this.SetElementDelimiter(this.ReadValue(query));
			}
			else if (query.e("SegmentDelimiter"))
			{
				if (query.M())
				{
					return RandomAccessFile.JoinStrings<object, object>("", this.GetSegmentDelimiter(), 'E', 97);
				}
				this.SetSegmentDelimiter(this.ReadValue(query));
			}
			else if (query.e("ComponentDelimiter"))
			{
				if (query.M())
				{
					return RandomAccessFile.JoinStrings<object, object>("", this.GetComponentDelimiter(), '̖', 818);
				}
				this.SetComponentDelimiter(this.ReadValue(query));
			}
			else if (query.e("ReleaseChar"))
			{
				if (query.M())
				{
					return RandomAccessFile.JoinStrings<object, object>("", this.GetReleaseChar(), '͗', 883);
				}
				this.SetReleaseChar(this.ReadValue(query));
			}
			else if (query.e("RepetitionChar"))
			{
				if (query.M())
				{
					return RandomAccessFile.JoinStrings<object, object>("", this.GetRepetitionChar(), ',', 8);
				}
				this.SetRepetitionChar(this.ReadValue(query));
			}
			else if (query.e("DontUseUNA"))
			{
				if (query.M())
				{
					return RandomAccessFile.JoinStrings<object, object>("", !this.GetUICulture(), 'ĭ', 265);
				}
				// The flag is stored inverted in aco, which SetCulture checks before writing the
				// syntax declaration.
				this.SetAutoFlush(!query.D());
			}
			else if (query.e("EdifactSyntaxVersion"))
			{
				if (query.M())
				{
					return RandomAccessFile.JoinStrings<object, object>("", this.GetSyntaxVersion(), 'ú', 222);
				}
				this.SetSyntaxVersion(query.G());
			}
			else if (query.e("SegmentSuffix"))
			{
				if (query.M())
				{
					return RandomAccessFile.JoinStrings<object, object>("", this.GetNewlineStyle(), '\u038B', 943);
				}
				this.SetNewlineStyle(query.G());
			}
			else if (query.e("encoding"))
			{
				if (query.M())
				{
					return this.AttachCurrentThread();
				}
				this.AppendToBuffer(query.O());
			}
			else if (query.e("CloseStreamAfterInterchange"))
			{
				if (query.M())
				{
					return RandomAccessFile.JoinStrings<object, object>("", this.GetCulture(), 'ˡ', 709);
				}
				this.SetCloseStreamAfterInterchange(query.D());
			}
			else if (query.e("CrossFieldValidationEnabled"))
			{
				if (query.M())
				{
					return RandomAccessFile.JoinStrings<object, object>("", this.GetBufferSize(), ' ', 4);
				}
				this.SetSuppressed(query.D());
			}
			else
			{
				if (!query.e("TransactionOnly"))
				{
					return base.ApplyConfig(query);
				}
				if (query.M())
				{
					return "" + this.IsTransactionOnly();
				}
				this.SetTransactionOnly(query.D());
			}
			return "";
		}
		/// <summary>
		/// Copies one element from the cursor into the current segment. With a schema, v first
		/// advances until the component matches the cursor's source, and the call throws once v
		/// reaches e(). When HasRepetitions() is true, each repetition is written as components:
		/// one per GetRoot entry, or the cursor text when that list is empty. Otherwise the
		/// repetitions are plain element values. Repetitions after the first go through
		/// StartRepeatingElement, so a count of 3 fills one element with three values. Finally,
		/// value is stored into the element just ended.
		/// </summary>
		public void WriteSegment(ElementCursor cursor, string value)
		{
			object schema = this.state.Input.GetCharsetName();
			object expected = cursor.GetSource();
			if (expected is SchemaNode3 && schema != null)
			{
				object component = this.state.Input.GetComponent(base.v);
				while (!(component as SchemaNode3).IsSameAs(expected as SchemaNode3))
				{
					base.v++;
					if (base.v >= ((CertRef)schema).e())
					{
						throw EdiUtility.CreateSegmentNotFound(cursor.GetText());
					}
					component = this.state.Input.GetComponent(base.v);
				}
			}
			if (cursor.HasRepetitions())
			{
				int count = cursor.GetRepeatCount();
				if (count > 1)
				{
					this.StartElement();
					int repetition = 0;
					while (repetition < count)
					{
						cursor.SetRepeatIndex(repetition);
						if (repetition > 0)
						{
							this.StartRepeatingElement();
						}
						object root = cursor.GetRoot();
						if (root != null && ((EdiSegmentList)root).GetCount() > 0)
						{
							int part = 0;
							while (part < ((EdiSegmentList)root).GetCount())
							{
								object item = ((EdiSegmentList)root).GetSegment(part);
								this.WriteComponent(((EdiSegmentState)item).GetName());
								part++;
							}
						}
						else
						{
							this.WriteComponent(cursor.GetCharsAsString());
						}
						repetition++;
					}
					this.EndElement();
				}
				else
				{
					this.StartElement();
					object root = cursor.GetRoot();
					if (root != null && ((EdiSegmentList)root).GetCount() > 0)
					{
						int part = 0;
						while (part < ((EdiSegmentList)root).GetCount())
						{
							object item = ((EdiSegmentList)root).GetSegment(part);
							this.WriteComponent(((EdiSegmentState)item).GetName());
							part++;
						}
					}
					else
					{
						this.WriteComponent(cursor.GetCharsAsString());
					}
					this.EndElement();
				}
			}
			else
			{
				int count = cursor.GetRepeatCount();
				if (count > 1)
				{
					int repetition = 0;
					while (repetition < count)
					{
						cursor.SetRepeatIndex(repetition);
						if (repetition > 0)
						{
							this.StartRepeatingElement();
						}
						this.WriteElement(cursor.GetCharsAsString());
						repetition = repetition + 1;
					}
				}
				else
				{
					this.WriteElement(cursor.GetCharsAsString());
				}
			}
			this.SetElementValue(value, true);
		}
		/// <summary>
		/// Returns everything to the state of a new writer and closes u, ignoring I/O errors,
		/// whoever supplied the stream.
		/// </summary>
		private void ResetState()
		{
			this.state.SearchLimit = 0;
			this.fileWriteMode = 0;
			this.syntaxWritten = false;
			this.T = 0;
			this.transactionSchema = null;
			this.state.Reader.V();
			this.segmentBuilder.Reset();
			base.H.A();
			this.outputData.A();
			this.SetBufferSize(0);
			this.ResetCounters();
			if (this.u != null)
			{
				try
				{
					this.u.Close();
				}
				catch (IOException ex)
				{
				}
				this.u = null;
			}
		}
		/// <summary>
		/// Clears the level, counters and segment references but leaves u untouched. OpenOutput
		/// calls it when a new output starts.
		/// </summary>
		private void ResetCounters()
		{
			this.state.Reserved = 0;
			this.segmentIndex = 0;
			this.segmentCount = 0;
			this.groupCount = 0;
			base.j = 0;
			this.state.Input = null;
			base.J = null;
			this.state.Output = null;
			this.transactionHeader = null;
			base.v = 0;
			this.componentIndex = 0;
			this.acn = false;
		}
		/// <summary>
		/// Each delimiter getter reads a fresh copy of the syntax characters through WriteSegment.
		/// Each setter changes one character and stores the copy back through WriteLoop, and only
		/// while no level is open.
		/// </summary>
		protected internal char GetComponentDelimiter()
		{
			SyntaxCharacters chars = new SyntaxCharacters();
			this.WriteSegment(chars);
			return chars.GetDecimalSeparator();
		}
		protected internal void SetComponentDelimiter(char value)
		{
			if (this.state.Reserved == 0)
			{
				SyntaxCharacters chars = new SyntaxCharacters();
				this.WriteSegment(chars);
				chars.SetDecimalSeparator(value);
				this.WriteLoop(chars);
			}
		}
		protected internal char GetElementDelimiter()
		{
			SyntaxCharacters chars = new SyntaxCharacters();
			this.WriteSegment(chars);
			return chars.GetDataSeparator();
		}
		protected internal void SetElementDelimiter(char value)
		{
			if (this.state.Reserved == 0)
			{
				SyntaxCharacters chars = new SyntaxCharacters();
				this.WriteSegment(chars);
				chars.SetDataSeparator(value);
				this.WriteLoop(chars);
			}
		}
		protected internal char GetSegmentDelimiter()
		{
			SyntaxCharacters chars = new SyntaxCharacters();
			this.WriteSegment(chars);
			return chars.GetReleaseCharacter();
		}
		protected internal void SetSegmentDelimiter(char value)
		{
			if (this.state.Reserved == 0)
			{
				SyntaxCharacters chars = new SyntaxCharacters();
				this.WriteSegment(chars);
				chars.SetReleaseCharacter(value);
				this.WriteLoop(chars);
			}
		}
		protected internal char GetRepetitionChar()
		{
			SyntaxCharacters chars = new SyntaxCharacters();
			this.WriteSegment(chars);
			return chars.GetComponentSeparator();
		}
		protected internal void SetRepetitionChar(char value)
		{
			if (this.state.Reserved == 0)
			{
				SyntaxCharacters chars = new SyntaxCharacters();
				this.WriteSegment(chars);
				chars.SetComponentSeparator(value);
				this.WriteLoop(chars);
			}
		}
		protected internal char GetReleaseChar()
		{
			SyntaxCharacters chars = new SyntaxCharacters();
			this.WriteSegment(chars);
			return chars.GetSegmentTerminator();
		}
		protected internal void SetReleaseChar(char value)
		{
			if (this.state.Reserved == 0)
			{
				SyntaxCharacters chars = new SyntaxCharacters();
				this.WriteSegment(chars);
				chars.SetSegmentTerminator(value);
				this.WriteLoop(chars);
			}
		}
		/// <summary>
		/// Only meaningful when AttachCurrentThread() is 1. Otherwise the getter returns 0 and the
		/// setter does nothing.
		/// </summary>
		private int GetSyntaxVersion()
		{
			if (base.AttachCurrentThread() == 1)
			{
				object syntax = this.ThrowPending();
				return ((EdifactSyntax)syntax).GetDnName();
			}
			return 0;
		}
		private void SetSyntaxVersion(int value)
		{
			if (base.AttachCurrentThread() == 1)
			{
				object syntax = this.ThrowPending();
				((EdifactSyntax)syntax).SetVersion(value);
			}
		}
		/// <summary>
		/// Does nothing while any level is open, so only the first opener of an output prepares it.
		/// A named target is opened through LocalFileWriter, and no name gives an in-memory
		/// StreamBuffer. Either way the writer owns the stream it created. A FileNotFoundException
		/// becomes error 306.
		/// </summary>
		private void OpenOutput()
		{
			if (this.state.Reserved != 0)
			{
				return;
			}
			if (base.H.n() > 0 && this.GetDoubleByteFlag() == 0 && EdiUtility.IsWellFormed(base.H.b()))
			{
				HeaderEntry message = new HeaderEntry();
				message.F("File \"");
				message.P(base.H.b(), base.H.n());
				message.F("\" exists and FileWriteMode is not set to overwrite or append.");
				throw new ConnectorException2(306, message.b());
			}
			this.ResetCounters();
			this.ownsStream = false;
			if (this.u == null)
			{
				if (base.H.n() > 0)
				{
					try
					{
						this.u = new LocalFileWriter(base.H.b(), this.GetDoubleByteFlag() == 2);
					}
					catch (FileNotFoundException ex)
					{
						throw new ConnectorException2(306, ContextHelper.JoinStrings<string, string>("An I/O exception has occurred: ", ConnectorException2.GetMessage(ex), '\u0097', 'Þ'));
					}
				}
				else
				{
					this.u = new StreamBuffer();
				}
				this.ownsStream = true;
			}
			else
			{
				this.ownsStream = this.state.IsDisposed;
			}
		}
		/// <summary>
		/// Closing the levels first writes their trailers before the flush. An owned StreamBuffer
		/// has its bytes copied into outputData before it is closed and released. A stream the
		/// writer does not own stays open.
		/// </summary>
		private void CloseOutput()
		{
			this.CloseToLevel(0);
			try
			{
				if (this.u != null)
				{
					this.u.Flush();
					if (this.ownsStream)
					{
						if (this.u is StreamBuffer)
						{
							this.outputData.s((this.u as StreamBuffer).ToByteArray());
						}
						this.u.Close();
						this.u = null;
					}
				}
			}
			catch (IOException ex)
			{
				throw new ConnectorException2(306, "Error writing data.");
			}
		}
		/// <summary>
		/// Each close lowers the level. For example, from level 3 with T equal to 2, EndTransaction
		/// gives 2, then IsOpen3 gives 1, and closing to 1 stops there.
		/// </summary>
		private void CloseToLevel(int level)
		{
			while (this.state.Reserved > level)
			{
				this.CloseCurrentLevel();
			}
		}
		private void EnsureSegmentStarted()
		{
			if (this.state.Input == null)
			{
				throw new ConnectorException2(1010, "A new segment must be started before writing elements or components to it.");
			}
		}
		private void CloseCurrentLevel()
		{
			this.FlushSegment();
			switch (this.state.Reserved)
			{
				case 1:
				{
					this.EndInterchange();
					break;
				}
				case 2:
				{
					this.IsOpen3();
					break;
				}
				case 3:
				{
					this.EndTransaction();
					break;
				}
			}
		}
		/// <summary>
		/// Does nothing without a current segment. Control headers are validated, then the
		/// elements. In mode 2 the syntax object writes the segment with a line ending taken from
		/// SearchLimit; otherwise the configured delimiters are used. The finally block clears the
		/// segment and positions even on failure, so a segment that failed is dropped and not
		/// retried.
		/// </summary>
		private void FlushSegment()
		{
			HeaderEntry text = new HeaderEntry();
			string lineEnding = "";
			EdiInterchangeParser parser = null;
			SyntaxCharacters chars = new SyntaxCharacters();
			try
			{
				if (this.state.Input != null)
				{
					this.ValidateSegment();
					this.state.Input.ValidateElements(this);
					if (this.GetBufferSize())
					{
						this.state.Input.WriteElements(this);
					}
					if (base.AttachCurrentThread() == 2)
					{
						if (this.state.SearchLimit == 1)
						{
							lineEnding = "\r";
						}
						else if (this.state.SearchLimit == 2)
						{
							lineEnding = "\n";
						}
						else if (this.state.SearchLimit != 0)
						{
							lineEnding = "\r\n";
						}
						object syntax = this.ThrowPending();
						parser = (EdiInterchangeParser)syntax;
						parser.SetEmitMetadata(base.IsAcknowledged());
						parser.WriteSegment(this.state.Input, lineEnding, text);
					}
					else
					{
						this.WriteSegment(chars);
						this.state.Input.WriteWithDelimiters(chars, text);
					}
					this.u.WriteBytes(text.j(), 0, text.n());
					// The listener receives the text re-encoded with the configured encoding.
					byte[] data = CertificateCodec.EncodeWithEncoding(text.b(), this.AttachCurrentThread()) as byte[];
					this.NotifyBytesWritten(data);
					this.state.Input = null;
					this.WriteLineEnding();
				}
			}
			catch (IOException e)
			{
				throw EdiUtility.WrapParseError(e);
			}
			finally
			{
				this.state.Input = null;
				base.v = 0;
				this.componentIndex = -1;
			}
		}
		/// <summary>
		/// Only the interchange, group and transaction headers get a control-number check.
		/// </summary>
		private void ValidateSegment()
		{
			if (this.state.Input == this.state.Output || this.state.Input == base.J || this.state.Input == this.transactionHeader)
			{
				object syntax = this.ThrowPending();
				((EdifactSyntaxBase)syntax).ValidateControlNumber(this.state.Input);
			}
		}
		private void BeginSegment(EdiSegment segment)
		{
			this.state.Input = segment;
			this.componentIndex = -1;
			base.v = 0;
			this.acn = false;
			// Post-increment numbers segments 0, 1, 2 and so on across the whole output.
			segment.SetLevel(this.segmentIndex++);
		}
		private void WriteText(string text)
		{
			// Encodes with the encoding from AttachCurrentThread, which the constructor sets to
			// "ascii".
			byte[] data = CertificateCodec.EncodeWithEncoding(text, this.AttachCurrentThread()) as byte[];
			this.WriteData(data, 0, data.Length);
		}
		private void WriteData(byte[] data, int offset, int count)
		{
			try
			{
				// Null or empty data writes nothing, not even a line ending.
				if (data != null && count > 0)
				{
					this.u.WriteBytes(data, offset, count);
					this.NotifyBytesWritten(data);
					this.WriteLineEnding();
				}
			}
			catch (IOException e)
			{
				throw EdiUtility.WrapParseError(e);
			}
		}
		/// <summary>
		/// SearchLimit 0 writes nothing, 1 writes "\r", 2 writes "\n", and any other value (for
		/// example 3) writes "\r\n". The bytes are also reported to the listener.
		/// </summary>
		private void WriteLineEnding()
		{
			HeaderEntry lineEnding = new HeaderEntry();
			if (this.state.SearchLimit == 1)
			{
				lineEnding.s(CertificateCodec.EncodeWithEncoding("\r", this.AttachCurrentThread()));
			}
			else if (this.state.SearchLimit == 2)
			{
				lineEnding.s(CertificateCodec.EncodeWithEncoding("\n", this.AttachCurrentThread()));
			}
			else if (this.state.SearchLimit != 0)
			{
				lineEnding.s(CertificateCodec.EncodeWithEncoding("\r\n", this.AttachCurrentThread()));
			}
			else
			{
				return;
			}
			this.u.Write(lineEnding.j());
			this.NotifyBytesWritten(lineEnding.j());
		}
		public void WriteFormatted(int code, string message, int line, string first, string second, string third, string fourth, int column)
		{
			// Forwards to NotifyErrorDetail, passing first, third and fourth; the second string
			// argument is not forwarded.
			this.NotifyErrorDetail(code, message, line, first, third, fourth, column);
		}
		/// <summary>
		/// Only notifies the listener and never throws; callers such as SetCulture rethrow
		/// separately.
		/// </summary>
		public override void OnError(int code, string message)
		{
			if (this.listener != null)
			{
				this.listener.OnError(code, message);
			}
		}
		public void NotifyErrorDetail(int code, string message, int line, string first, string second, string third, int column)
		{
			if (this.listener != null)
			{
				this.listener.WriteDetailed(code, message, line, first, second, third, column);
			}
		}
		public void NotifyBytesWritten(byte[] data)
		{
			if (this.listener != null)
			{
				this.listener.WriteRawBytes(data);
			}
		}
	}
}
