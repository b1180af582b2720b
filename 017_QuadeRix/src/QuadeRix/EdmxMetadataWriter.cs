/*
 * Writes an OData EDMX metadata document into textWriter as items arrive. AddItem sends each item
 * either to the action writer or to the entity set and singleton writer. The first AddItem or
 * WriteEnd call writes the XML prolog and opens the Schema, in the layout chosen by maxVersion.
 * EntityType and ComplexType definitions, and Action definitions at version four and above, go to
 * textWriter at once, while the matching EntityContainer children collect in containerEntries.
 * WriteEnd then writes the container with those entries and closes Schema, DataServices and Edmx,
 * so it must come after the last AddItem.
 */
using System;
using System.Collections;

namespace QuadeRix {
	internal sealed class EdmxMetadataWriter : ODataResponseWriter {
		public InputStream Provider;

		/// <summary>
		/// EntityContainer children (EntitySet, Singleton and import elements) gathered across
		/// AddItem calls. They are held back because the container may only be written after every
		/// type definition, which happens in WriteEnd.
		/// </summary>
		private string containerEntries;

		internal MelmeTro.RSBException LastError;

		/// <summary>
		/// Holds headerWritten, which makes the header appear once, and baseItem, which is filled
		/// from the context when the header is written.
		/// </summary>
		private ScheduledTask.TaskFlags state = new ScheduledTask.TaskFlags();

		public EdmxMetadataWriter() {
			this.state.headerWritten = false;
			this.Provider = null;
			this.state.baseItem = null;
			this.containerEntries = "";
		}

		/// <summary>
		/// If no item was ever added, the header is written here, so the output is still a complete
		/// document with an empty container. m:IsDefaultEntityContainer is only written below
		/// version four, matching the m namespace that the older headers declare.
		/// </summary>
		public override void WriteEnd(ScriptContext context) {
			if (!this.state.headerWritten) {
				this.WriteHeader(context);
			}
			textWriter.Append(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(ODataResponseWriter.TripleIndent, "<EntityContainer Name=\"", this.containerName, "\"", '\u008D', 169));
			if (maxVersion < ODataResponseWriter.VersionFour) {
				textWriter.Append(" m:IsDefaultEntityContainer=\"true\"");
			}
			textWriter.Append(">\r\n");
			textWriter.Append(this.containerEntries);
			textWriter.Append(PathAndCryptoSupport.JoinPaths<string, string>(ODataResponseWriter.TripleIndent, "</EntityContainer>\r\n", 771, 804));
			textWriter.Append(PathAndCryptoSupport.JoinPaths<string, string>(ODataResponseWriter.DoubleIndent, "</Schema>\r\n", 464, 503));
			textWriter.Append(ODataResponseWriter.IndentString + "</edmx:DataServices>\r\n</edmx:Edmx>\r\n");
			this.FlushResponse(context);
		}

		/// <summary>
		/// An odata:type of action goes to WriteAction. Singleton is honoured only above
		/// VersionThree. At lower versions, and for a missing or other type, the item becomes an
		/// EntitySet.
		/// </summary>
		public override void AddItem(ScriptContext context, ChannelInfo item) {
			if (!this.state.headerWritten) {
				this.WriteHeader(context);
			}
			object type = item.GetAttributeValue("odata:type");
			if (type is string && TextHelper2.Matches<string, string>((string)type, "action", 902, 945)) {
				this.WriteAction(context, item);
				return;
			}
			if (type != null && TextHelper2.Matches<string, string>(type as string, "singleton", 599, 608) && maxVersion > ODataResponseWriter.VersionThree) {
				this.WriteEntitySet(context, item, true);
				return;
			}
			this.WriteEntitySet(context, item, false);
		}

		protected internal override void WriteErrorBody(ScriptContext context, MelmeTro.RSBException error) {
			object accessor = ContextFactory.CreateWrapper();
			((IFileAccessor)accessor).CreateResponse().Close();
		}

