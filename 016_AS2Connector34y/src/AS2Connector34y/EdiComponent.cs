/*
 * Parses EDI text and rewrites it through base.writer, either from the EDI syntax chosen by
 * documentType to the writer's syntax or the reverse, depending on base.count. ApplyConfig stores
 * options such as encodings, document type, delimiters, footers and metadata XML. Run resets
 * per-run state, sets up the input and writer syntaxes, then feeds characters to an EdiParser from
 * a stream, a file or text, and finally checks that nothing is left open. The segment handlers
 * below track open interchanges, groups and transactions in the state.OpenStructures bitmask,
 * forward events to the audit writer when one exists, and drive base.writer. Output bytes arrive
 * in WriteRawBytes and go either to an output stream or into outputData. Options must be set
 * before Run, and only one Run may be in progress at a time.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
namespace AS2Connector34y
{
	/// <summary>
	/// Acts as the parser's owner and error handler, as the writer's owner, and as the sink for raw
	/// output bytes, so parsing, writing and auditing all pass through this one instance.
	/// </summary>
	internal sealed class EdiComponent : EdiSchemaSettings, IRawWriter, IFormatWriter, ISegmentWriter
	{
		/// <summary>
		/// Text that is parsed only when neither an input stream (base.mode) nor an input file path
		/// is set.
		/// </summary>
		private HeaderEntry inputText;
		/// <summary>
		/// Input file path; when it is non-empty, Run parses this file instead of inputText.
		/// </summary>
		private HeaderEntry inputFile;
		/// <summary>
		/// Collects output bytes when no output stream is open; GetTextValue reads it, and Run
		/// clears it before each translation.
		/// </summary>
		private HeaderEntry outputData;
		/// <summary>
		/// When false, CreateOutputStream rejects a path for which EdiUtility.IsWellFormed is true;
		/// ResetFields sets it to false.
		/// </summary>
		private bool overwrite;
		/// <summary>
		/// Delimiter set, filled with defaults by CreateSyntax and edited by the delimiter options;
		/// it reaches the writer only when state.DelimitersOverridden is true.
		/// </summary>
		private SyntaxCharacters syntaxCharacters;
		/// <summary>
		/// Input character set name, "ASCII" from the constructor; the writer also uses it when the
		/// output encoding is empty.
		/// </summary>
		private HeaderEntry encoding;
		private int lastIndex;
		/// <summary>
		/// Values 0, 1 and 2 choose the EdifactSyntax, X12Interchange or TradacomsHandler defaults
		/// and the syntax codes in ConfigureWriter; any other value changes neither.
		/// </summary>
		private int documentType;
		private HeaderEntry scratch;
		private SegmentArrayList pendingItems;
		/// <summary>
		/// Shared per-instance state: busy flag, open-structure bits, rename lists, footer flag,
		/// output file name and audit writer.
		/// </summary>
		private BuilderRemover.ComponentState state;
		/// <summary>
		/// Every holder is created before the parser and writer exist, and CreateSyntax runs before
		/// ResetFields, because ResetFields clears these holders and also calls into the parser and
		/// the writer.
		/// </summary>
		public EdiComponent(object auditWriter, object owner) : base(owner)
		{
			this.state = new BuilderRemover.ComponentState();
			this.inputText = new HeaderEntry();
			this.inputFile = new HeaderEntry();
			this.outputData = new HeaderEntry();
			this.state.OutputFile = new HeaderEntry();
			this.syntaxCharacters = new SyntaxCharacters();
			this.state.RenamingRules = new HeaderEntry();
			this.encoding = new HeaderEntry();
			base.outputEncoding = new HeaderEntry();
			this.interchangeMetaXml = new HeaderEntry();
			this.groupMetaXml = new HeaderEntry();
			this.transactionMetaXml = new HeaderEntry();
			base.loopPath = new ContentSource();
			this.state.RenameFrom = new ContentSource();
			this.state.RenameTo = new ContentSource();
			this.scratch = new HeaderEntry();
			this.pendingItems = new SegmentArrayList();
			base.mode = null;
			this.outputStream = null;
			// An argument that is not an IAuditWriter is ignored; AuditWriter then stays null and
			// every audit method below does nothing.
			if (auditWriter is IAuditWriter)
			{
				this.state.AuditWriter = (IAuditWriter)auditWriter;
			}
			// The parser is built on this component and sends its errors back to this component.
			this.parser = new EdiParser(this);
			this.parser.SetErrorHandler(this);
			base.writer = new EdiWriter(this, new object());
			// flagged is the CloseStreamAfterTranslate option; true means a supplied output stream
			// is closed when Run ends.
			base.flagged = true;
			this.state.IncludeFooters = false;
			this.encoding.SetValue("ASCII");
			this.CreateSyntax();
			this.ResetFields();
		}
		/// <summary>
		/// Called from the constructor. It clears inputs, outputs, loop path and rename lists, but
		/// keeps encodings, metadata XML, renaming rules data and the delimiter characters.
		/// </summary>
		private void ResetFields()
		{
			this.overwrite = false;
			base.count = 0;
			this.inputText.Clear();
			this.inputFile.Clear();
			this.outputData.Clear();
			this.state.OutputFile.Clear();
			base.mode = null;
			this.outputStream = null;
			this.lastIndex = -1;
			this.documentType = 0;
			// This value is later passed to base.writer.SetNewlineStyle in ConfigureWriter.
			base.dictionaryFile = 3;
			this.state.OpenStructures = 0;
			this.state.DelimitersOverridden = false;
			this.state.IsBusy = false;
			base.loopPath.Clear();
			this.state.RenameFrom.Clear();
			this.state.RenameTo.Clear();
			this.parser.ResetState();
			base.writer.IsAcknowledged();
			XmlNode.ClearList<ArrayList>(this.pendingItems, 441, 493);
		}
		public void SetInputPath(string path)
		{
			this.inputFile.SetValue(path);
		}
		public string GetTextValue()
		{
			return this.outputData.GetValue();
		}
		/// <summary>
		/// Returns the input character set name; ApplyConfig gives this for an Encoding query.
		/// </summary>
		public string IsAcknowledged()
		{
			return this.encoding.GetValue();
		}
		public void SetCharset(string charset)
		{
			this.encoding.SetValue(charset);
		}
		/// <summary>
		/// Returns the output character set name; an empty value makes ConfigureWriter fall back to
		/// the input one.
		/// </summary>
		public string AttachCurrentThread()
		{
			return base.outputEncoding.GetValue();
		}
		public void SetCulture(string charset)
		{
			base.outputEncoding.SetValue(charset);
		}
		public int GetDocumentType()
		{
			return this.documentType;
		}
		/// <summary>
		/// Defaults are rebuilt only on a real change. Setting the same type keeps custom
		/// delimiters, while a new type discards them and clears DelimitersOverridden.
		/// </summary>
		public void SetDocumentType(int type)
		{
			if (this.documentType != type)
			{
				this.documentType = type;
				this.CreateSyntax();
			}
		}
		/// <summary>
		/// base.count picks the direction in ConfigureWriter; renaming and footer segments also
		/// apply only when it is 0.
		/// </summary>
		public void SetLoopState(int direction)
		{
			base.count = direction;
		}
		/// <summary>
		/// base.ThrowPending returns the syntax object that base.SelectEncoding just chose; it is
		/// cast via object to EdifactSyntaxBase.
		/// </summary>
		public override void SelectEncoding(int type)
		{
			base.SelectEncoding(type);
			EdifactSyntaxBase syntax = (EdifactSyntaxBase)(object)base.ThrowPending();
			// Only a version-2 syntax is an EdiInterchangeParser, so only it receives the three
			// metadata XML strings and the emit-metadata flag.
			if (syntax.GetSyntaxVersion() == 2)
			{
				EdiInterchangeParser interchange = (EdiInterchangeParser)syntax;
				interchange.AppendToStagingBuffer(this.interchangeMetaXml.GetValue());
				interchange.AppendToGroupBuffer(this.groupMetaXml.GetValue());
				interchange.AppendToTransactionBuffer(this.transactionMetaXml.GetValue());
				interchange.SetEmitMetadata(base.IsAcknowledged());
			}
			// The parser recognises segments with whatever syntax was selected last.
			this.parser.SetSegmentDefinition(syntax);
		}
		/// <summary>
		/// Runs once per call and throws if another Run on this instance has not finished.
		/// </summary>
		public void Run()
		{
			this.CheckBusy();
			this.ResetRun();
			this.ConfigureWriter();
			this.outputData.Clear();
			this.state.IsBusy = true;
			// A supplied stream is closed only if CloseStreamAfterTranslate is true. A stream that
			// Run opens from OutputFile is always closed, because closeStream is forced to true
			// there.
			bool closeStream = base.flagged;
			try
			{
				if (this.outputStream == null && !EdiUtility.IsNullOrEmpty(this.state.OutputFile.GetValue()))
				{
					closeStream = true;
					this.outputStream = this.CreateOutputStream(this.state.OutputFile.GetValue());
				}
				// Input priority: a set input stream first, then a non-empty file path, and
				// inputText otherwise.
				if (base.mode != null)
				{
					this.ParseStream(base.mode);
				}
				else
				{
					if (!EdiUtility.IsNullOrEmpty(this.inputFile.GetValue()))
					{
						this.ParseFile(this.inputFile.GetValue());
					}
					else
					{
						this.ParseText(this.inputText.GetValue());
					}
				}
				// Reached only when parsing threw nothing; it turns leftovers and unclosed
				// structures into exceptions.
				this.VerifyComplete();
			}
			finally
			{
				// The busy flag is cleared even when parsing throws, so the instance can run
				// again.
				this.state.IsBusy = false;
				if (closeStream && this.outputStream != null)
				{
					// An IOException while closing is ignored so that it does not replace an
					// exception already thrown from the try block.
					try
					{
						this.outputStream.Close();
						this.outputStream = null;
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}
		public override void WriteHeader(string header)
		{
			base.WriteHeader(header);
			base.writer.WriteHeader(header);
		}
		/// <summary>
		/// After the base footer handling, the writer receives the current custom event queue flag.
		/// </summary>
		public override void WriteFooter(EdiStream stream)
		{
			base.WriteFooter(stream);
			base.writer.SetCustomEventQueue(this.IsCustomEventQueue());
		}
		/// <summary>
		/// A query returns the current value as text. A handled set returns an empty string, and
		/// any unrecognised name is passed to base.ApplyConfig.
		/// </summary>
		protected internal override string ApplyConfig(IOptionReader option)
		{
			// This test is a separate if, not part of the else-if chain. Setting Encoding
			// therefore goes on through the chain, matches no other name and ends in the final
			// else, which also hands the option to base.ApplyConfig.
			if (option.NameIs("Encoding"))
			{
				if (option.IsQuery())
				{
					return this.IsAcknowledged();
				}
				this.SetCharset(option.GetValue());
			}
			if (option.NameIs("OutputEncoding"))
			{
				if (option.IsQuery())
				{
					return this.AttachCurrentThread();
				}
				this.SetCulture(option.GetValue());
			}
			else if (option.NameIs("CrossFieldValidationEnabled"))
			{
				if (option.IsQuery())
				{
					return RandomAccessFile.JoinStrings<object, object>("", this.parser.IsEscaping(), '\u01b4', 400);
				}
				this.parser.SetEscaping(option.GetBoolean());
				base.writer.SetSuppressed(option.GetBoolean());
			}
			else if (option.NameIs("RenamingRulesData"))
			{
				if (option.IsQuery())
				{
					return this.state.RenamingRules.GetValue();
				}
				this.state.RenamingRules.SetValue(option.GetValue());
			}
			else if (option.NameIs("CloseStreamAfterTranslate"))
			{
				if (option.IsQuery())
				{
					return RandomAccessFile.JoinStrings<object, object>("", base.flagged, '\u0294', 688);
				}
				base.flagged = option.GetBoolean();
			}
			else if (option.NameIs("ComponentType"))
			{
				if (option.IsQuery())
				{
					return RandomAccessFile.JoinStrings<object, object>("", this.GetDocumentType(), 'h', 76);
				}
				// A different type rebuilds the default delimiters, so set delimiter options after
				// ComponentType.
				this.SetDocumentType(option.GetInt32());
			}
			else if (option.NameIs("IXMetaXML"))
			{
				if (option.IsQuery())
				{
					return this.interchangeMetaXml.GetValue();
				}
				this.interchangeMetaXml.SetValue(option.GetValue());
			}
			else if (option.NameIs("GSMetaXML"))
			{
				if (option.IsQuery())
				{
					return this.groupMetaXml.GetValue();
				}
				this.groupMetaXml.SetValue(option.GetValue());
			}
			else if (option.NameIs("TXMetaXML"))
			{
				if (option.IsQuery())
				{
					return this.transactionMetaXml.GetValue();
				}
				this.transactionMetaXml.SetValue(option.GetValue());
			}
			else if (option.NameIs("XsdLoopIdentifier") || option.NameIs("XsdRootElement") || option.NameIs("SchemaDictionaryFile") || option.NameIs("UseXMLComments") || option.NameIs("JsonUseId"))
			{
				base.writer.ApplyConfig(option);
				return base.ApplyConfig(option);
			}
			else if (option.NameIs("IncludeFooters"))
			{
				if (option.IsQuery())
				{
					return RandomAccessFile.JoinStrings<object, object>("", this.state.IncludeFooters, '\u0323', 775);
				}
				this.state.IncludeFooters = option.GetBoolean();
			}
			else if (option.NameIs("AllowShortISA"))
			{
				if (option.IsQuery())
				{
					return RandomAccessFile.JoinStrings<object, object>("", this.parser.IsElementOpen(), 'M', 105);
				}
				this.parser.SetElementOpen(option.GetBoolean());
			}
			else if (option.IsQuery() && option.NameIs("EDIStandardVersion"))
			{
				return this.GetTypeName();
			}
			else if (option.NameIs("ElementDelimiter"))
			{
				if (option.IsQuery())
				{
					return RandomAccessFile.JoinStrings<object, object>("", this.syntaxCharacters.GetDataSeparator(), '\u0312', 822);
				}
				this.syntaxCharacters.SetDataSeparator(this.ReadValue(option));
				this.state.DelimitersOverridden = true;
			}
			else if (option.NameIs("SegmentDelimiter"))
			{
				if (option.IsQuery())
				{
					return RandomAccessFile.JoinStrings<object, object>("", this.syntaxCharacters.GetReleaseCharacter(), '\u0377', 851);
				}
				this.syntaxCharacters.SetReleaseCharacter(this.ReadValue(option));
				this.state.DelimitersOverridden = true;
			}
			else if (option.NameIs("ComponentDelimiter"))
			{
				if (option.IsQuery())
				{
					return RandomAccessFile.JoinStrings<object, object>("", this.syntaxCharacters.GetDecimalSeparator(), '\0', 36);
				}
				this.syntaxCharacters.SetDecimalSeparator(this.ReadValue(option));
				this.state.DelimitersOverridden = true;
			}
			else if (option.NameIs("ReleaseChar"))
			{
				if (option.IsQuery())
				{
					return RandomAccessFile.JoinStrings<object, object>("", this.syntaxCharacters.GetSegmentTerminator(), '\u0393', 951);
				}
				this.syntaxCharacters.SetSegmentTerminator(this.ReadValue(option));
				this.state.DelimitersOverridden = true;
			}
			else if (option.NameIs("RepetitionChar"))
			{
				if (option.IsQuery())
				{
					return RandomAccessFile.JoinStrings<object, object>("", this.syntaxCharacters.GetComponentSeparator(), '\u0378', 860);
				}
				this.syntaxCharacters.SetComponentSeparator(this.ReadValue(option));
				this.state.DelimitersOverridden = true;
			}
			else
			{
				return base.ApplyConfig(option);
			}
			return "";
		}
		/// <summary>
		/// Clears the override flag first, so after a type change the writer uses delimiters taken
		/// from the input again, unless new ones are set.
		/// </summary>
		private void CreateSyntax()
		{
			this.state.DelimitersOverridden = false;
			if (this.documentType == 0)
			{
				EdifactSyntax edifact = new EdifactSyntax();
				edifact.ApplyDefaultSyntax(this.syntaxCharacters);
			}
			else
			{
				if (this.documentType == 1)
				{
					X12Interchange x12 = new X12Interchange();
					x12.ApplyDefaultSyntax(this.syntaxCharacters);
				}
				else
				{
					if (this.documentType == 2)
					{
						TradacomsHandler tradacoms = new TradacomsHandler();
						tradacoms.ApplyDefaultSyntax(this.syntaxCharacters);
					}
				}
			}
		}
		/// <summary>
		/// Reads the first element's text as an integer. The group and transaction end handlers
		/// pass this number to the audit writer.
		/// </summary>
		private int GetFirstElementNumber(EdiSegment segment)
		{
			ElementCursor element = (ElementCursor)segment.GetElementAt(0);
			return EdiUtility.ParseInt(element.GetCharsAsString());
		}
		private void CheckBusy()
		{
			if (this.state.IsBusy)
			{
				throw new ConnectorException2(1100, "Component is busy.");
			}
		}
		/// <summary>
		/// Feeds the text one character at a time, then ends the input so that anything left over
		/// shows up in VerifyComplete.
		/// </summary>
		private void ParseText(string text)
		{
			int index = 0;
			while (index < HashDeriveBytes.GetStringLength<string>(text, '\u0379', '\u036a'))
			{
				this.parser.ProcessCharacter(MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(text, index, '\u01af', 411));
				index++;
			}
			this.parser.EndTransaction();
		}
		/// <summary>
		/// Decodes the stream with the Encoding option's character set, in chunks of up to 10000
		/// characters, and calls WaitRemaining after each chunk.
		/// </summary>
		private void ParseStream(EdiStream stream)
		{
			StreamReader reader = null;
			try
			{
				reader = new System.IO.StreamReader((Stream)stream, MessageDecryptor.GetEncoding<string>(this.encoding.GetValue(), '\u014c', 258));
				char[] buffer = new char[10000];
				int read;
				while ((read = ElementCursor.ReadChars<TextReader>(reader, buffer, 0, buffer.Length, 30, 59)) > 0)
				{
					int index = 0;
					while (index < read)
					{
						this.parser.ProcessCharacter(buffer[index]);
						index++;
					}
					this.WaitRemaining();
				}
				this.parser.EndTransaction();
			}
			catch (System.IO.IOException ex)
			{
				throw new ConnectorException2(ex, 303, ConnectorException2.GetMessage(ex));
			}
		}
		/// <summary>
		/// Same character loop as ParseStream, but reads from a file through FileBackedStream and
		/// always closes the reader, ignoring IOException on close.
		/// </summary>
		private void ParseFile(string path)
		{
			TextReader reader = null;
			try
			{
				try
				{
					reader = NetworkHelper.CreateTextReader(new FileBackedStream(path), this.encoding.GetValue()) as TextReader;
					char[] buffer = new char[10000];
					int read;
					while ((read = ElementCursor.ReadChars<TextReader>(reader, buffer, 0, buffer.Length, 363, 334)) > 0)
					{
						int index = 0;
						while (index < read)
						{
							this.parser.ProcessCharacter(buffer[index]);
							index++;
						}
					}
					this.parser.EndTransaction();
				}
				catch (System.IO.IOException ex)
				{
					throw new ConnectorException2(ex, 303, ContextHelper.JoinStrings<string, string>("Could not parse EDI file: ", ConnectorException2.GetMessage(ex), 'H', '\u0001'));
				}
			}
			finally
			{
				if (reader != null)
				{
					try
					{
						MelmeTro.As2connectorOps.EdiPut.CloseReader<TextReader>(reader, '\u016f', '\u010b');
						reader = null;
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}
		/// <summary>
		/// Raises the first problem it finds. Leftover parser content comes first, then an open
		/// transaction (bit 4), group (bit 2) or interchange (bit 1). For example, with
		/// OpenStructures 3 the functional group error is thrown.
		/// </summary>
		private void VerifyComplete()
		{
			HeaderEntry pending = new HeaderEntry();
			pending.SetValue(EdiElementNode2.NormalizeDirectory<string>(this.parser.GetCurrentValue(), 484, 497));
			if (pending.GetLength() > 0)
			{
				throw new ConnectorException2(1014, "Document contains incomplete segments.");
			}
			if ((this.state.OpenStructures & 4) != 0)
			{
				throw new ConnectorException2(1015, "Document contains an open transaction set.");
			}
			if ((this.state.OpenStructures & 2) != 0)
			{
				throw new ConnectorException2(1015, "Document contains an open functional group.");
			}
			if ((this.state.OpenStructures & 1) != 0)
			{
				throw new ConnectorException2(1015, "Document contains an open interchange.");
			}
		}
		/// <summary>
		/// Chooses the input syntax and writer syntax from documentType and base.count. For
		/// example, type 0 with count 0 selects input 1 and writer 2, and the writer's interchange
		/// handler is set to 1. Type 0 with count 1 swaps them, giving input 2 and writer 1. A
		/// count other than 0 or 1 selects neither.
		/// </summary>
		private void ConfigureWriter()
		{
			// The writer uses the output encoding when one is set, and the input encoding
			// otherwise.
			base.writer.AppendToBuffer(base.outputEncoding.GetLength() > 0 ? this.AttachCurrentThread() : this.IsAcknowledged());
			base.writer.SetActive(this.IsActive());
			EdiInterchangeParser interchange;
			if (this.documentType == 0)
			{
				if (base.count == 0)
				{
					this.SelectEncoding(1);
					base.writer.SelectEncoding(2);
					interchange = (EdiInterchangeParser)(object)base.writer.ThrowPending();
					interchange.SelectHandler(1);
				}
				else
				{
					if (base.count == 1)
					{
						this.SelectEncoding(2);
						base.writer.SelectEncoding(1);
					}
				}
			}
			else
			{
				if (this.documentType == 1)
				{
					if (base.count == 0)
					{
						this.SelectEncoding(0);
						base.writer.SelectEncoding(2);
						interchange = (EdiInterchangeParser)(object)base.writer.ThrowPending();
						interchange.SelectHandler(0);
					}
					else
					{
						if (base.count == 1)
						{
							this.SelectEncoding(2);
							base.writer.SelectEncoding(0);
						}
					}
				}
				else
				{
					if (this.documentType == 2)
					{
						if (base.count == 0)
						{
							this.SelectEncoding(3);
							base.writer.SelectEncoding(2);
							interchange = (EdiInterchangeParser)(object)base.writer.ThrowPending();
							interchange.SelectHandler(3);
						}
						else
						{
							if (base.count == 1)
							{
								this.SelectEncoding(2);
								base.writer.SelectEncoding(3);
							}
						}
					}
				}
			}
			// Custom delimiters reach the writer only when a delimiter option was set after the
			// last CreateSyntax.
			if (this.state.DelimitersOverridden)
			{
				base.writer.SetSyntaxCharacters(this.syntaxCharacters);
			}
			base.writer.SetNewlineStyle(base.dictionaryFile);
		}
		/// <summary>
		/// Clears the parser, the loop path and the open-structure bits for a new Run, but keeps
		/// inputs, output target and options.
		/// </summary>
		private void ResetRun()
		{
			this.parser.ResetState();
			base.loopPath.Clear();
			base.writer.IsAcknowledged();
			this.state.IsBusy = false;
			this.state.OpenStructures = 0;
		}
		/// <summary>
		/// Applies only when base.count is 0. It is a linear ordinal search where the first
		/// matching RenameFrom entry returns the RenameTo entry at the same index; with no match
		/// the name comes back unchanged.
		/// </summary>
		private string ApplyRenamingRule(string name)
		{
			if (base.count == 0)
			{
				int index = 0;
				while (index < this.state.RenameFrom.Count())
				{
					if (this.CompareOrdinal(name, this.state.RenameFrom.Get(index)) == 0)
					{
						return this.state.RenameTo.Get(index);
					}
					index++;
				}
			}
			return name;
		}
		/// <summary>
		/// Builds a slash-separated path from the enclosing loops. For example, loops ["A","B"] and
		/// name "N1" give "A/B/N1", and no loops give just "N1". The caller must pass an empty
		/// HeaderEntry, because the loop branch appends.
		/// </summary>
		private void AppendLoopPath(string name, HeaderEntry path)
		{
			if (base.loopPath.Count() == 0)
			{
				path.SetValue(name);
			}
			else
			{
				int index = 0;
				while (index < base.loopPath.Count())
				{
					path.Append(base.loopPath.Get(index));
					path.Append("/");
					index++;
				}
				path.Append(name);
			}
		}
		/// <summary>
		/// Throws code 1000 for an empty path and 304 for an existing file when overwrite is false.
		/// Any failure to open the file is also reported as 304, naming the path.
		/// </summary>
		private EdiStream CreateOutputStream(string path)
		{
			if (EdiUtility.IsNullOrEmpty(path))
			{
				throw new ConnectorException2(1000, "The file name can not be empty.");
			}
			if (!this.overwrite && EdiUtility.IsWellFormed(path))
			{
				throw new ConnectorException2(304, "File exists and overwrite is set to false.");
			}
			EdiStream stream = null;
			try
			{
				stream = new LocalFileWriter(path);
			}
			catch (Exception)
			{
				throw new ConnectorException2(304, MatchReader.JoinOrReplace<string, string, string>("Failed to create output stream for the file '", path, "'.", 602, 538));
			}
			return stream;
		}
		/// <summary>
		/// While the parser is collecting the interchange segment, the writer flushes
		/// automatically. Unless delimiters were overridden, the input's delimiters are also copied
		/// into the writer's syntax so the output reuses them.
		/// </summary>
		private void BeginInterchange(EdiSegment segment)
		{
			if (this.parser.IsCollectingSegment())
			{
				base.writer.SetAutoFlush(true);
				if (!this.state.DelimitersOverridden)
				{
					SyntaxCharacters syntax = new SyntaxCharacters();
					((EdifactSyntaxBase)(object)base.ThrowPending()).CopySyntaxTo(syntax);
					((EdifactSyntaxBase)(object)base.writer.ThrowPending()).CopySyntaxFrom(syntax);
				}
			}
			base.writer.SetCulture("");
			this.WriteMappedElements(segment);
		}
		private void EndInterchangeSegment(EdiSegment segment)
		{
			// Ends the collecting phase started with the interchange, so the next interchange can
			// copy its own delimiters again.
			if (this.parser.IsCollectingSegment())
			{
				this.parser.SetCollectingSegment(false);
			}
			// A trailer segment is written out only when IncludeFooters is set and base.count is
			// 0. In every case the writer closes the interchange, and the acknowledged flag is
			// reset.
			if (this.state.IncludeFooters && base.count == 0)
			{
				this.WriteMappedSegment(segment, true);
			}
			base.writer.EndInterchange();
			base.writer.SetAcknowledged(false);
		}
		private void BeginFunctionalGroup(EdiSegment segment)
		{
			base.writer.StartFunctionalGroup();
			this.WriteMappedElements(segment);
		}
		private void EndFunctionalGroup(EdiSegment segment)
		{
			if (this.state.IncludeFooters && base.count == 0)
			{
				this.WriteMappedSegment(segment, true);
			}
			base.writer.IsOpen3();
		}
		/// <summary>
		/// The input syntax reads the transaction name from the header segment, and the message
		/// reference is copied to the output syntax before the writer opens the transaction under
		/// that name.
		/// </summary>
		private void BeginTransaction(EdiSegment segment)
		{
			HeaderEntry name = new HeaderEntry();
			EdifactSyntaxBase input = (EdifactSyntaxBase)(object)base.ThrowPending();
			EdifactSyntaxBase output = (EdifactSyntaxBase)(object)base.writer.ThrowPending();
			input.ReadElement(segment, name);
			output.SetMessageReference(input.GetCurrentReference());
			base.writer.StartTransaction(name.GetValue());
			this.WriteMappedElements(segment);
		}
		private void EndTransactionSegment(EdiSegment segment)
		{
			if (this.state.IncludeFooters && base.count == 0)
			{
				this.WriteMappedSegment(segment, true);
			}
			base.writer.EndTransaction();
		}
		private void BeginLoop(string name)
		{
			base.writer.StartLoop(name);
		}
		private void EndLoop()
		{
			base.writer.GetException();
		}
		private void WriteDataSegment(EdiSegment segment)
		{
			this.WriteMappedSegment(segment, false);
		}
		/// <summary>
		/// Renaming a segment to an empty string drops it. When base.count is 0, the path uses the
		/// original identity and, if the name differs, the new and old names are passed too.
		/// Otherwise the path is built from the mapped name alone.
		/// </summary>
		private void WriteMappedSegment(EdiSegment segment, bool footer)
		{
			string mapped = this.ApplyRenamingRule(segment.GetIdentity());
			HeaderEntry path = new HeaderEntry();
			if (mapped != null && this.GetLength(mapped) == 0)
			{
				return;
			}
			if (base.count == 0)
			{
				this.AppendLoopPath(segment.GetIdentity(), path);
				if (this.CompareOrdinal(mapped, segment.GetIdentity()) == 0)
				{
					base.writer.CreateSegment(path.GetValue(), null, null, footer);
				}
				else
				{
					base.writer.CreateSegment(path.GetValue(), mapped, segment.GetIdentity(), footer);
				}
			}
			else
			{
				this.AppendLoopPath(mapped, path);
				base.writer.CreateSegment(path.GetValue(), null, null, footer);
			}
			this.WriteMappedElements(segment);
			base.writer.EndSegment();
		}
		/// <summary>
		/// Each element's text is passed through the renaming rules; an element mapped to an empty
		/// string is skipped, while a null mapping is still written.
		/// </summary>
		private void WriteMappedElements(EdiSegment segment)
		{
			int index = 0;
			while (index < segment.GetElementCount())
			{
				ElementCursor element = (ElementCursor)segment.GetElementAt(index);
				string mapped = this.ApplyRenamingRule(element.GetText());
				if (mapped == null || this.GetLength(mapped) != 0)
				{
					base.writer.WriteSegment(element, mapped);
				}
				index++;
			}
		}
		/// <summary>
		/// Forwards a formatted error to NotifyError unchanged.
		/// </summary>
		public void WriteFormatted(int code, string message, int line, string segment, string element, string component, string value, int severity)
		{
			this.NotifyError(code, message, line, segment, element, component, value, severity);
		}
		/// <summary>
		/// Interchange start sets bit 1. When the input and writer syntaxes differ in version (1
		/// and 2), the identifying value is copied across before the audit report and
		/// BeginInterchange.
		/// </summary>
		public void AddSegment(EdiSegment segment)
		{
			this.state.OpenStructures |= 1;
			EdifactSyntaxBase output = (EdifactSyntaxBase)(object)base.writer.ThrowPending();
			EdifactSyntaxBase input = (EdifactSyntaxBase)(object)base.ThrowPending();
			if (output.GetSyntaxVersion() == 2 && input.GetSyntaxVersion() == 1)
			{
				EdiInterchangeParser interchange = (EdiInterchangeParser)output;
				EdifactSyntax edifact = (EdifactSyntax)input;
				interchange.SetCurrentValue(edifact.GetDnName());
			}
			else
			{
				if (output.GetSyntaxVersion() == 1 && input.GetSyntaxVersion() == 2)
				{
					EdifactSyntax edifact = (EdifactSyntax)output;
					EdiInterchangeParser interchange = (EdiInterchangeParser)input;
					edifact.SetVersion(interchange.GetCurrentValue());
				}
			}
			HeaderEntry header = new HeaderEntry();
			input.WriteDataElement(segment, header);
			this.ReportField(segment.GetContent(), header.GetValue(), this.parser.GetCurrentValue());
			this.BeginInterchange(segment);
		}
		/// <summary>
		/// Interchange end clears bit 1, reports the element text to the audit writer, then closes
		/// the interchange in the writer.
		/// </summary>
		public void RemoveSegment(EdiSegment segment)
		{
			this.state.OpenStructures &= ~1;
			EdifactSyntaxBase input = (EdifactSyntaxBase)(object)base.ThrowPending();
			this.ReportElement(segment.GetContent(), input.GetElementText(segment), this.parser.GetCurrentValue());
			this.EndInterchangeSegment(segment);
		}
		/// <summary>
		/// Functional group start sets bit 2, reports the header value, then opens the group in the
		/// writer.
		/// </summary>
		public void ReplaceSegment(EdiSegment segment)
		{
			this.state.OpenStructures |= 2;
			HeaderEntry header = new HeaderEntry();
			EdifactSyntaxBase input = (EdifactSyntaxBase)(object)base.ThrowPending();
			input.WriteOptionalElement(segment, header);
			this.ReportHeader(segment.GetContent(), header.GetValue(), this.parser.GetCurrentValue());
			this.BeginFunctionalGroup(segment);
		}
		/// <summary>
		/// Functional group end clears bit 2 and reports the first element parsed as a number.
		/// </summary>
		public void MergeSegment(EdiSegment segment)
		{
			this.state.OpenStructures &= ~2;
			EdifactSyntaxBase input = (EdifactSyntaxBase)(object)base.ThrowPending();
			this.ReportGroupEnd(segment.GetContent(), input.GetElementText(segment), this.GetFirstElementNumber(segment), this.parser.GetCurrentValue());
			this.EndFunctionalGroup(segment);
		}
		/// <summary>
		/// Transaction start sets bit 4. Two values read from the segment are reported before
		/// BeginTransaction.
		/// </summary>
		public void SplitSegment(EdiSegment segment)
		{
			this.state.OpenStructures |= 4;
			HeaderEntry first = new HeaderEntry();
			HeaderEntry second = new HeaderEntry();
			EdifactSyntaxBase input = (EdifactSyntaxBase)(object)base.ThrowPending();
			input.WriteRawElement(segment, first);
			input.ReadElement(segment, second);
			this.ReportRecord(segment.GetContent(), first.GetValue(), second.GetValue(), this.parser.GetCurrentValue());
			this.BeginTransaction(segment);
		}
		/// <summary>
		/// Transaction end clears bit 4, reports the first element parsed as a number, then ends
		/// the transaction in the writer.
		/// </summary>
		public void InsertSegment(EdiSegment segment)
		{
			this.state.OpenStructures &= ~4;
			EdifactSyntaxBase input = (EdifactSyntaxBase)(object)base.ThrowPending();
			this.ReportGroupStart(segment.GetContent(), input.GetElementText(segment), this.GetFirstElementNumber(segment), this.parser.GetCurrentValue());
			this.EndTransactionSegment(segment);
		}
		/// <summary>
		/// The loop name is pushed after the writer opens the loop, so paths of segments inside the
		/// loop include it. ClearSegments pops it.
		/// </summary>
		public void NameSegment(string name)
		{
			this.ReportSegmentStart(name);
			this.BeginLoop(name);
			base.loopPath.Add(name);
		}
		/// <summary>
		/// this.ThrowPending is the void audit flush declared in this class, not the base method
		/// that returns the syntax.
		/// </summary>
		public void ClearSegments()
		{
			this.ThrowPending();
			this.EndLoop();
			base.loopPath.RemoveLast();
		}
		/// <summary>
		/// Data segments are reported to the audit writer and then written through the renaming
		/// rules.
		/// </summary>
		public void ApplySegment(EdiSegment segment)
		{
			this.ReportComposite(segment.GetContent(), segment.GetIdentity(), segment.GetSegmentName(), this.parser.GetCurrentValue());
			this.WriteDataSegment(segment);
		}
		/// <summary>
		/// Does nothing; label events produce neither output nor an audit record.
		/// </summary>
		public void LabelSegment(string name)
		{
		}
		public void ResetSegment(EdiSegment segment)
		{
		}
		/// <summary>
		/// When the name does not resolve to an EdiDocumentInfo, the name and type name go to the
		/// audit writer and the lookup is repeated. If it still fails, the parser's output sink
		/// becomes null through the as cast.
		/// </summary>
		public void LinkSegment(EdifactSyntaxBase syntax, string name)
		{
			object node = this.FindSegment(name);
			if (!(node is EdiDocumentInfo))
			{
				this.ReportMessage(name, this.GetTypeName());
				node = this.FindSegment(name);
			}
			this.parser.SetOutputSink(node as EdiDocumentInfo);
		}
		/// <summary>
		/// With an output stream, each block is written and flushed at once, and any failure
		/// becomes code 1000. Without one, the bytes accumulate in outputData for GetTextValue.
		/// </summary>
		public void WriteRawBytes(byte[] data)
		{
			if (this.outputStream != null)
			{
				try
				{
					this.outputStream.Write(data);
					this.outputStream.Flush();
				}
				catch (Exception)
				{
					throw new ConnectorException2(1000, "Failed to write output data to output stream.");
				}
			}
			else
			{
				this.outputData.AppendBytes(data);
			}
		}
		/// <summary>
		/// Like every audit method below, this does nothing when no IAuditWriter was given to the
		/// constructor.
		/// </summary>
		public override void OnError(int code, string message)
		{
			if (this.state.AuditWriter != null)
			{
				this.state.AuditWriter.AuditIndexed(code, message);
			}
		}
		public void ReportMessage(string name, string value)
		{
			if (this.state.AuditWriter != null)
			{
				this.state.AuditWriter.AuditPair(name, value);
			}
		}
		public void NotifyError(int code, string message, int line, string segment, string element, string component, string value, int severity)
		{
			if (this.state.AuditWriter != null)
			{
				this.state.AuditWriter.AuditRecord(code, message, line, segment, element, component, value, severity);
			}
		}
		/// <summary>
		/// Same as NotifyError, but with "000" passed as the element position.
		/// </summary>
		public void WriteDetailed(int code, string message, int line, string segment, string component, string value, int severity)
		{
			if (this.state.AuditWriter != null)
			{
				this.state.AuditWriter.AuditRecord(code, message, line, segment, "000", component, value, severity);
			}
		}
		public void ReportField(string name, string value, string data)
		{
			if (this.state.AuditWriter != null)
			{
				this.state.AuditWriter.AuditTriple(name, value, data);
			}
		}
		public void ReportHeader(string name, string value, string data)
		{
			if (this.state.AuditWriter != null)
			{
				this.state.AuditWriter.AuditNote(name, value, data);
			}
		}
		public void ReportRecord(string name, string first, string second, string data)
		{
			if (this.state.AuditWriter != null)
			{
				this.state.AuditWriter.AuditQuad(name, first, second, data);
			}
		}
		public void ReportSegmentStart(string name)
		{
			if (this.state.AuditWriter != null)
			{
				this.state.AuditWriter.AuditMessage(name);
			}
		}
		/// <summary>
		/// Flushes the audit writer; it shares its name with the base method that returns the
		/// selected syntax.
		/// </summary>
		public void ThrowPending()
		{
			if (this.state.AuditWriter != null)
			{
				this.state.AuditWriter.AuditFlush();
			}
		}
		public void ReportGroupStart(string name, string value, int number, string data)
		{
			if (this.state.AuditWriter != null)
			{
				this.state.AuditWriter.AuditEvent(name, value, number, data);
			}
		}
		public void ReportGroupEnd(string name, string value, int number, string data)
		{
			if (this.state.AuditWriter != null)
			{
				this.state.AuditWriter.AuditAlert(name, value, number, data);
			}
		}
		public void ReportElement(string name, string value, string data)
		{
			if (this.state.AuditWriter != null)
			{
				this.state.AuditWriter.AuditWarning(name, value, data);
			}
		}
		public void ReportComposite(string name, string identity, string segmentName, string data)
		{
			if (this.state.AuditWriter != null)
			{
				this.state.AuditWriter.AuditTrace(name, identity, segmentName, data);
			}
		}
		/// <summary>
		/// Holds a BuilderRemover reference in its internal field.
		/// </summary>
		internal sealed class ComponentHolder
		{
			internal BuilderRemover component;
			internal ComponentHolder()
			{
			}
		}
	}
}
