/*
 * Keeps a process-wide table of open XML readers and writers under decimal string handles, and
 * carries out reads and writes on them. GetHandleValue opens an object for a URI and registers it.
 * GetReader and GetWriter return the registered object for a handle after checking its kind, or
 * open a fresh, unregistered one from the context's uri input. CloseHandle closes a writer and
 * drops its entry. Inserts, removals, the handle counter and GetBoundObject's lookups run under
 * one shared lock object, and TextRange turns cell-reference text into ordered bounds.
 */
using MelmeTro;
using System;
using System.Xml;
using System.Web;
using System.Security.Cryptography;

namespace QuadeRix {
	public class HandleRegistry {
		public const String UriKey = "uri";
		public const String HandleKey = "handle";
		public const String TextKey = "text";
		private const String XML_INPUT_URI_1 = "name='uri' desc='An XML file URI. '";
		private const String XML_INPUT_HANDLE_1 = "name='handle' desc='The handle of the specified XML reader.'";
		private const String XML_INPUT_TEXT_1 = "name='text' desc='XML text. '";
		public const String UriInputTag = "<input name='uri' desc='An XML file URI. ' />";
		public const String HandleInputTag = "<input name='handle' desc='The handle of the specified XML reader.' />";
		public const String TextInputTag = "<input name='text' desc='XML text. ' />";
		public const String RequiredUriInputTag = "<input name='uri' desc='An XML file URI. ' required='true' />";
		public const String RequiredHandleInputTag = "<input name='handle' desc='The handle of the specified XML reader.' required='true' />";
		public const String RequiredTextInputTag = "<input name='text' desc='XML text. ' required='true' />";
		/// <summary>
		/// Open modes for OpenXML: a reader, a writer, and a reader whose uri goes to SetItemName
		/// instead of SetDefaultName.
		/// </summary>
		public const int ModeReader = 1;
		public const int ModeWriter = 2;
		public const int ModeReaderWithContent = 3;
		/// <summary>
		/// Node kinds for WriteNodes; the first three walk the names list and the other four walk
		/// the values list.
		/// </summary>
		public const int WriteElement = 1;
		public const int WriteEndElement = 2;
		public const int WriteAttribute = 3;
		public const int WriteString = 4;
		public const int WriteCData = 5;
		public const int WriteComment = 6;
		public const int WriteRaw = 7;
		
		#region Connection Handle
		
		private static int handleNum = 0;
		private static ObjectTable connectionTable = new ObjectTable();
		private static object monitorText = new object();
		
		/// <summary>
		/// The object is opened before the lock is taken, so a failed open registers nothing;
		/// generating the id and inserting it share one lock so two callers cannot claim the same
		/// id, and the nested lock in GenerateHandleId is allowed because C# locks are reentrant.
		/// </summary>
		public static string GetHandleValue(int mode, string uri, string reserved, RSBContext context) {
			object xml = HandleRegistry.OpenXML(context, mode, uri);
			string handle;
			lock (monitorText) {
				handle = GenerateHandleId();
				connectionTable.Set(handle, xml);
			}
			return handle;
		}

		/// <summary>
		/// A null or unknown handle raises BusException; a writer is closed before its entry is
		/// removed, while a reader is only removed.
		/// </summary>
		public static void CloseHandle(string handle) {
			if (handle == null || !connectionTable.ContainsKey(handle)) {
				throw new BusException("The handle '" + handle + "' is invalid.");
			}
	
			object obj = connectionTable.Get(handle);
			if (obj is XmlWriterHandle) {
				XmlWriterHandle writer = (XmlWriterHandle)obj;
				writer.CloseConnection();
			}
			lock (monitorText) {
				connectionTable.RemoveKey(handle);
			}
		}
		
