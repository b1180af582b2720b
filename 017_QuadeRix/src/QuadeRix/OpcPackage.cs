/*
 * Reads and edits an Open Packaging Conventions ZIP package: OpenPackage opens the archive at
 * filePath and loads the [Content_Types].xml entries, the root relationships and the property
 * parts those relationships name. Parts are read whole into memory: the archiver extracts one
 * entry, and for that call only, ReportProgress copies the chunks into partBuffer. partName and
 * Payload hold the part being worked on; LoadPartData fills Payload, and ReplacePartData points
 * the archive entry at a temp file that holds Payload. Archiver and parser events go to the owner
 * when it implements ITextSink.
 */
using System;
using System.Collections;
using System.IO;

namespace QuadeRix
{
	internal sealed class OpcPackage : ExpectSession, IListSink, IBaseWriter, ConnectionBase2, IXmlEventSink
	{
		public const string RootRelsPath = "/_rels/.rels";

		public const string ContentTypesPath = "/[Content_Types].xml";

		public const int PartNotFoundCode = 268;

		/// <summary>
		/// ReplacePartData raises this same value as the literal 269 when Payload is empty.
		/// </summary>
		public const int EmptyPartDataCode = 269;

		private string filePath;

		/// <summary>
		/// Holds only the root relationships after OpenPackage, the whole reachable graph after
		/// LoadRelationships, and one part's relationships after LoadPartRelationships.
		/// </summary>
		private ElementList relationships;

		private ElementList contentTypes;

		/// <summary>
		/// Non-null only while ReadPart runs; ReportProgress checks it to choose between buffering
		/// part bytes and forwarding progress to the sink.
		/// </summary>
		private MemoryBufferStream partBuffer;

		private string partName;

		/// <summary>
		/// Set only when the owner implements ITextSink; every event forwarder checks it for null.
		/// </summary>
		private ITextSink sink;

		/// <summary>
		/// Also holds the current part bytes (Payload), the loaded properties (Principal), the
		/// normalization flag (IsValid), the archiver (Context) and the package's own parser
		/// (Session).
		/// </summary>
		private RoleCheckState state;

		public OpcPackage(object owner, object config) : base(config)
		{
			// The parser gets this object as both of its listeners and builds a DOM by default,
			// and normalization of relationship targets starts off.
			state = new RoleCheckState();
			partName = "";
			state.Payload = SessionBase.emptyBytes;
			sink = null;
			state.IsValid = false;
			if (owner is ITextSink)
			{
				sink = (ITextSink)owner;
			}
			state.Session = new XmlParser(this, this);
			state.Session.SetBuildDom(true);
		}

		public string GetAttachments()
		{
			return filePath;
		}

		public void SetFilePath(string value)
		{
			filePath = value;
		}

		/// <summary>
		/// ApplyConfigProperty indexes into this list for RelationshipIsExternal.
		/// </summary>
		public ElementList GetSigningCertificate2()
		{
			return relationships;
		}

		/// <summary>
		/// Returns the DocumentProperty list that LoadProperties filled.
		/// </summary>
		public ElementList GetSigningCertificate()
		{
			return state.Principal;
		}

		/// <summary>
		/// Returns the content-type entries; the list is empty when the package has no
		/// [Content_Types].xml.
		/// </summary>
		public ElementList HasValidHeader()
		{
			return contentTypes;
		}

		public string GetPartName()
		{
			return partName;
		}

		public void SetPartName(string value)
		{
			partName = value;
			// A null name is stored as "", which means no part is selected.
			if (partName == null)
			{
				partName = "";
			}
		}

		public byte[] IsDeliveryMode()
		{
			return state.Payload;
		}

		public void SetPartData(byte[] value)
		{
			state.Payload = value;
			// Payload is never null: null becomes the shared empty array, which ReplacePartData
			// rejects.
			if (state.Payload == null)
			{
				state.Payload = SessionBase.emptyBytes;
			}
		}

		/// <summary>
		/// Reads the BuildDom flag of the package's own parser; SetAutoCommit writes it.
		/// </summary>
		public bool IsOpen()
		{
			return state.Session.GetBuildDom();
		}

		public void SetAutoCommit(bool value)
		{
			state.Session.SetBuildDom(value);
		}

