/*
 * Reads Python-style grammar files token by token from a HashFeeder. ParseRecordFile opens a
 * structure file, and ParseStructure finds the "from" token naming a records module. It parses
 * that sibling .py file into a Hashtable of HL record definitions, then parses the "structure = [
 * ... ]" block into a tree of HX segments. Record lists hold element entries read by ParseElement,
 * which recurses for composites, and segments recurse through LEVEL lists. Every list reader stops
 * when its item parser returns null, so empty lists and trailing commas are accepted.
 */
using System.Collections;
using nsoftware.Sys.Internal.Public;
using System.IO;
using nsoftware.Sys;
using nsoftware;
using nsoftware.async;
using System.Threading;
using MelmeTro;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;
using System.Linq;
using System.Runtime.Remoting;
using Microsoft.VisualBasic;

namespace AS2Connector34y
{
	internal sealed class RecordParser : EdiNodeBase
	{
		/// <summary>
		/// An IOException is rethrown wrapped in ConnectorException2, and the finally block calls
		/// Q() on the feeder whenever it was created, including on failure.
		/// </summary>
		public static RecordDefinition ParseRecordFile(string path)
		{
			object file = new SafeFile(path);
			EdiNodeBase source = null;
			try
			{
				source = new HashFeeder((EdiStream)new FileBackedStream((SafeFile)file));
				return RecordParser.ParseStructure(source as HashFeeder, file as SafeFile) as RecordDefinition;
			}
			catch (IOException ex)
			{
				throw new ConnectorException2(ex);
			}
			finally
			{
				if (source as HashFeeder != null)
				{
					(source as HashFeeder).Q();
				}
			}
		}

		/// <summary>
		/// Walks one element entry shaped as [name, usage, maxLen, type], [name, usage, (min, max),
		/// type] or [name, usage, [child, ...]]. Example: [C001, M, (1, 35), AN] gives tag C001,
		/// delimiter M, level 1, max length 35 and text AN. Returns null when j() is true, or when
		/// the first token is "]", which ends the enclosing list.
		/// </summary>
		protected internal static ElementDefinition ParseElement(HashFeeder stream)
		{
			object element;
			if (stream.j())
			{
				element = null;
			}
			else
			{
				object buffer = new TextBuffer();
				stream.D(buffer as TextBuffer);
				// The opening "[" is optional; without it, the first token read is taken as the
				// name.
				if (stream.U((buffer as TextBuffer).b(), "["))
				{
					stream.D(buffer as TextBuffer);
				}
				else if (stream.U((buffer as TextBuffer).b(), "]"))
				{
					return null;
				}
				stream.c((buffer as TextBuffer).b(), "element name");
				object definition = new ElementDefinition();
				(definition as ElementDefinition).SetTag((buffer as TextBuffer).b());
				stream.D(buffer as TextBuffer);
				stream.W((buffer as TextBuffer).b(), ",");
				stream.s("element usage", (buffer as TextBuffer));
				(definition as ElementDefinition).SetDelimiter((buffer as TextBuffer).cE(0));
				stream.D(buffer as TextBuffer);
				stream.W((buffer as TextBuffer).b(), ",");
				stream.s("element max length, '(' or '['", (buffer as TextBuffer));
				if (stream.U((buffer as TextBuffer).b(), "["))
				{
					// A "[" in the length position marks a composite, so the children list is read
					// and then the "]" that closes this element.
					RecordParser.ParseElementChildren(definition as ElementDefinition, stream);
					stream.D(buffer as TextBuffer);
					stream.W((buffer as TextBuffer).b(), "]");
					element = (definition as ElementDefinition);
				}
				else
				{
					// A "(" opens a min,max pair; any other token is the max length alone, and the
					// level stays at its default of 1.
					if (stream.U((buffer as TextBuffer).b(), "("))
					{
						stream.s("element min length", (buffer as TextBuffer));
						(definition as ElementDefinition).SetLevel(EdiUtility.ParseInt((buffer as TextBuffer).b()));
						stream.D(buffer as TextBuffer);
						stream.W((buffer as TextBuffer).b(), ",");
						stream.s("element max length", (buffer as TextBuffer));
						(definition as ElementDefinition).SetMaxLength(EdiUtility.ParseInt((buffer as TextBuffer).b()));
						stream.D(buffer as TextBuffer);
						stream.W((buffer as TextBuffer).b(), ")");
					}
					else
					{
						(definition as ElementDefinition).SetMaxLength(EdiUtility.ParseInt((buffer as TextBuffer).b()));
					}
					stream.D(buffer as TextBuffer);
					stream.W((buffer as TextBuffer).b(), ",");
					stream.D(buffer as TextBuffer);
					stream.c((buffer as TextBuffer).b(), "element data type");
					(definition as ElementDefinition).SetText((buffer as TextBuffer).b());
					stream.D(buffer as TextBuffer);
					stream.W((buffer as TextBuffer).b(), "]");
					element = (definition as ElementDefinition);
				}
			}
			return element as ElementDefinition;
		}

