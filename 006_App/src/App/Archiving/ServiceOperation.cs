/*
 * Collects an operation's metadata from a script and renders it in several forms. Initialize runs
 * the script through a ServiceProcessor that is given this object, and Dispatch turns info, input,
 * attr, ns and output elements into fields and ColumnInfo entries in Inputs, Outputs, Attributes,
 * Prefixes and NamespaceUris. HandleRequest then picks one output by the request's format value:
 * usage text, WSDL, gadget XML, a spreadsheet with a web query, info XML, a mobile form, or a
 * stream of info items. BuildRequestItem and BuildInfoResult check caller values against those
 * same lists and copy them into a fresh item.
 */
using System;
using MelmeTro;

namespace App.Archiving
{
    /// <summary>
    /// Among the sink-style callbacks in this class, only Dispatch has a body. Receive, Accept,
    /// Reject, SetStatus, SetHeaders, Ignore, Trace, Warn, Record, Publish and Report are all
    /// empty, so calls to them leave this object's state unchanged. Every renderer reads the same
    /// dictionaries, so a change to how Dispatch fills them reaches every output format at once.
    /// </summary>
    internal sealed class ServiceOperation : IMessageSink
    {
        /// <summary>
        /// Holds how many prefix and namespace pairs the last BuildInfoResult call passed to the
        /// output item. That method sets it back to zero before its loop, and it is read only
        /// through GetCurrentIndex.
        /// </summary>
        private int currentIndex = 0;
        /// <summary>
        /// HandleRequest uses this as the comparison value for column names in its data, input and
        /// output loops, through a case-insensitive EqualsIgnoreCase call.
        /// </summary>
        internal string Wildcard = "*";
        /// <summary>
        /// Filled by input elements and also by attr elements. Initialize replaces it with a new
        /// dictionary before the script runs, so repeated Initialize calls do not pile up inputs.
        /// Entries keep script order, and that is the order every renderer lists them in.
        /// </summary>
        internal AttributeDictionary Inputs = null;
        /// <summary>
        /// Gets one ColumnInfo per output element, plus every attr column.
        /// </summary>
        internal AttributeDictionary Outputs = null;
        /// <summary>
        /// Holds only columns from attr elements. When Attributes.mp() is nonzero the operation
        /// runs in attribute mode: BuildUsageText, FillInfo and BuildInfoXml describe only these
        /// columns, HandleRequest emits no namespace or output records, and BuildRequestItem checks
        /// request values against them.
        /// </summary>
        internal AttributeDictionary Attributes = null;
        /// <summary>
        /// Prefixes and NamespaceUris are parallel lists. Each ns element that has a prefix adds
        /// one entry to both, so the same index pairs a prefix with its URI. Initialize does not
        /// reset them, unlike the column lists, so a second Initialize call on the same instance
        /// appends to the pairs left by the first.
        /// </summary>
        internal AttributeDictionary Prefixes = null;
        internal AttributeDictionary NamespaceUris = null;
        /// <summary>
        /// Empty until an info element sets it. BuildMobilePage falls back to OperationName only
        /// when Title is null, while HandleRequest and the header writers also treat an empty Title
        /// as unset.
        /// </summary>
        public string Title = "";
        internal string Link = "";
        internal string OperationName = "";
        internal string Keywords = "";
        internal string CurrentName = "";
        internal string Description = "";
        internal string Style = "";
        /// <summary>
        /// Stays null unless the script sets treatas. BuildInfoResult writes rss:treatas only when
        /// this is not null and the header does not already hold one.
        /// </summary>
        internal string TreatAs = null;
        internal string Url = null;
        /// <summary>
        /// Changed only by SetMethods, which keeps the current value when it is given null or an
        /// empty string.
        /// </summary>
        internal string Methods = "";
        internal string Properties = "";
        /// <summary>
        /// Selects which record groups HandleRequest emits, by comparison with the Kind constants.
        /// At the default 0, the summary, data, input, namespace and output records all go out. At
        /// 2, only data records are emitted, plus output records when Attributes.mp() is zero.
        /// </summary>
        internal int FormatKind = 0;
        internal bool IsStrict = false;
        /// <summary>
        /// When true, HandleRequest builds the description from defaultDescriptionLines, even if
        /// the script supplied its own description.
        /// </summary>
        public bool UseDefaultDescription = false;
        /// <summary>
        /// HandleRequest joins these with a space after each line, so the combined text ends in a
        /// trailing space.
        /// </summary>
        static string[] defaultDescriptionLines = { "This service does not define any meta-information (see the keyword rsb:info in RSBScript guide).",
		"Please encourage the administrator of this service to describe the API of this service.",
		"Simple meta-information not only clarifies the usage but also facilitates calling the service using software tools." };
        /// <summary>
        /// The field initializer builds a processor with a null first argument, so the field is
        /// never null. Initialize replaces it with one built with this instance as both arguments.
        /// Dispatch reads its cnm node, so Dispatch works against whichever processor is stored
        /// here when it is called.
        /// </summary>
        private ServiceProcessor processor = new ServiceProcessor(null, new Object());
        /// <summary>
        /// Values for FormatKind. KindNone emits every group, KindInput adds input records,
        /// KindOutputs adds output records and KindNamespaces adds namespace records. Data records
        /// from attr columns are not gated by any kind, and KindDefault holds the same value as
        /// KindInput.
        /// </summary>
        public static int KindNone = 0;
        public static int KindInput = 1;
        public static int KindDefault = 1;
        public static int KindNamespaces = 3;
        public static int KindOutputs = 2;


        /// <summary>
        /// Creates all five dictionaries, so every renderer and getter can run even if Initialize
        /// is never called. The other fields keep their declared defaults until the script sets
        /// them.
        /// </summary>
        public ServiceOperation(string operationName)
        {
            this.Inputs = new AttributeDictionary();
            this.Outputs = new AttributeDictionary();
            this.Attributes = new AttributeDictionary();
            this.Prefixes = new AttributeDictionary();
            this.NamespaceUris = new AttributeDictionary();
            this.OperationName = operationName;
        }

        /// <summary>
        /// Returns one spreadsheet row with two string cells: the name first, then the value, each
        /// passed through EscapeXml. BuildSpreadsheet appends one row per parameter, so the value
        /// always sits in column 2. That column is the one the query parameters' formulas read.
        /// </summary>
        private TextBuilder BuildRow(string name, string value)
        {
            TextBuilder row = new TextBuilder();
            row.mA("\n   <Row ss:AutoFitHeight='0'>");
            row.mA("\n    <Cell><Data ss:Type='String'>" + UrlHelpers.EscapeXml(name) + "</Data></Cell>");
            row.mA("\n    <Cell><Data ss:Type='String'>" + UrlHelpers.EscapeXml(value) + "</Data></Cell>");
            row.mA("\n   </Row>");
            return row;
        }

        /// <summary>
        /// Builds a plain-text help page. It starts with a heading, then Name, Description and
        /// Methods lines padded by PadLabel, then column blocks from DescribeColumn. Outside
        /// attribute mode, required inputs, optional inputs and outputs each get their own section,
        /// and a heading appears only when that section has at least one column. In attribute mode
        /// a single Data Attributes section replaces them.
        /// </summary>
        private String BuildUsageText()
        {
            string text = "";
            bool hasOptional = false;
            bool hasRequired = false;
            string required = "";
            string optional = "";
            text = text + "\n\n Usage Info \n";
            text += "-------------\n\n";
            text = text + " " + this.PadLabel("Name") + this.OperationName + "\n";
            text = text + " " + this.PadLabel("Description") + this.Description + "\n";
            text = text + " " + this.PadLabel("Methods") + this.Methods + "\n";
            // Attr columns are also stored in Inputs and Outputs. Testing Attributes first
            // therefore keeps them from being listed under both the input and the output headings.
            if (this.Attributes.mp() == 0)
            {
                for (int index = 0; index < this.Inputs.mp(); index++)
                {
                    ColumnInfo column = (ColumnInfo)this.Inputs.mB(index);
                    // Inputs are sorted into two buffers by agt, so all required inputs print
                    // before all optional ones whatever order the script declared them in. A
                    // column counts as optional unless agt is exactly true.
                    if (column.agt != true)
                    {
                        optional += this.DescribeColumn(column);
                        hasOptional = true;
                    }
                    else
                    {
                        hasRequired = true;
                        required += this.DescribeColumn(column);
                    }
                }
                if (hasRequired)
                {
                    text += "\n Required Input Attributes ";
                    text += "\n---------------------------\n\n";
                    text += required;
                }
                if (hasOptional)
                {
                    text += "\n Optional Input Attributes ";
                    text += "\n---------------------------\n\n";
                    text += optional;
                }
                // The output heading is written inside the loop on the first pass, so an operation
                // with no outputs gets no heading at all.
                for (int index = 0; index < this.Outputs.mp(); index++)
                {
                    if (index == 0)
                    {
                        text += "\n Output Attributes ";
                        text += "\n-------------------\n\n";
                    }
                    ColumnInfo column = (ColumnInfo)this.Outputs.mB(index);
                    text += this.DescribeColumn(column);
                }
            }
            else
            {
                for (int index = 0; index < this.Attributes.mp(); index++)
                {
                    if (index == 0)
                    {
                        text += "\n Data Attributes ";
                        text += "\n-------------------\n\n";
                    }
                    ColumnInfo column = (ColumnInfo)this.Attributes.mB(index);
                    text += this.DescribeColumn(column);
                }
            }
            string result = text;
            return result;
        }