		/// <summary>
		/// These accessors read the package's own parser, which ValidatePart fills from the current
		/// part and WriteString moves by XPath; they do not touch the relationships field.
		/// </summary>
		public ElementList GetRelationships()
		{
			return state.Session.GetNamespaces() as ElementList;
		}

		public bool IsAutoCommit()
		{
			return state.Session.GetValidateElements();
		}

		public void SetIsolated(bool value)
		{
			state.Session.SetValidateElements(value);
		}

		public ElementList GetSignatureAlgorithm()
		{
			return (ElementList)state.Session.GetCurrentAttributes();
		}

		public ElementList ThrowPendingErrors()
		{
			return state.Session.Ql() as ElementList;
		}

		public string GetContentType()
		{
			return state.Session.GetNodeLocalName();
		}

		/// <summary>
		/// Returns the same value as GetContentType.
		/// </summary>
		public string GenerateKeyParameters()
		{
			return state.Session.GetNodeLocalName();
		}

		public string GetComment()
		{
			return state.Session.GetParentPrefix();
		}

		public string GetDescription()
		{
			return state.Session.GetLocalValue();
		}

		/// <summary>
		/// Moves the package's parser to the node selected by xpath; the accessors above then read
		/// from that node.
		/// </summary>
		public void WriteString(string xpath)
		{
			state.Session.ValidateXPath(xpath);
		}

		public string GetKeywords()
		{
			return state.Session.GetNodeKey();
		}

		public string GetSubject()
		{
			return state.Session.GetNodeValue();
		}

		public string GetCategory()
		{
			return state.Session.GetNodeTextCache();
		}

		/// <summary>
		/// Backs the normalizePartName setting: when true, ReadRelationships rewrites internal
		/// relationship targets through NormalizePartName.
		/// </summary>
		public bool IsModified()
		{
			return state.IsValid;
		}

		public void SetModified(bool value)
		{
			state.IsValid = value;
		}

		public void OpenPackage()
		{
			try
			{
				// Each open creates a new archiver and does not reset one left from an earlier
				// open; ClosePackage does that.
				state.Context = new ZipArchiver(this, this);
				state.Context.SetArchivePath(filePath);
				state.Context.Reset2();
				partName = "";
				state.Payload = SessionBase.emptyBytes;
				// Content types must load before relationships, because ReadRelationships looks up
				// the content type of each target. Properties load last because they are found
				// through the relationships.
				LoadContentTypes();
				relationships = ReadRelationships(RootRelsPath);
				LoadProperties();
			}
			catch (IOException ex)
			{
				throw new ConnectionException(ex);
			}
		}

		public void ClosePackage()
		{
			// Releases the archiver, resets the parser and clears the current part, but keeps
			// filePath and the loaded lists; ResetPackage clears those too.
			if (state.Context != null)
			{
				state.Context.Reset();
				state.Context = null;
			}
			state.Session.ResetParser();
			partName = "";
			state.Payload = SessionBase.emptyBytes;
		}

		public void LoadRelationships()
		{
			try
			{
				relationships = new ElementList();
				// OpenPackage reads only /_rels/.rels; this call also follows every relationship
				// file reachable from it.
				CollectRelationships(RootRelsPath, relationships);
			}
			catch (IOException ex)
			{
				throw new ConnectionException(ex);
			}
		}

		public void LoadPartRelationships()
		{
			if (partName == null)
			{
				partName = "";
			}
			// One leading slash or backslash is removed from the stored partName itself, so the
			// name stays changed after this call.
			if (TextHelper2.Matches<string, string>(partName, "/", 50, 10) || TextHelper2.Matches<string, string>(partName, "\\", 835, 891))
			{
				partName = EncodingHelper.SubstringFrom(partName, 1);
			}
			try
			{
				if (EncodeStream.GetStringLength<string>(partName, 867, 852) > 0)
				{
					// For example, "/word/document.xml" becomes "word/document.xml", which gives
					// "word/_rels/document.xml.rels". A name with no slash past its first
					// character, such as "document.xml", gets "" for both pieces and reads
					// "/_rels/.rels".
					string directory = GetPartDirectory(partName);
					string fileName = GetPartFileName(partName);
					relationships = ReadRelationships(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(directory, "/_rels/", fileName, ".rels", 'Ȟ', 570));
				}
				else
				{
					relationships = ReadRelationships(RootRelsPath);
				}
			}
			catch (IOException ex)
			{
				throw new ConnectionException(ex);
			}
		}

