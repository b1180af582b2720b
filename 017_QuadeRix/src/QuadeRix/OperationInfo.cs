/*
 * Holds one operation's meta-information (title, description, methods, inputs, outputs, data
 * attributes and namespace prefixes) and renders it in several forms. The description is filled
 * either from a ChannelInfo item through parseElement, or by handing XML or raw text to an
 * XmlStreamParser that calls back into ProcessEntry, which appends ConnectionOptions records to
 * Inputs, Outputs or Attributes and pairs to Prefixes and NamespaceUris. WriteResponse then picks
 * one renderer: plain usage text, WSDL, gadget XML, a spreadsheet web query, info XML, JSON, a
 * phone form, or a stream of info rows. BuildRequest and BuildInfoItem use the same lists to check
 * request values and collect them. Prefixes and NamespaceUris are parallel lists read by a shared
 * index throughout.
 */
namespace QuadeRix
{
using System;
using System.Collections;
using System.Data;

using MelmeTro;
using MelmeTro.BeldeVio;

internal sealed class OperationInfo : IFolderWriter	// info class
{
	/// <summary>
	/// Values compared with Mode when WriteResponse emits rows. 0, which both constructors set,
	/// emits the summary row plus inputs, namespaces and outputs; 1, 2 and 3 select inputs, outputs
	/// or namespaces alone. Attribute rows are sent whatever the mode, because that loop has no
	/// mode check.
	/// </summary>
	public static int ModeSummary = 0;
	public static int ModeInputs = 1;
	public static int ModeAttributes = 1;
	public static int ModeNamespaces = 3;
	public static int ModeOutputs = 2;
	/// <summary>
	/// Three sentences, each followed by a space, that WriteResponse's default branch uses as the
	/// description when UseUsageLines is set. They replace both Description and the generated
	/// fallback sentence.
	/// </summary>
	private static string[] usageLines = new string[] {
		"This service does not define any meta-information (see the keyword rsb:info in RSBScript guide).",
		"Please encourage the administrator of this service to describe the API of this service.",
		"Simple meta-information not only clarifies the usage but also facilitates calling the service using software tools." };

	/// <summary>
	/// Filter used in WriteResponse: each attribute, input and output name is checked against it
	/// with EqualsInvariant before its row is emitted. Both constructors set it to "*", and
	/// SetNamePattern replaces it.
	/// </summary>
	internal string NamePattern;
	/// <summary>
	/// Inputs, Outputs and Attributes hold ConnectionOptions records whose fields carry info
	/// metadata. domain is the name, password the description, username the default (null means no
	/// default), useSsl the required flag, certificateStore the source, proxyHost the style, host
	/// the group, certificateSubject the data type, authScheme other, authRealm alias, keyOptions
	/// the allowed values, and retryPolicy the attributes from the other namespace.
	/// </summary>
	internal UntypedList Inputs;
	internal UntypedList Outputs;
	/// <summary>
	/// Attribute records also use useDefaultCredentials as key, allowRedirects as readonly,
	/// useKeepAlive as normalized, useCompression as isnullable, proxyUser as properties,
	/// proxyPassword as columnsize, authToken as scale and authExtra as reference. When this list
	/// is non-empty, findUsage, WriteInfo and BuildInfoXml write only the attributes, and
	/// WriteResponse leaves out namespace and output rows.
	/// </summary>
	internal UntypedList Attributes;
	/// <summary>
	/// Prefixes and NamespaceUris are parallel: entry i of one belongs with entry i of the other.
	/// ProcessEntry pushes to both together, and every reader here indexes NamespaceUris by a
	/// Prefixes index, so any change must keep both lists the same length.
	/// </summary>
	internal UntypedList Prefixes;
	internal UntypedList NamespaceUris;
	public string Title;
	/// <summary>The title, read as the OData container name.</summary>
	internal string kld { get { return Title; } }
	internal string Link;
	internal string Name;
	internal string Keywords;
	internal string Label;
	internal string Description;
	internal string Style;
	internal string TreatAs;
	internal string Url;
	internal string Methods;
	internal string Properties;
	internal int Mode;
	internal bool Strict;
	/// <summary>
	/// Tri-state flag: -1 means not set, so DefaultValidate is used; 1 means on and 0 means off.
	/// ProcessEntry sets 1 or 0 from the info element's validate attribute, and BuildRsbInfoXml
	/// writes it back only when it is not -1.
	/// </summary>
	internal int Validate;
	/// <summary>
	/// Fallback that validateInput uses for any -1 setting, both for the operation and for each
	/// item's timeoutSeconds. SetDefaultValidate changes it.
	/// </summary>
	internal bool DefaultValidate;
	internal string Connection;
	public bool UseUsageLines;
	/// <summary>
	/// Holds the XmlStreamParser created by Connect and InitializeWithFallback, whose documentRoot
	/// ProcessEntry reads, and the compile-options table that LookupOption searches.
	/// </summary>
	private EbmsMessageHandler.OperationInfoState rsbRuntime;

	/// <summary>
	/// Builds an empty description with only Name set. The five lists are created empty so that
	/// renderers and checks can count them without null tests. Title and the other strings start as
	/// "", while TreatAs and Url start as null; BuildInfoItem adds rss:treatas only when TreatAs is
	/// non-null.
	/// </summary>
	public OperationInfo(string infoStr)
	{
		rsbRuntime = new EbmsMessageHandler.OperationInfoState();
		// Default values.
		NamePattern = "*";

		Inputs = null;
		Outputs = null;
		Attributes = null;
		Prefixes = null;
		NamespaceUris = null;

		Title = "";
		Link = "";
		Name = "";
		Keywords = "";
		Label = "";
		Description = "";
		Style = "";
		TreatAs = null;
		Url = null;
		Methods = "";
		Properties = "";
		Mode = 0;
		Strict = false;
		Validate = -1;
		DefaultValidate = false;
		Connection = "";
		UseUsageLines = false;

		rsbRuntime.Parser = null;

		Inputs = new UntypedList();
		Outputs = new UntypedList();
		Attributes = new UntypedList();
		Prefixes = new UntypedList();
		NamespaceUris = new UntypedList();

		Name = infoStr;
	}

	/// <summary>
	/// Rebuilds a description from a ChannelInfo that holds the info:operation keys WriteInfo also
	/// writes. A missing title, description or methods value becomes "". A missing operation name
	/// throws an RSBException. The input, output and attr lists are then parsed, in that order.
	/// </summary>
	public OperationInfo(ChannelInfo rsbInformationElementItem)
	{
		rsbRuntime = new EbmsMessageHandler.OperationInfoState();
		// Default values.
		NamePattern = "*";

		Inputs = null;
		Outputs = null;
		Attributes = null;
		Prefixes = null;
		NamespaceUris = null;

		Title = "";
		Link = "";
		Name = "";
		Keywords = "";
		Label = "";
		Description = "";
		Style = "";
		TreatAs = null;
		Url = null;
		Methods = "";
		Properties = "";
		Mode = 0;
		Strict = false;
		Validate = -1;
		DefaultValidate = false;
		Connection = "";
		UseUsageLines = false;

		rsbRuntime.Parser = null;

		Inputs = new UntypedList();
		Outputs = new UntypedList();
		Attributes = new UntypedList();
		Prefixes = new UntypedList();
		NamespaceUris = new UntypedList();

		Name = rsbInformationElementItem.ResolveAttribute("info:operation", false);
		Title = rsbInformationElementItem.ResolveAttribute("info:operation@title", false);

		Description = rsbInformationElementItem.ResolveAttribute("info:operation@description", false);

		Methods = rsbInformationElementItem.ResolveAttribute("info:operation@methods", false);

		// The name is the only required value. The check runs before any element list is parsed,
		// so an item without a name yields no records.
		if (Name == null) throw new RSBException("info", "Info was not found in the item specified.");
		if (Title == null) Title = "";
		if (Description == null) Description = "";
		if (Methods == null) Methods = "";

		parseElement(rsbInformationElementItem, "input");
		parseElement(rsbInformationElementItem, "output");
		parseElement(rsbInformationElementItem, "attr");
	}

	public void SetDefaultValidate(bool enableValidate)
	{
		DefaultValidate = enableValidate;
	}

	/// <summary>
	/// Resolves a tri-state flag: -1 falls back to DefaultValidate, 1 is true, and every other
	/// value, 0 included, is false. For example, with DefaultValidate true, validateInput(-1) is
	/// true and validateInput(0) is false.
	/// </summary>
	private bool validateInput(int inputValidate)
	{
		bool result = ( inputValidate==-1 ? DefaultValidate : inputValidate==1);
		return result;
	}

	public string GetName()
	{
		return Name;
	}

	/// <summary>
	/// Returns Title only when Title is non-empty and Name matches "RSBOperation"; for any other
	/// name the operation name is returned, even if a title is set. The result names the
	/// spreadsheet, fills error messages and sets the _opname attribute.
	/// </summary>
	private string safeTitle()
	{
		if (!RsbUtilities.IsNullOrEmpty(Title) && TextHelper2.Matches<string, string>(Name, "RSBOperation", 585, 638))
		{
			return Title;
		}
		else
		{
			// If there is no title, then default the title to the name of the operation.
			return Name;
		}
	}

	/// <summary>
	/// Copies one kind of item list out of a ChannelInfo into the matching member list. Each query
	/// key, such as info:input@description, yields a list parallel to the name list, and records
	/// are built per name index. A secondary list that is null or shorter than the name list leaves
	/// that field unset for the remaining items. Any elementType other than input, output or attr
	/// throws.
	/// </summary>
	private void parseElement(ChannelInfo rsbInformationElementItem, string elementType)
	{
		UntypedList listItems = null;
		string queryName = "info:input";
		if (TextHelper2.Matches<string, string>(elementType, "input", 758, 705))
		{
			queryName = "info:input";
			listItems = Inputs;
		}
		else if (TextHelper2.Matches<string, string>(elementType, "output", 271, 312))
		{
			queryName = "info:output";
			listItems = Outputs;
		}
		else if (TextHelper2.Matches<string, string>(elementType, "attr", 506, 461))
		{
			queryName = "info:attr";
			listItems = Attributes;
		}
		else
		{
			throw new RSBException("internal_error", "Invalid Attr type specified in Info.");
		}

		// The name list sets how many records are built; the other lists only supply values at the
		// same positions.
		UntypedList infoItemNames = (UntypedList)rsbInformationElementItem.FindValues(queryName, false);
		UntypedList infoItemDescriptions = (UntypedList)rsbInformationElementItem.FindValues(queryName + "@description", false);
		UntypedList infoItemDefault = (UntypedList)rsbInformationElementItem.FindValues(queryName + "@default", false);
		UntypedList infoItemNullDefault = (UntypedList)rsbInformationElementItem.FindValues(queryName + "@nulldefault", false);
		UntypedList infoItemValues = (UntypedList)rsbInformationElementItem.FindValues(queryName + "@value", false);
		UntypedList infoItemSource = (UntypedList)rsbInformationElementItem.FindValues(queryName + "@source", false);
		UntypedList infoItemStyle = (UntypedList)rsbInformationElementItem.FindValues(queryName + "@style", false);
		UntypedList infoItemGroup = (UntypedList)rsbInformationElementItem.FindValues(queryName + "@group", false);
		UntypedList infoItemDataType = (UntypedList)rsbInformationElementItem.FindValues(queryName + "@datatype", false);
		UntypedList infoItemOther = (UntypedList)rsbInformationElementItem.FindValues(queryName + "@other", false);
		UntypedList infoItemAlias = (UntypedList)rsbInformationElementItem.FindValues(queryName + "@alias", false);
		UntypedList infoItemRequired = (UntypedList)rsbInformationElementItem.FindValues(queryName + "@required", false);

		for (int i=0; i<infoItemNames.CountItems(); i++)
		{
			ConnectionOptions tempObject = new ConnectionOptions();
			tempObject.domain = (string)infoItemNames.GetAt(i);

			if (infoItemDescriptions != null && infoItemDescriptions.CountItems() > i)
			{
				tempObject.password = (string)infoItemDescriptions.GetAt(i);
			}

			if (infoItemDefault != null && infoItemDefault.CountItems() > i)
			{
				tempObject.username = (string)infoItemDefault.GetAt(i);
			}

			// This step runs after the default is read, so a nulldefault matching "true" replaces
			// any default at that index with null. WriteInfo writes "" as the default and "true"
			// as nulldefault for inputs whose default is null, and this step turns that back into
			// null, so a missing default stays distinct from an empty one.
			if (infoItemNullDefault != null && infoItemNullDefault.CountItems() > i)
			{
				tempObject.username = TextHelper2.Matches<string, string>((string)infoItemNullDefault.GetAt(i), "true", 236, 219) ? null : tempObject.username;
			}

			if (infoItemSource != null && infoItemSource.CountItems() > i)
			{
				tempObject.certificateStore = (string)infoItemSource.GetAt(i);
			}

			if (infoItemStyle != null && infoItemStyle.CountItems() > i)
			{
				tempObject.proxyHost = (string)infoItemStyle.GetAt(i);
			}

			if (infoItemGroup != null && infoItemGroup.CountItems() > i)
			{
				tempObject.host = (string)infoItemGroup.GetAt(i);
			}

			if (infoItemDataType != null && infoItemDataType.CountItems() > i)
			{
				tempObject.certificateSubject = (string)infoItemDataType.GetAt(i);
			}

			if (infoItemOther != null && infoItemOther.CountItems() > i)
			{
				tempObject.authScheme = (string)infoItemOther.GetAt(i);
			}

			if (infoItemAlias != null && infoItemAlias.CountItems() > i)
			{
				tempObject.authRealm = (string)infoItemAlias.GetAt(i);
			}

			// The required flag is set to the result of matching the EncodeValue form of the value
			// against "true". When no entry exists at this index, useSsl keeps its initial value.
			if (infoItemRequired != null && infoItemRequired.CountItems() > i)
			{
				tempObject.useSsl = TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>((string)infoItemRequired.GetAt(i), '\u0095', 142), "true", 747, 732);
			}

			// Allowed values arrive as one comma-separated string. It is split into tokens, and
			// each token is passed back through InsertItem, trimmed, at its own index.
			if (infoItemValues != null && infoItemValues.CountItems() > i)
			{
				string tempValues = (string)infoItemValues.GetAt(i);
				tempObject.keyOptions = RsbUtilities.SplitTokens(tempValues, ",");
				for (int j = 0; j < tempObject.keyOptions.CountItems(); j++)
				{
					string valueTmp = (string)tempObject.keyOptions.GetAt(j);
					tempObject.keyOptions.InsertItem(valueTmp.Trim(), j);
				}
			}

			// A record is added for every name index, whatever the other lists held.
			listItems.Add(tempObject);
		}
	}