        /// <summary>
        /// Builds a spreadsheet XML workbook whose query table fetches the service. names and
        /// values are parallel lists with one sheet row each. They hold every request key not
        /// starting with @, one row per value, then any inputs the request lacked that are required
        /// or have a default. Each row's value cell feeds a query parameter, and the fetched
        /// results land in a named range below. For example, one key q with values a and b gives
        /// rows 2 and 3, parameters q1 and q2 reading R2C2 and R3C2, and a result row of 6.
        /// </summary>
        private string BuildSpreadsheet(ItemEventArgs request, string format)
        {
            AttributeDictionary names = new AttributeDictionary();
            AttributeDictionary values = new AttributeDictionary();
            // The result range spans one column per output; ten columns are used when Outputs.mp()
            // is zero.
            int columnCount = this.Outputs.mp();
            if (columnCount == 0) columnCount = 10;

            // format comes from HandleRequest as either @html or @html-x and becomes the query
            // string of the URL the query table fetches.
            string url = UrlHelpers.GetCurrentBaseUrl() + "?" + format;
            String postString = "";
            bool first = true;
            // Request keys are collected with the * pattern. Keys beginning with @ are left out,
            // so they never become rows, post fields or query parameters.
            AttributeDictionary keys = request.mc("*");
            for (int index = 0; index < keys.mp(); index++)
            {
                String key = (String)keys.mB(index);

                if (key.StartsWith("@")) continue;

                AttributeDictionary keyValues = request.mA(key, true);

                // Every value of a key gets its own row. The post fragment numbers the key by the
                // value's 1-based position, so key q with two values produces
                // q=[&quot;q1&quot;,&quot;q&quot;] and then, after &amp;, the same fragment with
                // q2. first suppresses the separator before the very first fragment.
                for (int valueIndex = 0; valueIndex < keyValues.mp(); valueIndex++)
                {
                    names.Add(key);
                    values.Add((string)keyValues.mB(valueIndex));

                    if (!first) postString += "&amp;";
                    string escapedKey = UrlHelpers.EscapeXml(key);
                    postString = postString + escapedKey + "=[&quot;" + escapedKey + (valueIndex + 1) + "&quot;,&quot;" + escapedKey + "&quot;]";
                    first = false;
                }
            }

            // An input is added only when three things hold: its name parses to an address with
            // neither ahl nor ahm set, it is required through agt or has a Q value, and the
            // request did not already supply that name. A required input with no Q value still
            // gets a row, with an empty value.
            for (int index = 0; index < this.Inputs.mp(); index++)
            {
                ColumnInfo column = (ColumnInfo)this.Inputs.mB(index);
                ItemAddress address = UrlHelpers.ParseItemAddress(column.u);
                if (address == null || address.ahl || address.ahm) continue;
                if (!column.agt && column.Q == null) continue;
                if (names.Contains(column.u)) continue;

                names.Add(column.u);
                values.Add((column.Q == null) ? "" : column.Q);

                if (!first) postString += "&amp;";
                string escapedName = UrlHelpers.EscapeXml(column.u);
                postString = postString + escapedName + "=[&quot;" + escapedName + "&quot;,&quot;" + escapedName + "&quot;]";
                first = false;
            }

            // The result range starts three rows after the last parameter row. Row 1 is the
            // heading and rows 2 to n+1 hold the n parameters, so with 2 parameters the range sits
            // on row 6 and spans columns 1 to columnCount.
            int resultRow = names.mp() + 4;
            TextBuilder sheet = new TextBuilder();
            sheet.mA("\n<?xml version='1.0'?>");
            sheet.mA("\n<?mso-application progid='Excel.Sheet'?>");
            sheet.mA("\n<Workbook xmlns='urn:schemas-microsoft-com:office:spreadsheet'");
            sheet.mA("\n xmlns:o='urn:schemas-microsoft-com:office:office'");
            sheet.mA("\n xmlns:x='urn:schemas-microsoft-com:office:excel'");
            sheet.mA("\n xmlns:ss='urn:schemas-microsoft-com:office:spreadsheet'");
            sheet.mA("");
            sheet.mA("\n <DocumentProperties xmlns='urn:schemas-microsoft-com:office:office'>");
            sheet.mA("\n  <Author>MelmeTro Excel Generator</Author>");
            sheet.mA("\n  <LastAuthor>MelmeTro Excel Generator</LastAuthor>");
            sheet.mA("\n  <Created>" + UrlHelpers.GetTimestamp() + "</Created>");
            sheet.mA("\n  <Company>MelmeTro</Company>");
            sheet.mA("\n  <Version>12.00</Version>");
            sheet.mA("\n </DocumentProperties>");
            sheet.mA("\n <Styles>");
            sheet.mA("\n  <Style ss:ID='s82'>");
            sheet.mA("\n   <Borders>");
            sheet.mA("\n    <Border ss:Position='Bottom' ss:LineStyle='Continuous' ss:Weight='1' />");
            sheet.mA("\n   </Borders>");
            sheet.mA("\n   <Font ss:FontName='Calibri' x:Family='Swiss' ss:Size='11' ss:Color='#000000' ss:Bold='1'/>");
            sheet.mA("\n  </Style>");
            sheet.mA("\n  <Style ss:ID='s83'>");
            sheet.mA("\n   <Borders>");
            sheet.mA("\n    <Border ss:Position='Bottom' ss:LineStyle='Continuous' ss:Weight='1' />");
            sheet.mA("\n   </Borders>");
            sheet.mA("\n   <Font ss:FontName='Calibri' x:Family='Swiss' ss:Size='11' ss:Color='#000000' ss:Italic='1'/>");
            sheet.mA("\n  </Style>");
            sheet.mA("\n </Styles>");
            sheet.mA("\n");
            // The worksheet name is OperationName, and both the named range and every parameter
            // formula refer to the sheet by that name, so all three must stay in step.
            sheet.mA("\n <Worksheet ss:Name='" + this.OperationName + "'>");
            sheet.mA("\n  <Names>");
            sheet.mA("\n   <NamedRange ss:Name='MelmeTro_Result_Range' ss:RefersTo='=" + this.OperationName + "!R" + resultRow + "C1:R" + resultRow + "C" + columnCount + "'/>");
            sheet.mA("\n  </Names>");
            sheet.mA("\n  <Table ss:ExpandedColumnCount='40' ss:ExpandedRowCount='80' x:FullColumns='1' x:FullRows='1' ss:DefaultRowHeight='15'>");
            // The heading row is written just before the first parameter row, so a sheet with no
            // parameters has no heading either. Twenty-five empty styled cells pad the heading
            // across the sheet.
            for (int index = 0; index < names.mp(); index++)
            {
                if (index == 0)
                {
                    sheet.mA("\n   <Row ss:AutoFitHeight='0'>");
                    sheet.mA("\n    <Cell ss:StyleID='s82'><Data ss:Type='String'>Input Parameters</Data></Cell>");
                    sheet.mA("\n    <Cell ss:StyleID='s83'><Data ss:Type='String'>(Please enable data connections to retrieve data from the service.)</Data></Cell>");
                    for (int cellIndex = 0; cellIndex < 25; cellIndex++) sheet.mA("\n    <Cell ss:StyleID='s83'/>");
                    sheet.mA("\n   </Row>");
                }

                sheet.mA(this.BuildRow((String)names.mB(index), (String)values.mB(index)));
            }
            sheet.mA("\n  </Table>");
            // The query table refreshes when the file is opened. It posts postString to url, takes
            // the first HTML table of the response and writes it into the named result range.
            sheet.mA("\n  <QueryTable xmlns='urn:schemas-microsoft-com:office:excel'>");
            sheet.mA("\n   <RefreshOnFileOpen/>");
            sheet.mA("\n   <Name>MelmeTro_Result_Range</Name>");
            sheet.mA("\n   <AutoFormatFont/>");
            sheet.mA("\n   <AutoFormatPattern/>");
            sheet.mA("\n   <QuerySource>");
            sheet.mA("\n    <QueryType>Web</QueryType>");
            sheet.mA("\n    <EnableRedirections/>");
            sheet.mA("\n    <RefreshedInXl9/>");
            sheet.mA("\n    <URLString x:HRef='" + url + "'/>");
            sheet.mA("\n    <WebPostString>" + postString + "</WebPostString>");
            sheet.mA("\n    <HTMLTables>");
            sheet.mA("\n     <Number>1</Number>");
            sheet.mA("\n    </HTMLTables>");
            sheet.mA("\n    <VersionLastEdit>3</VersionLastEdit>");
            sheet.mA("\n    <VersionLastRefresh>3</VersionLastRefresh>");
            // One parameter is written per row, named by the escaped name plus its 1-based row
            // position. Its formula reads column 2 of row index+2, which is the value cell
            // BuildRow wrote for that name. RefreshOnChange makes an edit in that cell re-run the
            // query.
            for (int index = 0; index < names.mp(); index++)
            {
                string name = (string)names.mB(index);
                sheet.mA("\n    <Parameter>");
                sheet.mA("\n     <Name>" + UrlHelpers.EscapeXml(name) + (index + 1) + "</Name>");
                sheet.mA("\n     <SQLType>Character</SQLType>");
                sheet.mA("\n     <ParameterType>Formula</ParameterType>");
                sheet.mA("\n     <Formula>" + this.OperationName + "!R" + (index + 2) + "C2</Formula>");
                sheet.mA("\n     <NonDefaultName/>");
                sheet.mA("\n     <RefreshOnChange/>");
                sheet.mA("\n    </Parameter>");
            }
            sheet.mA("\n   </QuerySource>");
            sheet.mA("\n  </QueryTable>");
            sheet.mA("\n </Worksheet>");
            sheet.mA("\n</Workbook>");
            string result = sheet.jQ();
            return result;
        }

