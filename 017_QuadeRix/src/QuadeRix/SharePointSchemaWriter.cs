/*
 * Builds a SharePoint Business Data Catalog model file (.ect) for one OData table and writes it to
 * the response. ReadExNonRssFlag is the entry point. It reads the table name, title, app name,
 * link and option string from the current item, picks the operation whose attributes list the
 * table's columns, and finds an auth token. It then writes the XML header and calls the Write*
 * helpers in a fixed order, each adding the next part of the nested elements. All helpers append
 * to the shared output buffer and read the shared tableName, settings, operation and keyColumns,
 * so those must be filled first. Flush encodes and sends the buffer, and a failure during
 * generation is turned into an error response by WriteError.
 */
using System;
using MelmeTro;
namespace QuadeRix
{
	/// <summary>
	/// State built by ReadExNonRssFlag is never cleared, apart from output after a flush. A second
	/// call on the same instance would reuse the cached element and add again to settings and
	/// keyColumns.
	/// </summary>
	internal sealed class SharePointSchemaWriter : IProgressHandler, IItemReporter
	{
		/// <summary>
		/// Principal written into every AccessControlEntry by WriteAccessControlList. It is the
		/// claim string for authenticated users, so each entry grants its four BDC rights to any
		/// signed-in user.
		/// </summary>
		private const string AccessPrincipal = "STS|SecurityTokenService|http://sharepoint.microsoft.com/claims/2009/08/isauthenticated|true|http://www.w3.org/2001/XMLSchema#string";

		/// <summary>
		/// Item whose odata:* attributes drive the schema. ReadExNonRssFlag fetches it only while
		/// it is still null.
		/// </summary>
		private ChannelInfo element = null;
		/// <summary>
		/// Buffer that every Write* helper appends to. Flush and WriteError replace it with a fresh
		/// one, so text written before an error is discarded.
		/// </summary>
		private TextBuilder output = new TextBuilder();
		/// <summary>
		/// Options parsed from the odata:sharepoint attribute, keyed by the encoded key text. Later
		/// lookups use lowercase literal keys such as authmode and comparisoncolumn.
		/// </summary>
		private TypedTable<string, string> settings = new TypedTable<string, string>();
		/// <summary>
		/// Supplies the column list, operation.Attributes, that every Write* helper iterates. It
		/// must be set before those helpers run.
		/// </summary>
		private OperationInfo operation = null;

		/// <summary>A list held for its owner (DefaultCryptoProvider's asymmetric algorithm names).</summary>
		internal sealed class ColumnBuffer
		{
			internal System.Collections.IList Items;
		}
		/// <summary>
		/// Columns whose useDefaultCredentials flag is set, keyed by their domain name. These
		/// become the entity identifiers and the key part of the entity URLs.
		/// </summary>
		private ObjectTable keyColumns = new ObjectTable();
		/// <summary>
		/// Table name from odata:table. Method names, entity URLs and the file name are all built
		/// from it.
		/// </summary>
		private string tableName = "";

		public SharePointSchemaWriter()
		{
		}

		/// <summary>
		/// Writes nothing. The whole schema is written and flushed by ReadExNonRssFlag.
		/// </summary>
		public void WriteEnd(ScriptContext context)
		{
		}

		/// <summary>
		/// Sends a two-part error body of the form
		/// rsb:ecode::&lt;code&gt;,rsb:emessage::&lt;message&gt; in place of the schema. Any
		/// partial schema text is dropped because output is replaced first. If this Flush also
		/// fails, its RSBException escapes to the caller.
		/// </summary>
		public void WriteError(ScriptContext context, MelmeTro.RSBException error)
		{
			output = new TextBuilder();
			output.Append("rsb:ecode::" + ConnectionEventSink2.ComposeErrorText<MelmeTro.RSBException>(error, 708, 714)).Append(",");
			output.Append("rsb:emessage::" + error.Message);
			Flush(context);
		}

		/// <summary>
		/// Ignores the item. Columns come from the selected operation, not from added items.
		/// </summary>
		public void AddItem(ScriptContext context, ChannelInfo item)
		{
		}