		/// <summary>
		/// Reads child elements until one comes back null or the token after a child is "]"; any
		/// other token after a child is checked against ",".
		/// </summary>
		private static void ParseElementChildren(ElementDefinition parent, HashFeeder stream)
		{
			object buffer = new TextBuffer();
			while (true)
			{
				object child = RecordParser.ParseElement(stream);
				if (child as ElementDefinition == null)
				{
					break;
				}
				parent.AddChild((ElementDefinition)child);
				stream.D(buffer as TextBuffer);
				if (stream.U((buffer as TextBuffer).b(), "]"))
				{
					break;
				}
				stream.W((buffer as TextBuffer).b(), ",");
			}
		}

		public static Hashtable ParseRecordDefinitions(SafeFile dataFile)
		{
			EdiNodeBase source = new HashFeeder((EdiStream)new FileBackedStream(dataFile as SafeFile));
			object hashtable;
			try
			{
				hashtable = RecordParser.ParseRecordTable(source as HashFeeder);
			}
			finally
			{
				(source as HashFeeder).Q();
			}
			return hashtable as Hashtable;
		}

		/// <summary>
		/// Skips tokens until "recorddefs", then walks "= {" and comma-separated name: [...]
		/// entries up to "}". Each HL is stored in the table under its D() key.
		/// </summary>
		public static Hashtable ParseRecordTable(HashFeeder stream)
		{
			Hashtable hashtable = new Hashtable();
			object buffer = new TextBuffer();
			while (true)
			{
				stream.D(buffer as TextBuffer);
				stream.c((buffer as TextBuffer).b(), "recorddefs");
				if (stream.U((buffer as TextBuffer).b(), "recorddefs"))
				{
					break;
				}
			}
			stream.D(buffer as TextBuffer);
			stream.W((buffer as TextBuffer).b(), "=");
			stream.D(buffer as TextBuffer);
			stream.W((buffer as TextBuffer).b(), "{");
			while (true)
			{
				object record = RecordParser.ParseRecordDef(stream);
				if (record as HL == null)
				{
					break;
				}
				NetworkHelper.SetItem(hashtable, (record as HL).D(), record as HL);
				stream.s(", or }", buffer as TextBuffer);
				if (stream.U((buffer as TextBuffer).b(), "}"))
				{
					break;
				}
				stream.W((buffer as TextBuffer).b(), ",");
			}
			return hashtable as Hashtable;
		}

