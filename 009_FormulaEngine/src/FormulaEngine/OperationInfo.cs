/*
 * Describes one service operation, read from a definition script, and serves it in several forms.
 * LoadDefinition runs a markup parser that calls back ReadMetadata for each info, input, attr, ns
 * and output element; these fill the attribute lists and the parallel prefix/URI lists.
 * HandleRequest then picks a renderer from OutputOptions.Format: usage text, WSDL, gadget module
 * XML, a spreadsheet workbook, info markup, a mobile form, or by default one dispatched item per
 * attribute. BuildOperationResult and BuildInfoResult check caller input against the definition
 * through ValidateInputs and throw RSBException on bad input. Every reader expects LoadDefinition
 * to have run first.
 */
using MelmeTro;
using FormulaEngine;
using System;

namespace FormulaEngine {
  internal sealed class OperationInfo : IFeedHandler 
  {
    /// <summary>
    /// Number of namespace pairs that the last BuildInfoResult call declared on the output item. It
    /// stays 0 until that method runs, and GetNamespaceCount returns it.
    /// </summary>
    private int namespaceCount = 0;
    /// <summary>
    /// HandleRequest passes this and each attribute name to RequestHelpers.EqualsIgnoreCase, and
    /// skips an attribute when that call returns false. The default "*" is compared as it stands.
    /// </summary>
    internal string filterPattern = "*";
    /// <summary>
    /// Input definitions as ProviderState objects, in the order ReadMetadata met them. Both input
    /// and attr elements append here.
    /// </summary>
    internal ObjectList3 inputAttributes = null;
    /// <summary>
    /// Output definitions. These come from output elements, plus every attr element.
    /// </summary>
    internal ObjectList3 outputAttributes = null;
    /// <summary>
    /// Definitions from attr elements only. When this list is non-empty, most renderers switch to a
    /// data-table layout and ignore the input and output lists, because each attr object is also
    /// held in those lists.
    /// </summary>
    internal ObjectList3 dataAttributes = null;
    /// <summary>
    /// Prefixes from ns elements. Index i here pairs with index i in namespaceUris, so both lists
    /// are always appended together.
    /// </summary>
    internal ObjectList3 namespacePrefixes = null;
    /// <summary>
    /// URIs from ns elements, parallel to namespacePrefixes. An entry may be null when the ns
    /// element had no name attribute.
    /// </summary>
    internal ObjectList3 namespaceUris = null;
    public string Title = "";
    internal string Link = "";
    internal string OperationName = "";
    internal string Keywords = "";
    /// <summary>
    /// Set by BuildInfoResult to the prefix it declared last, which is the one at index 0 because
    /// that loop runs backwards.
    /// </summary>
    internal string CurrentPrefix = "";
    internal string Description = "";
    internal string Style = "";
    /// <summary>
    /// Stays null unless an info element sets treatas. BuildInfoResult copies it to rss:treatas
    /// only when it is non-null.
    /// </summary>
    internal string TreatAs = null;
    internal string Url = null;
    internal string Methods = "";
    internal string Properties = "";
    /// <summary>
    /// Chooses which sections the default branch of HandleRequest dispatches. It is compared
    /// against the Kind constants below.
    /// </summary>
    internal int InfoKind = 0;
    internal bool Strict = false;
    /// <summary>
    /// When true, the default branch of HandleRequest ignores Description and sends the joined
    /// defaultDescriptionLines instead.
    /// </summary>
    public bool UseDefaultDescription = false;

    /// <summary>
    /// Placeholder parser with no handler. LoadDefinition replaces it with one bound to this
    /// instance, and ReadMetadata reads the open node from that replacement.
    /// </summary>
    private MarkupParser parser = new MarkupParser(null, new object());
    /// <summary>
    /// HandleRequest tests these values: 0 sends the summary, inputs, namespaces and outputs. 1
    /// sends inputs. 3 sends namespaces, and 2 sends outputs. KindOutputsOnly holds the same value
    /// as KindInputsOnly.
    /// </summary>
    public static int KindAll = 0;
    public static int KindInputsOnly = 1;
    public static int KindOutputsOnly = 1;
    public static int KindNamespaces = 3;
    public static int KindOutputsAndNamespaces = 2;
    /// <summary>
    /// Joined with one trailing space after each line and used as the description when
    /// UseDefaultDescription is set.
    /// </summary>
    private static string[] defaultDescriptionLines = {"This service does not define any meta-information (see the keyword rsb:info in RSBScript guide).", 
      "Please encourage the administrator of this service to describe the API of this service.", 
      "Simple meta-information not only clarifies the usage but also facilitates calling the service using software tools."};


    /// <summary>
    /// Creates all five lists so that the getters and renderers find empty lists rather than null,
    /// even before a definition is loaded.
    /// </summary>
    public OperationInfo(string operationName) {
      this.inputAttributes = new ObjectList3();
      this.outputAttributes = new ObjectList3();
      this.dataAttributes = new ObjectList3();
      this.namespacePrefixes = new ObjectList3();
      this.namespaceUris = new ObjectList3();

      this.OperationName = operationName;
    }

    /// <summary>
    /// Builds one two-cell worksheet row: a parameter name and its value, both as string cells with
    /// XML escaping applied.
    /// </summary>
    private TextBuilder BuildRow(string name, string value) {
      TextBuilder row = new TextBuilder();
      row.Append("\n   <Row ss:AutoFitHeight='0'>");
      row.Append("\n    <Cell><Data ss:Type='String'>" + RequestHelpers.EscapeXmlText(name) + "</Data></Cell>");
      row.Append("\n    <Cell><Data ss:Type='String'>" + RequestHelpers.EscapeXmlText(value) + "</Data></Cell>");
      row.Append("\n   </Row>");

      return row;
    }

    /// <summary>
    /// Builds the plain-text usage page. Each section header is written only when that section has
    /// at least one entry.
    /// </summary>
    private string BuildUsageText() {
    string text = "";
    bool hasOptional = false;
    bool hasRequired = false;
    string requiredText = "";
    string optionalText = "";

    text += "\n\n Usage Info \n";
    text += "-------------\n\n";
    text += " " + this.PadLabel("Name") + this.OperationName + "\n";
    text += " " + this.PadLabel("Description") + this.Description + "\n";
    text += " " + this.PadLabel("Methods") + this.Methods + "\n";
    int index;

    // Without attr elements, the inputs are split by their Required flag and the outputs are
    // listed after them. With attr elements, only dataAttributes is listed, because the same
    // objects also sit in the input and output lists and would otherwise print three times.
    if ((this.dataAttributes.CountItems() == 0)) {
      index = 0;
      while ((index < this.inputAttributes.CountItems())) {
        ProviderState attribute = (ProviderState)this.inputAttributes.GetObject(index);

        // Each description is added to its group's text inside the loop. The headers are added
        // later, so required entries always print before optional ones, whatever order the
        // definition used.
        if ((attribute.Required == false)) {
          optionalText += this.DescribeAttribute(attribute);
          hasOptional = true;
        }
        else {
          hasRequired = true;
          requiredText += this.DescribeAttribute(attribute);
        }
        index += 1;
      }

      if ((hasRequired == true)) {
        text += "\n Required Input Attributes ";
        text += "\n---------------------------\n\n";
        text += requiredText;
      }

      if ((hasOptional == true)) {
        text += "\n Optional Input Attributes ";
        text += "\n---------------------------\n\n";
        text += optionalText;
      }
      index = 0;

      while ((index < this.outputAttributes.CountItems())) {
        // The header goes in on the first pass only, so an empty output list adds nothing.
        if ((index == 0)) {
          text += "\n Output Attributes ";
          text += "\n-------------------\n\n";
        }
        ProviderState attribute = (ProviderState)this.outputAttributes.GetObject(index);
        text += this.DescribeAttribute(attribute);
        index += 1;
      }
    }
    else {
      index = 0;

      while ((index < this.dataAttributes.CountItems())) {
        if ((index == 0)) {
          text += "\n Data Attributes ";
          text += "\n-------------------\n\n";
        }
        ProviderState attribute = (ProviderState)this.dataAttributes.GetObject(index);
        text += this.DescribeAttribute(attribute);
        index += 1;
      }
    }

    return text;
    }