		/// <summary>
		/// Runs the whole generation. Missing table name is checked first and thrown before the try
		/// block, so it reaches the caller instead of becoming an error response. Errors raised
		/// after the header, such as a missing comparison operation, are written through
		/// WriteError.
		/// </summary>
		public void ReadExNonRssFlag(ScriptContext context)
		{
			if (element == null)
			{
				element = context.PeekBaseItem();
			}
			if (string.IsNullOrEmpty(element.GetAttributeValue("odata:table")))
			{
				throw new MelmeTro.RSBException("GetSharePointSchema", "The table must have a table name.");
			}
			tableName = element.GetAttributeValue("odata:table");
			string fileName = "EvdeFen.ect";
			if (!string.IsNullOrEmpty(tableName))
			{
				fileName = tableName + ".ect";
			}
			// The download name is set only when an HTTP header item exists. For table Orders the
			// header becomes attachment; filename=Orders.ect.
			if (context.LookupItem(HttpHeaderItem.HttpHeaderName) != null)
			{
				context.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Disposition", "attachment; filename=" + fileName);
			}
			// When the Validity stack is not empty, the operation comes from its HelpPageBase
			// entry. Otherwise it is looked up by the item's _opname attribute. If neither yields
			// one, operation stays null.
			if (context.Format.Validity.Depth() > 0)
			{
				HelpPageBase entity = (HelpPageBase)context.Format.Validity.A();
				if (entity != null)
				{
					operation = entity.E();
				}
			}
			else
			{
				string operationName = (string)element.ResolveAttribute("_opname", false);
				if (operationName != null)
				{
					operation = (OperationInfo)context.Format.Operations.Get(operationName);
				}
			}

			string title = "";
			string link = "";
			string appName = "";
			// Keys looked up in settings after ParseSettings has filled it from odata:sharepoint.
			string settingsIdKey = "odataconnectionsettingsid";
			string targetApplicationKey = "targetapplicationid";
			string authModeKey = "authmode";
			IFileAccessor accessor = (IFileAccessor)ContextFactory.CreateWrapper();
			// The token is searched in four places in turn, and the first non-null hit wins: the
			// EvdeFen token item, the MelmeTro token form value, the @-prefixed token item, and
			// finally an @segment in the URL path.
			string token = accessor.CreateRequest().GetItem(ConnectionFieldNames.EvdeFenAuthTokenField);
			if (token == null)
			{
				token = accessor.CreateRequest().GetFormValue(ConnectionFieldNames.MelmeTroAuthTokenField);
			}
			if (token == null)
			{
				token = accessor.CreateRequest().GetItem("@" + ConnectionFieldNames.AuthTokenField);
			}
			if (token == null)
			{
				token = GetTokenFromPath(accessor.CreateRequest());
			}
			if (element != null)
			{
				title = element.GetAttributeValue("odata:title");
				appName = element.GetAttributeValue("odata:appname");
				// The option string is parsed before any settings lookup below. Without it, every
				// optional property falls back to its default, such as PassThrough authentication.
				if (!string.IsNullOrEmpty(element.GetAttributeValue("odata:sharepoint")))
				{
					ParseSettings(element.GetAttributeValue("odata:sharepoint"));
				}
				if (!string.IsNullOrEmpty(element.GetAttributeValue("odata:link")))
				{
					link = element.GetAttributeValue("odata:link");
					int index = link.LastIndexOf("api.torratia/");
					if (index > -1)
					{
						link = TextCodec.Substring(link, 0, index) + "api.torratia/";
					}
					if (!string.IsNullOrEmpty(token))
					{
						link = link + "@" + token + "/";
					}
				}
			}

			output.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n");
			// Attribute values such as appName and title are put into the XML exactly as they
			// stand, with no escaping.
			output.Append("<Model xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" Name=\"" + appName + " OData Schema\" xmlns=\"http://schemas.microsoft.com/windows/2007/BusinessDataCatalog\">\r\n");
			output.Append("  <LobSystems>\r\n");
			output.Append("    <LobSystem Name=\"").Append(appName).Append("\" Type=\"OData\">\r\n");
			output.Append("      <Properties>\r\n");
			// The settings id property is written only when the option string held
			// odataconnectionsettingsid.
			if (settings.ContainsKey(settingsIdKey))
			{
				output.Append("              <Property Name=\"ODataConnectionSettingsId\" Type=\"System.String\">" + settings.Get(settingsIdKey) + "</Property>\r\n");
			}
			output.Append("        <Property Name=\"ODataServiceMetadataUrl\" Type=\"System.String\">").Append(link + "$metadata").Append("</Property>\r\n");
			// Metadata and service authentication both use the authmode setting, or PassThrough
			// when it is absent, so the two always match.
			if (settings.ContainsKey(authModeKey))
			{
				output.Append("       <Property Name=\"ODataServiceMetadataAuthenticationMode\" Type=\"System.String\">" + settings.Get(authModeKey) + "</Property>\r\n");
			}
			else
			{
				output.Append("       <Property Name=\"ODataServiceMetadataAuthenticationMode\" Type=\"System.String\">PassThrough</Property>\r\n");
			}
			output.Append("        <Property Name=\"ODataServicesVersion\" Type=\"System.String\">2.0</Property>\r\n");
			output.Append("        <Property Name=\"AllowInsecureTokenExchange\" Type=\"System.Boolean\">true</Property>\r\n");
			output.Append("      </Properties>\r\n");
			WriteAccessControlList("      ");
			output.Append("      <LobSystemInstances>\r\n");
			output.Append("        <LobSystemInstance Name=\"" + appName + " " + title + "\"> \r\n");
			output.Append("         <Properties>\r\n");
			// Secure Store properties are written only when targetapplicationid was given. Their
			// value becomes SsoApplicationId, and the provider type string is fixed.
			if (settings.ContainsKey(targetApplicationKey))
			{
				output.Append("          <Property Name=\"SsoApplicationId\" Type=\"System.String\">" + settings.Get(targetApplicationKey) + "</Property>\r\n");
				output.Append("          <Property Name=\"SsoProviderImplementation\" Type=\"System.String\">Microsoft.Office.SecureStoreService.Server.SecureStoreProvider, Microsoft.Office.SecureStoreService, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c</Property>\r\n");
			}
			output.Append("          <Property Name=\"ODataServiceUrl\" Type=\"System.String\">" + link + "</Property>\r\n");
			if (settings.ContainsKey(authModeKey))
			{
				output.Append("          <Property Name=\"ODataServiceAuthenticationMode\" Type=\"System.String\">" + settings.Get(authModeKey) + "</Property>\r\n");
			}
			else
			{
				output.Append("          <Property Name=\"ODataServiceAuthenticationMode\" Type=\"System.String\">PassThrough</Property>\r\n");
			}
			output.Append("          <Property Name=\"ODataFormat\" Type=\"System.String\">application/atom+xml</Property>\r\n");
			output.Append("          <Property Name=\"HttpHeaderSetAcceptLanguage\" Type=\"System.Boolean\">true</Property>\r\n");
			output.Append("          <Property Name=\"AllowInsecureTokenExchange\" Type=\"System.Boolean\">true</Property>\r\n");
			output.Append("         </Properties>\r\n");
			output.Append("        </LobSystemInstance>\r\n");
			output.Append("      </LobSystemInstances>\r\n");
			output.Append("      <Entities>\r\n");
			output.Append("        <Entity Name=\"" + title + "\" DefaultDisplayName=\"" + title + "\" Namespace=\"" + appName + " OData Schema\" Version=\"1.0.0.0\" EstimatedInstanceCount=\"2000\">\r\n");
			output.Append("          <Properties>\r\n");
			output.Append("            <Property Name=\"ExcludeFromOfflineClientForList\" Type=\"System.String\">false</Property>\r\n");
			output.Append("          </Properties>\r\n");
			WriteAccessControlList("          ");
			// Inside this block the Write* helpers must run in exactly this order.
			// WriteIdentifiersAndCreator opens the Methods element, the next three each add a
			// whole Method, and WriteDeleter writes the closing tags up to Model. Reordering would
			// produce malformed XML.
			try
			{
				// Key columns must be collected before any helper that calls BuildKeyFilter or
				// walks keyColumns.
				for (int index = 0; index < operation.Attributes.CountItems(); index++)
				{
					ConnectionOptions column = (ConnectionOptions)operation.Attributes.GetAt(index);
					if (column.useDefaultCredentials)
					{
						keyColumns.Set(column.domain, column);
					}
				}
				WriteIdentifiersAndCreator();
				WriteReadSpecific();
				WriteReadAll();
				WriteUpdater();
				WriteDeleter();
				Flush(context);
			}
			catch (MelmeTro.RSBException ex)
			{
				WriteError(context, ex);
			}
		}