		public static HL ParseRecordDef(HashFeeder stream)
		{
			object record;
			if (stream.j())
			{
				record = null;
			}
			else
			{
				object buffer = new TextBuffer();
				stream.D(buffer as TextBuffer);
				// An empty token or "}" ends the table, so both "{}" and a trailing comma yield no
				// further record.
				if (EdiUtility.IsNullOrEmpty((buffer as TextBuffer).b()) || stream.U((buffer as TextBuffer).b(), "}"))
				{
					record = null;
				}
				else
				{
					object nameBuffer = new TextBuffer();
					(nameBuffer as TextBuffer).L((buffer as TextBuffer).b());
					stream.D(buffer as TextBuffer);
					stream.W((buffer as TextBuffer).b(), ":");
					object definition = new HL((nameBuffer as TextBuffer).b());
					// The token after the colon is read and dropped before the "[" that opens the
					// element list.
					stream.D(buffer as TextBuffer);
					stream.D(buffer as TextBuffer);
					stream.W((buffer as TextBuffer).b(), "[");
					while (true)
					{
						object element = RecordParser.ParseElement(stream);
						if (element as ElementDefinition == null)
						{
							break;
						}
						(definition as HL).j(element as ElementDefinition);
						stream.s(", or ]", buffer as TextBuffer);
						if (stream.U((buffer as TextBuffer).b(), "]"))
						{
							break;
						}
						stream.W((buffer as TextBuffer).b(), ",");
					}
					record = (definition as HL);
				}
			}
			return record as HL;
		}

		/// <summary>
		/// Walks one {FIELD: value, ...} block. ID, MIN and MAX values are passed to L, C and A on
		/// the new HX, and LEVEL recurses for nested segments. A leading "{" is skipped when
		/// present, and a "]" returns null to end a LEVEL list.
		/// </summary>
		public static HX ParseSegment(HashFeeder stream)
		{
			object segment;
			if (stream.j())
			{
				segment = null;
			}
			else
			{
				object buffer = new TextBuffer();
				stream.D(buffer as TextBuffer);
				if (stream.U((buffer as TextBuffer).b(), "{"))
				{
					stream.D(buffer as TextBuffer);
				}
				else if (stream.U((buffer as TextBuffer).b(), "]"))
				{
					return null;
				}
				object definition = new HX();
				object fieldName = new TextBuffer();
				while (true)
				{
					(fieldName as TextBuffer).L((buffer as TextBuffer).b());
					stream.D(buffer as TextBuffer);
					stream.W((buffer as TextBuffer).b(), ":");
					if ((fieldName as TextBuffer).k("ID"))
					{
						stream.s("segment tag", buffer as TextBuffer);
						(definition as HX).L((buffer as TextBuffer).b());
					}
					else if ((fieldName as TextBuffer).k("MIN"))
					{
						stream.s("min occurs", buffer as TextBuffer);
						(definition as HX).C(EdiUtility.ParseInt((buffer as TextBuffer).b()));
					}
					else if ((fieldName as TextBuffer).k("MAX"))
					{
						stream.s("max occurs", buffer as TextBuffer);
						(definition as HX).A(EdiUtility.ParseInt((buffer as TextBuffer).b()));
					}
					else if ((fieldName as TextBuffer).k("LEVEL"))
					{
						RecordParser.ParseSegmentLevel(stream, definition as HX);
					}
					stream.D(buffer as TextBuffer);
					// The block ends at "}"; otherwise a "," and then the next field name are
					// read.
					if (stream.U((buffer as TextBuffer).b(), "}"))
					{
						break;
					}
					stream.W((buffer as TextBuffer).b(), ",");
					stream.s("field name", buffer as TextBuffer);
				}
				segment = (definition as HX);
			}
			return segment as HX;
		}

		/// <summary>
		/// Reads "[" and then child segments, each passed to x on the parent, until a child is null
		/// or a "]" follows a child. The token between children is read but only tested for "]".
		/// </summary>
		private static void ParseSegmentLevel(HashFeeder stream, HX level)
		{
			object buffer = new TextBuffer();
			stream.D(buffer as TextBuffer);
			stream.W((buffer as TextBuffer).b(), "[");
			while (true)
			{
				object child = RecordParser.ParseSegment(stream);
				if (child as HX == null)
				{
					break;
				}
				level.x((HX)child);
				stream.s(", or ]", buffer as TextBuffer);
				if (stream.U((buffer as TextBuffer).b(), "]"))
				{
					break;
				}
			}
		}

