/*
 * Holds the parsed definition of one service operation and turns it into documentation, client
 * artifacts and checked call arguments. ParseDefinition runs a SourceParser with this object as
 * the handler, and OnElement fills the info fields and the Inputs, Outputs, Attributes, Prefixes
 * and Namespaces lists from info, input, attr, ns and output elements. ProcessRequest chooses a
 * renderer by the request's format string and stores the text in context.Settings.Output. For any
 * other or missing format it writes info items through the context instead. BuildRequestInfo and
 * BuildResultInfo both call ApplyInputs, which checks caller values against the inputs and gathers
 * them into a new item. A non-empty Attributes list switches most renderers into a data-table
 * mode, because each attr element is stored in Attributes, Inputs and Outputs at once.
 */
using System;
using MelmeTro;

namespace App.Feeds {
    // Represents an operation of a service
    // and provides utility methods to display detailed usage information.
    internal sealed class ServiceOperation : IDefinitionHandler {
        /// <summary>
        /// Pattern passed to PathHelper.MatchesWildcard in the default branch of ProcessRequest.
        /// Only data, input and output entries whose names match it are written as info items.
        /// Summary and namespace items are not filtered by it.
        /// </summary>
        internal string AttributeWildcard = "*";

        /// <summary>
        /// Counts the prefixes registered on the item by the most recent BuildResultInfo call,
        /// which resets it to 0 first. GetOperationIndex returns it, so it stays 0 until
        /// BuildResultInfo has run.
        /// </summary>
        private int prefixCount = 0;

        public string Title = "";

        internal string Link = "";

        internal string OperationName = "";

        internal string Keywords = "";

        /// <summary>
        /// Set by BuildResultInfo to each registered prefix in turn, so it ends as the last entry
        /// of Prefixes. It keeps its previous value when Prefixes is empty.
        /// </summary>
        internal string CurrentPrefix = "";

        internal string Description = "";

        internal string Style = "";

        /// <summary>
        /// TreatAs and Url start as null, unlike the other text fields, which start as empty
        /// strings. ProcessRequest copies both onto the feed as they are. BuildResultInfo copies
        /// TreatAs only when it is non-null and the feed has no rss:treatas yet.
        /// </summary>
        internal string TreatAs = null;

        internal string Url = null;

        internal string Methods = "";

        internal string Properties = "";

        /// <summary>
        /// Compared with the static level values in ProcessRequest to decide which item kinds are
        /// written. The default 0 equals SummaryLevel, which writes every kind.
        /// </summary>
        internal int InfoLevel = 0;

        internal bool Strict = false;

        /// <summary>
        /// When true, the default branch of ProcessRequest replaces the operation description with
        /// the help notes joined together.
        /// </summary>
        public bool HasHelpNotes = false;

        /// <summary>
        /// Every list of operation entries holds OperationAttribute objects, which the code casts
        /// on read. An attr element adds the same object to Attributes, Inputs and Outputs, so a
        /// change to it through one list shows in all three.
        /// </summary>
        internal ItemList Inputs = null;

        internal ItemList Outputs = null;

        internal ItemList Attributes = null;

        /// <summary>
        /// Prefixes and Namespaces are parallel lists: entry i of Prefixes is the prefix for entry
        /// i of Namespaces. OnElement appends to both together, and every reader indexes Namespaces
        /// by the position it found in Prefixes.
        /// </summary>
        internal ItemList Prefixes = null;

        internal ItemList Namespaces = null;

        /// <summary>
        /// Replaced in ParseDefinition by a parser bound to this object. OnElement reads
        /// parser.CurrentNode, so the element callbacks only make sense while that parser is
        /// driving them.
        /// </summary>
        private SourceParser parser = new SourceParser(null, new Object());

        /// <summary>
        /// Joined in array order, with a space after each note, when HasHelpNotes is true.
        /// </summary>
        private static String[] helpNotes = { "This service does not define any meta-information (see the keyword mirorel:info in MIRORELScript guide).", "Please encourage the administrator of this service to describe the API of this service.",

        "Simple meta-information not only clarifies the usage but also facilitates calling the service using software tools." };

        /// <summary>
        /// The level values used by ProcessRequest. SummaryLevel (0) writes the summary item and
        /// every other kind. Level 1 adds input items, 2 adds output items and 3 adds namespace
        /// items. DataLevel and FullLevel are both 1, so either name selects the same output.
        /// </summary>
        public static int SummaryLevel = 0;

        public static int DataLevel = 1;

        public static int FullLevel = 1;

        public static int NamespaceLevel = 3;

        public static int OutputLevel = 2;

        /// <summary>
        /// All five lists start empty, so every renderer works on an operation whose definition was
        /// never parsed. The name is used in headings, sheet names and error messages.
        /// </summary>
        public ServiceOperation(String name) {
            Inputs = new ItemList();
            Outputs = new ItemList();
            Attributes = new ItemList();
            Prefixes = new ItemList();
            Namespaces = new ItemList();
            OperationName = name;
        }

        /// <summary>
        /// Builds one spreadsheet XML row with two string cells, the XML-encoded name and the
        /// XML-encoded value. BuildExcelQuery emits one such row per parameter, so each value lands
        /// in column 2, where that method's parameter formulas point.
        /// </summary>
        private ExecutionLog BuildRow(String name, String value) {
            ExecutionLog row = new ExecutionLog();
            row.Append("\n   <Row ss:AutoFitHeight='0'>");
            row.Append("\n    <Cell><Data ss:Type='String'>" + PathHelper.XmlEncode(name) + "</Data></Cell>");
            row.Append("\n    <Cell><Data ss:Type='String'>" + PathHelper.XmlEncode(value) + "</Data></Cell>");
            row.Append("\n   </Row>");
            ExecutionLog result = row;
            return (result);
        }

        /// <summary>
        /// Builds the plain-text usage page returned for the "infocon" format. Each label is padded
        /// by PadLabel so that values line up, and each entry is formatted by DescribeAttribute.
        /// With no attr entries, inputs are split into required and optional sections, then outputs
        /// are listed. Otherwise only the Attributes list is shown, under a Data Attributes
        /// heading.
        /// </summary>
        private String BuildUsageText() {
            String text = "";
            bool hasOptional = false;
            bool hasRequired = false;
            String requiredText = "";
            String optionalText = "";
            text += "\n\n Usage Info \n";
            text += "-------------\n\n";
            text += " " + this.PadLabel("Name") + OperationName + "\n";
            text += " " + this.PadLabel("Description") + Description + "\n";
            text += " " + this.PadLabel("Methods") + this.Methods + "\n";
            // Required and optional texts are gathered in one pass over Inputs, so within each
            // section the definition order is kept. A section heading is written only when at
            // least one entry belongs to it.
            if (Attributes.GetCount() == 0) {
                for (int index = 0; index < Inputs.GetCount(); index++) {
                    OperationAttribute attribute = (OperationAttribute)Inputs.GetItem(index);
                    if (!attribute.Required) {
                        optionalText += this.DescribeAttribute(attribute);
                        hasOptional = true;
                    } else {
                        hasRequired = true;
                        requiredText += this.DescribeAttribute(attribute);
                    }
                }
                if (hasRequired) {
                    text += "\n Required Input Attributes ";
                    text += "\n---------------------------\n\n";
                    text += requiredText;
                }
                if (hasOptional) {
                    text += "\n Optional Input Attributes ";
                    text += "\n---------------------------\n\n";
                    text += optionalText;
                }
                // The heading is written inside the loop at index 0, so an operation without
                // outputs gets no Output Attributes heading at all.
                for (int index = 0; index < Outputs.GetCount(); index++) {
                    if (index == 0) {
                        text += "\n Output Attributes ";
                        text += "\n-------------------\n\n";
                    }
                    OperationAttribute attribute = (OperationAttribute)Outputs.GetItem(index);
                    text += this.DescribeAttribute(attribute);
                }
            } else {
                // In data-table mode the attr entries also sit in Inputs and Outputs. Listing only
                // Attributes shows each one once, and any plain input or output elements are left
                // out of the page.
                for (int index = 0; index < Attributes.GetCount(); index++) {
                    if (index == 0) {
                        text += "\n Data Attributes ";
                        text += "\n-------------------\n\n";
                    }
                    OperationAttribute attribute = (OperationAttribute)Attributes.GetItem(index);
                    text += this.DescribeAttribute(attribute);
                }
            }
            String result = text;
            return (result);
        }