		/// <summary>
		/// headerWritten is set before the try, so a failure inside still counts as written and the
		/// header is not tried again. A null or empty containerName is replaced by a fixed default,
		/// which also becomes the schema namespace used in qualified names such as
		/// containerName.table.
		/// </summary>
		private void WriteHeader(ScriptContext context) {
			this.state.headerWritten = true;
			try {
				if (this.state.baseItem == null) {
					object baseItem = context.PeekBaseItem();
					this.state.baseItem = baseItem as ChannelInfo;
				}
				if (context.LookupItem(HttpHeaderItem.HttpHeaderName) != null) {
					context.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Type", "application/xml;charset=utf-8");
				}
				if (!(this.containerName != null && EncodeStream.GetStringLength<string>(this.containerName, 842, 893) > 0)) {
					this.containerName = "IxsaRen";
				}
				// Any version at or above VersionFour gets the 4.0 layout, and exactly
				// VersionThree gets the 3.0 layout. Every other value falls to the last layout,
				// which declares DataServiceVersion 2.0.
				if (maxVersion >= ODataResponseWriter.VersionFour) {
					textWriter.Append(TransferPump.ReplaceText<string, string, string>("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<edmx:Edmx Version=\"4.0\" xmlns:edmx=\"http://docs.oasis-open.org/odata/ns/edmx\">\r\n  <edmx:DataServices>\r\n    <Schema Namespace=\"", this.containerName, "\" xmlns=\"http://docs.oasis-open.org/odata/ns/edm\">\r\n", ']', 'V'));
				} else if (maxVersion == ODataResponseWriter.VersionThree) {
					textWriter.Append(TransferPump.ReplaceText<string, string, string>("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<edmx:Edmx Version=\"1.0\" xmlns:edmx=\"http://schemas.microsoft.com/ado/2007/06/edmx\">\r\n  <edmx:DataServices m:DataServiceVersion=\"3.0\" m:MaxDataServiceVersion=\"3.0\" xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\">\r\n    <Schema Namespace=\"", this.containerName, "\" xmlns=\"http://schemas.microsoft.com/ado/2009/11/edm\">\r\n", '\u03CE', '\u03C5'));
				} else {
					textWriter.Append(TransferPump.ReplaceText<string, string, string>("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\r\n<edmx:Edmx Version=\"1.0\" xmlns:edmx=\"http://schemas.microsoft.com/ado/2007/06/edmx\">\r\n    <edmx:DataServices xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\" m:DataServiceVersion=\"2.0\">\r\n        <Schema Namespace=\"", this.containerName, "\" xmlns:d=\"http://schemas.microsoft.com/ado/2007/08/dataservices\" xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\" xmlns=\"http://schemas.microsoft.com/ado/2007/05/edm\">\r\n", '\u0291', '\u029A'));
				}
			}
			catch (MelmeTro.RSBException rSBException) {
				this.WriteError(context, rSBException);
			}
		}

