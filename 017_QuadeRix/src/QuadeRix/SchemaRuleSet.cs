/*
 * Loads EDI schema definitions from files or streams in several formats and stores each one beside
 * a lookup key, so that FindResult can pick the definition for a parser and a name. Every loader
 * passes its result through AddDefinition, which appends the key to lines and the definition to
 * definitions together, keeping the two lists index-aligned. CopyFrom rebuilds both lists in order
 * to keep that pairing. Buffer settings shape loading: the loop label and prefix go to the XSD
 * builder, the footer goes to the JSON parser, and suffix and separator supply a fallback key.
 */
using System.IO;
using System.Collections;
namespace QuadeRix {
	internal sealed class SchemaRuleSet : EdiNodeBase {
		/// <summary>
		/// Lookup keys, one for each entry of definitions at the same index. FindResult matches
		/// against these.
		/// </summary>
		private StringList lines;

		private ElementList definitions;

		/// <summary>
		/// Passed to the XSD builder as its raw value.
		/// </summary>
		private TextBuffer2 prefix;

		/// <summary>
		/// Used together with separator, and only by AddDefinition, to build a key for definitions
		/// whose own key is empty or fails the dn("-") test.
		/// </summary>
		private TextBuffer2 suffix;

		private TextBuffer2 separator;

		/// <summary>
		/// Passed to the JSON parser on both the automatic and the explicit JSON paths.
		/// </summary>
		private TextBuffer2 footer;

		/// <summary>
		/// Its d buffer holds the loop label handed to the XSD builder. It starts as "Loop", and
		/// Reset restores that value.
		/// </summary>
		private BusMessageBase.ConnectionHolder root;

		public SchemaRuleSet() {
			this.root = new BusMessageBase.ConnectionHolder();
			this.lines = new StringList();
			this.definitions = new ElementList();
			this.root.d = new TextBuffer2();
			this.prefix = new TextBuffer2();
			this.suffix = new TextBuffer2();
			this.separator = new TextBuffer2();
			this.footer = new TextBuffer2();
			this.root.d.Set("Loop");

			return;
		}

		/// <summary>
		/// Empties definitions through ListClearer, resets prefix and restores the loop label.
		/// Suffix, separator and footer are left as they are.
		/// </summary>
		public void Reset() {
			this.lines.w();
			ListClearer.ClearList<ArrayList>(this.definitions, 'Ώ', 'Ϝ');
			this.prefix.Reset();
			this.root.d.Set("Loop");

			return;
		}

		/// <summary>
		/// Returns the current loop label text, which is "Loop" unless AppendText has set another
		/// value.
		/// </summary>
		public string GetOsMajorVersion() {
			return this.root.d.GetText() as string;
		}

		/// <summary>
		/// These Append setters call Set on their buffer rather than Append, the same call the
		/// constructor uses to give the loop label its first value.
		/// </summary>
		public void AppendText(string text) {
			this.root.d.Set(text);

			return;
		}

		public void AppendPrefix(string text) {
			this.prefix.Set(text);

			return;
		}

		public void AppendSuffix(string text) {
			this.suffix.Set(text);

			return;
		}

		public void AppendSeparator(string text) {
			this.separator.Set(text);

			return;
		}

		public void AppendFooter(string text) {
			this.footer.Set(text);

			return;
		}

		public ElementList GetResults() {
			return this.definitions;
		}

		/// <summary>
		/// Format 0 chooses a loader from the file itself. The two-byte header test runs first and
		/// opens the file. Then the extensions .xsd, .py, .config and .json are tried in that
		/// order, and anything else is read as EDI. Formats 1 to 6 name the loader directly: 1
		/// default, 2 XSD, 3 EDI, 4 BOTS, 5 Altova, 6 JSON. Any other value throws
		/// ConnectionException 1044.
		/// </summary>
		public void Load(string path, int format, bool flag) {

			try
			{
				if(format == 0) {
					if(this.IsStreamFile(path)) {
						this.LoadDefault(path);
					} else if(this.IsXsdFile(path)) {
						this.LoadXml(path);
					} else if(this.IsPyFile(path)) {
						this.LoadBots(path);
					} else if(this.IsConfigFile(path)) {
						this.LoadAltova(path);
					} else if(this.IsJsonFile(path)) {
						this.LoadJson(path, this.footer.GetText(), flag);
					} else {
						this.LoadEdi(path);
					}
				} else if(format == 1) {
					this.LoadDefault(path);
				} else if(format == 2) {
					this.LoadXml(path);
				} else if(format == 3) {
					this.LoadEdi(path);
				} else if(format == 4) {
					this.LoadBots(path);
				} else if(format == 5) {
					this.LoadAltova(path);
				} else if(format == 6) {
					this.LoadJson(path, this.footer.GetText(), flag);
				} else {
					throw new ConnectionException(1044, "Invalid schema format.");
				}
			}
			catch(IOException ex)
			{
				// An IOException from any loader or from the header test reaches the caller as a
				// ConnectionException built from it.
				throw new ConnectionException(ex);
			}

			return;
		}