		/// <summary>
		/// Returns the text after the @ of the first path segment that Matches accepts against @
		/// and that is longer than one character. The segments come from the raw URL after the file
		/// path. It returns null when nothing beyond the file path remains or no segment qualifies.
		/// </summary>
		private string GetTokenFromPath(IFileInfoReader request)
		{
			string token = null;
			string path = request.GetRawUrl();
			string basePath = request.GetFilePath();
			// The part of the raw URL after the file path is what gets searched. A remainder of
			// length 0 or 1, such as a lone slash, has no segments to search.
			string rest = TextCodec.TailOfString(path, basePath.Length);
			if (rest.Length > 1)
			{
				string[] segments = (string[])TextCodec.SplitSimple(rest, "/");
				for (int index = 0; index < segments.Length; index++)
				{
					string segment = segments[index];
					if (TextHelper2.Matches<string, string>(segment, "@", 645, 701) && segment.Length > 1)
					{
						token = TextCodec.TailOfString(segment, 1);
						break;
					}
				}
			}
			return token;
		}

		/// <summary>
		/// Splits the option string on commas, then splits each pair at its last colon. So a:b:c
		/// gives key a:b and value c. Pairs without a colon, or with an empty key or value, are
		/// skipped.
		/// </summary>
		private void ParseSettings(string value)
		{
			string[] pairs = (string[])FileUtils.SplitByString(value, true, ",");
			for (int index = 0; index < pairs.Length; index++)
			{
				int separator = pairs[index].LastIndexOf(":");
				if (separator < 0)
				{
					continue;
				}
				string key = pairs[index].Substring(0, separator);
				string setting = pairs[index].Substring(separator + 1);
				if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(setting))
				{
					// Only the key is encoded before storing. The value is kept exactly as
					// written, so it later lands in the XML unchanged.
					settings.Put(TransferEventsBase.EncodeValue<string>(key, '»', 160), setting);
				}
			}
		}