        /// <summary>
        /// Builds a mobile page holding a form for the inputs. Inputs are filtered as in
        /// BuildSpreadsheet, so the address must parse with ahl and ahm both false. Each remaining
        /// input becomes a field from MobilePageWriter.BuildFormField, with id set to "id" plus its
        /// index in Inputs. Fields then go into a required block or a collapsed optional block
        /// according to agt.
        /// </summary>
        private string BuildMobilePage()
        {
            TextBuilder page = new TextBuilder();
            string title = this.Title;
            // Only a null Title falls back to OperationName here; an empty Title gives an empty
            // heading.
            if (title == null)
            {
                title = this.OperationName;
            }
            page.mA(MobilePageWriter.BeginDocument(title));
            page.mA("<div data-role=\"page\">\n  <div data-role=\"header\">\n");
            page.mA("    <h1>" + title + "</h1>\n");
            page.mA("  </div>\n");

            page.mA("  <p>" + this.Description + "</p>\n");

            TextBuilder required = new TextBuilder();
            TextBuilder optional = new TextBuilder();
            for (int index = 0; index < this.Inputs.mp(); index++)
            {
                ColumnInfo column = (ColumnInfo)this.Inputs.mB(index);
                ItemAddress address = UrlHelpers.ParseItemAddress(column.u);
                if (address == null || address.ahl || address.ahm)
                {
                    continue;
                }
                string field = MobilePageWriter.BuildFormField(column.u, "id" + index, column.w, column.Q, column.m, column.agu);
                if (column.agt)
                {
                    required.mA(field);
                }
                else
                {
                    optional.mA(field);
                }
            }

            // The form posts to the current base URL with ?@ and Constants.jj appended, whatever
            // format produced the page.
            page.mA("  <form action=\"" + (UrlHelpers.GetCurrentBaseUrl() + "?@" + Constants.jj) + "\" method=\"post\">\n");

            // Each block is written only when its builder's mv() is positive. A page whose inputs
            // are all optional therefore shows no Required Parameters heading.
            if (required.mv() > 0)
            {
                page.mA("    <h3>Required Parameters</h3>\n");
                page.mA(required);
            }

            if (optional.mv() > 0)
            {
                page.mA("    <div data-role=\"collapsible\" data-collapsed=\"true\">\n");
                page.mA("      <h3>Optional Parameters</h3>\n");
                page.mA(optional);
                page.mA("</div>\n");
            }

            page.mA("    <div data-role=\"fieldcontain\">\n");
            page.mA("      <button type=\"submit\" data-theme=\"a\">Submit</button>\n");
            page.mA("    </div>\n");
            page.mA("  </form>\n");
            page.mA(MobilePageWriter.EndDocument());
            string result = page.jQ();
            return result;
        }

        /// <summary>
        /// Resets the three column lists, then runs the script through a new processor built with
        /// this instance as both arguments; this instance's Dispatch is what fills the lists and
        /// info fields. Exceptions from building or running the processor are caught and discarded,
        /// so the lists keep whatever was added before the failure. Prefixes, NamespaceUris and the
        /// info fields are not reset, so values from an earlier script survive unless the new one
        /// overwrites them.
        /// </summary>
        public void Initialize(string script)
        {
            this.Inputs = new AttributeDictionary();
            this.Outputs = new AttributeDictionary();
            this.Attributes = new AttributeDictionary();
            try
            {
                this.processor = new ServiceProcessor(this, this);
                this.processor.mD(true);
                this.processor.mO(script);
            }
            catch (System.Exception)
            {
            }
        }


