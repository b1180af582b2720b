/*
 * Keeps the EDI schema and syntax settings for a session: the active syntax object in state.l, its
 * encoding number in state.N, and text settings that are passed to the schema store in schemas.
 * SelectEncoding replaces the syntax object, and SetFlag pushes the strict or validating flag into
 * it. ApplyConfig reads or writes these settings by option name and passes unknown names to the
 * base class. WriteHeader and WriteFooter copy the stored settings into schemas before each call
 * that takes a name or a stream. PrintSchemas renders the loaded schemas as an indented text tree.
 */
using nsoftware.Sys.Internal.Public;
using MelmeTro.As2connectorOps;
namespace AS2Connector34y
{
	internal class EdiSchemaSettings : ExpectSession
	{
		private int bufferSize;

		private HeaderEntry loopIdentifier;

		private HeaderEntry schemaType;

		private bool useXmlComments;

		private bool jsonUseId;

		private NI schemas;

		private SB.CursorState state;

		internal HeaderEntry segments;

		internal NodeBase rootNode;

		internal int count;

		internal HeaderEntry elementName;

		internal HeaderEntry elementValue;

		internal HeaderEntry segmentText;

		internal HeaderEntry outputText;

		internal bool flagged;

		internal int dictionaryFile;

		internal EdiParser parser;

		internal EdiWriter writer;

		internal ContentSource source;

		internal EdiStream mode;

		internal EdiStream outputStream;

		internal HeaderEntry pendingText;

		internal int segmentCount;

		internal int elementIndex;

		internal int componentIndex;

		internal bool hasPending;

		internal EdiSegment currentSegment;

		internal EdiStream inputStream;

		internal bool reading;

		internal bool writing;

		public EdiSchemaSettings(object owner)
			: base(owner)
		{
			loopIdentifier = new HeaderEntry();
			state.V = new HeaderEntry();
			state.W = new HeaderEntry();
			schemaType = new HeaderEntry();
			state.f = new HeaderEntry();
			schemas = new NI();
			state.l = new X12Interchange();
			// Reset builds another X12Interchange, so a new instance begins with encoding 0, the
			// loop identifier "Loop", state.C true and jsonUseId true.
			Reset();
		}

		private void Reset()
		{
			state.l = new X12Interchange();
			state.N = 0;
			bufferSize = 0;
			loopIdentifier.L("Loop");
			state.V.A();
			state.W.A();
			schemaType.A();
			state.f.A();
			state.C = true;
			useXmlComments = false;
			jsonUseId = true;
		}

		public string GetTypeName()
		{
			return state.l.GetCurrentReference() as string;
		}

		public int AttachCurrentThread()
		{
			return state.N;
		}

		/// <summary>
		/// The codes map to syntax objects as follows: 0 to X12Interchange, 1 to EdifactSyntax, 2
		/// to EdiInterchangeParser and 3 to TradacomsHandler. Any other code updates state.N but
		/// keeps the previous syntax object. Codes 0 and 2 take state.C at construction, so a flag
		/// set earlier carries over to them.
		/// </summary>
		public virtual void SelectEncoding(int encoding)
		{
			state.N = encoding;
			switch (state.N)
			{
			case 0:
				state.l = new X12Interchange(state.C);
				break;
			case 1:
				state.l = new EdifactSyntax();
				break;
			case 2:
				state.l = new EdiInterchangeParser(state.C);
				break;
			case 3:
				state.l = (EdifactSyntaxBase)(object)new TradacomsHandler();
				break;
			}
		}

		public void SetBufferSize(int size)
		{
			bufferSize = size;
		}

		public bool GetException()
		{
			return state.C;
		}

		/// <summary>
		/// The flag reaches the live syntax object only under encodings 0 and 2; under the other
		/// encodings it is only stored until the next SelectEncoding.
		/// </summary>
		public void SetFlag(bool value)
		{
			state.C = value;
			if (state.N == 0)
			{
				((X12Interchange)state.l).SetStrictMode(value);
			}
			if (state.N == 2)
			{
				((EdiInterchangeParser)state.l).SetValidating(value);
			}
		}

		public bool IsAcknowledged()
		{
			return useXmlComments;
		}

		public void SetAcknowledged(bool value)
		{
			useXmlComments = value;
		}

		public bool IsActive()
		{
			return jsonUseId;
		}

		public void SetAbsoluteTimeout(bool value)
		{
			jsonUseId = value;
		}

		public NI IsCustomEventQueue()
		{
			return schemas;
		}

		public void SetOutput(NI output)
		{
			schemas.f(output);
		}

		protected internal void WriteSegment(SyntaxCharacters syntax)
		{
			state.l.CopySyntaxTo(syntax);
		}

		protected internal void WriteLoop(SyntaxCharacters syntax)
		{
			state.l.CopySyntaxFrom(syntax);
		}

		protected internal EdifactSyntaxBase ThrowPending()
		{
			return state.l;
		}

		public virtual void WriteHeader(string name)
		{
			// All five stored settings are sent to schemas before the named call, so changes made
			// through ApplyConfig take effect only on the next WriteHeader.
			schemas.e(loopIdentifier.b());
			schemas.F(state.V.b());
			schemas.H(state.W.b());
			schemas.n(schemaType.b());
			schemas.L(state.f.b());
			schemas.H(name, bufferSize, IsActive());
		}