		public static XmlReaderHandle GetReader(RSBContext context, string handle) {
			object obj;

			// A non-empty handle must name a registered reader or BusException is raised; with no
			// handle, a new reader is opened from the uri input and is not registered.
			if (!FileUtils.IsNullOrEmpty(handle)) {
				obj = GetBoundObject(handle);
				if (obj is XmlReaderHandle) {
					return (XmlReaderHandle)obj;
				} else {
					throw new BusException("The mode is not matched. The handle is not a valid MyXMLReader handle.");
				}
			} else {
				return ((XmlReaderHandle)HandleRegistry.OpenXML(context, HandleRegistry.ModeReader)); 
			}
		}

		public static XmlWriterHandle GetWriter(RSBContext context, string handle) {
			object handleResult;
			if (!FileUtils.IsNullOrEmpty(handle)) {
				handleResult = GetBoundObject(handle);
				if (handleResult is XmlWriterHandle) {
					return (XmlWriterHandle)handleResult;
				} else {
					throw new BusException("The mode is not matched. The handle is not a valid MyXMLWriter handle.");
				}
			} else {
				return (XmlWriterHandle)HandleRegistry.OpenXML(context, HandleRegistry.ModeWriter);
			}
		}
		
		private static Object OpenXML(RSBContext context, int mode) {
			object uriInput = context.GetInput("uri");
			object xml;
			// A missing or empty uri raises BusException; an RSBException thrown while opening
			// passes through unchanged, and any other failure is wrapped in a BusException that
			// carries its message.
			if (!FileUtils.IsNullOrEmpty(uriInput as string)) {
				try {
					xml = OpenXML(context, mode, (string)uriInput);
				} catch (RSBException rsbEx) {
					throw rsbEx;
				} catch (Exception e) {
					throw new BusException("Open xml file failed. " + FileUtils.ExceptionMessage(e));
				}
			} else {
				throw new BusException("The attribute handle or uri is required by the current operation.");
			}
			return xml;
		}
		
		private static object OpenXML(RSBContext context, int mode, string uri) {
			object xml;
			if (mode == ModeReader) {
				xml = new XmlReaderHandle();
				((XmlReaderHandle)xml).SetSecure(true);
				((XmlReaderHandle)xml).SetDefaultName(uri);
			} else if (mode == ModeWriter) {
				xml = new XmlWriterHandle();
				((XmlWriterHandle)xml).UploadStream(FileUtils.OpenWriteStream(context, uri, true));
			} else if (mode == ModeReaderWithContent) {
				xml = new XmlReaderHandle();
				((XmlReaderHandle)xml).SetSecure(true);
				((XmlReaderHandle)xml).SetItemName(uri);
			} else {
				throw new BusException("Unknown open mode");
			}
			return xml;
		}
		
		/// <summary>
		/// Increments handleNum until its decimal string is not already a key, so ids run "1", "2",
		/// "3" and an id still in use is skipped rather than overwritten.
		/// </summary>
		private static string GenerateHandleId() {
			object handle = null;
			// GenerateHandleId must be synchronized.
			lock (monitorText) {
				while (handle == null || connectionTable.ContainsKey(handle))
					handle = "" + (++handleNum);
			}
			return (string)handle;
		}
		
		private static object GetBoundObject(string handle) {
			object obj;
			// GetBoundObject must be synchronized.
			lock (monitorText) {
				if (handle != null && (connectionTable.ContainsKey(handle))) {
					obj = connectionTable.Get(handle);
				} else {
					throw new BusException("The handle '" + handle + "' is invalid.");
				}
			}
			return obj; 
		}
		
		#endregion
		
		#region Xml Operation
		
		public static string SelectXPathValue(XmlReaderHandle xml, string xpath) {
			if (xml == null) {
				throw new BusException("Reader must be set");
			}
			if (FileUtils.IsNullOrEmpty(xpath)) {
				throw new BusException("Invalid xpath.");
			}
	
			return XPathHelper.SelectString(xml, xpath);
		}
		