		/// <summary>
		/// Writes the same four-right entry for the shared principal. The indent string only aligns
		/// the output and has no effect on meaning. The method is called at system, entity, method
		/// and method-instance level.
		/// </summary>
		private void WriteAccessControlList(string indent)
		{
			output.Append(indent + "<AccessControlList>\r\n");
			output.Append(indent + "  <AccessControlEntry Principal=\"" + AccessPrincipal + "\">\r\n");
			output.Append(indent + "    <Right BdcRight=\"Edit\" />\r\n");
			output.Append(indent + "    <Right BdcRight=\"Execute\" />\r\n");
			output.Append(indent + "    <Right BdcRight=\"SelectableInClients\" />\r\n");
			output.Append(indent + "    <Right BdcRight=\"SetPermissions\" />\r\n");
			output.Append(indent + "  </AccessControlEntry>\r\n");
			output.Append(indent + "</AccessControlList>\r\n");
		}

		private string BuildKeyFilter()
		{
			string keyFilter = "";
			ListCursor keys = (ListCursor)keyColumns.KeyList();
			while (keys.HasNext())
			{
				string key = (string)keys.Next();
				if (keyFilter.Length > 0)
				{
					keyFilter = keyFilter + ", ";
				}
				keyFilter = keyFilter + key + "='@" + key + "'";
			}
			return keyFilter;
		}