    /// <summary>
    /// Builds a spreadsheet XML workbook whose web query posts back to this service. Parameter
    /// names and values come first from the request, then from inputs that are required or have a
    /// default. Each parameter gets a row on the sheet, and the query reads its value back from
    /// that row through a cell formula.
    /// </summary>
    private string BuildWorkbook(AttributeItem input, string format) {
      ObjectList3 names = new ObjectList3();
      ObjectList3 values = new ObjectList3();

      // The width of the result range follows the output count. With no outputs it falls back to
      // 10 columns, so the named range never has zero width.
      int columnCount = this.outputAttributes.CountItems();
      if ((columnCount == 0)) {
        columnCount = 10;
      }

      // format is "@html" or "@html-x", as chosen by HandleRequest, so the query URL becomes base
      // URL + "?@html" or "?@html-x".
      string url = RequestHelpers.GetServerBaseUrl() + "?" + format;
      string postString = "";
      bool first = true;
      ObjectList3 keys = input.SelectValues("*");
      int index = 0;
      while ((index < keys.CountItems())) {
        string key = (string)keys.GetObject(index);
        // Request attributes whose names start with "@" are left out of both the sheet and the
        // post string.
        if ((key.StartsWith("@"))) {
          index += 1;
          continue;
        }

        // Each value of a key gets its own row. The post fragment numbers values from 1, so key
        // "city" with two values gives city=["city1","city"] and city=["city2","city"], joined by
        // an ampersand. The quotes and ampersands are pre-escaped because the string is placed
        // inside an XML element.
        ObjectList3 keyValues = input.FindValues(key, true);
        int valueIndex = 0;
        while ((valueIndex < keyValues.CountItems())) {
          names.Add(key);
          values.Add((string)keyValues.GetObject(valueIndex));
          if ((first == false)) {
            postString += "&amp;";
          }
          string encodedKey = RequestHelpers.EscapeXmlText(key);
          object[] parts = { postString, encodedKey, "=[&quot;", encodedKey, valueIndex + 1, "&quot;,&quot;", encodedKey, "&quot;]" };
          postString = string.Concat(parts);
          first = false;
          valueIndex += 1;
        }
        index += 1;
      }

      index = 0;
      while ((index < this.inputAttributes.CountItems())) {
        ProviderState attribute = (ProviderState)this.inputAttributes.GetObject(index);
        FeedItemState parsed = RequestHelpers.ParseIdentifier(attribute.Name);
        // Only names that RequestHelpers.ParseIdentifier accepts with IsDirty and IsClosed both
        // false are considered. Any other input name is skipped here.
        if ((parsed != null) && (parsed.IsDirty == false && parsed.IsClosed == false)) {
          // Inputs that are neither required nor defaulted are skipped, so optional inputs without
          // a default get no row.
          if ((!((attribute.Required) || (attribute.DefaultValue != null)))) {
            index += 1;
            continue;
          }

          // A name already taken from the request keeps the request's row. The definition adds its
          // default value, or an empty string, only for names still missing. This post fragment
          // has no number after the first name.
          if ((!(names.Contains(attribute.Name)))) {
            names.Add(attribute.Name);
            values.Add(((attribute.DefaultValue == null) ? "" : attribute.DefaultValue));
            if ((first == false)) {
              postString += "&amp;";
            }
            string encodedName = RequestHelpers.EscapeXmlText(attribute.Name);
            string[] parts = { postString, encodedName, "=[&quot;", encodedName, "&quot;,&quot;", encodedName, "&quot;]" };
            postString = string.Concat(parts);
            first = false;
          }
        }
        index += 1;
      }

      // Row 1 is the header and rows 2 to n+1 hold the n parameters, so the result range starts a
      // few rows below. For example, 3 parameters put the result at row 7, spanning columns 1 to
      // columnCount.
      int resultRow = names.CountItems() + 4;

      TextBuilder workbook = new TextBuilder();
      workbook.Append("\n<?xml version='1.0'?>");
      workbook.Append("\n<?mso-application progid='Excel.Sheet'?>");
      workbook.Append("\n<Workbook xmlns='urn:schemas-microsoft-com:office:spreadsheet'");
      workbook.Append("\n xmlns:o='urn:schemas-microsoft-com:office:office'");
      workbook.Append("\n xmlns:x='urn:schemas-microsoft-com:office:excel'");
      workbook.Append("\n xmlns:ss='urn:schemas-microsoft-com:office:spreadsheet'");
      workbook.Append("");
      workbook.Append("\n <DocumentProperties xmlns='urn:schemas-microsoft-com:office:office'>");
      workbook.Append("\n  <Author>MelmeTro Excel Generator</Author>");
      workbook.Append("\n  <LastAuthor>MelmeTro Excel Generator</LastAuthor>");
      workbook.Append("\n  <Created>" + RequestHelpers.GetTimestamp() + "</Created>");
      workbook.Append("\n  <Company>MelmeTro</Company>");
      workbook.Append("\n  <Version>12.00</Version>");
      workbook.Append("\n </DocumentProperties>");
      workbook.Append("\n <Styles>");
      workbook.Append("\n  <Style ss:ID='s82'>");
      workbook.Append("\n   <Borders>");
      workbook.Append("\n    <Border ss:Position='Bottom' ss:LineStyle='Continuous' ss:Weight='1' />");
      workbook.Append("\n   </Borders>");
      workbook.Append("\n   <Font ss:FontName='Calibri' x:Family='Swiss' ss:Size='11' ss:Color='#000000' ss:Bold='1'/>");
      workbook.Append("\n  </Style>");
      workbook.Append("\n  <Style ss:ID='s83'>");
      workbook.Append("\n   <Borders>");
      workbook.Append("\n    <Border ss:Position='Bottom' ss:LineStyle='Continuous' ss:Weight='1' />");
      workbook.Append("\n   </Borders>");
      workbook.Append("\n   <Font ss:FontName='Calibri' x:Family='Swiss' ss:Size='11' ss:Color='#000000' ss:Italic='1'/>");
      workbook.Append("\n  </Style>");
      workbook.Append("\n </Styles>");
      workbook.Append("\n");
      workbook.Append("\n <Worksheet ss:Name='" + this.OperationName + "'>");
      workbook.Append("\n  <Names>");
      // The named range links the sheet area to the QueryTable below through the same name, so
      // refreshed results land on row resultRow.
      object[] rangeParts = { "\n   <NamedRange ss:Name='MelmeTro_Result_Range' ss:RefersTo='=", this.OperationName, "!R", resultRow, "C1:R", resultRow, "C", columnCount, "'/>" };
      workbook.Append(string.Concat(rangeParts));
      workbook.Append("\n  </Names>");
      // The table extents are fixed at 40 columns and 80 rows, whatever the parameter count.
      workbook.Append("\n  <Table ss:ExpandedColumnCount='40' ss:ExpandedRowCount='80' x:FullColumns='1' x:FullRows='1' ss:DefaultRowHeight='15'>");

      index = 0;
      while ((index < names.CountItems())) {
        // The header row is written only before the first parameter, so a workbook with no
        // parameters has an empty table.
        if ((index == 0)) {
          workbook.Append("\n   <Row ss:AutoFitHeight='0'>");
          workbook.Append("\n    <Cell ss:StyleID='s82'><Data ss:Type='String'>Input Parameters</Data></Cell>");
          workbook.Append("\n    <Cell ss:StyleID='s83'><Data ss:Type='String'>(Please enable data connections to retrieve data from the service.)</Data></Cell>");
          int cell = 0;
          // Adds 25 extra cells in the underlined italic style so the header's bottom border runs
          // across the sheet.
          while ((cell < 25)) {
            workbook.Append("\n    <Cell ss:StyleID='s83'/>");
            cell += 1;
          }
          workbook.Append("\n   </Row>");
        }
        workbook.Append(this.BuildRow((string)names.GetObject(index), (string)values.GetObject(index)));
        index += 1;
      }

      workbook.Append("\n  </Table>");
      workbook.Append("\n  <QueryTable xmlns='urn:schemas-microsoft-com:office:excel'>");
      // Refresh on open, together with RefreshOnChange on each parameter, makes the spreadsheet
      // call the service when the file opens and again whenever a parameter cell is edited.
      workbook.Append("\n   <RefreshOnFileOpen/>");
      workbook.Append("\n   <Name>MelmeTro_Result_Range</Name>");
      workbook.Append("\n   <AutoFormatFont/>");
      workbook.Append("\n   <AutoFormatPattern/>");
      workbook.Append("\n   <QuerySource>");
      workbook.Append("\n    <QueryType>Web</QueryType>");
      workbook.Append("\n    <EnableRedirections/>");
      workbook.Append("\n    <RefreshedInXl9/>");
      workbook.Append("\n    <URLString x:HRef='" + url + "'/>");
      workbook.Append("\n    <WebPostString>" + postString + "</WebPostString>");
      workbook.Append("\n    <HTMLTables>");
      workbook.Append("\n     <Number>1</Number>");
      workbook.Append("\n    </HTMLTables>");
      workbook.Append("\n    <VersionLastEdit>3</VersionLastEdit>");
      workbook.Append("\n    <VersionLastRefresh>3</VersionLastRefresh>");

      index = 0;
      while ((index < names.CountItems())) {
        string key = (string)names.GetObject(index);
        workbook.Append("\n    <Parameter>");
        // The parameter name is the escaped key followed by its 1-based position in the names
        // list. For example, the third entry "city" becomes city3.
        object[] nameParts = { "\n     <Name>", RequestHelpers.EscapeXmlText(key), index + 1, "</Name>" };
        workbook.Append(string.Concat(nameParts));
        workbook.Append("\n     <SQLType>Character</SQLType>");
        workbook.Append("\n     <ParameterType>Formula</ParameterType>");
        // Each parameter reads column 2 of its own row. Entry 0 is on row 2, so the formula is
        // R(index+2)C2, which matches the rows written by BuildRow above.
        object[] formulaParts = { "\n     <Formula>", this.OperationName, "!R", index + 2, "C2</Formula>" };
        workbook.Append(string.Concat(formulaParts));
        workbook.Append("\n     <NonDefaultName/>");
        workbook.Append("\n     <RefreshOnChange/>");
        workbook.Append("\n    </Parameter>");
        index += 1;
      }

      workbook.Append("\n   </QuerySource>");
      workbook.Append("\n  </QueryTable>");
      workbook.Append("\n </Worksheet>");
      workbook.Append("\n</Workbook>");
      string result = workbook.Text();

      return result;
    }

    /// <summary>
    /// Builds a mobile HTML form page for the operation. Required inputs are shown directly, and
    /// optional ones go inside a collapsible block.
    /// </summary>
    private string BuildMobilePage() {
      TextBuilder page = new TextBuilder();
      string heading = this.Title;

      // Only a null Title falls back to OperationName. An empty Title produces an empty heading.
      if ((heading == null)) {
        heading = this.OperationName;
      }

      page.Append(MobilePageWriter.BeginDocument(heading));
      page.Append("<div data-role=\"page\">\n  <div data-role=\"header\">\n");
      page.Append("    <h1>").Append(heading).Append("</h1>\n");
      page.Append("  </div>\n");
      page.Append("  <p>").Append(this.Description).Append("</p>\n");

      TextBuilder required = new TextBuilder();
      TextBuilder optional = new TextBuilder();

      int index;

      index = 0;
      while ((index < this.inputAttributes.CountItems())) {
        ProviderState attribute = (ProviderState)this.inputAttributes.GetObject(index);
        FeedItemState parsed = RequestHelpers.ParseIdentifier(attribute.Name);
        // Only inputs whose names parse with both flags false become form fields. The others are
        // skipped.
        if ((parsed != null && parsed.IsDirty == false && parsed.IsClosed == false)) {
          // The element id uses the position in inputAttributes, so skipped inputs leave gaps in
          // the id sequence (id0, id2 and so on).
          string field = MobilePageWriter.BuildField(attribute.Name, "id" + index, attribute.Style, attribute.DefaultValue, attribute.Description, attribute.Values);
          if ((attribute.Required == true)) {
            required.Append(field);
          }
          else {
            optional.Append(field);
          }
        }
        index += 1;
      }

      // The form posts back to the server base URL with "?@" and ConfigKeys.Phone appended.
      page.Append("  <form action=\"").Append(RequestHelpers.GetServerBaseUrl() + "?@" + ConfigKeys.Phone).Append("\" method=\"post\">\n");
      // A group heading or collapsible block is written only when that group produced at least one
      // field.
      if ((required.GetLength() > 0)) {
        page.Append("    <h3>Required Parameters</h3>\n");
        page.Append(required);
      }
      if ((optional.GetLength() > 0)) {
        page.Append("    <div data-role=\"collapsible\" data-collapsed=\"true\">\n      <h3>Optional Parameters</h3>\n");
        page.Append(optional);
        page.Append("</div>\n");
      }

      page.Append("    <div data-role=\"fieldcontain\">\n      <button type=\"submit\" data-theme=\"a\">Submit</button>\n    </div>\n  </form>\n");
      page.Append(MobilePageWriter.EndDocument());

      string result = page.Text();

      return result;
    }