	/// <summary>
	/// Builds one spreadsheet row of two escaped string cells. findXml uses it for each parameter
	/// name and its starting value.
	/// </summary>
	private TextBuilder createList(string one, string two)
	{
		TextBuilder sb = new TextBuilder();

		sb.Append("\n   <Row ss:AutoFitHeight='0'>");
		sb.Append("\n    <Cell><Data ss:Type='String'>" + RsbUtilities.EscapeXml(one) + "</Data></Cell>");
		sb.Append("\n    <Cell><Data ss:Type='String'>" + RsbUtilities.EscapeXml(two) + "</Data></Cell>");
		sb.Append("\n   </Row>");

		return sb;
	}

	/// <summary>
	/// Builds the plain-text usage page: a header, the name, the description and the methods.
	/// Without data attributes it then adds required inputs, optional inputs and outputs; with data
	/// attributes it adds only those attributes. Each item line comes from safeAttrDescription, and
	/// each section header is written only when the section has at least one item.
	/// </summary>
	private string findUsage()
	{
		string strPlain = "";
		bool bOptExists = false;
		bool bReqExists = false;
		string reqInputs = "";
		string optInputs = "";
		strPlain = strPlain + "\n\n Usage Info \n";
		strPlain = strPlain + "-------------\n\n";
		strPlain = strPlain + " " + attributeFormat("Name") + safeTitle() + "\n";
		strPlain = strPlain + " " + attributeFormat("Description") + Description + "\n";
		strPlain = strPlain + " " + attributeFormat("Methods") + Methods + "\n";

		if (Attributes.CountItems() == 0)
		{
			for (int i = 0; i < Inputs.CountItems(); i++)
			{
				ConnectionOptions tempInput = (ConnectionOptions)Inputs.GetAt(i);
				// Inputs are split by the required flag (useSsl). Required ones collect in
				// reqInputs and the rest in optInputs, so required inputs print first whatever
				// their order in Inputs.
				if (!tempInput.useSsl)
				{
					optInputs = optInputs + safeAttrDescription(tempInput);
					bOptExists = true;
				}
				else
				{
					bReqExists = true;
					reqInputs = reqInputs + safeAttrDescription(tempInput);
				}
			}
			if (bReqExists)
			{
				strPlain = strPlain + "\n Required Input Attributes ";
				strPlain = strPlain + "\n---------------------------\n\n";
				strPlain = strPlain + reqInputs;
			}
			if (bOptExists)
			{
				strPlain = strPlain + "\n Optional Input Attributes ";
				strPlain = strPlain + "\n---------------------------\n\n";
				strPlain = strPlain + optInputs;
			}

			for (int i = 0; i < Outputs.CountItems(); i++)
			{
				if (i == 0)
				{
					strPlain = strPlain + "\n Output Attributes ";
					strPlain = strPlain + "\n-------------------\n\n";
				}
				ConnectionOptions pars = (ConnectionOptions)Outputs.GetAt(i);
				strPlain = strPlain + safeAttrDescription(pars);
			}
		}
		else
		{
			for (int i = 0; i < Attributes.CountItems(); i++)
			{
				if (i == 0)
				{
					strPlain = strPlain + "\n Data Attributes ";
					strPlain = strPlain + "\n-------------------\n\n";
				}
				ConnectionOptions pars2 = (ConnectionOptions)Attributes.GetAt(i);
				strPlain = strPlain + safeAttrDescription(pars2);
			}
		}
		return strPlain;
	}

	/// <summary>
	/// Builds a spreadsheet XML workbook whose web query posts the sheet's parameter cells to the
	/// server. Parameter names come first from the request item's own values, then from inputs that
	/// qualify and are not already listed. Row 1 is a header, parameter k sits in row k+2 with its
	/// value in column 2, and each query Parameter reads its value from that cell by formula.
	/// </summary>
	private string findXml(ChannelInfo rsbLocalItem, string xmlType)
	{
		UntypedList attrNames = new UntypedList();
		UntypedList attrValues = new UntypedList();

		// The result range is as wide as the output count, or 10 columns when no outputs are
		// declared.
		int numParams = Outputs.CountItems();

		if (numParams == 0) numParams = 10;

		string requestUri = RsbUtilities.GetServerBaseUrl() + "?" + xmlType;

		string postData = "";
		bool isFirst = true;

		// Every value of every child of the request item whose name does not match "@" becomes a
		// parameter row, so a name with three values adds three rows. Each one adds a post-string
		// placeholder carrying its 1-based value index, in the form name=["name1","name"] written
		// with &quot; escapes.
		UntypedList itemNames = (UntypedList)rsbLocalItem.FindChildList("*");
		for (int i = 0; i < itemNames.CountItems(); i++)
		{
			string itemName = (string)itemNames.GetAt(i);
			if (TextHelper2.Matches<string, string>(itemName, "@", 441, 385))
			{
				continue;
			}
			UntypedList itemValues = (UntypedList)rsbLocalItem.FindValues(itemName, true);
			for (int j = 0; j < itemValues.CountItems(); j++)
			{
				attrNames.Add(itemName);
				attrValues.Add((string)itemValues.GetAt(j));
				if (!isFirst)
				{
					postData = postData + "&amp;";
				}
				postData = postData + RsbUtilities.EscapeXml(itemName) + "=[&quot;" + RsbUtilities.EscapeXml(itemName) + (j + 1) + "&quot;,&quot;" + RsbUtilities.EscapeXml(itemName) + "&quot;]";
				isFirst = false;
			}
		}

		// An input is added only if its name parses to a ColumnReader that is neither an attribute
		// nor empty, if it is required or has a default, and if its name is not already a
		// parameter. Its starting value is the default, or "" for a required input without one.
		for (int i = 0; i < Inputs.CountItems(); i++)
		{
			ConnectionOptions inputItem = (ConnectionOptions)Inputs.GetAt(i);
			ColumnReader inputRsbAttribute = RsbUtilities.ParseUri(inputItem.domain) as ColumnReader;
			if (inputRsbAttribute == null || inputRsbAttribute.IsAttribute || inputRsbAttribute.IsEmpty)
			{
				continue;
			}
			if (!inputItem.useSsl && inputItem.username == null)
			{
				continue;
			}
			if (NameTextHolder.ContainsValue<object, ArrayList>(attrNames, inputItem.domain, 'Ά', 901))
			{
				continue;
			}
			attrNames.Add(inputItem.domain);
			attrValues.Add(inputItem.username == null ? "" : inputItem.username);
			if (!isFirst)
			{
				postData = postData + "&amp;";
			}
			postData = postData + inputItem.domain + "=[&quot;" + inputItem.domain + "&quot;,&quot;" + inputItem.domain + "&quot;]";
			isFirst = false;
		}

		// attrCount is the parameter count plus 4, and the result range sits on that row. With 3
		// parameters in rows 2 to 4, attrCount is 7, so with 2 outputs the range is R7C1:R7C2.
		int attrCount = attrNames.CountItems() + 4;
		TextBuilder params1 = new TextBuilder();

		params1.Append("\n<?xml version='1.0'?>");
		params1.Append("\n<?mso-application progid='Excel.Sheet'?>");
		params1.Append("\n<Workbook xmlns='urn:schemas-microsoft-com:office:spreadsheet'");
		params1.Append("\n xmlns:o='urn:schemas-microsoft-com:office:office'");
		params1.Append("\n xmlns:x='urn:schemas-microsoft-com:office:excel'");
		params1.Append("\n xmlns:ss='urn:schemas-microsoft-com:office:spreadsheet'");
		params1.Append("\n xmlns:html='http://www.w3.org/TR/REC-html40'>");
		params1.Append("\n <DocumentProperties xmlns='urn:schemas-microsoft-com:office:office'>");
		params1.Append("\n  <Author>MelmeTro Excel Generator</Author>");
		params1.Append("\n  <LastAuthor>MelmeTro Excel Generator</LastAuthor>");
		params1.Append("\n  <Created>" + RsbUtilities.GetCurrentTimestamp() + "</Created>");
		params1.Append("\n  <Company>MelmeTro</Company>");
		params1.Append("\n  <Version>12.00</Version>");
		params1.Append("\n </DocumentProperties>");

		params1.Append("\n <Styles>");
		params1.Append("\n  <Style ss:ID='s82'>");
		params1.Append("\n   <Borders>");
		params1.Append("\n    <Border ss:Position='Bottom' ss:LineStyle='Continuous' ss:Weight='1' />");
		params1.Append("\n   </Borders>");
		params1.Append("\n   <Font ss:FontName='Calibri' x:Family='Swiss' ss:Size='11' ss:Color='#000000' ss:Bold='1'/>");
		params1.Append("\n  </Style>");
		params1.Append("\n  <Style ss:ID='s83'>");
		params1.Append("\n   <Borders>");
		params1.Append("\n    <Border ss:Position='Bottom' ss:LineStyle='Continuous' ss:Weight='1' />");
		params1.Append("\n   </Borders>");
		params1.Append("\n   <Font ss:FontName='Calibri' x:Family='Swiss' ss:Size='11' ss:Color='#000000' ss:Italic='1'/>");
		params1.Append("\n  </Style>");
		params1.Append("\n </Styles>");
		params1.Append("\n");

		params1.Append("\n <Worksheet ss:Name='" + safeTitle() + "'>");
		params1.Append("\n  <Names>");
		params1.Append("\n   <NamedRange ss:Name='MelmeTro_Result_Range' ss:RefersTo='=" + safeTitle() + "!R" + attrCount + "C1:R" + attrCount + "C" + numParams + "'/>");
		params1.Append("\n  </Names>");

		params1.Append("\n  <Table ss:ExpandedColumnCount='40' ss:ExpandedRowCount='80' x:FullColumns='1' x:FullRows='1' ss:DefaultRowHeight='15'>");
		// The header row is written once, before the first parameter, with 25 extra styled empty
		// cells. With no parameters the table has no rows at all.
		for (int k = 0; k < attrNames.CountItems(); k++)
		{
			if (k == 0)
			{
				params1.Append("\n   <Row ss:AutoFitHeight='0'>");
				params1.Append("\n    <Cell ss:StyleID='s82'><Data ss:Type='String'>Input Parameters</Data></Cell>");
				params1.Append("\n    <Cell ss:StyleID='s83'><Data ss:Type='String'>(Please enable data connections to retrieve data from the service.)</Data></Cell>");
				for (int i = 0; i < 25; i++)
				{
					params1.Append("\n    <Cell ss:StyleID='s83'/>");
				}
				params1.Append("\n   </Row>");
			}
			params1.Append(createList((string)attrNames.GetAt(k), (string)attrValues.GetAt(k)));
		}
		params1.Append("\n  </Table>");

		params1.Append("\n  <QueryTable xmlns='urn:schemas-microsoft-com:office:excel'>");
		params1.Append("\n   <RefreshOnFileOpen/>");
		params1.Append("\n   <Name>MelmeTro_Result_Range</Name>");
		params1.Append("\n   <AutoFormatFont/>");
		params1.Append("\n   <AutoFormatPattern/>");
		params1.Append("\n   <QuerySource>");
		params1.Append("\n    <QueryType>Web</QueryType>");
		params1.Append("\n    <EnableRedirections/>");
		params1.Append("\n    <RefreshedInXl9/>");
		params1.Append("\n    <URLString x:HRef='" + requestUri + "'/>");
		params1.Append("\n    <WebPostString>" + postData + "</WebPostString>");
		params1.Append("\n    <HTMLTables>");
		params1.Append("\n     <Number>1</Number>");
		params1.Append("\n    </HTMLTables>");
		params1.Append("\n    <VersionLastEdit>3</VersionLastEdit>");
		params1.Append("\n    <VersionLastRefresh>3</VersionLastRefresh>");
		// Each parameter refreshes on change and reads its value by formula from column 2 of its
		// own row on the sheet named by safeTitle.
		for (int k = 0; k < attrNames.CountItems(); k++)
		{
			string attributeName = (string)attrNames.GetAt(k);

			params1.Append("\n    <Parameter>");
			params1.Append("\n     <Name>" + RsbUtilities.EscapeXml(attributeName) + (k + 1) + "</Name>");
			params1.Append("\n     <SQLType>Character</SQLType>");
			params1.Append("\n     <ParameterType>Formula</ParameterType>");
			params1.Append("\n     <Formula>" + safeTitle() + "!R" + (k + 2) + "C2</Formula>");
			params1.Append("\n     <NonDefaultName/>");
			params1.Append("\n     <RefreshOnChange/>");
			params1.Append("\n    </Parameter>");
		}

		params1.Append("\n   </QuerySource>");
		params1.Append("\n  </QueryTable>");

		params1.Append("\n </Worksheet>");

		params1.Append("\n</Workbook>");

		return params1.ToString();
	}

	/// <summary>
	/// Builds a mobile HTML page with a form that posts to the server base URL. Inputs whose name
	/// parses to a non-attribute, non-empty ColumnReader become form fields, with ids made by
	/// ToStringOf from "id" and the input index. Required fields go under a plain heading and the
	/// rest into a collapsed section; an empty section is left out.
	/// </summary>
	private string generatePhoneInfo()
	{
		TextBuilder htmlDoc = new TextBuilder();
		// Only a null Title falls back to safeTitle. An empty Title is used as it is for the page
		// head and the header.
		string di = Title;
		if (di == null)
		{
			di = safeTitle();
		}

		htmlDoc.Append(PhoneFeedWriter.BuildPageHead(di));
		htmlDoc.Append("<div data-role=\"page\">\n  <div data-role=\"header\">\n");
		htmlDoc.Append("    <h1>").Append(di).Append("</h1>\n");
		htmlDoc.Append("  </div>\n");
		htmlDoc.Append("  <p>").Append(Description).Append("</p>\n");
		TextBuilder reqColl = new TextBuilder();
		TextBuilder optColl = new TextBuilder();

		for (int i = 0; i < Inputs.CountItems(); i++)
		{
			ConnectionOptions input = (ConnectionOptions)Inputs.GetAt(i);
			ColumnReader rec = RsbUtilities.ParseUri(input.domain) as ColumnReader;
			if (rec != null && !rec.IsAttribute && !rec.IsEmpty)
			{
				string ob = PhoneFeedWriter.BuildFormField(input.domain, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("id", i, 47, 34), input.proxyHost, input.username, input.password, input.keyOptions);
				if (input.useSsl)
				{
					reqColl.Append(ob);
				}
				else
				{
					optColl.Append(ob);
				}
			}
		}

		htmlDoc.Append("  <form action=\"").Append(RsbUtilities.GetServerBaseUrl()).Append("\" method=\"post\">\n");

		if (reqColl.Length > 0) {
			htmlDoc.Append("    <h3>Required Parameters</h3>\n");
			htmlDoc.Append(reqColl);
		}

		if (optColl.Length > 0) {
			htmlDoc.Append("    <div data-role=\"collapsible\" data-collapsed=\"true\">\n      <h3>Optional Parameters</h3>\n");
			htmlDoc.Append(optColl);
			htmlDoc.Append("</div>\n");
		}
		htmlDoc.Append("    <div data-role=\"fieldcontain\">\n");
		htmlDoc.Append("      <button type=\"submit\" data-theme=\"a\">Submit</button>\n");
		htmlDoc.Append("    </div>\n");
		htmlDoc.Append("  </form>\n");
		htmlDoc.Append(PhoneFeedWriter.GetPageFooter());

		return htmlDoc.ToString();
	}