        /// <summary>
        /// Chooses one output by the string in request.Response.j. The values infocon, wsdl, the
        /// gadget-info value, iqy, infoxml and Constants.jK each render a document, encode it with
        /// EncodingUtils.mR and store it in Response.ahs. Any other value, including null, falls
        /// through to emitting info records. The gadget case sits in an if/else rather than
        /// returning, so the record code below runs only in the else part.
        /// </summary>
        public void HandleRequest(RequestProcessor request)
        {
            if (request.Response.j != null && request.Response.j.Equals("infocon"))
            {
                string usage = this.BuildUsageText();
                request.Response.ahs = EncodingUtils.mR(usage);
                return;
            }
            if (request.Response.j != null && request.Response.j.Equals("wsdl"))
            {
                string wsdl = new WsdlGenerator().mR(this, request.GetCurrentItem());
                request.Response.ahs = EncodingUtils.mR(wsdl);
                return;
            }
            if (request.Response.j != null && request.Response.j.Equals("googlegadgetinfo"))
            {
                string gadget = this.BuildGadgetXml();
                // Headers are set only when FindItem(HeaderNames.Q) returns an item; otherwise the
                // body is still produced without them.
                if (request.FindItem(HeaderNames.Q) != null)
                {
                    request.FindItem(HeaderNames.Q).mc("Content-Type", "application/xml");
                }
                request.Response.ahs = EncodingUtils.mR(gadget);
            }
            else
            {
                if (request.Response.j != null && request.Response.j.Equals("iqy"))
                {
                    String format = "@html";
                    // The query URL switches to @html-x when HeaderContains finds Constants.w on
                    // the response; otherwise it stays @html.
                    if (UrlHelpers.HeaderContains(Constants.w, request.Response)) format = "@html-x";

                    string sheet = this.BuildSpreadsheet(request.GetCurrentItem(), format);
                    if (request.FindItem(HeaderNames.Q) != null)
                    {
                        request.FindItem(HeaderNames.Q).mc("Content-Type", "application/vnd.ms-excel");
                        // The attachment's file name is OperationName followed by .xml.
                        request.FindItem(HeaderNames.Q).mc("Content-Disposition", "attachment; filename=" + this.OperationName + ".xml");
                    }
                    request.Response.ahs = EncodingUtils.mR(sheet);
                    return;
                }
                if (request.Response.j != null && request.Response.j.Equals("infoxml"))
                {
                    string content = this.BuildInfoXml();
                    request.Response.ahs = EncodingUtils.mR(content);
                    return;
                }
                if (request.Response.j != null && request.Response.j.Equals(Constants.jK))
                {
                    string content = this.BuildMobilePage();
                    request.Response.ahs = EncodingUtils.mR(content);
                    return;
                }


                // Fallbacks for the records below: a null or empty Title becomes OperationName,
                // and a null or empty Description becomes a generated sentence. With no title or
                // description and OperationName orders, the title is orders and the description is
                // Usage information for the operation orders.
                string title = "";
                string description = "";

                if (this.Title == null || this.Title.Equals(""))
                {
                    title = this.OperationName;
                }
                else
                {
                    title = this.Title;
                }

                if (this.Description == null || this.Description.Equals(""))
                {
                    description = "Usage information for the operation " + this.OperationName + ".";
                }
                else
                {
                    description = this.Description;
                }



                // This override runs after the fallbacks, so when UseDefaultDescription is set,
                // even a description taken from the script is replaced.
                if (this.UseDefaultDescription)
                {
                    description = "";
                    for (int index = 0; index < defaultDescriptionLines.Length; index++)
                        description = description + defaultDescriptionLines[index] + " ";
                }


                // The header item from GetErrorItem receives the operation-wide values. Each
                // record of column metadata goes out through the output item below.
                ItemEventArgs header = request.GetErrorItem();
                header.mc("rss:title", title);
                header.mc("rss:description", description);
                header.mc("info:methods", this.Methods);
                header.mc("info:keywords", this.Keywords);
                header.mc("info:url", this.Url);
                header.mc("info:treatas", this.TreatAs);
                header.mc("info:properties", this.Properties);

                // One output item is reused for every record dispatched below. Each data, input,
                // namespace and output record starts with output.mQ("info:*") before its fields
                // are written.
                ItemEventArgs output = request.GetOutputItem();
                output.mQ("info", ContextFactory.OpsNamespace + "info");
                // The summary record is emitted only for KindNone. It repeats the header values as
                // info fields, with both info:name and info:title set to the resolved title.
                if (FormatKind == ServiceOperation.KindNone)
                {
                    output.mc("info:type", "summary");
                    output.mc("info:name", title);
                    output.mc("info:title", title);
                    output.mc("info:description", description);
                    output.mc("info:methods", this.Methods);
                    output.mc("info:keywords", this.Keywords);
                    output.mc("info:url", this.Url);
                    output.mc("info:treatas", this.TreatAs);
                    output.mc("info:properties", this.Properties);
                    request.Dispatch(output);
                }

                // Collects the names of attr columns emitted as data records. Attr columns are
                // also stored in Inputs, so the input loop checks this list to avoid describing
                // the same column a second time as an input.
                AttributeDictionary dataNames = new AttributeDictionary();

                if (Attributes.mp() != 0)
                {
                    for (int index = 0; index < this.Attributes.mp(); index++)
                    {
                        output.mQ("info:*");

                        ColumnInfo column = (ColumnInfo)this.Attributes.mB(index);
                        if (!UrlHelpers.EqualsIgnoreCase(column.u, this.Wildcard))
                        {
                            continue;
                        }

                        output.mc("info:type", "data");
                        output.mc("info:name", column.u);
                        dataNames.Add(column.u);

                        output.mc("info:datatype", column.T);
                        output.mc("info:description", column.m);
                        output.mc("info:iskey", column.agv + "");
                        output.mc("info:isreadonly", column.agw + "");
                        output.mc("info:properties", column.I);
                        output.mc("info:columnsize", column.B);
                        output.mc("info:other", column.l);
                        output.mc("info:alias", column.c);
                        output.mc("info:scale", column.Y);
                        output.mc("info:reference", column.X);

                        // info:value is written only when the column has a non-empty agu list.
                        // Dispatch fills agu from a comma-separated values attribute.
                        if (column.agu != null && column.agu.mp() > 0)
                        {
                            output.mY("info:value", column.agu);
                        }

                        // info:default is written on every data record, with null when Q is null,
                        // so the field is present whether or not a default exists.
                        if (column.Q != null)
                        {
                            output.mc("info:default", column.Q);
                        }
                        else
                        {
                            output.mc("info:default", null);
                        }

                        // agx holds the attributes Dispatch found with the other prefix, keyed by
                        // the lower-cased attribute name. Each of them is copied into the record
                        // as other: followed by that key.
                        KeyEnumerator keys = column.agx.mz();

                        while (keys.mn())
                        {
                            string key = (string)keys.mp();
                            string value = (string)column.agx.mA(key);
                            output.mc("other:" + key, value);
                        }

                        request.Dispatch(output);
                    }
                }

                // Input records go out for KindNone and KindInput. info:required is the text true
                // or false taken from agt, and info:group uses an empty string in place of a null
                // j.
                if (FormatKind == ServiceOperation.KindNone || FormatKind == ServiceOperation.KindInput)
                {
                    for (int index = 0; index < this.Inputs.mp(); index++)
                    {
                        output.mQ("info:*");

                        ColumnInfo column = (ColumnInfo)this.Inputs.mB(index);
                        if (!(UrlHelpers.EqualsIgnoreCase(column.u, this.Wildcard) && !dataNames.Contains(column.u))) continue;

                        output.mc("info:type", "input");
                        output.mc("info:name", column.u);
                        output.mc("info:datatype", column.T);
                        output.mc("info:description", column.m);
                        output.mc("info:required", column.agt ? "true" : "false");
                        output.mc("info:group", column.j ?? "");
                        output.mc("info:source", column.A);
                        output.mc("info:style", column.w);
                        output.mc("info:other", column.l);
                        output.mc("info:alias", column.c);

                        if (column.agu != null && column.agu.mp() > 0)
                        {
                            output.mY("info:value", column.agu);
                        }

                        if (column.Q != null)
                        {
                            output.mc("info:default", column.Q);
                        }
                        else
                        {
                            output.mc("info:default", null);
                        }

                        KeyEnumerator keys = column.agx.mz();

                        while (keys.mn())
                        {
                            string key = (string)keys.mp();
                            string value = (string)column.agx.mA(key);
                            output.mc("other:" + key, value);
                        }

                        request.Dispatch(output);
                    }
                }

                // Namespace and output records are produced only outside attribute mode, and
                // FormatKind further gates each of the two groups.
                if (this.Attributes.mp() == 0)
                {
                    if (FormatKind == ServiceOperation.KindNone || FormatKind == ServiceOperation.KindNamespaces)
                    {
                        // Each namespace record pairs the Prefixes and NamespaceUris entries at
                        // the same index.
                        for (int index = 0; index < Prefixes.mp(); index++)
                        {
                            output.mQ("info:*");
                            string prefix = (string)Prefixes.mB(index);
                            string uri = (string)NamespaceUris.mB(index);
                            output.mc("info:prefix", prefix);
                            output.mc("info:namespace", uri);
                            output.mc("info:type", "namespace");
                            request.Dispatch(output);
                        }
                    }

                    if (FormatKind == ServiceOperation.KindNone || FormatKind == ServiceOperation.KindOutputs)
                    {
                        // Output names are shown qualified. A name containing a colon is split at
                        // the first colon into prefix and local part; a name without one borrows
                        // the first declared prefix, if there is any. So ns:price stays ns:price,
                        // price with Prefixes a and b becomes a:price, and price with no prefixes
                        // stays price.
                        for (int index = 0; index < Outputs.mp(); index++)
                        {
                            int colon = 0;
                            output.mQ("info:*");

                            ColumnInfo column = (ColumnInfo)Outputs.mB(index);
                            if (!UrlHelpers.EqualsIgnoreCase(column.u, this.Wildcard))
                            {
                                continue;
                            }

                            string prefix = "";
                            string localName = column.u;
                            if ((colon = localName.IndexOf(':')) != -1)
                            {
                                prefix = localName.Substring(0, colon);
                                localName = localName.Substring(colon + 1);
                            }
                            else
                            {
                                if (Prefixes.mp() > 0)
                                {
                                    prefix = (string)Prefixes.mB(0);
                                }
                            }

                            output.mc("info:type", "output");
                            output.mc("info:name", (prefix.Length == 0 ? "" : prefix + ":") + localName);

                            output.mc("info:datatype", column.T);
                            output.mc("info:description", column.m);
                            output.mc("info:columnsize", column.B);
                            output.mc("info:other", column.l);
                            output.mc("info:alias", column.c);
                            // info:ns is the URI paired with the matching prefix. When the prefix
                            // is not among Prefixes, the loop finishes with prefixIndex equal to
                            // the count and AnonymousNamespace is used. An empty prefix writes no
                            // info:ns at all.
                            if (!UrlHelpers.IsEmpty(prefix))
                            {
                                int prefixIndex = 0;
                                for (prefixIndex = 0; prefixIndex < Prefixes.mp(); prefixIndex++)
                                {
                                    if (prefix.Equals((string)Prefixes.mB(prefixIndex)))
                                    {
                                        output.mc("info:ns", (String)NamespaceUris.mB(prefixIndex));
                                        break;
                                    }
                                }

                                if (prefixIndex == Prefixes.mp())
                                {
                                    output.mc("info:ns", ContextFactory.AnonymousNamespace);
                                }
                            }

                            KeyEnumerator keys = column.agx.mz();

                            while (keys.mn())
                            {
                                string key = (string)keys.mp();
                                string value = (string)column.agx.mA(key);
                                output.mc("other:" + key, value);
                            }
                            request.Dispatch(output);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Builds gadget module XML. ModulePrefs holds fixed size, author, scrolling and icon
        /// settings, each input becomes one UserPref, and a Content element points at the base URL
        /// with a fixed @ query appended. Inputs with a non-empty agu list become enum preferences
        /// with one EnumValue per entry; all others are string. An input with values a and b and
        /// agt true gives datatype enum, required true and two EnumValue children.
        /// </summary>
        private String BuildGadgetXml()
        {

            string height = "600";
            string width = "800";
            string author = "MelmeTro Gadget Generator";
            string authorEmail = "info@gadgets.example";
            string scrolling = "true";
            string icon = "http://gadgets.example/favicon.ico";
            string titleUrl = "http://www.gadgets.example";

            string xml = "";

            string contentUrl = UrlHelpers.GetCurrentBaseUrl();

            contentUrl = contentUrl + "?@igoogle";

            xml = xml + "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";
            xml = xml + "\n\t<Module>";
            xml = xml + "\n\t\t<ModulePrefs title=\"" + this.Title + "\"";
            xml = xml + "\n\t\t\t title_url=\"" + titleUrl + "\"";
            xml = xml + "\n\t\t\t height=\"" + height + "\"";
            xml = xml + "\n\t\t\t width=\"" + width + "\"";
            xml = xml + "\n\t\t\t author=\"" + author + "\"";
            xml = xml + "\n\t\t\t author_email=\"" + authorEmail + "\"";
            xml = xml + "\n\t\t\t scrolling=\"" + scrolling + "\">";
            xml = xml + "\n\t\t\t<Icon>" + icon + "</Icon>";
            xml = xml + "\n\t\t</ModulePrefs>";

            for (int index = 0; index < this.Inputs.mp(); index++)
            {

                ColumnInfo column = (ColumnInfo)this.Inputs.mB(index);
                String dataType = "string";
                string required = "false";
                string enumValues = "";

                if (column.agt)
                {
                    required = "true";
                }


                if (column.agu != null && column.agu.mp() > 0)
                {
                    for (int valueIndex = 0; valueIndex < column.agu.mp(); valueIndex++)
                    {
                        enumValues = enumValues + "\n\t\t\t<EnumValue value=\"" + column.agu.mB(valueIndex) + "\"/>";
                    }
                    dataType = "enum";
                }

                xml = xml + "\n\t\t<UserPref name=\"" + column.u + "\" display_name=\"" + column.m + "\"";
                xml = xml + " datatype=\"" + dataType + "\"";
                // default_value is written from Q as it stands; string concatenation turns a null
                // Q into an empty attribute value.
                xml = xml + " default_value=\"" + column.Q + "\"";

                // The required attribute's closing quote comes from the branch below. Enumerations
                // close the start tag and nest their values, while other preferences become
                // self-closing.
                xml = xml + " required=\"" + required;
                if (enumValues.Length > 0)
                {
                    xml = xml + "\">" + enumValues + "\n\t\t</UserPref>";
                }
                else
                    xml = xml + "\"/>";
            }

            xml = xml + "\n\t\t<Content preferred_width=\"" + width + "\" preferred_height=\"" + height + "\" type=\"url\" href=\"" + contentUrl + "\"/>";
            xml += "\n\t</Module>";

            string result = xml;

            return result;
        }

        public void Receive(byte[] data)
        {
        }

        public void Accept(string text)
        {
        }

        /// <summary>
        /// Handles one script element, reading its attributes from processor.cnm.cmg. The local
        /// name picks the target: info sets the operation fields, input, attr and output each build
        /// one ColumnInfo, and ns records a prefix pair. Attribute names are lower-cased and mostly
        /// matched by their start, and the first test that matches wins, so desc, descr and
        /// description all set the same field. Elements with any other local name change nothing.
        /// </summary>
        public void Dispatch(string qualifiedName, string localName, string prefix, bool isEmpty)
        {
            ItemNode node = this.processor.cnm;
            if (localName.Equals("info"))
            {
                for (int index = 0; index < node.cmg.mp(); index++)
                {
                    AttributeItem attribute = (AttributeItem)node.cmg.mB(index);
                    string attrName = attribute.jQ().ToLower();
                    string attrValue = attribute.jj();

                    if (attrName.StartsWith("desc"))
                    {
                        this.Description = attrValue;
                    }
                    else
                    {
                        if (attrName.StartsWith("url"))
                        {
                            this.Url = attrValue;
                        }
                        else
                        {
                            if (attrName.StartsWith("title"))
                            {
                                this.Title = attrValue;
                            }
                            else

                                if (attrName.StartsWith("style"))
                                {
                                    this.Style = attrValue;
                                }
                                else
                                    if (attrName.Equals("link"))
                                    {
                                        this.Link = attrValue;
                                    }
                                    else
                                        if (StringUtil.mF(attrName, "strict"))
                                        {
                                            string text = attrValue;
                                            // IsStrict becomes true only for a value equal to true
                                            // in any letter case; any other text, including an
                                            // empty one, gives false.
                                            this.IsStrict = (text.ToLower().Equals("true") ? 1 : 0) != 0;
                                        }
                                        else
                                            if (StringUtil.mF(attrName, "treatas"))
                                            {
                                                this.TreatAs = attrValue;
                                            }
                                            else

                                                if (StringUtil.mF(attrName, "keywords"))
                                                {
                                                    this.Keywords = attrValue;
                                                }
                                                else
                                                {
                                                    if (attrName.StartsWith("prop"))
                                                    {
                                                        this.Properties = attrValue;
                                                    }
                                                }
                        }
                    }
                }
            }
            else if (localName.Equals("input"))
            {
                // Builds a new ColumnInfo for each input element and appends it to Inputs after
                // all attributes are read. Attributes with the other prefix go into agx whatever
                // their name. The rest run through the chain: nam, desc, req and def are tests on
                // how the name starts, type counts only with the xs prefix, and source, src and
                // group must match exactly.
                ColumnInfo column = new ColumnInfo();
                for (int index = 0; index < node.cmg.mp(); index++)
                {
                    AttributeItem attribute = (AttributeItem)node.cmg.mB(index);
                    string attrName = attribute.jQ().ToLower();
                    string attrValue = attribute.jj();
                    string attrPrefix = attribute.jm().ToLower();

                    if (attrPrefix.Equals("other"))
                    {
                        column.agx.mR(attrName, attrValue);
                    }
                    else
                    {
                        if (attrName.StartsWith("desc"))
                        {
                            column.m = attrValue;
                        }
                        else
                        {
                            if (attrName.StartsWith("nam"))
                            {
                                column.u = attrValue;
                            }
                            else
                            {
                                if (attrName.StartsWith("req"))
                                {
                                    string text = attrValue;
                                    // agt becomes true only for the value true in any letter case,
                                    // so required=yes leaves the input optional.
                                    column.agt = (text.ToLower().Equals("true") ? 1 : 0) != 0;
                                }
                                else
                                {
                                    if (attrName.StartsWith("def"))
                                    {
                                        column.Q = attrValue;
                                    }
                                    else
                                    {
                                        if (attrName.StartsWith("type") && attrPrefix.Equals("xs"))
                                        {
                                            column.T = attrValue;
                                        }
                                        else
                                        {
                                            if (attrName.StartsWith("value"))
                                            {
                                                string values = attrValue;
                                                // The values list is split on commas and each entry
                                                // is trimmed in place, so values="a, b ,c" yields a,
                                                // b and c. Request values are later compared against
                                                // these strings with exact, case-sensitive Equals.
                                                column.agu = UrlHelpers.SplitTokens(values, ",");
                                                for (int valueIndex = 0; valueIndex < column.agu.mp(); valueIndex++)
                                                {
                                                    string item = (string)column.agu.mB(valueIndex);
                                                    column.agu.mh(item.Trim(), valueIndex);
                                                }
                                            }
                                            else
                                            {
                                                if (attrName.StartsWith("style"))
                                                {
                                                    column.w = attrValue;
                                                }
                                                else
                                                {
                                                    // The source is kept only as address.j, and only
                                                    // when the parse succeeds with ahl and ahm both
                                                    // false. Any other form, or a parse that returns
                                                    // null, sets it to null.
                                                    if (attrName.Equals("source") || attrName.Equals("src"))
                                                    {
                                                        column.A = attrValue;
                                                        ItemAddress address = UrlHelpers.ParseItemAddress(column.A);
                                                        if (address != null && !address.ahl && !address.ahm) column.A = address.j;
                                                        else column.A = null;
                                                    }
                                                    else
                                                    {
                                                        if (attrName.Equals("group"))
                                                        {
                                                            column.j = attrValue;
                                                        }
                                                        else
                                                        {
                                                            if (attrName.StartsWith("key"))
                                                            {
                                                                string text = attrValue;
                                                                column.agv = (text.ToLower().Equals("true") ? 1 : 0) != 0;
                                                            }
                                                            else
                                                            {
                                                                if (attrName.StartsWith("prop"))
                                                                {
                                                                    column.I = attrValue;
                                                                }
                                                                else

                                                                    if (attrName.StartsWith("other"))
                                                                    {
                                                                        column.l = attrValue;
                                                                    }
                                                                    else
                                                                        if (attrName.StartsWith("alias"))
                                                                        {
                                                                            column.c = attrValue;
                                                                        }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                this.Inputs.mw(column);
            }
            else if (localName.Equals("attr"))
            {
                // An attr element builds one column and appends it to Attributes, Inputs and
                // Outputs. It is therefore checked as an input and listed as an output, and its
                // presence switches the renderers into attribute mode. Besides the input-style
                // names, it takes readonly into agw, columnsize into B, decimaldigits,
                // numericscale or scale into Y, and reference into X.
                ColumnInfo column = new ColumnInfo();
                for (int index = 0; index < node.cmg.mp(); index++)
                {
                    AttributeItem attribute = (AttributeItem)node.cmg.mB(index);
                    string attrName = attribute.jQ().ToLower();
                    string attrPrefix = attribute.jm().ToLower();
                    string attrValue = attribute.jj();

                    if (attrPrefix.Equals("other"))
                    {
                        column.agx.mR(attrName, attrValue);
                    }
                    else
                    {
                        if (attrName.StartsWith("desc"))
                        {
                            column.m = attrValue;
                        }
                        else
                        {
                            if (attrName.StartsWith("nam"))
                            {
                                column.u = attrValue;
                            }
                            else
                            {
                                if (attrName.StartsWith("style"))
                                {
                                    column.w = attrValue;
                                }
                                else
                                {
                                    if (attrName.StartsWith("type") && attrPrefix.Equals("xs"))
                                    {
                                        column.T = attrValue;
                                    }
                                    else
                                    {
                                        if (attrName.StartsWith("value"))
                                        {
                                            string values = attrValue;
                                            column.agu = UrlHelpers.SplitTokens(values, ",");
                                            for (int valueIndex = 0; valueIndex < column.agu.mp(); valueIndex++)
                                            {
                                                String item = (String)column.agu.mB(valueIndex);
                                                column.agu.mh(item.Trim(), valueIndex);
                                            }
                                        }
                                        else
                                        {
                                            if (attrName.StartsWith("key"))
                                            {
                                                string text = attrValue;
                                                column.agv = (text.ToLower().Equals("true") ? 1 : 0) != 0;
                                            }
                                            else
                                            {
                                                if (attrName.StartsWith("readonly"))
                                                {
                                                    string text = attrValue;
                                                    column.agw = (text.ToLower().Equals("true") ? 1 : 0) != 0;
                                                }
                                                else
                                                {
                                                    if (attrName.StartsWith("prop"))
                                                    {
                                                        column.I = attrValue;
                                                    }
                                                    else
                                                    {
                                                        if (StringUtil.mF(attrName, "columnsize"))
                                                        {
                                                            column.B = attrValue;
                                                        }
                                                        else
                                                        {
                                                            if (StringUtil.mF(attrName, "decimaldigits") || StringUtil.mF(attrName, "numericscale") || StringUtil.mF(attrName, "scale"))
                                                            {
                                                                column.Y = attrValue;
                                                            }
                                                            else
                                                            {
                                                                if (attrName.StartsWith("other"))
                                                                {
                                                                    column.l = attrValue;
                                                                }
                                                                else
                                                                {
                                                                    if (attrName.StartsWith("alias"))
                                                                    {
                                                                        column.c = attrValue;
                                                                    }
                                                                    else
                                                                    {
                                                                        if (attrName.StartsWith("reference"))
                                                                        {
                                                                            column.X = attrValue;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }


                }
                this.Attributes.mw(column);
                this.Inputs.mw(column);
                this.Outputs.mw(column);
            }
            else if (localName.Equals("ns"))
            {
                // A name starting with pref sets Q and one starting with name sets j. The pair is
                // passed to declaration.O and then recorded only if Q is not null. NamespaceUris
                // receives j even when j is null, so the two lists keep the same length.
                NamespaceDeclaration declaration = new NamespaceDeclaration();

                for (int index = 0; index < node.cmg.mp(); index++)
                {
                    AttributeItem attribute = (AttributeItem)node.cmg.mB(index);
                    string attrName = attribute.jQ().ToLower();
                    string attrValue = attribute.jj();

                    if (attrName.StartsWith("pref"))
                    {
                        declaration.Q = attrValue;
                    }
                    else
                    {
                        if (attrName.StartsWith("name"))
                        {
                            declaration.j = attrValue;
                        }
                    }
                }
                declaration.O(declaration.Q, declaration.j);

                if (declaration.Q != null)
                {
                    this.Prefixes.mw(declaration.Q);
                    this.NamespaceUris.mw(declaration.j);
                }
            }
            else if (localName.Equals("output"))
            {
                // Output elements accept fewer attributes than input elements. name must match
                // exactly rather than only start with nam, and there is no required, default,
                // values or source handling. The finished column goes into Outputs only.
                ColumnInfo column = new ColumnInfo();
                for (int index = 0; index < node.cmg.mp(); index++)
                {
                    AttributeItem attribute = (AttributeItem)node.cmg.mB(index);
                    string attrName = attribute.jQ().ToLower();
                    string attrPrefix = attribute.jm().ToLower();
                    string attrValue = attribute.jj();

                    if (attrPrefix.Equals("other"))
                    {
                        column.agx.mR(attrName, attrValue);
                    }
                    else
                    {
                        if (attrName.StartsWith("desc"))
                        {
                            column.m = attrValue;
                        }
                        else
                        {
                            if (attrName.Equals("name"))
                            {
                                column.u = attrValue;
                            }
                            else
                            {
                                if (attrName.StartsWith("type") && attrPrefix.Equals("xs"))
                                {
                                    column.T = attrValue;
                                }
                                else
                                {
                                    if (attrName.Equals("group"))
                                    {
                                        column.j = attrValue;
                                    }
                                    else
                                    {
                                        if (StringUtil.mF(attrName, "columnsize"))
                                        {
                                            column.B = attrValue;
                                        }
                                        else
                                        {
                                            if (attrName.StartsWith("other"))
                                            {
                                                column.l = attrValue;
                                            }
                                            else
                                            {
                                                if (attrName.StartsWith("alias"))
                                                {
                                                    column.c = attrValue;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                this.Outputs.mw(column);
            }
        }

        public void Reject(string value)
        {
        }

        public void SetStatus(int code, string message)
        {
        }

        public void SetHeaders(string name, String[] values)
        {
        }

        public void Ignore(string value)
        {
        }


        public void Trace(string message)
        {
        }

        public void Warn(string message)
        {
        }

        public void Record(string name, string value)
        {
        }

        public void Publish(string qualifiedName, string localName, string prefix, bool isEmpty)
        {
        }

        public void Report(String name, String value)
        {

        }

        /// <summary>
        /// Formats one column for the usage text. It writes the padded name and description, then,
        /// indented under an empty label, an Allowed Values line joined with comma and space, and a
        /// Default line when Q is not null. A column named q with description Query, values a and b
        /// and default a gives q padded to 20 characters, then Allowed Values : a, b and Default :
        /// a.
        /// </summary>
        private string DescribeColumn(ColumnInfo column)
        {
            string text = "";
            text = text + " " + this.PadLabel(column.u) + column.m + "\n";
            if (column.agu != null && column.agu.mp() > 0)
            {
                text = text + " " + this.PadLabel("") + " Allowed Values : ";
                for (int index = 0; index < column.agu.mp(); index++)
                {
                    if (index != 0)
                    {
                        text += ", ";
                    }
                    text += (string)column.agu.mB(index);
                }
                text += "\n";
            }
            if (column.Q != null)
            {
                text = text + " " + this.PadLabel("") + " Default : " + column.Q + "\n";
            }
            string result = text;
            return result;
        }

        /// <summary>
        /// Left-aligns the label in a 20-character field and appends space, colon, space. Longer
        /// labels are not cut, so they push the text after them to the right. Name becomes Name
        /// followed by 16 spaces and then the colon separator.
        /// </summary>
        private string PadLabel(string label)
        {
            string format = "{0,-20}";
            string padded = string.Format(format, label) + " : ";
            return padded;
        }

        /// <summary>
        /// CurrentName is assigned only in BuildInfoResult, where it ends as the last prefix passed
        /// to the output item. With no prefixes it keeps its earlier value, which starts out empty.
        /// </summary>
        public string GetCurrentName()
        {
            string name = this.CurrentName;
            return name;
        }

        public string GetDescription()
        {
            string description = this.Description;
            return description;
        }

        public AttributeDictionary GetInputs()
        {
            AttributeDictionary inputs = this.Inputs;
            return inputs;
        }

        public AttributeDictionary GetNamespaceUris()
        {
            AttributeDictionary uris = this.NamespaceUris;
            return uris;
        }

        public AttributeDictionary GetOutputs()
        {
            AttributeDictionary outputs = this.Outputs;
            return outputs;
        }

        public AttributeDictionary GetPrefixes()
        {
            AttributeDictionary prefixes = this.Prefixes;
            return prefixes;
        }

        /// <summary>
        /// Returns the count left by the last BuildInfoResult call, which is the number of prefix
        /// pairs, or 0 if that method has not run.
        /// </summary>
        public int GetCurrentIndex()
        {
            int index = this.currentIndex;
            return index;
        }

        /// <summary>
        /// Collects request values for attr columns into a new info_item, then runs ApplyInputs
        /// over Inputs and sets the header fields. For each simple attr column the value comes from
        /// the first source that has one: postData by j, then postData by m, then pathInfo by j for
        /// key columns only, then input by j, then input by m. Every failed check throws
        /// RSBException with rsb:info_check.
        /// </summary>
        public ItemEventArgs BuildRequestItem(ItemEventArgs input, RequestProcessor request)
        {
            ItemEventArgs header = request.GetErrorItem();
            ItemEventArgs postData = request.GetItem("_postdata");
            postData.mT(true);
            // pathInfo is a fresh item that ParseFunctionArguments fills from the header's
            // odata:path; the returned flag tells whether any arguments were parsed.
            ItemEventArgs pathInfo = new ItemEventArgs("pathinfo_item");
            bool hasPath = UrlHelpers.ParseFunctionArguments(header.mw("odata:path", false), pathInfo);
            // Constants.jl is appended to the response headers when path arguments were parsed and
            // again when post data is present, so one call can add it twice.
            if (hasPath)
            {
                UrlHelpers.AppendHeaderLine(Constants.jl, request.Response);
            }
            bool isJson = false;
            // Post data headers are tried in a fixed order: odata, then atom, then json. A later
            // header is read only when the earlier one gave null.
            string postString = header.mw("odata:postdata", false);
            if (postString == null)
            {
                postString = header.mw("atom:postdata", false);
            }
            if (postString == null)
            {
                postString = header.mw("json:postdata", false);
                // isJson is set only when the json header supplied the data, so odata and atom
                // post data are applied with isJson false.
                isJson = (postString != null);
            }
            if (postString != null)
            {
                UrlHelpers.ApplyPostData(request, postData, postString, isJson);
                UrlHelpers.AppendHeaderLine(Constants.jl, request.Response);
            }
            ItemEventArgs result = new ItemEventArgs("info_item");
            AttributeDictionary keys = new AttributeDictionary();
            for (int index = 0; index < this.Attributes.mp(); index++)
            {
                ColumnInfo column = (ColumnInfo)this.Attributes.mB(index);
                ItemAddress address = UrlHelpers.ParseItemAddress(column.u);
                // Every attr column must parse to an address; the first one that does not stops
                // the whole call with an invalid attribute name error.
                if (address == null)
                {
                    throw new RSBException("rsb:info_check", "Info could not be processed. An invalid attribute name '" + column.u + "' was used.");
                }
                // Key columns are remembered by address.j for the single-key fallback after the
                // loop.
                if (column.agv)
                {
                    keys.Add(address.j);
                }
                if (!address.ahl && !address.ahm)
                {
                    string value = postData.mw(address.j, false);
                    if (value == null)
                    {
                        value = postData.mw(address.m, false);
                    }
                    if (value == null && column.agv)
                    {
                        value = pathInfo.mB(address.j);
                    }
                    // The multiple-value check runs on input before the fallbacks. It therefore
                    // throws when input holds two or more values for address.j, even if a value
                    // was already found in posted data.
                    int count = input.mT(address.j, true);
                    if (count > 1)
                    {
                        throw new RSBException("rsb:info_check", "The data table " + this.OperationName + " expects a single value for the attribute '" + column.u + "'. More than one value was provided.");
                    }
                    if (value == null)
                    {
                        value = input.mB(address.j);
                    }
                    if (value == null)
                    {
                        value = input.mB(address.m);
                    }
                    if (value != null)
                    {
                        // The allowed-value loop appends each list entry to allowed and stops at
                        // the first exact match, so valueIndex equals the list count only when
                        // nothing matched, and allowed then holds the whole list. With a list of x
                        // and y, value z throws with eligible values x, y, while value x passes.
                        if (column.agu != null && column.agu.mp() > 0)
                        {
                            int valueIndex = 0;
                            string allowed = "";
                            for (valueIndex = 0; valueIndex < column.agu.mp(); valueIndex++)
                            {
                                if (valueIndex != 0)
                                {
                                    allowed += ", ";
                                }
                                allowed += (string)column.agu.mB(valueIndex);
                                if (value.Equals((string)column.agu.mB(valueIndex)))
                                {
                                    break;
                                }
                            }
                            if (valueIndex == column.agu.mp())
                            {
                                throw new RSBException("rsb:info_check", "The data table " + this.OperationName + " expects one of the following as a value for the attribute '" + column.u + "'. The eligible values are: " + allowed);
                            }
                        }
                    }
                    // mY is called for every simple attr column, with null when no source had a
                    // value.
                    result.mY(address.j, value);
                }
                else
                {
                    // For ahl addresses the whole value list under address.m is checked. A column
                    // with agt true and no values throws, and each value must appear in the
                    // allowed list when the column has one.
                    if (address.ahl)
                    {
                        AttributeDictionary values = input.mA(address.m, true);
                        if (column.agt && (values == null || values.mp() == 0))
                        {
                            throw new RSBException("rsb:info_check", "The attribute '" + column.u + "' is required by '" + this.OperationName + "'.");
                        }
                        if (values != null)
                        {
                            for (int valueIndex = 0; valueIndex < values.mp(); valueIndex++)
                            {
                                string value = (string)values.ml(valueIndex);
                                if (column.agu != null && column.agu.mp() > 0)
                                {
                                    int allowedIndex = 0;
                                    string allowed = "";
                                    for (allowedIndex = 0; allowedIndex < column.agu.mp(); allowedIndex++)
                                    {
                                        if (allowedIndex != 0)
                                        {
                                            allowed += ", ";
                                        }
                                        allowed += (string)column.agu.mB(allowedIndex);
                                        if (value.Equals((string)column.agu.mB(allowedIndex)))
                                        {
                                            break;
                                        }
                                    }
                                    if (allowedIndex == column.agu.mp())
                                    {
                                        throw new RSBException("rsb:info_check", "The operation " + this.OperationName + " expects one of the following as a value for the attribute '" + column.u + "'. The eligible values are: " + allowed);
                                    }
                                }
                            }
                        }
                        result.mY(address.m, values);
                    }
                    else
                    {
                        // Addresses with ahm set are rejected here as invalid names, whereas
                        // ApplyInputs accepts them as name patterns.
                        throw new RSBException("rsb:info_check", "Info could not be processed. An invalid attribute name '" + column.u + "' was used.");
                    }
                }
            }
            // When there is exactly one key column and no value was found for it, it takes
            // _defaultVALUE from pathInfo. With a single key column id and nothing posted or
            // passed for id, result gets id from that pathInfo entry.
            if (keys.mp() == 1 && result.mB((string)keys.mB(0)) == null)
            {
                result.mY((string)keys.mB(0), pathInfo.mw("_defaultVALUE", false));
            }
            // ApplyInputs gets a null base URL here, so source resolution does not run. Attr
            // columns are also in Inputs, so ApplyInputs checks their values against input a
            // second time.
            this.ApplyInputs(result, input, null);
            // Header values: _opname, then rss:title from Title or from OperationName when Title
            // is empty, then rss:description. rss:link is set only when the header has none,
            // preferring Link over the base URL with ?@html.
            header.mY("_opname", this.OperationName);
            if (this.Title.Length > 0)
            {
                header.mc("rss:title", this.Title);
            }
            else
            {
                header.mc("rss:title", this.OperationName);
            }
            header.mc("rss:description", this.Description);
            if (header.ml("rss:link") == 0)
            {
                if (this.Link.Length > 0)
                {
                    header.mc("rss:link", this.Link);
                }
                else
                {
                    string link = UrlHelpers.GetCurrentBaseUrl() + "?@html";
                    if (link.Length > 0)
                    {
                        header.mc("rss:link", link);
                    }
                }
            }
            ItemEventArgs item = result;
            return item;
        }

        /// <summary>
        /// Checks values for every input column and copies them from source into target. A simple
        /// address takes, in this order, the single supplied value, a value resolved from the
        /// column's source when baseUrl is given, or the Q default; if none applies and agt is set,
        /// it throws. ahl addresses copy the whole value list. Other addresses are treated as
        /// patterns, and every matching name in source is copied with its values. A null address
        /// throws.
        /// </summary>
        private void ApplyInputs(ItemEventArgs target, ItemEventArgs source, string baseUrl)
        {
            for (int index = 0; index < this.Inputs.mp(); index++)
            {
                ColumnInfo column = (ColumnInfo)this.Inputs.mB(index);
                ItemAddress address = UrlHelpers.ParseItemAddress(column.u);
                if (address == null)
                {
                    throw new RSBException("rsb:info_check", "Info could not be processed. An invalid attribute name '" + column.u + "' was used.");
                }
                if (!address.ahl && !address.ahm)
                {
                    int count = source.mT(address.m, true);
                    bool found = false;
                    // A count of zero or less means nothing was supplied; found stays false and
                    // the fallbacks below get their turn.
                    if (count <= 0)
                    {
                        found = false;
                    }
                    else
                    {

                        // Exactly one value is checked against the allowed list and copied. Two or
                        // more values throw, so a simple input never carries several values.
                        if (count == 1)
                        {
                            found = true;
                            string value = source.mB(address.m);
                            if (column.agu != null && column.agu.mp() > 0)
                            {
                                int valueIndex = 0;
                                string allowed = "";
                                for (valueIndex = 0; valueIndex < column.agu.mp(); valueIndex++)
                                {
                                    if (valueIndex != 0)
                                    {
                                        allowed += ", ";
                                    }
                                    allowed += (string)column.agu.mB(valueIndex);
                                    if (value.Equals((string)column.agu.mB(valueIndex)))
                                    {
                                        break;
                                    }
                                }
                                if (valueIndex == column.agu.mp())
                                {
                                    throw new RSBException("rsb:info_check", "The operation " + this.OperationName + " expects one of the following as a value for the attribute '" + column.u + "'. The eligible values are: " + allowed);
                                }
                            }
                            target.mY(address.m, source.mB(address.m));
                        }
                        else
                        {
                            if (count > 1)
                            {
                                throw new RSBException("rsb:info_check", "The operation " + this.OperationName + " expects a single value for the attribute '" + column.u + "'. More than one value was provided.");
                            }
                        }
                    }
                    // Source resolution is tried only when nothing was supplied, IsEmpty reports
                    // content in A, and a base URL was given. A UrlResolver built from baseUrl
                    // resolves A; a null result leaves found false, so the default can still
                    // apply.
                    if (!found && !UrlHelpers.IsEmpty(column.A))
                    {
                        string resolved = null;
                        if (resolved == null && baseUrl != null)
                        {
                            UrlResolver resolver = new UrlResolver(baseUrl);
                            resolved = resolver.mc(column.A);
                        }
                        if (resolved != null)
                        {
                            target.mY(address.m, resolved);
                            found = true;
                        }
                    }
                    // The default applies whenever Q is not null, including an empty string, so a
                    // column declared with def="" is never reported as missing.
                    if (!found && column.Q != null)
                    {
                        target.mY(address.m, column.Q);
                        found = true;
                    }
                    // A required column fails only after the supplied value, the source and the
                    // default have all come up empty.
                    if (column.agt && !found)
                    {
                        throw new RSBException("rsb:info_check", "The attribute '" + column.u + "' is required by '" + this.OperationName + "'.");
                    }
                }
                else
                {
                    if (address.ahl)
                    {
                        // For ahl addresses the list under address.m is copied as a whole. With
                        // agt set, an absent or empty list throws, and the list is written to
                        // target even when it is null.
                        AttributeDictionary values = source.mA(address.m, true);
                        if (column.agt && (values == null || values.mp() == 0))
                        {
                            throw new RSBException("rsb:info_check", "The attribute '" + column.u + "' is required by '" + this.OperationName + "'.");
                        }
                        if (values != null)
                        {
                            for (int valueIndex = 0; valueIndex < values.mp(); valueIndex++)
                            {
                                string value = (string)values.ml(valueIndex);
                                if (column.agu != null && column.agu.mp() > 0)
                                {
                                    int allowedIndex = 0;
                                    string allowed = "";
                                    for (allowedIndex = 0; allowedIndex < column.agu.mp(); allowedIndex++)
                                    {
                                        if (allowedIndex != 0)
                                        {
                                            allowed += ", ";
                                        }
                                        allowed += (string)column.agu.mB(allowedIndex);
                                        if (value.Equals((string)column.agu.mB(allowedIndex)))
                                        {
                                            break;
                                        }
                                    }
                                    if (allowedIndex == column.agu.mp())
                                    {
                                        throw new RSBException("rsb:info_check", "The operation " + this.OperationName + " expects one of the following as a value for the attribute '" + column.u + "'. The eligible values are: " + allowed);
                                    }
                                }
                            }
                        }
                        target.mY(address.m, values);
                    }
                    else
                    {
                        // For pattern addresses, source.mI with the column's name gives the
                        // matching names. With agt set and no match the call throws; otherwise
                        // each matching name is copied with its full value list after the
                        // allowed-value check.
                        AttributeDictionary names = source.mI(column.u, true);
                        if (column.agt && names.mp() == 0)
                        {
                            throw new RSBException("rsb:info_check", "Atleast one attribute matching '" + column.u + "' is required to call the operation '" + this.OperationName + "'.");
                        }
                        for (int nameIndex = 0; nameIndex < names.mp(); nameIndex++)
                        {
                            string name = (string)names.mB(nameIndex);
                            AttributeDictionary values = source.mA(name, true);
                            if (values != null)
                            {
                                for (int valueIndex = 0; valueIndex < values.mp(); valueIndex++)
                                {
                                    string value = (string)values.ml(valueIndex);
                                    if (column.agu != null && column.agu.mp() > 0)
                                    {
                                        int allowedIndex = 0;
                                        string allowed = "";
                                        for (allowedIndex = 0; allowedIndex < column.agu.mp(); allowedIndex++)
                                        {
                                            allowed = allowed + (string)column.agu.mB(allowedIndex) + "\n";
                                            if (value.Equals((string)column.agu.mB(allowedIndex)))
                                            {
                                                break;
                                            }
                                        }
                                        if (allowedIndex == column.agu.mp())
                                        {
                                            throw new RSBException("rsb:info_check", "The operation " + this.OperationName + " expects one of the following as a value for the attribute '" + column.u + "'. The eligible values are: " + allowed);
                                        }
                                    }
                                }
                            }
                            target.mY(name, values);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies checked inputs through ApplyInputs with request.Response.h as the base URL, so
        /// source resolution can run here, unlike in BuildRequestItem. It then writes the same
        /// header values as BuildRequestItem plus rss:treatas, and passes every prefix pair to the
        /// output item through mQ and mK. With prefixes a and b, CurrentName ends as b and
        /// currentIndex as 2.
        /// </summary>
        public ItemEventArgs BuildInfoResult(ItemEventArgs input, RequestProcessor request)
        {
            ItemEventArgs output = request.GetOutputItem();
            ItemEventArgs header = request.GetErrorItem();
            string baseUrl = request.Response.h;
            ItemEventArgs result = new ItemEventArgs("info_item");
            this.ApplyInputs(result, input, baseUrl);
            header.mY("_opname", this.OperationName);
            if (this.Title.Length > 0)
            {
                header.mc("rss:title", this.Title);
            }
            else
            {
                header.mc("rss:title", this.OperationName);
            }
            header.mc("rss:description", this.Description);
            if (header.ml("rss:link") == 0)
            {
                if (this.Link.Length > 0)
                {
                    header.mc("rss:link", this.Link);
                }
                else
                {
                    string link = UrlHelpers.GetCurrentBaseUrl() + "?@html";
                    if (link.Length > 0)
                    {
                        header.mc("rss:link", link);
                    }
                }
            }
            if (header.ml("rss:treatas") == 0 && this.TreatAs != null)
            {
                header.mc("rss:treatas", this.TreatAs);
            }
            // currentIndex is zeroed before the loop, so it counts only the pairs from this call.
            // CurrentName is not reset, so with no prefixes it keeps its previous value.
            this.currentIndex = 0;
            for (int index = 0; index < this.Prefixes.mp(); index++)
            {
                string prefix = (string)this.Prefixes.mB(index);
                string uri = (string)this.NamespaceUris.mB(index);
                output.mQ(prefix, uri);
                output.mK(prefix);
                this.CurrentName = prefix;
                this.currentIndex++;
            }
            ItemEventArgs item = result;
            return item;
        }

        /// <summary>
        /// Writes the operation's metadata into info as parallel lists. Outside attribute mode it
        /// writes the prefix and namespace lists, then adds one entry per input to each input list
        /// and one entry per output to each output list, so an index always refers to the same
        /// column across lists. In attribute mode only the attr lists are written.
        /// </summary>
        public void FillInfo(ItemEventArgs info)
        {
            info.mY("info:operation", this.OperationName);
            info.mY("info:operation@title", this.Title);
            info.mY("info:operation@description", this.Description);
            info.mY("info:operation@methods", this.Methods);
            if (this.Attributes.mp() == 0)
            {
                AttributeDictionary prefixes = new AttributeDictionary();
                AttributeDictionary uris = new AttributeDictionary();
                for (int index = 0; index < this.Prefixes.mp(); index++)
                {
                    string prefix = (string)this.Prefixes.mB(index);
                    string uri = (string)this.NamespaceUris.mB(index);
                    prefixes.Add(prefix);
                    uris.Add(uri);
                }
                info.mY("info:prefix", prefixes);
                info.mY("info:prefix@ns", uris);
                AttributeDictionary names = new AttributeDictionary();
                AttributeDictionary descriptions = new AttributeDictionary();
                AttributeDictionary defaults = new AttributeDictionary();
                AttributeDictionary sources = new AttributeDictionary();
                AttributeDictionary styles = new AttributeDictionary();
                AttributeDictionary groups = new AttributeDictionary();
                AttributeDictionary types = new AttributeDictionary();
                AttributeDictionary others = new AttributeDictionary();
                AttributeDictionary aliases = new AttributeDictionary();
                AttributeDictionary keys = new AttributeDictionary();
                AttributeDictionary requireds = new AttributeDictionary();
                AttributeDictionary nullDefaults = new AttributeDictionary();
                for (int index = 0; index < this.Inputs.mp(); index++)
                {
                    ColumnInfo column = (ColumnInfo)this.Inputs.mB(index);
                    names.Add(column.u);
                    descriptions.Add(column.m);
                    // A null Q is stored as an empty default plus nulldefault true, so a consumer
                    // can tell no default from an empty one. Q null gives default "" with
                    // nulldefault true, while Q "" gives default "" with nulldefault false.
                    if (column.Q == null)
                    {
                        defaults.Add("");
                        nullDefaults.Add("true");
                    }
                    else
                    {
                        defaults.Add(column.Q);
                        nullDefaults.Add("false");
                    }
                    sources.Add(column.A);
                    styles.Add(column.w);
                    groups.Add(column.j);
                    types.Add(column.T);
                    others.Add(column.l);
                    aliases.Add(column.c);
                    keys.Add((column.agv ? "true" : "false"));
                    // string.Concat on the bool yields True or False with capital letters, while
                    // key uses lower-case true or false.
                    requireds.Add(string.Concat(column.agt));
                }
                info.mY("info:input@name", names);
                info.mY("info:input@description", descriptions);
                info.mY("info:input@default", defaults);
                info.mY("info:input@nulldefault", nullDefaults);
                info.mY("info:input@source", sources);
                info.mY("info:input@style", styles);
                info.mY("info:input@group", groups);
                info.mY("info:input@ds:type", types);
                info.mY("info:input@other", others);
                info.mY("info:input@alias", aliases);
                info.mY("info:input@key", keys);
                info.mY("info:input@required", requireds);
                // Fresh dictionaries are created for the output section instead of reusing the
                // input ones already passed to info.
                names = new AttributeDictionary();
                types = new AttributeDictionary();
                descriptions = new AttributeDictionary();
                others = new AttributeDictionary();
                aliases = new AttributeDictionary();
                for (int index = 0; index < this.Outputs.mp(); index++)
                {
                    ColumnInfo column = (ColumnInfo)this.Outputs.mB(index);
                    names.Add(column.u);
                    descriptions.Add(column.m);
                    types.Add(column.T);
                    others.Add(column.l);
                    aliases.Add(column.c);
                }
                info.mY("info:output", names);
                info.mY("info:output@description", descriptions);
                info.mY("info:output@datatype", types);
                info.mY("info:output@other", others);
                info.mY("info:output@alias", aliases);
            }
            else
            {
                AttributeDictionary names = new AttributeDictionary();
                AttributeDictionary descriptions = new AttributeDictionary();
                AttributeDictionary styles = new AttributeDictionary();
                AttributeDictionary types = new AttributeDictionary();
                AttributeDictionary others = new AttributeDictionary();
                AttributeDictionary aliases = new AttributeDictionary();
                AttributeDictionary keys = new AttributeDictionary();
                AttributeDictionary readOnlys = new AttributeDictionary();
                for (int index = 0; index < this.Attributes.mp(); index++)
                {
                    ColumnInfo column = (ColumnInfo)this.Attributes.mB(index);
                    names.Add(column.u);
                    descriptions.Add(column.m);
                    styles.Add(column.w);
                    types.Add(column.T);
                    others.Add(column.l);
                    aliases.Add(column.c);
                    keys.Add((column.agv ? "true" : "false"));
                    readOnlys.Add((column.agw ? "true" : "false"));
                }
                info.mY("info:attr@name", names);
                info.mY("info:attr@description", descriptions);
                info.mY("info:attr@style", styles);
                info.mY("info:attr@xs:type", types);
                info.mY("info:attr@other", others);
                info.mY("info:attr@alias", aliases);
                info.mY("info:attr@key", keys);
                info.mY("info:attr@readonly", readOnlys);
            }
        }

        /// <summary>
        /// Writes the metadata back out as an info element with rsb and xs namespace declarations,
        /// using the attribute names Dispatch reads. Outside attribute mode it writes ns, input and
        /// output children; in attribute mode it writes only attr children. Optional attributes
        /// appear only when IsEmpty reports content, and key appears only when it is true.
        /// </summary>
        public String BuildInfoXml()
        {
            String xml = "";

            xml = "<info xmlns:rsb=\"" + ContextFactory.OpsNamespace + "\" ";
            xml = xml + "xmlns:xs=\"http://www.w3.org/2001/XMLSchema-instance\" ";
            xml = xml + "title=\"" + this.Title + "\"";
            xml = xml + " methods=\"" + this.Methods + "\"";
            xml = xml + " description=\"" + this.GetDescription() + "\">\n";

            if (this.Attributes.mp() == 0)
            {
                for (int index = 0; index < this.Prefixes.mp(); index++)
                {
                    string prefix = (String)this.Prefixes.mB(index);
                    string uri = (String)this.NamespaceUris.mB(index);
                    xml = xml + "<ns prefix=\"" + prefix + "\" name=\"" + uri + "\"/>\n";
                }

                for (int index = 0; index < this.Inputs.mp(); index++)
                {
                    ColumnInfo input = (ColumnInfo)this.Inputs.mB(index);

                    xml = xml + "<input name=\"" + input.u + "\" ";
                    xml = xml + "description=\"" + UrlHelpers.EscapeXml(input.m) + "\" ";
                    if (!UrlHelpers.IsEmpty(input.Q))
                    {
                        xml = xml + "default=\"" + UrlHelpers.EscapeXml(input.Q) + "\" ";
                    }
                    if (!UrlHelpers.IsEmpty(input.A))
                    {
                        xml = xml + "source=\"" + input.A + "\" ";
                    }
                    if (!UrlHelpers.IsEmpty(input.w))
                    {
                        xml = xml + "style=\"" + input.w + "\" ";
                    }
                    if (!UrlHelpers.IsEmpty(input.j))
                    {
                        xml = xml + "group=\"" + input.j + "\" ";
                    }
                    if (!UrlHelpers.IsEmpty(input.T))
                    {
                        xml = xml + "xs:type=\"" + input.T + "\" ";
                    }
                    if (!UrlHelpers.IsEmpty(input.l))
                    {
                        xml = xml + "other=\"" + input.l + "\" ";
                    }
                    if (!UrlHelpers.IsEmpty(input.c))
                    {
                        xml = xml + "alias=\"" + input.c + "\" ";
                    }
                    if (input.agv)
                    {
                        xml += "key=\"true\" ";
                    }
                    // Values are joined with commas and no spaces, the same form Dispatch splits
                    // and trims, so a values list survives being written and read back.
                    if (input.agu != null && input.agu.mp() > 0)
                    {
                        xml += "values=\"";
                        for (int valueIndex = 0; valueIndex < input.agu.mp(); valueIndex++)
                        {
                            if (valueIndex != 0)
                            {
                                xml += ",";
                            }
                            xml += (string)input.agu.mB(valueIndex);
                        }
                        xml += "\" ";
                    }
                    // required is written by concatenating the bool, giving True or False.
                    // Dispatch lower-cases req values before comparing, so True reads back as
                    // required.
                    xml = xml + "required=\"" + input.agt + "\" ";
                    xml += "/>\n";

                }

                for (int index = 0; index < this.Outputs.mp(); index++)
                {
                    ColumnInfo output = (ColumnInfo)this.Outputs.mB(index);
                    xml = xml + "<output name=\"" + output.u + "\" ";

                    if (!UrlHelpers.IsEmpty(output.T))
                    {
                        xml = xml + "xs:type=\"" + output.T + "\" ";
                    }
                    if (!UrlHelpers.IsEmpty(output.l))
                    {
                        xml = xml + "other=\"" + output.l + "\" ";
                    }
                    if (!UrlHelpers.IsEmpty(output.c))
                    {
                        xml = xml + "alias=\"" + output.c + "\" ";
                    }

                    xml = xml + "description=\"" + output.m + "\"/>\n";
                }
            }
            else
            {
                for (int index = 0; index < this.Attributes.mp(); index++)
                {
                    ColumnInfo attribute = (ColumnInfo)this.Attributes.mB(index);
                    xml = xml + "<attr name=\"" + UrlHelpers.EscapeXml(attribute.u) + "\" ";
                    xml = xml + "description=\"" + UrlHelpers.EscapeXml(attribute.m) + "\" ";
                    if (!UrlHelpers.IsEmpty(attribute.w))
                    {
                        xml = xml + "style=\"" + attribute.w + "\" ";
                    }
                    if (!UrlHelpers.IsEmpty(attribute.T))
                    {
                        xml = xml + "xs:type=\"" + attribute.T + "\" ";
                    }
                    if (!UrlHelpers.IsEmpty(attribute.l))
                    {
                        xml = xml + "other=\"" + attribute.l + "\" ";
                    }
                    if (!UrlHelpers.IsEmpty(attribute.c))
                    {
                        xml = xml + "alias=\"" + attribute.c + "\" ";
                    }
                    if (attribute.agv)
                    {
                        xml += "key=\"true\" ";
                    }
                    if (attribute.agu != null && attribute.agu.mp() > 0)
                    {
                        xml += "values=\"";
                        for (int valueIndex = 0; valueIndex < attribute.agu.mp(); valueIndex++)
                        {
                            if (valueIndex != 0)
                            {
                                xml += ",";
                            }
                            xml += UrlHelpers.EscapeXml((string)attribute.agu.mB(valueIndex));
                        }
                        xml += "\" ";
                    }
                    xml += "/>\n";
                }
            }
            xml += "</info>";
            String result = xml;
            return result;
        }

        /// <summary>
        /// Null or empty methods are ignored, and the previous value stays.
        /// </summary>
        public void SetMethods(String methods)
        {
            if (methods != null && !methods.Equals(""))
            {
                this.Methods = methods;
            }
        }
    }
}