		public void ValidatePart()
		{
			// The parser is reset even when no part is selected, so an empty partName leaves it
			// empty.
			state.Session.ResetParser();
			StreamWrapper stream = null;
			try
			{
				if (EncodeStream.GetStringLength<string>(partName, 50, 5) > 0)
				{
					stream = OpenPartStream(partName);
					state.Session.ReadStream(stream);
				}
			}
			finally
			{
				if (stream != null)
				{
					try
					{
						stream.Flush();
					}
					catch (IOException)
					{
					}
				}
			}
		}

		public string GetPropertyValue(string name, string format)
		{
			// Returns the matching property's text, or "" both when nothing matches and when the
			// value is empty.
			DocumentProperty property = FindProperty(name, format);
			if (property == null)
			{
				return "";
			}
			return property.GetLinkTarget();
		}

		public string GetPartContentType()
		{
			return GetContentTypeFor(partName);
		}

		public void LoadPartData()
		{
			// Normalizing first makes \word\.\document.xml and word/document.xml read the same
			// entry, since both become "/word/document.xml" before the leading slash is dropped.
			string normalized = NormalizePartName(partName);
			byte[] data = ReadPart(normalized);
			// Payload is set before the check, so a missing part leaves it as the empty array when
			// the exception is thrown.
			SetPartData(data);
			if (data == null)
			{
				throw new ConnectionException(PartNotFoundCode, TransferPump.ReplaceText<string, string, string>("Part \"", partName, "\" was not found or it's stored in interleaved format.", 'ƾ', 'Ƶ'));
			}
		}

		public void ReplacePartData()
		{
			if (state.Payload == null || state.Payload.Length == 0)
			{
				throw new ConnectionException(269, "PartData is null or empty. Can't replace a part with no content.");
			}
			// Only a leading slash is removed; unlike LoadPartData, the name is not normalized, so
			// it must match the archive entry name exactly.
			string entryName = ToEntryName(partName);
			TarHeader entry = FindEntry(entryName);
			if (entry == null)
			{
				throw new ConnectionException(PartNotFoundCode, TransferPump.ReplaceText<string, string, string>("Part \"", partName, "\" was not found or it's stored in interleaved format.", 'ϫ', 'Ϡ'));
			}
			// The entry is pointed at a temp file holding Payload, and file writing is switched
			// back on, which ReadPart turns off.
			FileWrapper tempFile = WriteTempFile(state.Payload);
			entry.SetPath(tempFile.GetPathOrFallback());
			((ArchiveOperation)state.Context).SetWriteToFile(true);
			state.Context.DeleteEntriesBackup(entryName);
		}

		public string ParseInt(string id)
		{
			// Returns the target of the first relationship in the current list whose type matches
			// id, or "" when none does; later duplicates are never reached.
			for (int i = 0; i < relationships.GetCount(); i++)
			{
				Relationship relationship = (Relationship)relationships.GetItem(i);
				if (TextHelper2.Matches<string, string>(id, relationship.Type(), 394, 445))
				{
					return relationship.Target();
				}
			}
			return "";
		}

		public void ResetPackage()
		{
			// Leaves no file path, empty lists and normalization off.
			ClosePackage();
			filePath = "";
			relationships = new ElementList();
			state.Principal = new ElementList();
			contentTypes = new ElementList();
			state.IsValid = false;
		}