    /// <summary>
    /// Clears the input, output and data lists and parses the definition text. The parser is bound
    /// to this instance, so ReadMetadata runs for each element. The namespace lists are not
    /// cleared, so loading twice appends further pairs.
    /// </summary>
    public void LoadDefinition(string definition) {
      this.inputAttributes = new ObjectList3();
      this.outputAttributes = new ObjectList3();
      this.dataAttributes = new ObjectList3();
      // Any exception from parsing is discarded. The lists then keep whatever ReadMetadata
      // appended before the failure, and no error reaches the caller.
      try {
        this.parser = new MarkupParser(this, this);
        this.parser.SetBuildTree(true);
        this.parser.ApplyConfigText(definition);
      }
      catch (Exception) {
      }
    }
    /// <summary>
    /// Chooses the response from OutputOptions.Format with exact, case-sensitive matches. The first
    /// six formats write ResponseBytes directly. Any other format, including null, fills the
    /// current item and dispatches one output item per summary, attribute and namespace.
    /// </summary>
    public void HandleRequest(FeedContext context) {
      if ((context.OutputOptions.Format != null && context.OutputOptions.Format.Equals("infocon"))) {
        string usage = this.BuildUsageText();
        context.OutputOptions.ResponseBytes = TextConverter.StringToBytes(usage);
      }
      else if ((context.OutputOptions.Format != null && context.OutputOptions.Format.Equals("wsdl"))) {
        // WSDL generation is handed to WsdlBuilder along with this instance and the request's
        // input item.
        string wsdl = new WsdlBuilder().BuildWsdl(this, context.GetInputItem());
        context.OutputOptions.ResponseBytes = TextConverter.StringToBytes(wsdl);
      }
      else if ((context.OutputOptions.Format != null && context.OutputOptions.Format.Equals("googlegadgetinfo"))) {
        string gadget = "";
        gadget = this.BuildGadgetXml();
        // Content-Type is set only when the context carries an HTTP headers item. Without one, the
        // gadget XML is still returned, but with no header.
        if ((context.GetItem(HttpHeadersItem.HttpHeadersLabel) != null)) {
          context.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("Content-Type", "application/xml");
        }
        context.OutputOptions.ResponseBytes = TextConverter.StringToBytes(gadget);
      }
      else if ((context.OutputOptions.Format != null && context.OutputOptions.Format.Equals("iqy"))) {
        string format = "@html";
        // When ConfigKeys.ExNonRss is present in the output options, the workbook's query targets
        // "@html-x" instead of "@html".
        if ((RequestHelpers.ContainsText(ConfigKeys.ExNonRss, context.OutputOptions) != false)) {
          format = "@html-x";
        }
        string workbook = this.BuildWorkbook(context.GetInputItem(), format);
        if ((context.GetItem(HttpHeadersItem.HttpHeadersLabel) != null)) {
          context.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("Content-Type", "application/vnd.ms-excel");
          // The download file name is OperationName with ".xml" appended.
          context.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("Content-Disposition", "attachment; filename=" + this.OperationName + ".xml");
        }
        context.OutputOptions.ResponseBytes = TextConverter.StringToBytes(workbook);
      }
      else if ((context.OutputOptions.Format != null && context.OutputOptions.Format.Equals("infoxml"))) {
        string page = this.BuildInfoXml();
        context.OutputOptions.ResponseBytes = TextConverter.StringToBytes(page);
      }
      else if ((context.OutputOptions.Format != null && context.OutputOptions.Format.Equals(ConfigKeys.PhoneInfo))) {
        string page = this.BuildMobilePage();
        context.OutputOptions.ResponseBytes = TextConverter.StringToBytes(page);
      }
      else {
        string title = "";
        string description = "";
        // A null or empty Title falls back to OperationName. A null or empty Description gets a
        // generated sentence that names the operation.
        if ((this.Title == null || this.Title.Equals("") == true)) {
          title = this.OperationName;
        }
        else {
          title = this.Title;
        }

        if ((this.Description == null || this.Description.Equals("") == true)) {
          description = "Usage information for the operation " + this.OperationName + ".";
        }
        else {
          description = this.Description;
        }

        if ((this.UseDefaultDescription)) {
          description = "";
          int index = 0;
          while ((index < OperationInfo.defaultDescriptionLines.Length)) {
            description = description + OperationInfo.defaultDescriptionLines[index] + " ";
            index += 1;
          }
        }

        // The resolved summary goes onto the current item as well, so later processing of the feed
        // can read it.
        AttributeItem current = context.CurrentItem();
        current.SetAttr("rss:title", title);
        current.SetAttr("rss:description", description);
        current.SetAttr("info:methods", this.Methods);
        current.SetAttr("info:keywords", this.Keywords);
        current.SetAttr("info:url", this.Url);
        current.SetAttr("info:treatas", this.TreatAs);
        current.SetAttr("info:properties", this.Properties);

        // A single output item is reused for every dispatch. Each loop below clears its "info:*"
        // and "other:*" values first, so fields from the previous attribute do not carry into the
        // next one.
        AttributeItem output = context.CurrentOutput();
        output.AddNamespace("info", FeedProvider.BaseNamespace + "info");
        // The summary entry is sent only for KindAll, before any attribute entries.
        if ((this.InfoKind == OperationInfo.KindAll)) {
          output.SetAttr("info:type", "summary");
          output.SetAttr("info:name", title);
          output.SetAttr("info:title", title);
          output.SetAttr("info:description", description);
          output.SetAttr("info:methods", this.Methods);
          output.SetAttr("info:keywords", this.Keywords);
          output.SetAttr("info:url", this.Url);
          output.SetAttr("info:treatas", this.TreatAs);
          output.SetAttr("info:properties", this.Properties);
          context.DispatchToHandler(output);
        }

        // Records the names of the data entries sent, so the input loop can skip those same attr
        // objects, which are also held in inputAttributes.
        ObjectList3 dataNames = new ObjectList3();
        if ((this.dataAttributes.CountItems() != 0)) {
          int index = 0;
          while ((index < this.dataAttributes.CountItems())) {
            output.ClearAttr("info:*");
            output.ClearAttr("other:*");
            ProviderState attribute = (ProviderState)this.dataAttributes.GetObject(index);

            if ((RequestHelpers.EqualsIgnoreCase(attribute.Name, this.filterPattern) == false)) {
              index += 1;
              continue;
            }

            output.SetAttr("info:type", "data");
            output.SetAttr("info:name", attribute.Name);
            dataNames.Add(attribute.Name);
            output.SetAttr("info:datatype", attribute.DataType);
            output.SetAttr("info:description", attribute.Description);
            // string.Concat on a bool gives "True" or "False", with a capital letter.
            output.SetAttr("info:iskey", string.Concat(attribute.IsKey));
            output.SetAttr("info:isreadonly", string.Concat(attribute.IsReadOnly));
            output.SetAttr("info:properties", attribute.Properties);
            output.SetAttr("info:columnsize", attribute.ColumnSize);
            output.SetAttr("info:other", attribute.Other);
            output.SetAttr("info:alias", attribute.Alias);
            output.SetAttr("info:scale", attribute.Scale);
            output.SetAttr("info:reference", attribute.Reference);
            // The allowed-values list replaces info:value only when it is non-empty. When it is
            // empty, the earlier ClearAttr has already removed any old values.
            if ((attribute.Values != null && attribute.Values.CountItems() > 0)) {
              output.ReplaceAttrValues("info:value", attribute.Values);
            }
            // info:default is written on every pass, as null when there is no default, so the key
            // is always present.
            if ((attribute.DefaultValue != null)) {
              output.SetAttr("info:default", attribute.DefaultValue);
            }
            else {
              output.SetAttr("info:default", null);
            }
            ArrayListCursor cursor = attribute.OtherAttributes.CreateCursor();
            while ((cursor.IsAtEnd() == true)) {
              string otherName = (string)cursor.NextItem();
              string otherValue = (string)attribute.OtherAttributes.GetValue(otherName);
              output.SetAttr("other:" + otherName, otherValue);
            }
            context.DispatchToHandler(output);
            index += 1;
          }
        }

        if ((this.InfoKind == OperationInfo.KindAll || this.InfoKind == OperationInfo.KindInputsOnly)) {
          int index = 0;
          while ((index < this.inputAttributes.CountItems())) {
            output.ClearAttr("info:*");
            output.ClearAttr("other:*");
            ProviderState attribute = (ProviderState)this.inputAttributes.GetObject(index);

            // An input is sent only if its name passes the filter and it was not already sent as a
            // data entry.
            if ((!(RequestHelpers.EqualsIgnoreCase(attribute.Name, this.filterPattern) == true && !dataNames.Contains(attribute.Name)))) {
              index += 1;
              continue;
            }

            output.SetAttr("info:type", "input");
            output.SetAttr("info:name", attribute.Name);
            output.SetAttr("info:datatype", attribute.DataType);
            output.SetAttr("info:description", attribute.Description);
            output.SetAttr("info:required", ((attribute.Required) ? "true" : "false") ?? "");
            output.SetAttr("info:group", attribute.Group ?? "");
            output.SetAttr("info:source", attribute.Source);
            output.SetAttr("info:style", attribute.Style);
            output.SetAttr("info:other", attribute.Other);
            output.SetAttr("info:alias", attribute.Alias);
            if ((attribute.Values != null && attribute.Values.CountItems() > 0)) {
              output.ReplaceAttrValues("info:value", attribute.Values);
            }
            if ((attribute.DefaultValue != null)) {
              output.SetAttr("info:default", attribute.DefaultValue);
            }
            else {
              output.SetAttr("info:default", null);
            }
            ArrayListCursor cursor = attribute.OtherAttributes.CreateCursor();
            while ((cursor.IsAtEnd() == true)) {
              string otherName = (string)cursor.NextItem();
              string otherValue = (string)attribute.OtherAttributes.GetValue(otherName);
              output.SetAttr("other:" + otherName, otherValue);
            }
            context.DispatchToHandler(output);
            index += 1;
          }
        }

        // Namespaces and outputs are listed only when there are no attr elements, matching the
        // layout of the usage text and the info XML.
        if ((this.dataAttributes.CountItems() == 0)) {
          if ((this.InfoKind == OperationInfo.KindAll || this.InfoKind == OperationInfo.KindNamespaces)) {
            int index = 0;
            while ((index < this.namespacePrefixes.CountItems())) {
              output.ClearAttr("info:*");
              output.ClearAttr("other:*");
              string prefix = (string)this.namespacePrefixes.GetObject(index);
              string uri = (string)this.namespaceUris.GetObject(index);
              output.SetAttr("info:prefix", prefix);
              output.SetAttr("info:namespace", uri);
              output.SetAttr("info:type", "namespace");
              context.DispatchToHandler(output);
              index += 1;
            }
          }

          if ((this.InfoKind == OperationInfo.KindAll || this.InfoKind == OperationInfo.KindOutputsAndNamespaces)) {
            int index = 0;
            while ((index < this.outputAttributes.CountItems())) {
              output.ClearAttr("info:*");
              output.ClearAttr("other:*");
              ProviderState attribute = (ProviderState)this.outputAttributes.GetObject(index);

              if ((RequestHelpers.EqualsIgnoreCase(attribute.Name, this.filterPattern) == false)) {
                index += 1;
                continue;
              }

              // Splits a qualified name at the first colon. For example, "geo:lat" gives prefix
              // "geo" and local name "lat". A name with no colon takes the first declared prefix,
              // so "lat" with prefixes [geo] is sent as "geo:lat". With no declared prefixes it
              // stays "lat".
              int separator = 0;
              string prefix = "";
              string localName = attribute.Name;

              if ((separator = localName.IndexOf(':')) != -1) {
                prefix = TextHelper.Slice(localName, 0, separator);
                localName = TextHelper.Tail(localName, separator + 1);
              }
              else if ((this.namespacePrefixes.CountItems() > 0)) {
                prefix = (string)this.namespacePrefixes.GetObject(0);
              }

              output.SetAttr("info:type", "output");
              output.SetAttr("info:name", ((prefix.Length == 0) ? "" : prefix + ":") + localName);
              output.SetAttr("info:datatype", attribute.DataType);
              output.SetAttr("info:description", attribute.Description);
              output.SetAttr("info:columnsize", attribute.ColumnSize);
              output.SetAttr("info:other", attribute.Other);
              output.SetAttr("info:alias", attribute.Alias);

              // Looks up the URI for the prefix among the declared pairs. info:ns is set only when
              // there is a prefix.
              if ((RequestHelpers.IsEmpty(prefix) == false)) {
                int nsIndex = 0;
                for (nsIndex = 0; nsIndex < this.namespacePrefixes.CountItems(); nsIndex += 1) {
                  if ((prefix.Equals((string)this.namespacePrefixes.GetObject(nsIndex)) == true)) {
                    output.SetAttr("info:ns", (string)this.namespaceUris.GetObject(nsIndex));
                    break;
                  }
                }

                // nsIndex reaches the count only when the loop ended without a match. An
                // undeclared prefix is then mapped to FeedProvider.AnonymousNamespace.
                if ((nsIndex == this.namespacePrefixes.CountItems())) {
                  output.SetAttr("info:ns", FeedProvider.AnonymousNamespace);
                }
              }

              ArrayListCursor cursor = attribute.OtherAttributes.CreateCursor();
              while ((cursor.IsAtEnd() == true)) {
                string otherName = (string)cursor.NextItem();
                string otherValue = (string)attribute.OtherAttributes.GetValue(otherName);
                output.SetAttr("other:" + otherName, otherValue);
              }

              context.DispatchToHandler(output);
              index += 1;
            }
          }
        }
      }
    }