		/// <summary>
		/// Writes the Finder method. Its URL limits rows with $top bound to a Limit parameter whose
		/// default is odata:limit, or 500 when that is absent. An optional comparison filter is
		/// added when comparisoncolumn is set.
		/// </summary>
		private void WriteReadAll()
		{
			// For table Order, these give collection Orders, parameter LimitOrders and URL
			// Order?$top=@LimitOrders. With a comparison the URL ends in /?$filter=@Comparison.
			string collectionName = tableName + "s";
			string limitName = "Limit" + collectionName;
			string entityUrl = tableName + "?$top=@Limit" + collectionName;
			string limit = "500";
			string columnKey = "comparisoncolumn";
			string operationKey = "comparisonoperation";
			string valueKey = "comparisonvalue";
			string comparisonOperation = "";
			string comparisonColumn = "";
			string comparisonValue = "";
			bool hasComparison = false;
			if (!string.IsNullOrEmpty(element.GetAttributeValue("odata:limit")))
			{
				limit = element.GetAttributeValue("odata:limit");
			}
			if (settings.ContainsKey(valueKey))
			{
				comparisonValue = settings.Get(valueKey);
			}
			// Setting comparisoncolumn without comparisonoperation throws. ReadExNonRssFlag
			// catches this and sends it through WriteError instead of the schema. A missing
			// comparisonvalue just leaves the default value empty.
			if (settings.ContainsKey(columnKey))
			{
				if (!settings.ContainsKey(operationKey))
				{
					throw new MelmeTro.RSBException("GetSharePointSchema", "ComparisonOperation is required.");
				}
				comparisonOperation = settings.Get(operationKey);
				comparisonColumn = settings.Get(columnKey);
				entityUrl = entityUrl + "/?$filter=@Comparison";
				hasComparison = true;
			}
			output.Append("            <Method Name=\"ReadAll").Append(tableName).Append("\" DefaultDisplayName=\"Read All ").Append(tableName).Append("\" IsStatic=\"false\">\r\n");
			output.Append("              <Properties>\r\n");
			output.Append("                <Property Name=\"ODataEntityUrl\" Type=\"System.String\">/").Append(entityUrl).Append("</Property>\r\n");
			output.Append("              </Properties>\r\n");
			WriteAccessControlList("              ");
			output.Append("              <FilterDescriptors>\r\n");
			output.Append("                <FilterDescriptor Name=\"LimitFilter\" DefaultDisplayName=\"LimitFilter\" Type=\"Limit\"/>\r\n");
			if (hasComparison)
			{
				output.Append("                <FilterDescriptor Name=\"ComparisonFilter\" DefaultDisplayName=\"ComparisonFilter\" Type=\"Comparison\" FilterField=\"" + comparisonOperation + "\">\r\n");
				output.Append("                  <Properties>\r\n");
				output.Append("                    <Property Name=\"Comparator\" Type=\"System.String\">Equals</Property>\r\n");
				output.Append("                  </Properties>\r\n");
				output.Append("                </FilterDescriptor>\r\n");
			}
			output.Append("              </FilterDescriptors>\r\n");
			output.Append("              <Parameters>\r\n");
			output.Append("                <Parameter Name=\"@" + limitName + "\" Direction=\"In\">\r\n");
			output.Append("                  <TypeDescriptor Name=\"" + limitName + "\" DefaultDisplayName=\"" + limitName + "\" TypeName=\"System.Int32\" AssociatedFilter=\"LimitFilter\">\r\n");
			output.Append("                    <Properties>\r\n");
			output.Append("                      <Property Name=\"LogicalOperatorWithPrevious\" Type=\"System.String\">None</Property>\r\n");
			output.Append("                      <Property Name=\"Order\" Type=\"System.String\">0</Property>\r\n");
			output.Append("                    </Properties>\r\n");
			output.Append("                    <DefaultValues>\r\n");
			output.Append("                      <DefaultValue MethodInstanceName=\"ReadAll" + tableName + "\" Type=\"System.Int32\">" + limit + "</DefaultValue>\r\n");
			output.Append("                    </DefaultValues>\r\n");
			output.Append("                  </TypeDescriptor>\r\n");
			output.Append("                </Parameter>\r\n");
			if (hasComparison)
			{
				string filterProperty = "                      <Property Name=\"ODataFilterUrl\" Type=\"System.String\">";
				output.Append("                <Parameter Name=\"@Comparison\" Direction=\"In\">\r\n");
				output.Append("                  <TypeDescriptor Name=\"Comparison\" DefaultDisplayName=\"Comparison\" TypeName=\"System.String\" AssociatedFilter=\"ComparisonFilter\">\r\n");
				output.Append("                    <Properties>\r\n");
				// The operation text picks the OData operator. Each branch is tried in order, and
				// any operation that none of them accept falls back to eq, so the filter is always
				// written.
				if (TextHelper2.Matches<string, string>(comparisonOperation, "=", 9, 62))
				{
					output.Append(filterProperty + comparisonColumn + " eq '@Comparison'</Property>\r\n");
				}
				else if (TextHelper2.Matches<string, string>(comparisonOperation, "!=", 363, 348))
				{
					output.Append(filterProperty + comparisonColumn + " ne '@Comparison'</Property>\r\n");
				}
				else if (TextHelper2.Matches<string, string>(comparisonOperation, ">", 283, 300))
				{
					output.Append(filterProperty + comparisonColumn + " gt '@Comparison'</Property>\r\n");
				}
				else if (TextHelper2.Matches<string, string>(comparisonOperation, ">=", 771, 820))
				{
					output.Append(filterProperty + comparisonColumn + " ge '@Comparison'</Property>\r\n");
				}
				else if (TextHelper2.Matches<string, string>(comparisonOperation, "<", 557, 538))
				{
					output.Append(filterProperty + comparisonColumn + " lt '@Comparison'</Property>\r\n");
				}
				else if (TextHelper2.Matches<string, string>(comparisonOperation, "<=", 420, 403))
				{
					output.Append(filterProperty + comparisonColumn + " le '@Comparison'</Property>\r\n");
				}
				else
				{
					output.Append(filterProperty + comparisonColumn + " eq '@Comparison'</Property>\r\n");
				}
				output.Append("                      <Property Name=\"LogicalOperatorWithPrevious\" Type=\"System.String\">And</Property>\r\n");
				output.Append("                      <Property Name=\"Order\" Type=\"System.String\">0</Property>\r\n");
				output.Append("                    </Properties>\r\n");
				output.Append("                    <DefaultValues>\r\n");
				output.Append("                      <DefaultValue MethodInstanceName=\"ReadAll" + tableName + "\" Type=\"System.String\">" + comparisonValue + "</DefaultValue>\r\n");
				output.Append("                    </DefaultValues>\r\n");
				output.Append("                  </TypeDescriptor>\r\n");
				output.Append("                </Parameter>\r\n");
			}
			// The return descriptor is a collection of DynamicType rows. Each row holds one
			// descriptor per column, written by WriteTypeDescriptors.
			output.Append("                <Parameter Name=\"@" + collectionName + "\" Direction=\"Return\">\r\n");
			output.Append("                  <TypeDescriptor Name=\"" + collectionName + "\" DefaultDisplayName=\"" + collectionName + "\" TypeName=\"Microsoft.BusinessData.Runtime.IDynamicTypeEnumerator\"  IsCollection=\"true\">\r\n");
			output.Append("                    <TypeDescriptors>\r\n");
			output.Append("                      <TypeDescriptor Name=\"" + tableName + "\" DefaultDisplayName=\"" + tableName + "\" TypeName=\"Microsoft.BusinessData.Runtime.DynamicType\">\r\n");
			output.Append("                        <TypeDescriptors>\r\n");
			WriteTypeDescriptors();
			output.Append("                        </TypeDescriptors>\r\n");
			output.Append("                      </TypeDescriptor>\r\n");
			output.Append("                    </TypeDescriptors>\r\n");
			output.Append("                  </TypeDescriptor>\r\n");
			output.Append("                </Parameter>\r\n");
			output.Append("              </Parameters>\r\n");
			output.Append("              <MethodInstances>\r\n");
			output.Append("                <MethodInstance Name=\"ReadAll" + tableName + "\" Type=\"Finder\" Default=\"true\" ReturnParameterName=\"@" + collectionName + "\" ReturnTypeDescriptorPath=\"" + collectionName + "\">\r\n");
			WriteAccessControlList("                  ");
			output.Append("                </MethodInstance>\r\n");
			output.Append("              </MethodInstances>\r\n");
			output.Append("            </Method>\r\n");
		}