		protected internal override string ApplyConfigProperty(OptionSet option)
		{
			// normalizePartName reads or sets the normalization flag. RelationshipIsExternal reads
			// the IsExternal flag of the relationship at the option's index and ignores a set. Any
			// other option goes to the base class.
			if (option.Is("normalizePartName"))
			{
				if (option.IsValueRequest())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", IsModified(), 190, 179);
				}
				SetModified(option.AsBool());
			}
			else if (option.Is("RelationshipIsExternal"))
			{
				int index = option.AsIndex();
				if (option.IsValueRequest())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", ((Relationship)GetSigningCertificate2().GetItem(index)).IsExternal(), 981, 984);
				}
			}
			else
			{
				return base.ApplyConfigProperty(option);
			}
			return "";
		}

		/// <summary>
		/// Splits on both slash kinds, trims each segment, drops empty and "." segments and lets
		/// ".." remove the previous one, then joins the rest with leading slashes. For example,
		/// "word\..\docProps/./core.xml" gives "/docProps/core.xml", and an empty input gives "".
		/// </summary>
		private static string NormalizePartName(string path)
		{
			string[] segments = MelmeTro.RnifportOps.ReceiveFile.SplitString<string>(path, new char[] { '\\', '/' }, 'ϝ', 1022);
			ElementList parts = new ElementList();
			for (int i = 0; i < segments.Length; i++)
			{
				string segment = EnumParser.TrimText<string>(segments[i], 206, 196);
				if (EncodingHelper.IsNullOrEmpty(segment))
				{
					continue;
				}
				if (TextHelper2.Matches<string, string>(segment, ".", 130, 181))
				{
					continue;
				}
				if (TextHelper2.Matches<string, string>(segment, "..", 1018, 973))
				{
					parts.RemoveAtIndex(parts.GetCount() - 1);
				}
				else
				{
					SessionHandler.CollectState<ArrayList, object>(parts, segment, 179, 214);
				}
			}
			TextBuffer3 builder = new TextBuffer3();
			for (int i = 0; i < parts.GetCount(); i++)
			{
				builder.AppendChar('/').AppendString(EdiHelpers.FormatAsString<object>(parts.GetAt(i), 'Ɛ', 470));
			}
			return builder.ToText();
		}

		private FileWrapper WriteTempFile(byte[] data)
		{
			StreamWrapper output = null;
			try
			{
				// The data is written and the stream closed before the file is returned; an
				// IOException becomes a ConnectionException.
				FileWrapper file = FileWrapper.CreateFromDefault("zoxftemp", (string)null);
				output = new FileWriteStream(file.GetPathOrFallback());
				output.Write(data);
				output.Close();
				return file;
			}
			catch (IOException ex)
			{
				throw new ConnectionException(ex);
			}
			finally
			{
				if (output != null)
				{
					try
					{
						output.Flush();
					}
					catch (IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Scans in order for the first property whose name equals name ignoring case and whose
		/// namespace matches format.
		/// </summary>
		private DocumentProperty FindProperty(string name, string format)
		{
			for (int i = 0; i < state.Principal.GetCount(); i++)
			{
				DocumentProperty property = (DocumentProperty)state.Principal.GetItem(i);
				if (EncodingHelper.EqualsIgnoreCaseText(name, property.GetName()) && TextHelper2.Matches<string, string>(property.GetValue(), format, 853, 866))
				{
					return property;
				}
			}
			return null;
		}

		/// <summary>
		/// The extension is the text after the last dot, but only when that dot is past the first
		/// character. Default entries match by extension, and the first match is kept. An Override
		/// whose key equals the whole path, ignoring case, returns at once, so for
		/// "/word/document.xml" an Override for that path wins over a Default for "xml" whichever
		/// comes first.
		/// </summary>
		private string GetContentTypeFor(string path)
		{
			int dot = OpeningParenToken.FindLastIndex<string>(path, '.', 69, '\u0001');
			string extension = "";
			if (dot > 0)
			{
				extension = EncodingHelper.SubstringFrom(path, dot + 1);
			}
			string contentType = "";
			for (int i = 0; i < contentTypes.GetCount(); i++)
			{
				ContentTypeEntry entry = (ContentTypeEntry)contentTypes.GetItem(i);
				if (EncodeStream.GetStringLength<string>(contentType, 264, 319) == 0 && !entry.GetOverride())
				{
					if (EncodingHelper.EqualsIgnoreCaseText(extension, entry.GetKey()))
					{
						contentType = entry.GetContentType();
					}
				}
				else if (entry.GetOverride())
				{
					if (EncodingHelper.EqualsIgnoreCaseText(path, entry.GetKey()))
					{
						return entry.GetContentType();
					}
				}
			}
			return contentType;
		}

		private void LoadProperties()
		{
			// Only relationships already in the list count, which after OpenPackage are the root
			// ones; each core, extended or custom property relationship adds its part's
			// properties.
			state.Principal = new ElementList();
			for (int i = 0; i < relationships.GetCount(); i++)
			{
				Relationship relationship = (Relationship)relationships.GetItem(i);
				if (IsPropertyRelationship(relationship))
				{
					LoadPropertyPart(relationship);
				}
			}
		}

		private bool IsPropertyRelationship(Relationship relationship)
		{
			return TextHelper2.Matches<string, string>(relationship.Type(), "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties", 318, 265)
				|| TextHelper2.Matches<string, string>(relationship.Type(), "http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties", 187, 140)
				|| TextHelper2.Matches<string, string>(relationship.Type(), "http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties", 444, 395);
		}

		private void LoadPropertyPart(Relationship relationship)
		{
			StreamWrapper stream = OpenPartStream(relationship.Target());
			if (stream == null)
			{
				return;
			}
			try
			{
				XmlParser parser = new XmlParser(null, new object());
				parser.SetBuildDom(true);
				parser.ReadStream(stream);
				// Each child of the part's root element becomes one DocumentProperty; a missing
				// part adds nothing.
				for (XmlNode node = parser.rootNode.GetOsMajorVersion() as XmlNode; node != null; node = node.GetNextSibling() as XmlNode)
				{
					SessionHandler.CollectState<ArrayList, object>(state.Principal, new DocumentProperty(node), 1020, 921);
				}
			}
			finally
			{
				try
				{
					stream.Flush();
				}
				catch (IOException)
				{
				}
			}
		}

		/// <summary>
		/// The visited table is keyed on path strings, so each relationship file is read once and
		/// cycles between parts end.
		/// </summary>
		private void CollectRelationships(string path, ElementList target)
		{
			CollectRelationships(path, target, new Hashtable());
		}

		private void CollectRelationships(string path, ElementList target, Hashtable visited)
		{
			if (path == null || visited.ContainsKey(path))
			{
				return;
			}
			visited[path] = true;
			ElementList found = ReadRelationships(path);
			for (int i = 0; i < found.GetCount(); i++)
			{
				Relationship relationship = (Relationship)found.GetItem(i);
				SessionHandler.CollectState<ArrayList, object>(target, relationship, 263, 354);
				// For example, the target "/word/document.xml" leads to
				// "/word/_rels/document.xml.rels". A target with no slash past its first character
				// leads to "/_rels/.rels", which is already visited.
				string directory = GetPartDirectory(relationship.Target());
				string fileName = GetPartFileName(relationship.Target());
				CollectRelationships(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(directory, "/_rels/", fileName, ".rels", '¨', 140), target, visited);
			}
		}

		private ElementList ReadRelationships(string path)
		{
			ElementList result = new ElementList();
			StreamWrapper stream = OpenPartStream(path);
			if (stream == null)
			{
				return result;
			}
			try
			{
				XmlParser parser = new XmlParser(null, new object());
				parser.SetBuildDom(true);
				parser.ReadStream(stream);
				// Positions the parser on the Relationships element; its children are then read
				// from currentNode, not rootNode.
				parser.ValidateXPath("/Relationships");
				// The base path is the text before "_rels", for example "/word/" for
				// "/word/_rels/document.xml.rels" and "/" for the root file; it is handed to each
				// Relationship.
				int relsIndex = ConnectionHandlerBase2.FindTextIndex<string, string>(path, "_rels", 743, 655);
				string basePath = EncodingHelper.Substring(path, 0, relsIndex);
				if (!TextHelper2.Matches<string, string>(basePath, "/", 958, 902))
				{
					basePath = PathAndCryptoSupport.JoinPaths<string, string>("/", basePath, 814, 777);
				}
				for (XmlNode node = parser.currentNode.GetOsMajorVersion() as XmlNode; node != null; node = node.GetNextSibling() as XmlNode)
				{
					Relationship relationship = new Relationship(node, basePath);
					if (IsModified() && !relationship.IsExternal())
					{
						relationship.SetTarget(NormalizePartName(relationship.Target()));
					}
					// Stores the content type of each target on the relationship through SetTitle,
					// which needs contentTypes already loaded.
					relationship.SetTitle(GetContentTypeFor(relationship.Target()));
					SessionHandler.CollectState<ArrayList, object>(result, relationship, SessionBase.CodeRecordError, 330);
				}
				return result;
			}
			finally
			{
				stream.Flush();
			}
		}

		private void LoadContentTypes()
		{
			// The list is replaced before the part is read, so a package without
			// [Content_Types].xml ends with an empty list rather than an older one.
			contentTypes = new ElementList();
			StreamWrapper stream = OpenPartStream(ContentTypesPath);
			if (stream == null)
			{
				return;
			}
			try
			{
				XmlParser parser = new XmlParser(null, new object());
				parser.SetBuildDom(true);
				parser.ReadStream(stream);
				for (XmlNode node = parser.rootNode.GetOsMajorVersion() as XmlNode; node != null; node = node.GetNextSibling() as XmlNode)
				{
					SessionHandler.CollectState<ArrayList, object>(contentTypes, new ContentTypeEntry(node), 229, 128);
				}
			}
			finally
			{
				try
				{
					stream.Flush();
				}
				catch (IOException)
				{
				}
			}
		}

		private byte[] ReadPart(string path)
		{
			// Cleared first so that only an error recorded by ReportProgress during this
			// extraction is rethrown below.
			lastError = null;
			string entryName = ResolveEntryName(path);
			// A name that is not in the archive's entry list gives null, which callers treat as an
			// absent part.
			if (entryName == null)
			{
				return null;
			}
			((ProviderBase)state.Context).GetConfigValue("WriteToProgressEvent=true");
			((ArchiveOperation)state.Context).SetWriteToFile(false);
			// The archiver reports the extracted data as progress instead of writing files, and
			// while partBuffer is set, ReportProgress appends that data here.
			partBuffer = new MemoryBufferStream();
			byte[] data;
			try
			{
				state.Context.ExtractMatching(entryName);
				data = partBuffer.ToArray2();
			}
			finally
			{
				try
				{
					partBuffer.Flush();
				}
				catch (IOException)
				{
				}
				// Clearing the buffer sends later progress back to the sink; a recorded write
				// error is thrown only after this cleanup.
				partBuffer = null;
				if (lastError != null)
				{
					throw lastError;
				}
			}
			return data;
		}

		private StreamWrapper OpenPartStream(string path)
		{
			// The whole part is held in memory; null means the entry does not exist.
			byte[] data = ReadPart(path);
			if (data == null)
			{
				return null;
			}
			return new ByteArrayStream(data);
		}

		private string ResolveEntryName(string path)
		{
			string entryName = ToEntryName(path);
			if (HasEntry(entryName))
			{
				return entryName;
			}
			return null;
		}

		/// <summary>
		/// Entry names carry no leading slash, so "/docProps/core.xml" and "docProps/core.xml" name
		/// the same entry.
		/// </summary>
		private string ToEntryName(string path)
		{
			string entryName = path;
			if (TextHelper2.Matches<string, string>(entryName, "/", 110, 86))
			{
				entryName = EncodingHelper.SubstringFrom(entryName, 1);
			}
			return entryName;
		}

		private TarHeader FindEntry(string entryName)
		{
			// Scans the archiver's entry list in order and compares each file name with Matches;
			// HasEntry and ReplacePartData both rely on this scan.
			ElementList entries = (ElementList)state.Context.ThrowUnspecifiedError();
			for (int i = 0; i < entries.GetCount(); i++)
			{
				TarHeader entry = (TarHeader)entries.GetItem(i);
				if (TextHelper2.Matches<string, string>(entryName, entry.GetFileName(), 184, 143))
				{
					return entry;
				}
			}
			return null;
		}

		private bool HasEntry(string entryName)
		{
			return FindEntry(entryName) != null;
		}

		/// <summary>
		/// Returns the text before the last slash, or "" when that slash is the first character or
		/// there is none; "/word/document.xml" gives "/word" and "/core.xml" gives "".
		/// </summary>
		private string GetPartDirectory(string path)
		{
			int slash = OpeningParenToken.FindLastIndex<string>(path, '/', 162, 'æ');
			if (slash > 0)
			{
				return EncodingHelper.Substring(path, 0, slash);
			}
			return "";
		}

		private string GetPartFileName(string path)
		{
			// Uses the same slash rule, so "/core.xml" also gives "" rather than "core.xml".
			int slash = OpeningParenToken.FindLastIndex<string>(path, '/', 462, 'Ɗ');
			if (slash > 0)
			{
				return EncodingHelper.Substring(path, slash + 1, EncodeStream.GetStringLength<string>(path, 608, 599));
			}
			return "";
		}

		/// <summary>
		/// The archiver's file listing is not passed on.
		/// </summary>
		public void OnFilesListed(int count, string[] names)
		{
		}

		public void OnBlockStart(int code, bool[] flags)
		{
			if (sink != null)
			{
				sink.OnBlockStart(code, flags);
			}
		}

		public void OnEnd(int code)
		{
			if (sink != null)
			{
				sink.OnEnd(code);
			}
		}

		public void OnFileStart(string message, int code, int count, string fileName, bool[] flags)
		{
			if (sink != null)
			{
				// The archiver's file-start message reaches the sink as a status built from
				// message, " File: " and fileName.
				sink.OnStatus(code, TransferPump.ReplaceText<string, string, string>(message, " File: ", fileName, '\t', '\u0002'));
			}
		}

		public void OnEntries(string[] names, bool[] flags)
		{
			if (sink != null)
			{
				sink.OnEntries(names, flags);
			}
		}

		public void ReportProgress(byte[] data, string name, long position, int length)
		{
			// During ReadPart each chunk goes into partBuffer, and a write failure is kept in
			// lastError instead of being thrown; at other times progress goes to the sink.
			if (partBuffer != null)
			{
				try
				{
					partBuffer.Write(data);
				}
				catch (IOException ex)
				{
					lastError = new ConnectionException(ex);
				}
			}
			else if (sink != null)
			{
				sink.OnProgress(data, name, position, length);
			}
		}

		public override void OnResult(int code, string message)
		{
			if (sink != null)
			{
				sink.OnStatus(code, message);
			}
		}

		public void ReportBytes(byte[] data)
		{
			if (sink != null)
			{
				sink.OnData(data);
			}
		}

		public void ReportText(string text)
		{
			if (sink != null)
			{
				sink.OnText(text);
			}
		}

		public void ReportDetail(string name, string value, string extra, bool flag)
		{
			if (sink != null)
			{
				sink.OnTransferStart(name, value, extra, flag);
			}
		}

		public void ReportInfo(string text)
		{
			if (sink != null)
			{
				sink.OnNotice(text);
			}
		}

		public void ReportList(string name, string[] values)
		{
			if (sink != null)
			{
				sink.OnLines(name, values);
			}
		}

		public void ReportWarning(string text)
		{
			if (sink != null)
			{
				sink.OnWarning(text);
			}
		}

		public void ReportStatus(string text)
		{
			if (sink != null)
			{
				sink.OnInfo(text);
			}
		}

		public void ReportError(string text)
		{
			if (sink != null)
			{
				// Text passed in as an error reaches the sink through OnDebug.
				sink.OnDebug(text);
			}
		}

		public void ReportAttribute(string name, string value)
		{
			if (sink != null)
			{
				sink.OnHeader(name, value);
			}
		}

		public void ReportItem(string name, string value, string extra, bool flag)
		{
			if (sink != null)
			{
				sink.OnTransferEnd(name, value, extra, flag);
			}
		}

		public void ReportValue(string name, string value)
		{
			if (sink != null)
			{
				sink.OnNamedValue(name, value);
			}
		}

		// The events of the XmlParser this package listens to.
		void IXmlEventSink.uf(byte[] text) { ReportBytes(text); }
		void IXmlEventSink.uV(string text) { ReportText(text); }
		/// <summary>
		/// Y and B reach the sink as transfer start and transfer end through ReportDetail and
		/// ReportItem.
		/// </summary>
		void IXmlEventSink.Y(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { ReportDetail(namespaceUri, localName, qualifiedName, isEmpty); }
		void IXmlEventSink.uZ(string prefix) { ReportInfo(prefix); }
		void IXmlEventSink.O(int code, string description) { OnResult(code, description); }
		void IXmlEventSink.M(string entity, string[] value) { ReportList(entity, value); }
		void IXmlEventSink.Qi(string text) { ReportWarning(text); }
		void IXmlEventSink.Qu(string text) { ReportStatus(text); }
		void IXmlEventSink.QQ(string text) { ReportError(text); }
		void IXmlEventSink.e(string sectionId, string text) { ReportAttribute(sectionId, text); }
		void IXmlEventSink.B(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { ReportItem(namespaceUri, localName, qualifiedName, isEmpty); }
		void IXmlEventSink.g(string prefix, string uri) { ReportValue(prefix, uri); }
	}
}