    /// <summary>
    /// Builds gadget module XML with fixed size, author and icon settings. It writes one UserPref
    /// per input and a content URL pointing back at this server.
    /// </summary>
    private string BuildGadgetXml() {

      string height = "600";
      string width = "800";
      string author = "MelmeTro Gadget Generator";
      string authorEmail = "info@generator.example";
      string scrolling = "true";
      string icon = "http://generator.example/favicon.ico";
      string titleUrl = "http://www.generator.example";
      string xml = "";
      string contentUrl = RequestHelpers.GetServerBaseUrl();
      contentUrl = contentUrl + "?@igoogle";

      xml += "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";
      xml += "\n\t<Module>";
      xml = xml + "\n\t\t<ModulePrefs title=\"" + this.Title + "\"";
      xml = xml + "\n\t\t\t title_url=\"" + titleUrl + "\"";
      xml = xml + "\n\t\t\t height=\"" + height + "\"";
      xml = xml + "\n\t\t\t width=\"" + width + "\"";
      xml = xml + "\n\t\t\t author=\"" + author + "\"";
      xml = xml + "\n\t\t\t author_email=\"" + authorEmail + "\"";
      xml = xml + "\n\t\t\t scrolling=\"" + scrolling + "\">";
      xml = xml + "\n\t\t\t<Icon>" + icon + "</Icon>";
      xml += "\n\t\t</ModulePrefs>";
      int index = 0;
      while ((index < this.inputAttributes.CountItems())) {
        ProviderState attribute = (ProviderState)this.inputAttributes.GetObject(index);
        string dataType = "string";
        string required = "false";
        string enumValues = "";
        if ((attribute.Required == true)) {
          required = "true";
        }
        // An input with allowed values becomes an enum preference with one EnumValue per value.
        // All other inputs are typed as string.
        if ((attribute.Values != null && attribute.Values.CountItems() > 0)) {
          int valueIndex = 0;
          for (valueIndex = 0; valueIndex < attribute.Values.CountItems(); valueIndex += 1) {
            enumValues = enumValues + "\n\t\t\t<EnumValue value=\"" + attribute.Values.GetObject(valueIndex) + "\"/>";
          }
          dataType = "enum";
        }
        xml = xml + "\n\t\t<UserPref name=\"" + attribute.Name + "\" display_name=\"" + attribute.Description + "\"";
        xml = xml + " datatype=\"" + dataType + "\"";
        // A null DefaultValue is concatenated as an empty string, so default_value="" is written.
        xml = xml + " default_value=\"" + attribute.DefaultValue + "\"";
        xml = xml + " required=\"" + required;
        // An enum preference needs a closing tag to hold its values. A plain preference is
        // self-closed.
        if ((enumValues.Length > 0)) {
          xml = xml + "\">" + enumValues + "\n\t\t</UserPref>";
        }
        else {
          xml += "\"/>";
        }
        index += 1;
      }

      xml = xml + "\n\t\t<Content preferred_width=\"" + width + "\" preferred_height=\"" + height;
      xml = xml + "\" type=\"url\" href=\"" + contentUrl + "\"/>";
      xml += "\n\t</Module>";

      return xml;
    }