		public static TypedList<string> SelectXPathList(XmlReaderHandle xml, string xpath) {
			if (xml == null) {
				throw new BusException("Reader must be set");
			}
			TypedList<string> strs = new TypedList<string>();
			// An empty xpath yields an empty list, and an xpath ending in ']' is returned alone as
			// already indexed. Otherwise [1], [2] and so on are appended, and each is kept while
			// RemoveItem returns true: if it accepts a/b[1] and a/b[2] but not a/b[3], the result
			// holds those two.
			if (!FileUtils.IsNullOrEmpty(xpath)) {
				if (xpath.EndsWith("]")) {
					strs.Add(xpath);
				} else {
					int iter = 1;
					while (true) {
						object xp = xpath + "[" + iter++ + "]";
						if (xml.RemoveItem(xp as string)) {
							strs.Add((string)xp);
						} else {
							break;
						}
					}
				}
			}
			return strs;
		}
		
		public static void WriteNodes(XmlWriterHandle writer, int type, TypedList<string> names, TypedList<string> values, TypedList<string> namespaces) {
			if (writer == null) {
				throw new BusException("Writer must be set");
			}
			if (names == null || values == null || namespaces == null) {
				throw new BusException("names, values and namespaces should not be null");
			}
			
			if (type == WriteElement || type == WriteEndElement || type == WriteAttribute) {
				for (int i = 0; i < names.CountItems(); i++) {
					object name = names.PeekAt(i);
					// A missing value becomes null and a missing namespace becomes "", so names
					// may outnumber the other lists, while values or namespaces beyond the name
					// count are ignored.
					object value = i < values.CountItems() ? values.PeekAt(i) : null;
					object namespc = i < namespaces.CountItems() ? namespaces.PeekAt(i) : "";
					
					// ELEMENT calls StoreFile for a name without a value and RenameFile for one
					// with a value; ATTRIBUTE skips names that have no value; ENDELEMENT calls
					// Flush once per name.
					if (type == WriteElement) {
						if (value == null) {
							writer.StoreFile((string)name, (string)namespc);
						} else {
							writer.RenameFile((string)name, (string)namespc, (string)value);
						}
					} else if (type == WriteAttribute && value != null) {
						writer.CopyFile((string)name, (string)namespc, (string)value);
					} else if (type == WriteEndElement) {
						writer.Flush();
					}
				}
				// ENDELEMENT with no names still flushes once, so it works without any name input.
				if (type == WriteEndElement && names.CountItems() == 0) {
					writer.Flush();
				}
			} else {
				// The text kinds use only the values list, ignoring names and namespaces; an empty
				// values list writes nothing.
				for (int i = 0; i < values.CountItems(); i++) {
					object value = values.PeekAt(i);
					if (type == WriteString) {
						writer.SetTransferMode((string)value);
					} else if (type == WriteCData) {
						writer.DeleteFile((string)value);
					} else if (type == WriteComment) {
						writer.RemoveDirectory((string)value);
					} else if (type == WriteRaw) {
						writer.MakeDirectory((string)value);
					}
				}
			}
		}
		
		#endregion
	}
	
	public class XmlReaderHandle : ClientWrapper, INameProvider {
		
		/// <summary>
		/// Case-insensitive linear scan of the entries by id that returns the tag of the first
		/// match, or null for an empty name or no match.
		/// </summary>
		public string LookupNamespace(string name) {
			if (FileUtils.IsNullOrEmpty(name)) {
				return null;
			} else {
				int size = GetCount();
				for (int n = 0; n < size; n++) {
					if (TextCodec.EqualsIgnoreCase(name, GetEntryId(n))) {
						return GetEntryTag(n);
					}
				}
				return null;
			}
		}
	}
	
	public class XmlWriterHandle : FtpClientWrapper {
		internal static char[] CharBuffer;
	}

