/*
 * Keeps a sheet's relationships in three parallel lists: ids in base.bufferB, type URIs in types
 * and targets in targets, all at the same position. They are filled either by AddRelationship or
 * by OnBegin for each Relationship element, which reads its Id, Type and Target options. Ids are
 * looked up case-insensitively, returning the target or the type. GetRelationshipType maps type
 * URIs to the integer codes that FindTargetByType and GetTargetOfTypeAt compare against.
 */
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace QuadeRix
{
	internal sealed class SheetRelationships : SessionBase4
	{
		private const string WorksheetRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet";

		private const string StylesRelType = "schemas.openxmlformats.org/officeDocument/2006/relationships/styles";

		private const string ThemeRelType = "schemas.openxmlformats.org/officeDocument/2006/relationships/theme";

		private const string SharedStringsRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings";

		private const string CommentsRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/comments";

		private const string TableRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/table";

		private const string VmlDrawingRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/vmlDrawing";

		private const string PrinterSettingsRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/printerSettings";

		private const string DrawingRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/drawing";

		private const string ChartRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/chart";

		/// <summary>
		/// These codes are the results of GetRelationshipType; Other (10) is returned for any type
		/// not listed.
		/// </summary>
		public const int Worksheet = 0;

		public const int Styles = 1;

		public const int Theme = 2;

		public const int SharedStrings = 3;

		public const int Comments = 4;

		public const int Table = 5;

		public const int VmlDrawing = 6;

		public const int PrinterSettings = 7;

		public const int Drawing = 8;

		public const int Chart = 9;

		public const int Other = 10;

		private ElementList targets;

		private ElementList types;

		public SheetRelationships()
		{
			// All three lists must stay the same length, since index i in each describes one
			// relationship.
			base.bufferB = null;
			this.types = null;
			this.targets = null;
			base.bufferB = new ElementList();
			this.types = new ElementList();
			this.targets = new ElementList();
		}

		public void AddRelationship(string id, string type, string target)
		{
			SessionHandler.CollectState<ArrayList, object>(base.bufferB, id, 417, 452);
			SessionHandler.CollectState<ArrayList, object>(this.types, type, 300, 329);
			// targets uses Add directly, while the other two lists go through CollectState; all
			// three still gain one item per call.
			this.targets.Add(target);
		}

		public string GetTarget(string id)
		{
			// An empty id throws, and an id that is not found throws as well (code 501), rather
			// than returning null.
			if (EncodingHelper.IsNullOrEmpty(id))
			{
				throw new ConnectionException(501, "The sheet relationship Id is null or empty.");
			}
			for (int i = 0; i < base.bufferB.GetCount(); i++)
			{
				if (EncodingHelper.EqualsIgnoreCaseText(id, (string)base.bufferB.GetItem(i)))
				{
					return (string)this.targets.GetItem(i);
				}
			}
			throw new ConnectionException(501, TransferPump.ReplaceText<string, string, string>("Target of relationship can not be found: ", id, ".", '̧', '̬'));
		}

		/// <summary>
		/// Despite the name, this returns the relationship's Type URI for the id, not its target.
		/// </summary>
		public string FindTarget(string id)
		{
			if (EncodingHelper.IsNullOrEmpty(id))
			{
				throw new ConnectionException(501, "The sheet relationship Id is null or empty.");
			}
			for (int i = 0; i < base.bufferB.GetCount(); i++)
			{
				if (EncodingHelper.EqualsIgnoreCaseText(id, (string)base.bufferB.GetItem(i)))
				{
					return (string)this.types.GetItem(i);
				}
			}
			throw new ConnectionException(501, TransferPump.ReplaceText<string, string, string>("Target of relationship can not be found: ", id, ".", 'Ċ', 'ā'));
		}

		public string FindTargetByType(int type)
		{
			// The first relationship whose type maps to the code wins. For example,
			// FindTargetByType(SharedStrings) returns the Target of the first sharedStrings
			// relationship, and "" if there is none.
			for (int i = 0; i < this.types.GetCount(); i++)
			{
				if (type == this.GetRelationshipType((string)this.types.GetItem(i)))
				{
					return (string)this.targets.GetItem(i);
				}
			}
			return "";
		}

		public string GetId(int index)
		{
			return (string)base.bufferB.GetItem(index);
		}

		/// <summary>
		/// This hides the base GetLastText and returns the number of relationships.
		/// </summary>
		public new int GetLastText()
		{
			return base.bufferB.GetCount();
		}

		public string GetTargetOfTypeAt(int index, int type)
		{
			// This returns null when the type at that position has another code; index must lie
			// within the lists.
			if (this.GetRelationshipType((string)this.types.GetItem(index)) == type)
			{
				return (string)this.targets.GetItem(index);
			}
			return null;
		}

		private int GetRelationshipType(string type)
		{
			// The checks run in order and the first match decides the code. Chart is compared with
			// string.Equals, an exact and case-sensitive match.
			if (TextHelper2.Matches<string, string>(type, CommentsRelType, 131, 180))
			{
				return Comments;
			}
			if (TextHelper2.Matches<string, string>(type, TableRelType, 784, 807))
			{
				return Table;
			}
			if (TextHelper2.Matches<string, string>(type, SharedStringsRelType, 532, 547))
			{
				return SharedStrings;
			}
			if (TextHelper2.Matches<string, string>(type, StylesRelType, 770, 821))
			{
				return Styles;
			}
			if (TextHelper2.Matches<string, string>(type, ThemeRelType, 790, 801))
			{
				return Theme;
			}
			if (TextHelper2.Matches<string, string>(type, ThemeRelType, 322, 373))
			{
				return Theme;
			}
			if (TextHelper2.Matches<string, string>(type, VmlDrawingRelType, 800, 791))
			{
				return VmlDrawing;
			}
			if (TextHelper2.Matches<string, string>(type, PrinterSettingsRelType, 123, 76))
			{
				return PrinterSettings;
			}
			if (TextHelper2.Matches<string, string>(type, DrawingRelType, 133, 178))
			{
				return Drawing;
			}
			if (type.Equals(ChartRelType))
			{
				return Chart;
			}
			return Other;
		}

		protected internal override void OnBegin(string prefix, string localName, string qName, bool hasAttributes)
		{
			if (TextHelper2.Matches<string, string>(localName, "Relationship", 521, 574))
			{
				// The three options are appended together so the parallel lists stay aligned.
				SessionHandler.CollectState<ArrayList, object>(base.bufferB, this.GetOption("Id"), 234, 143);
				SessionHandler.CollectState<ArrayList, object>(this.types, this.GetOption("Type"), 761, 668);
				this.targets.Add(this.GetOption("Target"));
			}
		}

		protected internal override void OnEnd(string prefix, string localName, string qName, bool hasAttributes)
		{
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct CryptoContext
		{
			internal string keyText;

			internal TlsHmac keyInfo;

			internal byte[] salt;

			internal SymmetricAlgorithm algorithm;

			internal ICryptoTransform encryptor;

			internal ICryptoTransform decryptor;
		}
		/// <summary>
		/// Stores value in entry.dwfNetProtocols.
		/// </summary>
		internal static void SetNetProtocols<T0>(T0 entry, int value, int key, char seed) where T0 : nsoftware.Sys.Internal.Public.RASENTRY { entry.dwfNetProtocols = value; }
	}
}