    /// <summary>
    /// Handler callbacks that this class does not use. They leave all state unchanged.
    /// </summary>
    public void SetBody(byte[] data) {
    }
    public void SetTemplate(string template) {
    }
    /// <summary>
    /// Parser callback for each element. It reads the attributes of parser.openNode, so it depends
    /// on the parser that LoadDefinition created. Attribute names are lowercased and mostly matched
    /// by their start, for example "req" matches "required", and the first matching branch wins.
    /// </summary>
    public void ReadMetadata(string namespaceUri, string localName, string qualifiedName, bool isEmpty) {
      XmlNode node = this.parser.openNode;
      if ((localName.Equals("info"))) {
        int index = 0;
        while ((index < node.attributes.CountItems())) {
          XmlAttribute2 xmlAttribute = (XmlAttribute2)node.attributes.GetObject(index);
          string name = xmlAttribute.GetLocalName().ToLower();
          string value = xmlAttribute.GetValue();
          // Because matching is by start, "desc" and "description" both set Description, as do any
          // longer names that begin with "desc".
          if ((name.StartsWith("desc"))) {
            this.Description = value;
          }
          else if ((name.StartsWith("url"))) {
            this.Url = value;
          }
          else if ((name.StartsWith("title"))) {
            this.Title = value;
          }
          else if ((name.StartsWith("style"))) {
            this.Style = value;
          }
          else if ((name.Equals("link"))) {
            this.Link = value;
          }
          else if ((TextHelper.EqualsIgnoreCase(name, "strict"))) {
            string flag = value;
            // Only the text "true", in any letter case, gives true. Any other value, such as "yes"
            // or "1", gives false.
            this.Strict = ((flag.ToLower().Equals("true")) ? true : false);
          }
          else if ((TextHelper.EqualsIgnoreCase(name, "treatas"))) {
            this.TreatAs = value;
          }
          else if ((TextHelper.EqualsIgnoreCase(name, "keywords"))) {
            this.Keywords = value;
          }
          else if ((name.StartsWith("prop"))) {
            this.Properties = value;
          }
          index += 1;
        }
      }
      else if ((localName.Equals("input"))) {
        ProviderState attribute = new ProviderState();
        int index = 0;
        while ((index < node.attributes.CountItems())) {
          XmlAttribute2 xmlAttribute = (XmlAttribute2)node.attributes.GetObject(index);
          string name = xmlAttribute.GetLocalName().ToLower();
          string value = xmlAttribute.GetValue();
          // Both prefix and name are lowercased. Attributes with the "other" prefix are checked
          // first and stored by local name in OtherAttributes, so they never reach the branches
          // below.
          string prefix = xmlAttribute.GetPrefix().ToLower();
          if ((prefix.Equals("other"))) {
            attribute.OtherAttributes.SetValue(name, value);
          }
          else if ((name.StartsWith("desc"))) {
            attribute.Description = value;
          }
          else if ((name.StartsWith("nam"))) {
            attribute.Name = value;
          }
          else if ((name.StartsWith("req"))) {
            string flag = value;
            attribute.Required = ((flag.ToLower().Equals("true")) ? true : false);
          }
          else if ((name.StartsWith("def"))) {
            attribute.DefaultValue = value;
          }
          else if ((name.StartsWith("type") && prefix.Equals("xs"))) {
            attribute.DataType = value;
          }
          else if ((name.StartsWith("value"))) {
            string list = value;
            // The comma-separated list is split and each piece is trimmed again here. The stored
            // allowed values have no surrounding spaces, for example "a, b ,c" becomes [a, b, c].
            attribute.Values = RequestHelpers.SplitTrimmed(list, ",");

            int valueIndex = 0;
            while ((valueIndex < attribute.Values.CountItems())) {
              string item = (string)attribute.Values.GetObject(valueIndex);
              attribute.Values.SetItem(item.Trim(), valueIndex);
              valueIndex += 1;
            }
          }
          else if ((name.StartsWith("style"))) {
            attribute.Style = value;
          }
          else if ((name.Equals("source") || name.Equals("src"))) {
            attribute.Source = value;
            // Keeps the parsed Content of the source only when it parses with both flags false.
            // Otherwise Source becomes null, so ValidateInputs skips source lookup for that input.
            FeedItemState parsed = RequestHelpers.ParseIdentifier(attribute.Source);
            if ((parsed != null && parsed.IsDirty == false && parsed.IsClosed == false)) {
              attribute.Source = parsed.Content;
            }
            else {
              attribute.Source = null;
            }
          }
          else if ((name.Equals("group"))) {
            attribute.Group = value;
          }
          else if ((name.StartsWith("key"))) {
            string flag = value;
            attribute.IsKey = ((flag.ToLower().Equals("true")) ? true : false);
          }
          else if ((name.StartsWith("prop"))) {
            attribute.Properties = value;
          }
          else if ((name.StartsWith("other"))) {
            attribute.Other = value;
          }
          else if ((name.StartsWith("alias"))) {
            attribute.Alias = value;
          }
          index += 1;
        }
        this.inputAttributes.AppendItem(attribute);
      }
      else if ((localName.Equals("attr"))) {
        ProviderState attribute = new ProviderState();
        int index = 0;
        while ((index < node.attributes.CountItems())) {
          XmlAttribute2 xmlAttribute = (XmlAttribute2)node.attributes.GetObject(index);
          string name = xmlAttribute.GetLocalName().ToLower();
          string prefix = xmlAttribute.GetPrefix().ToLower();
          string value = xmlAttribute.GetValue();

          if ((prefix.Equals("other"))) {
            attribute.OtherAttributes.SetValue(name, value);
          }
          else if ((name.StartsWith("desc"))) {
            attribute.Description = value;
          }
          else if ((name.StartsWith("nam"))) {
            attribute.Name = value;
          }
          else if ((name.StartsWith("style"))) {
            attribute.Style = value;
          }
          else if ((name.StartsWith("type") && prefix.Equals("xs"))) {
            attribute.DataType = value;
          }
          else if ((name.StartsWith("value"))) {
            string list = value;
            attribute.Values = RequestHelpers.SplitTrimmed(list, ",");

            int valueIndex = 0;
            while ((valueIndex < attribute.Values.CountItems())) {
              string item = (string)attribute.Values.GetObject(valueIndex);
              attribute.Values.SetItem(item.Trim(), valueIndex);
              valueIndex += 1;
            }
          }
          else if ((name.StartsWith("key"))) {
            string flag = value;
            attribute.IsKey = ((flag.ToLower().Equals("true")) ? true : false);
          }
          else if ((name.StartsWith("readonly"))) {
            string flag = value;
            attribute.IsReadOnly = ((flag.ToLower().Equals("true")) ? true : false);
          }
          else if ((name.StartsWith("prop"))) {
            attribute.Properties = value;
          }
          else if ((TextHelper.EqualsIgnoreCase(name, "columnsize"))) {
            attribute.ColumnSize = value;
          }
          else if ((TextHelper.EqualsIgnoreCase(name, "decimaldigits") || TextHelper.EqualsIgnoreCase(name, "numericscale") || TextHelper.EqualsIgnoreCase(name, "scale"))) {
            attribute.Scale = value;
          }
          else if ((name.StartsWith("other"))) {
            attribute.Other = value;
          }
          else if ((name.StartsWith("alias"))) {
            attribute.Alias = value;
          }
          else if ((name.StartsWith("reference"))) {
            attribute.Reference = value;
          }
          index += 1;
        }
        // The same object goes into all three lists. A change made through one list is seen in the
        // other two.
        this.dataAttributes.AppendItem(attribute);
        this.inputAttributes.AppendItem(attribute);
        this.outputAttributes.AppendItem(attribute);
      }
      else if ((localName.Equals("ns"))) {
        NamespaceDeclaration declaration = new NamespaceDeclaration();
        int index = 0;
        while ((index < node.attributes.CountItems())) {
          XmlAttribute2 xmlAttribute = (XmlAttribute2)node.attributes.GetObject(index);
          string name = xmlAttribute.GetLocalName().ToLower();
          string value = xmlAttribute.GetValue();

          if ((name.StartsWith("pref"))) {
            declaration.Prefix = value;
          }
          else if ((name.StartsWith("name"))) {
            declaration.Uri = value;
          }
          index += 1;
        }
        // Only a pair with a prefix is recorded. The URI is stored even when it is null.
        declaration.Declare(declaration.Prefix, declaration.Uri);
        if ((declaration.Prefix != null)) {
          this.namespacePrefixes.AppendItem(declaration.Prefix);
          this.namespaceUris.AppendItem(declaration.Uri);
        }
      }
      else if ((localName.Equals("output"))) {
        ProviderState attribute = new ProviderState();
        int index = 0;
        while ((index < node.attributes.CountItems())) {
          XmlAttribute2 xmlAttribute = (XmlAttribute2)node.attributes.GetObject(index);
          string name = xmlAttribute.GetLocalName().ToLower();
          string prefix = xmlAttribute.GetPrefix().ToLower();
          string value = xmlAttribute.GetValue();

          if ((prefix.Equals("other"))) {
            attribute.OtherAttributes.SetValue(name, value);
          }
          else if ((name.StartsWith("desc"))) {
            attribute.Description = value;
          }
          else if ((name.Equals("name"))) {
            attribute.Name = value;
          }
          else if ((name.StartsWith("type") && prefix.Equals("xs"))) {
            attribute.DataType = value;
          }
          else if ((name.Equals("group"))) {
            attribute.Group = value;
          }
          else if ((TextHelper.EqualsIgnoreCase(name, "columnsize"))) {
            attribute.ColumnSize = value;
          }
          else if ((name.StartsWith("other"))) {
            attribute.Other = value;
          }
          else if ((name.StartsWith("alias"))) {
            attribute.Alias = value;
          }
          index += 1;
        }
        // Output entries take no required, default, values or source settings.
        this.outputAttributes.AppendItem(attribute);
      }
    }