	public class TextRange {
		private static int IndexOfColon(string xpath) {
			int len = xpath.Length;
			for (int i = 0; i < len; i++) {
				if (xpath[i] == ':')
					return i;
			}
			return -1;
		}
		public static TextRange Parse(string str) {
			object pos = new TextRange();
			// Only the first colon splits the text, so the tail given as the second reference may
			// itself contain colons; str must not be null, because IndexOfColon reads its Length.
			int col = IndexOfColon(str);
			if (col != -1) {
				object p1 = TextCodec.Substring(str, 0, col);
				object p2 = TextCodec.TailOfString(str, col + 1);
				
				// ParseCellReference packs two numbers into one long: the low 32 bits feed the
				// Second pair and the high 32 bits feed the First pair.
				long pt1 = CellReference2.ParseCellReference(p1 as string);
				int pt11 = (int)pt1;
				int pt12 = (int)(pt1 >> 32 & 0xffffffffL);
				long pt2 = CellReference2.ParseCellReference((object)p2 as string);
				int pt21 = (int)pt2;
				int pt22 = (int)(pt2 >> 32 & 0xffffffffL);
				// Each pair is ordered so the start is the smaller value, unless the second
				// reference's part is negative; for example, high halves 5 and 2 give FirstStart 2
				// and FirstEnd 5.
				if (pt22 >= 0 && pt22 < pt12) {
					((TextRange)pos).FirstStart = pt22;
					((TextRange)pos).FirstEnd = pt12;
				} else {
					((TextRange)pos).FirstStart = pt12;
					((TextRange)pos).FirstEnd = pt22;
				}
				if (pt21 >= 0 && pt21 < pt11) {
					((TextRange)pos).SecondStart = pt21;
					((TextRange)pos).SecondEnd = pt11;
				} else {
					((TextRange)pos).SecondStart = pt11;
					((TextRange)pos).SecondEnd = pt21;
				}
			} else {
				// With no colon, the text is a single reference and gives a point range where each
				// start equals its end.
				object p1 = str;
				long pt1 = CellReference2.ParseCellReference((string)p1);
				((TextRange)pos).SecondStart = ((TextRange)pos).SecondEnd = (int)pt1;
				((TextRange)pos).FirstStart = ((TextRange)pos).FirstEnd = (int)(pt1 >> 32 & 0xffffffffL);
			}
			return (TextRange)pos;
		}
		/// <summary>
		/// A value of -1 in all four fields marks an empty range, which IsEmpty checks and Empty
		/// holds.
		/// </summary>
		public int FirstStart = -1;
		public int SecondStart = -1;
		public int SecondEnd = -1;
		public int FirstEnd = -1;
		
		public TextRange() {}
		public TextRange(int firstStart, int secondStart, int firstEnd, int secondEnd) {
			FirstStart = firstStart;
			SecondStart = secondStart;
			SecondEnd = secondEnd;
			FirstEnd = firstEnd;
		}
		public int FirstLength() {
			// Bounds are inclusive, so FirstStart 2 and FirstEnd 5 give a length of 4.
			int length = FirstEnd - FirstStart + 1;
			return length;
		}
		public int SecondLength() {
			int length = SecondEnd - SecondStart + 1;
			return length;
		}
		public bool IsEmpty() {
			bool flag = FirstStart == -1 && FirstEnd == -1 && SecondStart == -1 && SecondEnd == -1;
			return flag;
		}
		public bool IsPoint() {
			bool flag = FirstStart == FirstEnd && SecondEnd == SecondStart;
			return flag;
		}
		/// <summary>
		/// A point is written as one address built from the two starts; any other range is written
		/// from all four bounds.
		/// </summary>
		public string ToText() {
			object str;
			if (IsPoint())
				str = CellReference2.CellAddress(FirstStart, SecondStart);
			else
				str = CellReference2.RangeAddress(FirstStart, SecondStart, FirstEnd, SecondEnd);
			return str as string;
		}
		public TextRange Clone() {
			object pos = new TextRange(FirstStart, SecondStart, FirstEnd, SecondEnd);
			return (TextRange)pos;
		}
		public static TextRange Empty = new TextRange();
	}
}