		/// <summary>
		/// Writes the Deleter method, which takes one In parameter per key column. It then closes
		/// every element opened since Methods, ending the document with the Model tag, so it must
		/// be the last helper called.
		/// </summary>
		private void WriteDeleter()
		{
			output.Append("            <Method Name=\"Delete").Append(tableName).Append("\" DefaultDisplayName=\"Delete ").Append(tableName).Append("\" IsStatic=\"false\">\r\n");
			output.Append("              <Properties>\r\n");
			string keyFilter = BuildKeyFilter();
			output.Append("                <Property Name=\"ODataEntityUrl\" Type=\"System.String\">/").Append(tableName).Append("(" + keyFilter + ")</Property>\r\n");
			output.Append("              </Properties>\r\n");
			WriteAccessControlList("              ");
			output.Append("              <Parameters>\r\n");
			ListCursor keys = (ListCursor)keyColumns.KeyList();
			while (keys.HasNext())
			{
				string key = (string)keys.Next();
				output.Append("                <Parameter Name=\"@" + key + "\" Direction=\"In\">\r\n");
				// Each key parameter's type comes from GetTypeName. IdentifierName ties it to the
				// matching Identifier written by WriteIdentifiersAndCreator.
				output.Append("                  <TypeDescriptor Name=\"" + key + "\" DefaultDisplayName=\"" + key + "\" TypeName=\"" + GetTypeName((ConnectionOptions)keyColumns.Get(key)) + "\" IdentifierName=\"" + key + "\" />\r\n");
				output.Append("                </Parameter>\r\n");
			}
			output.Append("              </Parameters>\r\n");
			output.Append("              <MethodInstances>\r\n");
			output.Append("                <MethodInstance Name=\"Delete" + tableName + "\" Type=\"Deleter\">\r\n");
			WriteAccessControlList("                  ");
			output.Append("                </MethodInstance>\r\n");
			output.Append("              </MethodInstances>\r\n");
			output.Append("            </Method>\r\n");
			output.Append("          </Methods>\r\n");
			output.Append("        </Entity>\r\n");
			output.Append("      </Entities>\r\n");
			output.Append("    </LobSystem>\r\n");
			output.Append("  </LobSystems>\r\n");
			output.Append("</Model>\r\n");
		}

		/// <summary>
		/// Writes the Updater method on the same keyed URL as ReadSpecific and Delete. Every column
		/// is passed in and marked UpdaterField.
		/// </summary>
		private void WriteUpdater()
		{
			string fieldAttribute = "UpdaterField";
			output.Append("            <Method Name=\"Update").Append(tableName).Append("\" DefaultDisplayName=\"Update ").Append(tableName).Append("\" IsStatic=\"false\">\r\n");
			output.Append("              <Properties>\r\n");
			string keyFilter = BuildKeyFilter();
			output.Append("                <Property Name=\"ODataEntityUrl\" Type=\"System.String\">/").Append(tableName).Append("(" + keyFilter + ")</Property>\r\n");
			output.Append("              </Properties>\r\n");
			WriteAccessControlList("              ");
			output.Append("              <Parameters>\r\n");
			WriteParameters(fieldAttribute);
			output.Append("              </Parameters>\r\n");
			output.Append("              <MethodInstances>\r\n");
			output.Append("                <MethodInstance Name=\"Update" + tableName + "\" Type=\"Updater\">\r\n");
			WriteAccessControlList("                  ");
			output.Append("                </MethodInstance>\r\n");
			output.Append("              </MethodInstances>\r\n");
			output.Append("            </Method>\r\n");
		}

		/// <summary>
		/// Writes the SpecificFinder method. It takes one In parameter per key column and returns a
		/// single DynamicType row with all column descriptors.
		/// </summary>
		private void WriteReadSpecific()
		{
			output.Append("            <Method Name=\"ReadSpecific").Append(tableName).Append("\" DefaultDisplayName=\"Read Specific ").Append(tableName).Append("\" IsStatic=\"false\">\r\n");
			string keyFilter = BuildKeyFilter();
			output.Append("              <Properties>\r\n");
			output.Append("                <Property Name=\"ODataEntityUrl\" Type=\"System.String\">/").Append(tableName).Append("(" + keyFilter + ")</Property>\r\n");
			output.Append("              </Properties>\r\n");
			WriteAccessControlList("              ");
			output.Append("              <Parameters>\r\n");
			ListCursor keys = (ListCursor)keyColumns.KeyList();
			while (keys.HasNext())
			{
				string key = (string)keys.Next();
				output.Append("                <Parameter Name=\"@" + key + "\" Direction=\"In\">\r\n");
				output.Append("                  <TypeDescriptor Name=\"" + key + "\" DefaultDisplayName=\"" + key + "\" TypeName=\"" + GetTypeName((ConnectionOptions)keyColumns.Get(key)) + "\" IdentifierName=\"" + key + "\"/>\r\n");
				output.Append("                </Parameter>\r\n");
			}
			output.Append("                <Parameter Name=\"@" + tableName + "\" Direction=\"Return\">\r\n");
			output.Append("                  <TypeDescriptor Name=\"" + tableName + "\" DefaultDisplayName=\"" + tableName + "\" TypeName=\"Microsoft.BusinessData.Runtime.DynamicType\">\r\n");
			output.Append("                    <TypeDescriptors>\r\n");
			WriteTypeDescriptors();
			output.Append("                    </TypeDescriptors>\r\n");
			output.Append("                  </TypeDescriptor>\r\n");
			output.Append("                </Parameter>\r\n");
			output.Append("              </Parameters>\r\n");
			output.Append("              <MethodInstances>\r\n");
			output.Append("                <MethodInstance Name=\"ReadSpecific" + tableName + "\" Type=\"SpecificFinder\" Default=\"true\" ReturnParameterName=\"@" + tableName + "\" ReturnTypeDescriptorPath=\"" + tableName + "\">\r\n");
			WriteAccessControlList("                  ");
			output.Append("                </MethodInstance>\r\n");
			output.Append("              </MethodInstances>\r\n");
			output.Append("            </Method>\r\n");
		}