    /// <summary>
    /// More callbacks this class does not use. Each one does nothing.
    /// </summary>
    public void SetHeader(string header) { }
    public void SetSortOrder(int order, string name) { }
    public void SetValues(string name, string[] values) { }
    public void SetCategory(string category) { }
    public void SetSource(string source) { }
    public void SetStyleName(string style) { }
    public void SetProperty(string name, string value) { }
    public void SetAttributeFlags(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { }
    public void SetAlias(string name, string alias) { }

    /// <summary>
    /// Formats one attribute as usage lines. The first line is a padded name, then the description.
    /// An indented "Allowed Values" line and a "Default" line follow when those exist. For example,
    /// "city" with values [a, b] gives " city", padded to 20, then " : " and the description,
    /// followed by an indented line listing "a, b".
    /// </summary>
    private string DescribeAttribute(ProviderState attribute) {
      string text = "";

      string previous = text;
      string[] parts = {
        previous,
        " ",
        this.PadLabel(attribute.Name),
        attribute.Description,
        "\n"
      };
      text = string.Concat(parts);

      // Values are joined with a comma and a space here. The other renderers use a bare comma.
      if (attribute.Values != null && attribute.Values.CountItems() > 0) {
        text = text + " " + this.PadLabel("") + " Allowed Values : ";
        int index = 0;
        while ((index < attribute.Values.CountItems())) {
          if ((index != 0)) {
            text += ", ";
          }
          text += (string)attribute.Values.GetObject(index);
          index += 1;
        }
        text += "\n";
      }
      // A null default leaves out the Default line. An empty-string default still prints that
      // line.
      if ((attribute.DefaultValue != null)) {
        previous = text;
        parts = new string[]{
          previous,
          " ",
          this.PadLabel(""),
          " Default : ",
          attribute.DefaultValue,
          "\n"
        };
        text = string.Concat(parts);
      }

      return text;
    }

    /// <summary>
    /// Left-aligns the label in at least 20 characters and adds " : ". A longer label is kept
    /// whole, which pushes its colon further right.
    /// </summary>
    private string PadLabel(string label) {
      string format = "{0,-20}";
      string padded = string.Format(format, label) + " : ";

      return padded;
    }
    public string GetCurrentPrefix() {
      return this.CurrentPrefix;
    }
    public string GetDescription() {
      return this.Description;
    }
    /// <summary>
    /// These getters return the instance's own lists. Changes a caller makes through them affect
    /// every renderer.
    /// </summary>
    public ObjectList3 GetInputAttributes() {
      return this.inputAttributes;
    }
    public ObjectList3 GetNamespaceUris() {
      return this.namespaceUris;
    }
    public ObjectList3 GetOutputAttributes() {
      return this.outputAttributes;
    }
    public ObjectList3 GetNamespacePrefixes() {
      return this.namespacePrefixes;
    }
    public int GetNamespaceCount() {
      return this.namespaceCount;
    }

    /// <summary>
    /// Builds the argument item for a data-table call. For each attr entry it takes a value from
    /// the post data, the path arguments or the request, checks single use and allowed values, then
    /// runs ValidateInputs. It also sets the operation name, title, description and link on the
    /// current item. Any failure throws RSBException.
    /// </summary>
    public AttributeItem BuildOperationResult(AttributeItem input, FeedContext context) {
      AttributeItem current = context.CurrentItem();
      // The post-data item is made case-sensitive, so its lookups below match names exactly.
      AttributeItem postData = context.GetOrAddItem("_postdata");
      postData.SetCaseSensitive(true);

      AttributeItem pathInfo = new AttributeItem("pathinfo_item");

      // Path arguments are parsed from odata:path into a separate item. When parsing succeeds, a
      // FormatAsEntry trace is added to the output options.
      bool hasPath = RequestHelpers.ParseCallArguments(current.FindFirstValue("odata:path", false), pathInfo);

      if (hasPath == true) {
        RequestHelpers.AppendTrace(ConfigKeys.FormatAsEntry, context.OutputOptions);
      }

      // The body is taken from the first of odata, atom and json postdata that is present. isJson
      // is true only when the json one was used.
      bool isJson = false;
      string body = current.FindFirstValue("odata:postdata", false);

      if (body == null) {
        body = current.FindFirstValue("atom:postdata", false);
      }

      if (body == null) {
        body = current.FindFirstValue("json:postdata", false);
        isJson = (body != null);
      }

      if (body != null) {
        RequestHelpers.ApplyODataMapping(context, postData, body, isJson);
        RequestHelpers.AppendTrace(ConfigKeys.FormatAsEntry, context.OutputOptions);
      }

      AttributeItem result = new AttributeItem("info_item");
      ObjectList3 keyNames = new ObjectList3();

      int index = 0;
      while ((index < this.dataAttributes.CountItems())) {
        ProviderState attribute = (ProviderState)this.dataAttributes.GetObject(index);
        FeedItemState parsed = RequestHelpers.ParseIdentifier(attribute.Name);
        // An unparsable name aborts the whole call before any further attributes are read.
        if ((parsed == null)) {
          throw new RSBException("rsb:info_check", "Info could not be processed. An invalid attribute name '" + attribute.Name + "' was used.");
        }

        // Key names are collected before the flag checks, so the single-key fallback at the end
        // can count every key.
        if ((attribute.IsKey == true)) {
          keyNames.Add(parsed.Content);
        }

        if ((parsed.IsDirty == false && parsed.IsClosed == false)) {
          // Value lookup order is: post data by Content, post data by Link, path arguments (keys
          // only), request by Content, then request by Link. The first non-null value wins.
          string value = postData.FindFirstValue(parsed.Content, false);

          if ((value == null)) {
            value = postData.FindFirstValue(parsed.Link, false);
          }

          if ((value == null && attribute.IsKey == true)) {
            value = pathInfo.GetValue(parsed.Content);
          }

          // The check counts values in the request only. It throws when there is more than one,
          // even if the value was already found in the post data.
          int count = input.CountAttrValues(parsed.Content, true);
          if ((count > 1)) {
            throw new RSBException("rsb:info_check", "The data table " + this.OperationName + " expects a single value for the attribute '" + attribute.Name + "'. More than one value was provided.");
          }

          if ((value == null)) {
            value = input.GetValue(parsed.Content);
          }

          if ((value == null)) {
            value = input.GetValue(parsed.Link);
          }

          if ((value != null)) {
            // Compares against the allowed values, case-sensitively. The eligible text lists the
            // values up to the match. When nothing matches, it lists all of them: for allowed
            // [red, green] and value blue, the message ends with "red, green".
            if ((attribute.Values != null && attribute.Values.CountItems() > 0)) {
              int valueIndex = 0;
              string eligible = "";
              for (valueIndex = 0; valueIndex < attribute.Values.CountItems(); valueIndex += 1) {
                if (valueIndex != 0) {
                  eligible = eligible + ", ";
                }
                eligible = eligible + (string)attribute.Values.GetObject(valueIndex);
                if ((value.Equals(attribute.Values.GetObject(valueIndex)))) {
                  break;
                }
              }

              if (valueIndex == attribute.Values.CountItems()) {
                throw new RSBException("rsb:info_check", "The data table " + this.OperationName + " expects one of the following as a value for the attribute '" + attribute.Name + "'. The eligible values are: " + eligible);
              }
            }
          }

          // The entry is written even when no value was found, which leaves a null value under the
          // name.
          result.ReplaceAttr(parsed.Content, value);
          index += 1;
          continue;
        }

        // For these names, every request value under Link is copied. Each value is checked against
        // the allowed list, and a missing value throws only for required entries. Attr entries
        // never have Required set.
        if ((parsed.IsDirty == true)) {
          ObjectList3 values = input.FindValues(parsed.Link, true);
          if ((attribute.Required == true && (values == null || values.CountItems() == 0))) {
            throw new RSBException("rsb:info_check", "The attribute '" + attribute.Name + "' is required by '" + this.OperationName + "'.");
          }

          if ((values != null)) {
            int valueIndex = 0;
            while ((valueIndex < values.CountItems())) {
              string value = (string)values.GetItem(valueIndex);
              if ((attribute.Values != null && attribute.Values.CountItems() > 0)) {
                int allowedIndex = 0;
                string eligible = "";
                for (allowedIndex = 0; allowedIndex < attribute.Values.CountItems(); allowedIndex += 1) {
                  if (allowedIndex != 0) {
                    eligible = eligible + ", ";
                  }
                  eligible = eligible + (string)attribute.Values.GetObject(allowedIndex);
                  if ((value.Equals(attribute.Values.GetObject(allowedIndex)))) {
                    break;
                  }
                }
                if (allowedIndex == attribute.Values.CountItems()) {
                  throw new RSBException("rsb:info_check", "The operation " + this.OperationName + " expects one of the following as a value for the attribute '" + attribute.Name + "'. The eligible values are: " + eligible);
                }
              }
              valueIndex += 1;
            }
          }
          result.ReplaceAttrValues(parsed.Link, values);
        }
        else {
          // A name with IsClosed set is rejected for data attributes, while ValidateInputs accepts
          // it for inputs.
          throw new RSBException("rsb:info_check", "Info could not be processed. An invalid attribute name '" + attribute.Name + "' was used.");
        }
        index += 1;
      }

      // When exactly one key is defined and no value was found for it, the key takes the path's
      // "_defaultVALUE" argument. With zero keys or several keys, nothing is filled in.
      if ((keyNames.CountItems() == 1 && result.GetValue((string)keyNames.GetObject(0)) == null)) {
        result.ReplaceAttr((string)keyNames.GetObject(0), pathInfo.FindFirstValue("_defaultVALUE", false));
      }

      // Attr entries are also input entries, so they are checked again here by Link, and a single
      // request value can overwrite what was stored above. A null source means no SourceReader
      // lookup happens on this path.
      this.ValidateInputs(result, input, null);

      current.ReplaceAttr("_opname", this.OperationName);
      if ((this.Title.Length > 0)) {
        current.SetAttr("rss:title", this.Title);
      }
      else {
        current.SetAttr("rss:title", this.OperationName);
      }

      current.SetAttr("rss:description", this.Description);

      // A link already on the current item is kept. Otherwise the definition's link is used, or
      // failing that the base URL with "?@html".
      if ((current.CountValues("rss:link") == 0)) {
        if ((this.Link.Length > 0)) {
          current.SetAttr("rss:link", this.Link);
        }
        else {
          string link = RequestHelpers.GetServerBaseUrl() + "?@html";
          if ((link.Length > 0)) {
            current.SetAttr("rss:link", link);
          }
        }
      }

      return result;
    }
    /// <summary>
    /// Checks request values against every input and copies the accepted ones into result. A plain
    /// name takes, in order, one request value, a source value, or the default, and throws if
    /// required and still missing. A dirty name copies every value. A closed name copies every
    /// attribute that ListAttributeNames matches.
    /// </summary>
    private void ValidateInputs(AttributeItem result, AttributeItem input, string source) {
      int index = 0;
      while ((index < this.inputAttributes.CountItems())) {
        ProviderState attribute = (ProviderState)this.inputAttributes.GetObject(index);
        FeedItemState parsed = RequestHelpers.ParseIdentifier(attribute.Name);
        if ((parsed == null)) {
          throw new RSBException("rsb:info_check", "Info could not be processed. An invalid attribute name '" + attribute.Name + "' was used.");
        }
        if ((parsed.IsDirty == false && parsed.IsClosed == false)) {
          int count = input.CountAttrValues(parsed.Link, true);
          bool found = false;
          // No request value leaves found false, so the source and default fallbacks below get
          // their chance.
          if ((count <= 0)) {
            found = false;
          }
          else if ((count == 1)) {
            found = true;
            string value = input.GetValue(parsed.Link);

            if ((attribute.Values != null && attribute.Values.CountItems() > 0)) {
              int valueIndex = 0;
              string eligible = "";
              for (valueIndex = 0; valueIndex < attribute.Values.CountItems(); valueIndex += 1) {
                if (valueIndex != 0) {
                  eligible = eligible + ", ";
                }
                eligible = eligible + (string)attribute.Values.GetObject(valueIndex);
                if ((value.Equals(attribute.Values.GetObject(valueIndex)))) {
                  break;
                }
              }
              if (valueIndex == attribute.Values.CountItems()) {
                throw new RSBException("rsb:info_check", "The operation " + this.OperationName + " expects one of the following as a value for the attribute '" + attribute.Name + "'. The eligible values are: " + eligible);
              }
            }
            // The stored value is the request's value for Link, the same one checked against the
            // allowed list.
            result.ReplaceAttr(parsed.Link, input.GetValue(parsed.Link));
          }
          else {
            // Two or more values for a plain name always throw, even when the input is optional.
            if ((count > 1)) {
              throw new RSBException("rsb:info_check", "The operation " + this.OperationName + " expects a single value for the attribute '" + attribute.Name + "'. More than one value was provided.");
            }
          }

          // A source value is tried only when the input declares a source and the caller passed a
          // source argument. BuildInfoResult passes the source path, and BuildOperationResult
          // passes null.
          if ((found == false && RequestHelpers.IsEmpty(attribute.Source) == false)) {
            string sourceValue = null;
            if ((sourceValue == null && source != null)) {
              SourceReader reader = new SourceReader(source);
              sourceValue = reader.ReadValue(attribute.Source);
            }

            if ((sourceValue != null)) {
              result.ReplaceAttr(parsed.Link, sourceValue);
              found = true;
            }
          }

          // The default is used only after the request and the source both gave nothing. A
          // required input with a default therefore never throws.
          if ((found == false && attribute.DefaultValue != null)) {
            result.ReplaceAttr(parsed.Link, attribute.DefaultValue);
            found = true;
          }

          if ((attribute.Required == true && found == false)) {
            throw new RSBException("rsb:info_check", "The attribute '" + attribute.Name + "' is required by '" + this.OperationName + "'.");
          }
        }
        else if ((parsed.IsDirty == true)) {
          ObjectList3 values = input.FindValues(parsed.Link, true);
          if ((attribute.Required == true && (values == null || values.CountItems() == 0))) {
            throw new RSBException("rsb:info_check", "The attribute '" + attribute.Name + "' is required by '" + this.OperationName + "'.");
          }

          if ((values != null)) {
            int valueIndex = 0;
            while ((valueIndex < values.CountItems())) {
              string value = (string)values.GetItem(valueIndex);
              if ((attribute.Values != null && attribute.Values.CountItems() > 0)) {
                int allowedIndex = 0;
                string eligible = "";
                for (allowedIndex = 0; allowedIndex < attribute.Values.CountItems(); allowedIndex += 1) {
                  if (allowedIndex != 0) {
                    eligible = eligible + ", ";
                  }
                  eligible = eligible + (string)attribute.Values.GetObject(allowedIndex);
                  if ((value.Equals(attribute.Values.GetObject(allowedIndex)))) {
                    break;
                  }
                }
                if (allowedIndex == attribute.Values.CountItems()) {
                  throw new RSBException("rsb:info_check", "The operation " + this.OperationName + " expects one of the following as a value for the attribute '" + attribute.Name + "'. The eligible values are: " + eligible);
                }
              }
              valueIndex += 1;
            }
          }
          result.ReplaceAttrValues(parsed.Link, values);
        }
        else {
          // ListAttributeNames matches the input's name against the request's attribute names, and
          // each match is copied with all its values. A required entry needs at least one match.
          ObjectList3 names = input.ListAttributeNames(attribute.Name, true);
          if ((attribute.Required == true && names.CountItems() == 0)) {
            throw new RSBException("rsb:info_check", "Atleast one attribute matching '" + attribute.Name + "' is required to call the operation '" + this.OperationName + "'.");
          }

          int nameIndex = 0;
          while ((nameIndex < names.CountItems())) {
            string name = (string)names.GetObject(nameIndex);
            ObjectList3 values = input.FindValues(name, true);

            if ((values != null)) {
              int valueIndex = 0;
              while ((valueIndex < values.CountItems())) {
                string value = (string)values.GetItem(valueIndex);
                if ((attribute.Values != null && attribute.Values.CountItems() > 0)) {
                  int allowedIndex = 0;
                  string eligible = "";
                  for (allowedIndex = 0; allowedIndex < attribute.Values.CountItems(); allowedIndex += 1) {
                    // In this branch the eligible values are separated by newlines rather than
                    // commas.
                    eligible = string.Concat(eligible, (string)attribute.Values.GetObject(allowedIndex), "\n");
                    if ((value.Equals(attribute.Values.GetObject(allowedIndex)))) {
                      break;
                    }
                  }
                  if (allowedIndex == attribute.Values.CountItems()) {
                    throw new RSBException("rsb:info_check", "The operation " + this.OperationName + " expects one of the following as a value for the attribute '" + attribute.Name + "'. The eligible values are: " + eligible);
                  }
                }
                valueIndex += 1;
              }
            }
            result.ReplaceAttrValues(name, values);
            nameIndex += 1;
          }
        }
        index += 1;
      }
    }

    /// <summary>
    /// Validates the request with the output options' source path available, then sets the summary
    /// attributes on the current item. It declares every namespace pair on the output item and
    /// returns the validated arguments.
    /// </summary>
    public AttributeItem BuildInfoResult(AttributeItem input, FeedContext context) {
      AttributeItem output = context.CurrentOutput();
      AttributeItem current = context.CurrentItem();
      string source = context.OutputOptions.SourcePath;
      AttributeItem result = new AttributeItem("info_item");
      this.ValidateInputs(result, input, source);
      current.ReplaceAttr("_opname", this.OperationName);
      if ((this.Title.Length > 0)) {
        current.SetAttr("rss:title", this.Title);
      }
      else {
        current.SetAttr("rss:title", this.OperationName);
      }
      current.SetAttr("rss:description", this.Description);
      if ((current.CountValues("rss:link") == 0)) {
        if ((this.Link.Length > 0)) {
          current.SetAttr("rss:link", this.Link);
        }
        else {
          string link = RequestHelpers.GetServerBaseUrl() + "?@html";
          if ((link.Length > 0)) {
            current.SetAttr("rss:link", link);
          }
        }
      }
      // rss:treatas is set only when the current item has none and TreatAs is not null.
      if (!((current.CountValues("rss:treatas") != 0 || this.TreatAs == null))) {
        current.SetAttr("rss:treatas", this.TreatAs);
      }

      this.namespaceCount = 0;
      // Declares the pairs from last to first, so CurrentPrefix ends at index 0. For example,
      // prefixes [a, b] declare b and then a, leaving CurrentPrefix "a" and namespaceCount 2.
      int index = this.namespacePrefixes.CountItems() - 1;
      while ((index >= 0 && index < this.namespacePrefixes.CountItems())) {
        string prefix = (string)this.namespacePrefixes.GetObject(index);
        string uri = (string)this.namespaceUris.GetObject(index);
        output.AddNamespace(prefix, uri);
        output.RemovePendingValue(prefix);
        this.CurrentPrefix = prefix;
        this.namespaceCount += 1;
        index -= 1;
      }

      return result;
    }
    /// <summary>
    /// Writes the definition onto an item as multi-valued columns. Position i in each info:input@*
    /// list describes the same input, and the same holds for outputs and attr entries. Inputs,
    /// outputs and prefixes are written when there are no attr entries. Otherwise only the
    /// info:attr@* lists are written.
    /// </summary>
    public void AddInfoColumns(AttributeItem item) {
      item.ReplaceAttr("info:operation", this.OperationName);
      item.ReplaceAttr("info:operation@title", this.Title);
      item.ReplaceAttr("info:operation@description", this.Description);
      item.ReplaceAttr("info:operation@methods", this.Methods);
      if ((this.dataAttributes.CountItems() == 0)) {
        ObjectList3 prefixes = new ObjectList3();
        ObjectList3 uris = new ObjectList3();
        int index = 0;
        while ((index < this.namespacePrefixes.CountItems())) {
          string prefix = (string)this.namespacePrefixes.GetObject(index);
          string uri = (string)this.namespaceUris.GetObject(index);
          prefixes.Add(prefix);
          uris.Add(uri);
          index += 1;
        }
        item.ReplaceAttrValues("info:prefix", prefixes);
        item.ReplaceAttrValues("info:prefix@ns", uris);
        ObjectList3 names = new ObjectList3();
        ObjectList3 descriptions = new ObjectList3();
        ObjectList3 defaults = new ObjectList3();
        ObjectList3 sources = new ObjectList3();
        ObjectList3 styles = new ObjectList3();
        ObjectList3 groups = new ObjectList3();
        ObjectList3 types = new ObjectList3();
        ObjectList3 others = new ObjectList3();
        ObjectList3 aliases = new ObjectList3();
        ObjectList3 keys = new ObjectList3();
        ObjectList3 allowedValues = new ObjectList3();
        ObjectList3 required = new ObjectList3();
        ObjectList3 nullDefaults = new ObjectList3();
        index = 0;
        while ((index < this.inputAttributes.CountItems())) {
          ProviderState attribute = (ProviderState)this.inputAttributes.GetObject(index);
          names.Add(attribute.Name);
          descriptions.Add(attribute.Description);
          // A missing default is written as an empty string, with nulldefault "true" alongside, so
          // readers can tell "no default" from an empty default.
          if ((attribute.DefaultValue == null)) {
            defaults.Add("");
            nullDefaults.Add("true");
          }
          else {
            defaults.Add(attribute.DefaultValue);
            nullDefaults.Add("false");
          }
          sources.Add(attribute.Source);
          styles.Add(attribute.Style);
          groups.Add(attribute.Group);
          types.Add(attribute.DataType);
          others.Add(attribute.Other);
          aliases.Add(attribute.Alias);
          keys.Add((attribute.IsKey ? "true" : "false"));
          string joined = "";
          if ((attribute.Values != null && attribute.Values.CountItems() > 0)) {
            int valueIndex = 0;
            while ((valueIndex < attribute.Values.CountItems())) {
              if ((valueIndex != 0)) {
                joined = joined + ",";
              }
              joined = joined + (string)attribute.Values.GetObject(valueIndex);
              valueIndex += 1;
            }
          }
          allowedValues.Add(joined);
          // This gives "True" or "False", with a capital letter. The key list uses lowercase
          // "true" and "false".
          required.Add(string.Concat(attribute.Required));
          index += 1;
        }
        item.ReplaceAttrValues("info:input@name", names);
        item.ReplaceAttrValues("info:input@description", descriptions);
        item.ReplaceAttrValues("info:input@default", defaults);
        item.ReplaceAttrValues("info:input@nulldefault", nullDefaults);
        item.ReplaceAttrValues("info:input@source", sources);
        item.ReplaceAttrValues("info:input@style", styles);
        item.ReplaceAttrValues("info:input@group", groups);
        item.ReplaceAttrValues("info:input@ds:type", types);
        item.ReplaceAttrValues("info:input@other", others);
        item.ReplaceAttrValues("info:input@alias", aliases);
        item.ReplaceAttrValues("info:input@key", keys);
        item.ReplaceAttrValues("info:input@required", required);
        // Fresh lists are created for the output columns, so the lists already passed in for the
        // inputs are left as they were.
        names = new ObjectList3();
        types = new ObjectList3();
        descriptions = new ObjectList3();
        others = new ObjectList3();
        aliases = new ObjectList3();
        index = 0;
        while ((index < this.outputAttributes.CountItems())) {
          ProviderState attribute = (ProviderState)this.outputAttributes.GetObject(index);
          names.Add(attribute.Name);
          descriptions.Add(attribute.Description);
          types.Add(attribute.DataType);
          others.Add(attribute.Other);
          aliases.Add(attribute.Alias);
          index += 1;
        }
        item.ReplaceAttrValues("info:output", names);
        item.ReplaceAttrValues("info:output@description", descriptions);
        item.ReplaceAttrValues("info:output@datatype", types);
        item.ReplaceAttrValues("info:output@other", others);
        item.ReplaceAttrValues("info:output@alias", aliases);
      }
      else {
        ObjectList3 dataNames = new ObjectList3();
        ObjectList3 dataDescriptions = new ObjectList3();
        ObjectList3 dataTypes = new ObjectList3();
        ObjectList3 dataOthers = new ObjectList3();
        ObjectList3 dataStyles = new ObjectList3();
        ObjectList3 dataAliases = new ObjectList3();
        ObjectList3 dataKeys = new ObjectList3();
        ObjectList3 dataReadOnly = new ObjectList3();
        ObjectList3 dataValues = new ObjectList3();
        int index = 0;
        while ((index < this.dataAttributes.CountItems())) {
          ProviderState attribute = (ProviderState)this.dataAttributes.GetObject(index);
          dataNames.Add(attribute.Name);
          dataDescriptions.Add(attribute.Description);
          dataStyles.Add(attribute.Style);
          dataTypes.Add(attribute.DataType);
          dataOthers.Add(attribute.Other);
          dataAliases.Add(attribute.Alias);
          dataKeys.Add((attribute.IsKey ? "true" : "false"));
          dataReadOnly.Add((attribute.IsReadOnly ? "true" : "false"));
          string joined = "";
          if ((attribute.Values != null && attribute.Values.CountItems() > 0)) {
            int valueIndex = 0;
            while ((valueIndex < attribute.Values.CountItems())) {
              if ((valueIndex != 0)) {
                joined = joined + ",";
              }
              joined = joined + (string)attribute.Values.GetObject(valueIndex);
              valueIndex += 1;
            }
          }
          dataValues.Add(joined);
          index += 1;
        }
        item.ReplaceAttrValues("info:attr@name", dataNames);
        item.ReplaceAttrValues("info:attr@description", dataDescriptions);
        item.ReplaceAttrValues("info:attr@style", dataStyles);
        item.ReplaceAttrValues("info:attr@xs:type", dataTypes);
        item.ReplaceAttrValues("info:attr@other", dataOthers);
        item.ReplaceAttrValues("info:attr@alias", dataAliases);
        item.ReplaceAttrValues("info:attr@key", dataKeys);
        item.ReplaceAttrValues("info:attr@readonly", dataReadOnly);
      }
    }
    /// <summary>
    /// Writes the definition back as info markup with the element and attribute names that
    /// ReadMetadata reads, such as ns, input, output, attr, xs:type and values. A definition with
    /// attr entries is written as attr elements only.
    /// </summary>
    public string BuildInfoXml() {
      string xml = "";
      xml = "<info xmlns:rsb=\"" + FeedProvider.BaseNamespace + "\" ";
      // Declaring the xs prefix lets xs:type be read back into DataType, since ReadMetadata
      // accepts type only with that prefix.
      xml += "xmlns:xs=\"http://www.w3.org/2001/XMLSchema-instance\" ";
      xml = xml + "title=\"" + this.Title + "\"";
      xml = xml + " methods=\"" + this.Methods + "\"";
      xml = xml + " description=\"" + this.GetDescription() + "\">\n";
      if ((this.dataAttributes.CountItems() == 0)) {
        int index = 0;
        string prefix;
        string uri;
        while ((index < this.namespacePrefixes.CountItems())) {
          prefix = (string)this.namespacePrefixes.GetObject(index);
          uri = (string)this.namespaceUris.GetObject(index);
          string previous = xml;
          string[] parts = {previous,"<ns prefix=\"",prefix,"\" name=\"",uri,"\"/>\n"};
          xml = string.Concat(parts);
          index += 1;
        }
        index = 0;
        while ((index < this.inputAttributes.CountItems())) {
          ProviderState attribute = (ProviderState)this.inputAttributes.GetObject(index);
          xml = xml + "<input name=\"" + attribute.Name + "\" ";
          xml = xml + "description=\"" + RequestHelpers.EscapeXmlText(attribute.Description) + "\" ";
          // IsEmpty is used here, so a default that is empty is left out, as well as one that is
          // missing.
          if ((RequestHelpers.IsEmpty(attribute.DefaultValue) == false)) {
            xml = xml + "default=\"" + RequestHelpers.EscapeXmlText(attribute.DefaultValue) + "\" ";
          }
          if ((RequestHelpers.IsEmpty(attribute.Source) == false)) {
            xml = xml + "source=\"" + attribute.Source + "\" ";
          }
          if ((RequestHelpers.IsEmpty(attribute.Style) == false)) {
            xml = xml + "style=\"" + attribute.Style + "\" ";
          }
          if ((RequestHelpers.IsEmpty(attribute.Group) == false)) {
            xml = xml + "group=\"" + attribute.Group + "\" ";
          }
          if ((RequestHelpers.IsEmpty(attribute.DataType) == false)) {
            xml = xml + "xs:type=\"" + attribute.DataType + "\" ";
          }
          if ((RequestHelpers.IsEmpty(attribute.Other) == false)) {
            xml = xml + "other=\"" + attribute.Other + "\" ";
          }
          if ((RequestHelpers.IsEmpty(attribute.Alias) == false)) {
            xml = xml + "alias=\"" + attribute.Alias + "\" ";
          }
          if ((attribute.IsKey == true)) {
            xml += "key=\"true\" ";
          }
          if ((attribute.Values != null && attribute.Values.CountItems() > 0)) {
            xml += "values=\"";
            int valueIndex = 0;
            while ((valueIndex < attribute.Values.CountItems())) {
              if ((valueIndex != 0)) {
                xml += ",";
              }
              xml += (string)attribute.Values.GetObject(valueIndex);
              valueIndex += 1;
            }
            xml += "\" ";
          }
          object previous = xml;
          // The bool is written as "True" or "False". ReadMetadata lowercases it, so it still
          // reads back as required.
          object[] parts = {previous,"required=\"",attribute.Required,"\" "};
          xml = string.Concat(parts);
          xml += "/>\n";
          index += 1;
        }
        index = 0;
        while ((index < this.outputAttributes.CountItems())) {
          ProviderState attribute = (ProviderState)this.outputAttributes.GetObject(index);
          xml = xml + "<output name=\"" + attribute.Name + "\" ";
          if ((RequestHelpers.IsEmpty(attribute.DataType) == false)) {
            xml = xml + "xs:type=\"" + attribute.DataType + "\" ";
          }
          if ((RequestHelpers.IsEmpty(attribute.Other) == false)) {
            xml = xml + "other=\"" + attribute.Other + "\" ";
          }
          if ((RequestHelpers.IsEmpty(attribute.Alias) == false)) {
            xml = xml + "alias=\"" + attribute.Alias + "\" ";
          }
          xml = xml + "description=\"" + attribute.Description + "\"/>\n";
          index += 1;
        }
      }
      else {
        int index = 0;
        while ((index < this.dataAttributes.CountItems())) {
          ProviderState attribute = (ProviderState)this.dataAttributes.GetObject(index);
          xml = xml + "<attr name=\"" + RequestHelpers.EscapeXmlText(attribute.Name) + "\" ";
          xml = xml + "description=\"" + RequestHelpers.EscapeXmlText(attribute.Description) + "\" ";
          if ((RequestHelpers.IsEmpty(attribute.Style) == false)) {
            xml = xml + "style=\"" + attribute.Style + "\" ";
          }
          if ((RequestHelpers.IsEmpty(attribute.DataType) == false)) {
            xml = xml + "xs:type=\"" + attribute.DataType + "\" ";
          }
          if ((RequestHelpers.IsEmpty(attribute.Other) == false)) {
            xml = xml + "other=\"" + attribute.Other + "\" ";
          }
          if ((RequestHelpers.IsEmpty(attribute.Alias) == false)) {
            xml = xml + "alias=\"" + attribute.Alias + "\" ";
          }
          if ((attribute.IsKey == true)) {
            xml += "key=\"true\" ";
          }
          if ((attribute.Values != null && attribute.Values.CountItems() > 0)) {
            xml += "values=\"";
            int valueIndex = 0;
            while ((valueIndex < attribute.Values.CountItems())) {
              if ((valueIndex != 0)) {
                xml += ",";
              }
              // Only attr values are escaped one by one here. Input values are written as they
              // stand.
              xml = xml + RequestHelpers.EscapeXmlText((string)attribute.Values.GetObject(valueIndex));
              valueIndex += 1;
            }
            xml += "\" ";
          }
          xml += "/>\n";
          index += 1;
        }
      }
      xml += "</info>";
      return xml;
    }
    /// <summary>
    /// A null or empty argument keeps the current Methods text unchanged.
    /// </summary>
    public void SetMethodsName(string methods) {
      bool isEmpty = (methods == null || methods.Equals(""));
      if ((isEmpty == false)) {
        this.Methods = methods;
      }
    }
  }
}