		/// <summary>
		/// The key is the parser buffer text, passed through H(0, 5) when it is longer than five
		/// characters, followed by '-' and the name. The first stored line that dn accepts wins, so
		/// if keys are duplicated the earliest definition is returned.
		/// </summary>
		public EdiWriter2 FindResult(EdiParserBase parser, string name) {
			TextBuffer2 key = new TextBuffer2();
			key.Set(parser.GetBufferText());

			if(key.GetLength() > 5) {
				key.H(0, 5);
			}

			key.Append('-');
			key.Append(name);

			for(int i = 0; i < this.lines.S(); i++) {
				if(key.dn(this.lines.G(i))) {
					return (EdiWriter2)this.definitions.GetItem(i);
				}
			}

			// Fallback for CONTRL when the parser type id is 1 or 2: the first stored line that
			// passes dy("CONTRL") is used. If nothing matches, the method returns null.
			if((parser.GetTypeId() == 1 || parser.GetTypeId() == 2) && EdiHelpers.AreEqual(name, "CONTRL")) {
				for(int i = 0; i < this.lines.S(); i++) {
					key.Set(this.lines.G(i));

					if(key.dy("CONTRL")) {
						return (EdiWriter2)this.definitions.GetItem(i);
					}
				}
			}

			return null;
		}

		public void LoadDefault(string path) {
			SchemaReader reader = new SchemaReader();
			this.AddDefinition(reader.ReadFromString(path));
			return;
		}

		public void LoadXml(string path) {
			XsdClassBuilder builder = new XsdClassBuilder();
			builder.SetLoopValue(this.root.d.GetText());
			builder.SetRawValue(this.prefix.GetText());
			this.AddDefinition(builder.BuildComplexTypeByName(path));
			return;
		}

		public void LoadBots(string path) {
			BotsParser parser = new BotsParser();
			this.AddDefinition(parser.A(path));
			return;
		}

		public void LoadAltova(string path) {
			EdiBuilder builder = new EdiBuilder();
			this.AddDefinition(builder.BuildInterchange(path));
			return;
		}

		/// <summary>
		/// One EDI source can yield several definitions, and each is registered separately in the
		/// order returned.
		/// </summary>
		public void LoadEdi(string path) {
			EdiParser parser = new EdiParser();
			EdiWriter2[] parsed = (EdiWriter2[])parser.q(path);

			for(int i = 0; i < parsed.Length; i++) {
				this.AddDefinition(parsed[i]);
			}

			return;
		}

		public void LoadJson(string path, string footerText, bool flag) {
			JsonParser parser = new JsonParser();
			this.AddDefinition(parser.k(path, footerText, flag));
			return;
		}

		/// <summary>
		/// Only formats 1, 2 and 3 can read from a stream. Automatic detection needs a file path,
		/// and BOTS, Altova and JSON are file-only, so those values and unknown ones throw
		/// ConnectionException 1044. Unlike Load, this method does no IOException wrapping.
		/// </summary>
		public void LoadStream(StreamWrapper stream, int format) {
			if(format == 0) {
				throw new ConnectionException(1044, "Schema format (automatic) cannot be used with input stream.");
			} else if(format == 1) {
				this.LoadDefaultStream(stream);
			} else if(format == 2) {
				this.LoadXmlStream(stream);
			} else if(format == 3) {
				this.LoadEdiStream(stream);
			} else if(format == 4) {
				throw new ConnectionException(1044, "Schema format (BOTS) cannot be used with input stream.");
			} else if(format == 6) {
				throw new ConnectionException(1044, "Schema format (JSON) cannot be used with input stream.");
			} else if(format == 5) {
				throw new ConnectionException(1044, "Schema format (Altova) cannot be used with input stream.");
			} else {
				throw new ConnectionException(1044, "Invalid schema format.");
			}
		}