	/// <summary>
	/// Feeds raw text to a new XmlStreamParser that calls back into this object, so ProcessEntry
	/// rebuilds Inputs, Outputs and Attributes. Null or empty text does nothing. Prefixes and
	/// NamespaceUris are not reset. Any exception while parsing is discarded, so the lists keep
	/// whatever was added before the failure.
	/// </summary>
	public void Connect(string xmlFileName)
	{
		if (RsbUtilities.IsNullOrEmpty(xmlFileName))
		{
			return;
		}
		Inputs = new UntypedList();
		Outputs = new UntypedList();
		Attributes = new UntypedList();
		try
		{
			rsbRuntime.Parser = new XmlStreamParser(this, this);
			rsbRuntime.Parser.SetTreeEnabled(true);
			rsbRuntime.Parser.WriteRaw(xmlFileName);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Works like Connect, except that when a file exists at the given path, the path string is
	/// handed to ParseString and the method returns. Otherwise, or if that check or parse throws,
	/// the string is written to the parser as raw text. An exception from the raw write is
	/// discarded.
	/// </summary>
	public void InitializeWithFallback(string infoStr)
	{
		if (RsbUtilities.IsNullOrEmpty(infoStr))
		{
			return;
		}
		Inputs = new UntypedList();
		Outputs = new UntypedList();
		Attributes = new UntypedList();
		try
		{
			rsbRuntime.Parser = new XmlStreamParser(this, this);
			rsbRuntime.Parser.SetTreeEnabled(true);
			try
			{
				FileInfoWrapper xs = new FileInfoWrapper(infoStr);
				if (xs.Exists())
				{
					rsbRuntime.Parser.ParseString(infoStr); // this is xml
					return;
				}
			}
			catch (Exception)
			{
				// not xml!
			}
			rsbRuntime.Parser.WriteRaw(infoStr); // this is raw text.
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Renders the description into the response. The first of the names infocon, wsdl,
	/// googlegadgetinfo, iqy, infoxml, info-j and phoneinfo that Format.p matches picks a renderer;
	/// its text is encoded by DataCodec.EncodeDefault into Format.khc, and some branches also set
	/// headers. Anything else, including a null Format.p, falls through to the last branch, which
	/// emits rows to the service through NotifyService.
	/// </summary>
	public void WriteResponse(ScriptContext runtimeContext)
	{
		if (runtimeContext.Format.p != null && TextHelper2.Matches<string, string>(runtimeContext.Format.p, "infocon", 71, 112))
		{
			string tempStr = findUsage();
			runtimeContext.Format.khc = DataCodec.EncodeDefault(tempStr);
		}
		else if (runtimeContext.Format.p != null && TextHelper2.Matches<string, string>(runtimeContext.Format.p, "wsdl", 561, 518))
		{
			WsdlBuilder soap11 = new WsdlBuilder();
			object soapstr = soap11.CreateWsdl(this, runtimeContext.PeekPrimaryItem());
			runtimeContext.Format.khc = DataCodec.EncodeDefault(soapstr as string);
		}
		else if (runtimeContext.Format.p != null && TextHelper2.Matches<string, string>(runtimeContext.Format.p, "googlegadgetinfo", 571, 524))
		{
			string gmodule = getGoogleGadget();
			// Here and in the iqy branch, headers are set only when an HTTP header item exists in
			// the context.
			if (runtimeContext.LookupItem(HttpHeaderItem.HttpHeaderName) != null) runtimeContext.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Type", "application/xml");
			runtimeContext.Format.khc = DataCodec.EncodeDefault(gmodule);
		}
		else if (runtimeContext.Format.p != null && TextHelper2.Matches<string, string>(runtimeContext.Format.p, "iqy", 198, 241))
		{
			string tempContents = "@html";
			// The ex_non_rss line in the format switches the web query target from @html to
			// @html-x.
			if (RsbUtilities.ContainsLine("ex_non_rss", runtimeContext.Format))
			{
				tempContents = "@html-x";
			}
			string strContents = findXml(runtimeContext.PeekPrimaryItem(), tempContents);
			if (runtimeContext.LookupItem(HttpHeaderItem.HttpHeaderName) != null)
			{
				runtimeContext.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Type", "application/vnd.ms-excel");
				// The download is named after safeTitle, with an .xml extension.
				runtimeContext.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Disposition", "attachment; filename=" + safeTitle() + ".xml");
			}
			runtimeContext.Format.khc = DataCodec.EncodeDefault(strContents);
		}
		else if (runtimeContext.Format.p != null && TextHelper2.Matches<string, string>(runtimeContext.Format.p, "infoxml", 95, 104))
		{
			string strInfoXml = BuildInfoXml();
			runtimeContext.Format.khc = DataCodec.EncodeDefault(strInfoXml);
		}
		else if (runtimeContext.Format.p != null && TextHelper2.Matches<string, string>(runtimeContext.Format.p, "info-j", 622, 601))
		{
			runtimeContext.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Type", "application/json;charset=utf-8");
			string strInfoJson = BuildJson();
			runtimeContext.Format.khc = DataCodec.EncodeDefault(strInfoJson);
		}
		else if (runtimeContext.Format.p != null && TextHelper2.Matches<string, string>(runtimeContext.Format.p, "phoneinfo", 144, 167))
		{
			string strInfoPhone = generatePhoneInfo();
			runtimeContext.Format.khc = DataCodec.EncodeDefault(strInfoPhone);
		}
		else
		{
			// Title is used unless it is null or matches ""; otherwise safeTitle is used.
			// Description follows the same rule, falling back to a generated sentence that names
			// safeTitle.
			string realTitle = "";
			string realDescription = "";

			if (Title != null && !TextHelper2.Matches<string, string>(Title, "", 364, 347))
			{
				realTitle = Title;
			}
			else
			{
				realTitle = safeTitle();
			}

			if (Description != null && !TextHelper2.Matches<string, string>(Description, "", 234, 221))
			{
				realDescription = Description;
			}
			else
			{
				realDescription = "Usage information for the operation " + safeTitle() + ".";
			}
			if (UseUsageLines)
			{
				realDescription = "";
				for (int i = 0; i < usageLines.Length; i++)
				{
					realDescription = realDescription + usageLines[i] + " ";
				}
			}
			// The top item receives the operation-level fields once, while the extra item below is
			// reused for every row.
			ChannelInfo formattedOutput = (ChannelInfo)runtimeContext.PeekTopItem();

			formattedOutput.AddAttribute("rss:title", realTitle);
			formattedOutput.AddAttribute("rss:description", realDescription);
			formattedOutput.AddAttribute("info:methods", Methods);
			formattedOutput.AddAttribute("info:keywords", Keywords);
			formattedOutput.AddAttribute("info:url", Url);
			formattedOutput.AddAttribute("info:treatas", TreatAs);
			formattedOutput.AddAttribute("info:properties", Properties);
			formattedOutput.AddAttribute("info:connection", Connection);

			// formatItem is one shared item. Every loop below removes its info:* and other:*
			// attributes before filling it again, so a row does not carry values left from the row
			// before.
			ChannelInfo formatItem = (ChannelInfo)runtimeContext.PeekExtraItem();
			formatItem.SetCustomAttribute("info", "http://www.vendor.example/ns?BeldeVio/v2/info");

			// Only mode 0 sends the summary row, which repeats the operation-level fields with
			// info:type set to summary.
			if (Mode == ModeSummary)
			{
				formatItem.AddAttribute("info:type", "summary");
				formatItem.AddAttribute("info:name", realTitle);
				formatItem.AddAttribute("info:title", realTitle);
				formatItem.AddAttribute("info:description", realDescription);
				formatItem.AddAttribute("info:methods", Methods);
				formatItem.AddAttribute("info:keywords", Keywords);
				formatItem.AddAttribute("info:url", Url);
				formatItem.AddAttribute("info:treatas", TreatAs);
				formatItem.AddAttribute("info:properties", Properties);
				formatItem.AddAttribute("info:connection", Connection);
				runtimeContext.NotifyService(formatItem);
			}
			// rsbAttrSeq records the names of attribute rows already sent, so the input loop skips
			// inputs with the same name.
			UntypedList rsbAttrSeq = new UntypedList();
			if (Attributes.CountItems() != 0)
			{
				for (int count = 0; count < Attributes.CountItems(); count++)
				{
					formatItem.RemoveAttribute("info:*");
					formatItem.RemoveAttribute("other:*");
					ConnectionOptions di = (ConnectionOptions)Attributes.GetAt(count);
					if (!RsbUtilities.EqualsInvariant(di.domain, NamePattern))
					{
						continue;
					}
					formatItem.AddAttribute("info:type", "data");
					formatItem.AddAttribute("info:name", di.domain);
					rsbAttrSeq.Add(di.domain);
					formatItem.AddAttribute("info:datatype", di.certificateSubject);
					formatItem.AddAttribute("info:description", di.password);
					// required is written as the literal "true" or "false", while the iskey,
					// isreadonly, normalized and isnullable flags go through ToStringOf.
					formatItem.AddAttribute("info:required", di.useSsl ? "true" : "false");
					formatItem.AddAttribute("info:iskey", MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", di.useDefaultCredentials, 52, 57));
					formatItem.AddAttribute("info:isreadonly", MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", di.allowRedirects, 278, 283));
					formatItem.AddAttribute("info:normalized", MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", di.useKeepAlive, 729, 724));
					formatItem.AddAttribute("info:isnullable", MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", di.useCompression, 255, 242));
					formatItem.AddAttribute("info:properties", di.proxyUser);
					formatItem.AddAttribute("info:columnsize", di.proxyPassword);
					formatItem.AddAttribute("info:other", di.authScheme);
					formatItem.AddAttribute("info:alias", di.authRealm);
					formatItem.AddAttribute("info:scale", di.authToken);
					formatItem.AddAttribute("info:references", di.authExtra);
					if (di.keyOptions != null && di.keyOptions.CountItems() > 0)
					{
						formatItem.SetAttributeValues("info:value", di.keyOptions);
					}
					// A null default is still added as info:default, with a null value, so the key
					// is present in both cases.
					if (di.username != null)
					{
						formatItem.AddAttribute("info:default", di.username);
					}
					else
					{
						formatItem.AddAttribute("info:default", null);
					}
					// Extra attributes gathered from the other namespace are copied as other:name,
					// one for each name the cursor from retryPolicy.D() yields, with the value
					// from k(name).
					ListCursor names = (ListCursor)di.retryPolicy.D();
					while (names.HasNext())
					{
						string name = (string)names.Next();
						string val = (string)di.retryPolicy.k(name);
						formatItem.AddAttribute("other:" + name, val);
					}

					runtimeContext.NotifyService(formatItem);
				}
			}

			// Inputs are sent in modes 0 and 1. An input whose name was already sent as an
			// attribute row is skipped.
			if (Mode == ModeSummary || Mode == ModeInputs)
			{
				for (int count = 0; count < Inputs.CountItems(); count++)
				{
					formatItem.RemoveAttribute("info:*");
					formatItem.RemoveAttribute("other:*");
					ConnectionOptions di = (ConnectionOptions)Inputs.GetAt(count);
					if (!RsbUtilities.EqualsInvariant(di.domain, NamePattern) || NameTextHolder.ContainsValue<object, ArrayList>(rsbAttrSeq, di.domain, '˞', 733))
					{
						continue;
					}
					formatItem.AddAttribute("info:type", "input");
					formatItem.AddAttribute("info:name", di.domain);
					formatItem.AddAttribute("info:datatype", di.certificateSubject);
					formatItem.AddAttribute("info:description", di.password);
					formatItem.AddAttribute("info:required", di.useSsl ? "true" : "false");
					formatItem.AddAttribute("info:group", "" + di.host);
					formatItem.AddAttribute("info:source", di.certificateStore);
					formatItem.AddAttribute("info:style", di.proxyHost);
					formatItem.AddAttribute("info:other", di.authScheme);
					formatItem.AddAttribute("info:alias", di.authRealm);
					if (di.keyOptions != null && di.keyOptions.CountItems() > 0)
					{
						formatItem.SetAttributeValues("info:value", di.keyOptions);
					}
					if (di.username != null)
					{
						formatItem.AddAttribute("info:default", di.username);
					}
					else
					{
						formatItem.AddAttribute("info:default", null);
					}

					ListCursor names = (ListCursor)di.retryPolicy.D();
					while (names.HasNext())
					{
						string name = (string)names.Next();
						string val = (string)di.retryPolicy.k(name);
						formatItem.AddAttribute("other:" + name, val);
					}

					runtimeContext.NotifyService(formatItem);
				}
			}

			// Namespace and output rows are produced only for operations without data attributes.
			if (Attributes.CountItems() == 0)
			{
				if (Mode == ModeSummary || Mode == ModeNamespaces)
				{
					for (int count = 0; count < Prefixes.CountItems(); count++)
					{
						formatItem.RemoveAttribute("info:*");
						formatItem.RemoveAttribute("other:*");
						string di = (string)Prefixes.GetAt(count);
						// Namespace rows depend on NamespaceUris being index-aligned with
						// Prefixes.
						string att = (string)NamespaceUris.GetAt(count);

						formatItem.AddAttribute("info:prefix", di);
						formatItem.AddAttribute("info:namespace", att);
						formatItem.AddAttribute("info:type", "namespace");
						runtimeContext.NotifyService(formatItem);
					}
				}

				if (Mode == ModeSummary || Mode == ModeOutputs)
				{
					for (int count = 0; count < Outputs.CountItems(); count++)
					{
						formatItem.RemoveAttribute("info:*");
						formatItem.RemoveAttribute("other:*");
						ConnectionOptions di = (ConnectionOptions)Outputs.GetAt(count);
						if (!RsbUtilities.EqualsInvariant(di.domain, NamePattern))
						{
							continue;
						}
						// A prefixed output name such as ns1:price is split into prefix ns1 and
						// local name price. An unprefixed name takes the first declared prefix, if
						// there is one, and is then written as prefix:name.
						string prefix = "";
						string name = di.domain;
						int index = SocketSupport.IndexOfChar<string>(name, ':', 964, 898);
						if (index != -1)
						{
							prefix = TextCodec.Substring(name, 0, index);
							name = TextCodec.TailOfString(name, index + 1);
						}
						else if (Prefixes.CountItems() > 0)
						{
							prefix = (string)Prefixes.GetAt(0);
						}

						formatItem.AddAttribute("info:type", "output");
						formatItem.AddAttribute("info:name", (EncodeStream.GetStringLength<string>(prefix, 936, 927) == 0 ? "" : prefix + ":") + name);
						formatItem.AddAttribute("info:datatype", di.certificateSubject);
						formatItem.AddAttribute("info:description", di.password);
						formatItem.AddAttribute("info:columnsize", di.proxyPassword);
						formatItem.AddAttribute("info:other", di.authScheme);
						formatItem.AddAttribute("info:alias", di.authRealm);
						// With a prefix, info:ns is the URI of the first declared prefix that
						// matches it. When the loop ends without a match, prefixIndex equals the
						// count and the fixed anonymous namespace is written instead.
						if (!RsbUtilities.IsNullOrEmpty(prefix))
						{
							int prefixIndex;
							for (prefixIndex = 0; prefixIndex < Prefixes.CountItems(); ++prefixIndex)
							{
								if (TextHelper2.Matches<string, string>(prefix, (string)Prefixes.GetAt(prefixIndex), 132, 179))
								{
									formatItem.AddAttribute("info:ns", (string)NamespaceUris.GetAt(prefixIndex));
									break;
								}
							}
							if (prefixIndex == Prefixes.CountItems())
							{
								formatItem.AddAttribute("info:ns", "http://www.vendor.example/ns?BeldeVio/v2/anonymous/");
							}
						}

						ListCursor names = (ListCursor)di.retryPolicy.D();
						while (names.HasNext())
						{
							string name2 = (string)names.Next();
							string val = (string)di.retryPolicy.k(name2);
							formatItem.AddAttribute("other:" + name2, val);
						}
						runtimeContext.NotifyService(formatItem);
					}
				}
			}
		}
	}

	private string getGoogleGadget()
	{
		string height = "600";
		string width = "800";
		string author = "MelmeTro Gadget Generator";
		string author_email = "info@vendor.example";
		string scroll = "true";
		string iconUrl = "http://vendor.example/favicon.ico";
		string href = "http://www.vendor.example";
		string strGadget = "";
		string baseUrl = RsbUtilities.GetServerBaseUrl();
		baseUrl = baseUrl + "?@igoogle";
		strGadget = strGadget + "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";
		strGadget = strGadget + "\n\t<Module>";
		strGadget = strGadget + "\n\t\t<ModulePrefs title=\"" + Title + "\"";
		strGadget = strGadget + "\n\t\t\t title_url=\"" + href + "\"";
		strGadget = strGadget + "\n\t\t\t height=\"" + height + "\"";
		strGadget = strGadget + "\n\t\t\t width=\"" + width + "\"";
		strGadget = strGadget + "\n\t\t\t author=\"" + author + "\"";
		strGadget = strGadget + "\n\t\t\t author_email=\"" + author_email + "\"";
		strGadget = strGadget + "\n\t\t\t scrolling=\"" + scroll + "\">";
		strGadget = strGadget + "\n\t\t\t<Icon>" + iconUrl + "</Icon>";
		strGadget = strGadget + "\n\t\t</ModulePrefs>";
		for (int i = 0; i < Inputs.CountItems(); i++)
		{
			ConnectionOptions input = (ConnectionOptions)Inputs.GetAt(i);

			string dataType = "string";
			string requiredFlag = "false";
			string outputString = "";

			// An input with allowed values becomes an enum preference with one EnumValue child per
			// value. Any other input is a self-closing string preference.
			if (input.useSsl)
				requiredFlag = "true";

			if (input.keyOptions != null && input.keyOptions.CountItems() > 0)
			{
				for (int j = 0; j < input.keyOptions.CountItems(); j++)
				{
					outputString = outputString +
							"\n\t\t\t<EnumValue value=\"" +
							input.keyOptions.GetAt(j) + "\"/>";
				}
				dataType = "enum";
			}

			strGadget = strGadget +
					"\n\t\t<UserPref name=\"" + input.domain +
					"\" display_name=\"" + input.password + "\"";
			strGadget = strGadget + " datatype=\"" + dataType + "\"";
			strGadget = strGadget + " default_value=\"" + input.username + "\"";
			strGadget = strGadget + " required=\"" + requiredFlag;
			if (EncodeStream.GetStringLength<string>(outputString, 137, 190) > 0)
			{
				strGadget = strGadget + "\">" + outputString + "\n\t\t</UserPref>";
			}
			else
			{
				strGadget = strGadget + "\"/>";
			}
		}
		strGadget = strGadget +
				"\n\t\t<Content preferred_width=\"" + width + "\" preferred_height=\"" + height + "\" type=\"url\" href=\"" + baseUrl + "\"/>";
		strGadget = strGadget + "\n\t</Module>";

		return strGadget;
	}

	/// <summary>
	/// Of the parser callbacks this class implements, only ProcessEntry has a body. This handler
	/// and the other empty ones below leave the description unchanged.
	/// </summary>
	public void OnStartDocument(string strModel)
	{
	}

	public void OnEndDocument(string strWSDLModelPath)
	{
	}

	/// <summary>
	/// Parser callback that turns one element into description data. It reads the attribute pairs
	/// on the parser's documentRoot node (key from GetKey, value from GetExtra, prefix from
	/// Namespace) and branches on the tag. info sets operation-level fields; input, attr and output
	/// each append a ConnectionOptions record; ns appends a prefix and URI pair. Other tags are
	/// ignored, and because records are appended as elements arrive, list order follows document
	/// order.
	/// </summary>
	public void ProcessEntry(string name, string tag, string innerXmlStr, bool isSelfClosing)
	{ // Parser callback.
		object root = rsbRuntime.Parser.documentRoot;
		XPathNode node = (XPathNode)root;
		if (TextHelper2.Matches<string, string>(tag, "info", 324, 371))
		{
			for (int i = 0; i < node.Namespaces.CountItems(); i++)
			{
				ServerEntry pair = (ServerEntry)node.Namespaces.GetAt(i);
				// In each branch the if-else chain takes the first key that matches, so a key
				// matched by an earlier test is never checked against the later ones.
				string pname = TransferEventsBase.EncodeValue<string>(pair.GetKey(), 'ʗ', 652);
				string sValue = pair.GetExtra() as string;
				if (TextHelper2.Matches<string, string>(pname, "desc", 367, 343))
				{
					Description = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "url", 275, 299))
				{
					Url = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "title", 211, 235))
				{
					Title = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "style", 324, 380))
				{
					Style = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "link", 278, 289))
				{
					Link = sValue;
				}
				else if (TextCodec.EqualsIgnoreCase(pname, "strict"))
				{
					// strict and validate count as on only when the value, after EncodeValue,
					// matches "true". validate is stored as 1 or 0, so any validate attribute on
					// the info element replaces the not-set value -1.
					Strict = TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(sValue, 'ǐ', 459), "true", 326, 369);
				}
				else if (TextCodec.EqualsIgnoreCase(pname, "treatas"))
				{
					TreatAs = sValue;
				}
				else if (TextCodec.EqualsIgnoreCase(pname, "keywords"))
				{
					Keywords = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "prop", 630, 590))
				{
					Properties = sValue;
				}
				else if (TextCodec.EqualsIgnoreCase(pname, "validate"))
				{
					Validate = TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(sValue, 'Ć', 285), "true", 206, 249) ? 1 : 0;
				}
				else if (TextCodec.EqualsIgnoreCase(pname, "compileoptions"))
				{
					// localOption parses compileoptions into the table that LookupOption reads; an
					// empty value stores null.
					rsbRuntime.CompileOptions = localOption(sValue);
				}
				else if (TextCodec.EqualsIgnoreCase(pname, "connection"))
				{
					Connection = sValue;
				}
			}
		}
		else if (TextHelper2.Matches<string, string>(tag, "input", 40, 31))
		{
			ConnectionOptions knowl_input = new ConnectionOptions();
			for (int i = 0; i < node.Namespaces.CountItems(); i++)
			{
				ServerEntry pair = (ServerEntry)node.Namespaces.GetAt(i);
				string pname = TransferEventsBase.EncodeValue<string>(pair.GetKey(), 'Ǳ', 490);
				string sValue = pair.GetExtra() as string;
				string name2 = TransferEventsBase.EncodeValue<string>(pair.Namespace, 'ć', 284);
				// Attributes in the other namespace are checked first, so an other-prefixed key
				// never reaches the named fields below and is kept in retryPolicy under its key.
				if (TextHelper2.Matches<string, string>(name2, "other", 151, 160))
				{
					knowl_input.retryPolicy.b(pname, sValue);
				}
				else if (TextHelper2.Matches<string, string>(pname, "desc", 764, 708))
				{
					knowl_input.password = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "nam", 462, 502))
				{
					knowl_input.domain = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "req", 502, 462))
				{
					knowl_input.useSsl = TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(sValue, 'ȯ', 564), "true", 52, 3);
				}
				else if (TextHelper2.Matches<string, string>(pname, "def", 532, 556))
				{
					knowl_input.username = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "type", 901, 957) && TextHelper2.Matches<string, string>(name2, "xs", 481, 470))
				{
					knowl_input.certificateSubject = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "value", 272, 296))
				{
					knowl_input.keyOptions = RsbUtilities.SplitTokens(sValue, ",");
					for (int j = 0; j < knowl_input.keyOptions.CountItems(); j++)
					{
						string valueTmp = (string)knowl_input.keyOptions.GetAt(j);
						knowl_input.keyOptions.InsertItem(EnumParser.TrimText<string>(valueTmp, 796, 790), j);
					}
				}
				else if (TextHelper2.Matches<string, string>(pname, "style", 17, 41))
				{
					knowl_input.proxyHost = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "source", 464, 487) || TextHelper2.Matches<string, string>(pname, "src", 98, 85))
				{
					// A source is kept only as the NamespaceUri of a non-attribute, non-empty
					// ColumnReader parsed from it; any other source value is stored as null.
					knowl_input.certificateStore = sValue;
					ColumnReader temp = RsbUtilities.ParseUri(knowl_input.certificateStore) as ColumnReader;
					if (temp != null && !temp.IsAttribute && !temp.IsEmpty)
					{
						knowl_input.certificateStore = temp.NamespaceUri;
					}
					else
					{
						knowl_input.certificateStore = null;
					}
				}
				else if (TextHelper2.Matches<string, string>(pname, "group", 507, 460))
				{
					knowl_input.host = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "key", 620, 596))
				{
					knowl_input.useDefaultCredentials = TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(sValue, '̄', 799), "true", 203, 252);
				}
				else if (TextHelper2.Matches<string, string>(pname, "prop", 950, 910))
				{
					knowl_input.proxyUser = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "other", 832, 888))
				{
					knowl_input.authScheme = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "alias", 231, 223))
				{
					knowl_input.authRealm = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "validate", 869, 861))
				{
					// validate sets timeoutSeconds to 1 or 0. It is the per-item counterpart of
					// Validate and is passed to validateInput in the request checks.
					knowl_input.timeoutSeconds = TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(sValue, 'Á', 218), "true", 790, 801) ? 1 : 0;
				}
			}
			Inputs.Push(knowl_input);
		}
		else if (TextHelper2.Matches<string, string>(tag, "attr", 454, 497))
		{
			// attr elements accept the input keys plus key, readonly, normalized, isnullable,
			// columnsize, scale (also decimaldigits or numericscale) and reference.
			ConnectionOptions knowl_attr = new ConnectionOptions();
			for (int i = 0; i < node.Namespaces.CountItems(); i++)
			{
				ServerEntry pair = (ServerEntry)node.Namespaces.GetAt(i);
				string pname = TransferEventsBase.EncodeValue<string>(pair.GetKey(), 'ȧ', 572);
				string name2 = TransferEventsBase.EncodeValue<string>(pair.Namespace, 'Ʒ', 428);
				string sValue = pair.GetExtra() as string;

				if (TextHelper2.Matches<string, string>(name2, "other", 222, 233))
				{
					knowl_attr.retryPolicy.b(pname, sValue);
				}
				else if (TextHelper2.Matches<string, string>(pname, "desc", 799, 807))
				{
					knowl_attr.password = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "nam", 981, 1005))
				{
					knowl_attr.domain = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "style", 788, 812))
				{
					knowl_attr.proxyHost = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "req", 757, 717))
				{
					knowl_attr.useSsl = TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(sValue, 'ú', 225), "true", 45, 26);
				}
				else if (TextHelper2.Matches<string, string>(pname, "def", 385, 441))
				{
					knowl_attr.username = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "type", 1011, 971) && TextHelper2.Matches<string, string>(name2, "xs", 905, 958))
				{
					knowl_attr.certificateSubject = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "value", 658, 682))
				{
					knowl_attr.keyOptions = RsbUtilities.SplitTokens(sValue, ",");
					for (int j = 0; j < knowl_attr.keyOptions.CountItems(); j++)
					{
						string valueTmp = (string)knowl_attr.keyOptions.GetAt(j);
						knowl_attr.keyOptions.InsertItem(EnumParser.TrimText<string>(valueTmp, 588, 582), j);
					}
				}
				else if (TextHelper2.Matches<string, string>(pname, "key", 75, 115))
				{
					knowl_attr.useDefaultCredentials = TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(sValue, '̴', 815), "true", 774, 817);
				}
				else if (TextHelper2.Matches<string, string>(pname, "readonly", 909, 949))
				{
					knowl_attr.allowRedirects = TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(sValue, '\u0018', 3), "true", 445, 394);
				}
				else if (TextHelper2.Matches<string, string>(pname, "normalized", 306, 266))
				{
					knowl_attr.useKeepAlive = TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(sValue, '͝', 838), "true", 361, 350);
				}
				else if (TextHelper2.Matches<string, string>(pname, "isnullable", 842, 882))
				{
					knowl_attr.useCompression = TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(sValue, '\u0012', 9), "true", 510, 457);
				}
				else if (TextHelper2.Matches<string, string>(pname, "prop", 2, 58))
				{
					knowl_attr.proxyUser = sValue;
				}
				else if (TextCodec.EqualsIgnoreCase(pname, "columnsize"))
				{
					knowl_attr.proxyPassword = sValue;
				}
				else if (TextCodec.EqualsIgnoreCase(pname, "decimaldigits") || TextCodec.EqualsIgnoreCase(pname, "numericscale") || TextCodec.EqualsIgnoreCase(pname, "scale"))
				{
					knowl_attr.authToken = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "other", 113, 73))
				{
					knowl_attr.authScheme = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "alias", 682, 658))
				{
					knowl_attr.authRealm = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "reference", 53, 13))
				{
					knowl_attr.authExtra = sValue;
				}
				else if (TextHelper2.Matches<string, string>(pname, "validate", 305, 265))
				{
					knowl_attr.timeoutSeconds = TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(sValue, 'Ⱥ', 545), "true", 695, 640) ? 1 : 0;
				}
			}
			Attributes.Push(knowl_attr);
		}
		else if (TextHelper2.Matches<string, string>(tag, "ns", 47, 24))
		{
			// An ns element yields a prefix from pref and a URI from any key that starts with
			// name. The pair is stored only when a prefix was given, and both lists are pushed
			// together to keep them aligned.
			NamespaceDeclaration knowl_ns = new NamespaceDeclaration();
			for (int i = 0; i < node.Namespaces.CountItems(); i++)
			{
				ServerEntry pair = (ServerEntry)node.Namespaces.GetAt(i);
				string fieldName = TransferEventsBase.EncodeValue<string>(pair.GetKey(), 'ϣ', 1016);
				string fieldValue = pair.GetExtra() as string;
				if (TextHelper2.Matches<string, string>(fieldName, "pref", 647, 703))
				{
					knowl_ns.Prefix = fieldValue;
				}
				else if (fieldName.StartsWith("name"))
				{
					knowl_ns.Uri = fieldValue;
				}
			}
			knowl_ns.BuildDeclaration(knowl_ns.Prefix, knowl_ns.Uri);
			if (knowl_ns.Prefix != null)
			{
				Prefixes.Push(knowl_ns.Prefix);
				NamespaceUris.Push(knowl_ns.Uri);
			}
		}
		else if (tag.Equals("output"))
		{
			// Output keys are lower-cased and compared directly, so key names match
			// case-insensitively. desc, type, other and alias match as prefixes; name and group
			// match only exactly.
			ConnectionOptions knowl_output = new ConnectionOptions();
			for (int i = 0; i < node.Namespaces.CountItems(); i++)
			{
				ServerEntry pair = (ServerEntry)node.Namespaces.GetAt(i);
				string lowername = pair.GetKey().ToLower();
				string name2 = pair.Namespace.ToLower();
				string sValue = pair.GetExtra() as string;
				if (name2.Equals("other"))
				{
					knowl_output.retryPolicy.b(lowername, sValue);
				}
				else if (lowername.StartsWith("desc"))
				{
					knowl_output.password = sValue;
				}
				else if (lowername.Equals("name"))
				{
					knowl_output.domain = sValue;
				}
				else if (lowername.StartsWith("type") && name2.Equals("xs"))
				{
					knowl_output.certificateSubject = sValue;
				}
				else if (lowername.Equals("group"))
				{
					knowl_output.host = sValue;
				}
				else if (TextCodec.EqualsIgnoreCase(lowername, "columnsize"))
				{
					knowl_output.proxyPassword = sValue;
				}
				else if (lowername.StartsWith("other"))
				{
					knowl_output.authScheme = sValue;
				}
				else if (lowername.StartsWith("alias"))
				{
					knowl_output.authRealm = sValue;
				}
			}
			Outputs.Push(knowl_output);
		}
	}

	public void OnComment(string strInput)
	{
	}

	public void NotifyRecordUpdated(int integerTreatAs, string strSeperator)
	{
	}

	public void OnAttributeList(string name, string[] attributes)
	{
	}

	public void OnEntityReference(string dataStatements)
	{
	}

	public void OnDoctype(string unhandledXml)
	{
		// ignore...
	}

	public void OnXmlDeclaration(string interceptCustomItem)
	{
		// ignore...
	}

	public void OnCData(string name, string value)
	{
	}

	public void OnStartElement(string name, string tag, string innerxmlstr, bool isSelfClosing)
	{
	}

	public void OnEndElement(string name, string data)
	{
	}

	/// <summary>
	/// Formats one usage-text item: the padded name with its description, then an allowed-values
	/// line and a default line when present. A null default prints no default line, while an empty
	/// default prints an empty one.
	/// </summary>
	private string safeAttrDescription(ConnectionOptions infoItem)
	{
		string attributeInfo = "";
		attributeInfo = attributeInfo + " " + attributeFormat(infoItem.domain) + infoItem.password + "\n";

		if (infoItem.keyOptions != null && infoItem.keyOptions.CountItems() > 0)
		{
			attributeInfo = attributeInfo + " " + attributeFormat("") + " Allowed Values : ";
			for (int i = 0; i < infoItem.keyOptions.CountItems(); i++)
			{
				if (i != 0)
				{
					attributeInfo = attributeInfo + ", ";
				}
				attributeInfo = attributeInfo + (string)infoItem.keyOptions.GetAt(i);
			}
			attributeInfo = attributeInfo + "\n";
		}

		if (infoItem.username != null)
		{
			attributeInfo = attributeInfo + " " + attributeFormat("") + " Default : " + infoItem.username + "\n";
		}

		return attributeInfo;
	}

	/// <summary>
	/// Left-aligns the value in a 20-character field and adds " : ", so "Name" becomes Name
	/// followed by 16 spaces and " : ". Longer values are not cut.
	/// </summary>
	private string attributeFormat(string value)
	{
		return string.Format("{0,-20}", value) + " : ";
	}

	public string GetLabel()
	{
		return Label;
	}

	public string GetDescription()
	{
		return Description;
	}

	public UntypedList GetInputs()
	{
		return Inputs;
	}

	public UntypedList GetNamespaceUris()
	{
		return NamespaceUris;
	}

	public UntypedList GetOutputs()
	{
		return Outputs;
	}

	public UntypedList GetPrefixes()
	{
		return Prefixes;
	}

	/// <summary>
	/// Joins the inputs' source values, each preceded by a space, and skips those that match "".
	/// Sources a, empty and b give " a b".
	/// </summary>
	public string GetSourceList()
	{
		string val = "";
		for (int i = 0; i < Inputs.CountItems(); i++)
		{
			string tmpText = ((ConnectionOptions)GetInputs().PeekAt(i)).certificateStore;
			if (!TextHelper2.Matches<string, string>(tmpText, "", 736, 727))
			{
				val = val + " " + tmpText;
			}
		}
		return val;
	}

	/// <summary>
	/// Checks a request against the data attributes and collects their values into a new info_item.
	/// Post data from odata:postdata, atom:postdata or json:postdata, tried in that order, is
	/// loaded into the _postdata item, and function arguments from odata:path are parsed into
	/// pathInfoItem. Each plain attribute takes the first value found, which must be single, among
	/// its allowed values if any, and pass the script check. Inputs are then resolved through
	/// executeScriptOp, and the rss title, description and link are set on the top item.
	/// </summary>
	public ChannelInfo BuildRequest(ChannelInfo rsbLocalItem, ScriptContext templateParameters)
	{
		ChannelInfo inputFormatItem = (ChannelInfo)templateParameters.PeekTopItem();
		// The _postdata item is fetched or created and made active before any post data is loaded
		// into it.
		ChannelInfo postData = (ChannelInfo)templateParameters.GetOrCreateItem("_postdata");
		postData.SetActive(true);
		ChannelInfo pathInfoItem = new ChannelInfo("pathinfo_item");
		// A parsed odata:path adds the FormatAsEntry line to the format, as loaded post data does.
		bool isPathInfo = RsbUtilities.ParseFunctionArguments(inputFormatItem.ResolveAttribute("odata:path", false), pathInfoItem);
		if (isPathInfo)
		{
			RsbUtilities.AppendIndentedLine("FormatAsEntry", templateParameters.Format);
		}

		bool isJson = false;
		string strPostData = inputFormatItem.ResolveAttribute("odata:postdata", false);
		if (strPostData == null)
		{
			strPostData = inputFormatItem.ResolveAttribute("atom:postdata", false);
		}
		if (strPostData == null)
		{
			strPostData = inputFormatItem.ResolveAttribute("json:postdata", false);
			// isJson is true only when the JSON key supplied the data.
			isJson = strPostData != null;
		}

		if (strPostData != null)
		{
			RsbUtilities.ProcessPostData(templateParameters, postData, strPostData, isJson);
			RsbUtilities.AppendIndentedLine("FormatAsEntry", templateParameters.Format);
		}
		ChannelInfo inputItemFormatRequested = new ChannelInfo("info_item");
		UntypedList syncListRsbInfoAttributes = new UntypedList();
		for (int k = 0; k < Attributes.CountItems(); k++)
		{
			ConnectionOptions syncInfoDataItem = (ConnectionOptions)Attributes.GetAt(k);
			ColumnReader rsbInfoAttribute = RsbUtilities.ParseUri(syncInfoDataItem.domain) as ColumnReader;
			if (rsbInfoAttribute == null)
			{
				throw new RSBException("rsb:info_check", "Info could not be processed. An invalid attribute name '" + syncInfoDataItem.domain + "' was used.");
			}
			// Key attributes are collected so that, when exactly one exists and no value was found
			// for it, the path's _defaultVALUE can fill it after the loop.
			if (syncInfoDataItem.useDefaultCredentials)
			{
				syncListRsbInfoAttributes.Add(rsbInfoAttribute.NamespaceUri);
			}
			if (!rsbInfoAttribute.IsAttribute && !rsbInfoAttribute.IsEmpty)
			{
				// The post-data lookup tries the full declared name, then its NamespaceUri, then
				// its Value.
				string rsbActualItem = postData.ResolveAttribute(syncInfoDataItem.domain, false);
				if (rsbActualItem == null)
				{
					rsbActualItem = postData.ResolveAttribute(rsbInfoAttribute.NamespaceUri, false);
				}
				if (rsbActualItem == null)
				{
					rsbActualItem = postData.ResolveAttribute(rsbInfoAttribute.Value, false);
				}
				// Path info is consulted only for key attributes.
				if (rsbActualItem == null && syncInfoDataItem.useDefaultCredentials)
				{
					rsbActualItem = pathInfoItem.GetAttributeValue(rsbInfoAttribute.NamespaceUri);
				}
				// More than one request value for the attribute is rejected, whichever source the
				// value was finally taken from.
				int paramsValue = rsbLocalItem.CountAttributeValues(rsbInfoAttribute.NamespaceUri, true);
				if (paramsValue > 1)
				{
					throw new RSBException("rsb:info_check", "The data table " + safeTitle() + " expects a single value for the attribute '" + syncInfoDataItem.domain + "'. More than one value was provided.");
				}
				// Request-item values come last, first by NamespaceUri and then by Value.
				if (rsbActualItem == null) rsbActualItem = rsbLocalItem.GetAttributeValue(rsbInfoAttribute.NamespaceUri);
				if (rsbActualItem == null) rsbActualItem = rsbLocalItem.GetAttributeValue(rsbInfoAttribute.Value);

				if (rsbActualItem != null)
				{
					// The allowed-values check stops at the first match. When nothing matches, r
					// ends equal to the count and strValues holds the full comma-separated list
					// for the error: with values a and b and input c, the message lists "a, b".
					if (syncInfoDataItem.keyOptions != null && syncInfoDataItem.keyOptions.CountItems() > 0)
					{
						int r;
						string strValues = "";
						for (r = 0; r < syncInfoDataItem.keyOptions.CountItems(); r++)
						{
							if (r != 0)
							{
								strValues = strValues + ", ";
							}
							strValues = strValues + (string)syncInfoDataItem.keyOptions.GetAt(r);
							if (TextHelper2.Matches<string, string>(rsbActualItem, (string)syncInfoDataItem.keyOptions.GetAt(r), 984, 1007))
							{
								break;
							}
						}

						if (r == syncInfoDataItem.keyOptions.CountItems()) throw new RSBException("rsb:info_check",
							"The data table " + safeTitle() + " expects one of the following as a value for the attribute '" + syncInfoDataItem.domain + "'. The eligible values are: " + strValues);
					}

					// The script check applies when either the operation-level Validate or this
					// item's timeoutSeconds resolves to true through validateInput. It rejects
					// values that MatchesValue finds matching "<script".
					if (validateInput(Validate) || validateInput(syncInfoDataItem.timeoutSeconds))
					{
						if (Extensions.MatchesValue<string, string>(rsbActualItem, "<script", 335, 344))
						{
							throw ErrorFactory2.Create("rsb:info_check", "Invalid input for attribute {0} to operation {1}.", new object[] { syncInfoDataItem.domain, safeTitle() });
						}
					}
				}
				// The value is added under the attribute's NamespaceUri even when it is null.
				inputItemFormatRequested.AddAttribute(rsbInfoAttribute.NamespaceUri, rsbActualItem);
			}
			else if (rsbInfoAttribute.IsAttribute)
			{
				// Attribute-style entries take every request value under Value, and each value
				// goes through the allowed-values and script checks. The whole list, possibly
				// null, is then set on the result.
				UntypedList sequenceOfAttrValues = rsbLocalItem.FindValues(rsbInfoAttribute.Value, true) as UntypedList;
				if (sequenceOfAttrValues != null)
				{
					for (int r = 0; r < sequenceOfAttrValues.CountItems(); r++)
					{
						string tempValue = (string)sequenceOfAttrValues.PeekAt(r);
						if (syncInfoDataItem.keyOptions != null && syncInfoDataItem.keyOptions.CountItems() > 0)
						{
							int t;
							string strValues = "";
							for (t = 0; t < syncInfoDataItem.keyOptions.CountItems(); t++)
							{
								if (t != 0)
								{
									strValues = strValues + ", ";
								}
								strValues = strValues + (string)syncInfoDataItem.keyOptions.GetAt(t);
								if (TextHelper2.Matches<string, string>(tempValue, (string)syncInfoDataItem.keyOptions.GetAt(t), 67, 116)) break;
							}
							if (t == syncInfoDataItem.keyOptions.CountItems()) throw new RSBException("rsb:info_check",
								"The operation " + safeTitle() + " expects one of the following as a value for the attribute '" + syncInfoDataItem.domain + "'. The eligible values are: " + strValues);
						}
						if (validateInput(Validate) || validateInput(syncInfoDataItem.timeoutSeconds))
						{
							if (tempValue != null && Extensions.MatchesValue<string, string>(tempValue, "<script", 770, 789))
							{
								throw ErrorFactory2.Create("rsb:info_check", "Invalid input for attribute {0} to operation {1}.", new object[] { syncInfoDataItem.domain, safeTitle() });
							}
						}
					}
				}
				inputItemFormatRequested.SetAttributeValues(rsbInfoAttribute.Value, sequenceOfAttrValues);
			}
			else
			{
				// For data attributes, a name that is neither plain nor attribute-style is
				// rejected.
				throw new RSBException("rsb:info_check", "Info could not be processed. An invalid attribute name '" + syncInfoDataItem.domain + "' was used.");
			}
		}

		if (syncListRsbInfoAttributes.CountItems() == 1 && inputItemFormatRequested.GetAttributeValue((string)syncListRsbInfoAttributes.GetAt(0)) == null)
		{
			inputItemFormatRequested.AddAttribute((string)syncListRsbInfoAttributes.GetAt(0), pathInfoItem.ResolveAttribute("_defaultVALUE", false));
		}

		// Inputs are resolved into the same result item after the attributes. null is passed as
		// the source table, so input sources are not consulted here.
		executeScriptOp(templateParameters, inputItemFormatRequested, rsbLocalItem, null);

		// _opname always carries safeTitle, while rss:title prefers a non-empty Title.
		inputFormatItem.AddAttribute("_opname", safeTitle());
		if (EncodeStream.GetStringLength<string>(Title, 785, 806) > 0)
		{
			inputFormatItem.AddAttribute("rss:title", Title);
		}
		else
		{
			inputFormatItem.AddAttribute("rss:title", safeTitle());
		}
		inputFormatItem.AddAttribute("rss:description", Description);
		// rss:link is filled only when the item has none: Link if it is set, otherwise the server
		// base URL with ?@html.
		if (inputFormatItem.GetAttributeCount("rss:link") == 0)
		{
			if (Link.Length > 0)
			{
				inputFormatItem.AddAttribute("rss:link", Link);
			}
			else
			{
				string tempLink = RsbUtilities.GetServerBaseUrl() + "?@html";
				if (tempLink.Length > 0)
				{
					inputFormatItem.AddAttribute("rss:link", tempLink);
				}
			}
		}

		return inputItemFormatRequested;
	}

	/// <summary>
	/// Resolves each declared input into rsbOutputItem and throws an rsb:info_check error at the
	/// first input that fails. Names, with spaces removed, are parsed into a ColumnReader. Plain
	/// names get a single value, attribute-style names get every matching value, and empty names
	/// match child names through FindChildren. Each value must be among the allowed values when a
	/// list is given, and must pass the script check when validation is on.
	/// </summary>
	private void executeScriptOp(ScriptContext runtimeContext, ChannelInfo rsbOutputItem, ChannelInfo rsbLocalItem, string infoAttrRecordCollection)
	{
		for (int i = 0; i < Inputs.CountItems(); i++)
		{
			ConnectionOptions inputItem = (ConnectionOptions)Inputs.GetAt(i);
			// Spaces are removed only for parsing; error messages and the child-name branch use
			// the name as declared.
			string searchAttribute = inputItem.domain.Replace(" ", "");
			ColumnReader inputRsbAttribute = RsbUtilities.ParseUri(searchAttribute) as ColumnReader;
			if (inputRsbAttribute == null)
			{
				string x = "rsb:info_check";
				string x2 = "The inputs could not be processed. An invalid attribute name '{0}' was used.";
				object[] x3 = new object[1];
				x3[0] = inputItem.domain;
				throw ErrorFactory2.Create(x, x2, x3);
			}
			if (!inputRsbAttribute.IsAttribute && !inputRsbAttribute.IsEmpty)
			{
				bool isValidateLocal = false;
				string strTmp = null;

				// A plain input takes its value, in order, from exactly one request value, then
				// from the source column in the infoAttrRecordCollection table, then from the
				// default. With none of these and required set, the call throws, and two or more
				// request values always throw. For example, an input with default 10 gets 10 when
				// no request value is given and 5 when the request value is 5.
				int paramsValue = rsbLocalItem.CountAttributeValues(inputRsbAttribute.Value, true);
				if (paramsValue == 1)
				{
					isValidateLocal = true;
					strTmp = rsbLocalItem.GetAttributeValue(inputRsbAttribute.Value);
					if (inputItem.keyOptions != null && inputItem.keyOptions.CountItems() > 0)
					{
						int r;
						string strValues = "";
						for (r = 0; r < inputItem.keyOptions.CountItems(); r++)
						{
							if (r != 0)
							{
								strValues = strValues + ", ";
							}
							strValues = strValues + (string)inputItem.keyOptions.GetAt(r);
							if (TextHelper2.Matches<string, string>(strTmp, (string)inputItem.keyOptions.GetAt(r), 80, 103)) break;
						}
						if (r == inputItem.keyOptions.CountItems())
						{
							throw ErrorFactory2.Create("rsb:info_check", "The operation {0} expects one of the following as a value for the attribute {1}'. The eligible values are: {2}.", new object[] { safeTitle(), inputItem.domain, strValues });
						}
					}
					if (validateInput(Validate) || validateInput(inputItem.timeoutSeconds))
					{
						if (strTmp != null && Extensions.MatchesValue<string, string>(strTmp, "<script", 454, 465))
						{
							throw ErrorFactory2.Create("rsb:info_check", "Invalid input for attribute {0} to operation {1}.", new object[] { inputItem.domain, safeTitle() });
						}
					}
				}
				else if (paramsValue > 1)
				{
					throw ErrorFactory2.Create("rsb:info_check", "The operation {0} expects a single value for the attribute {1}. More than one value was provided.", new object[] { safeTitle(), inputItem.domain });
				}

				// The source is looked up only when table text is supplied: BuildInfoItem passes
				// Format.D here, while BuildRequest passes null.
				if (!isValidateLocal && !RsbUtilities.IsNullOrEmpty(inputItem.certificateStore))
				{
					string sourceValue = null;
					if (infoAttrRecordCollection != null)
					{
						ProfileManager2 entityUtil = new ProfileManager2(infoAttrRecordCollection);
						sourceValue = entityUtil.GetValue(inputItem.certificateStore);
					}
					if (sourceValue != null)
					{
						strTmp = sourceValue;
						isValidateLocal = true;
					}
				}

				if (!isValidateLocal && inputItem.username != null)
				{
					strTmp = inputItem.username;
					isValidateLocal = true;
				}
				if (!isValidateLocal && inputItem.useSsl)
				{
					string tempStr1 = "rsb:info_check";
					string tempStr2 = "The attribute {0} is required by {1}.";
					object[] tempObject = new object[2] { inputItem.domain, safeTitle() };
					throw ErrorFactory2.Create(tempStr1, tempStr2, tempObject);
				}

				// Nothing is added when no value was found for an optional input.
				if (isValidateLocal)
				{
					rsbOutputItem.AddAttribute(inputRsbAttribute.Value, strTmp); // Assign the value.
				}
			}
			else if (inputRsbAttribute.IsAttribute)
			{
				UntypedList rsbLocalItemList = rsbLocalItem.FindValues(inputRsbAttribute.Value, true) as UntypedList;

				// A required attribute-style input needs at least one request value.
				if (inputItem.useSsl && (rsbLocalItemList == null || rsbLocalItemList.CountItems() == 0))
				{
					string tempStr1 = "rsb:info_check";
					string tempStr2 = "The attribute {0} is required by {1}.";
					object[] tempObject = new object[2] { inputItem.domain, safeTitle() };
					throw ErrorFactory2.Create(tempStr1, tempStr2, tempObject);
				}

				if (rsbLocalItemList != null)
				{
					for (int j = 0; j < rsbLocalItemList.CountItems(); j++)
					{
						string tempValue = (string)rsbLocalItemList.PeekAt(j);
						if (inputItem.keyOptions != null && inputItem.keyOptions.CountItems() > 0)
						{
							int k;
							string strValues = "";

							for (k = 0; k < inputItem.keyOptions.CountItems(); ++k)
							{
								if (k != 0) strValues = strValues + ", ";
								strValues = strValues + (string)inputItem.keyOptions.GetAt(k);
								if (TextHelper2.Matches<string, string>(tempValue, (string)inputItem.keyOptions.GetAt(k), 590, 633)) break;
							}

							if (k == inputItem.keyOptions.CountItems())
							{
								throw ErrorFactory2.Create("rsb:info_check", "The operation {0} expects one of the following as a value for the attribute {1}. The eligible values are: {2}.", new object[] { safeTitle(), inputItem.domain, strValues });
							}
						}

						if (validateInput(Validate) || validateInput(inputItem.timeoutSeconds))
						{
							if (tempValue != null && Extensions.MatchesValue<string, string>(tempValue, "<script", 467, 452))
							{
								throw ErrorFactory2.Create("rsb:info_check", "Invalid input for attribute {0} to operation {1}.", new object[] { inputItem.domain, safeTitle() });
							}
						}
					}
				}
				rsbOutputItem.SetAttributeValues(inputRsbAttribute.Value, rsbLocalItemList);
			}
			else
			{
				// Each matching child name is copied with all of its values, each checked in turn.
				// In this branch the allowed values in the error message are separated by newlines
				// instead of commas.
				UntypedList rsbLocalItemList = (UntypedList)rsbLocalItem.FindChildren(inputItem.domain, true);

				if (inputItem.useSsl && rsbLocalItemList.CountItems() == 0)
				{
					string tempStr1 = "rsb:info_check";
					string tempStr2 = "At least one attribute matching {0} is required to call the operation {1}.";
					object[] tempObject = new object[2] { inputItem.domain, safeTitle() };
					throw ErrorFactory2.Create(tempStr1, tempStr2, tempObject);
				}

				for (int j = 0; j < rsbLocalItemList.CountItems(); j++)
				{
					string tempKey = (string)rsbLocalItemList.GetAt(j);
					UntypedList tempValues = rsbLocalItem.FindValues(tempKey, true) as UntypedList;
					if (tempValues != null)
					{
						for (int n = 0; n < tempValues.CountItems(); n++)
						{
							string tempValue = (string)tempValues.PeekAt(n);
							if (inputItem.keyOptions != null && inputItem.keyOptions.CountItems() > 0)
							{
								int r;
								string strValues = "";
								for (r = 0; r < inputItem.keyOptions.CountItems(); r++)
								{
									strValues = strValues + (string)inputItem.keyOptions.GetAt(r) + "\n";

									if (TextHelper2.Matches<string, string>(tempValue, (string)inputItem.keyOptions.GetAt(r), 672, 663)) break;
								}

								if (r == inputItem.keyOptions.CountItems())
								{
									throw ErrorFactory2.Create("rsb:info_check", "The operation {0} expects one of the following as a value for the attribute {1}. The eligible values are: {2}.", new object[] { safeTitle(), inputItem.domain, strValues });
								}
							}

							if (validateInput(Validate) || validateInput(inputItem.timeoutSeconds))
							{
								if (tempValue != null && Extensions.MatchesValue<string, string>(tempValue, "<script", 405, 386))
								{
									throw ErrorFactory2.Create("rsb:info_check", "Invalid input for attribute {0} to operation {1}.", new object[] { tempKey, safeTitle() });
								}
							}
						}
					}
					rsbOutputItem.SetAttributeValues(tempKey, tempValues);
				}
			}
		}
	}

	/// <summary>
	/// Prepares an ordinary call. It resolves inputs into a new info_item, using Format.D as the
	/// source table, and sets _opname, title and description on the top item, plus link and treatas
	/// when the item has none. It then declares every namespace pair on the extra item; the first
	/// prefix also becomes that item's Prefix and this object's Label, so GetLabel returns it only
	/// after this has run.
	/// </summary>
	public ChannelInfo BuildInfoItem(ChannelInfo rsbLocalItem, ScriptContext runtimeContext)
	{
		ChannelInfo formatItem = (ChannelInfo)runtimeContext.PeekExtraItem();
		ChannelInfo outputItem = (ChannelInfo)runtimeContext.PeekTopItem();
		string script = runtimeContext.Format.D;
		ChannelInfo infoItem = new ChannelInfo("info_item");
		executeScriptOp(runtimeContext, infoItem, rsbLocalItem, script);
		outputItem.AddAttribute("_opname", safeTitle());
		if (EncodeStream.GetStringLength<string>(Title, 519, 560) > 0)
		{
			outputItem.AddAttribute("rss:title", Title);
		}
		else
		{
			outputItem.AddAttribute("rss:title", safeTitle());
		}
		outputItem.AddAttribute("rss:description", Description);
		if (outputItem.GetAttributeCount("rss:link") == 0)
		{
			if (EncodeStream.GetStringLength<string>(Link, 413, 426) > 0)
			{
				outputItem.AddAttribute("rss:link", Link);
			}
			else
			{
				// Unlike in BuildRequest, the fallback link here is the bare server base URL.
				string tempLink = RsbUtilities.GetServerBaseUrl() + "";
				if (EncodeStream.GetStringLength<string>(tempLink, 418, 405) > 0)
				{
					outputItem.AddAttribute("rss:link", tempLink);
				}
			}
		}
		if (outputItem.GetAttributeCount("rss:treatas") == 0 && TreatAs != null)
		{
			outputItem.AddAttribute("rss:treatas", TreatAs);
		}

		// Send namespace mappings.
		for (int i = 0; i < Prefixes.CountItems(); i++)
		{
			string tempStr1 = (string)Prefixes.GetAt(i);
			string tempStr2 = (string)NamespaceUris.GetAt(i);
			formatItem.SetCustomAttribute(tempStr1, tempStr2);
			if (i == 0)
			{
				formatItem.Prefix = tempStr1;
				Label = tempStr1;
			}
		}
		return infoItem;
	}

	/// <summary>
	/// Writes the description into a ChannelInfo as info:operation keys plus parallel value lists,
	/// with one entry per item at the same index in each list. Without data attributes it writes
	/// the prefixes with their namespaces, the inputs and the outputs; with data attributes it
	/// writes only the attr lists.
	/// </summary>
	public void WriteInfo(ChannelInfo infoItem)
	{
		infoItem.AddAttribute("info:operation", Name);
		infoItem.AddAttribute("info:operation@title", Title);
		infoItem.AddAttribute("info:operation@description", Description);
		infoItem.AddAttribute("info:operation@methods", Methods);
		if (Attributes.CountItems() == 0)
		{
			UntypedList prefixes = new UntypedList();
			UntypedList namespaces = new UntypedList();
			for (int i = 0; i < Prefixes.CountItems(); i++)
			{
				prefixes.Add((string)Prefixes.GetAt(i));
				namespaces.Add((string)NamespaceUris.GetAt(i));
			}
			infoItem.SetAttributeValues("info:prefix", prefixes);
			infoItem.SetAttributeValues("info:prefix@ns", namespaces);

			UntypedList names = new UntypedList();
			UntypedList descriptions = new UntypedList();
			UntypedList defaults = new UntypedList();
			UntypedList sources = new UntypedList();
			UntypedList styles = new UntypedList();
			UntypedList groups = new UntypedList();
			UntypedList dataTypes = new UntypedList();
			UntypedList others = new UntypedList();
			UntypedList aliases = new UntypedList();
			UntypedList keys = new UntypedList();
			UntypedList requireds = new UntypedList();
			UntypedList nullDefaults = new UntypedList();
			for (int i = 0; i < Inputs.CountItems(); i++)
			{
				ConnectionOptions input = (ConnectionOptions)Inputs.GetAt(i);
				names.Add(input.domain);
				descriptions.Add(input.password);
				// A null default is stored as "" with nulldefault set to "true", which
				// parseElement turns back into null.
				if (input.username == null)
				{
					defaults.Add("");
					nullDefaults.Add("true");
				}
				else
				{
					defaults.Add(input.username);
					nullDefaults.Add("false");
				}
				sources.Add(input.certificateStore);
				styles.Add(input.proxyHost);
				groups.Add(input.host);
				dataTypes.Add(input.certificateSubject);
				others.Add(input.authScheme);
				aliases.Add(input.authRealm);
				keys.Add(input.useDefaultCredentials ? "true" : "false");
				requireds.Add(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", input.useSsl, 401, 412));
			}
			infoItem.SetAttributeValues("info:input@name", names);
			infoItem.SetAttributeValues("info:input@description", descriptions);
			infoItem.SetAttributeValues("info:input@default", defaults);
			infoItem.SetAttributeValues("info:input@nulldefault", nullDefaults);
			infoItem.SetAttributeValues("info:input@source", sources);
			infoItem.SetAttributeValues("info:input@style", styles);
			infoItem.SetAttributeValues("info:input@group", groups);
			infoItem.SetAttributeValues("info:input@ds:type", dataTypes);
			infoItem.SetAttributeValues("info:input@other", others);
			infoItem.SetAttributeValues("info:input@alias", aliases);
			infoItem.SetAttributeValues("info:input@key", keys);
			infoItem.SetAttributeValues("info:input@required", requireds);

			UntypedList outputNames = new UntypedList();
			UntypedList outputTypes = new UntypedList();
			UntypedList outputDescriptions = new UntypedList();
			UntypedList outputOthers = new UntypedList();
			UntypedList outputAliases = new UntypedList();
			for (int i = 0; i < Outputs.CountItems(); i++)
			{
				ConnectionOptions output = (ConnectionOptions)Outputs.GetAt(i);
				outputNames.Add(output.domain);
				outputDescriptions.Add(output.password);
				outputTypes.Add(output.certificateSubject);
				outputOthers.Add(output.authScheme);
				outputAliases.Add(output.authRealm);
			}
			infoItem.SetAttributeValues("info:output", outputNames);
			infoItem.SetAttributeValues("info:output@description", outputDescriptions);
			infoItem.SetAttributeValues("info:output@datatype", outputTypes);
			infoItem.SetAttributeValues("info:output@other", outputOthers);
			infoItem.SetAttributeValues("info:output@alias", outputAliases);
		}
		else
		{
			UntypedList names = new UntypedList();
			UntypedList descriptions = new UntypedList();
			UntypedList styles = new UntypedList();
			UntypedList dataTypes = new UntypedList();
			UntypedList others = new UntypedList();
			UntypedList aliases = new UntypedList();
			UntypedList keys = new UntypedList();
			UntypedList readOnlys = new UntypedList();
			for (int i = 0; i < Attributes.CountItems(); i++)
			{
				ConnectionOptions attr = (ConnectionOptions)Attributes.GetAt(i);
				names.Add(attr.domain);
				descriptions.Add(attr.password);
				styles.Add(attr.proxyHost);
				dataTypes.Add(attr.certificateSubject);
				others.Add(attr.authScheme);
				aliases.Add(attr.authRealm);
				keys.Add(attr.useDefaultCredentials ? "true" : "false");
				readOnlys.Add(attr.allowRedirects ? "true" : "false");
			}
			infoItem.SetAttributeValues("info:attr@name", names);
			infoItem.SetAttributeValues("info:attr@description", descriptions);
			infoItem.SetAttributeValues("info:attr@style", styles);
			infoItem.SetAttributeValues("info:attr@xs:type", dataTypes);
			infoItem.SetAttributeValues("info:attr@other", others);
			infoItem.SetAttributeValues("info:attr@alias", aliases);
			infoItem.SetAttributeValues("info:attr@key", keys);
			infoItem.SetAttributeValues("info:attr@readonly", readOnlys);
		}
	}

	/// <summary>
	/// Builds an info XML document with title, methods and description on the root element. Without
	/// data attributes it writes the ns elements first, then inputs and outputs; otherwise it
	/// writes only attr elements. Input descriptions and defaults, and attr names, descriptions and
	/// values, pass through EscapeXml; other values are inserted as they are.
	/// </summary>
	public string BuildInfoXml()
	{
		string strPlain = "";
		strPlain = "<info xmlns:rsb=\"http://www.vendor.example/ns?BeldeVio/v2/\" ";
		strPlain = strPlain + "xmlns:xs=\"http://www.w3.org/2001/XMLSchema-instance\" ";

		strPlain = strPlain + "title=\"" + Title + "\"";
		strPlain = strPlain + " methods=\"" + Methods + "\"";
		strPlain = strPlain + " description=\"" + GetDescription() + "\">\n";

		if (Attributes.CountItems() == 0)
		{
			// put namespaces at the top first!
			for (int i = 0; i < Prefixes.CountItems(); i++)
			{
				string obj = (string)Prefixes.GetAt(i);
				string m = (string)NamespaceUris.GetAt(i);
				strPlain = strPlain + "<ns prefix=\"" + obj + "\" name=\"" + m + "\"/>\n";
			}

			for (int i = 0; i < Inputs.CountItems(); i++)
			{
				ConnectionOptions inp = (ConnectionOptions)Inputs.GetAt(i);
				strPlain = strPlain + "<input name=\"" + inp.domain + "\" ";
				strPlain = strPlain + "description=\"" + RsbUtilities.EscapeXml(inp.password) + "\" ";
				if (!RsbUtilities.IsNullOrEmpty(inp.username))
				{
					strPlain = strPlain + "default=\"" + RsbUtilities.EscapeXml(inp.username) + "\" ";
				}
				if (!RsbUtilities.IsNullOrEmpty(inp.certificateStore))
				{
					strPlain = strPlain + "source=\"" + inp.certificateStore + "\" ";
				}
				if (!RsbUtilities.IsNullOrEmpty(inp.proxyHost))
				{
					strPlain = strPlain + "style=\"" + inp.proxyHost + "\" ";
				}
				if (!RsbUtilities.IsNullOrEmpty(inp.host))
				{
					strPlain = strPlain + "group=\"" + inp.host + "\" ";
				}
				if (!RsbUtilities.IsNullOrEmpty(inp.certificateSubject))
				{
					strPlain = strPlain + "xs:type=\"" + inp.certificateSubject + "\" ";
				}
				if (!RsbUtilities.IsNullOrEmpty(inp.authScheme))
				{
					strPlain = strPlain + "other=\"" + inp.authScheme + "\" ";
				}
				if (!RsbUtilities.IsNullOrEmpty(inp.authRealm))
				{
					strPlain = strPlain + "alias=\"" + inp.authRealm + "\" ";
				}
				if (inp.useDefaultCredentials)
				{
					strPlain = strPlain + "key=\"true\" ";
				}
				if (inp.keyOptions != null && inp.keyOptions.CountItems() > 0)
				{
					strPlain = strPlain + "values=\"";
					for (int j = 0; j < inp.keyOptions.CountItems(); j++)
					{
						if (j != 0)
						{
							strPlain = strPlain + ",";
						}
						strPlain = strPlain + (string)inp.keyOptions.GetAt(j);
					}
					strPlain = strPlain + "\" ";
				}
				// Concatenating a bool writes its C# text form, True or False.
				strPlain = strPlain + "required=\"" + inp.useSsl + "\" ";
				strPlain = strPlain + "/>\n";
			}
			for (int i = 0; i < Outputs.CountItems(); i++)
			{
				ConnectionOptions outp = (ConnectionOptions)Outputs.GetAt(i);
				strPlain = strPlain + "<output name=\"" + outp.domain + "\" ";
				if (!RsbUtilities.IsNullOrEmpty(outp.certificateSubject))
				{
					strPlain = strPlain + "xs:type=\"" + outp.certificateSubject + "\" ";
				}
				if (!RsbUtilities.IsNullOrEmpty(outp.authScheme))
				{
					strPlain = strPlain + "other=\"" + outp.authScheme + "\" ";
				}
				if (!RsbUtilities.IsNullOrEmpty(outp.authRealm))
				{
					strPlain = strPlain + "alias=\"" + outp.authRealm + "\" ";
				}

				strPlain = strPlain + "description=\"" + outp.password + "\"/>\n";
			}
		}
		else
		{
			for (int i = 0; i < Attributes.CountItems(); i++)
			{
				ConnectionOptions att = (ConnectionOptions)Attributes.GetAt(i);
				strPlain = strPlain + "<attr name=\"" + RsbUtilities.EscapeXml(att.domain) + "\" ";
				strPlain = strPlain + "description=\"" + RsbUtilities.EscapeXml(att.password) + "\" ";
				if (!RsbUtilities.IsNullOrEmpty(att.proxyHost))
				{
					strPlain = strPlain + "style=\"" + att.proxyHost + "\" ";
				}
				if (!RsbUtilities.IsNullOrEmpty(att.certificateSubject))
				{
					strPlain = strPlain + "xs:type=\"" + att.certificateSubject + "\" ";
				}
				if (!RsbUtilities.IsNullOrEmpty(att.proxyPassword))
				{
					strPlain = strPlain + "columnsize=\"" + att.proxyPassword + "\" ";
				}
				if (!RsbUtilities.IsNullOrEmpty(att.authScheme))
				{
					strPlain = strPlain + "other=\"" + att.authScheme + "\" ";
				}
				if (!RsbUtilities.IsNullOrEmpty(att.authRealm))
				{
					strPlain = strPlain + "alias=\"" + att.authRealm + "\" ";
				}
				if (att.useDefaultCredentials)
				{
					strPlain = strPlain + "key=\"true\" ";
				}
				if (att.keyOptions != null && att.keyOptions.CountItems() > 0)
				{
					strPlain = strPlain + "values=\"";
					for (int j = 0; j < att.keyOptions.CountItems(); j++)
					{
						if (j != 0)
						{
							strPlain = strPlain + ",";
						}
						strPlain = strPlain + RsbUtilities.EscapeXml((string)att.keyOptions.GetAt(j));
					}
					strPlain = strPlain + "\" ";
				}
				strPlain = strPlain + "/>\n";
			}
		}
		strPlain = strPlain + "</info>";

		return strPlain;
	}

	/// <summary>
	/// Builds a JSON summary: name (from Title), description, methods split on commas, then the
	/// attrs, inputs and outputs arrays. All three arrays are written even when empty. Strings go
	/// through StringEscape.EscapeString. key is a JSON boolean, while an input's required is the
	/// quoted string "true" or "false".
	/// </summary>
	public string BuildJson()
	{
		string strPlain = "{\"name\":\"" + StringEscape.EscapeString(Title) + "\",";
		strPlain = strPlain + "\"description\":\"" + StringEscape.EscapeString(GetDescription()) + "\",";

		strPlain = strPlain + "\"methods\":[";
		string[] methods = DataCodec.SplitString(Methods, ",", true, false);
		int i;
		for (i = 0; i < methods.Length; i++)
		{
			if (i > 0)
			{
				strPlain = strPlain + ",";
			}
			strPlain = strPlain + "\"" + StringEscape.EscapeString(methods[i]) + "\"";
		}
		strPlain = strPlain + "],";

		//attrs
		strPlain = strPlain + "\"attrs\": [";
		for (i = 0; i < Attributes.CountItems(); i++)
		{
			if (i > 0)
			{
				strPlain = strPlain + ",";
			}
			ConnectionOptions att = (ConnectionOptions)Attributes.GetAt(i);
			strPlain = strPlain + "{\"name\":\"" + StringEscape.EscapeString(att.domain) + "\"";
			strPlain = strPlain + ",\"description\":\"" + StringEscape.EscapeString(att.password) + "\"";
			strPlain = strPlain + ",\"alias\":\"" + StringEscape.EscapeString(att.authRealm) + "\"";
			strPlain = strPlain + ",\"key\":" + (att.useDefaultCredentials ? "true" : "false");
			strPlain = strPlain + ",\"type\":\"" + StringEscape.EscapeString(att.certificateSubject) + "\"";

			if (att.keyOptions != null && att.keyOptions.CountItems() > 0)
			{
				strPlain = strPlain + ",\"values\": [";
				for (int j = 0; j < att.keyOptions.CountItems(); j++)
				{
					if (j > 0)
					{
						strPlain = strPlain + ",";
					}
					strPlain = strPlain + "\"" + StringEscape.EscapeString((string)att.keyOptions.GetAt(j)) + "\"";
				}
				strPlain = strPlain + "]";
			}
			strPlain = strPlain + "}";
		}
		strPlain = strPlain + "],";

		//inputs
		strPlain = strPlain + "\"inputs\": [";
		for (i = 0; i < Inputs.CountItems(); i++)
		{
			if (i > 0)
			{
				strPlain = strPlain + ",";
			}
			ConnectionOptions input = (ConnectionOptions)Inputs.GetAt(i);
			strPlain = strPlain + "{\"name\":\"" + StringEscape.EscapeString(input.domain) + "\"";
			strPlain = strPlain + ",\"description\":\"" + StringEscape.EscapeString(input.password) + "\"";
			strPlain = strPlain + ",\"default\":\"" + StringEscape.EscapeString(input.username) + "\"";
			strPlain = strPlain + ",\"source\":\"" + StringEscape.EscapeString(input.certificateStore) + "\"";
			strPlain = strPlain + ",\"alias\":\"" + StringEscape.EscapeString(input.authRealm) + "\"";
			strPlain = strPlain + ",\"key\":" + (input.useDefaultCredentials ? "true" : "false");
			strPlain = strPlain + ",\"required\":\"" + (input.useSsl ? "true" : "false") + "\"";
			strPlain = strPlain + ",\"type\":\"" + StringEscape.EscapeString(input.certificateSubject) + "\"";

			if (input.keyOptions != null && input.keyOptions.CountItems() > 0)
			{
				strPlain = strPlain + ",\"values\": [";
				for (int j = 0; j < input.keyOptions.CountItems(); j++)
				{
					if (j > 0)
					{
						strPlain = strPlain + ",";
					}
					strPlain = strPlain + "\"" + StringEscape.EscapeString((string)input.keyOptions.GetAt(j)) + "\"";
				}
				strPlain = strPlain + "]";
			}
			strPlain = strPlain + "}";
		}
		strPlain = strPlain + "],";

		//Output
		strPlain = strPlain + "\"outputs\": [";
		for (i = 0; i < Outputs.CountItems(); i++)
		{
			if (i > 0)
			{
				strPlain = strPlain + ",";
			}
			ConnectionOptions outp = (ConnectionOptions)Outputs.GetAt(i);
			strPlain = strPlain + "{\"name\":\"" + StringEscape.EscapeString(outp.domain) + "\"";
			strPlain = strPlain + ",\"description\":\"" + StringEscape.EscapeString(outp.password) + "\"";
			strPlain = strPlain + ",\"alias\":\"" + StringEscape.EscapeString(outp.authRealm) + "\"";
			strPlain = strPlain + ",\"type\":\"" + StringEscape.EscapeString(outp.certificateSubject) + "\"";
			strPlain = strPlain + "}";
		}
		strPlain = strPlain + "]";
		strPlain = strPlain + "}";

		return strPlain;
	}

	/// <summary>
	/// Builds rsb:info markup. Operation attributes are written only when set, then come ns
	/// elements with pref and name, then every input, attr and output. Unlike BuildInfoXml it
	/// writes all three lists whether or not data attributes exist, and it adds properties,
	/// validate, columnsize, scale, reference, readonly and attr defaults where present.
	/// </summary>
	public string BuildRsbInfoXml()
	{
		string strPlain = "";
		strPlain = "<rsb:info ";
		if (!RsbUtilities.IsNullOrEmpty(Title))
		{
			strPlain = strPlain + "title=\"" + Title + "\" ";
		}
		if (!RsbUtilities.IsNullOrEmpty(Description))
		{
			strPlain = strPlain + "description=\"" + Description + "\" ";
		}
		if (!RsbUtilities.IsNullOrEmpty(Url))
		{
			strPlain = strPlain + "url=\"" + Url + "\" ";
		}
		if (!RsbUtilities.IsNullOrEmpty(Style))
		{
			strPlain = strPlain + "style=\"" + Style + "\" ";
		}
		if (!RsbUtilities.IsNullOrEmpty(Link))
		{
			strPlain = strPlain + "link=\"" + Link + "\" ";
		}
		if (Strict)
		{
			strPlain = strPlain + "strict=\"true\" ";
		}
		if (!RsbUtilities.IsNullOrEmpty(TreatAs))
		{
			strPlain = strPlain + "treatas=\"" + TreatAs + "\" ";
		}
		if (!RsbUtilities.IsNullOrEmpty(Keywords))
		{
			strPlain = strPlain + "keywords=\"" + Keywords + "\" ";
		}
		if (!RsbUtilities.IsNullOrEmpty(Properties))
		{
			strPlain = strPlain + "properties=\"" + Properties + "\" ";
		}
		if (!RsbUtilities.IsNullOrEmpty(Connection))
		{
			strPlain = strPlain + "connection=\"" + Connection + "\" ";
		}
		// validate is written only when it was set: true for 1, false for 0.
		if (Validate != -1)
		{
			strPlain = strPlain + "validate=\"" + (Validate == 1 ? "true" : "false") + "\" ";
		}
		strPlain = strPlain + ">\n";

		// put namespaces at the top first!
		int i;
		for (i = 0; i < Prefixes.CountItems(); i++)
		{
			string strpref = (string)Prefixes.GetAt(i);
			string strname = (string)NamespaceUris.GetAt(i);
			strPlain = strPlain + "<ns pref=\"" + strpref + "\" name=\"" + strname + "\"/>\n";
		}
		// write input
		for (i = 0; i < Inputs.CountItems(); i++)
		{
			ConnectionOptions tk = (ConnectionOptions)Inputs.GetAt(i);
			strPlain = strPlain + "<input name=\"" + tk.domain + "\" ";
			strPlain = strPlain + "description=\"" + RsbUtilities.EscapeXml(tk.password) + "\" ";
			if (!RsbUtilities.IsNullOrEmpty(tk.username))
			{
				strPlain = strPlain + "default=\"" + RsbUtilities.EscapeXml(tk.username) + "\" ";
			}
			if (!RsbUtilities.IsNullOrEmpty(tk.certificateStore))
			{
				strPlain = strPlain + "source=\"" + tk.certificateStore + "\" ";
			}
			if (!RsbUtilities.IsNullOrEmpty(tk.proxyHost))
			{
				strPlain = strPlain + "style=\"" + tk.proxyHost + "\" ";
			}
			if (!RsbUtilities.IsNullOrEmpty(tk.host))
			{
				strPlain = strPlain + "group=\"" + tk.host + "\" ";
			}
			if (!RsbUtilities.IsNullOrEmpty(tk.certificateSubject))
			{
				strPlain = strPlain + "xs:type=\"" + tk.certificateSubject + "\" ";
			}
			if (!RsbUtilities.IsNullOrEmpty(tk.authScheme))
			{
				strPlain = strPlain + "other=\"" + tk.authScheme + "\" ";
			}
			if (!RsbUtilities.IsNullOrEmpty(tk.authRealm))
			{
				strPlain = strPlain + "alias=\"" + tk.authRealm + "\" ";
			}
			if (!RsbUtilities.IsNullOrEmpty(tk.proxyUser))
			{
				strPlain = strPlain + "properties=\"" + tk.proxyUser + "\" ";
			}
			if (tk.useDefaultCredentials)
			{
				strPlain = strPlain + "key=\"true\" ";
			}
			// An input's validate is written only when timeoutSeconds is not -1: true for 1, false
			// for any other value.
			if (tk.timeoutSeconds != -1)
			{
				strPlain = strPlain + "validate=\"" + (tk.timeoutSeconds == 1 ? "true" : "false") + "\" ";
			}
			if (tk.keyOptions != null && tk.keyOptions.CountItems() > 0)
			{
				strPlain = strPlain + "values=\"";
				for (int j = 0; j < tk.keyOptions.CountItems(); j++)
				{
					if (j != 0)
					{
						strPlain = strPlain + ",";
					}
					strPlain = strPlain + (string)tk.keyOptions.GetAt(j);
				}
				strPlain = strPlain + "\" ";
			}
			// Here required is written as True or False.
			strPlain = strPlain + "required=\"" + (tk.useSsl ? "True" : "False") + "\" ";
			strPlain = strPlain + "/>\n";
		}
		for (i = 0; i < Attributes.CountItems(); i++)
		{
			ConnectionOptions tempInfoItem = (ConnectionOptions)Attributes.GetAt(i);
			strPlain = strPlain + "<attr name=\"" + RsbUtilities.EscapeXml(tempInfoItem.domain) + "\" ";
			strPlain = strPlain + "description=\"" + RsbUtilities.EscapeXml(tempInfoItem.password) + "\" ";
			if (!RsbUtilities.IsNullOrEmpty(tempInfoItem.proxyHost))
			{
				strPlain = strPlain + "style=\"" + tempInfoItem.proxyHost + "\" ";
			}
			if (!RsbUtilities.IsNullOrEmpty(tempInfoItem.certificateSubject))
			{
				strPlain = strPlain + "xs:type=\"" + tempInfoItem.certificateSubject + "\" ";
			}
			if (!RsbUtilities.IsNullOrEmpty(tempInfoItem.authScheme))
			{
				strPlain = strPlain + "other=\"" + tempInfoItem.authScheme + "\" ";
			}
			if (!RsbUtilities.IsNullOrEmpty(tempInfoItem.authRealm))
			{
				strPlain = strPlain + "alias=\"" + tempInfoItem.authRealm + "\" ";
			}
			if (!RsbUtilities.IsNullOrEmpty(tempInfoItem.proxyUser))
			{
				strPlain = strPlain + "properties=\"" + tempInfoItem.proxyUser + "\" ";
			}
			if (!RsbUtilities.IsNullOrEmpty(tempInfoItem.proxyPassword))
			{
				strPlain = strPlain + "columnsize=\"" + tempInfoItem.proxyPassword + "\" ";
			}
			if (!RsbUtilities.IsNullOrEmpty(tempInfoItem.authToken))
			{
				strPlain = strPlain + "scale=\"" + tempInfoItem.authToken + "\" ";
			}
			if (!RsbUtilities.IsNullOrEmpty(tempInfoItem.authExtra))
			{
				strPlain = strPlain + "reference=\"" + tempInfoItem.authExtra + "\" ";
			}
			if (!RsbUtilities.IsNullOrEmpty(tempInfoItem.username))
			{
				strPlain = strPlain + "default=\"" + RsbUtilities.EscapeXml(tempInfoItem.username) + "\" ";
			}
			if (tempInfoItem.useDefaultCredentials)
			{
				strPlain = strPlain + "key=\"true\" ";
			}
			if (tempInfoItem.allowRedirects)
			{
				strPlain = strPlain + "readonly=\"true\" ";
			}
			if (tempInfoItem.keyOptions != null && tempInfoItem.keyOptions.CountItems() > 0)
			{
				strPlain = strPlain + "values=\"";
				for (int j = 0; j < tempInfoItem.keyOptions.CountItems(); j++)
				{
					if (j != 0)
					{
						strPlain = strPlain + ",";
					}
					strPlain = strPlain + RsbUtilities.EscapeXml((string)tempInfoItem.keyOptions.GetAt(j));
				}
				strPlain = strPlain + "\" ";
			}

			strPlain = strPlain + "required=\"" + (tempInfoItem.useSsl ? "True" : "False") + "\" ";
			strPlain = strPlain + "/>\n";
		}
		for (i = 0; i < Outputs.CountItems(); i++)
		{
			ConnectionOptions tempInfoItem = (ConnectionOptions)Outputs.GetAt(i);
			strPlain = strPlain + "<output name=\"" + tempInfoItem.domain + "\" ";
			if (!RsbUtilities.IsNullOrEmpty(tempInfoItem.certificateSubject))
			{
				strPlain = strPlain + "xs:type=\"" + tempInfoItem.certificateSubject + "\" ";
			}
			if (!RsbUtilities.IsNullOrEmpty(tempInfoItem.host))
			{
				strPlain = strPlain + "group=\"" + tempInfoItem.host + "\" ";
			}
			if (!RsbUtilities.IsNullOrEmpty(tempInfoItem.proxyPassword))
			{
				strPlain = strPlain + "columnsize=\"" + tempInfoItem.proxyPassword + "\" ";
			}
			if (!RsbUtilities.IsNullOrEmpty(tempInfoItem.authScheme))
			{
				strPlain = strPlain + "other=\"" + tempInfoItem.authScheme + "\" ";
			}
			if (!RsbUtilities.IsNullOrEmpty(tempInfoItem.authRealm))
			{
				strPlain = strPlain + "alias=\"" + tempInfoItem.authRealm + "\" ";
			}
			strPlain = strPlain + "description=\"" + tempInfoItem.password + "\"/>\n";
		}
		strPlain = strPlain + "</rsb:info>";

		return strPlain;
	}

	/// <summary>
	/// Parses compile options of the form key=value, separated by semicolons, into a table. Empty
	/// items and items without '=' are skipped, and keys and values are trimmed with TrimText. A
	/// key with nothing after '=' gets "", and each key passes through EncodeValue before it is
	/// stored. For "a=1; b; c=" the table holds a with 1 and c with "". Empty input returns null,
	/// not an empty table.
	/// </summary>
	private TypedTable<string, string> localOption(string str)
	{
		if (RsbUtilities.IsNullOrEmpty(str))
		{
			return null;
		}

		TypedTable<string, string> tableItem = new TypedTable<string, string>();
		string[] itemList = (string[])TextCodec.SplitSimple(str, ";");
		for (int i = 0; i < itemList.Length; i++)
		{
			string item = itemList[i];
			if (RsbUtilities.IsNullOrEmpty(item))
			{
				continue;
			}
			string key = "";
			string value = "";
			int index = SocketSupport.IndexOfChar<string>(item, '=', 496, 438);
			if (index > -1)
			{
				key = EnumParser.TrimText<string>(TextCodec.Substring(item, 0, index), 238, 228);
				// The length check keeps TailOfString from being called past the end when '=' is
				// the last character.
				if (index + 1 < EncodeStream.GetStringLength<string>(item, 599, 608))
				{
					value = EnumParser.TrimText<string>(TextCodec.TailOfString(item, index + 1), 355, 361);
				}
				tableItem.Put(TransferEventsBase.EncodeValue<string>(key, 'ǡ', 506), value);
			}
		}
		return tableItem;
	}

	/// <summary>
	/// Returns the compile option for a name, or null when no options were parsed, the name is
	/// empty, or the table has no such key. The name passes through EncodeValue before the lookup.
	/// </summary>
	public string LookupOption(string option)
	{
		if (rsbRuntime.CompileOptions == null || RsbUtilities.IsNullOrEmpty(option) || !rsbRuntime.CompileOptions.ContainsKey(TransferEventsBase.EncodeValue<string>(option, '͛', 832)))
		{
			return null;
		}
		else
		{
			return rsbRuntime.CompileOptions.Get(TransferEventsBase.EncodeValue<string>(option, 'Ȧ', 573)) as string;
		}
	}

	/// <summary>
	/// Performs the same lookup and returns def for any null result.
	/// </summary>
	public string GetOptionOrDefault(string option, string def)
	{
		string value = LookupOption(option);
		return (value == null) ? def : value;
	}

	public void SetMode(int mode)
	{
		this.Mode = mode;
	}

	public void SetNamePattern(string namePattern)
	{
		this.NamePattern = namePattern;
	}

	/// <summary>
	/// Only a non-null value that does not match "" replaces Methods; otherwise the current methods
	/// stay.
	/// </summary>
	public void SetMethods(string strForName)
	{
		if (strForName != null && !TextHelper2.Matches<string, string>(strForName, "", 843, 892))
		{
			Methods = strForName;
		}
	}

	public string GetMethods()
	{
		return Methods;
	}
}
}