        /// <summary>
        /// Builds a spreadsheet XML workbook whose query table posts to this service and loads the
        /// results. Parameter rows come from two sources kept in the parallel names and values
        /// lists. First come the request's own input values, one row per value. Then come the
        /// definition's scalar inputs that are required or carry a default and were not already
        /// supplied. Row 1 is a heading, parameter i sits in row i+2, and a named range a few rows
        /// lower receives the results.
        /// </summary>
        private String BuildExcelQuery(ItemBuilder input, String format) {
            ItemList names = new ItemList();
            ItemList values = new ItemList();
            // Width of the result range: one column per declared output, or 10 columns when no
            // outputs are declared.
            int columnCount = Outputs.GetCount();
            if (columnCount == 0) {
                columnCount = 10;
            }
            // The format comes from ProcessRequest as "@html" or "@html-x", so the query fetches
            // an HTML rendering of the operation's results.
            String url = PathHelper.GetServiceUrl() + "?" + format;
            String postData = "";
            bool first = true;
            ItemList inputNames = input.GetNames("*");
            for (int index = 0; index < inputNames.GetCount(); index++) {
                String name = (String)inputNames.GetItem(index);
                // Input names that start with "@" are left out of both the parameter rows and the
                // post string.
                if (name.StartsWith("@"))
                {
                    continue;
                }
                // Each value becomes its own row and post entry. For input "city" with values "a"
                // and "b", the entries are city=["city1","city"] and city=["city2","city"], joined
                // by an escaped ampersand. The quotes are written as &quot; because the string is
                // placed inside an XML element.
                ItemList inputValues = input.GetValues(name, true);
                for (int position = 0; position < inputValues.GetCount(); position++) {
                    names.Add(name);
                    values.Add((String)inputValues.GetItem(position));
                    if (!first) {
                        postData += "&amp;";
                    }
                    String encodedName = PathHelper.XmlEncode(name);
                    postData += encodedName + "=[&quot;" + encodedName + (position + 1) + "&quot;,&quot;" + encodedName + "&quot;]";
                    first = false;
                }
            }
            // Fills in definition inputs the caller did not send. Unparseable, array and wildcard
            // names are skipped. So are optional inputs without a default, and names already taken
            // from the request. A required input without a default gets an empty value cell.
            for (int index = 0; index < Inputs.GetCount(); index++) {
                OperationAttribute attribute = (OperationAttribute)Inputs.GetItem(index);
                FormatTarget target = PathHelper.ParseTarget(attribute.Name);
                if (target == null || target.IsArray || target.IsWildcard) {
                    continue;
                }
                if (!attribute.Required && attribute.DefaultValue == null) {
                    continue;
                }
                if (names.Contains(attribute.Name)) {
                    continue;
                }
                names.Add(attribute.Name);
                values.Add(attribute.DefaultValue == null ? "" : attribute.DefaultValue);
                if (!first) {
                    postData += "&amp;";
                }
                String encodedAttributeName = PathHelper.XmlEncode(attribute.Name);
                postData += encodedAttributeName + "=[&quot;" + encodedAttributeName + "&quot;,&quot;" + encodedAttributeName + "&quot;]";
                first = false;
            }
            // Parameters fill rows 2 to n+1, so the result range starts three rows below the last
            // parameter. With 3 parameters, resultRow is 7 and, with 4 outputs, the named range is
            // R7C1:R7C4.
            int resultRow = names.GetCount() + 4;
            ExecutionLog sheet = new ExecutionLog();
            sheet.Append("\n<?xml version='1.0'?>");
            sheet.Append("\n<?mso-application progid='Excel.Sheet'?>");
            sheet.Append("\n<Workbook xmlns='urn:schemas-microsoft-com:office:spreadsheet'");
            sheet.Append("\n xmlns:o='urn:schemas-microsoft-com:office:office'");
            sheet.Append("\n xmlns:x='urn:schemas-microsoft-com:office:excel'");
            sheet.Append("\n xmlns:ss='urn:schemas-microsoft-com:office:spreadsheet'");
            sheet.Append("");
            sheet.Append("\n <DocumentProperties xmlns='urn:schemas-microsoft-com:office:office'>");
            sheet.Append("\n  <Author>MelmeTro Excel Generator</Author>");
            sheet.Append("\n  <LastAuthor>MelmeTro Excel Generator</LastAuthor>");
            sheet.Append("\n  <Created>" + PathHelper.GetTimestamp() + "</Created>");
            sheet.Append("\n  <Company>MelmeTro</Company>");
            sheet.Append("\n  <Version>12.00</Version>");
            sheet.Append("\n </DocumentProperties>");
            sheet.Append("\n <Styles>");
            sheet.Append("\n  <Style ss:ID='s82'>");
            sheet.Append("\n   <Borders>");
            sheet.Append("\n    <Border ss:Position='Bottom' ss:LineStyle='Continuous' ss:Weight='1' />");
            sheet.Append("\n   </Borders>");
            sheet.Append("\n   <Font ss:FontName='Calibri' x:Family='Swiss' ss:Size='11' ss:Color='#000000' ss:Bold='1'/>");
            sheet.Append("\n  </Style>");
            sheet.Append("\n  <Style ss:ID='s83'>");
            sheet.Append("\n   <Borders>");
            sheet.Append("\n    <Border ss:Position='Bottom' ss:LineStyle='Continuous' ss:Weight='1' />");
            sheet.Append("\n   </Borders>");
            sheet.Append("\n   <Font ss:FontName='Calibri' x:Family='Swiss' ss:Size='11' ss:Color='#000000' ss:Italic='1'/>");
            sheet.Append("\n  </Style>");
            sheet.Append("\n </Styles>");
            sheet.Append("\n");
            // The sheet is named after the operation, and the named range and parameter formulas
            // refer to it by that same name.
            sheet.Append("\n <Worksheet ss:Name='" + OperationName + "'>");
            sheet.Append("\n  <Names>");
            sheet.Append("\n   <NamedRange ss:Name='MelmeTro_Result_Range' ss:RefersTo='=" + OperationName + "!R" + resultRow + "C1:R" + resultRow + "C" + columnCount + "'/>");
            sheet.Append("\n  </Names>");
            sheet.Append("\n  <Table ss:ExpandedColumnCount='40' ss:ExpandedRowCount='80' x:FullColumns='1' x:FullRows='1' ss:DefaultRowHeight='15'>");
            // The heading row is emitted only before the first parameter, so a workbook without
            // parameters has an empty table. The 25 extra empty cells carry the bottom-border
            // style across the heading row.
            for (int index = 0; index < names.GetCount(); index++) {
                if (index == 0) {
                    sheet.Append("\n   <Row ss:AutoFitHeight='0'>");
                    sheet.Append("\n    <Cell ss:StyleID='s82'><Data ss:Type='String'>Input Parameters</Data></Cell>");
                    sheet.Append("\n    <Cell ss:StyleID='s83'><Data ss:Type='String'>(Please enable data connections to retrieve data from the service.)</Data></Cell>");
                    for (int cell = 0; cell < 25; cell++) {
                        sheet.Append("\n    <Cell ss:StyleID='s83'/>");
                    }
                    sheet.Append("\n   </Row>");
                }
                sheet.Append(this.BuildRow((String)names.GetItem(index), (String)values.GetItem(index)));
            }
            sheet.Append("\n  </Table>");
            // The query table refreshes when the file is opened and writes the first HTML table of
            // the response into the named result range.
            sheet.Append("\n  <QueryTable xmlns='urn:schemas-microsoft-com:office:excel'>");
            sheet.Append("\n   <RefreshOnFileOpen/>");
            sheet.Append("\n   <Name>MelmeTro_Result_Range</Name>");
            sheet.Append("\n   <AutoFormatFont/>");
            sheet.Append("\n   <AutoFormatPattern/>");
            sheet.Append("\n   <QuerySource>");
            sheet.Append("\n    <QueryType>Web</QueryType>");
            sheet.Append("\n    <EnableRedirections/>");
            sheet.Append("\n    <RefreshedInXl9/>");
            sheet.Append("\n    <URLString x:HRef='" + url + "'/>");
            sheet.Append("\n    <WebPostString>" + postData + "</WebPostString>");
            sheet.Append("\n    <HTMLTables>");
            sheet.Append("\n     <Number>1</Number>");
            sheet.Append("\n    </HTMLTables>");
            sheet.Append("\n    <VersionLastEdit>3</VersionLastEdit>");
            sheet.Append("\n    <VersionLastRefresh>3</VersionLastRefresh>");
            // One query parameter per row. Parameter index i is named after its input plus i+1 and
            // reads its value by formula from row i+2, column 2, the value cell BuildRow wrote.
            // For index 0 the formula is Sheet!R2C2.
            for (int index = 0; index < names.GetCount(); index++) {
                String name = (String)names.GetItem(index);
                sheet.Append("\n    <Parameter>");
                sheet.Append("\n     <Name>" + PathHelper.XmlEncode(name) + (index + 1) + "</Name>");
                sheet.Append("\n     <SQLType>Character</SQLType>");
                sheet.Append("\n     <ParameterType>Formula</ParameterType>");
                sheet.Append("\n     <Formula>" + OperationName + "!R" + (index + 2) + "C2</Formula>");
                sheet.Append("\n     <NonDefaultName/>");
                sheet.Append("\n     <RefreshOnChange/>");
                sheet.Append("\n    </Parameter>");
            }
            sheet.Append("\n   </QuerySource>");
            sheet.Append("\n  </QueryTable>");
            sheet.Append("\n </Worksheet>");
            sheet.Append("\n</Workbook>");
            String result = sheet.GetText();
            return (result);
        }
        /// <summary>
        /// Builds an HTML form page marked up with data-role attributes for the mobile form format.
        /// Title is used as the heading unless it is null, so an empty Title gives an empty heading
        /// here, while ProcessRequest's default branch falls back to the operation name in that
        /// case.
        /// </summary>
        private String BuildMobileForm() {
            ExecutionLog page = new ExecutionLog();
            String heading = Title;
            if (heading == null) {
                heading = OperationName;
            }
            page.Append(HtmlHelper.PageStart(heading));
            page.Append("<div data-role=\"page\">\n");
            page.Append("  <div data-role=\"header\">\n");
            page.Append("    <h1>").Append(heading).Append("</h1>\n");
            page.Append("  </div>\n");
            page.Append("  <p>").Append(Description).Append("</p>\n");
            ExecutionLog requiredFields = new ExecutionLog();
            ExecutionLog optionalFields = new ExecutionLog();
            // Only inputs whose names parse as plain scalar targets get a field. The id uses the
            // position in Inputs, so ids stay distinct even when some inputs are skipped.
            for (int index = 0; index < Inputs.GetCount(); index++) {
                OperationAttribute attribute = (OperationAttribute)Inputs.GetItem(index);
                FormatTarget target = PathHelper.ParseTarget(attribute.Name);
                if (target != null && !target.IsArray && !target.IsWildcard) {
                    String field = HtmlHelper.InputField(attribute.Name, "id" + index, attribute.Style, attribute.DefaultValue, attribute.Description, attribute.Values);
                    if (attribute.Required) {
                        requiredFields.Append(field);
                    } else {
                        optionalFields.Append(field);
                    }
                }
            }
            // The form posts back to the service with "?@" plus the mobile submit format, so the
            // submitted fields reach the operation under that format.
            page.Append("  <form action=\"").Append(PathHelper.GetServiceUrl() + "?@" + ServiceConstants.MobileSubmitFormat).Append("\" method=\"post\">\n");
            // Each section is written only when it has fields. Optional fields go into a
            // collapsible block that starts collapsed.
            if (requiredFields.GetLength() > 0) {
                page.Append("    <h3>Required Parameters</h3>\n");
                page.Append(requiredFields);
            }
            if (optionalFields.GetLength() > 0) {
                page.Append("    <div data-role=\"collapsible\" data-collapsed=\"true\">\n      <h3>Optional Parameters</h3>\n");
                page.Append(optionalFields);
                page.Append("</div>\n");
            }
            page.Append("    <div data-role=\"fieldcontain\">\n      <button type=\"submit\" data-theme=\"a\">Submit</button>\n    </div>\n  </form>\n");
            page.Append(HtmlHelper.PageEnd());
            String result = page.GetText();
            return (result);
        }
        /// <summary>
        /// Clears Inputs, Outputs and Attributes and parses the definition in strict mode with this
        /// object receiving the callbacks. Prefixes and Namespaces are not cleared, so a second
        /// call adds its ns entries after the earlier ones. Any exception during parsing is caught
        /// and dropped: entries appended before the failure remain, and the caller gets no signal.
        /// </summary>
        public void ParseDefinition(String definition) {
            Inputs = new ItemList();
            Outputs = new ItemList();
            Attributes = new ItemList();
            try {
                parser = new SourceParser(this, this);
                parser.SetStrict(true);
                parser.Parse(definition);
            } catch (System.Exception) {
            }
        }

