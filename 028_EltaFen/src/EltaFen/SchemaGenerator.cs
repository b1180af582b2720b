/*
 * Builds an XML Model document for an OData table and writes it to the response as a downloadable
 * .ect file. GenerateSchema reads the request item, the table name, a comma-separated settings
 * string and an auth token. It then writes the LobSystem and instance headers and records
 * identifier fields in writerBuffer.Prologue. The per-operation writers follow in a fixed order:
 * identifiers and Create, ReadSpecific, ReadAll, Update and Delete. The last of these closes every
 * open element. All writers share the output buffer, tableName, settings and the field list in
 * writerBuffer.NamespaceAttributes, and any RSBException raised along the way is turned into an
 * "rsb:ecode::…,rsb:emessage::…" error body instead of the XML.
 */
using System;
using System.Security;
using System.Collections;

using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel;

using MelmeTro;

namespace EltaFen {
  /// <summary>
  /// The generator keeps per-request state in fields, so one instance builds one document at a
  /// time, and GenerateSchema must run before any Write method.
  /// </summary>
  internal sealed class SchemaGenerator : EntryCollection, FeedBase {
    /// <summary>
    /// input is the request item; output accumulates the XML text; settings holds lowercased
    /// key/value pairs from odata:sharepoint; writerBuffer.NamespaceAttributes supplies the field
    /// list and writerBuffer.Prologue maps identifier names to their fields.
    /// </summary>
    private FeedData input; private TextBuffer output; private PropertyMap<string, string> settings; private string tableName; private AtomFeedWriter.WriterBuffer writerBuffer;
    public void HandleRequest(BusContext context) {}
    /// <summary>
    /// Replaces the output buffer, discarding any partly written XML, so the response holds only
    /// the error code and message separated by a comma.
    /// </summary>
    public void WriteErrorResponse(BusContext context, MelmeTro.RSBException exception) {
      this.output = new TextBuffer();
      this.output.Append(EventDispatcher.JoinPair<string, string>("rsb:ecode::", MelmeTro.FeedOps.Union.A<RSBException>(exception, 266, 330), 515, 583)).Append(",");
      this.output.Append("rsb:emessage::" + ProxyChannel.GetErrorMessage<RSBException>(exception, 302, 379));
      this.WriteResponse(context);
    }
    /// <summary>
    /// Runs the whole generation: validate the table, set the download header, pick the field list,
    /// resolve the token and service URL, then emit the document in element order.
    /// </summary>
    public void GenerateSchema(BusContext context) {
      // input is taken from the context only while the field is still null, so later calls on the
      // same instance reuse the first item.
      if (this.input == null) this.input = context.PeekItem();
      // A blank odata:table stops the request before anything is written, because every method
      // name, URL and descriptor is built from tableName.
      if (LogSettings.EX(input.o("odata:table"))) throw new RSBException("GetSharePointSchema", "The table must have a table name.");
      this.tableName = input.o("odata:table");
      Object fileName = "EvdeFen.ect";
      // For a table named Orders the attachment name becomes Orders.ect; EvdeFen.ect stays only
      // when tableName tests as empty.
      if (!LogSettings.EX(tableName)) fileName = EventDispatcher.JoinPair<string, string>(tableName, ".ect", 954, 1022);
      // Sets Content-Disposition to "attachment; filename=<name>" on the item that FindItem("")
      // returns, so the browser saves the body as a file; nothing is set when FindItem returns
      // null.
      if ((context.FindItem("")) != null) (context.FindItem("")).yO("Content-Disposition", EventDispatcher.JoinPair<string, string>("attachment; filename=", (string) fileName, 9, 77));
      // The field list comes from the TemplateResult in context.Options.I when its Q() count is
      // positive; otherwise it is looked up by the request's _opname value. Either way it must be
      // set before the identifier loop below reads its Attributes.
      if (context.Options.I.Q() > 0) { TemplateResult item = (TemplateResult)context.Options.I.m(); if ((object) item != null) this.writerBuffer.NamespaceAttributes = ((TemplateResult)item).v() as OperationInfo; }
      else { object title = input.yC("_opname", false); if ((string) title != null) { this.writerBuffer.NamespaceAttributes = (OperationInfo) context.Options.k.X((string) title);}}
      // These keys are lowercase because ParseSettings lowercases every key it stores, so lookups
      // only match in this form.
      object oT = ""; object url = ""; object lobName = ""; string settingsIdKey = "odataconnectionsettingsid"; string appIdKey = "targetapplicationid"; string authModeKey = "authmode";
      object uP = SessionHost.W();
      // The token is sought in a fixed order, three session keys and then the request path, and
      // each later attempt runs only while the value so far is not a string.
      object pw = (uP as Session).qD().Tq(AuthKeys.EvdefenAuthToken); if (pw as string == null) pw = ((Session) uP).qD().Ty(AuthKeys.MelmeTroAuthToken); if (pw as string == null) pw = ((Session) uP).qD().Tq("@" + AuthKeys.AuthToken); if ((string) pw == null) pw = GetAuthTokenFromPath((uP as Session).qD());
      if (input != null) {
        oT = input.o("odata:title");
        lobName = input.o("odata:appname");
        // Settings are parsed before any XML is written because the connection id, auth mode and
        // SSO properties below depend on them.
        if (!LogSettings.EX(input.o("odata:sharepoint"))) { object bn = input.o("odata:sharepoint"); ParseSettings((string) bn);}
        if (!LogSettings.EX(input.o("odata:link"))) {
          url = input.o("odata:link");
          int lI = AesFeedbackTransform.CompareStrings<string, string>(url as string, "api.torratia/", 169, 228);
          if (lI > -1) url = EventDispatcher.JoinPair<string, string>(ByteConverter.SubstringRange((object) url as string, 0, lI), "api.torratia/", 335, 267);
          // Runs only when a token was found, and its result replaces url for both the metadata
          // URL and the service URL.
          if (!LogSettings.EX(pw as string)) url = MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>((string) url, "@", pw as string, "/", 623, 'ɠ');
        }
      }
      // The Model and LobSystem names both come from odata:appname, so for appname Sales the model
      // is named "Sales OData Schema".
      this.output.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" + AttributeEncoder.JoinText<string, string, string>("<Model xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" Name=\"", (string) lobName, " OData Schema\" xmlns=\"http://schemas.microsoft.com/windows/2007/BusinessDataCatalog\">\r\n", '˛', 653) + "  <LobSystems>\r\n" + "    <LobSystem Name=\"").Append((object) lobName as string).Append("\" Type=\"OData\">\r\n" + "      <Properties>\r\n");
      // The connection settings id property is written only when the settings string contained
      // odataconnectionsettingsid.
      if (AesDecryptStream.TableHasKey<object, Hashtable>(this.settings, (object) settingsIdKey as string, '̦', 781)) this.output.Append("              <Property Name=\"ODataConnectionSettingsId\" Type=\"System.String\">" + this.settings.t((string) settingsIdKey) + "</Property>\r\n");
      this.output.Append("        <Property Name=\"ODataServiceMetadataUrl\" Type=\"System.String\">").Append(EventDispatcher.JoinPair<string, string>((string) url, "$metadata", 913, 981)).Append("</Property>\r\n");
      // Without an authmode setting the metadata endpoint falls back to PassThrough; the service
      // endpoint below uses the same key and the same default.
      if (AesDecryptStream.TableHasKey<object, Hashtable>(this.settings, authModeKey as string, 'ō', 358)) this.output.Append("       <Property Name=\"ODataServiceMetadataAuthenticationMode\" Type=\"System.String\">" + this.settings.t((string) authModeKey) + "</Property>\r\n");
      else this.output.Append("       <Property Name=\"ODataServiceMetadataAuthenticationMode\" Type=\"System.String\">PassThrough</Property>\r\n");
      // The same four rights granted to the authenticated-users claim are repeated on the entity
      // and on every method and method instance below.
      this.output.Append("        <Property Name=\"ODataServicesVersion\" Type=\"System.String\">2.0</Property>\r\n" + "        <Property Name=\"AllowInsecureTokenExchange\" Type=\"System.Boolean\">true</Property>\r\n" + "      </Properties>\r\n" + "      <AccessControlList>\r\n" + "        <AccessControlEntry Principal=\"STS|SecurityTokenService|http://sharepoint.microsoft.com/claims/2009/08/isauthenticated|true|http://www.w3.org/2001/XMLSchema#string\">\r\n" + "          <Right BdcRight=\"Edit\" />\r\n" + "          <Right BdcRight=\"Execute\" />\r\n" + "          <Right BdcRight=\"SelectableInClients\" />\r\n" + "          <Right BdcRight=\"SetPermissions\" />\r\n" + "        </AccessControlEntry>\r\n" + "      </AccessControlList>\r\n" + "      <LobSystemInstances>\r\n");
      // The instance name joins appname and title with a space, e.g. "Sales Orders".
      this.output.Append("        <LobSystemInstance Name=\"").Append((object) lobName as string).Append(" ").Append((object) oT as string).Append("\"> \r\n");
      this.output.Append("         <Properties>\r\n");
      // The SSO application id and its provider class are written together, and only when
      // targetapplicationid is present.
      if (AesDecryptStream.TableHasKey<object, Hashtable>(this.settings, (string) appIdKey, 'ɖ', 637)) { this.output.Append("          <Property Name=\"SsoApplicationId\" Type=\"System.String\">" + this.settings.t(appIdKey as string) + "</Property>\r\n");
        this.output.Append("          <Property Name=\"SsoProviderImplementation\" Type=\"System.String\">Microsoft.Office.SecureStoreService.Server.SecureStoreProvider, Microsoft.Office.SecureStoreService, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c</Property>\r\n");
      }
      // ODataServiceUrl is the same url as the metadata URL but without the $metadata suffix.
      this.output.Append("          <Property Name=\"ODataServiceUrl\" Type=\"System.String\">" + (string) url + "</Property>\r\n");
      if (ContextSettingHandler.HashtableContains<Hashtable, object>(this.settings, (string) authModeKey, 212, 140)) this.output.Append("          <Property Name=\"ODataServiceAuthenticationMode\" Type=\"System.String\">" + this.settings.t((object) authModeKey as string) + "</Property>\r\n");
      else this.output.Append("          <Property Name=\"ODataServiceAuthenticationMode\" Type=\"System.String\">PassThrough</Property>\r\n");
      this.output.Append("          <Property Name=\"ODataFormat\" Type=\"System.String\">application/atom+xml</Property>\r\n" + "          <Property Name=\"HttpHeaderSetAcceptLanguage\" Type=\"System.Boolean\">true</Property>\r\n" + "          <Property Name=\"AllowInsecureTokenExchange\" Type=\"System.Boolean\">true</Property>\r\n" + "         </Properties>\r\n" + "        </LobSystemInstance>\r\n" + "      </LobSystemInstances>\r\n" + "      <Entities>\r\n");
      // The entity takes both its name and its display name from odata:title, and its namespace
      // matches the Model name.
      this.output.Append("        <Entity Name=\"").Append((object) oT as string).Append("\" DefaultDisplayName=\"").Append((object) oT as string).Append("\" Namespace=\"").Append((object) lobName as string).Append(" OData Schema\" Version=\"1.0.0.0\" EstimatedInstanceCount=\"2000\">\r\n");
      this.output.Append("          <Properties>\r\n");
      this.output.Append("            <Property Name=\"ExcludeFromOfflineClientForList\" Type=\"System.String\">false</Property>\r\n");
      this.output.Append("          </Properties>\r\n");
      // This entity-level access control list grants the same four rights as the LobSystem list.
      this.output.Append("          <AccessControlList>\r\n");
      this.output.Append("            <AccessControlEntry Principal=\"STS|SecurityTokenService|http://sharepoint.microsoft.com/claims/2009/08/isauthenticated|true|http://www.w3.org/2001/XMLSchema#string\">\r\n");
      this.output.Append("              <Right BdcRight=\"Edit\" />\r\n");
      this.output.Append("              <Right BdcRight=\"Execute\" />\r\n");
      this.output.Append("              <Right BdcRight=\"SelectableInClients\" />\r\n");
      this.output.Append("              <Right BdcRight=\"SetPermissions\" />\r\n");
      this.output.Append("            </AccessControlEntry>\r\n");
      this.output.Append("          </AccessControlList>\r\n");
      // Every Recursive field is registered in Prologue under its Separator name. This must happen
      // before the writers below, because they read identifiers only from Prologue.
      try { for (int bi = 0; bi < this.writerBuffer.NamespaceAttributes.Attributes.t();bi++) {
        object field = (FilterOptions)this.writerBuffer.NamespaceAttributes.Attributes.v(bi);
        if (((FilterOptions)field).Recursive) { this.writerBuffer.Prologue.p(((FilterOptions)field).Separator, (FilterOptions)field);}
      }
      // The order is fixed. The first writer emits <Identifiers> and opens <Methods>, and the
      // Delete writer closes Methods, Entity, Entities, LobSystem, LobSystems and Model, so Delete
      // must stay last.
      this.WriteIdentifiersAndCreateMethod(); this.WriteReadSpecificMethod(); this.WriteReadAllMethod(); this.WriteUpdateMethod(); this.WriteDeleteMethod();
      this.WriteResponse(context);
      } catch (RSBException e5) { object error = e5; this.WriteErrorResponse((BusContext) context, (RSBException) error as RSBException);}
    }
    private string GetAuthTokenFromPath(Channel channel) { IEnumerable ai = null; ICloneable an = channel.qK(); IEnumerable url = channel.qg(); ICloneable server = ByteConverter.SubstringFrom((object)an as string, ConnectionBase.MeasureLength<string>((object)url as string, 851, '͇'));
      // The scan runs only when more than one character remains. Only the first segment that
      // starts with "@" and is longer than one character counts, and a lone "@" is ignored.
      if (ConnectionBase.MeasureLength<string>((string) server, 681, 'ʽ') > 1) { Array parts = ByteConverter.SplitStringArray((string) server, "/"); for (int i = 0; i < ((string[])parts).Length; i++) { IEnumerable item = ((string[])parts)[i]; if (CertificateCodec2.StartsWithText<string, string>((string) item, "@", 386, 396) && ConnectionBase.MeasureLength<string>((string) item, 674, 'ʶ') > 1) { ai = ByteConverter.SubstringFrom((object)item as string, 1); break; }}}
      // Returns null when no such segment exists, which leaves pw null and skips the URL step in
      // GenerateSchema.
      IEquatable<string> token = (string) ai; return (string) token; }
    /// <summary>
    /// Parses "key:value" pairs separated by commas. "AuthMode:Windows,TargetApplicationId:App1"
    /// stores authmode=Windows and targetapplicationid=App1.
    /// </summary>
    private void ParseSettings(string text) { Array entries = LogSettings.wc(text, true, ","); for (int index = 0;index < ((string[])entries).Length;index++) { string entry = ((string[])entries)[index];int separatorIndex = AesFeedbackTransform.CompareStrings<string, string>((object)entry as string, ":", 74, 7);
      // The key is the text before the ':' position and the value is everything after it, so a
      // value such as a URL with its own colons stays whole.
      IEnumerable key = MelmeTro.FileOps.Copy.TakeSubstring<string>(((string[])entries)[index], 0, separatorIndex, 6, 'x'); IEquatable<string> value = RdnSequenceAdapter.SubstringFrom<string>((object)entry as string, separatorIndex + 1, 'Ć', 'Ť');
      // Pairs with an empty key or value are dropped. Keys are lowercased so that they match the
      // lowercase lookup keys in GenerateSchema.
      if (!(LogSettings.EX((string) key) || LogSettings.EX((string) value))) this.settings.t(ObjectStack.ToLowerText<string>((string)key,17,44),(string) value);
    }}
    public void Configure(BusContext context, FeedData entry) {}
    private void WriteReadAllMethod() { ICloneable collectionName = EventDispatcher.JoinPair<string, string>(tableName, "s", 677, 737); IEnumerable limit = EventDispatcher.JoinPair<string, string>("Limit", (object)collectionName as string, 377, 317); IComparable can = AttributeEncoder.JoinText<string, string, string>(tableName, "?$top=@Limit", (string) collectionName, 'ϙ', 911); IComparable<string> limit2 = "500";
      ICloneable column = "comparisoncolumn"; IComparable<string> operation = "comparisonoperation"; IEnumerable value = "comparisonvalue"; IComparable<string> oa = ""; IConvertible standup = ""; IConvertible standup2 = "";
      bool c9 = false; if (!LogSettings.EX((string) this.input.o("odata:limit"))) limit2 = this.input.o("odata:limit");
      // The comparison default value is taken from comparisonvalue and stays empty when that key
      // is absent.
      if (AesDecryptStream.TableHasKey<object, Hashtable>(this.settings, (object) value as string, 'Ή', 930)) standup2 = this.settings.t(value as string);
      // A comparison filter is used only when comparisoncolumn is set, and then
      // comparisonoperation becomes mandatory. The URL gains "/?$filter=@Comparison", and c9 makes
      // the filter descriptor and parameter below appear.
      if (AesDecryptStream.TableHasKey<object, Hashtable>(this.settings, column as string, 'ū', 320)) { if (!AesDecryptStream.TableHasKey<object, Hashtable>(this.settings, (string) operation, 'ɚ', 625)) throw new RSBException("GetSharePointSchema", "ComparisonOperation is required."); oa = this.settings.t(operation as string); standup = this.settings.t(column as string); can = EventDispatcher.JoinPair<string, string>(can as string, "/?$filter=@Comparison", 204, 136); c9 = true; }
      this.output.Append("            <Method Name=\"ReadAll").Append(tableName).Append("\" DefaultDisplayName=\"Read All ").Append(tableName).Append("\" IsStatic=\"false\">\r\n" + "              <Properties>\r\n" + "                <Property Name=\"ODataEntityUrl\" Type=\"System.String\">/").Append((object) can as string).Append("</Property>\r\n");
      this.output.Append("              </Properties>\r\n" + "              <AccessControlList>\r\n" + "                <AccessControlEntry Principal=\"STS|SecurityTokenService|http://sharepoint.microsoft.com/claims/2009/08/isauthenticated|true|http://www.w3.org/2001/XMLSchema#string\">\r\n" + "                  <Right BdcRight=\"Edit\" />\r\n" + "                  <Right BdcRight=\"Execute\" />\r\n" + "                  <Right BdcRight=\"SelectableInClients\" />\r\n" + "                  <Right BdcRight=\"SetPermissions\" />\r\n" + "                </AccessControlEntry>\r\n" + "              </AccessControlList>\r\n" + "              <FilterDescriptors>\r\n" + "                <FilterDescriptor Name=\"LimitFilter\" DefaultDisplayName=\"LimitFilter\" Type=\"Limit\"/>\r\n");
      // The comparison filter descriptor is written only with c9, so each filter descriptor here
      // has a matching parameter below that names it in AssociatedFilter.
      if (c9) { this.output.Append(AttributeEncoder.JoinText<string, string, string>("                <FilterDescriptor Name=\"ComparisonFilter\" DefaultDisplayName=\"ComparisonFilter\" Type=\"Comparison\" FilterField=\"", (object) oa as string, "\">\r\n", 'Ư', 505) + "                  <Properties>\r\n" + "                    <Property Name=\"Comparator\" Type=\"System.String\">Equals</Property>\r\n" + "                  </Properties>\r\n" + "                </FilterDescriptor>\r\n");
      }
      this.output.Append("              </FilterDescriptors>\r\n" + "              <Parameters>\r\n");
      // The limit parameter is an Int32 tied to LimitFilter, and its default value is limit2 for
      // the ReadAll method instance.
      this.output.Append(AttributeEncoder.JoinText<string, string, string>("                <Parameter Name=\"@", (string)limit, "\" Direction=\"In\">\r\n", '˻', 685) + "                  <TypeDescriptor Name=\"").Append((object) limit as string).Append("\" DefaultDisplayName=\"").Append((object) limit as string).Append("\" TypeName=\"System.Int32\" AssociatedFilter=\"LimitFilter\">\r\n" + "                    <Properties>\r\n" + "                      <Property Name=\"LogicalOperatorWithPrevious\" Type=\"System.String\">None</Property>\r\n" + "                      <Property Name=\"Order\" Type=\"System.String\">0</Property>\r\n" + "                    </Properties>\r\n" + "                    <DefaultValues>\r\n");
      this.output.Append("                      <DefaultValue MethodInstanceName=\"ReadAll").Append(tableName).Append("\" Type=\"System.Int32\">").Append((object) limit2 as string).Append("</DefaultValue>\r\n" + "                    </DefaultValues>\r\n" + "                  </TypeDescriptor>\r\n" + "                </Parameter>\r\n");
      if (c9) { this.output.Append("                <Parameter Name=\"@Comparison\" Direction=\"In\">\r\n" + "                  <TypeDescriptor Name=\"Comparison\" DefaultDisplayName=\"Comparison\" TypeName=\"System.String\" AssociatedFilter=\"ComparisonFilter\">\r\n" + "                    <Properties>\r\n");
        // The operator maps to an OData filter verb: = eq, != ne, > gt, >= ge, < lt, <= le. Any
        // other text falls back to eq, so column Status with "!=" yields "Status ne
        // '@Comparison'".
        if (S3FileService.S3Location.StringEquals<string, string>((string) oa as string, "=", 582, 572)) this.output.Append(AttributeEncoder.JoinText<string, string, string>("                      <Property Name=\"ODataFilterUrl\" Type=\"System.String\">", (object) standup as string, " eq '@Comparison'</Property>\r\n", 'Ő', 262));
        else if (S3FileService.S3Location.StringEquals<string, string>((string) oa as string, "!=", 585, 563)) this.output.Append(AttributeEncoder.JoinText<string, string, string>("                      <Property Name=\"ODataFilterUrl\" Type=\"System.String\">", (object) standup as string, " ne '@Comparison'</Property>\r\n", 'ʿ', 745));
        else if (S3FileService.S3Location.StringEquals<string, string>((string) oa as string, ">", 8, 114)) this.output.Append(AttributeEncoder.JoinText<string, string, string>("                      <Property Name=\"ODataFilterUrl\" Type=\"System.String\">", (object) standup as string, " gt '@Comparison'</Property>\r\n", 'Ý', 139));
        else if (S3FileService.S3Location.StringEquals<string, string>((string) oa as string, ">=", 947, 969)) this.output.Append(AttributeEncoder.JoinText<string, string, string>("                      <Property Name=\"ODataFilterUrl\" Type=\"System.String\">", (object) standup as string, " ge '@Comparison'</Property>\r\n", 'Ǖ', 387));
        else if (S3FileService.S3Location.StringEquals<string, string>((string) oa as string, "<", 874, 784)) this.output.Append(AttributeEncoder.JoinText<string, string, string>("                      <Property Name=\"ODataFilterUrl\" Type=\"System.String\">", (object) standup as string, " lt '@Comparison'</Property>\r\n", 'Ǣ', 436));
        else if (S3FileService.S3Location.StringEquals<string, string>((string) oa as string, "<=", 539, 609)) this.output.Append(AttributeEncoder.JoinText<string, string, string>("                      <Property Name=\"ODataFilterUrl\" Type=\"System.String\">", (object) standup as string, " le '@Comparison'</Property>\r\n", 'ˣ', 693));
        else this.output.Append(AttributeEncoder.JoinText<string, string, string>("                      <Property Name=\"ODataFilterUrl\" Type=\"System.String\">", (object) standup as string, " eq '@Comparison'</Property>\r\n", 'ʀ', 726));
        // The comparison parameter is joined to the limit with And and carries the comparisonvalue
        // setting as its default.
        this.output.Append("                      <Property Name=\"LogicalOperatorWithPrevious\" Type=\"System.String\">And</Property>\r\n" + "                      <Property Name=\"Order\" Type=\"System.String\">0</Property>\r\n" + "                    </Properties>\r\n" + "                    <DefaultValues>\r\n");
        this.output.Append("                      <DefaultValue MethodInstanceName=\"ReadAll").Append(tableName).Append("\" Type=\"System.String\">").Append((object) standup2 as string).Append("</DefaultValue>\r\n" + "                    </DefaultValues>\r\n" + "                  </TypeDescriptor>\r\n" + "                </Parameter>\r\n");}
      // The Finder returns an enumerator collection named after collectionName, and each element
      // is a DynamicType named after the table.
      this.output.Append(AttributeEncoder.JoinText<string, string, string>("                <Parameter Name=\"@", (string) collectionName, "\" Direction=\"Return\">\r\n", 'ϴ', 930) + "                  <TypeDescriptor Name=\"").Append((object) collectionName as string).Append("\" DefaultDisplayName=\"").Append((object) collectionName as string).Append("\" TypeName=\"Microsoft.BusinessData.Runtime.IDynamicTypeEnumerator\"  IsCollection=\"true\">\r\n" + "                    <TypeDescriptors>\r\n");
      this.output.Append("                      <TypeDescriptor Name=\"").Append(tableName).Append("\" DefaultDisplayName=\"").Append(tableName).Append("\" TypeName=\"Microsoft.BusinessData.Runtime.DynamicType\">\r\n" + "                        <TypeDescriptors>\r\n");
      // Writes the same field descriptors that ReadSpecific and Create return, so all three
      // describe an entity the same way.
      this.WriteTypeDescriptors();
      this.output.Append("                        </TypeDescriptors>\r\n" + "                      </TypeDescriptor>\r\n" + "                    </TypeDescriptors>\r\n" + "                  </TypeDescriptor>\r\n" + "                </Parameter>\r\n" + "              </Parameters>\r\n" + "              <MethodInstances>\r\n");
      // The Finder instance is marked Default and points its return path at the collection
      // descriptor written above.
      this.output.Append("                <MethodInstance Name=\"ReadAll" + tableName + "\" Type=\"Finder\" Default=\"true\" ReturnParameterName=\"@").Append((object) collectionName as string).Append("\" ReturnTypeDescriptorPath=\"").Append((object) collectionName as string).Append("\">\r\n" + "                  <AccessControlList>\r\n" + "                    <AccessControlEntry Principal=\"STS|SecurityTokenService|http://sharepoint.microsoft.com/claims/2009/08/isauthenticated|true|http://www.w3.org/2001/XMLSchema#string\">\r\n" + "                      <Right BdcRight=\"Edit\" />\r\n" + "                      <Right BdcRight=\"Execute\" />\r\n" + "                      <Right BdcRight=\"SelectableInClients\" />\r\n" + "                      <Right BdcRight=\"SetPermissions\" />\r\n" + "                    </AccessControlEntry>\r\n" + "                  </AccessControlList>\r\n" + "                </MethodInstance>\r\n" + "              </MethodInstances>\r\n" + "            </Method>\r\n");
    }
    /// <summary>
    /// Writes the Deleter method. It addresses one entity by its identifiers and also closes every
    /// element still open in the document.
    /// </summary>
    private void WriteDeleteMethod() { this.output.Append("            <Method Name=\"Delete").Append(tableName).Append("\" DefaultDisplayName=\"Delete ").Append(tableName).Append("\" IsStatic=\"false\">\r\n");
      this.output.Append("              <Properties>\r\n");
      // Builds the key predicate from Prologue in its iteration order. Identifiers Id and Code
      // give "Id='@Id', Code='@Code'", and with none the URL becomes "/Orders()".
      IEquatable<string> ol = ""; object bj = this.writerBuffer.Prologue.i(); while (((ListCursor) bj).HasNext()) { IComparable key = (string)((ListCursor) bj).Next();
        if (ConnectionBase.MeasureLength<string>((object) ol as string, 787, '̇') > 0) ol = EventDispatcher.JoinPair<string, string>((object) ol as string, ", ", 987, 927);
        object filter = (object)((object) ol as string); Array parts = new string[5]; (parts as string[])[0] = (object)filter as string; ((string[])parts)[1] = (object)key as string; (parts as string[])[2] = "='@"; ((string[])parts)[3] = (string)key; (parts as string[])[4] = "'"; ol = IncludeTag.ConcatenateParts((string[])parts, 'Ã', 'à');
      }
      // The predicate is wrapped in parentheses after the table name, e.g. "/Orders(Id='@Id')".
      this.output.Append("                <Property Name=\"ODataEntityUrl\" Type=\"System.String\">/").Append(tableName).Append(AttributeEncoder.JoinText<string, string, string>("(", (object) ol as string, ")</Property>\r\n", 'ǲ', 420) + "              </Properties>\r\n" + "              <AccessControlList>\r\n" + "                <AccessControlEntry Principal=\"STS|SecurityTokenService|http://sharepoint.microsoft.com/claims/2009/08/isauthenticated|true|http://www.w3.org/2001/XMLSchema#string\">\r\n" + "                  <Right BdcRight=\"Edit\" />\r\n" + "                  <Right BdcRight=\"Execute\" />\r\n" + "                  <Right BdcRight=\"SelectableInClients\" />\r\n" + "                  <Right BdcRight=\"SetPermissions\" />\r\n" + "                </AccessControlEntry>\r\n" + "              </AccessControlList>\r\n" + "              <Parameters>\r\n");
      // A second pass over Prologue emits one In parameter per identifier, in the same order as
      // the predicate.
      bj = this.writerBuffer.Prologue.i(); while (((ListCursor) bj).HasNext()) { string ih = (string)((ListCursor)bj).Next();
        this.output.Append(AttributeEncoder.JoinText<string, string, string>("                <Parameter Name=\"@", (object)ih as string, "\" Direction=\"In\">\r\n", 'ɷ', 545));
        // Each parameter's type comes from the identifier's field in Prologue, and IdentifierName
        // links it to the matching Identifier element.
        this.output.Append("                  <TypeDescriptor Name=\"").Append((object) ih as string).Append("\" DefaultDisplayName=\"").Append((object) ih as string).Append("\" TypeName=\"").Append(this.GetClrTypeName((FilterOptions) this.writerBuffer.Prologue.X((string) ih))).Append("\" IdentifierName=\"").Append((object)ih as string).Append("\" />\r\n" + "                </Parameter>\r\n");
      }
      this.output.Append("              </Parameters>\r\n" + "              <MethodInstances>\r\n");
      // Besides the Deleter instance this string closes Methods, Entity, Entities, LobSystem,
      // LobSystems and Model, which is why Delete is called last.
      this.output.Append("                <MethodInstance Name=\"Delete" + tableName + "\" Type=\"Deleter\">\r\n" + "                  <AccessControlList>\r\n" + "                    <AccessControlEntry Principal=\"STS|SecurityTokenService|http://sharepoint.microsoft.com/claims/2009/08/isauthenticated|true|http://www.w3.org/2001/XMLSchema#string\">\r\n" + "                      <Right BdcRight=\"Edit\" />\r\n" + "                      <Right BdcRight=\"Execute\" />\r\n" + "                      <Right BdcRight=\"SelectableInClients\" />\r\n" + "                      <Right BdcRight=\"SetPermissions\" />\r\n" + "                    </AccessControlEntry>\r\n" + "                  </AccessControlList>\r\n" + "                </MethodInstance>\r\n" + "              </MethodInstances>\r\n" + "            </Method>\r\n" + "          </Methods>\r\n" + "        </Entity>\r\n" + "      </Entities>\r\n" + "    </LobSystem>\r\n" + "  </LobSystems>\r\n" + "</Model>\r\n");
    }
    /// <summary>
    /// The Updater addresses the entity with the same key predicate as Delete, and its parameters
    /// are every field flagged UpdaterField.
    /// </summary>
    private void WriteUpdateMethod() { Object flagName = "UpdaterField"; this.output.Append("            <Method Name=\"Update").Append(tableName).Append("\" DefaultDisplayName=\"Update ").Append(tableName).Append("\" IsStatic=\"false\">\r\n" + "              <Properties>\r\n");
      // The predicate loop matches the one in Delete, so both produce identical URLs for the same
      // identifiers.
      IEquatable<string> ol = ""; object bj = this.writerBuffer.Prologue.i(); while (((ListCursor) bj).HasNext()) { IEquatable<string> key = (string) ((ListCursor) bj).Next();
        if (ConnectionBase.MeasureLength<string>((object) ol as string, 458, 'Ǟ') > 0) ol = EventDispatcher.JoinPair<string, string>((string) ol, ", ", 409, 477);
        IComparable filter = (object) ol as string; Array parts = new string[5]; (parts as string[])[0] = (object) filter as string; (parts as string[])[1] = (object) key as string; (parts as string[])[2] = "='@"; (parts as string[])[3] = (object) key as string; (parts as string[])[4] = "'"; ol = IncludeTag.ConcatenateParts(parts as string[], '̺', '̙');
      }
      this.output.Append("                <Property Name=\"ODataEntityUrl\" Type=\"System.String\">/").Append(tableName).Append(AttributeEncoder.JoinText<string, string, string>("(", (object) ol as string, ")</Property>\r\n", '̕', 835) + "              </Properties>\r\n" + "              <AccessControlList>\r\n" + "                <AccessControlEntry Principal=\"STS|SecurityTokenService|http://sharepoint.microsoft.com/claims/2009/08/isauthenticated|true|http://www.w3.org/2001/XMLSchema#string\">\r\n" + "                  <Right BdcRight=\"Edit\" />\r\n" + "                  <Right BdcRight=\"Execute\" />\r\n" + "                  <Right BdcRight=\"SelectableInClients\" />\r\n" + "                  <Right BdcRight=\"SetPermissions\" />\r\n" + "                </AccessControlEntry>\r\n" + "              </AccessControlList>\r\n" + "              <Parameters>\r\n");
      // Unlike Delete, Update sends all fields as In parameters, not just the identifiers.
      this.WriteFieldParameters((string) flagName);
      this.output.Append("              </Parameters>\r\n" + "              <MethodInstances>\r\n");
      this.output.Append("                <MethodInstance Name=\"Update" + tableName + "\" Type=\"Updater\">\r\n" + "                  <AccessControlList>\r\n" + "                    <AccessControlEntry Principal=\"STS|SecurityTokenService|http://sharepoint.microsoft.com/claims/2009/08/isauthenticated|true|http://www.w3.org/2001/XMLSchema#string\">\r\n" + "                      <Right BdcRight=\"Edit\" />\r\n" + "                      <Right BdcRight=\"Execute\" />\r\n" + "                      <Right BdcRight=\"SelectableInClients\" />\r\n" + "                      <Right BdcRight=\"SetPermissions\" />\r\n" + "                    </AccessControlEntry>\r\n" + "                  </AccessControlList>\r\n" + "                </MethodInstance>\r\n" + "              </MethodInstances>\r\n" + "            </Method>\r\n");}
    /// <summary>
    /// The SpecificFinder takes each identifier as an In parameter and returns one DynamicType
    /// named after the table.
    /// </summary>
    private void WriteReadSpecificMethod() { this.output.Append("            <Method Name=\"ReadSpecific").Append(tableName).Append("\" DefaultDisplayName=\"Read Specific ").Append(tableName).Append("\" IsStatic=\"false\">\r\n");
      // The same key predicate as in Update and Delete is built here, giving the entity URL used
      // to fetch a single record.
      IComparable ol = ""; object bj = this.writerBuffer.Prologue.i(); while (((ListCursor) bj).HasNext()) { ICloneable key = (string)((ListCursor) bj).Next();
        if (ConnectionBase.MeasureLength<string>((object) ol as string, 114, 'f') > 0) ol = EventDispatcher.JoinPair<string, string>((object) ol as string, ", ", 445, 505);
        object ck = (object) ((object) ol as string); Array fe = new string[5]; ((string[])(object) fe)[0] = (string) ck; ((object) fe as string[])[1] = (object) key as string; ((string[])(object) fe)[2] = "='@"; ((object) fe as string[])[3] = (string) key; ((string[])(object) fe)[4] = "'"; ol = IncludeTag.ConcatenateParts((object) fe as string[], 'Ř', 'Ż');
      }
      this.output.Append("              <Properties>\r\n");
      this.output.Append("                <Property Name=\"ODataEntityUrl\" Type=\"System.String\">/").Append(tableName).Append(AttributeEncoder.JoinText<string, string, string>("(", (object) ol as string, ")</Property>\r\n", 'ͨ', 830) + "              </Properties>\r\n" + "              <AccessControlList>\r\n" + "                <AccessControlEntry Principal=\"STS|SecurityTokenService|http://sharepoint.microsoft.com/claims/2009/08/isauthenticated|true|http://www.w3.org/2001/XMLSchema#string\">\r\n" + "                  <Right BdcRight=\"Edit\" />\r\n" + "                  <Right BdcRight=\"Execute\" />\r\n" + "                  <Right BdcRight=\"SelectableInClients\" />\r\n" + "                  <Right BdcRight=\"SetPermissions\" />\r\n" + "                </AccessControlEntry>\r\n" + "              </AccessControlList>\r\n" + "              <Parameters>\r\n");
      // The identifier parameters are written in Prologue order, the same order used for the
      // predicate.
      bj = this.writerBuffer.Prologue.i(); while (((ListCursor)bj).HasNext()) { ICloneable key = (string) ((ListCursor) bj).Next();
        this.output.Append(AttributeEncoder.JoinText<string, string, string>("                <Parameter Name=\"@", (object) key as string, "\" Direction=\"In\">\r\n", '§', 241));
        this.output.Append("                  <TypeDescriptor Name=\"").Append((object) key as string).Append("\" DefaultDisplayName=\"").Append((object) key as string).Append("\" TypeName=\"").Append(this.GetClrTypeName((FilterOptions) this.writerBuffer.Prologue.X((string) key))).Append("\" IdentifierName=\"").Append((object) key as string).Append("\"/>\r\n" + "                </Parameter>\r\n");
      }
      // The return parameter and its descriptor are named after the table, and the method instance
      // below refers to that name.
      this.output.Append(AttributeEncoder.JoinText<string, string, string>("                <Parameter Name=\"@", (string)tableName, "\" Direction=\"Return\">\r\n", 'ɍ', 539) + "                  <TypeDescriptor Name=\"").Append(tableName).Append("\" DefaultDisplayName=\"").Append(tableName).Append("\" TypeName=\"Microsoft.BusinessData.Runtime.DynamicType\">\r\n" + "                    <TypeDescriptors>\r\n");
      this.WriteTypeDescriptors();
      this.output.Append("                    </TypeDescriptors>\r\n" + "                  </TypeDescriptor>\r\n" + "                </Parameter>\r\n" + "              </Parameters>\r\n" + "              <MethodInstances>\r\n");
      this.output.Append("                <MethodInstance Name=\"ReadSpecific" + tableName + "\" Type=\"SpecificFinder\" Default=\"true\" ReturnParameterName=\"@").Append(tableName).Append("\" ReturnTypeDescriptorPath=\"").Append(tableName).Append("\">\r\n" + "                  <AccessControlList>\r\n" + "                    <AccessControlEntry Principal=\"STS|SecurityTokenService|http://sharepoint.microsoft.com/claims/2009/08/isauthenticated|true|http://www.w3.org/2001/XMLSchema#string\">\r\n" + "                      <Right BdcRight=\"Edit\" />\r\n" + "                      <Right BdcRight=\"Execute\" />\r\n" + "                      <Right BdcRight=\"SelectableInClients\" />\r\n" + "                      <Right BdcRight=\"SetPermissions\" />\r\n" + "                    </AccessControlEntry>\r\n" + "                  </AccessControlList>\r\n" + "                </MethodInstance>\r\n" + "              </MethodInstances>\r\n" + "            </Method>\r\n");}
    /// <summary>
    /// Writes the Identifiers block, opens &lt;Methods&gt; and emits the Creator; ss becomes
    /// "CreateOrders" for table Orders and names the return parameter and the instance.
    /// </summary>
    private void WriteIdentifiersAndCreateMethod() {Object ss = EventDispatcher.JoinPair<string, string>("Create", this.tableName, 378, 318); Object flagName = "CreatorField";
      this.output.Append("          <Identifiers>\r\n");
      // Each identifier's CLR type is looked up from its field in Prologue, so identifiers share
      // the type mapping used for parameters.
      object bj = this.writerBuffer.Prologue.i(); while (((ListCursor) bj).HasNext()) {
        ICloneable ih = (string) ((ListCursor)bj).Next();
        this.output.Append("            <Identifier Name=\"").Append(ih as string).Append("\" TypeName=\"").Append(this.GetClrTypeName((FilterOptions) this.writerBuffer.Prologue.X(ih as string))).Append("\" />\r\n");
      }
      // <Methods> opened here stays open until the Delete writer closes it.
      this.output.Append("          </Identifiers>\r\n" + "          <Methods>\r\n");
      this.output.Append("            <Method Name=\"Create" + tableName + "\" DefaultDisplayName=\"Create ").Append(tableName).Append("\" IsStatic=\"false\">\r\n" + "              <Properties>\r\n");
      // Create posts to the bare entity set URL "/Orders", without a key predicate.
      this.output.Append("                <Property Name=\"ODataEntityUrl\" Type=\"System.String\">/").Append(tableName).Append("</Property>\r\n" + "              </Properties>\r\n" + "              <AccessControlList>\r\n" + "                <AccessControlEntry Principal=\"STS|SecurityTokenService|http://sharepoint.microsoft.com/claims/2009/08/isauthenticated|true|http://www.w3.org/2001/XMLSchema#string\">\r\n" + "                  <Right BdcRight=\"Edit\" />\r\n" + "                  <Right BdcRight=\"Execute\" />\r\n" + "                  <Right BdcRight=\"SelectableInClients\" />\r\n" + "                  <Right BdcRight=\"SetPermissions\" />\r\n" + "                </AccessControlEntry>\r\n" + "              </AccessControlList>\r\n" + "              <Parameters>\r\n");
      // All fields become In parameters flagged CreatorField, followed by a return parameter
      // describing the created entity.
      this.WriteFieldParameters((string) flagName); this.output.Append("                <Parameter Name=\"@").Append((object) ss as string).Append("\" Direction=\"Return\">\r\n");
      this.output.Append("                  <TypeDescriptor Name=\"").Append((object) ss as string).Append("\" DefaultDisplayName=\"").Append((object) ss as string).Append("\" TypeName=\"Microsoft.BusinessData.Runtime.DynamicType\">\r\n");
      this.output.Append("                    <TypeDescriptors>\r\n");
      this.WriteTypeDescriptors();
      this.output.Append("                    </TypeDescriptors>\r\n");
      this.output.Append("                  </TypeDescriptor>\r\n");
      this.output.Append("                </Parameter>\r\n");
      this.output.Append("              </Parameters>\r\n" + "              <MethodInstances>\r\n" + "                <MethodInstance Name=\"").Append((object) ss as string).Append("\" Type=\"Creator\" ReturnParameterName=\"@").Append((object) ss as string).Append("\" ReturnTypeDescriptorPath=\"").Append((object) ss as string).Append("\">\r\n" + "                  <AccessControlList>\r\n" + "                    <AccessControlEntry Principal=\"STS|SecurityTokenService|http://sharepoint.microsoft.com/claims/2009/08/isauthenticated|true|http://www.w3.org/2001/XMLSchema#string\">\r\n" + "                      <Right BdcRight=\"Edit\" />\r\n" + "                      <Right BdcRight=\"Execute\" />\r\n" + "                      <Right BdcRight=\"SelectableInClients\" />\r\n" + "                      <Right BdcRight=\"SetPermissions\" />\r\n" + "                    </AccessControlEntry>\r\n" + "                  </AccessControlList>\r\n" + "                </MethodInstance>\r\n" + "              </MethodInstances>\r\n" + "            </Method>\r\n");
    }
    /// <summary>
    /// Writes one In parameter per field in list order. Identifier fields also get IdentifierName,
    /// and every parameter carries flagName="true".
    /// </summary>
    private void WriteFieldParameters(string flagName) { for (int index = 0; index < this.writerBuffer.NamespaceAttributes.Attributes.t();index++) { object field = (FilterOptions)this.writerBuffer.NamespaceAttributes.Attributes.G(index); Object typeName = this.GetClrTypeName((FilterOptions) field); this.output.Append("                <Parameter Name=\"@")
        .Append(((FilterOptions) field).Separator).Append("\" Direction=\"In\">\r\n").Append("                  <TypeDescriptor Name=\"").Append(((FilterOptions) field).Separator).Append("\" DefaultDisplayName=\"").Append(((FilterOptions) field).Separator).Append("\" TypeName=\"")
        .Append(typeName as string).Append("\" ").Append(((FilterOptions) field).Recursive ? AttributeEncoder.JoinText<string, string, string>("IdentifierName=\"", ((FilterOptions) field).Separator, "\" ", '\u0096', 192) : "").Append(flagName).Append("=\"true\">\r\n");
      // Header is compared here as stored, whereas GetClrTypeName lowercases it first; datetime
      // and data fields get UTC date normalisation.
      if(S3FileService.S3Location.StringEquals<string, string>(((FilterOptions) field).Header, "datetime", 675, 729) || S3FileService.S3Location.StringEquals<string, string>(((FilterOptions) field).Header, "data", 505, 387)) { this.output.Append("                    <Interpretation>\r\n" + "                      <NormalizeDateTime LobDateTimeMode=\"UTC\"/>\r\n" + "                    </Interpretation>\r\n");}
      this.output.Append("                  </TypeDescriptor>\r\n");
      this.output.Append("                </Parameter>\r\n");
    }}
    /// <summary>
    /// Writes one descriptor per field in one of three forms: date fields with UTC normalisation,
    /// identifiers as ReadOnly with IdentifierName, and plain descriptors for the rest.
    /// </summary>
    private void WriteTypeDescriptors() { for (int index = 0;index < this.writerBuffer.NamespaceAttributes.Attributes.t();index++) { FilterOptions field = (FilterOptions)this.writerBuffer.NamespaceAttributes.Attributes.G(index); Object cN = this.GetClrTypeName(field);
      // The date test comes first, so a date-typed identifier is written with normalisation but
      // without IdentifierName or ReadOnly.
      if(S3FileService.S3Location.StringEquals<string, string>(field.Header, "datetime", 586, 560) || S3FileService.S3Location.StringEquals<string, string>(field.Header, "data", 138, 240)) {
        this.output.Append("                      <TypeDescriptor Name=\"").Append(field.Separator).Append("\"").Append(" DefaultDisplayName=\"").Append(field.Separator).Append("\" TypeName=\"").Append((string) cN).Append("\">\r\n");
        this.output.Append("                        <Interpretation>\r\n" + "                          <NormalizeDateTime LobDateTimeMode=\"UTC\"/>\r\n" + "                        </Interpretation>\r\n" + "                      </TypeDescriptor>\r\n");
      } else if (field.Recursive) {
        this.output.Append("                      <TypeDescriptor Name=\"").Append(field.Separator).Append("\" DefaultDisplayName=\"").Append(field.Separator).Append("\" TypeName=\"").Append((string) cN).Append("\" IdentifierName=\"").Append(field.Separator).Append("\" ReadOnly=\"true\"").Append(" ></TypeDescriptor>\r\n");
      } else { this.output.Append("                      <TypeDescriptor Name=\"")
        .Append(field.Separator).Append("\" DefaultDisplayName=\"").Append(field.Separator).Append("\" TypeName=\"").Append(cN as string).Append("\"></TypeDescriptor>\r\n");}}}
    /// <summary>
    /// Encodes the buffer to bytes and writes and flushes them to context.Source when one exists.
    /// The buffer is reset even when Source is null, so the next document starts empty.
    /// </summary>
    private void WriteResponse(BusContext context) { object bytes; try { bytes = CertificateCodec.EncodeAsciiBytes(AesCounter.FormatValue<object>(output, 720, 661)); if (context.Source != null) { context.Source.Write(bytes as byte[]);context.Source.Flush();}this.output = new TextBuffer();
      } catch (Exception ex) { object e5 = ex; throw new RSBException("rsb:console_repsonse", EventDispatcher.JoinPair<string, string>("Unable to write ect to the response."+"The write failed because of the following error."
      ,ArchiveException.k((System.Exception) e5 as Exception), 344, 284)); }}
    /// <summary>
    /// The header is lowercased before matching, so "Int", "INTEGER" and "int" all map to
    /// System.Int32; unknown names map to System.String, and an empty header is returned unchanged.
    /// </summary>
    private string GetClrTypeName(FilterOptions field) {  IEnumerable typeName = field.Header; if (!LogSettings.EX((string) typeName)) { typeName = ObjectStack.ToLowerText<string>((string) typeName,143,178);
        if (S3FileService.S3Location.StringEquals<string, string>((string) typeName as string, "int", 332, 310) || S3FileService.S3Location.StringEquals<string, string>((string) typeName as string, "integer", 93, 39)) { typeName = "System.Int32";
        } else if (S3FileService.S3Location.StringEquals<string, string>((string) typeName as string, "boolean", 528, 618)) { typeName = "System.Boolean";
      } else if (S3FileService.S3Location.StringEquals<string, string>((string) typeName as string, "double", 668, 742)) { typeName = "System.Double";
      } else if (S3FileService.S3Location.StringEquals<string, string>((string) typeName as string, "datetime", 800, 858) || S3FileService.S3Location.StringEquals<string, string>((string) typeName as string, "data", 971, 945)) { typeName = "System.DateTime";
        } else { typeName = "System.String";
      }}
      // Enabled fields that are not identifiers and whose header is not exactly "string" are
      // wrapped as nullable. A header "int" becomes "System.Nullable`1[System.Int32]", while
      // identifier fields keep the plain type.
      if ((field.Recursive == false && field.Enabled) && !field.Header.Equals("string")) {   typeName = "System.Nullable`1[" + (string) typeName + "]";}
      object result = (string) typeName as string;
      return (string) result as string;
    }
    /// <summary>
    /// Starts with no field list and an empty Prologue. GenerateSchema must therefore set
    /// NamespaceAttributes before the identifier loop, and it reads input from the context because
    /// input starts null.
    /// </summary>
    public SchemaGenerator() { this.writerBuffer = new AtomFeedWriter.WriterBuffer(); this.input = null; this.output = new TextBuffer(); this.settings = new PropertyMap<string, string>(); object none = null; this.writerBuffer.NamespaceAttributes = (OperationInfo) none; object table = new ArgumentTable();this.writerBuffer.Prologue = (ArgumentTable) table; this.tableName = ""; }
  }
}