		public void LoadDefaultStream(StreamWrapper stream) {
			SchemaReader reader = new SchemaReader();
			this.AddDefinition(reader.ReadFromSource(stream));
			return;
		}

		public void LoadXmlStream(StreamWrapper stream) {
			XsdClassBuilder builder = new XsdClassBuilder();
			builder.SetLoopValue(this.root.d.GetText());
			builder.SetRawValue(this.prefix.GetText());
			this.AddDefinition(builder.BuildComplexTypeFromNode(stream));
			return;
		}

		public void LoadEdiStream(StreamWrapper stream) {
			EdiParser parser = new EdiParser();
			EdiWriter2[] parsed = (EdiWriter2[])parser.U(stream);

			for(int i = 0; i < parsed.Length; i++) {
				this.AddDefinition(parsed[i]);
			}

			return;
		}

		/// <summary>
		/// Copies the base state and each buffer, then rebuilds lines and definitions from the
		/// other set in the same order, so the key at index i still pairs with definition i.
		/// </summary>
		public void CopyFrom(SchemaRuleSet other) {
			base.CopyFrom(other);
			this.root.d.bo(other.root.d);
			this.prefix.bo(other.prefix);
			this.suffix.bo(other.suffix);
			this.separator.bo(other.separator);
			this.footer.bo(other.footer);
			this.lines.w();

			for(int i = 0; i < other.lines.S(); i++) {
				this.lines.q(other.lines.G(i));
			}

			ListClearer.ClearList<ArrayList>(this.definitions, 'ɱ', 'Ȣ');

			for(int i = 0; i < other.definitions.GetCount(); i++) {
				SessionHandler.CollectState<ArrayList, object>(this.definitions, other.definitions.GetItem(i), 711, 674);
			}

			return;
		}

		/// <summary>
		/// The key comes from definition.q. If it is empty or dn("-") holds, and both suffix and
		/// separator are set, the key is rebuilt as suffix (passed through H(0, 5) when over five
		/// characters), then '-', then separator. The key and the definition are then appended
		/// together, keeping lines and definitions aligned for FindResult.
		/// </summary>
		private void AddDefinition(EdiWriter2 definition) {
			TextBuffer2 key = new TextBuffer2();
			definition.q(key);

			if((key.GetLength() <= 0 || key.dn("-")) && this.suffix.GetLength() > 0 && this.separator.GetLength() > 0) {
				key.Reset();
				key.Set(this.suffix.GetText());

				if(key.GetLength() > 5) {
					key.H(0, 5);
				}

				key.Append('-');
				key.Append(this.separator.GetText());
			}

			this.lines.q(key.GetText());
			SessionHandler.CollectState<ArrayList, object>(this.definitions, definition, 426, 463);
			return;
		}

		private bool IsXsdFile(string path) {
			TextBuffer2 text = new TextBuffer2();
			text.Set(path);
			text.z();
			return text.dy(".xsd");
		}

		private bool IsPyFile(string path) {
			TextBuffer2 text = new TextBuffer2();
			text.Set(path);
			text.z();
			return text.dy(".py");
		}

		private bool IsConfigFile(string path) {
			TextBuffer2 text = new TextBuffer2();
			text.Set(path);
			text.z();
			return text.dy(".config");
		}

		private bool IsJsonFile(string path) {
			TextBuffer2 text = new TextBuffer2();
			text.Set(path);
			text.z();
			return text.dy(".json");
		}

		/// <summary>
		/// Compares the first two bytes of the file with fixed marker values. The finally block
		/// flushes and closes the stream whenever it was opened, even if the read threw.
		/// </summary>
		private bool IsStreamFile(string path) {
			StreamWrapper stream = null;

			try
			{
				stream = new FileReadStream(path);
				byte[] header = new byte[2];
				stream.ReadBlock(header, 0, header.Length);
				return header[0] == 7 && header[1] == 2;
			}
			finally
			{
				if(stream != null) {
					stream.Flush();
					stream.Close();
				}
			}
		}

		internal sealed class ParseState {
			internal char delimiter;
			internal bool isRequired;
			internal UntypedList firstItem;
			internal int count;
			internal UntypedList lastItem;
		}
	}
}