        /// <summary>
        /// Chooses the output by exact, case-sensitive comparison of context.Settings.Format. A
        /// null format goes to the default branch. Each branch stores its text in Settings.Output
        /// through ResponseFormatter.FromText. Response headers are set only when the context has a
        /// headers object.
        /// </summary>
        public void ProcessRequest(RequestContext context) {
            if (context.Settings.Format != null && context.Settings.Format.Equals("infocon")) {
                String usage = this.BuildUsageText();
                context.Settings.Output = ResponseFormatter.FromText(usage);
            } else if (context.Settings.Format != null && context.Settings.Format.Equals("wsdl")) {
                String wsdl = new InfoWriter().WriteWsdl(this, context.GetInput());
                context.Settings.Output = ResponseFormatter.FromText(wsdl);
            } else if (context.Settings.Format != null && context.Settings.Format.Equals("googlegadgetinfo")) {
                String gadget = this.BuildGadgetXml();
                if (context.GetObject(ResponseKeys.Headers) != null) {
                    context.GetObject(ResponseKeys.Headers).Set("Content-Type", "application/xml");
                }
                context.Settings.Output = ResponseFormatter.FromText(gadget);
            } else if (context.Settings.Format != null && context.Settings.Format.Equals("iqy")) {
                // The workbook queries the HTML view, or the extended HTML view when the
                // ExtendedHtmlFlag setting is present. The download is offered as an attachment
                // named after the operation with an .xml extension.
                String format = "@html";
                if (PathHelper.IsSet(ServiceConstants.ExtendedHtmlFlag, context.Settings)) {
                    format = "@html-x";
                }
                String workbook = this.BuildExcelQuery(context.GetInput(), format);
                if (context.GetObject(ResponseKeys.Headers) != null) {
                    context.GetObject(ResponseKeys.Headers).Set("Content-Type", "application/vnd.ms-excel");
                    context.GetObject(ResponseKeys.Headers).Set("Content-Disposition", "attachment; filename=" + OperationName + ".xml");
                }
                context.Settings.Output = ResponseFormatter.FromText(workbook);
            } else if (context.Settings.Format != null && context.Settings.Format.Equals("infoxml")) {
                String infoXml = this.BuildInfoXml();
                context.Settings.Output = ResponseFormatter.FromText(infoXml);
            } else if (context.Settings.Format != null && context.Settings.Format.Equals(ServiceConstants.MobileFormFormat)) {
                String form = this.BuildMobileForm();
                context.Settings.Output = ResponseFormatter.FromText(form);
            } else {
                // Writes the definition as feed fields plus a series of info items. The title
                // falls back to OperationName when Title is null or empty. The description falls
                // back to a generated sentence, so an operation "orders" with no description gets
                // "Usage information for the operation orders.".
                String title = "";
                String description = "";
                if (Title == null || Title.Equals(""))
                {
                    title = OperationName;
                } else {
                    title = Title;
                }
                if (Description == null || Description.Equals(""))
                {
                    description = "Usage information for the operation " + OperationName + ".";
                } else {
                    description = Description;
                }
                // Help notes replace any description, including a defined one, and the joined text
                // ends with a trailing space.
                if (HasHelpNotes) {
                    description = "";
                    for (int index = 0; index < helpNotes.Length; index++) {
                        description += helpNotes[index] + " ";
                    }
                }
                // Feed-level fields are set once. The single item object is then cleared and
                // refilled for each info item before it is written.
                ItemBuilder feed = context.GetFeed();
                feed.Set("rss:title", title);
                feed.Set("rss:description", description);
                feed.Set("info:methods", this.Methods);
                feed.Set("info:keywords", Keywords);
                feed.Set("info:url", Url);
                feed.Set("info:treatas", TreatAs);
                feed.Set("info:properties", this.Properties);
                ItemBuilder item = context.GetItem();
                item.AddNamespace("info", XmlNamespaces.BaseUri + "info");
                // The summary item repeats the feed fields. It is written only at SummaryLevel,
                // and its info:name and info:title both hold the resolved title.
                if (InfoLevel == ServiceOperation.SummaryLevel) {
                    item.Set("info:type", "summary");
                    item.Set("info:name", title);
                    item.Set("info:title", title);
                    item.Set("info:description", description);
                    item.Set("info:methods", this.Methods);
                    item.Set("info:keywords", Keywords);
                    item.Set("info:url", Url);
                    item.Set("info:treatas", TreatAs);
                    item.Set("info:properties", this.Properties);
                    context.WriteItem(item);
                }
                // Data items are written at every level whenever attr entries exist. Their names
                // are collected because the same objects also sit in Inputs. Without this list,
                // the input loop below would write each attr entry a second time as an input item.
                ItemList dataNames = new ItemList();
                if (Attributes.GetCount() != 0) {
                    for (int index = 0; index < Attributes.GetCount(); index++) {
                        item.Clear("info:*");
                        OperationAttribute attribute = (OperationAttribute)Attributes.GetItem(index);
                        if (!PathHelper.MatchesWildcard(attribute.Name, AttributeWildcard)) {
                            continue;
                        }
                        item.Set("info:type", "data");
                        item.Set("info:name", attribute.Name);
                        dataNames.Add(attribute.Name);
                        item.Set("info:datatype", attribute.DataType);
                        item.Set("info:description", attribute.Description);
                        // Concatenating a bool with a string gives "True" or "False", capitalised,
                        // unlike info:required below, which is written in lower case.
                        item.Set("info:iskey", "" + attribute.IsKey);
                        item.Set("info:isreadonly", "" + attribute.IsReadOnly);
                        item.Set("info:properties", attribute.Properties);
                        item.Set("info:columnsize", attribute.ColumnSize);
                        item.Set("info:other", attribute.Other);
                        item.Set("info:alias", attribute.Alias);
                        item.Set("info:scale", attribute.Scale);
                        item.Set("info:reference", attribute.Reference);
                        if (attribute.Values != null && attribute.Values.GetCount() > 0) {
                            item.Add("info:value", attribute.Values);
                        }
                        if (attribute.DefaultValue != null) {
                            item.Set("info:default", attribute.DefaultValue);
                        } else {
                            item.Set("info:default", null);
                        }
                        // Copies each entry declared with the "other" prefix in the definition as
                        // an "other:"-prefixed field, keeping the key as OnElement stored it, in
                        // lower case.
                        KeyEnumerator keys = attribute.OtherAttributes.Keys();
                        while (keys.HasNext()) {
                            String key = (String)keys.Next();
                            String otherValue = (String)attribute.OtherAttributes.Get(key);
                            item.Set("other:" + key, otherValue);
                        }
                        context.WriteItem(item);
                    }
                }
                // Input items are written at SummaryLevel and at level 1. Inputs whose names were
                // already written as data items are skipped.
                if (InfoLevel == ServiceOperation.SummaryLevel || InfoLevel == ServiceOperation.DataLevel) {
                    for (int index = 0; index < Inputs.GetCount(); index++) {
                        item.Clear("info:*");
                        OperationAttribute attribute = (OperationAttribute)Inputs.GetItem(index);
                        if (!PathHelper.MatchesWildcard(attribute.Name, AttributeWildcard) || dataNames.Contains(attribute.Name)) {
                            continue;
                        }
                        item.Set("info:type", "input");
                        item.Set("info:name", attribute.Name);
                        item.Set("info:datatype", attribute.DataType);
                        item.Set("info:description", attribute.Description);
                        item.Set("info:required", attribute.Required ? "true" : "false");
                        item.Set("info:group", attribute.Group == null ? "" : attribute.Group);
                        item.Set("info:source", attribute.Source);
                        item.Set("info:style", attribute.Style);
                        item.Set("info:other", attribute.Other);
                        item.Set("info:alias", attribute.Alias);
                        if (attribute.Values != null && attribute.Values.GetCount() > 0) {
                            item.Add("info:value", attribute.Values);
                        }
                        if (attribute.DefaultValue != null) {
                            item.Set("info:default", attribute.DefaultValue);
                        } else {
                            item.Set("info:default", null);
                        }
                        KeyEnumerator keys = attribute.OtherAttributes.Keys();
                        while (keys.HasNext()) {
                            String key = (String)keys.Next();
                            String otherValue = (String)attribute.OtherAttributes.Get(key);
                            item.Set("other:" + key, otherValue);
                        }
                        context.WriteItem(item);
                    }
                }
                // Namespace and output items belong only to operations without attr entries.
                // Namespaces are written at levels 0 and 3, outputs at levels 0 and 2.
                if (Attributes.GetCount() == 0) {
                    if (InfoLevel == ServiceOperation.SummaryLevel || InfoLevel == ServiceOperation.NamespaceLevel) {
                        for (int index = 0; index < Prefixes.GetCount(); index++) {
                            item.Clear("info:*");
                            String namespacePrefix = (String)Prefixes.GetItem(index);
                            String namespaceUri = (String)Namespaces.GetItem(index);
                            item.Set("info:prefix", namespacePrefix);
                            item.Set("info:namespace", namespaceUri);
                            item.Set("info:type", "namespace");
                            context.WriteItem(item);
                        }
                    }
                    if (InfoLevel == ServiceOperation.SummaryLevel || InfoLevel == ServiceOperation.OutputLevel) {
                        for (int index = 0; index < Outputs.GetCount(); index++) {
                            int colon = 0;
                            item.Clear("info:*");
                            OperationAttribute attribute = (OperationAttribute)Outputs.GetItem(index);
                            if (!PathHelper.MatchesWildcard(attribute.Name, AttributeWildcard)) {
                                continue;
                            }
                            // Builds a qualified output name. A name with a colon is split at its
                            // first colon. A plain name takes the first declared prefix, if any.
                            // So "geo:lat" gives prefix "geo"; "lat" with Prefixes ["x"] gives
                            // "x:lat"; "lat" with no prefixes stays "lat" and gets no info:ns.
                            String prefix = "";
                            String localName = attribute.Name;
                            if ((colon = localName.IndexOf(':')) != -1) {
                                prefix = StringHelper.Substring(localName, 0, colon);
                                localName = StringHelper.Substring(localName, colon + 1);
                            } else if (Prefixes.GetCount() > 0) {
                                prefix = (String)Prefixes.GetItem(0);
                            }
                            item.Set("info:type", "output");
                            item.Set("info:name", (prefix.Length == 0 ? "" : prefix + ":") + localName);
                            item.Set("info:datatype", attribute.DataType);
                            item.Set("info:description", attribute.Description);
                            item.Set("info:columnsize", attribute.ColumnSize);
                            item.Set("info:other", attribute.Other);
                            item.Set("info:alias", attribute.Alias);
                            // Looks the prefix up in Prefixes and writes the matching entry of
                            // Namespaces. When the loop runs off the end, position equals the
                            // count and XmlNamespaces.DefaultUri is used. An undeclared prefix
                            // "geo" therefore gets the default URI.
                            if (!PathHelper.IsEmpty(prefix)) {
                                int position = 0;
                                for (position = 0; position < Prefixes.GetCount(); position++) {
                                    if (prefix.Equals((String)Prefixes.GetItem(position))) {
                                        item.Set("info:ns", (String)Namespaces.GetItem(position));
                                        break;
                                    }
                                }
                                if (position == Prefixes.GetCount()) {
                                    item.Set("info:ns", XmlNamespaces.DefaultUri);
                                }
                            }
                            KeyEnumerator keys = attribute.OtherAttributes.Keys();
                            while (keys.HasNext()) {
                                String key = (String)keys.Next();
                                String otherValue = (String)attribute.OtherAttributes.Get(key);
                                item.Set("other:" + key, otherValue);
                            }
                            context.WriteItem(item);
                        }
                    }
                }
            }
        }
        private String BuildGadgetXml() {
            String height = "600";
            String width = "800";
            String author = "MelmeTro Gadget Generator";
            String authorEmail = "info@feeds.example";
            String scrolling = "true";
            String icon = "http://feeds.example/favicon.ico";
            String titleUrl = "http://www.feeds.example";
            String xml = "";
            String contentUrl = PathHelper.GetServiceUrl();
            contentUrl += "?@igoogle";
            xml += "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";
            xml += "\n\t<Module>";
            xml += "\n\t\t<ModulePrefs title=\"" + Title + "\"";
            xml += "\n\t\t\t title_url=\"" + titleUrl + "\"";
            xml += "\n\t\t\t height=\"" + height + "\"";
            xml += "\n\t\t\t width=\"" + width + "\"";
            xml += "\n\t\t\t author=\"" + author + "\"";
            xml += "\n\t\t\t author_email=\"" + authorEmail + "\"";
            xml += "\n\t\t\t scrolling=\"" + scrolling + "\">";
            xml += "\n\t\t\t<Icon>" + icon + "</Icon>";
            xml += "\n\t\t</ModulePrefs>";
            for (int index = 0; index < Inputs.GetCount(); index++) {
                OperationAttribute attribute = (OperationAttribute)Inputs.GetItem(index);
                String dataType = "string";
                String required = "false";
                String enumValues = "";
                if (attribute.Required) {
                    required = "true";
                }
                if (attribute.Values != null && attribute.Values.GetCount() > 0) {
                    for (int position = 0; position < attribute.Values.GetCount(); position++) {
                        enumValues += "\n\t\t\t<EnumValue value=\"" + attribute.Values.GetItem(position) + "\"/>";
                    }
                    dataType = "enum";
                }
                xml += "\n\t\t<UserPref name=\"" + attribute.Name + "\" display_name=\"" + attribute.Description + "\"";
                xml += " datatype=\"" + dataType + "\"";
                xml += " default_value=\"" + attribute.DefaultValue + "\"";
                // The required attribute's closing quote is added by whichever branch follows:
                // "\">" before the enum children, or "\"/>" for a self-closed element.
                xml += " required=\"" + required;
                if (enumValues.Length > 0) {
                    xml += "\">" + enumValues + "\n\t\t</UserPref>";
                } else {
                    xml += "\"/>";
                }
            }
            xml += "\n\t\t<Content preferred_width=\"" + width + "\" preferred_height=\"" + height + "\" type=\"url\" href=\"" + contentUrl + "\"/>";
            xml += "\n\t</Module>";
            String result = xml;
            return (result);
        }
        /// <summary>
        /// Only element-start events carry definition data. This and the other callbacks below that
        /// have empty bodies ignore their input.
        /// </summary>
        public void OnBinary(byte[] data) {
        }
        public void OnText(String text) {
        }
        /// <summary>
        /// Reads the attributes of the element the parser is on, lower-casing each name. Most names
        /// match by prefix, so "desc" and "description" both set the description. In each else-if
        /// chain the first match wins. Only info, input, attr, ns and output elements are handled;
        /// others are ignored.
        /// </summary>
        public void OnElement(String namespaceUri, String elementName, String qualifiedName, bool isEmpty) {
            ElementNode node = parser.CurrentNode;
            if (elementName.Equals("info")) {
                for (int index = 0; index < node.Attributes.GetCount(); index++) {
                    ParsedAttribute attribute = (ParsedAttribute)node.Attributes.GetItem(index);
                    String name = attribute.GetName().ToLower();
                    String value = attribute.GetValue();
                    if (name.StartsWith("desc"))
                    {
                        Description = value;
                    } else if (name.StartsWith("url"))
                    {
                        Url = value;
                    } else if (name.StartsWith("title"))
                    {
                        Title = value;
                    } else if (name.StartsWith("style"))
                    {
                        Style = value;
                    } else if (name.Equals("link"))
                    {
                        Link = value;
                    } else if (StringHelper.EqualsIgnoreCase(name, "strict"))
                     {
                        String strictValue = value;
                        Strict = ((strictValue.ToLower().Equals("true")) ? true : false);
                    } else if (StringHelper.EqualsIgnoreCase(name, "treatas"))
                     {
                        TreatAs = value;
                    } else if (StringHelper.EqualsIgnoreCase(name, "keywords"))
                     {
                        Keywords = value;
                    } else if (name.StartsWith("prop"))
                    {
                        this.Properties = value;
                    }
                }
            } else if (elementName.Equals("input")) {
                // Builds one input entry and appends it to Inputs after all of its attributes are
                // read. The "other" prefix is tested first, so other:desc lands in OtherAttributes
                // rather than in Description. A type sets DataType only when it carries the xs
                // prefix, so a plain type attribute is ignored.
                OperationAttribute definition = new OperationAttribute();
                for (int index = 0; index < node.Attributes.GetCount(); index++) {
                    ParsedAttribute attribute = (ParsedAttribute)node.Attributes.GetItem(index);
                    String name = attribute.GetName().ToLower();
                    String value = attribute.GetValue();
                    String prefix = attribute.GetPrefix().ToLower();
                    if (prefix.Equals("other"))
                    {
                        definition.OtherAttributes.Put(name, value);
                    } else if (name.StartsWith("desc"))
                    {
                        definition.Description = value;
                    } else if (name.StartsWith("nam"))
                    {
                        definition.Name = value;
                    } else if (name.StartsWith("req"))
                    {
                        String requiredValue = value;
                        definition.Required = ((requiredValue.ToLower().Equals("true")) ? true : false);
                    } else if (name.StartsWith("def"))
                    {
                        definition.DefaultValue = value;
                    } else if (name.StartsWith("type") && prefix.Equals("xs"))
                    {
                        definition.DataType = value;
                    } else if (name.StartsWith("value"))
                    {
                        // Splits the allowed values on commas and trims each one in place, so "a,
                        // b ,c" becomes ["a","b","c"]. Values are later compared with
                        // case-sensitive Equals.
                        String valueList = value;
                        definition.Values = PathHelper.Split(valueList, ",");
                        for (int position = 0; position < definition.Values.GetCount(); position++) {
                            String entry = (String)definition.Values.GetItem(position);
                            definition.Values.SetItem(entry.Trim(), position);
                        }
                    } else if (name.StartsWith("style"))
                    {
                        definition.Style = value;
                    } else if (name.Equals("source") || name.Equals("src"))
                     {
                        // Source is kept only as the parsed target's name when it names a scalar
                        // target. Array, wildcard or unparseable sources become null, which
                        // ApplyInputs treats as having no source.
                        definition.Source = value;
                        FormatTarget target = PathHelper.ParseTarget(definition.Source);
                        if (target != null && !target.IsArray && !target.IsWildcard) {
                            definition.Source = target.Name;
                        } else {
                            definition.Source = null;
                        }
                    } else if (name.Equals("group"))
                     {
                        definition.Group = value;
                    } else if (name.StartsWith("key"))
                    {
                        String keyValue = value;
                        definition.IsKey = ((keyValue.ToLower().Equals("true")) ? true : false);
                    } else if (name.StartsWith("prop"))
                    {
                        definition.Properties = value;
                    } else if (name.StartsWith("other"))
                    {
                        definition.Other = value;
                    } else if (name.StartsWith("alias"))
                    {
                        definition.Alias = value;
                    }
                }
                Inputs.Append(definition);
            } else if (elementName.Equals("attr")) {
                // An attr entry takes a wider set of fields, including read-only flag, column
                // size, scale and reference. Three spellings set the scale.
                OperationAttribute definition = new OperationAttribute();
                for (int index = 0; index < node.Attributes.GetCount(); index++) {
                    ParsedAttribute attribute = (ParsedAttribute)node.Attributes.GetItem(index);
                    String name = attribute.GetName().ToLower();
                    String prefix = attribute.GetPrefix().ToLower();
                    String value = attribute.GetValue();
                    if (prefix.Equals("other"))
                    {
                        definition.OtherAttributes.Put(name, value);
                    } else if (name.StartsWith("desc"))
                    {
                        definition.Description = value;
                    } else if (name.StartsWith("nam"))
                    {
                        definition.Name = value;
                    } else if (name.StartsWith("style"))
                    {
                        definition.Style = value;
                    } else if (name.StartsWith("type") && prefix.Equals("xs"))
                     {
                        definition.DataType = value;
                    } else if (name.StartsWith("value"))
                    {
                        String valueList = value;
                        definition.Values = PathHelper.Split(valueList, ",");
                        for (int position = 0; position < definition.Values.GetCount(); position++) {
                            String entry = (String)definition.Values.GetItem(position);
                            definition.Values.SetItem(entry.Trim(), position);
                        }
                    } else if (name.StartsWith("key"))
                    {
                        String keyValue = value;
                        definition.IsKey = ((keyValue.ToLower().Equals("true")) ? true : false);
                    } else if (name.StartsWith("readonly"))
                    {
                        String readOnlyValue = value;
                        definition.IsReadOnly = ((readOnlyValue.ToLower().Equals("true")) ? true : false);
                    } else if (name.StartsWith("prop"))
                    {
                        definition.Properties = value;
                    } else if (StringHelper.EqualsIgnoreCase(name, "columnsize"))
                     {
                        definition.ColumnSize = value;
                    } else if (StringHelper.EqualsIgnoreCase(name, "decimaldigits") || StringHelper.EqualsIgnoreCase(name, "numericscale") || StringHelper.EqualsIgnoreCase(name, "scale"))
                     {
                        definition.Scale = value;
                    } else if (name.StartsWith("other"))
                    {
                        definition.Other = value;
                    } else if (name.StartsWith("alias"))
                    {
                        definition.Alias = value;
                    } else if (name.StartsWith("reference"))
                    {
                        definition.Reference = value;
                    }
                }
                // The same object goes into all three lists. That keeps Attributes a subset of
                // both Inputs and Outputs, which ProcessRequest, BuildRequestInfo and ApplyInputs
                // rely on.
                Attributes.Append(definition);
                Inputs.Append(definition);
                Outputs.Append(definition);
            } else if (elementName.Equals("ns")) {
                // Reads a prefix and a namespace name and lets NamespaceEntry.Resolve settle them.
                // The pair is stored only when a prefix remains afterwards, which keeps Prefixes
                // and Namespaces the same length.
                NamespaceEntry entry = new NamespaceEntry();
                for (int index = 0; index < node.Attributes.GetCount(); index++) {
                    ParsedAttribute attribute = (ParsedAttribute)node.Attributes.GetItem(index);
                    String name = attribute.GetName().ToLower();
                    String value = attribute.GetValue();
                    if (name.StartsWith("pref"))
                    {
                        entry.Prefix = value;
                    } else if (name.StartsWith("name"))
                    {
                        entry.Uri = value;
                    }
                }
                entry.Resolve(entry.Prefix, entry.Uri);
                if (entry.Prefix != null) {
                    Prefixes.Append(entry.Prefix);
                    Namespaces.Append(entry.Uri);
                }
            } else if (elementName.Equals("output")) {
                // Output names match only the exact attribute "name", unlike input and attr
                // elements, which accept any name beginning with "nam".
                OperationAttribute definition = new OperationAttribute();
                for (int index = 0; index < node.Attributes.GetCount(); index++) {
                    ParsedAttribute attribute = (ParsedAttribute)node.Attributes.GetItem(index);
                    String name = attribute.GetName().ToLower();
                    String prefix = attribute.GetPrefix().ToLower();
                    String value = attribute.GetValue();
                    if (prefix.Equals("other"))
                    {
                        definition.OtherAttributes.Put(name, value);
                    } else if (name.StartsWith("desc"))
                    {
                        definition.Description = value;
                    } else if (name.Equals("name"))
                     {
                        definition.Name = value;
                    } else if (name.StartsWith("type") && prefix.Equals("xs"))
                     {
                        definition.DataType = value;
                    } else if (name.Equals("group"))
                     {
                        definition.Group = value;
                    } else if (StringHelper.EqualsIgnoreCase(name, "columnsize"))
                     {
                        definition.ColumnSize = value;
                    } else if (name.StartsWith("other"))
                    {
                        definition.Other = value;
                    } else if (name.StartsWith("alias"))
                    {
                        definition.Alias = value;
                    }
                }
                Outputs.Append(definition);
            }
        }
        public void OnComment(String text) {
        }
        public void OnLine(int line, String text) {
        }
        public void OnList(String name, String[] values) {
        }
        public void OnName(String name) {
        }
        public void OnValue(String value) {
        }
        public void OnRawText(String text) {
        }
        public void OnPair(String name, String value) {
        }
        public void OnEndElement(String namespaceUri, String elementName, String qualifiedName, bool isEmpty) {
        }
        public void OnProperty(String name, String value) {
        }
        /// <summary>
        /// Formats one entry for the usage text: a padded name with its description, then an
        /// allowed-values line and a default line when present. Values ["a","b"] with default "a"
        /// add the lines "Allowed Values : a, b" and "Default : a", each indented by an empty
        /// padded label.
        /// </summary>
        private String DescribeAttribute(OperationAttribute attribute) {
            String text = "";
            text += " " + this.PadLabel(attribute.Name) + attribute.Description + "\n";
            if (attribute.Values != null && attribute.Values.GetCount() > 0) {
                text += " " + this.PadLabel("") + " Allowed Values : ";
                for (int index = 0; index < attribute.Values.GetCount(); index++) {
                    if (index != 0) {
                        text += ", ";
                    }
                    text += (String)attribute.Values.GetItem(index);
                }
                text += "\n";
            }
            if (attribute.DefaultValue != null) {
                text += " " + this.PadLabel("") + " Default : " + attribute.DefaultValue + "\n";
            }
            String result = text;
            return (result);
        }
        /// <summary>
        /// Left-aligns the label in a 20-character field and appends " : ", so "Name" becomes
        /// "Name" plus 16 spaces, then " : ". Format alignment pads but never truncates, so a
        /// longer label pushes its value to the right.
        /// </summary>
        private String PadLabel(String label) {
            String format = "{0,-20}";
            String result = String.Format(format, label) + " : ";
            return (result);
        }
        public String GetCurrentPrefix() {
            String result = CurrentPrefix;
            return (result);
        }
        public String GetDescription() {
            String result = Description;
            return (result);
        }
        /// <summary>
        /// The getters return the live lists, so callers share them with this object, and changes
        /// on either side show on the other.
        /// </summary>
        public ItemList GetInputs() {
            ItemList result = Inputs;
            return (result);
        }
        public ItemList GetNamespaces() {
            ItemList result = Namespaces;
            return (result);
        }
        public ItemList GetOutputs() {
            ItemList result = Outputs;
            return (result);
        }
        public ItemList GetPrefixes() {
            ItemList result = Prefixes;
            return (result);
        }
        public int GetOperationIndex() {
            int result = prefixCount;
            return (result);
        }
        /// <summary>
        /// Gathers and checks the values for a call against the attr entries, then runs ApplyInputs
        /// for the inputs. Scalar values are looked up in this order: post data by name, then by
        /// key, then path info for key attributes, then input by name, then by key. It also fills
        /// the feed's operation name, title, description and link. It returns a new item holding
        /// the checked values.
        /// </summary>
        public ItemBuilder BuildRequestInfo(ItemBuilder input, RequestContext context) {
            ItemBuilder feed = context.GetFeed();
            ItemBuilder postData = context.GetNamedItem("_postdata");
            postData.SetCaseInsensitive(true);
            ItemBuilder pathInfo = new ItemBuilder("pathinfo_item");
            // When ParsePath returns true, the request is marked with ModifiedFlag.
            if (PathHelper.ParsePath(feed.GetValue("odata:path", false), pathInfo)) {
                PathHelper.SetFlag(ServiceConstants.ModifiedFlag, context.Settings);
            }
            bool isJson = false;
            // Post data is looked for under odata, then atom, then json. Only the json source sets
            // isJson, which tells ParsePostData how to read the text. Any post data found also
            // sets ModifiedFlag.
            String rawPost = feed.GetValue("odata:postdata", false);
            if (rawPost == null) {
                rawPost = feed.GetValue("atom:postdata", false);
            }
            if (rawPost == null) {
                rawPost = feed.GetValue("json:postdata", false);
                isJson = (rawPost != null);
            }
            if (rawPost != null) {
                PathHelper.ParsePostData(context, postData, rawPost, isJson);
                PathHelper.SetFlag(ServiceConstants.ModifiedFlag, context.Settings);
            }
            ItemBuilder result = new ItemBuilder("info_item");
            ItemList keyNames = new ItemList();
            for (int index = 0; index < Attributes.GetCount(); index++) {
                OperationAttribute attribute = (OperationAttribute)Attributes.GetItem(index);
                // Every attr name has to parse as a target; an unparseable name aborts the whole
                // call. Key attributes are remembered for the single-key fallback after the loop.
                FormatTarget target = PathHelper.ParseTarget(attribute.Name);
                if (target == null) {
                    throw new RSBException("mirorel:info_check", "Info could not be processed. An invalid attribute name '" + attribute.Name + "' was used.");
                }
                if (attribute.IsKey) {
                    keyNames.Add(target.Name);
                }
                if (!target.IsArray && !target.IsWildcard) {
                    String value = postData.GetValue(target.Name, false);
                    if (value == null) {
                        value = postData.GetValue(target.Key, false);
                    }
                    if (value == null && attribute.IsKey) {
                        value = pathInfo.Get(target.Name);
                    }
                    // More than one input value for a scalar attribute is rejected. The count is
                    // checked even when a value was already found in post data or path info.
                    int count = input.CountValues(target.Name, true);
                    if (count > 1) {
                        throw new RSBException("mirorel:info_check","The data table " + OperationName + " expects a single value for the attribute '" + attribute.Name + "'. More than one value was provided.");
                    }
                    if (value == null) {
                        value = input.Get(target.Name);
                    }
                    if (value == null) {
                        value = input.Get(target.Key);
                    }
                    if (value != null) {
                        // Walks the allowed values, building the list text until one matches. With
                        // no match, position ends equal to the count and the error lists every
                        // value. For Values ["asc","desc"] and value "up", the message ends "asc,
                        // desc".
                        if (attribute.Values != null && attribute.Values.GetCount() > 0) {
                            int position = 0;
                            String eligible = "";
                            for (position = 0; position < attribute.Values.GetCount(); position++) {
                                if (position != 0) {
                                    eligible += ", ";
                                }
                                eligible += (String)attribute.Values.GetItem(position);
                                if (value.Equals((String)attribute.Values.GetItem(position))) {
                                    break;
                                }
                            }
                            if (position == attribute.Values.GetCount()) {
                                throw new RSBException("mirorel:info_check", "The data table " + OperationName + " expects one of the following as a value for the attribute '" + attribute.Name + "'. The eligible values are: " + eligible);
                            }
                        }
                    }
                    // The value is added even when none was found, so the item holds the attribute
                    // name with a null value.
                    result.Add(target.Name, value);
                } else if (target.IsArray) {
                    // Array attributes read every input value under the target key. A required one
                    // with no values fails, and each value present must be one of the allowed
                    // values. The list, possibly null, is added under the key.
                    ItemList values = input.GetValues(target.Key, true);
                    if (attribute.Required && (values == null || values.GetCount() == 0)) {
                        throw new RSBException("mirorel:info_check", "The attribute '" + attribute.Name + "' is required by '" + OperationName + "'.");
                    }
                    if (values != null) {
                        for (int valueIndex = 0; valueIndex < values.GetCount(); valueIndex++) {
                            String value = (String)values.GetElement(valueIndex);
                            if (attribute.Values != null && attribute.Values.GetCount() > 0) {
                                int position = 0;
                                String eligible = "";
                                for (position = 0; position < attribute.Values.GetCount(); position++) {
                                    if (position != 0) {
                                        eligible += ", ";
                                    }
                                    eligible += (String)attribute.Values.GetItem(position);
                                    if (value.Equals((String)attribute.Values.GetItem(position))) {
                                        break;
                                    }
                                }
                                if (position == attribute.Values.GetCount()) {
                                    throw new RSBException("mirorel:info_check", "The operation " + OperationName + " expects one of the following as a value for the attribute '" + attribute.Name + "'. The eligible values are: " + eligible);
                                }
                            }
                        }
                    }
                    result.Add(target.Key, values);
                } else {
                    throw new RSBException("mirorel:info_check", "Info could not be processed. An invalid attribute name '" + attribute.Name + "' was used.");
                }
            }
            // When exactly one key attribute is declared and it still has no value, it takes the
            // path info's "_defaultVALUE" entry. With two or more keys this fallback is skipped.
            if (keyNames.GetCount() == 1 && result.Get((String)keyNames.GetItem(0)) == null) {
                result.Add((String)keyNames.GetItem(0), pathInfo.GetValue("_defaultVALUE", false));
            }
            // No source data is passed, so inputs with a Source fall straight through to their
            // defaults. Entries from attr elements also sit in Inputs, so they go through
            // ApplyInputs too.
            ApplyInputs(result, input, null);
            feed.Add("_opname", OperationName);
            if (Title.Length > 0) {
                feed.Set("rss:title", Title);
            } else {
                feed.Set("rss:title", OperationName);
            }
            feed.Set("rss:description", Description);
            // A link already on the feed is kept. Otherwise the defined Link is used, or else the
            // service's HTML view URL.
            if (feed.Count("rss:link") == 0) {
                if (Link.Length > 0) {
                    feed.Set("rss:link", Link);
                } else {
                    String htmlLink = PathHelper.GetServiceUrl() + "?@html";
                    if (htmlLink.Length > 0) {
                        feed.Set("rss:link", htmlLink);
                    }
                }
            }
            ItemBuilder info = result;
            return (info);
        }
        /// <summary>
        /// Checks every input and adds its values to the result. For a scalar input, no value tries
        /// the source lookup and then the default. One value is checked against the allowed values.
        /// More than one fails. For an array input, all values are checked. A wildcard name gathers
        /// every matching input name. The required check runs last, after the fallbacks.
        /// </summary>
        private void ApplyInputs(ItemBuilder result, ItemBuilder input, String sourceData) {
            for (int index = 0; index < Inputs.GetCount(); index++) {
                OperationAttribute attribute = (OperationAttribute)Inputs.GetItem(index);
                FormatTarget target = PathHelper.ParseTarget(attribute.Name);
                if (target == null) {
                    throw new RSBException("mirorel:info_check", "Info could not be processed. An invalid attribute name '" + attribute.Name + "' was used.");
                }
                if (!target.IsArray && !target.IsWildcard) {
                    int count = input.CountValues(target.Key, true);
                    Boolean found = false;
                    if (count <= 0) {
                        found = false;
                    } else if (count == 1) {
                        found = true;
                        String value = input.Get(target.Key);
                        if (attribute.Values != null && attribute.Values.GetCount() > 0) {
                            int position = 0;
                            String eligible = "";
                            for (position = 0; position < attribute.Values.GetCount(); position++) {
                                if (position != 0) {
                                    eligible += ", ";
                                }
                                eligible += (String)attribute.Values.GetItem(position);
                                if (value.Equals((String)attribute.Values.GetItem(position))) {
                                    break;
                                }
                            }
                            if (position == attribute.Values.GetCount()) {
                                throw new RSBException("mirorel:info_check", "The operation " + OperationName + " expects one of the following as a value for the attribute '" + attribute.Name + "'. The eligible values are: " + eligible);
                            }
                        }
                        result.Add(target.Key, input.Get(target.Key));
                    } else if (count > 1) {
                        throw new RSBException("mirorel:info_check", "The operation " + OperationName + " expects a single value for the attribute '" + attribute.Name + "'. More than one value was provided.");
                    }
                    // The source lookup runs only when source data was passed, which
                    // BuildResultInfo does from Settings.SourceData. A found value counts as
                    // supplied.
                    if (!found && !PathHelper.IsEmpty(attribute.Source)) {
                        String sourceValue = null;
                        if (sourceValue == null && sourceData != null) {
                            ValueLookup lookup = new ValueLookup(sourceData);
                            sourceValue = lookup.Lookup(attribute.Source);
                        }
                        if (sourceValue != null) {
                            result.Add(target.Key, sourceValue);
                            found = true;
                        }
                    }
                    // The default is used only when neither the caller nor the source gave a
                    // value. So a required input "limit" with default "10" never fails: it is
                    // added as "10".
                    if (!found && attribute.DefaultValue != null) {
                        result.Add(target.Key, attribute.DefaultValue);
                        found = true;
                    }
                    if (attribute.Required && !found) {
                        throw new RSBException("mirorel:info_check", "The attribute '" + attribute.Name + "' is required by '" + OperationName + "'.");
                    }
                } else if (target.IsArray) {
                    ItemList values = input.GetValues(target.Key, true);
                    if (attribute.Required && (values == null || values.GetCount() == 0)) {
                        throw new RSBException("mirorel:info_check", "The attribute '" + attribute.Name + "' is required by '" + OperationName + "'.");
                    }
                    if (values != null) {
                        for (int valueIndex = 0; valueIndex < values.GetCount(); valueIndex++) {
                            String value = (String)values.GetElement(valueIndex);
                            if (attribute.Values != null && attribute.Values.GetCount() > 0) {
                                int position = 0;
                                String eligible = "";
                                for (position = 0; position < attribute.Values.GetCount(); position++) {
                                    if (position != 0) {
                                        eligible += ", ";
                                    }
                                    eligible += (String)attribute.Values.GetItem(position);
                                    if (value.Equals((String)attribute.Values.GetItem(position))) {
                                        break;
                                    }
                                }
                                if (position == attribute.Values.GetCount()) {
                                    throw new RSBException("mirorel:info_check", "The operation " + OperationName + " expects one of the following as a value for the attribute '" + attribute.Name + "'. The eligible values are: " + eligible);
                                }
                            }
                        }
                    }
                    result.Add(target.Key, values);
                } else {
                    // A wildcard input collects every input name matching the pattern. When
                    // required, at least one match has to exist. Each match's values are checked
                    // and added under the matched name. In this branch the allowed-values list in
                    // the error is separated by newlines rather than commas.
                    ItemList matches = input.FindNames(attribute.Name, true);
                    if (attribute.Required && matches.GetCount() == 0) {
                        throw new RSBException("mirorel:info_check", "Atleast one attribute matching '" + attribute.Name + "' is required to call the operation '" + OperationName + "'.");
                    }
                    for (int matchIndex = 0; matchIndex < matches.GetCount(); matchIndex++) {
                        String match = (String)matches.GetItem(matchIndex);
                        ItemList values = input.GetValues(match, true);
                        if (values != null) {
                            for (int valueIndex = 0; valueIndex < values.GetCount(); valueIndex++) {
                                String value = (String)values.GetElement(valueIndex);
                                if (attribute.Values != null && attribute.Values.GetCount() > 0) {
                                    int position = 0;
                                    String eligible = "";
                                    for (position = 0; position < attribute.Values.GetCount(); position++) {
                                        eligible += (String)attribute.Values.GetItem(position) + "\n";
                                        if (value.Equals((String)attribute.Values.GetItem(position))) {
                                            break;
                                        }
                                    }
                                    if (position == attribute.Values.GetCount()) {
                                        throw new RSBException("mirorel:info_check", "The operation " + OperationName + " expects one of the following as a value for the attribute '" + attribute.Name + "'. The eligible values are: " + eligible);
                                    }
                                }
                            }
                        }
                        result.Add(match, values);
                    }
                }
            }
        }
        /// <summary>
        /// Checks inputs with source data available, fills the feed's title, description, link and
        /// treatas, and registers each declared prefix and namespace pair on the shared item. Each
        /// SetDefaultPrefix call replaces the previous one. With Prefixes ["a","b"], the default
        /// prefix and CurrentPrefix end as "b", and prefixCount ends as 2.
        /// </summary>
        public ItemBuilder BuildResultInfo(ItemBuilder input, RequestContext context) {
            ItemBuilder item = context.GetItem();
            ItemBuilder feed = context.GetFeed();
            String sourceData = context.Settings.SourceData;
            ItemBuilder result = new ItemBuilder("info_item");
            ApplyInputs(result, input, sourceData);
            feed.Add("_opname", OperationName);
            if (Title.Length > 0) {
                feed.Set("rss:title", Title);
            } else {
                feed.Set("rss:title", OperationName);
            }
            feed.Set("rss:description", Description);
            if (feed.Count("rss:link") == 0) {
                if (Link.Length > 0) {
                    feed.Set("rss:link", Link);
                } else {
                    String htmlLink = PathHelper.GetServiceUrl() + "?@html";
                    if (htmlLink.Length > 0) {
                        feed.Set("rss:link", htmlLink);
                    }
                }
            }
            if (feed.Count("rss:treatas") == 0 && TreatAs != null) {
                feed.Set("rss:treatas", TreatAs);
            }
            prefixCount = 0;
            for (int index = 0; index >= 0 && index < Prefixes.GetCount(); index++) {
                String prefix = (String)Prefixes.GetItem(index);
                String uri = (String)Namespaces.GetItem(index);
                item.AddNamespace(prefix, uri);
                item.SetDefaultPrefix(prefix);
                CurrentPrefix = prefix;
                prefixCount++;
            }
            ItemBuilder info = result;
            return (info);
        }
        /// <summary>
        /// Publishes the definition on an info item as parallel lists, one list per property, where
        /// index i in every list describes the same entry. Without attr entries it writes prefixes,
        /// inputs and outputs; with them it writes only the attr properties.
        /// </summary>
        public void AddInfoAttributes(ItemBuilder info) {
            info.Add("info:operation", OperationName);
            info.Add("info:operation@title", Title);
            info.Add("info:operation@description", Description);
            info.Add("info:operation@methods", this.Methods);
            if (Attributes.GetCount() == 0) {
                ItemList prefixes = new ItemList();
                ItemList namespaces = new ItemList();
                for (int index = 0; index < Prefixes.GetCount(); index++) {
                    String prefix = (String)Prefixes.GetItem(index);
                    String uri = (String)Namespaces.GetItem(index);
                    prefixes.Add(prefix);
                    namespaces.Add(uri);
                }
                info.Add("info:prefix", prefixes);
                info.Add("info:prefix@ns", namespaces);
                ItemList names = new ItemList();
                ItemList descriptions = new ItemList();
                ItemList defaults = new ItemList();
                ItemList sources = new ItemList();
                ItemList styles = new ItemList();
                ItemList groups = new ItemList();
                ItemList types = new ItemList();
                ItemList others = new ItemList();
                ItemList aliases = new ItemList();
                ItemList keyFlags = new ItemList();
                ItemList requiredFlags = new ItemList();
                ItemList nullDefaults = new ItemList();
                for (int index = 0; index < Inputs.GetCount(); index++) {
                    OperationAttribute input = (OperationAttribute)Inputs.GetItem(index);
                    names.Add(input.Name);
                    descriptions.Add(input.Description);
                    // A missing default is written as "" together with nulldefault "true", so a
                    // consumer can still tell it apart from a default that is really empty.
                    if (input.DefaultValue == null) {
                        defaults.Add("");
                        nullDefaults.Add("true");
                    } else {
                        defaults.Add(input.DefaultValue);
                        nullDefaults.Add("false");
                    }
                    sources.Add(input.Source);
                    styles.Add(input.Style);
                    groups.Add(input.Group);
                    types.Add(input.DataType);
                    others.Add(input.Other);
                    aliases.Add(input.Alias);
                    keyFlags.Add((input.IsKey) ? "true" : "false");
                    // The required flag is written as "True" or "False", from bool-to-string
                    // concatenation, while the key flags beside it are lower-case "true" or
                    // "false".
                    requiredFlags.Add("" + input.Required);
                }
                info.Add("info:input@name", names);
                info.Add("info:input@description", descriptions);
                info.Add("info:input@default", defaults);
                info.Add("info:input@nulldefault", nullDefaults);
                info.Add("info:input@source", sources);
                info.Add("info:input@style", styles);
                info.Add("info:input@group", groups);
                info.Add("info:input@ds:type", types);
                info.Add("info:input@other", others);
                info.Add("info:input@alias", aliases);
                info.Add("info:input@key", keyFlags);
                info.Add("info:input@required", requiredFlags);
                // New lists are created for outputs, so the input values added above are not
                // carried into the output properties.
                names = new ItemList();
                types = new ItemList();
                descriptions = new ItemList();
                others = new ItemList();
                aliases = new ItemList();
                for (int index = 0; index < Outputs.GetCount(); index++) {
                    OperationAttribute output = (OperationAttribute)Outputs.GetItem(index);
                    names.Add(output.Name);
                    descriptions.Add(output.Description);
                    types.Add(output.DataType);
                    others.Add(output.Other);
                    aliases.Add(output.Alias);
                }
                info.Add("info:output", names);
                info.Add("info:output@description", descriptions);
                info.Add("info:output@datatype", types);
                info.Add("info:output@other", others);
                info.Add("info:output@alias", aliases);
            } else {
                ItemList names = new ItemList();
                ItemList descriptions = new ItemList();
                ItemList styles = new ItemList();
                ItemList types = new ItemList();
                ItemList others = new ItemList();
                ItemList aliases = new ItemList();
                ItemList keyFlags = new ItemList();
                ItemList readOnlyFlags = new ItemList();
                for (int index = 0; index < Attributes.GetCount(); index++) {
                    OperationAttribute attribute = (OperationAttribute)Attributes.GetItem(index);
                    names.Add(attribute.Name);
                    descriptions.Add(attribute.Description);
                    styles.Add(attribute.Style);
                    types.Add(attribute.DataType);
                    others.Add(attribute.Other);
                    aliases.Add(attribute.Alias);
                    keyFlags.Add((attribute.IsKey) ? "true" : "false");
                    readOnlyFlags.Add((attribute.IsReadOnly) ? "true" : "false");
                }
                info.Add("info:attr@name", names);
                info.Add("info:attr@description", descriptions);
                info.Add("info:attr@style", styles);
                info.Add("info:attr@xs:type", types);
                info.Add("info:attr@other", others);
                info.Add("info:attr@alias", aliases);
                info.Add("info:attr@key", keyFlags);
                info.Add("info:attr@readonly", readOnlyFlags);
            }
        }
        /// <summary>
        /// Writes the parsed state back out as info, ns, input, output and attr elements, the same
        /// element names OnElement reads. Optional properties are written only when non-empty. In
        /// data-table mode only attr elements appear, because those entries already cover Inputs
        /// and Outputs.
        /// </summary>
        public String BuildInfoXml() {
            String xml = "";
            xml = "<info xmlns:mirorel=\"" + XmlNamespaces.BaseUri + "\" ";
            xml += "xmlns:xs=\"http://www.w3.org/2001/XMLSchema-instance\" ";
            xml += "title=\"" + Title + "\"";
            xml += " methods=\"" + this.Methods + "\"";
            xml += " description=\"" + this.GetDescription() + "\">\n";
            if (Attributes.GetCount() == 0) {
                for (int index = 0; index < Prefixes.GetCount(); index++) {
                    String prefix = (String)Prefixes.GetItem(index);
                    String uri = (String)Namespaces.GetItem(index);
                    xml += "<ns prefix=\"" + prefix + "\" name=\"" + uri + "\"/>\n";
                }
                for (int index = 0; index < Inputs.GetCount(); index++) {
                    OperationAttribute input = (OperationAttribute)Inputs.GetItem(index);
                    xml += "<input name=\"" + input.Name + "\" ";
                    xml += "description=\"" + PathHelper.XmlEncode(input.Description) + "\" ";
                    if (!PathHelper.IsEmpty(input.DefaultValue)) {
                        xml += "default=\"" + PathHelper.XmlEncode(input.DefaultValue) + "\" ";
                    }
                    if (!PathHelper.IsEmpty(input.Source)) {
                        xml += "source=\"" + input.Source + "\" ";
                    }
                    if (!PathHelper.IsEmpty(input.Style)) {
                        xml += "style=\"" + input.Style + "\" ";
                    }
                    if (!PathHelper.IsEmpty(input.Group)) {
                        xml += "group=\"" + input.Group + "\" ";
                    }
                    if (!PathHelper.IsEmpty(input.DataType)) {
                        xml += "xs:type=\"" + input.DataType + "\" ";
                    }
                    if (!PathHelper.IsEmpty(input.Other)) {
                        xml += "other=\"" + input.Other + "\" ";
                    }
                    if (!PathHelper.IsEmpty(input.Alias)) {
                        xml += "alias=\"" + input.Alias + "\" ";
                    }
                    if (input.IsKey) {
                        xml += "key=\"true\" ";
                    }
                    if (input.Values != null && input.Values.GetCount() > 0) {
                        xml += "values=\"";
                        for (int position = 0; position < input.Values.GetCount(); position++) {
                            if (position != 0) {
                                xml += ",";
                            }
                            xml += (String)input.Values.GetItem(position);
                        }
                        xml += "\" ";
                    }
                    // Concatenating the bool gives "True" or "False". OnElement lower-cases the
                    // value before comparing, so re-reading this XML restores the same Required
                    // value.
                    xml += "required=\"" + input.Required + "\" ";
                    xml += "/>\n";
                }
                for (int index = 0; index < Outputs.GetCount(); index++) {
                    OperationAttribute output = (OperationAttribute)Outputs.GetItem(index);
                    xml += "<output name=\"" + output.Name + "\" ";
                    if (!PathHelper.IsEmpty(output.DataType)) {
                        xml += "xs:type=\"" + output.DataType + "\" ";
                    }
                    if (!PathHelper.IsEmpty(output.Other)) {
                        xml += "other=\"" + output.Other + "\" ";
                    }
                    if (!PathHelper.IsEmpty(output.Alias)) {
                        xml += "alias=\"" + output.Alias + "\" ";
                    }
                    xml += "description=\"" + output.Description + "\"/>\n";
                }
            } else {
                for (int index = 0; index < Attributes.GetCount(); index++) {
                    OperationAttribute attribute = (OperationAttribute)Attributes.GetItem(index);
                    xml += "<attr name=\"" + PathHelper.XmlEncode(attribute.Name) + "\" ";
                    xml += "description=\"" + PathHelper.XmlEncode(attribute.Description) + "\" ";
                    if (!PathHelper.IsEmpty(attribute.Style)) {
                        xml += "style=\"" + attribute.Style + "\" ";
                    }
                    if (!PathHelper.IsEmpty(attribute.DataType)) {
                        xml += "xs:type=\"" + attribute.DataType + "\" ";
                    }
                    if (!PathHelper.IsEmpty(attribute.Other)) {
                        xml += "other=\"" + attribute.Other + "\" ";
                    }
                    if (!PathHelper.IsEmpty(attribute.Alias)) {
                        xml += "alias=\"" + attribute.Alias + "\" ";
                    }
                    if (attribute.IsKey) {
                        xml += "key=\"true\" ";
                    }
                    if (attribute.Values != null && attribute.Values.GetCount() > 0) {
                        xml += "values=\"";
                        for (int position = 0; position < attribute.Values.GetCount(); position++) {
                            if (position != 0) {
                                xml += ",";
                            }
                            xml += PathHelper.XmlEncode((String)attribute.Values.GetItem(position));
                        }
                        xml += "\" ";
                    }
                    xml += "/>\n";
                }
            }
            xml += "</info>";
            String result = xml;
            return (result);
        }
        /// <summary>
        /// Null or empty text keeps the current Methods value.
        /// </summary>
        public void SetMethods(String methods) {
            if (methods != null && !methods.Equals(""))
            {
                this.Methods = methods;
            }
        }
    }
}
