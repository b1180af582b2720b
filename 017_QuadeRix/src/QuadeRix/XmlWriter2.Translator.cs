using System;
using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// Translates EDI to XML and XML to EDI. The document type picks the EDI standard (0 EDIFACT,
	/// 1 X12, 2 TRADACOMS) and the direction picks the way (0 EDI to XML, 1 XML to EDI). The input
	/// is read by an EdiDocumentParser in the input syntax, and each interchange, group,
	/// transaction, loop and segment it reports is written again by an EdiWriter in the output
	/// syntax. Input comes from the input stream, else the input file, else the input data; output
	/// goes to the output stream, else the output file, else the output data. Parse events go to
	/// the listener when it is an IEventDispatchSink.
	/// </summary>
	internal partial class XmlWriter2 : SchemaDefinition, IPacketVisitor, IDetailSink, IAckWriter
	{
		private TextBuffer2 inputData = new TextBuffer2();
		private TextBuffer2 inputFile = new TextBuffer2();
		private TextBuffer2 outputFile = new TextBuffer2();
		private TextBuffer2 encoding = new TextBuffer2();
		private MemoryStream outputData = new MemoryStream();
		private StreamWrapper inputStream;
		private StreamWrapper outputStream;
		private StringList renameFrom = new StringList();
		private StringList renameTo = new StringList();
		private StringList loops = new StringList();
		private int documentType;
		private int direction;
		private int suffix;
		private int openStructures;
		private bool overwrite;
		private bool busy;
		private bool includeFooters;
		private EdiDocumentParser parser;
		private EdiWriter writer;
		private IEventDispatchSink events;

		public XmlWriter2(object listener, object context) : base(context)
		{
			if (listener is IEventDispatchSink)
			{
				this.events = (IEventDispatchSink)listener;
			}
			this.parser = new EdiDocumentParser(this);
			this.parser.SetErrorHandler(this);
			this.writer = new EdiWriter(this, new object());
			this.encoding.SetText("ASCII");
			this.suffix = 3;
		}

		public string GetInputData() { return this.inputData.GetText(); }
		public void SetInputData(string value) { this.inputData.SetText(value); }
		public string GetInputFile() { return this.inputFile.GetText(); }
		public void SetInputFile(string value) { this.inputFile.SetText(value); }
		public string GetOutputFile() { return this.outputFile.GetText(); }
		public void SetOutputFile(string value) { this.outputFile.SetText(value); }
		public bool GetOverwrite() { return this.overwrite; }
		public void SetOverwrite(bool value) { this.overwrite = value; }
		public string GetEncoding() { return this.encoding.GetText(); }
		public void SetEncoding(string value) { this.encoding.SetText(value); }
		public int GetOutputFormat() { return this.documentType; }
		public void SetOutputFormat(int value) { this.documentType = value; }
		public int GetIndent() { return this.direction; }
		public void SetIndent(int value) { this.direction = value; }
		/// <summary>0 no suffix, 1 CR, 2 LF, 3 CRLF after each segment written.</summary>
		public int GetSuffix() { return this.suffix; }
		public void SetSuffix(int value) { this.suffix = value; }
		public void SetInputStream(StreamWrapper stream) { this.inputStream = stream; }
		public void SetOutputStream(StreamWrapper stream) { this.outputStream = stream; }
		public bool GetIncludeFooters() { return this.includeFooters; }
		public void SetIncludeFooters(bool value) { this.includeFooters = value; }

		/// <summary>The output data as text, decoded with the input encoding.</summary>
		public string GetOutput()
		{
			return System.Text.Encoding.GetEncoding(this.encoding.GetText()).GetString(this.outputData.ToArray());
		}

		public void SetOutputData(string value)
		{
			this.outputData.SetLength(0);
			if (!string.IsNullOrEmpty(value))
			{
				byte[] data = System.Text.Encoding.GetEncoding(this.encoding.GetText()).GetBytes(value);
				this.outputData.Write(data, 0, data.Length);
			}
		}

		/// <summary>The loaded schemas also serve the writer, which looks up the output transactions in them.</summary>
		public void SetSchemas(SchemaRuleSet schemas)
		{
			base.SetOptions(schemas);
			this.writer.SetOptions(schemas);
		}

		public override void SaveSchema(string file)
		{
			base.SaveSchema(file);
			this.writer.SetOptions(base.GetAttachments());
		}

		public override void SaveDocument(StreamWrapper stream)
		{
			base.SaveDocument(stream);
			this.writer.SetOptions(base.GetAttachments());
		}

		public override void SetMode(int mode)
		{
			base.SetMode(mode);
			this.parser.SetState(GetHandler());
		}

		/// <summary>Settings the translator does not know are the writer's (delimiters, DontUseUNA, ReleaseChar ...).</summary>
		protected internal override string ApplyConfigProperty(OptionSet option)
		{
			try
			{
				return base.ApplyConfigProperty(option);
			}
			catch (ConnectionException)
			{
				return this.writer.ApplyConfigProperty(option);
			}
		}

		/// <summary>
		/// A rule "from=to" renames a segment or element named from to to when EDI is translated
		/// to XML; a rule with an empty to drops it.
		/// </summary>
		public void AddRenamingRule(string rule)
		{
			int index = rule.IndexOf('=');
			if (index <= 0)
			{
				throw new ConnectionException(1000, "Invalid renaming rule: " + rule);
			}
			this.renameFrom.q(rule.Substring(0, index).Trim());
			this.renameTo.q(rule.Substring(index + 1).Trim());
		}

		public void LoadRenamingRules(string file)
		{
			foreach (string line in File.ReadAllLines(file))
			{
				if (line.Trim().Length > 0)
				{
					AddRenamingRule(line);
				}
			}
		}

		public void SaveRenamingRules(string file)
		{
			string[] lines = new string[this.renameFrom.S()];
			for (int i = 0; i < lines.Length; i++)
			{
				lines[i] = this.renameFrom.G(i) + "=" + this.renameTo.G(i);
			}
			File.WriteAllLines(file, lines);
		}

		/// <summary>Clears the inputs, outputs and run state; loaded schemas and rules stay.</summary>
		public void Reset()
		{
			this.inputData.Clear();
			this.inputFile.Clear();
			this.outputFile.Clear();
			this.outputData.SetLength(0);
			this.inputStream = null;
			this.outputStream = null;
			this.overwrite = false;
			this.direction = 0;
			this.suffix = 3;
			this.busy = false;
			this.openStructures = 0;
			this.loops.w();
			this.parser.ResetState();
			this.writer.GetCurrentValue();
		}

		public void Run()
		{
			if (this.busy)
			{
				throw new ConnectionException(1100, "Component is busy.");
			}
			this.parser.ResetState();
			this.writer.GetCurrentValue();
			this.openStructures = 0;
			this.loops.w();
			this.outputData.SetLength(0);
			ConfigureWriter();
			this.busy = true;
			try
			{
				TextReader reader = null;
				if (this.inputStream != null)
				{
					reader = new StreamReader((Stream)this.inputStream, System.Text.Encoding.GetEncoding(this.encoding.GetText()));
				}
				else if (this.inputFile.GetText().Length > 0)
				{
					reader = new StreamReader((Stream)new FileReadStream(this.inputFile.GetText()), System.Text.Encoding.GetEncoding(this.encoding.GetText()));
				}
				if (reader == null)
				{
					this.parser.FeedString(this.inputData.GetText());
				}
				else
				{
					char[] buffer = new char[10000];
					int read;
					while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
					{
						for (int i = 0; i < read; i++)
						{
							this.parser.FeedChar(buffer[i]);
						}
					}
					if (this.inputStream == null)
					{
						reader.Close();
					}
				}
				this.parser.Finish();
				VerifyComplete();
			}
			catch (IOException ex)
			{
				throw new ConnectionException(ex, SessionBase.CodeRecordError, ConnectionException.GetExceptionText(ex));
			}
			finally
			{
				this.busy = false;
			}
		}

		/// <summary>
		/// The EDI side takes the standard's syntax (X12 mode 0, EDIFACT 1, TRADACOMS 3) and the
		/// XML side mode 2; the XML writer is told which standard its document carries.
		/// </summary>
		private void ConfigureWriter()
		{
			int ediMode = this.documentType == 0 ? 1 : this.documentType == 1 ? 0 : 3;
			if (this.direction == 0)
			{
				SetMode(ediMode);
				this.writer.SetMode(2);
				((EdiXmlConverter)this.writer.GetHandler()).SelectHandler(ediMode);
			}
			else
			{
				SetMode(2);
				this.writer.SetMode(ediMode);
			}
			this.writer.StringToString(this.encoding.GetText());
			this.writer.SetSegmentSuffix(this.suffix);
			if (this.outputStream != null)
			{
				this.writer.SetOutput(this.outputStream);
			}
			else if (this.outputFile.GetText().Length > 0)
			{
				this.writer.SetFileName(this.outputFile.GetText());
				this.writer.SetFileWriteMode(this.overwrite ? 1 : 0);
			}
		}

		private void VerifyComplete()
		{
			if ((this.openStructures & 4) != 0)
			{
				throw new ConnectionException(1015, "Document contains an open transaction set.");
			}
			if ((this.openStructures & 2) != 0)
			{
				throw new ConnectionException(1015, "Document contains an open functional group.");
			}
			if ((this.openStructures & 1) != 0)
			{
				throw new ConnectionException(1015, "Document contains an open interchange.");
			}
		}

		private string Rename(string name)
		{
			if (this.direction == 0)
			{
				for (int i = 0; i < this.renameFrom.S(); i++)
				{
					if (string.CompareOrdinal(name, this.renameFrom.G(i)) == 0)
					{
						return this.renameTo.G(i);
					}
				}
			}
			return name;
		}

		private void WriteElements(Segment segment)
		{
			try
			{
				for (int i = 0; i < segment.GetFieldCount(); i++)
				{
					RecordCursor field = (RecordCursor)segment.GetField(i);
					string name = Rename((string)field.GetBuffer());
					if (name == null || name.Length != 0)
					{
						this.writer.WriteField(field, name);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The segment is written under its loop path ("A/B/N"); a renamed segment keeps its
		/// original name beside the new one, and one renamed to an empty name is dropped.
		/// </summary>
		private void WriteSegment(Segment segment, bool footer)
		{
			string name = segment.GetTextBuffer();
			string mapped = Rename(name);
			if (mapped != null && mapped.Length == 0)
			{
				return;
			}
			string path = "";
			for (int i = 0; i < this.loops.S(); i++)
			{
				path += this.loops.G(i) + "/";
			}
			if (this.direction == 0 && string.CompareOrdinal(mapped, name) != 0)
			{
				this.writer.StartSegment(path + name, mapped, name, footer);
			}
			else
			{
				this.writer.StartSegment(path + mapped, null, null, footer);
			}
			WriteElements(segment);
			this.writer.FlushSegment();
		}

		private void WriteFooter(Segment segment)
		{
			if (this.includeFooters && this.direction == 0)
			{
				WriteSegment(segment, true);
			}
		}

		private int GetControlCount(Segment segment)
		{
			return EdiHelpers.ToInt(((RecordCursor)segment.GetField(0)).GetCurrentAsString());
		}

		// Interchange start.
		public void NotifySegmentStart(Segment segment)
		{
			this.openStructures |= 1;
			TextBuffer2 header = new TextBuffer2();
			try
			{
				GetHandler().ProcessElement(segment, header);
			}
			catch (Exception)
			{
			}
			if (this.events != null)
			{
				this.events.OnSegmentStart(segment.GetTextBuffer(), header.GetText(), this.parser.GetSegmentText());
			}
			EdiDelimiters delimiters = new EdiDelimiters();
			AddSegment(delimiters);
			this.writer.InsertSegment(delimiters);
			this.writer.GetConfigValue("");
			WriteElements(segment);
		}

		// Interchange end.
		public void NotifyGroupStart(Segment segment)
		{
			this.openStructures &= ~1;
			if (this.events != null)
			{
				this.events.OnInterchangeEnd(segment.GetTextBuffer(), GetHandler().GetNodeText(segment), this.parser.GetSegmentText());
			}
			WriteFooter(segment);
			this.writer.EndInterchange();
		}

		// Functional group start.
		public void NotifyTransactionStart(Segment segment)
		{
			this.openStructures |= 2;
			TextBuffer2 header = new TextBuffer2();
			GetHandler().ProcessComponent(segment, header);
			if (this.events != null)
			{
				this.events.OnTransactionEnd(segment.GetTextBuffer(), header.GetText(), this.parser.GetSegmentText());
			}
			this.writer.StartGroup();
			WriteElements(segment);
		}

		// Functional group end.
		public void NotifyDetailStart(Segment segment)
		{
			this.openStructures &= ~2;
			if (this.events != null)
			{
				this.events.OnInterchangeStart(segment.GetTextBuffer(), GetHandler().GetNodeText(segment), GetControlCount(segment), this.parser.GetSegmentText());
			}
			WriteFooter(segment);
			this.writer.EndGroup();
		}

		// Transaction set start: the writer opens the same transaction set.
		public void NotifyElementStart(Segment segment)
		{
			this.openStructures |= 4;
			TextBuffer2 controlNumber = new TextBuffer2();
			TextBuffer2 code = new TextBuffer2();
			GetHandler().ProcessSubComponent(segment, controlNumber);
			GetHandler().ProcessHeader(segment, code);
			if (this.events != null)
			{
				this.events.OnSegmentEnd(segment.GetTextBuffer(), controlNumber.GetText(), code.GetText(), this.parser.GetSegmentText());
			}
			this.writer.StartTransaction(code.GetText());
			WriteElements(segment);
		}

		// Transaction set end.
		public void NotifyElementEnd(Segment segment)
		{
			this.openStructures &= ~4;
			if (this.events != null)
			{
				this.events.OnGroupStart(segment.GetTextBuffer(), GetHandler().GetNodeText(segment), GetControlCount(segment), this.parser.GetSegmentText());
			}
			WriteFooter(segment);
			this.writer.EndTransaction();
		}

		// Loop start.
		public void NotifyTransactionId(string name)
		{
			if (this.events != null)
			{
				this.events.OnLoopStart(name);
			}
			this.writer.StartLoop(name);
			this.loops.q(name);
		}

		// Loop end.
		public void NotifyEndOfDocument()
		{
			if (this.events != null)
			{
				this.events.OnBatchComplete();
			}
			this.writer.EndLoop();
			this.loops.L();
		}

		// A data segment.
		public void ReadSegment(Segment segment)
		{
			if (this.events != null)
			{
				this.events.OnGroupEnd(segment.GetTextBuffer(), segment.GetDisplayText(), segment.GetSegmentName(), this.parser.GetSegmentText());
			}
			WriteSegment(segment, false);
		}

		public void LookupSegment(string name)
		{
		}

		public void ProcessPending(Segment segment)
		{
		}

		/// <summary>Selects the schema of a transaction set, asking the listener to load it when missing.</summary>
		public void NotifySchemaValue(EdiParserBase handler, string name)
		{
			EdiWriter2 schema = FindLoop(name);
			if (schema == null)
			{
				if (this.events != null)
				{
					this.events.OnTransactionStart(name, base.GetCurrentValue());
				}
				schema = FindLoop(name);
			}
			this.parser.SetCurrentSchema(schema);
		}

		public void ReportError(int code, string message, int segmentNumber, string segmentTag, string technicalError, string segmentError, string elementError, int elementPosition)
		{
			if (this.events != null)
			{
				this.events.OnElementRead(code, message, segmentNumber, segmentTag, technicalError, segmentError, elementError, elementPosition);
			}
		}

		public override void OnResult(int code, string message)
		{
			if (this.events != null)
			{
				this.events.OnSegmentError(code, message);
			}
		}

		// The writer's messages, warnings and output.
		public void OnMessage(int code, string text)
		{
			OnResult(code, text);
		}

		public void OnFileInfo(int code, string message, int segmentNumber, string segmentTag, string segmentError, string elementError, int elementPosition)
		{
			ReportError(code, message, segmentNumber, segmentTag, "", segmentError, elementError, elementPosition);
		}

		public void OnDataReceived(byte[] data)
		{
			if (this.outputStream == null && this.outputFile.GetText().Length == 0)
			{
				this.outputData.Write(data, 0, data.Length);
			}
		}
	}
}