		/// <summary>
		/// The order matters: the records import is searched first and the structure block second,
		/// because both scans consume tokens from the same feeder. The records file is resolved in
		/// the structure file's directory by appending .py to the imported name.
		/// </summary>
		private static RecordDefinition ParseStructure(HashFeeder source, SafeFile file)
		{
			object buffer = new TextBuffer();
			RecordDefinition definition = new RecordDefinition();
			RecordParser.ApplyFileNameInfo(definition as RecordDefinition, file.GetParentDirectory());
			bool found = false;
			while (true)
			{
				source.s("records file name", buffer as TextBuffer);
				if (source.U("from", (buffer as TextBuffer).b()))
				{
					source.s("import file name", buffer as TextBuffer);
					if ((buffer as TextBuffer).G("records"))
					{
						object recordsFile = new SafeFile(file.GetDirectoryName(), ContextHelper.JoinStrings<string, string>((buffer as TextBuffer).b(), ".py", 'ɨ', 'ȡ'));
						definition.SetDefinitions(RecordParser.ParseRecordDefinitions(recordsFile as SafeFile));
						found = true;
						break;
					}
				}
			}
			if (!found)
			{
				throw EdiUtility.CreateInvalidSchemaError("Could not locate import statement for records file.");
			}
			// Skips tokens up to "structure", then reads "= [", exactly one root segment and the
			// closing "]".
			while (true)
			{
				source.D(buffer as TextBuffer);
				source.c((buffer as TextBuffer).b(), "structure");
				if (source.U((buffer as TextBuffer).b(), "structure"))
				{
					break;
				}
			}
			source.D(buffer as TextBuffer);
			source.W((buffer as TextBuffer).b(), "=");
			source.D(buffer as TextBuffer);
			source.W((buffer as TextBuffer).b(), "[");
			definition.SetSegment(RecordParser.ParseSegment(source as HashFeeder));
			source.D(buffer as TextBuffer);
			source.W((buffer as TextBuffer).b(), "]");
			return definition as RecordDefinition;
		}

		/// <summary>
		/// Each static matcher is shared by all callers, so it is locked while in use. Example:
		/// 123456789.py matches the first pattern with name 123, code 45678 and length 0, while
		/// ABCDEF1234XY.py matches the second with name ABCDEF, code 1234 and length 1. When the
		/// first succeeds the second is not tried; when neither does, the fields keep their prior
		/// values.
		/// </summary>
		private static void ApplyFileNameInfo(RecordDefinition recordDef, string recordDefPath)
		{
			object lockObject = RecordParser.RecordFileRegex;
			Monitor.Enter(lockObject);
			try
			{
				object match = RecordParser.RecordFileRegex.s(recordDefPath);
				if ((match as MatchReader).AtEnd())
				{
					recordDef.SetLength(0);
					recordDef.SetName((match as MatchReader).GetGroupValue(1));
					recordDef.SetCode((match as MatchReader).GetGroupValue(2));
					return;
				}
			}
			finally
			{
				CipherUtilities.ReleaseMonitor<object>(lockObject, '^', 37);
			}
			lockObject = RecordParser.SegmentFileRegex;
			Monitor.Enter(lockObject);
			try
			{
				object match = RecordParser.SegmentFileRegex.s(recordDefPath);
				if ((match as MatchReader).AtEnd())
				{
					recordDef.SetLength(1);
					recordDef.SetName((match as MatchReader).GetGroupValue(1));
					recordDef.SetCode((match as MatchReader).GetGroupValue(2));
				}
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		internal static AttributeMatcher RecordFileRegex = new AttributeMatcher("(\\d{3,3})(\\d{5,5})\\d\\.py");

		internal static AttributeMatcher SegmentFileRegex = new AttributeMatcher("(\\w{6,6})([a-zA-Z0-9]{4,4})\\w\\w\\.py");
	}
}