		/// <summary>
		/// Writes one Identifier per key column, opens the Methods element that WriteDeleter later
		/// closes, and then writes the Creator method. The Creator posts to /Table, takes all
		/// columns marked CreatorField and returns a full row.
		/// </summary>
		private void WriteIdentifiersAndCreator()
		{
			string creatorName = "Create" + tableName;
			string fieldAttribute = "CreatorField";
			output.Append("          <Identifiers>\r\n");
			ListCursor keys = (ListCursor)keyColumns.KeyList();
			while (keys.HasNext())
			{
				string key = (string)keys.Next();
				output.Append("            <Identifier Name=\"" + key + "\" TypeName=\"" + GetTypeName((ConnectionOptions)keyColumns.Get(key)) + "\" />\r\n");
			}
			output.Append("          </Identifiers>\r\n");
			output.Append("          <Methods>\r\n");
			output.Append("            <Method Name=\"Create").Append(tableName).Append("\" DefaultDisplayName=\"Create ").Append(tableName).Append("\" IsStatic=\"false\">\r\n");
			output.Append("              <Properties>\r\n");
			output.Append("                <Property Name=\"ODataEntityUrl\" Type=\"System.String\">/").Append(tableName).Append("</Property>\r\n");
			output.Append("              </Properties>\r\n");
			WriteAccessControlList("              ");
			output.Append("              <Parameters>\r\n");
			WriteParameters(fieldAttribute);
			output.Append("                <Parameter Name=\"@").Append(creatorName).Append("\" Direction=\"Return\">\r\n");
			output.Append("                  <TypeDescriptor Name=\"").Append(creatorName).Append("\" DefaultDisplayName=\"").Append(creatorName).Append("\" TypeName=\"Microsoft.BusinessData.Runtime.DynamicType\">\r\n");
			output.Append("                    <TypeDescriptors>\r\n");
			WriteTypeDescriptors();
			output.Append("                    </TypeDescriptors>\r\n");
			output.Append("                  </TypeDescriptor>\r\n");
			output.Append("                </Parameter>\r\n");
			output.Append("              </Parameters>\r\n");
			output.Append("              <MethodInstances>\r\n");
			output.Append("                <MethodInstance Name=\"").Append(creatorName).Append("\" Type=\"Creator\" ReturnParameterName=\"@").Append(creatorName).Append("\" ReturnTypeDescriptorPath=\"").Append(creatorName).Append("\">\r\n");
			WriteAccessControlList("                  ");
			output.Append("                </MethodInstance>\r\n");
			output.Append("              </MethodInstances>\r\n");
			output.Append("            </Method>\r\n");
		}

		/// <summary>
		/// Writes one In parameter per column. Key columns also carry IdentifierName, and every
		/// column gets the given field flag (CreatorField or UpdaterField) set to true. Columns
		/// typed datetime or data also get UTC date normalization.
		/// </summary>
		private void WriteParameters(string fieldAttribute)
		{
			for (int index = 0; index < operation.Attributes.CountItems(); index++)
			{
				ConnectionOptions column = (ConnectionOptions)operation.Attributes.GetAt(index);
				string typeName = GetTypeName(column);
				output.Append("                <Parameter Name=\"@").Append(column.domain).Append("\" Direction=\"In\">\r\n");
				output.Append("                  <TypeDescriptor Name=\"").Append(column.domain).Append("\" DefaultDisplayName=\"").Append(column.domain).Append("\" TypeName=\"").Append(typeName).Append("\" ").Append(column.useDefaultCredentials ? "IdentifierName=\"" + column.domain + "\" " : "").Append(fieldAttribute).Append("=\"true\">\r\n");
				if (TextHelper2.Matches<string, string>(column.certificateSubject, "datetime", 191, 136) || TextHelper2.Matches<string, string>(column.certificateSubject, "data", 46, 25))
				{
					output.Append("                    <Interpretation>\r\n");
					output.Append("                      <NormalizeDateTime LobDateTimeMode=\"UTC\"/>\r\n");
					output.Append("                    </Interpretation>\r\n");
				}
				output.Append("                  </TypeDescriptor>\r\n");
				output.Append("                </Parameter>\r\n");
			}
		}