		/// <summary>
		/// Builds one Property element for an EntityType. A key column is always Nullable="false",
		/// whatever isNullable says. An empty size becomes MaxLength="Max", which only string
		/// properties use. Example at version three: name Id, dataType varchar, empty size and
		/// isKey true give a tab and then &lt;Property Name="Id" Type="Edm.String" Nullable="false"
		/// MaxLength="Max" FixedLength="false" /&gt;.
		/// </summary>
		private string BuildProperty(string name, string dataType, string size, string isKey, string isNullable) {
			string maxLength = RsbUtilities.IsNullOrEmpty(size) ? "Max" : size;
			string nullable = TransferEventsBase.EncodeValue<string>(isNullable, '\u0108', 275);
			if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(isKey, '\u007F', 100), "true", 571, 524)) {
				nullable = "false";
			}
			string xml = TransferPump.ReplaceText<string, string, string>("\t<Property Name=\"", name, "\" Type=\"", '\u01D4', '\u01DF');
			string type = EnumParser.TrimText<string>(TransferEventsBase.EncodeValue<string>(dataType, '\u01B5', 430), 850, 856) as string;
			// date and datetime both map to Edm.DateTime. At version four and above Offset is
			// added after it, giving Edm.DateTimeOffset.
			if (TextHelper2.Matches<string, string>(type, "date", 618, 594) || TextHelper2.Matches<string, string>(type, "datetime", 133, 189)) {
				xml = PathAndCryptoSupport.JoinPaths<string, string>(xml, "Edm.DateTime", 344, 383);
				if (maxVersion >= ODataResponseWriter.VersionFour) {
					xml = PathAndCryptoSupport.JoinPaths<string, string>(xml, "Offset", 311, 272);
				}
				xml = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(xml, "\" Nullable=\"", nullable, "\"", '\u03F9', 989);
			}
			else if (TextHelper2.Matches<string, string>(type, "int", 809, 785) || TextHelper2.Matches<string, string>(type, "integer", 151, 175)) {
				xml = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(xml, "Edm.Int32\" Nullable=\"", nullable, "\"", '\u0017', 51);
			}
			else if (TextHelper2.Matches<string, string>(type, "double", 316, 260)) {
				xml = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(xml, "Edm.Double\" Nullable=\"", nullable, "\"", '\u03B4', 912);
			}
			else if (TextHelper2.Matches<string, string>(type, "bool", 502, 462) || TextHelper2.Matches<string, string>(type, "boolean", 852, 876)) {
				// Booleans carry no Nullable attribute.
				xml = PathAndCryptoSupport.JoinPaths<string, string>(xml, "Edm.Boolean\"", 1004, 971);
			}
			else if (TextHelper2.Matches<string, string>(type, "decimal", 768, 824)) {
				xml = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(xml, "Edm.Decimal\" Nullable=\"", nullable, "\"", '\u0210', 564);
			}
			else {
				// Any unrecognised or empty type falls back to Edm.String, the only branch that
				// uses maxLength. FixedLength is only written below version four.
				xml = string.Concat(new string[] { xml, "Edm.String\" Nullable=\"", nullable, "\" MaxLength=\"", maxLength, "\" " });
				if (maxVersion < ODataResponseWriter.VersionFour) {
					xml = string.Concat(xml, "FixedLength=\"false\" ");
				}
			}
			xml = string.Concat(xml, "/>\r\n");
			return xml;
		}

		/// <summary>
		/// Writes one EntityType straight to textWriter and records its EntitySet or Singleton
		/// entry in containerEntries. Column data comes from the parallel attribute lists
		/// odata:cname, odata:iskey, odata:isnullable, odata:cdatatype and odata:csize, read at the
		/// same index, so they must line up. Without an odata:cname list, nothing is written or
		/// recorded.
		/// </summary>
		private void WriteEntitySet(ScriptContext context, ChannelInfo item, bool singleton) {
			object columns = item.FindValues("odata:cname", false);
			string table = (string)item.GetAttributeValue("odata:table");
			string entityType = "";
			string keys = "";
			string properties = "";
			if (columns as UntypedList == null) {
				return;
			}
			// The container entry points at containerName.table. A Singleton uses the Type
			// attribute and an EntitySet uses EntityType. Example: table Orders in container Svc
			// gives <EntitySet Name="Orders" EntityType="Svc.Orders" />.
			this.containerEntries = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] {
				this.containerEntries, ODataResponseWriter.QuadIndent, "<", singleton ? "Singleton" : "EntitySet", " Name=\"", table, "\" ",
				singleton ? "Type" : "EntityType", "=\"", this.containerName, ".", table, "\" />\r\n" }, 610, 605);
			for (int num = 0; num < (columns as UntypedList).CountItems(); num++) {
				// Only the part after the colon in each odata:cname value is used as the column
				// name.
				string column = RsbUtilities.GetPartAfterColon((string)(columns as UntypedList).PeekAt(num));
				string isKey = (string)item.FindValues("odata:iskey", false).GetAt(num);
				string isNullable = (string)item.FindValues("odata:isnullable", false).GetAt(num);
				string dataType = (string)item.FindValues("odata:cdatatype", false).GetAt(num);
				string size = (string)item.FindValues("odata:csize", false).GetAt(num);
				// Key columns are listed as PropertyRef elements inside Key, in column order.
				// Every column, whether a key or not, also becomes a Property.
				if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(isKey, '\u0292', 649), "true", 925, 938)) {
					keys = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { keys, ODataResponseWriter.NewLineIndent, "<PropertyRef Name=\"", column, "\" />\r\n" }, 812, 787);
				}
				properties = PathAndCryptoSupport.JoinPaths<string, string>(properties, this.BuildProperty(column, dataType, size, isKey, isNullable), 932, 899);
			}
			// The element is assembled in schema order: the EntityType opening tag, then Key with
			// the collected refs, then the properties.
			entityType = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(ODataResponseWriter.TripleIndent, "<EntityType Name=\"", table, "\">\r\n", '\u03D7', 1011);
			entityType = TransferPump.ReplaceText<string, string, string>(entityType, ODataResponseWriter.QuadIndent, "<Key>\r\n", '\u00FA', '\u00F1');
			entityType = PathAndCryptoSupport.JoinPaths<string, string>(entityType, keys, 627, 596);
			entityType = entityType + ODataResponseWriter.QuadIndent + "</Key>\r\n";
			entityType = entityType + properties;
			entityType = entityType + ODataResponseWriter.TripleIndent + "</EntityType>\r\n";
			textWriter.Append(entityType);
			this.FlushResponse(context);
		}

		/// <summary>
		/// Describes one action from the parallel parameter lists odata:pname, odata:prequired and
		/// odata:pmode, read at the same index. Modes are compared ignoring case. Input parameters
		/// become Edm.String Parameter elements, output names are gathered for a ComplexType named
		/// after the action plus Output, and any other mode is skipped. If odata:pname is missing,
		/// nothing is written.
		/// </summary>
		private void WriteAction(ScriptContext context, ChannelInfo item) {
			ArrayList names = item.FindValues("odata:pname", false);
			string action = (string)item.GetAttributeValue("odata:action");
			if (names == null) {
				return;
			}
			ArrayList outputs = new UntypedList();
			TextBuilder parameters = new TextBuilder();
			for (int num = 0; num < ((UntypedList)names).CountItems(); num++) {
				string name = (string)((UntypedList)names).PeekAt(num);
				string required = (string)item.FindValues("odata:prequired", false).GetAt(num);
				string mode = (string)item.FindValues("odata:pmode", false).GetAt(num);
				if (TextCodec.EqualsIgnoreCase(mode, "input")) {
					parameters.Append(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(ODataResponseWriter.NewLineIndent, "<Parameter Name=\"", name, "\" Type=\"Edm.String\" ", 'Q', 117));
					// Below version four, parameters get Mode="In". A required value of true makes
					// a parameter Nullable="false".
					if (maxVersion < 4d) {
						parameters.Append("Mode=\"In\" ");
					}
					if (required != null && TextCodec.EqualsIgnoreCase(required, "true")) {
						parameters.Append("Nullable=\"false\" ");
					}
					parameters.Append("/>\r\n");
				}
				else if (TextCodec.EqualsIgnoreCase(mode, "output")) {
					SessionHandler.CollectState<ArrayList, object>((UntypedList)outputs, name, 825, 860);
				}
			}
			if (((UntypedList)outputs).CountItems() > 0) {
				// The ComplexType is written straight into the schema so that the return type
				// naming it exists there. Every output property is typed Edm.String.
				TextBuilder complexType = new TextBuilder(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(ODataResponseWriter.QuadIndent, "<ComplexType Name=\"", action, "Output\">\r\n", '\u018F', 427));
				for (int num2 = 0; num2 < ((UntypedList)outputs).CountItems(); num2++) {
					complexType.Append(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(ODataResponseWriter.NewLineIndent, "<Property Name=\"", (string)((UntypedList)outputs).PeekAt(num2), "\" Type=\"Edm.String\"/>\r\n", '\u01B5', 401));
				}
				complexType.Append(PathAndCryptoSupport.JoinPaths<string, string>(ODataResponseWriter.QuadIndent, "</ComplexType>\r\n", 827, 796));
				textWriter.Append(EdiHelpers.FormatAsString<object>(complexType, '\u00C0', 134));
			}
			// Below version four, the import element in the container holds the parameters itself
			// and names its result in a ReturnType attribute. Example: action Send in container
			// Svc yields ReturnType="Collection(Svc.SendOutput)".
			if (maxVersion < 4d) {
				this.containerEntries = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { this.containerEntries, ODataResponseWriter.QuadIndent, "<", ImportElementName(), " Name=\"", action, "\" " }, 868, 859);
				if (((UntypedList)outputs).CountItems() > 0) {
					this.containerEntries = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { this.containerEntries, "ReturnType=\"Collection(", this.containerName, ".", action, "Output)\"" }, 104, 87);
				}
				this.containerEntries = PathAndCryptoSupport.JoinPaths<string, string>(this.containerEntries, ">\r\n", 210, 245);
				this.containerEntries = TransferPump.ReplaceText<string, string, string>(this.containerEntries, ODataResponseWriter.NewLineIndent, EdiHelpers.FormatAsString<object>(parameters, '\u0283', 709), '\u00B0', '\u00BB');
				this.containerEntries = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { this.containerEntries, ODataResponseWriter.QuadIndent, "</", ImportElementName(), ">\r\n" }, 66, 125);
			}
			else {
				// From version four, the container entry only refers to the action as
				// containerName.action. A separate unbound Action element, holding the parameters
				// and a ReturnType child, is written to the schema.
				this.containerEntries = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] {
					this.containerEntries, ODataResponseWriter.QuadIndent, "<", ImportElementName(), " Name=\"", action, "\" Action=\"",
					this.containerName, ".", action, "\" />\r\n" }, 1019, 964);
				TextBuilder actionXml = new TextBuilder();
				actionXml.Append(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(ODataResponseWriter.QuadIndent, "<Action Name=\"", action, "\" IsBound=\"false\">\r\n", '\u02D1', 757));
				actionXml.Append(EdiHelpers.FormatAsString<object>(parameters, '\u0267', 545));
				if (((UntypedList)outputs).CountItems() > 0) {
					actionXml.Append(string.Concat(new string[] { ODataResponseWriter.NewLineIndent, "<ReturnType Type=\"Collection(", this.containerName, ".", action, "Output)\" />\r\n" }));
				}
				actionXml.Append(ODataResponseWriter.QuadIndent + "</Action>\r\n");
				textWriter.Append(actionXml.ToString());
			}
		}
	}
}