		/// <summary>
		/// Only the loop identifier and root element are pushed here; the version, type and
		/// dictionary file are not sent.
		/// </summary>
		public virtual void WriteFooter(EdiStream stream)
		{
			schemas.e(loopIdentifier.b());
			schemas.F(state.V.b());
			schemas.U(stream, bufferSize);
		}

		/// <summary>
		/// For each recognised name, option.M() picks the read path, which returns the current
		/// value as a string. Otherwise the value from option.O() or option.D() is stored and "" is
		/// returned.
		/// </summary>
		protected internal override string ApplyConfig(IOptionReader option)
		{
			if (option.e("XsdLoopIdentifier"))
			{
				if (option.M())
				{
					return loopIdentifier.b();
				}
				loopIdentifier.L(option.O());
			}
			else if (option.e("XsdRootElement"))
			{
				if (option.M())
				{
					return state.V.b();
				}
				state.V.L(option.O());
			}
			else if (option.e("ISA11IsRepetitionSeparator"))
			{
				if (option.M())
				{
					return RandomAccessFile.JoinStrings<object, object>(GetException(), "", 'ö', 210) as string;
				}
				SetFlag(option.D());
			}
			else if (option.e("printSchemas") && option.M())
			{
				HeaderEntry output = new HeaderEntry();
				PrintSchemas(output);
				return output.b();
			}
			else if (option.e("SchemaVersion"))
			{
				if (option.M())
				{
					return state.W.b();
				}
				state.W.L(option.O());
			}
			else if (option.e("SchemaType"))
			{
				if (option.M())
				{
					return schemaType.b();
				}
				schemaType.L(option.O());
			}
			else if (option.e("SchemaDictionaryFile"))
			{
				if (option.M())
				{
					return state.f.b();
				}
				state.f.L(option.O());
			}
			else if (option.e("UseXMLComments"))
			{
				if (option.M())
				{
					return RandomAccessFile.JoinStrings<object, object>("", IsAcknowledged(), 'Ȓ', 566) as string;
				}
				SetAcknowledged(option.D());
			}
			else if (option.e("JsonUseId"))
			{
				if (option.M())
				{
					return RandomAccessFile.JoinStrings<object, object>("", IsActive(), 'Ɲ', 441) as string;
				}
				SetAbsoluteTimeout(option.D());
			}
			else
			{
				return base.ApplyConfig(option);
			}
			return "";
		}

		/// <summary>
		/// Each loaded EdiDocumentInfo is written as a dashed separator line, then its V() name,
		/// then its EdiNode children at indent 2. Items of any other type are skipped.
		/// </summary>
		private void PrintSchemas(HeaderEntry output)
		{
			SegmentArrayList loaded = (object)schemas.D() as SegmentArrayList;
			for (int index = 0; index < loaded.CountItems(); index++)
			{
				object item = loaded.Get(index);
				if (item is EdiDocumentInfo)
				{
					EdiDocumentInfo document = (EdiDocumentInfo)item;
					int indent = 0;
					output.F("\r\n------------------------------------------\r\n");
					output.F(document.V());
					output.F("\r\n");
					indent += 2;
					for (int child = 0; child < document.x(); child++)
					{
						object node = document.P(child);
						if (node is EdiNode)
						{
							PrintNode(indent, (EdiNode)node, output);
						}
					}
				}
			}
		}

		/// <summary>
		/// Each line shows indent spaces, the node name, then "[NOT USED]" or the pair [t(),A()].
		/// For example, a nested node at depth 2 with values 0 and 1 prints as four spaces, then
		/// its name and [0,1]. Children are indented two more than their parent.
		/// </summary>
		private void PrintNode(int indent, EdiNode node, HeaderEntry output)
		{
			for (int space = 0; space < indent; space++)
			{
				output.F(" ");
			}
			output.F(node.V());
			if (node.U())
			{
				output.F("[NOT USED]");
			}
			else
			{
				output.F("[");
				output.n(node.t());
				output.F(",");
				output.n(node.A());
				output.F("]");
			}
			output.F("\r\n");
			indent += 2;
			for (int index = 0; index < node.x(); index++)
			{
				object child = node.P(index);
				if (child is EdiNode)
				{
					PrintNode(indent, (EdiNode)child, output);
				}
			}
		}

		/// <summary>
		/// The lookup goes through the active syntax object, so its result depends on the last
		/// SelectEncoding. The as cast yields null when the result is not an EdiDocumentInfo.
		/// </summary>
		internal EdiDocumentInfo FindSegment(string name)
		{
			return (object)schemas.s(ThrowPending(), name) as EdiDocumentInfo;
		}

		/// <summary>
		/// The value must be exactly one character: "*" returns '*', while "" or "ab" throws, with
		/// the property name in the message.
		/// </summary>
		internal char ReadValue(IOptionReader option)
		{
			string value = option.O() as string;
			if (HashDeriveBytes.GetStringLength<string>(value, 'ń', 'ŗ') == 1)
			{
				return CheckLicense.CharAt<string>(value, 0, '̧', 787);
			}
			throw new ConnectorException2(0, "Invalid value for property: " + option.k());
		}
	}
}