		/// <summary>
		/// Writes one descriptor per column for return types, choosing among three shapes. Columns
		/// typed datetime or data get UTC normalization. Other key columns get IdentifierName and
		/// ReadOnly. All remaining columns get a plain descriptor. A key column of date type takes
		/// the first branch and so carries no IdentifierName.
		/// </summary>
		private void WriteTypeDescriptors()
		{
			for (int index = 0; index < operation.Attributes.CountItems(); index++)
			{
				ConnectionOptions column = (ConnectionOptions)operation.Attributes.GetAt(index);
				string typeName = GetTypeName(column);
				if (TextHelper2.Matches<string, string>(column.certificateSubject, "datetime", 193, 246) || TextHelper2.Matches<string, string>(column.certificateSubject, "data", 623, 600))
				{
					output.Append("                      <TypeDescriptor Name=\"").Append(column.domain).Append("\"").Append(" DefaultDisplayName=\"").Append(column.domain).Append("\" TypeName=\"").Append(typeName).Append("\">\r\n");
					output.Append("                        <Interpretation>\r\n");
					output.Append("                          <NormalizeDateTime LobDateTimeMode=\"UTC\"/>\r\n");
					output.Append("                        </Interpretation>\r\n");
					output.Append("                      </TypeDescriptor>\r\n");
				}
				else if (column.useDefaultCredentials)
				{
					output.Append("                      <TypeDescriptor Name=\"").Append(column.domain).Append("\" DefaultDisplayName=\"").Append(column.domain).Append("\" TypeName=\"").Append(typeName).Append("\" IdentifierName=\"").Append(column.domain).Append("\" ReadOnly=\"true\"").Append(" ></TypeDescriptor>\r\n");
				}
				else
				{
					output.Append("                      <TypeDescriptor Name=\"").Append(column.domain).Append("\" DefaultDisplayName=\"").Append(column.domain).Append("\" TypeName=\"").Append(typeName).Append("\"></TypeDescriptor>\r\n");
				}
			}
		}

		/// <summary>
		/// Encodes the whole buffer to bytes and writes it to configSource, then resets the buffer.
		/// When configSource is null, the bytes are dropped but the buffer is still reset. Any
		/// exception is rethrown as an RSBException whose text includes the cause.
		/// </summary>
		private void Flush(ScriptContext context)
		{
			try
			{
				byte[] data = (byte[])DataCodec.EncodeDefaultAlt(output.ToString());
				if (context.configSource != null)
				{
					context.configSource.uOW(data);
					context.configSource.FlushOut();
				}
				output = new TextBuilder();
			}
			catch (Exception ex)
			{
				throw new MelmeTro.RSBException("rsb:console_repsonse", "Unable to write ect to the response.The write failed because of the following error." + ProtocolException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Maps the column's type text to a .NET type name: int or integer gives System.Int32,
		/// boolean gives System.Boolean, double gives System.Double, datetime or data gives
		/// System.DateTime, and anything else gives System.String. An empty or null type text is
		/// returned unchanged.
		/// </summary>
		private string GetTypeName(ConnectionOptions column)
		{
			string typeName = column.certificateSubject;
			if (!string.IsNullOrEmpty(typeName))
			{
				typeName = TransferEventsBase.EncodeValue<string>(typeName, 'ʁ', 666);
				if (TextHelper2.Matches<string, string>(typeName, "int", 707, 756) || TextHelper2.Matches<string, string>(typeName, "integer", 117, 66))
				{
					typeName = "System.Int32";
				}
				else if (TextHelper2.Matches<string, string>(typeName, "boolean", 695, 640))
				{
					typeName = "System.Boolean";
				}
				else if (TextHelper2.Matches<string, string>(typeName, "double", 61, 10))
				{
					typeName = "System.Double";
				}
				else if (TextHelper2.Matches<string, string>(typeName, "datetime", 611, 596) || TextHelper2.Matches<string, string>(typeName, "data", 614, 593))
				{
					typeName = "System.DateTime";
				}
				else
				{
					typeName = "System.String";
				}
			}
			// Non-key columns with useCompression set are wrapped as nullable, unless their raw
			// type text is string. For example, int becomes System.Nullable`1[System.Int32]. The
			// test uses the raw certificateSubject, not the mapped name.
			if (!column.useDefaultCredentials && column.useCompression && !column.certificateSubject.Equals("string"))
			{
				typeName = "System.Nullable`1[" + typeName + "]";
			}
			return typeName;
		}

    	/// <summary>
    	/// Passes straight to TextReader.Read. It returns the number of characters placed in buffer
    	/// from index onward, at most count, and 0 at the end of the stream.
    	/// </summary>
    	internal static int ReadBlock<T0>(T0 reader, char[] buffer, int index, int count, int key1, int key2) where T0 : System.IO.TextReader
    	{
    		return reader.Read(buffer, index, count);
    	}
    }
}
