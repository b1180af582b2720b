/*
 * Holds the description of one operation (inputs, outputs, data attributes and namespace prefixes)
 * and renders it in several formats. The description is filled either from a FeedData item by the
 * constructor and LoadEntries, or from markup parsed by an SgmlMarkupReader that calls back into
 * FireEndElement for each closed info, input, attr, ns and output element. HandleRequest picks a
 * rendering from the context options: usage text, WSDL, gadget XML, workbook query, info XML,
 * JSON, a mobile page, or rows pushed through NotifyResponder. BuildPostItem and BuildSummaryItem
 * work the other way: they check request values against the description through ApplyInputs and
 * build the item that carries the accepted values. Entries are FilterOptions objects whose fields
 * are reused for entry properties, and Prefixes and Namespaces are parallel lists matched by
 * index.
 */
namespace EltaFen {
    using System;
    using System.Collections;
    using MelmeTro;

    /// <summary>
    /// Describes an operation (inputs, outputs, data attributes and namespaces) and renders that description.
    /// </summary>
    internal sealed class OperationInfo : CertOptions {
        /// <summary>
        /// Mode: general information and all columns.
        /// </summary>
        public static int ModeSummary = 0;
        /// <summary>
        /// Mode: input columns only.
        /// </summary>
        public static int ModeInput = 1;
        /// <summary>
        /// Mode: all columns.
        /// </summary>
        public static int ModeAll = 1;
        /// <summary>
        /// Mode: namespace columns only.
        /// </summary>
        public static int ModeNamespace = 3;
        /// <summary>
        /// Mode: output columns only.
        /// </summary>
        public static int ModeOutput = 2;
        /// <summary>
        /// Notes shown when the service describes no meta-information.
        /// </summary>
        private static string[] MissingInfoNotes = new string[] {
            "This service does not define any meta-information (see the keyword rsb:info in RSBScript guide).",
            "Please encourage the administrator of this service to describe the API of this service.",
            "Simple meta-information not only clarifies the usage but also facilitates calling the service using software tools."
        };
        /// <summary>
        /// The filter for the attribute names to describe.
        /// </summary>
        internal string NameFilter = "*";
        /// <summary>
        /// The inputs
        /// </summary>
        internal ObjectList Inputs = null;
        /// <summary>
        /// The outputs
        /// </summary>
        internal ObjectList Outputs = null;
        /// <summary>
        /// The attributes
        /// </summary>
        internal ObjectList Attributes = null;
        /// <summary>
        /// The namespace prefixes
        /// </summary>
        internal ObjectList Prefixes = null;
        /// <summary>
        /// The namespace uris
        /// </summary>
        internal ObjectList Namespaces = null;
        /// <summary>
        /// The title
        /// </summary>
        public string Title = "";
        /// <summary>
        /// The link
        /// </summary>
        internal string Link = "";
        /// <summary>
        /// The operation name
        /// </summary>
        internal string OperationName = "";
        /// <summary>
        /// The keywords
        /// </summary>
        internal string Keywords = "";
        /// <summary>
        /// The current namespace prefix
        /// </summary>
        internal string CurrentPrefix = "";
        /// <summary>
        /// The description
        /// </summary>
        internal string Description = "";
        /// <summary>
        /// The style
        /// </summary>
        internal string Style = "";
        /// <summary>
        /// The treatas value
        /// </summary>
        internal string TreatAs = null;
        /// <summary>
        /// The url
        /// </summary>
        internal string Url = null;
        /// <summary>
        /// The methods
        /// </summary>
        internal string Methods = "";
        /// <summary>
        /// The properties
        /// </summary>
        internal string Properties = "";
        /// <summary>
        /// The output mode
        /// </summary>
        internal int Mode = 0;
        /// <summary>
        /// Strict parsing
        /// </summary>
        internal bool Strict = false;

        /// <summary>
        /// The validate setting (-1 unset, 0 false, 1 true)
        /// </summary>
        internal int ValidateSetting = -1;

        /// <summary>
        /// Whether values are validated when no validate setting is given
        /// </summary>
        internal bool ValidateByDefault = false;

        /// <summary>
        /// The connection
        /// </summary>
        internal string Connection = "";
        /// <summary>
        /// Whether the notes about missing meta-information are shown
        /// </summary>
        public bool ShowNotes = false;

        /// <summary>
        /// Holds the markup reader session (Session) and the compile options read from the info
        /// element (Settings). Both constructors clear Session, and only LoadFromUrl and
        /// LoadFromXml set it, so FireEndElement can read the current node only while one of those
        /// parses is running.
        /// </summary>
        private HelperMethods.ConnectionState2 parserState = new HelperMethods.ConnectionState2();

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationInfo"/> class.
        /// </summary>
        /// <param name="operation">The operation.</param>
        public OperationInfo(string operation) {
            // Session starts out null until a Load method begins parsing. The five lists are
            // created empty so every renderer can loop over them without a null check even when
            // nothing has been loaded yet.
            parserState.Session = null;
            Inputs = new ObjectList();
            Outputs = new ObjectList();
            Attributes = new ObjectList();
            Prefixes = new ObjectList();
            Namespaces = new ObjectList();
            // Title, Description and the other strings keep their field defaults; only the
            // operation name is supplied by this constructor.
            OperationName = operation;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationInfo"/> class from an item.
        /// </summary>
        /// <param name="item">The item holding the info.</param>
        public OperationInfo(FeedData item) {
            // Same empty start as the name-only constructor; the lists must exist before the
            // LoadEntries calls below add to them.
            parserState.Session = null;
            Inputs = new ObjectList();
            Outputs = new ObjectList();
            Attributes = new ObjectList();
            Prefixes = new ObjectList();
            Namespaces = new ObjectList();

            // All four values come from the item under the info:operation key and its @title,
            // @description and @methods attributes, which is the layout WriteInfoElement writes,
            // so an item written there can be read back here.
            OperationName = item.yC("info:operation", false);
            Title = item.yC("info:operation@title", false);
            Description = item.yC("info:operation@description", false);

            Methods = item.yC("info:operation@methods", false);

            // The operation name is the only mandatory value: when it comes back null the item
            // holds no info and construction stops with an RSBException. The optional strings are
            // turned from null into empty text so later concatenation and comparisons see a
            // string.
            if (OperationName == null) {
                throw new MelmeTro.RSBException("info", "Info was not found in the item specified.");
            }
            if (Title == null) {
                Title = "";
            }
            if (Description == null) {
                Description = "";
            }
            if (Methods == null) {
                Methods = "";
            }

            // Runs after the null checks, so a failed name lookup never leaves half-filled lists;
            // the three calls fill Inputs, Outputs and Attributes in that order.
            LoadEntries(item, "input");
            LoadEntries(item, "output");
            LoadEntries(item, "attr");
        }

        /// <summary>
        /// Sets whether values are validated by default.
        /// </summary>
        /// <param name="validate">if set to <c>true</c> values are validated.</param>
        public void SetValidateByDefault(bool validate) {
            // Only matters for an operation or entry whose validate setting is -1; ShouldValidate
            // falls back to this value in that case.
            ValidateByDefault = validate;
        }

        /// <summary>
        /// Determines whether the specified validate setting asks for validation.
        /// </summary>
        /// <param name="setting">The validate setting.</param>
        /// <returns><c>true</c> if values must be validated; otherwise, <c>false</c>.</returns>
        private bool ShouldValidate(int setting) {
            // Maps the three-state setting to a bool: -1 falls back to ValidateByDefault, 1 gives
            // true, and 0 or any other value gives false. Example: -1 with ValidateByDefault true
            // gives true, while 0 gives false whatever the default.
            return setting == -1 ? ValidateByDefault : setting == 1;
        }

        /// <summary>
        /// Gets the operation name.
        /// </summary>
        /// <returns>string.</returns>
        public string GetOperationName() {
            // Returns the raw name; unlike GetDisplayName it never substitutes the Title.
            return OperationName;
        }

        /// <summary>
        /// Gets the title or name of the operation.
        /// </summary>
        /// <returns>string.</returns>
        private string GetDisplayName() {
            // Returns Title only when OperationName equals RSBOperation and
            // ValueConverter.b(Title) is false; in every other case the operation name is
            // returned. Example: name orders with title Orders yields orders, while name
            // RSBOperation with title Orders yields Orders. This value appears in usage text,
            // error messages, sheet names, file names and the _opname output.
            return ValueConverter.b(Title) || !(S3FileService.S3Location.StringEquals<string, string>(OperationName, "RSBOperation", 735, 677)) ? OperationName : Title;
        }

        /// <summary>
        /// Loads the inputs, outputs or attributes stored in an item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="kind">input, output or attr.</param>
        private void LoadEntries(FeedData item, string kind) {
            // Chooses the key prefix and the target list from kind; any other kind throws an
            // internal_error RSBException before anything is read from the item.
            ObjectList target = null;
            string path = "info:input";

            if (S3FileService.S3Location.StringEquals<string, string>(kind, "input", 133, 255)) {
                path = "info:input";
                target = Inputs;
            } else if (S3FileService.S3Location.StringEquals<string, string>(kind, "output", 640, 762)) {
                path = "info:output";
                target = Outputs;
            } else if (S3FileService.S3Location.StringEquals<string, string>(kind, "attr", 204, 182)) {
                path = "info:attr";
                target = Attributes;
            } else {
                throw new MelmeTro.RSBException("internal_error", "Invalid Attr type specified in Info.");
            }

            // Each property of the entries is fetched as its own list under the path plus an @
            // suffix. The lists are parallel, so index i in every list belongs to the i-th name,
            // and the names list alone decides how many entries are built.
            ObjectList names = (ObjectList)item.yw(path, false);
            ObjectList descriptions = (ObjectList)item.yw(EventDispatcher.JoinPair<string, string>(path, "@description", 222, 154), false);
            ObjectList defaults = (ObjectList)item.yw(EventDispatcher.JoinPair<string, string>(path, "@default", 532, 592), false);
            ObjectList nullDefaults = (ObjectList)item.yw(EventDispatcher.JoinPair<string, string>(path, "@nulldefault", 890, 830), false);
            ObjectList values = (ObjectList)item.yw(EventDispatcher.JoinPair<string, string>(path, "@value", 956, 1016), false);
            ObjectList sources = (ObjectList)item.yw(EventDispatcher.JoinPair<string, string>(path, "@source", 997, 929), false);
            ObjectList styles = (ObjectList)item.yw(EventDispatcher.JoinPair<string, string>(path, "@style", 845, 777), false);
            ObjectList groups = (ObjectList)item.yw(EventDispatcher.JoinPair<string, string>(path, "@group", 464, 404), false);
            ObjectList dataTypes = (ObjectList)item.yw(EventDispatcher.JoinPair<string, string>(path, "@datatype", 847, 779), false);
            ObjectList others = (ObjectList)item.yw(EventDispatcher.JoinPair<string, string>(path, "@other", 1011, 951), false);
            ObjectList aliases = (ObjectList)item.yw(EventDispatcher.JoinPair<string, string>(path, "@alias", 369, 309), false);
            ObjectList required = (ObjectList)item.yw(EventDispatcher.JoinPair<string, string>(path, "@required", 583, 515), false);

            // A property list that is null or shorter than names leaves that field at its default
            // for the later entries. Example: three names and two descriptions give the third
            // entry no description.
            for (int index = 0; index < names.t(); index++) {
                FilterOptions entry = new FilterOptions();
                // FilterOptions fields are reused here: Separator holds the entry name, Prefix the
                // description, Name the default, Footer the source, Format the style, Suffix the
                // group, Header the data type, Infix other, Extension alias, Quoted required and
                // Items the allowed values.
                entry.Separator = (string)names.v(index);
                if (descriptions != null && descriptions.t() > index) {
                    entry.Prefix = (string)descriptions.v(index);
                }
                if (defaults != null && defaults.t() > index) {
                    entry.Name = (string)defaults.v(index);
                }
                // Runs after the default is read, so nulldefault true wins and turns the default
                // into null, which every renderer treats as no default. WriteInfoElement writes
                // true here for each input whose default is null, beside an empty default.
                if (nullDefaults != null && nullDefaults.t() > index) {
                    entry.Name = S3FileService.S3Location.StringEquals<string, string>((string)nullDefaults.v(index), "true", 218, 160) ? null : entry.Name;
                }
                if (sources != null && sources.t() > index) {
                    entry.Footer = (string)sources.v(index);
                }
                if (styles != null && styles.t() > index) {
                    entry.Format = (string)styles.v(index);
                }
                if (groups != null && groups.t() > index) {
                    entry.Suffix = (string)groups.v(index);
                }
                if (dataTypes != null && dataTypes.t() > index) {
                    entry.Header = (string)dataTypes.v(index);
                }
                if (others != null && others.t() > index) {
                    entry.Infix = (string)others.v(index);
                }
                if (aliases != null && aliases.t() > index) {
                    entry.Extension = (string)aliases.v(index);
                }
                // The flag text is lowered before it is compared with true, so True, TRUE and true
                // all mark the entry required and anything else leaves it optional.
                if (required != null && required.t() > index) {
                    entry.Quoted = S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>((string)required.v(index), 487, 474), "true", 566, 588);
                }
                // The values property is one comma-separated string; it is split on commas and
                // each piece is trimmed and written back at its own index. Example: a, b ,c
                // becomes the three values a, b and c.
                if (values != null && values.t() > index) {
                    string valueList = (string)values.v(index);
                    entry.Items = ValueConverter.di(valueList, ",");
                    for (int valueIndex = 0; valueIndex < entry.Items.t(); valueIndex++) {
                        string value = (string)entry.Items.v(valueIndex);
                        entry.Items.X(value.Trim(), valueIndex);
                    }
                }
                // Entries are added in item order, and every renderer later lists them in that
                // same order.
                target.Add(entry);
            }
        }

        /// <summary>
        /// Builds a spreadsheet row holding a name and a value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <returns>The row.</returns>
        private TextBuffer BuildExcelRow(string name, string value) {
            // Emits one row of two String cells, name then value, each passed through
            // ValueConverter.Q before it goes into the markup. BuildExcelQuery relies on the value
            // sitting in column 2, since its parameter formulas point at C2 of each row.
            TextBuffer row = new TextBuffer();

            row.Append("\n   <Row ss:AutoFitHeight='0'>");
            row.Append("\n    <Cell><Data ss:Type='String'>" + ValueConverter.Q(name) + "</Data></Cell>");
            row.Append("\n    <Cell><Data ss:Type='String'>" + ValueConverter.Q(value) + "</Data></Cell>");
            row.Append("\n   </Row>");

            return row;
        }

        /// <summary>
        /// Builds the plain-text usage information.
        /// </summary>
        /// <returns>string.</returns>
        private string BuildUsageText() {
            // Builds a fixed-width report: a heading, name, description and methods lines, then
            // either the input and output sections or, when data attributes exist, a Data
            // Attributes section only.
            string text = "";
            bool hasOptional = false;
            bool hasRequired = false;
            string requiredText = "";
            string optionalText = "";

            text = EventDispatcher.JoinPair<string, string>(text, "\n\n Usage Info \n", 123, 63);
            text = EventDispatcher.JoinPair<string, string>(text, "-------------\n\n", 282, 350);
            // PadLabel aligns each label in a 20-character column before the colon, so the values
            // of all lines start in the same column.
            text = text + " " + PadLabel("Name") + GetDisplayName() + "\n";
            text = text + " " + PadLabel("Description") + Description + "\n";
            text = text + " " + PadLabel("Methods") + Methods + "\n";

            // An operation with data attributes is described by those alone and its inputs and
            // outputs are not listed; BuildInfoXml and WriteInfoElement make the same split.
            if (Attributes.t() == 0) {
                // One pass sorts inputs into two buffers by Quoted, so required inputs are printed
                // before optional ones whatever their declared order. Each buffer also sets a flag
                // that decides whether its heading is written.
                for (int index = 0; index < Inputs.t(); index++) {
                    FilterOptions input = (FilterOptions)Inputs.v(index);

                    if (!input.Quoted) {
                        optionalText = EventDispatcher.JoinPair<string, string>(optionalText, DescribeAttribute(input), 810, 878);
                        hasOptional = true;
                    } else {
                        hasRequired = true;
                        requiredText = EventDispatcher.JoinPair<string, string>(requiredText, DescribeAttribute(input), 886, 818);
                    }
                }

                // A heading appears only when at least one input fell into that group, so an
                // operation without inputs prints neither section.
                if (hasRequired) {
                    text = EventDispatcher.JoinPair<string, string>(text, "\n Required Input Attributes ", 98, 38);
                    text = EventDispatcher.JoinPair<string, string>(text, "\n---------------------------\n\n", 361, 301);
                    text = EventDispatcher.JoinPair<string, string>(text, requiredText, 842, 782);
                }
                if (hasOptional) {
                    text = EventDispatcher.JoinPair<string, string>(text, "\n Optional Input Attributes ", 183, 243);
                    text = EventDispatcher.JoinPair<string, string>(text, "\n---------------------------\n\n", 330, 270);
                    text = EventDispatcher.JoinPair<string, string>(text, optionalText, 540, 600);
                }

                // The Output Attributes heading is written on the first iteration only, so no
                // heading appears when Outputs is empty.
                for (int index = 0; index < Outputs.t(); index++) {
                    if (index == 0) {
                        text = EventDispatcher.JoinPair<string, string>(text, "\n Output Attributes ", 329, 269);
                        text = EventDispatcher.JoinPair<string, string>(text, "\n-------------------\n\n", 747, 687);
                    }
                    FilterOptions output = (FilterOptions)Outputs.v(index);

                    text = EventDispatcher.JoinPair<string, string>(text, DescribeAttribute(output), 838, 770);
                }
            } else {
                // Same first-iteration heading pattern for the data attributes.
                for (int index = 0; index < Attributes.t(); index++) {
                    if (index == 0) {
                        text = text + "\n Data Attributes ";
                        text = text + "\n-------------------\n\n";
                    }

                    FilterOptions attribute = (FilterOptions)Attributes.v(index);

                    text = text + DescribeAttribute(attribute);
                }
            }

            return text;
        }

        /// <summary>
        /// Builds a spreadsheet with a web query that calls the operation.
        /// </summary>
        /// <param name="item">The item holding the request values.</param>
        /// <param name="suffix">The format suffix of the query url.</param>
        /// <returns>string.</returns>
        private string BuildExcelQuery(FeedData item, string suffix) {
            // Builds a workbook XML document whose web query calls the operation and puts the
            // results into a named range. names and values collect the query parameters in order,
            // and a parameter's position fixes both its sheet row and its parameter number.
            ObjectList names = new ObjectList();
            ObjectList values = new ObjectList();

            int outputCount = Outputs.t();
            string url;
            string postString = "";
            bool first = true;

            // With no declared outputs the result range still spans 10 columns.
            if (outputCount == 0) {
                outputCount = 10;
            }

            // The query URL is ValueConverter.n() followed by ? and the format suffix that
            // HandleRequest chose, @html or @html-x.
            url = AttributeEncoder.JoinText<string, string, string>(ValueConverter.n(), "?", suffix, 'ɿ', 553);

            // Every request value becomes a parameter except names starting with @; a name with
            // several values adds one row for each value.
            ObjectList itemNames = (ObjectList)item.a("*");
            for (int index = 0; index < itemNames.t(); index++) {
                string name = (string)itemNames.v(index);
                if (CertificateCodec2.StartsWithText<string, string>(name, "@", 767, 753)) {
                    continue;
                }

                ObjectList itemValues = (ObjectList)item.yw(name, true);
                for (int valueIndex = 0; valueIndex < itemValues.t(); valueIndex++) {
                    names.Add(name);
                    values.Add((string)itemValues.v(valueIndex));

                    // Pieces are joined with &amp; and quotes are written as &quot; because the
                    // post string sits as element text inside the workbook XML. Example: the first
                    // value of id adds id=[&quot;id1&quot;,&quot;id&quot;].
                    if (!first) {
                        postString = EventDispatcher.JoinPair<string, string>(postString, "&amp;", 203, 143);
                    }
                    string encodedName = ValueConverter.Q(name);
                    postString = postString + encodedName + "=[&quot;" + encodedName + (valueIndex + 1) + "&quot;,&quot;" + encodedName + "&quot;]";
                    first = false;
                }
            }

            // An input is added only when its name gives a StreamInfo through ValueConverter.bj
            // with neither IsReady nor IsClosed set, when it is required or has a default, and
            // when ComputeFlag is false for the names already collected. Its starting cell holds
            // the default, or empty text when there is none.
            for (int index = 0; index < Inputs.t(); index++) {
                FilterOptions input = (FilterOptions)Inputs.v(index);
                StreamInfo info = (StreamInfo)ValueConverter.bj(input.Separator);

                if (info == null || info.IsReady || info.IsClosed) {
                    continue;
                }

                if (input.Quoted || input.Name != null) {
                    if (EnumKeyword.ComputeFlag<object, ArrayList>(names, input.Separator, 250, 165)) {
                        continue;
                    }

                    names.Add(input.Separator);
                    values.Add(input.Name == null ? "" : input.Name);

                    if (!first) {
                        postString = EventDispatcher.JoinPair<string, string>(postString, "&amp;", 270, 330);
                    }
                    string encodedSeparator = ValueConverter.Q(input.Separator);
                    postString = postString + encodedSeparator + "=[&quot;" + encodedSeparator + "&quot;,&quot;" + encodedSeparator + "&quot;]";
                    first = false;
                }
            }

            // the row that receives the results
            int resultRow = names.t() + 4;

            // The workbook is assembled as text: document properties, two styles (s82 bold, s83
            // italic, both with a bottom border), a worksheet named after the display name, the
            // parameter table and the query table.
            TextBuffer text = new TextBuffer();
            text.Append("\n<?xml version='1.0'?>");
            text.Append("\n<?mso-application progid='Excel.Sheet'?>");
            text.Append("\n<Workbook xmlns='urn:schemas-microsoft-com:office:spreadsheet'");
            text.Append("\n xmlns:o='urn:schemas-microsoft-com:office:office'");
            text.Append("\n xmlns:x='urn:schemas-microsoft-com:office:excel'");
            text.Append("\n xmlns:ss='urn:schemas-microsoft-com:office:spreadsheet'");
            text.Append("");
            text.Append("\n <DocumentProperties xmlns='urn:schemas-microsoft-com:office:office'>");
            text.Append("\n  <Author>Exemplar Excel Generator</Author>");
            text.Append("\n  <LastAuthor>Exemplar Excel Generator</LastAuthor>");
            text.Append("\n  <Created>" + ValueConverter.H() + "</Created>");
            text.Append("\n  <Company>Exemplar</Company>");
            text.Append("\n  <Version>12.00</Version>");
            text.Append("\n </DocumentProperties>");
            text.Append("\n <Styles>");
            text.Append("\n  <Style ss:ID='s82'>");
            text.Append("\n   <Borders>");
            text.Append("\n    <Border ss:Position='Bottom' ss:LineStyle='Continuous' ss:Weight='1' />");
            text.Append("\n   </Borders>");
            text.Append("\n   <Font ss:FontName='Calibri' x:Family='Swiss' ss:Size='11' ss:Color='#000000' ss:Bold='1'/>");
            text.Append("\n  </Style>");
            text.Append("\n  <Style ss:ID='s83'>");
            text.Append("\n   <Borders>");
            text.Append("\n    <Border ss:Position='Bottom' ss:LineStyle='Continuous' ss:Weight='1' />");
            text.Append("\n   </Borders>");
            text.Append("\n   <Font ss:FontName='Calibri' x:Family='Swiss' ss:Size='11' ss:Color='#000000' ss:Italic='1'/>");
            text.Append("\n  </Style>");
            text.Append("\n </Styles>");
            text.Append("\n");
            // The sheet name is also the prefix of the named range and of every parameter formula,
            // so all three must use the same GetDisplayName value.
            text.Append("\n <Worksheet ss:Name='" + GetDisplayName() + "'>");
            text.Append("\n  <Names>");
            // The result range is one row at names count plus 4, columns 1 to outputCount.
            // Example: three parameters fill rows 2 to 4 under the heading row, so results land on
            // row 7 in columns 1 to 10 when no outputs are declared.
            text.Append("\n   <NamedRange ss:Name='Exemplar_Result_Range' ss:RefersTo='=" + GetDisplayName() + "!R" + resultRow + "C1:R" + resultRow + "C" + outputCount + "'/>");
            text.Append("\n  </Names>");
            text.Append("\n  <Table ss:ExpandedColumnCount='40' ss:ExpandedRowCount='80' x:FullColumns='1' x:FullRows='1' ss:DefaultRowHeight='15'>");

            // The heading row is written just before the first parameter, so a query without
            // parameters has an empty table. The 25 extra cells carry the italic bordered style
            // across the heading row.
            for (int index = 0; index < names.t(); index++) {
                if (index == 0) {
                    text.Append("\n   <Row ss:AutoFitHeight='0'>");
                    text.Append("\n    <Cell ss:StyleID='s82'><Data ss:Type='String'>Input Parameters</Data></Cell>");
                    text.Append("\n    <Cell ss:StyleID='s83'><Data ss:Type='String'>(Please enable data connections to retrieve data from the service.)</Data></Cell>");
                    for (int cell = 0; cell < 25; cell++) {
                        text.Append("\n    <Cell ss:StyleID='s83'/>");
                    }
                    text.Append("\n   </Row>");
                }

                text.Append(BuildExcelRow((string)names.v(index), (string)values.v(index)));
            }

            text.Append("\n  </Table>");
            // The query table refreshes when the workbook opens, reads the first HTML table
            // returned by the URL and posts postString; its Name matches the named range declared
            // above.
            text.Append("\n  <QueryTable xmlns='urn:schemas-microsoft-com:office:excel'>");
            text.Append("\n   <RefreshOnFileOpen/>");
            text.Append("\n   <Name>Exemplar_Result_Range</Name>");
            text.Append("\n   <AutoFormatFont/>");
            text.Append("\n   <AutoFormatPattern/>");
            text.Append("\n   <QuerySource>");
            text.Append("\n    <QueryType>Web</QueryType>");
            text.Append("\n    <EnableRedirections/>");
            text.Append("\n    <RefreshedInXl9/>");
            text.Append("\n    <URLString x:HRef='" + url + "'/>");
            text.Append("\n    <WebPostString>" + postString + "</WebPostString>");
            text.Append("\n    <HTMLTables>");
            text.Append("\n     <Number>1</Number>");
            text.Append("\n    </HTMLTables>");
            text.Append("\n    <VersionLastEdit>3</VersionLastEdit>");
            text.Append("\n    <VersionLastRefresh>3</VersionLastRefresh>");
            // One Parameter per collected name, numbered from 1 and bound by formula to column 2
            // of row index plus 2, the cell BuildExcelRow filled with that parameter's value.
            // Example: the first parameter is bound to row 2, column 2.
            for (int index = 0; index < names.t(); index++) {
                string name = (string)names.v(index);

                text.Append("\n    <Parameter>");
                text.Append("\n     <Name>" + ValueConverter.Q(name) + (index + 1) + "</Name>");
                text.Append("\n     <SQLType>Character</SQLType>");
                text.Append("\n     <ParameterType>Formula</ParameterType>");
                text.Append("\n     <Formula>" + GetDisplayName() + "!R" + (index + 2) + "C2</Formula>");
                text.Append("\n     <NonDefaultName/>");
                text.Append("\n     <RefreshOnChange/>");
                text.Append("\n    </Parameter>");
            }

            text.Append("\n   </QuerySource>");
            text.Append("\n  </QueryTable>");
            text.Append("\n </Worksheet>");
            text.Append("\n</Workbook>");

            return text.ToString();
        }

        /// <summary>
        /// Builds a mobile page with a form for calling the operation.
        /// </summary>
        /// <returns>string.</returns>
        private string BuildMobilePage() {
            // Builds an HTML page with data-role markup: a header with the title, a description
            // paragraph and a form with one field for each eligible input, split into required and
            // optional groups.
            TextBuffer page = new TextBuffer();

            // Title is used as it is; the display name replaces it only when Title is null.
            string title = Title;
            if (title == null) {
                title = GetDisplayName();
            }

            page.Append(HtmlPageWriter.BuildDocumentHead(title));

            page.Append("<div data-role=\"page\">\n  <div data-role=\"header\">\n");
            page.Append("    <h1>").Append(title).Append("</h1>\n");
            page.Append("  </div>\n");
            page.Append("  <p>").Append(Description).Append("</p>\n");

            TextBuffer required = new TextBuffer();
            TextBuffer optional = new TextBuffer();

            // Inputs are skipped unless ValueConverter.bj gives a StreamInfo with neither IsReady
            // nor IsClosed set, the same test BuildExcelQuery applies. Each field gets an id built
            // from id and its position in Inputs, plus the entry's style, default, description and
            // allowed values.
            for (int index = 0; index < Inputs.t(); index++) {
                FilterOptions input = (FilterOptions)Inputs.v(index);

                object info = ValueConverter.bj(input.Separator);
                if (!(info is StreamInfo) || ((StreamInfo)info).IsReady || ((StreamInfo)info).IsClosed) {
                    continue;
                }

                string field = HtmlPageWriter.BuildFormField(input.Separator, RandomAccessFile.ConcatStrings<object, object>("id", (object)index, '\u0093', 189), input.Format, input.Name, input.Prefix, input.Items);

                // Required fields go straight into the form; optional ones are gathered for a
                // collapsed section placed after them.
                if (input.Quoted) {
                    required.Append(field);
                    continue;
                }
                optional.Append(field);
            }

            // The form posts back to ValueConverter.n() joined with an empty string.
            page.Append("  <form action=\"").Append(EventDispatcher.JoinPair<string, string>(ValueConverter.n(), "", 449, 389)).Append("\" method=\"post\">\n");
            // Each group is written only when it produced at least one field, so an operation
            // without eligible inputs shows only the submit button.
            if (required.Length > 0) {
                page.Append("    <h3>Required Parameters</h3>\n");
                page.Append(required);
            }

            if (optional.Length > 0) {
                page.Append("    <div data-role=\"collapsible\" data-collapsed=\"true\">\n      <h3>Optional Parameters</h3>\n");
                page.Append(optional);
                page.Append("</div>\n");
            }

            page.Append("    <div data-role=\"fieldcontain\">\n      <button type=\"submit\" data-theme=\"a\">Submit</button>\n    </div>\n  </form>\n");

            page.Append(HtmlPageWriter.GetPageFooter());

            return page.ToString();
        }

        /// <summary>
        /// Parses the info element found at the specified location.
        /// </summary>
        /// <param name="url">The location.</param>
        public void LoadFromUrl(string url) {
            // Nothing happens when ValueConverter.b(url) holds, and the current lists stay as they
            // are.
            if (ValueConverter.b(url)) {
                return;
            }

            // Inputs, Outputs and Attributes are replaced before parsing, while Prefixes and
            // Namespaces are not, so namespace entries from an earlier load stay and new ns
            // elements are added after them.
            Inputs = new ObjectList();
            Outputs = new ObjectList();
            Attributes = new ObjectList();

            try {
                // The reader gets this object twice as its callbacks, so each closed element
                // reaches FireEndElement, which reads parserState.Session.currentNode; the session
                // therefore has to be stored before parsing starts. Any exception is swallowed,
                // leaving whatever entries were added before it.
                parserState.Session = new SgmlMarkupReader(this, this);
                parserState.Session.QA(true);
                parserState.Session.H(url);
            } catch (System.Exception) {
            }
        }

        /// <summary>
        /// Parses the specified info element.
        /// </summary>
        /// <param name="xml">The info element or its location.</param>
        public void LoadFromXml(string xml) {
            // Same guard as LoadFromUrl: nothing happens when ValueConverter.b(xml) holds.
            if (ValueConverter.b(xml)) {
                return;
            }

            // Same reset as LoadFromUrl; Prefixes and Namespaces keep earlier entries.
            Inputs = new ObjectList();
            Outputs = new ObjectList();
            Attributes = new ObjectList();

            try {
                parserState.Session = new SgmlMarkupReader(this, this);
                parserState.Session.QA(true);

                // If the string builds an EntryInfo whose o() is true, it is parsed as markup text
                // with ParseText and the method returns. When building or checking the EntryInfo
                // throws, or o() is false, the string goes to Session.H, the call LoadFromUrl
                // makes with a location.
                try {
                    EntryInfo entry = new EntryInfo(xml);
                    if (entry.o()) {
                        parserState.Session.ParseText(xml);
                        return;
                    }
                } catch (System.Exception) {
                }

                parserState.Session.H(xml);
            } catch (System.Exception) {
            }
        }

        /// <summary>
        /// Writes the description in the format requested by the context.
        /// </summary>
        /// <param name="context">The context.</param>
        public void HandleRequest(BusContext context) {
            // Each branch compares context.Options.E with one format name and, on a match, stores
            // the encoded rendering in context.Options.i and returns. Only when no name matches
            // does the method go on to emit info rows.
            if (context.Options.E != null && S3FileService.S3Location.StringEquals<string, string>(context.Options.E, "infocon", 452, 446)) {
                string usage = this.BuildUsageText();
                context.Options.i = CertificateCodec.EncodeDefaultBytes(usage);
                return;
            }

            if (context.Options.E != null && S3FileService.S3Location.StringEquals<string, string>(context.Options.E, "wsdl", 642, 760)) {
                // The WSDL comes from WsdlBuilder, given this description and the item returned by
                // context.PopItem().
                string wsdl = new WsdlBuilder().BuildWsdl(this, context.PopItem());
                context.Options.i = CertificateCodec.EncodeDefaultBytes(wsdl);
                return;
            }

            // The gadget module is XML, so the Content-Type is set when FindItem with an empty
            // name returns an item.
            if (context.Options.E != null && S3FileService.S3Location.StringEquals<string, string>(context.Options.E, "googlegadgetinfo", 978, 936)) {
                string gadget = this.BuildGadgetXml();
                if (context.FindItem("") != null) {
                    context.FindItem("").yO("Content-Type", "application/xml");
                }
                context.Options.i = CertificateCodec.EncodeDefaultBytes(gadget);
                return;
            }

            // Workbook branch: the query URL suffix is @html, or @html-x when ValueConverter.X is
            // true for ex_non_rss. The response is marked as an attachment named after the display
            // name with .xml appended.
            if (context.Options.E != null && S3FileService.S3Location.StringEquals<string, string>(context.Options.E, "iqy", 87, 45)) {
                string suffix = "@html";
                if (ValueConverter.X("ex_non_rss", context.Options)) {
                    suffix = "@html-x";
                }
                string workbook = BuildExcelQuery(context.PopItem(), suffix);
                if (context.FindItem("") != null) {
                    context.FindItem("").yO("Content-Type", "application/vnd.ms-excel");
                    context.FindItem("").yO("Content-Disposition", "attachment; filename=" + GetDisplayName() + ".xml");
                }
                context.Options.i = CertificateCodec.EncodeDefaultBytes(workbook);
                return;
            }

            if (context.Options.E != null && S3FileService.S3Location.StringEquals<string, string>(context.Options.E, "infoxml", 669, 743)) {
                string infoXml = BuildInfoXml();
                context.Options.i = CertificateCodec.EncodeDefaultBytes(infoXml);
                return;
            }

            // JSON output declares a UTF-8 JSON Content-Type before the body is built.
            if (context.Options.E != null && S3FileService.S3Location.StringEquals<string, string>(context.Options.E, "info-j", 791, 877)) {
                context.FindItem("").yO("Content-Type", "application/json;charset=utf-8");
                string json = BuildJsonInfo();
                context.Options.i = CertificateCodec.EncodeDefaultBytes(json);
                return;
            }

            if (context.Options.E != null && S3FileService.S3Location.StringEquals<string, string>(context.Options.E, "phoneinfo", 594, 552)) {
                string page = BuildMobilePage();
                context.Options.i = CertificateCodec.EncodeDefaultBytes(page);
                return;
            }

            // Default path: a non-empty Title wins over the display name, and a non-empty
            // Description wins over a generated Usage information sentence that names the
            // operation.
            string title = "";
            string description = "";
            if (Title != null && !S3FileService.S3Location.StringEquals<string, string>(Title, "", 154, 224)) {
                title = Title;
            } else {
                title = GetDisplayName();
            }
            if (Description != null && !S3FileService.S3Location.StringEquals<string, string>(Description, "", 661, 751)) {
                description = Description;
            } else {
                description = AttributeEncoder.JoinText<string, string, string>("Usage information for the operation ", GetDisplayName(), ".", '\u0086', 208);
            }

            // With ShowNotes set, the description is replaced by the three MissingInfoNotes
            // sentences joined in order, even when a Description exists.
            if (this.ShowNotes) {
                description = "";
                for (int index = 0; index < MissingInfoNotes.Length; index++) {
                    description = AttributeEncoder.JoinText<string, string, string>(description, MissingInfoNotes[index], " ", 'Ĳ', 356);
                }
            }

            // The output item carries the operation-level values; Url and TreatAs can be null here
            // and are passed as they are.
            FeedData output = (FeedData)context.PopOutput();
            output.yO("rss:title", title);
            output.yO("rss:description", description);
            output.yO("info:methods", Methods);
            output.yO("info:keywords", Keywords);
            output.yO("info:url", Url);
            output.yO("info:treatas", TreatAs);
            output.yO("info:properties", Properties);
            output.yO("info:connection", Connection);

            // scope receives the info prefix through yz, the same call BuildSummaryItem makes for
            // each declared prefix, and the same scope is reused for every row below.
            FeedData scope = (FeedData)context.PopScope();
            scope.yz("info", "http://www.exemplar.example/ns?BeldeVio/v2/info");
            // ModeSummary adds one summary row with the operation values ahead of the detail rows;
            // other modes skip it.
            if (Mode == ModeSummary) {
                scope.yO("info:type", "summary");
                scope.yO("info:name", title);
                scope.yO("info:title", title);
                scope.yO("info:description", description);
                scope.yO("info:methods", Methods);
                scope.yO("info:keywords", Keywords);
                scope.yO("info:url", Url);
                scope.yO("info:treatas", TreatAs);
                scope.yO("info:properties", Properties);
                scope.yO("info:connection", Connection);
                context.NotifyResponder(scope);
            }

            // Collects the names written as data rows so the input loop below can skip an input
            // that has the same name.
            ObjectList dataNames = new ObjectList();

            // Metadata for Attributes
            if (Attributes.t() != 0) {
                // Data attribute rows are written in every mode, and only for names that pass
                // ValueConverter.dJ against NameFilter, which is * unless SetNameFilter changed
                // it.
                for (int index = 0; index < Attributes.t(); index++) {
                    scope.qw("info:*");

                    FilterOptions attribute = (FilterOptions)Attributes.v(index);

                    if (!ValueConverter.dJ(attribute.Separator, NameFilter)) {
                        continue;
                    }

                    // Booleans are written as text: required through a literal true or false, and
                    // the key, readonly, normalized and nullable flags through ConcatStrings with
                    // empty text. A null default is written explicitly rather than left out.
                    scope.yO("info:type", "data");
                    scope.yO("info:name", attribute.Separator);
                    dataNames.Add(attribute.Separator);
                    scope.yO("info:datatype", attribute.Header);
                    scope.yO("info:description", attribute.Prefix);
                    scope.yO("info:required", EventDispatcher.JoinPair<string, string>("", attribute.Quoted ? "true" : "false", 645, 705));
                    scope.yO("info:iskey", RandomAccessFile.ConcatStrings<object, object>("", (object)attribute.Recursive, '̀', 814));
                    scope.yO("info:isreadonly", RandomAccessFile.ConcatStrings<object, object>("", (object)attribute.IncludeSubfolders, 'ɚ', 628));
                    scope.yO("info:normalized", RandomAccessFile.ConcatStrings<object, object>("", (object)attribute.Visible, '˚', 756));
                    scope.yO("info:isnullable", RandomAccessFile.ConcatStrings<object, object>("", (object)attribute.Enabled, 'ȇ', 553));
                    scope.yO("info:properties", attribute.Template);
                    scope.yO("info:columnsize", attribute.Label);
                    scope.yO("info:other", attribute.Infix);
                    scope.yO("info:alias", attribute.Extension);
                    scope.yO("info:scale", attribute.LeadingText);
                    scope.yO("info:references", attribute.TrailingText);
                    if (attribute.Items != null && attribute.Items.t() > 0) {
                        scope.yV("info:value", attribute.Items);
                    }
                    if (attribute.Name != null) {
                        scope.yO("info:default", attribute.Name);
                    } else {
                        scope.yO("info:default", null);
                    }

                    // Attributes parsed from the other path are kept in Details and are replayed
                    // here as other:key fields on the same row.
                    for (ListCursor cursor = (ListCursor)attribute.Details.i(); cursor.HasNext(); ) {
                        string key = (string)cursor.Next();
                        string value = (string)attribute.Details.X(key);
                        scope.yO("other:" + key, value);
                    }

                    // Each row goes to the responder before scope is reused for the next one.
                    context.NotifyResponder(scope);
                }
            }

            // Metadata for Data Inputs
            if (this.Mode == ModeSummary || this.Mode == ModeInput) {
                // Inputs are listed in ModeSummary and ModeInput only; an input is skipped when
                // its name fails the NameFilter test or ComputeFlag is true for dataNames.
                for (int index = 0; index < Inputs.t(); index++) {
                    scope.qw("info:*");

                    FilterOptions input = (FilterOptions)Inputs.v(index);

                    if (!ValueConverter.dJ(input.Separator, NameFilter) || EnumKeyword.ComputeFlag<object, ArrayList>(dataNames, input.Separator, 598, 521)) {
                        continue;
                    }

                    scope.yO("info:type", "input");
                    scope.yO("info:name", input.Separator);
                    scope.yO("info:datatype", input.Header);
                    scope.yO("info:description", input.Prefix);
                    scope.yO("info:required", EventDispatcher.JoinPair<string, string>("", input.Quoted ? "true" : "false", 84, 16));
                    scope.yO("info:group", EventDispatcher.JoinPair<string, string>("", input.Suffix, 31, 91));
                    scope.yO("info:source", input.Footer);
                    scope.yO("info:style", input.Format);
                    scope.yO("info:other", input.Infix);
                    scope.yO("info:alias", input.Extension);
                    if (input.Items != null && (input.Items.t() > 0)) {
                        scope.yV("info:value", input.Items);
                    }
                    if (input.Name != null) {
                        scope.yO("info:default", input.Name);
                    } else {
                        scope.yO("info:default", null);
                    }

                    for (ListCursor cursor = (ListCursor)input.Details.i(); cursor.HasNext(); ) {
                        string key = (string)cursor.Next();
                        string value = (string)input.Details.X(key);
                        scope.yO("other:" + key, value);
                    }

                    context.NotifyResponder(scope);
                }
            }

            // Namespaces and outputs are listed only when there are no data attributes, the same
            // split the other renderers make.
            if (Attributes.t() == 0) {
                // Metadata for Namespaces
                if (this.Mode == ModeSummary || this.Mode == ModeNamespace) {
                    // Namespace rows pair Prefixes[i] with Namespaces[i]; FireEndElement always
                    // adds the two together, so the lists have the same length.
                    for (int index = 0; index < Prefixes.t(); index++) {
                        scope.qw("info:*");

                        string prefix = (string)Prefixes.v(index);
                        string uri = (string)this.Namespaces.v(index);
                        scope.yO("info:prefix", prefix);
                        scope.yO("info:namespace", uri);
                        scope.yO("info:type", "namespace");
                        context.NotifyResponder(scope);
                    }
                }

                // Metadata for Output
                if (this.Mode == ModeSummary || this.Mode == ModeOutput) {
                    // Output rows appear in ModeSummary and ModeOutput only and must pass the same
                    // NameFilter test.
                    for (int index = 0; index < Outputs.t(); index++) {
                        int colon = 0;
                        scope.qw("info:*");

                        FilterOptions column = (FilterOptions)Outputs.v(index);

                        if (!ValueConverter.dJ(column.Separator, NameFilter)) {
                            continue;
                        }

                        string prefix = "";
                        string localName = column.Separator;
                        // An output name is split at the colon into prefix and local name; without
                        // a colon the first declared prefix, if any, is used. Example: with
                        // Prefixes [a], price becomes a:price and ns:price keeps prefix ns; with
                        // no prefixes price stays price.
                        if ((colon = ItemFilter.IndexOfChar<string>(localName, ':', 818, 824)) != -1) {
                            prefix = ByteConverter.SubstringRange(localName, 0, colon);
                            localName = ByteConverter.SubstringFrom(localName, colon + 1);
                        } else if (Prefixes.t() > 0) {
                            prefix = (string)Prefixes.v(0);
                        }

                        scope.yO("info:type", "output");
                        scope.yO("info:name", EventDispatcher.JoinPair<string, string>(ConnectionBase.MeasureLength<string>(prefix, 870, 'Ͳ') == 0 ? "" : EventDispatcher.JoinPair<string, string>(prefix, ":", 514, 582), localName, 996, 928));
                        scope.yO("info:datatype", column.Header);
                        scope.yO("info:description", column.Prefix);
                        scope.yO("info:columnsize", column.Label);
                        scope.yO("info:other", column.Infix);
                        scope.yO("info:alias", column.Extension);
                        // The URI is found by scanning Prefixes for an equal prefix and writing
                        // the Namespaces entry at the same index. If the scan ends without a
                        // match, nsIndex equals the count and a fixed anonymous namespace URI is
                        // written instead. The lookup is skipped when ValueConverter.b(prefix)
                        // holds.
                        if (!ValueConverter.b(prefix)) {
                            int nsIndex = 0;
                            for (nsIndex = 0; nsIndex < Prefixes.t(); nsIndex++) {
                                if (S3FileService.S3Location.StringEquals<string, string>(prefix, (string)Prefixes.v(nsIndex), 370, 264)) {
                                    scope.yO("info:ns", (string)this.Namespaces.v(nsIndex));
                                    break;
                                }
                            }
                            if (nsIndex == Prefixes.t()) {
                                scope.yO("info:ns", "http://www.exemplar.example/ns?BeldeVio/v2/anonymous/");
                            }
                        }

                        for (ListCursor cursor = (ListCursor)column.Details.i(); cursor.HasNext(); ) {
                            string key = (string)cursor.Next();
                            string value = (string)column.Details.X(key);
                            scope.yO("other:" + key, value);
                        }

                        context.NotifyResponder(scope);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a gadget module definition for the operation.
        /// </summary>
        /// <returns>string.</returns>
        private string BuildGadgetXml() {
            // Builds a gadget module: fixed size, author, icon and title link in ModulePrefs, one
            // UserPref per input and a Content element pointing at ValueConverter.n() with
            // ?@igoogle appended.
            string height = "600";
            string width = "800";
            string author = "Exemplar Gadget Generator";
            string authorEmail = "info@exemplar.example";
            string scrolling = "true";
            string icon = "http://exemplar.example/favicon.ico";
            string titleUrl = "http://www.exemplar.example";
            string xml = "";
            string href = ValueConverter.n();

            href = EventDispatcher.JoinPair<string, string>(href, "?@igoogle", 712, 652);

            xml = EventDispatcher.JoinPair<string, string>(xml, "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>", 368, 308);
            xml = EventDispatcher.JoinPair<string, string>(xml, "\n\t<Module>", 317, 377);

            xml = xml + "\n\t\t<ModulePrefs title=\"" + Title + "\"";
            xml = xml + "\n\t\t\t title_url=\"" + titleUrl + "\"";
            xml = xml + "\n\t\t\t height=\"" + height + "\"";
            xml = xml + "\n\t\t\t width=\"" + width + "\"";
            xml = xml + "\n\t\t\t author=\"" + author + "\"";
            xml = xml + "\n\t\t\t author_email=\"" + authorEmail + "\"";
            xml = xml + "\n\t\t\t scrolling=\"" + scrolling + "\">";
            xml = xml + "\n\t\t\t<Icon>" + icon + "</Icon>";

            xml = EventDispatcher.JoinPair<string, string>(xml, "\n\t\t</ModulePrefs>", 305, 373);

            // Each input becomes a UserPref named by its Separator and labelled with its
            // description. An input with allowed values becomes an enum whose values are listed as
            // EnumValue children; otherwise its type stays string.
            for (int index = 0; index < Inputs.t(); index++) {
                FilterOptions input = (FilterOptions)Inputs.v(index);

                string dataType = "string";
                string required = "false", enumValues = "";

                if (input.Quoted) {
                    required = "true";
                }
                if (input.Items != null && input.Items.t() > 0) {
                    for (int valueIndex = 0; valueIndex < input.Items.t(); valueIndex++) {
                        object[] parts = new object[4];
                        parts[0] = enumValues;
                        parts[1] = "\n\t\t\t<EnumValue value=\"";
                        parts[2] = input.Items.v(valueIndex);
                        parts[3] = "\"/>";
                        enumValues = SoapResponseWriter.ConcatArgs(parts, 'ǥ', 436);
                    }
                    dataType = "enum";
                }

                string[] prefParts = new string[6];
                prefParts[0] = xml;
                prefParts[1] = "\n\t\t<UserPref name=\"";
                prefParts[2] = input.Separator;
                prefParts[3] = "\" display_name=\"";
                prefParts[4] = input.Prefix;
                prefParts[5] = "\"";
                // The UserPref opening is built from six pieces that start with the XML so far, so
                // the result replaces xml.
                xml = IncludeTag.ConcatenateParts(prefParts, 'ǔ', 'Ƿ');

                xml = xml + " datatype=\"" + dataType + "\"";
                xml = xml + " default_value=\"" + input.Name + "\"";
                // The required attribute is opened here without its closing quote; the branch
                // below closes it either with a quote and > followed by the enum values and a
                // closing UserPref tag, or with a quote and /> for an empty element.
                xml = AttributeEncoder.JoinText<string, string, string>(xml, " required=\"", required, '˴', 674);

                if (ConnectionBase.MeasureLength<string>(enumValues, 988, 'ψ') > 0) {
                    xml = xml + "\">" + enumValues;
                    xml = xml + "\n\t\t</UserPref>";
                } else {
                    xml = EventDispatcher.JoinPair<string, string>(xml, "\"/>", 268, 328);
                }
            }

            // The Content element reuses the width 800 and height 600 given in ModulePrefs.
            string[] contentParts = new string[8];
            contentParts[0] = xml;
            contentParts[1] = "\n\t\t<Content preferred_width=\"";
            contentParts[2] = width;
            contentParts[3] = "\" preferred_height=\"";
            contentParts[4] = height;
            contentParts[5] = "\" type=\"url\" href=\"";
            contentParts[6] = href;
            contentParts[7] = "\"/>";
            xml = string.Concat(contentParts);

            xml = xml + "\n\t</Module>";

            return xml;
        }

        /// <summary>
        /// Fires the characters.
        /// </summary>
        /// <param name="text">The text.</param>
        public void FireCharacters(string text) {
        }
        /// <summary>
        /// Fires the comment.
        /// </summary>
        /// <param name="text">The text.</param>
        public void FireComment(string text) {
        }
        /// <summary>
        /// Fires the end element and reads the attributes of the closed element.
        /// </summary>
        /// <param name="uri">The namespace uri.</param>
        /// <param name="localName">The local name.</param>
        /// <param name="qualifiedName">The qualified name.</param>
        /// <param name="isEmpty">if set to <c>true</c> the element is empty.</param>
        public void FireEndElement(string uri, string localName, string qualifiedName, bool isEmpty) {
            // Called by the reader for each closed element; only the local names info, input,
            // attr, ns and output are handled and every other element is ignored. node is the
            // session's current node, and its bindings are the attributes of the element just
            // closed.
            ConfigNode node = parserState.Session.currentNode as ConfigNode;
            Cookie attribute = null;
            string name = null;
            string value = null;
            string kind = null;

            // Operation 
            if (S3FileService.S3Location.StringEquals<string, string>(localName, "info", 1007, 917)) {
                // Operation attributes: names are lowered first, and desc, url, title, style and
                // prop are prefix tests, so description sets Description and properties sets
                // Properties; link, strict, treatas, keywords, validate, compileoptions and
                // connection must match the whole name. Each match moves straight on to the next
                // attribute.
                for (int index = 0; index < node.bindings.t(); index++) {
                    attribute = (Cookie)node.bindings.v(index);
                    name = ObjectStack.ToLowerText<string>(attribute.GetName(), 123, 70);
                    value = attribute.GetValue();

                    if (CertificateCodec2.StartsWithText<string, string>(name, "desc", 768, 782)) {
                        Description = value;
                        continue;
                    }
                    if (CertificateCodec2.StartsWithText<string, string>(name, "url", 370, 380)) {
                        Url = value;
                        continue;
                    }
                    if (CertificateCodec2.StartsWithText<string, string>(name, "title", 119, 121)) {
                        Title = value;
                        continue;
                    }
                    if (CertificateCodec2.StartsWithText<string, string>(name, "style", 573, 563)) {
                        Style = value;
                        continue;
                    }
                    if (S3FileService.S3Location.StringEquals<string, string>(name, "link", 364, 278)) {
                        Link = value;
                        continue;
                    }
                    // strict and validate read true case-insensitively; validate stores 1 or 0, so
                    // without a validate attribute the setting keeps its -1 start.
                    if (ByteConverter.EqualsIgnoreCase(name, "strict")) {
                        Strict = S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(value, 408, 421), "true", 635, 513);
                        continue;
                    }
                    if (ByteConverter.EqualsIgnoreCase(name, "treatas")) {
                        TreatAs = value;
                        continue;
                    }
                    if (ByteConverter.EqualsIgnoreCase(name, "keywords")) {
                        Keywords = value;
                        continue;
                    }
                    if (CertificateCodec2.StartsWithText<string, string>(name, "prop", 159, 145)) {
                        Properties = value;
                        continue;
                    }
                    if (ByteConverter.EqualsIgnoreCase(name, "validate")) {
                        ValidateSetting = S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(value, 205, 240), "true", 944, 970) ? 1 : 0;
                        continue;
                    }
                    // The compile options string becomes the key/value map kept in
                    // parserState.Settings, which GetCompileOption reads.
                    if (ByteConverter.EqualsIgnoreCase(name, "compileoptions")) {
                        parserState.Settings = ParseCompileOptions(value);
                        continue;
                    }
                    if (ByteConverter.EqualsIgnoreCase(name, "connection")) {
                        Connection = value;
                    }
                }
            }
            // Operation Input
            else if (S3FileService.S3Location.StringEquals<string, string>(localName, "input", 696, 706)) {
                // A new entry per input element. The attribute tests run in order and the first
                // match wins, so an earlier prefix test takes a name before any later test sees
                // it.
                FilterOptions input = new FilterOptions();

                for (int index = 0; index < node.bindings.t(); index++) {
                    attribute = (Cookie)node.bindings.v(index);
                    name = ObjectStack.ToLowerText<string>(attribute.GetName(), 409, 420);
                    value = attribute.GetValue();
                    kind = ObjectStack.ToLowerText<string>(attribute.GetPath(), 951, 906);

                    // Attributes whose path lowers to other go into Details under their name
                    // before any name test, so other:desc does not set the description.
                    if (S3FileService.S3Location.StringEquals<string, string>(kind, "other", 810, 848)) {
                        input.Details.p(name, value);
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "desc", 343, 345)) {
                        input.Prefix = value;
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "nam", 91, 85)) {
                        input.Separator = value;
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "req", 938, 932)) {
                        input.Quoted = S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(value, 796, 801), "true", 350, 292);
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "def", 572, 562)) {
                        input.Name = value;
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "type", 941, 931) && S3FileService.S3Location.StringEquals<string, string>(kind, "xs", 50, 72)) {
                        input.Header = value;
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "value", 907, 901)) {
                        // Allowed values are split on commas, and each piece is passed through
                        // AssemblyNames.M and written back at its index.
                        input.Items = ValueConverter.di(value, ",");
                        for (int valueIndex = 0; valueIndex < input.Items.t(); valueIndex++) {
                            string item = (string)input.Items.v(valueIndex);
                            input.Items.X(AssemblyNames.M<string>(item, 782, 885), valueIndex);
                        }
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "style", 162, 172)) {
                        input.Format = value;
                    } else if (S3FileService.S3Location.StringEquals<string, string>(name, "source", 640, 762) || S3FileService.S3Location.StringEquals<string, string>(name, "src", 959, 965)) {
                        input.Footer = value;
                        object info = ValueConverter.bj(input.Footer);
                        if (info is StreamInfo && !((StreamInfo)info).IsReady && !((StreamInfo)info).IsClosed) {
                            input.Footer = ((StreamInfo)info).Tag;
                        } else {
                            input.Footer = null;
                        }
                    } else if (S3FileService.S3Location.StringEquals<string, string>(name, "group", 161, 219)) {
                        input.Suffix = value;
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "key", 62, 48)) {
                        // key, required and validate read true case-insensitively; validate stores
                        // 1 or 0 in Index, which ShouldValidate combines with the operation
                        // setting.
                        input.Recursive = S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(value, 951, 906), "true", 901, 1023);
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "prop", 728, 726)) {
                        input.Template = value;
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "other", 387, 397)) {
                        input.Infix = value;
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "alias", 641, 655)) {
                        input.Extension = value;
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "validate", 623, 609)) {
                        input.Index = S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(value, 1014, 971), "true", 947, 969) ? 1 : 0;
                    }
                }

                // The finished entry goes to Inputs through c, in document order.
                Inputs.c(input);
            }
            // Operation Attribute
            else if (S3FileService.S3Location.StringEquals<string, string>(localName, "attr", 842, 816)) {
                // attr elements use the same order-dependent tests as input, plus readonly,
                // normalized, isnullable, columnsize, scale and reference; source and group are
                // not read here.
                FilterOptions data = new FilterOptions();

                for (int index = 0; index < node.bindings.t(); index++) {
                    attribute = (Cookie)node.bindings.v(index);
                    name = ObjectStack.ToLowerText<string>(attribute.GetName(), 545, 540);
                    kind = ObjectStack.ToLowerText<string>(attribute.GetPath(), 956, 897);
                    value = attribute.GetValue();

                    if (S3FileService.S3Location.StringEquals<string, string>(kind, "other", 585, 563)) {
                        data.Details.p(name, value);
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "desc", 525, 515)) {
                        data.Prefix = value;
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "nam", 439, 441)) {
                        data.Separator = value;
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "style", 714, 708)) {
                        data.Format = value;
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "req", 632, 630)) {
                        data.Quoted = S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(value, 50, 15), "true", 586, 560);
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "def", 309, 315)) {
                        data.Name = value;
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "type", 527, 513) && S3FileService.S3Location.StringEquals<string, string>(kind, "xs", 664, 738)) {
                        data.Header = value;
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "value", 50, 60)) {
                        data.Items = ValueConverter.di(value, ",");
                        for (int valueIndex = 0; valueIndex < data.Items.t(); valueIndex++) {
                            string item = (string)data.Items.v(valueIndex);
                            data.Items.X(AssemblyNames.M<string>(item, 807, 860), valueIndex);
                        }
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "key", 941, 931)) {
                        // Boolean attributes map onto reused FilterOptions members: key to
                        // Recursive, readonly to IncludeSubfolders, normalized to Visible and
                        // isnullable to Enabled. HandleRequest and BuildRsbInfoXml read them back
                        // under the same names.
                        data.Recursive = S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(value, 399, 434), "true", 153, 227);
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "readonly", 717, 707)) {
                        data.IncludeSubfolders = S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(value, 474, 487), "true", 258, 376);
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "normalized", 411, 405)) {
                        data.Visible = S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(value, 726, 747), "true", 486, 412);
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "isnullable", 474, 468)) {
                        data.Enabled = S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(value, 92, 97), "true", 358, 284);
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "prop", 43, 37)) {
                        data.Template = value;
                    } else if (ByteConverter.EqualsIgnoreCase(name, "columnsize")) {
                        // decimaldigits, numericscale and scale all land in LeadingText, which
                        // BuildRsbInfoXml writes back as scale.
                        data.Label = value;
                    } else if (ByteConverter.EqualsIgnoreCase(name, "decimaldigits") || ByteConverter.EqualsIgnoreCase(name, "numericscale") || ByteConverter.EqualsIgnoreCase(name, "scale")) {
                        data.LeadingText = value;
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "other", 992, 1006)) {
                        data.Infix = value;
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "alias", 33, 47)) {
                        data.Extension = value;
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "reference", 264, 262)) {
                        data.TrailingText = value;
                    } else if (CertificateCodec2.StartsWithText<string, string>(name, "validate", 187, 181)) {
                        data.Index = S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(value, 433, 396), "true", 167, 221) ? 1 : 0;
                    }
                }

                Attributes.c(data);
            }
            // NameSpace Info...
            else if (S3FileService.S3Location.StringEquals<string, string>(localName, "ns", 95, 37)) {
                // Attribute names starting with pref give the prefix and those starting with name
                // give the URI, so both the prefix= form of BuildInfoXml and the pref= form of
                // BuildRsbInfoXml are read back.
                NamespaceDeclaration declaration = new NamespaceDeclaration();
                for (int index = 0; index < node.bindings.t(); index++) {
                    attribute = (Cookie)node.bindings.v(index);
                    name = ObjectStack.ToLowerText<string>(attribute.GetName(), 312, 261);
                    value = attribute.GetValue();

                    if (CertificateCodec2.StartsWithText<string, string>(name, "pref", 477, 467)) {
                        declaration.Prefix = value;
                    } else if (name.StartsWith("name")) {
                        declaration.Uri = value;
                    }
                }
                declaration.GetDeclaration(declaration.Prefix, declaration.Uri);

                // A declaration without a prefix is dropped. When kept, prefix and URI are added
                // together so Prefixes and Namespaces stay aligned by index, which every renderer
                // relies on.
                if (declaration.Prefix != null) {
                    Prefixes.c(declaration.Prefix);
                    Namespaces.c(declaration.Uri);
                }
            }
            // Operation Output
            else if (localName.Equals("output")) {
                // Output elements use the standard string methods: name and group must match the
                // whole lowered name, while desc, type, other and alias are prefix tests; only
                // description, name, type, group, column size, other and alias are kept.
                FilterOptions output = new FilterOptions();

                for (int index = 0; index < node.bindings.t(); index++) {
                    attribute = (Cookie)node.bindings.v(index);
                    name = attribute.GetName().ToLower();
                    kind = attribute.GetPath().ToLower();
                    value = attribute.GetValue();

                    if (kind.Equals("other")) {
                        output.Details.p(name, value);
                    } else if (name.StartsWith("desc")) {
                        output.Prefix = value;
                    } else if (name.Equals("name")) {
                        output.Separator = value;
                    } else if (name.StartsWith("type") && kind.Equals("xs")) {
                        output.Header = value;
                    } else if (name.Equals("group")) {
                        output.Suffix = value;
                    } else if (ByteConverter.EqualsIgnoreCase(name, "columnsize")) {
                        output.Label = value;
                    } else if (name.StartsWith("other")) {
                        output.Infix = value;
                    } else if (name.StartsWith("alias")) {
                        output.Extension = value;
                    }
                }

                // Output entries are added in document order.
                Outputs.c(output);
            }
        }
        /// <summary>
        /// Fires the end prefix mapping.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        public void FireEndPrefixMapping(string prefix) {
        }
        /// <summary>
        /// Fires the error.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="message">The message.</param>
        public void FireError(int code, string message) {
        }
        /// <summary>
        /// Fires the eval entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="value">The value.</param>
        public void FireEvalEntity(string entity, string[] value) {
        }
        /// <summary>
        /// Fires the ignorable whitespace.
        /// </summary>
        /// <param name="text">The text.</param>
        public void FireIgnorableWhitespace(string text) {
        }
        /// <summary>
        /// Fires the meta.
        /// </summary>
        /// <param name="text">The text.</param>
        public void FireMeta(string text) {
        }
        /// <summary>
        /// Fires the pi.
        /// </summary>
        /// <param name="text">The text.</param>
        public void FirePI(string text) {
        }
        /// <summary>
        /// Fires the special section.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="text">The text.</param>
        public void FireSpecialSection(string name, string text) {
        }
        /// <summary>
        /// Fires the start element.
        /// </summary>
        /// <param name="uri">The namespace uri.</param>
        /// <param name="localName">The local name.</param>
        /// <param name="qualifiedName">The qualified name.</param>
        /// <param name="isEmpty">if set to <c>true</c> the element is empty.</param>
        public void FireStartElement(string uri, string localName, string qualifiedName, bool isEmpty) {
        }
        /// <summary>
        /// Fires the start prefix mapping.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <param name="uri">The uri.</param>
        public void FireStartPrefixMapping(string prefix, string uri) {
        }

        /// <summary>
        /// Describes an attribute as text.
        /// </summary>
        /// <param name="entry">The attribute.</param>
        /// <returns>string.</returns>
        private string DescribeAttribute(FilterOptions entry) {
            // Produces a line with the padded name and the description, then optional Allowed
            // Values and Default lines indented by an empty padded label so they start under the
            // description. Example: values a and b give an Allowed Values line listing a, b.
            string text = "";

            text = text + " " + PadLabel(entry.Separator) + entry.Prefix + "\n";
            if (entry.Items != null && entry.Items.t() > 0) {
                text = EventDispatcher.JoinPair<string, string>(text, " " + PadLabel("") + " Allowed Values : ", 415, 483);
                for (int index = 0; index < entry.Items.t(); index++) {
                    if (index != 0) {
                        text = EventDispatcher.JoinPair<string, string>(text, ", ", 634, 574);
                    }
                    text = EventDispatcher.JoinPair<string, string>(text, (string)entry.Items.v(index), 192, 132);
                }
                text = EventDispatcher.JoinPair<string, string>(text, "\n", 252, 184);
            }
            // An empty default still prints a Default line; only a null default leaves it out.
            if (entry.Name != null) {
                text = text + " " + PadLabel("") + " Default : " + entry.Name + "\n";
            }

            return text;
        }

        /// <summary>
        /// Pads a label to a fixed width and appends a colon.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <returns>string.</returns>
        private string PadLabel(string label) {
            // {0,-20} is the .NET composite-format item that left-aligns the label in a
            // 20-character field, and the colon separator follows. Example: Name becomes Name plus
            // 16 spaces, then the colon; a label of 20 or more characters is not shortened, which
            // pushes its value to the right.
            string format = "{0,-20}";
            string padded = EventDispatcher.JoinPair<string, string>(CacheWriteStream.FormatMessage<string, object>(format, label, 182, 146), " : ", 54, 114);

            return padded;
        }

        /// <summary>
        /// Gets the current namespace prefix.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetCurrentPrefix() {
            // Empty until BuildSummaryItem stores the first declared prefix here.
            return CurrentPrefix;
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetDescription() {
            return Description;
        }

        /// <summary>
        /// Gets the inputs.
        /// </summary>
        /// <returns>ObjectList.</returns>
        public ObjectList GetInputs() {
            return Inputs;
        }

        /// <summary>
        /// Gets the namespace uris.
        /// </summary>
        /// <returns>ObjectList.</returns>
        public ObjectList GetNamespaces() {
            return Namespaces;
        }

        /// <summary>
        /// Gets the outputs.
        /// </summary>
        /// <returns>ObjectList.</returns>
        public ObjectList GetOutputs() {
            return Outputs;
        }

        /// <summary>
        /// Gets the namespace prefixes.
        /// </summary>
        /// <returns>ObjectList.</returns>
        public ObjectList GetPrefixes() {
            return Prefixes;
        }

        /// <summary>
        /// Joins the sources of the inputs.
        /// </summary>
        /// <returns>System.String.</returns>
        public string JoinInputSources() {
            // Joins the Footer (source) of each input that does not equal empty text, in input
            // order, with a space through JoinText.
            string sources = "";

            for (int index = 0; index < Inputs.t(); ++index) {
                string source = ((FilterOptions)GetInputs().G(index)).Footer;

                if (!S3FileService.S3Location.StringEquals<string, string>(source, "", 650, 752)) {
                    sources = AttributeEncoder.JoinText<string, string, string>(sources, " ", source, 'ʒ', 708);
                }
            }

            return sources;
        }

        /// <summary>
        /// Builds the item for a data request from the posted values and checks them against the attributes.
        /// </summary>
        /// <param name="input">The request values.</param>
        /// <param name="context">The context.</param>
        /// <returns>The item holding the checked values.</returns>
        public FeedData BuildPostItem(FeedData input, BusContext context) {
            // Builds the accepted values for a data request. Each value may come from posted entry
            // data, from the key path or from the request item, and is checked against the
            // attribute's allowed values and the script validation before it goes into the result;
            // the inputs are applied afterwards through ApplyInputs.
            FeedData output = (FeedData)context.PopOutput();
            FeedData postData = (FeedData)context.GetOrAddItem("_postdata");

            postData.L(true);

            // pathItem is filled by ValueConverter.dE from the odata:path value; its entries later
            // serve as the fallback for key attributes and supply the _defaultVALUE used when a
            // single key has no value.
            FeedData pathItem = new FeedData("pathinfo_item");
            bool fromPath = ValueConverter.dE(output.yC("odata:path", false), pathItem);

            if (fromPath) {
                ValueConverter.b("FormatAsEntry", context.Options);
            }

            bool isJson = false;
            // Posted text is looked for under odata:postdata, then atom:postdata, then
            // json:postdata; isJson is true only when the last of these supplied it, and the text
            // is handed to ValueConverter.V with postData.
            string postText = output.yC("odata:postdata", false);
            if (postText == null) {
                postText = output.yC("atom:postdata", false);
            }
            if (postText == null) {
                postText = output.yC("json:postdata", false);
                isJson = postText != null;
            }
            if (postText != null) {
                ValueConverter.V(context, postData, postText, isJson);
                ValueConverter.b("FormatAsEntry", context.Options);
            }

            FeedData result = new FeedData("info_item");
            ObjectList keys = new ObjectList();

            // Each attribute name, with spaces removed, must give a StreamInfo through
            // ValueConverter.bj, or the request fails with rsb:info_check. Key attributes
            // (Recursive) have their Tag recorded in keys.
            for (int index = 0; index < Attributes.t(); index++) {
                FilterOptions attribute = (FilterOptions)Attributes.v(index);

                StreamInfo info = (StreamInfo)ValueConverter.bj(MelmeTro.BeldeVio.ListFormatters.ReplaceText<string, string, string>(attribute.Separator, " ", "", 421, 'ǥ'));
                if (info == null) {
                    throw new MelmeTro.RSBException("rsb:info_check", "Info could not be processed. An invalid attribute name '" + attribute.Separator + "' was used.");
                }

                if (attribute.Recursive) {
                    keys.Add(info.Tag);
                }

                // Single-value attribute: postData is tried by attribute name, then by info.Tag,
                // then by info.Text, and for a key the path item by Tag; only after that the
                // request item by Tag and Text. The duplicate check below runs even when postData
                // already gave a value, so two request values under the Tag always fail.
                if (!info.IsReady && !info.IsClosed) {
                    string value = postData.yC(attribute.Separator, false);
                    if (value == null) {
                        value = postData.yC(info.Tag, false);
                    }
                    if (value == null) {
                        value = postData.yC(info.Text, false);
                    }
                    if (value == null && attribute.Recursive) {
                        value = pathItem.o(info.Tag);
                    }

                    // More than one request value under the Tag is rejected with an error naming
                    // the data table and the attribute.
                    int count = input.yg(info.Tag, true);
                    if (count > 1) {
                        throw new MelmeTro.RSBException("rsb:info_check", "The data table " + GetDisplayName() + " expects a single value for the attribute '" + attribute.Separator + "'. More than one value was provided.");
                    }

                    if (value == null) {
                        value = input.o(info.Tag);
                    }
                    if (value == null) {
                        value = input.o(info.Text);
                    }

                    if (value != null) {
                        // Allowed-value check: the loop builds the eligible list as it goes and
                        // stops at the first equal value; if it finishes without a match the index
                        // equals the count and the full list is reported. Example: allowed a, b, c
                        // with value b stops at 1; value x reaches 3 and the error lists a, b, c.
                        if ((attribute.Items != null) && (attribute.Items.t() > 0)) {
                            int valueIndex = 0;
                            string eligible = "";

                            for (valueIndex = 0; valueIndex < attribute.Items.t(); valueIndex++) {
                                if (valueIndex != 0) {
                                    eligible = EventDispatcher.JoinPair<string, string>(eligible, ", ", 976, 916);
                                }
                                eligible = EventDispatcher.JoinPair<string, string>(eligible, (string)attribute.Items.v(valueIndex), 487, 419);

                                if (S3FileService.S3Location.StringEquals<string, string>(value, (string)attribute.Items.v(valueIndex), 929, 987)) {
                                    break;
                                }
                            }

                            if (valueIndex == attribute.Items.t()) {
                                throw new MelmeTro.RSBException("rsb:info_check", "The data table " + GetDisplayName() + " expects one of the following as a value for the attribute '" + attribute.Separator + "'. The eligible values are: " + eligible);
                            }
                        }

                        // Validation runs when either the operation setting or the attribute's own
                        // setting asks for it, so a per-attribute 0 cannot turn off an
                        // operation-level 1. A value that contains <script is then rejected.
                        if (ShouldValidate(ValidateSetting) || ShouldValidate(attribute.Index)) {
                            if (MelmeTro.BeldeVio.GetProfile.ContainsText<string, string>(value, "<script", 741, 688)) {
                                throw Wu.P("rsb:info_check", "Invalid input for attribute {0} to operation {1}.", attribute.Separator, GetDisplayName());
                            }
                        }
                    }

                    // The result is stored under info.Tag even when no value was found.
                    result.yV(info.Tag, value);
                } else if (info.IsReady) {
                    ObjectList values = (ObjectList)input.yw(info.Text, true);

                    if (values != null) {
                        for (int valueIndex = 0; valueIndex < values.t(); valueIndex++) {
                            string value = (string)values.G(valueIndex);

                            if (attribute.Items != null && (attribute.Items.t() > 0)) {
                                int itemIndex = 0;
                                string eligible = "";

                                for (itemIndex = 0; itemIndex < attribute.Items.t(); itemIndex++) {
                                    if (itemIndex != 0) {
                                        eligible = EventDispatcher.JoinPair<string, string>(eligible, ", ", 431, 491);
                                    }
                                    eligible = EventDispatcher.JoinPair<string, string>(eligible, (string)attribute.Items.v(itemIndex), 816, 884);

                                    if (S3FileService.S3Location.StringEquals<string, string>(value, (string)attribute.Items.v(itemIndex), 411, 481)) {
                                        break;
                                    }
                                }

                                if (itemIndex == attribute.Items.t()) {
                                    throw new MelmeTro.RSBException("rsb:info_check", "The operation " + GetDisplayName() + " expects one of the following as a value for the attribute '" + attribute.Separator + "'. The eligible values are: " + eligible);
                                }
                            }

                            if (ShouldValidate(ValidateSetting) || ShouldValidate(attribute.Index)) {
                                if (value != null && MelmeTro.BeldeVio.GetProfile.ContainsText<string, string>(value, "<script", 510, 427)) {
                                    throw Wu.P("rsb:info_check", "Invalid input for attribute {0} to operation {1}.", attribute.Separator, GetDisplayName());
                                }
                            }
                        }
                    }

                    result.yV(info.Text, values);
                } else {
                    // An info with IsClosed set but not IsReady is rejected for data attributes.
                    throw new MelmeTro.RSBException("rsb:info_check", "Info could not be processed. An invalid attribute name '" + attribute.Separator + "' was used.");
                }
            }

            // When exactly one key attribute exists and it got no value, the path item's
            // _defaultVALUE fills it; with two or more keys there is no such fallback.
            if (keys.t() == 1 && result.o((string)keys.v(0)) == null) {
                result.yV((string)keys.v(0), pathItem.yC("_defaultVALUE", false));
            }

            // Inputs are applied with a null profile, so stored profile values never fill inputs
            // on this path.
            ApplyInputs(context, result, input, null);
            output.yV("_opname", GetDisplayName());

            // rss:title takes the Title when it has length, otherwise the display name;
            // rss:description is always the Description.
            if (ConnectionBase.MeasureLength<string>(Title, 671, 'ʋ') > 0) {
                output.yO("rss:title", Title);
            } else {
                output.yO("rss:title", GetDisplayName());
            }
            output.yO("rss:description", Description);

            // When output.E gives something other than 0 for rss:link, the existing link is kept.
            // Otherwise Link is written, or ValueConverter.n() with ?@html appended; the appended
            // literal makes that fallback non-empty, so its length test always passes.
            if (output.E("rss:link") == 0) {
                if (Link.Length > 0) {
                    output.yO("rss:link", Link);
                } else {
                    string link = ValueConverter.n() + "?@html";
                    if (link.Length > 0) {
                        output.yO("rss:link", link);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the request values against the inputs and copies them to the result.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="result">The result item.</param>
        /// <param name="input">The request values.</param>
        /// <param name="profile">The profile holding stored values.</param>
        private void ApplyInputs(BusContext context, FeedData result, FeedData input, string profile) {
            // Applies each input to result: one value when neither IsReady nor IsClosed is set, a
            // list when IsReady is set, and a group of names otherwise. An input whose name, with
            // spaces removed, does not give a StreamInfo fails with rsb:info_check.
            for (int index = 0; index < Inputs.t(); index++) {
                FilterOptions entry = (FilterOptions)Inputs.v(index);
                StreamInfo info = ValueConverter.bj(MelmeTro.BeldeVio.ListFormatters.ReplaceText<string, string, string>(entry.Separator, " ", "", 664, '˘')) as StreamInfo;
                if (info == null) {
                    throw Wu.P("rsb:info_check", "The inputs could not be processed. An invalid attribute name '{0}' was used.", entry.Separator);
                }

                if (!info.IsReady && !info.IsClosed) {
                    // Single-value inputs take the first of: exactly one request value under
                    // info.Text, a string stored in the profile under Footer, the default in Name.
                    // A required input with none of these fails, and two or more request values
                    // fail before profile or default are tried.
                    bool found = false;
                    string value = null;

                    if (value == null) {
                        int count = input.yg(info.Text, true);
                        // Only a count of exactly 1 counts as found; a count of 0 moves on to the
                        // profile and default fallbacks.
                        if (count == 1) {
                            found = true;
                            value = input.o(info.Text);

                            if (entry.Items != null && (entry.Items.t() > 0)) {
                                int valueIndex = 0;
                                string eligible = "";

                                for (valueIndex = 0; valueIndex < entry.Items.t(); valueIndex++) {
                                    if (valueIndex != 0) {
                                        eligible = EventDispatcher.JoinPair<string, string>(eligible, ", ", 1005, 937);
                                    }
                                    eligible = EventDispatcher.JoinPair<string, string>(eligible, (string)entry.Items.v(valueIndex), 321, 261);

                                    // Same eligible-list loop as in BuildPostItem; an unmatched
                                    // value reports every allowed value.
                                    if (S3FileService.S3Location.StringEquals<string, string>(value, (string)entry.Items.v(valueIndex), 122, 0)) {
                                        break;
                                    }
                                }

                                if (valueIndex == entry.Items.t()) {
                                    throw Wu.P("rsb:info_check", "The operation {0} expects one of the following as a value for the attribute {1}'. The eligible values are: {2}.", GetDisplayName(), entry.Separator, eligible);
                                }
                            }

                            if (ShouldValidate(ValidateSetting) || ShouldValidate(entry.Index)) {
                                if (value != null && MelmeTro.BeldeVio.GetProfile.ContainsText<string, string>(value, "<script", 215, 130)) {
                                    throw Wu.P("rsb:info_check", "Invalid input for attribute {0} to operation {1}.", entry.Separator, GetDisplayName());
                                }
                            }
                        } else if (count > 1) {
                            throw Wu.P("rsb:info_check", "The operation {0} expects a single value for the attribute {1}. More than one value was provided.", GetDisplayName(), entry.Separator);
                        }
                    }

                    // The profile fallback needs both a source in Footer and a non-null profile;
                    // BuildSummaryItem passes context.Options.C when that is a string, and
                    // BuildPostItem passes null. Only a string result from ProfileStore.GetValue
                    // counts as found.
                    if (!found && !ValueConverter.b(entry.Footer)) {
                        object stored = null;

                        if (profile != null) {
                            ProfileStore store = new ProfileStore(profile);
                            stored = store.GetValue(entry.Footer);
                        }

                        if (stored as string != null) {
                            value = (string)stored;
                            found = true;
                        }
                    }

                    // A null default means there is none; an empty default still counts as found
                    // and is written.
                    if (!found && entry.Name != null) {
                        value = entry.Name;
                        found = true;
                    }

                    if (entry.Quoted && found == false) {
                        throw Wu.P("rsb:info_check", "The attribute {0} is required by {1}.", entry.Separator, GetDisplayName());
                    }

                    // Nothing is written for an optional input that found no value, so result
                    // holds keys only for inputs that got one.
                    if (found == true) {
                        result.yV(info.Text, value);
                    }
                } else if (info.IsReady) {
                    // List inputs: a required input fails when the list is null or empty. Each
                    // value gets the allowed-value and script checks, and the list is stored under
                    // info.Text even when it is null.
                    ObjectList values = (ObjectList)input.yw(info.Text, true);

                    if (entry.Quoted && (values == null || values.t() == 0)) {
                        throw Wu.P("rsb:info_check", "The attribute {0} is required by {1}.", entry.Separator, GetDisplayName());
                    }

                    if (values != null) {
                        for (int valueIndex = 0; valueIndex < values.t(); valueIndex++) {
                            string value = (string)values.G(valueIndex);

                            if (entry.Items != null && entry.Items.t() > 0) {
                                int itemIndex = 0;
                                string eligible = "";

                                for (itemIndex = 0; itemIndex < entry.Items.t(); itemIndex++) {
                                    if (itemIndex != 0) {
                                        eligible = EventDispatcher.JoinPair<string, string>(eligible, ", ", 497, 437);
                                    }
                                    eligible = EventDispatcher.JoinPair<string, string>(eligible, (string)entry.Items.v(itemIndex), 979, 919);

                                    if (S3FileService.S3Location.StringEquals<string, string>(value, (string)entry.Items.v(itemIndex), 599, 557)) {
                                        break;
                                    }
                                }

                                if (itemIndex == entry.Items.t()) {
                                    throw Wu.P("rsb:info_check", "The operation {0} expects one of the following as a value for the attribute {1}. The eligible values are: {2}.", GetDisplayName(), entry.Separator, eligible);
                                }
                            }

                            if (ShouldValidate(ValidateSetting) || ShouldValidate(entry.Index)) {
                                if (value != null && MelmeTro.BeldeVio.GetProfile.ContainsText<string, string>(value, "<script", 389, 464)) {
                                    throw Wu.P("rsb:info_check", "Invalid input for attribute {0} to operation {1}.", entry.Separator, GetDisplayName());
                                }
                            }
                        }
                    }

                    result.yV(info.Text, values);
                } else {
                    // Remaining case: each entry of the list input.yF gives for the Separator is
                    // used as a name and copied with all its values after the same per-value
                    // checks; a required entry needs at least one such name. Script errors here
                    // name the matched name, and the eligible values are joined with line breaks
                    // through JoinText.
                    ObjectList matches = (ObjectList)input.yF(entry.Separator, true);

                    if (entry.Quoted && matches.t() == 0) {
                        throw Wu.P("rsb:info_check", "At least one attribute matching {0} is required to call the operation {1}.", entry.Separator, GetDisplayName());
                    }

                    for (int matchIndex = 0; matchIndex < matches.t(); matchIndex++) {
                        string match = (string)matches.v(matchIndex);
                        ObjectList values = (ObjectList)input.yw(match, true);

                        if (values != null) {
                            for (int valueIndex = 0; valueIndex < values.t(); valueIndex++) {
                                string value = (string)values.G(valueIndex);

                                if (entry.Items != null && entry.Items.t() > 0) {
                                    int itemIndex = 0;
                                    string eligible = "";

                                    for (itemIndex = 0; itemIndex < entry.Items.t(); itemIndex++) {
                                        eligible = AttributeEncoder.JoinText<string, string, string>(eligible, (string)entry.Items.v(itemIndex), "\n", 'ƾ', 488);

                                        if (S3FileService.S3Location.StringEquals<string, string>(value, (string)entry.Items.v(itemIndex), 761, 643)) {
                                            break;
                                        }
                                    }

                                    if (itemIndex == entry.Items.t()) {
                                        throw Wu.P("rsb:info_check", "The operation {0} expects one of the following as a value for the attribute {1}. The eligible values are: {2}.", GetDisplayName(), entry.Separator, eligible);
                                    }
                                }

                                if (ShouldValidate(ValidateSetting) || ShouldValidate(entry.Index)) {
                                    if (value != null && MelmeTro.BeldeVio.GetProfile.ContainsText<string, string>(value, "<script", 7, 82)) {
                                        throw Wu.P("rsb:info_check", "Invalid input for attribute {0} to operation {1}.", match, GetDisplayName());
                                    }
                                }
                            }
                        }

                        result.yV(match, values);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the item for a request from the request values and declares the namespaces.
        /// </summary>
        /// <param name="input">The request values.</param>
        /// <param name="context">The context.</param>
        /// <returns>The item holding the checked values.</returns>
        public FeedData BuildSummaryItem(FeedData input, BusContext context) {
            // Prepares the request item for a call without data attributes: applies the inputs
            // with the profile, fills the rss title, description, link and treatas on the output,
            // and declares the namespaces on scope.
            FeedData scope = (FeedData)context.PopScope();
            FeedData output = (FeedData)context.PopOutput();
            // profile is context.Options.C when that is a string and null otherwise; a null
            // profile turns off the stored-value fallback in ApplyInputs.
            string profile = context.Options.C as string;
            FeedData result = new FeedData("info_item");

            ApplyInputs(context, result, input, profile);

            output.yV("_opname", GetDisplayName());
            if (ConnectionBase.MeasureLength<string>(Title, 294, 'Ĳ') > 0) {
                output.yO("rss:title", Title);
            } else {
                output.yO("rss:title", GetDisplayName());
            }
            output.yO("rss:description", Description);

            // The link fallback here joins nothing onto ValueConverter.n(), unlike the ?@html
            // suffix in BuildPostItem, and writes it only when it has length.
            if (output.E("rss:link") == 0) {
                if (ConnectionBase.MeasureLength<string>(Link, 6, '\u0012') > 0) {
                    output.yO("rss:link", Link);
                } else {
                    string link = EventDispatcher.JoinPair<string, string>(ValueConverter.n(), "", 264, 332);
                    if (ConnectionBase.MeasureLength<string>(link, 693, 'ʡ') > 0) {
                        output.yO("rss:link", link);
                    }
                }
            }

            // treatas is written only when the output has none yet and TreatAs is not null.
            if (output.E("rss:treatas") == 0 && TreatAs != null) {
                output.yO("rss:treatas", TreatAs);
            }

            // Prefixes are declared from last to first so index 0 comes last; it is declared,
            // passed to scope.R and stored in CurrentPrefix. Example: prefixes a, b declare b then
            // a, leaving a as CurrentPrefix; with no prefixes the loop does not run and
            // CurrentPrefix keeps its value.
            for (int index = Prefixes.t() - 1; index >= 0 && index < Prefixes.t(); index--) {
                string prefix = (string)Prefixes.v(index);
                string uri = (string)this.Namespaces.v(index);
                scope.yz(prefix, uri);
                if (index == 0) {
                    scope.R(prefix);
                    CurrentPrefix = prefix;
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the info into an item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void WriteInfoElement(FeedData item) {
            // Writes the description into an item under info:operation keys, the keys the FeedData
            // constructor reads for name, title, description and methods; the rest follows the
            // attributes-or-inputs split of BuildUsageText.
            item.yV("info:operation", OperationName);
            item.yV("info:operation@title", Title);
            item.yV("info:operation@description", Description);
            item.yV("info:operation@methods", Methods);

            if (Attributes.t() == 0) {
                // Prefixes and URIs are copied into new lists and written side by side under
                // info:prefix and info:prefix@ns.
                ObjectList prefixes = new ObjectList();
                ObjectList uris = new ObjectList();

                for (int index = 0; index < Prefixes.t(); index++) {
                    string prefix = (string)Prefixes.v(index);
                    string uri = (string)this.Namespaces.v(index);
                    prefixes.Add(prefix);
                    uris.Add(uri);
                }
                item.yV("info:prefix", prefixes);
                item.yV("info:prefix@ns", uris);

                ObjectList names = new ObjectList();
                ObjectList descriptions = new ObjectList();
                ObjectList defaults = new ObjectList();
                ObjectList sources = new ObjectList();
                ObjectList styles = new ObjectList();
                ObjectList groups = new ObjectList();
                ObjectList types = new ObjectList();
                ObjectList others = new ObjectList();
                ObjectList aliases = new ObjectList();
                ObjectList keys = new ObjectList();
                ObjectList valueLists = new ObjectList();
                ObjectList required = new ObjectList();
                ObjectList nullDefaults = new ObjectList();

                // Each input adds one element to every parallel list, so index i describes the
                // same input in all of them. A null default is written as an empty default with
                // nulldefault true, which LoadEntries turns back into null.
                for (int index = 0; index < Inputs.t(); index++) {
                    FilterOptions input = (FilterOptions)Inputs.v(index);

                    names.Add(input.Separator);
                    descriptions.Add(input.Prefix);
                    if (input.Name == null) {
                        defaults.Add("");
                        nullDefaults.Add("true");
                    } else {
                        defaults.Add(input.Name);
                        nullDefaults.Add("false");
                    }
                    sources.Add(input.Footer);
                    styles.Add(input.Format);
                    groups.Add(input.Suffix);
                    types.Add(input.Header);
                    others.Add(input.Infix);
                    aliases.Add(input.Extension);
                    // The key flag is written as the literal true or false.
                    keys.Add(input.Recursive ? "true" : "false");

                    string valueList = "";
                    if (input.Items != null && (input.Items.t() > 0)) {
                        for (int valueIndex = 0; valueIndex < input.Items.t(); valueIndex++) {
                            if (valueIndex > 0) {
                                valueList = valueList + ",";
                            }
                            valueList = valueList + (string)input.Items.v(valueIndex);
                        }
                    }
                    valueLists.Add(valueList);
                    required.Add(RandomAccessFile.ConcatStrings<object, object>("", (object)input.Quoted, 'ɣ', 589));
                }

                item.yV("info:input@name", names);
                item.yV("info:input@description", descriptions);
                item.yV("info:input@default", defaults);
                item.yV("info:input@nulldefault", nullDefaults);
                item.yV("info:input@source", sources);
                item.yV("info:input@style", styles);
                item.yV("info:input@group", groups);
                item.yV("info:input@ds:type", types);
                item.yV("info:input@other", others);
                item.yV("info:input@alias", aliases);
                item.yV("info:input@key", keys);
                item.yV("info:input@required", required);

                names = new ObjectList();
                types = new ObjectList();
                descriptions = new ObjectList();
                others = new ObjectList();
                aliases = new ObjectList();

                // Outputs are written under info:output with description, datatype, other and
                // alias lists, the keys LoadEntries reads for outputs.
                for (int index = 0; index < Outputs.t(); index++) {
                    FilterOptions output = (FilterOptions)Outputs.v(index);

                    names.Add(output.Separator);
                    descriptions.Add(output.Prefix);
                    types.Add(output.Header);
                    others.Add(output.Infix);
                    aliases.Add(output.Extension);
                }
                item.yV("info:output", names);
                item.yV("info:output@description", descriptions);
                item.yV("info:output@datatype", types);
                item.yV("info:output@other", others);
                item.yV("info:output@alias", aliases);
            } else {
                // With data attributes only the attribute lists are written; inputs, outputs and
                // prefixes are left out of the item.
                ObjectList names = new ObjectList();
                ObjectList descriptions = new ObjectList();
                ObjectList styles = new ObjectList();
                ObjectList types = new ObjectList();
                ObjectList others = new ObjectList();
                ObjectList aliases = new ObjectList();
                ObjectList keys = new ObjectList();
                ObjectList valueLists = new ObjectList();
                ObjectList readOnly = new ObjectList();

                for (int index = 0; index < Attributes.t(); index++) {
                    FilterOptions attribute = (FilterOptions)Attributes.v(index);

                    names.Add(attribute.Separator);
                    descriptions.Add(attribute.Prefix);
                    styles.Add(attribute.Format);
                    types.Add(attribute.Header);
                    others.Add(attribute.Infix);
                    aliases.Add(attribute.Extension);
                    keys.Add(attribute.Recursive ? "true" : "false");
                    readOnly.Add(attribute.IncludeSubfolders ? "true" : "false");

                    string valueList = "";
                    if (attribute.Items != null && (attribute.Items.t() > 0)) {
                        for (int valueIndex = 0; valueIndex < attribute.Items.t(); valueIndex++) {
                            if (valueIndex > 0) {
                                valueList = valueList + ",";
                            }
                            valueList = valueList + (string)attribute.Items.v(valueIndex);
                        }
                    }
                    valueLists.Add(valueList);
                }

                item.yV("info:attr@name", names);
                item.yV("info:attr@description", descriptions);
                item.yV("info:attr@style", styles);
                item.yV("info:attr@xs:type", types);
                item.yV("info:attr@other", others);
                item.yV("info:attr@alias", aliases);
                item.yV("info:attr@key", keys);
                item.yV("info:attr@readonly", readOnly);
            }
        }

        /// <summary>
        /// Builds the info as XML.
        /// </summary>
        /// <returns>string.</returns>
        public string BuildInfoXml() {
            // Produces an info element with rsb and xs namespace declarations and title, methods
            // and description attributes, followed either by ns, input and output children or,
            // when data attributes exist, by attr children only.
            string xml = "";

            xml = "<info xmlns:rsb=\"http://www.exemplar.example/ns?BeldeVio/v2/\" ";
            xml = EventDispatcher.JoinPair<string, string>(xml, "xmlns:xs=\"http://www.w3.org/2001/XMLSchema-instance\" ", 122, 62);

            xml = xml + "title=\"" + Title + "\"";
            xml = xml + " methods=\"" + Methods + "\"";
            xml = xml + " description=\"" + this.GetDescription() + "\">\n";

            if (Attributes.t() == 0) {
                for (int index = 0; index < Prefixes.t(); index++) {
                    string prefix = (string)Prefixes.v(index);
                    string uri = (string)this.Namespaces.v(index);

                    string[] parts = new string[6];
                    parts[0] = xml;
                    parts[1] = "<ns prefix=\"";
                    parts[2] = prefix;
                    parts[3] = "\" name=\"";
                    parts[4] = uri;
                    parts[5] = "\"/>\n";
                    xml = IncludeTag.ConcatenateParts(parts, 'ɂ', 'ɡ');
                }

                for (int index = 0; index < Inputs.t(); index++) {
                    FilterOptions input = (FilterOptions)Inputs.v(index);
                    xml = xml + "<input name=\"" + input.Separator + "\" ";
                    xml = EventDispatcher.JoinPair<string, string>(xml, "description=\"" + ValueConverter.Q(input.Prefix) + "\" ", 483, 551);
                    // Optional attributes are written only when ValueConverter.b is false for the
                    // value, while name, description and required are always present. Every
                    // attribute ends with a space, so the closing /> follows directly.
                    if (!ValueConverter.b(input.Name)) {
                        xml = EventDispatcher.JoinPair<string, string>(xml, "default=\"" + ValueConverter.Q(input.Name) + "\" ", 924, 852);
                    }
                    if (!ValueConverter.b(input.Footer)) {
                        xml = xml + "source=\"" + input.Footer + "\" ";
                    }
                    if (!ValueConverter.b(input.Format)) {
                        xml = EventDispatcher.JoinPair<string, string>(xml, "style=\"" + input.Format + "\" ", 865, 933);
                    }
                    if (!ValueConverter.b(input.Suffix)) {
                        xml = EventDispatcher.JoinPair<string, string>(xml, "group=\"" + input.Suffix + "\" ", 218, 286);
                    }
                    if (!ValueConverter.b(input.Header)) {
                        xml = xml + "xs:type=\"" + input.Header + "\" ";
                    }
                    if (!ValueConverter.b(input.Infix)) {
                        xml = EventDispatcher.JoinPair<string, string>(xml, "other=\"" + input.Infix + "\" ", 291, 359);
                    }
                    if (!ValueConverter.b(input.Extension)) {
                        xml = xml + "alias=\"" + input.Extension + "\" ";
                    }
                    if (input.Recursive) {
                        xml = EventDispatcher.JoinPair<string, string>(xml, "key=\"true\" ", 398, 458);
                    }
                    // Allowed values are joined with commas into one values attribute, the form
                    // that LoadEntries and FireEndElement split again.
                    if (input.Items != null && (input.Items.t() > 0)) {
                        xml = EventDispatcher.JoinPair<string, string>(xml, "values=\"", 570, 638);
                        for (int valueIndex = 0; valueIndex < input.Items.t(); valueIndex++) {
                            if (valueIndex > 0) {
                                xml = EventDispatcher.JoinPair<string, string>(xml, ",", 773, 833);
                            }
                            xml = EventDispatcher.JoinPair<string, string>(xml, (string)input.Items.v(valueIndex), 552, 620);
                        }
                        xml = EventDispatcher.JoinPair<string, string>(xml, "\" ", 773, 833);
                    }
                    // required uses the C# bool text, True or False; FireEndElement lowers it
                    // before comparing with true, so it reads back.
                    xml = xml + "required=\"" + input.Quoted + "\" ";
                    xml = EventDispatcher.JoinPair<string, string>(xml, "/>\n", 99, 39);
                }
                for (int index = 0; index < Outputs.t(); index++) {
                    FilterOptions output = (FilterOptions)Outputs.v(index);
                    xml = EventDispatcher.JoinPair<string, string>(xml, "<output name=\"" + output.Separator + "\" ", 960, 888);
                    if (!ValueConverter.b(output.Header)) {
                        xml = xml + "xs:type=\"" + output.Header + "\" ";
                    }
                    if (!ValueConverter.b(output.Infix)) {
                        xml = xml + "other=\"" + output.Infix + "\" ";
                    }
                    if (!ValueConverter.b(output.Extension)) {
                        xml = EventDispatcher.JoinPair<string, string>(xml, "alias=\"" + output.Extension + "\" ", 775, 843);
                    }
                    xml = EventDispatcher.JoinPair<string, string>(xml, "description=\"" + output.Prefix + "\"/>\n", 649, 717);
                }
            } else {
                for (int index = 0; index < Attributes.t(); index++) {
                    FilterOptions attribute = (FilterOptions)Attributes.v(index);
                    // Attribute children carry columnsize but no required, default or readonly
                    // fields.
                    xml = EventDispatcher.JoinPair<string, string>(xml, "<attr name=\"" + ValueConverter.Q(attribute.Separator) + "\" ", 561, 493);
                    xml = EventDispatcher.JoinPair<string, string>(xml, "description=\"" + ValueConverter.Q(attribute.Prefix) + "\" ", 858, 926);
                    if (!ValueConverter.b(attribute.Format)) {
                        xml = EventDispatcher.JoinPair<string, string>(xml, "style=\"" + attribute.Format + "\" ", 575, 643);
                    }
                    if (!ValueConverter.b(attribute.Header)) {
                        xml = xml + "xs:type=\"" + attribute.Header + "\" ";
                    }
                    if (!ValueConverter.b(attribute.Label)) {
                        xml = EventDispatcher.JoinPair<string, string>(xml, "columnsize=\"" + attribute.Label + "\" ", 457, 389);
                    }
                    if (!ValueConverter.b(attribute.Infix)) {
                        xml = xml + "other=\"" + attribute.Infix + "\" ";
                    }
                    if (!ValueConverter.b(attribute.Extension)) {
                        xml = EventDispatcher.JoinPair<string, string>(xml, "alias=\"" + attribute.Extension + "\" ", 844, 776);
                    }
                    if (attribute.Recursive) {
                        xml = xml + "key=\"true\" ";
                    }
                    if (attribute.Items != null && (attribute.Items.t() > 0)) {
                        xml = xml + "values=\"";
                        for (int valueIndex = 0; valueIndex < attribute.Items.t(); valueIndex++) {
                            if (valueIndex > 0) {
                                xml = xml + ",";
                            }
                            xml = xml + ValueConverter.Q((string)attribute.Items.v(valueIndex));
                        }
                        xml = xml + "\" ";
                    }
                    xml = xml + "/>\n";
                }
            }
            xml = xml + "</info>";

            return xml;
        }

        /// <summary>
        /// Builds the info as JSON.
        /// </summary>
        /// <returns>string.</returns>
        public string BuildJsonInfo() {
            // Builds a JSON object with name (taken from Title), description, methods, attrs,
            // inputs and outputs; every string passes through TextHelpers.EscapeJsonString.
            string json = "{\"name\":\"" + TextHelpers.EscapeJsonString(Title) + "\",";
            json = EventDispatcher.JoinPair<string, string>(json, "\"description\":\"" + TextHelpers.EscapeJsonString(this.GetDescription()) + "\",", 346, 414);
            json = EventDispatcher.JoinPair<string, string>(json, "\"methods\":[", 515, 583);

            // Methods is split on commas by CertificateCodec.SplitText, and each piece becomes one
            // string in the methods array.
            string[] methods = CertificateCodec.SplitText(Methods, ",", true, false);
            for (int index = 0; index < methods.Length; index++) {
                if (index > 0) {
                    json = EventDispatcher.JoinPair<string, string>(json, ",", 605, 537);
                }
                json = json + "\"" + TextHelpers.EscapeJsonString(methods[index]) + "\"";
            }

            json = EventDispatcher.JoinPair<string, string>(json, "],", 999, 931);
            json = EventDispatcher.JoinPair<string, string>(json, "\"attrs\": [", 901, 961);

            FilterOptions entry = null;

            // Arrays get a comma before each element after the first, so an empty list gives an
            // empty array.
            for (int index = 0; index < Attributes.t(); index++) {
                if (index > 0) {
                    json = EventDispatcher.JoinPair<string, string>(json, ",", 128, 196);
                }
                entry = (FilterOptions)Attributes.v(index);

                json = json + "{\"name\":\"" + TextHelpers.EscapeJsonString(entry.Separator) + "\"";
                json = json + ",\"description\":\"" + TextHelpers.EscapeJsonString(entry.Prefix) + "\"";
                json = json + ",\"alias\":\"" + TextHelpers.EscapeJsonString(entry.Extension) + "\"";
                json = json + ",\"key\":" + (entry.Recursive ? "true" : "false");
                json = json + ",\"type\":\"" + TextHelpers.EscapeJsonString(entry.Header) + "\"";

                if (entry.Items != null && (entry.Items.t() > 0)) {
                    json = EventDispatcher.JoinPair<string, string>(json, ",\"values\": [", 609, 549);
                    for (int valueIndex = 0; valueIndex < entry.Items.t(); valueIndex++) {
                        if (valueIndex > 0) {
                            json = EventDispatcher.JoinPair<string, string>(json, ",", 335, 267);
                        }
                        json = json + "\"" + TextHelpers.EscapeJsonString((string)entry.Items.v(valueIndex)) + "\"";
                    }
                    json = EventDispatcher.JoinPair<string, string>(json, "]", 983, 915);
                }

                json = EventDispatcher.JoinPair<string, string>(json, "}", 1000, 940);
            }

            json = EventDispatcher.JoinPair<string, string>(json, "],", 294, 354);
            json = EventDispatcher.JoinPair<string, string>(json, "\"inputs\": [", 439, 499);

            for (int index = 0; index < Inputs.t(); index++) {
                if (index > 0) {
                    json = EventDispatcher.JoinPair<string, string>(json, ",", 264, 332);
                }
                entry = (FilterOptions)Inputs.v(index);

                json = json + "{\"name\":\"" + TextHelpers.EscapeJsonString(entry.Separator) + "\"";
                json = json + ",\"description\":\"" + TextHelpers.EscapeJsonString(entry.Prefix) + "\"";
                json = json + ",\"default\":\"" + TextHelpers.EscapeJsonString(entry.Name) + "\"";
                json = json + ",\"source\":\"" + TextHelpers.EscapeJsonString(entry.Footer) + "\"";
                json = json + ",\"alias\":\"" + TextHelpers.EscapeJsonString(entry.Extension) + "\"";
                // key is a bare JSON boolean while required is a quoted string, so a consumer has
                // to read the two differently.
                json = json + ",\"key\":" + (entry.Recursive ? "true" : "false");
                json = json + ",\"required\":\"" + (entry.Quoted ? "true" : "false") + "\"";
                json = json + ",\"type\":\"" + TextHelpers.EscapeJsonString(entry.Header) + "\"";

                if (entry.Items != null && (entry.Items.t() > 0)) {
                    json = EventDispatcher.JoinPair<string, string>(json, ",\"values\": [", 349, 281);
                    for (int valueIndex = 0; valueIndex < entry.Items.t(); valueIndex++) {
                        if (valueIndex > 0) {
                            json = EventDispatcher.JoinPair<string, string>(json, ",", 493, 425);
                        }
                        json = json + "\"" + TextHelpers.EscapeJsonString((string)entry.Items.v(valueIndex)) + "\"";
                    }
                    json = EventDispatcher.JoinPair<string, string>(json, "]", 494, 426);
                }

                json = EventDispatcher.JoinPair<string, string>(json, "}", 173, 233);
            }

            json = json + "],";
            json = json + "\"outputs\": [";

            for (int index = 0; index < Outputs.t(); index++) {
                if (index > 0) {
                    json = json + ",";
                }
                entry = (FilterOptions)Outputs.v(index);

                json = json + "{\"name\":\"" + TextHelpers.EscapeJsonString(entry.Separator) + "\"";
                json = json + ",\"description\":\"" + TextHelpers.EscapeJsonString(entry.Prefix) + "\"";
                json = json + ",\"alias\":\"" + TextHelpers.EscapeJsonString(entry.Extension) + "\"";
                json = json + ",\"type\":\"" + TextHelpers.EscapeJsonString(entry.Header) + "\"";
                json = json + "}";
            }

            json = json + "]";
            json = json + "}";

            return json;
        }

        /// <summary>
        /// Builds the info as an rsb:info element.
        /// </summary>
        /// <returns>string.</returns>
        public string BuildRsbInfoXml() {
            // Produces an rsb:info element with each operation setting that is present, then ns,
            // input, attr and output children. Unlike BuildInfoXml it writes attributes and inputs
            // together and adds properties, validate and the extra attribute fields, using the
            // names FireEndElement reads.
            string xml = "";

            xml = "<rsb:info ";
            if (!ValueConverter.b(Title)) {
                xml = xml + "title=\"" + Title + "\" ";
            }
            if (!ValueConverter.b(Description)) {
                xml = xml + "description=\"" + Description + "\" ";
            }
            if (!ValueConverter.b(Url)) {
                xml = xml + "url=\"" + Url + "\" ";
            }
            if (!ValueConverter.b(Style)) {
                xml = xml + "style=\"" + Style + "\" ";
            }
            if (!ValueConverter.b(Link)) {
                xml = xml + "link=\"" + Link + "\" ";
            }
            if (Strict == true) {
                xml = EventDispatcher.JoinPair<string, string>(xml, "strict=\"true\" ", 577, 517);
            }
            if (!ValueConverter.b(TreatAs)) {
                xml = xml + "treatas=\"" + TreatAs + "\" ";
            }
            if (!ValueConverter.b(Keywords)) {
                xml = xml + "keywords=\"" + Keywords + "\" ";
            }
            if (!ValueConverter.b(Properties)) {
                xml = xml + "properties=\"" + Properties + "\" ";
            }
            if (!ValueConverter.b(Connection)) {
                xml = xml + "connection=\"" + Connection + "\" ";
            }
            // validate is written only when it was set, as true for 1 and false for 0, so -1 comes
            // back as absent when parsed again.
            if (ValidateSetting != -1) {
                xml = xml + "validate=\"" + (ValidateSetting == 1 ? "true" : "false") + "\" ";
            }
            xml = EventDispatcher.JoinPair<string, string>(xml, ">\n", 4, 64);

            for (int index = 0; index < Prefixes.t(); index++) {
                string prefix = (string)Prefixes.v(index);
                string uri = (string)this.Namespaces.v(index);

                string[] parts = new string[6];
                parts[0] = xml;
                // ns uses the pref attribute, which FireEndElement reads because it accepts any
                // name starting with pref.
                parts[1] = "<ns pref=\"";
                parts[2] = prefix;
                parts[3] = "\" name=\"";
                parts[4] = uri;
                parts[5] = "\"/>\n";
                xml = IncludeTag.ConcatenateParts(parts, '͍', 'ͮ');
            }

            for (int index = 0; index < Inputs.t(); index++) {
                FilterOptions input = (FilterOptions)Inputs.v(index);
                xml = xml + "<input name=\"" + input.Separator + "\" ";
                xml = xml + "description=\"" + ValueConverter.Q(input.Prefix) + "\" ";
                if (!ValueConverter.b(input.Name)) {
                    xml = xml + "default=\"" + ValueConverter.Q(input.Name) + "\" ";
                }
                if (!ValueConverter.b(input.Footer)) {
                    xml = xml + "source=\"" + input.Footer + "\" ";
                }
                if (!ValueConverter.b(input.Format)) {
                    xml = xml + "style=\"" + input.Format + "\" ";
                }
                if (!ValueConverter.b(input.Suffix)) {
                    xml = xml + "group=\"" + input.Suffix + "\" ";
                }
                if (!ValueConverter.b(input.Header)) {
                    xml = xml + "xs:type=\"" + input.Header + "\" ";
                }
                if (!ValueConverter.b(input.Infix)) {
                    xml = xml + "other=\"" + input.Infix + "\" ";
                }
                if (!ValueConverter.b(input.Extension)) {
                    xml = xml + "alias=\"" + input.Extension + "\" ";
                }
                if (!ValueConverter.b(input.Template)) {
                    xml = xml + "properties=\"" + input.Template + "\" ";
                }
                if (input.Recursive) {
                    xml = EventDispatcher.JoinPair<string, string>(xml, "key=\"true\" ", 272, 340);
                }
                // Per-entry validate follows the same rule on Index: -1 is left out, 1 is true and
                // anything else false.
                if (input.Index != -1) {
                    xml = xml + "validate=\"" + (input.Index == 1 ? "true" : "false") + "\" ";
                }
                if (input.Items != null && (input.Items.t() > 0)) {
                    xml = EventDispatcher.JoinPair<string, string>(xml, "values=\"", 284, 344);
                    for (int valueIndex = 0; valueIndex < input.Items.t(); valueIndex++) {
                        if (valueIndex > 0) {
                            xml = EventDispatcher.JoinPair<string, string>(xml, ",", 46, 106);
                        }
                        xml = EventDispatcher.JoinPair<string, string>(xml, (string)input.Items.v(valueIndex), 795, 863);
                    }
                    xml = EventDispatcher.JoinPair<string, string>(xml, "\" ", 503, 435);
                }
                // required is written as True or False; FireEndElement lowers it before comparing
                // with true.
                xml = xml + "required=\"" + (input.Quoted ? "True" : "False") + "\" ";
                xml = EventDispatcher.JoinPair<string, string>(xml, "/>\n", 742, 674);
            }

            for (int index = 0; index < Attributes.t(); index++) {
                FilterOptions attribute = (FilterOptions)Attributes.v(index);
                xml = xml + "<attr name=\"" + ValueConverter.Q(attribute.Separator) + "\" ";
                xml = xml + "description=\"" + ValueConverter.Q(attribute.Prefix) + "\" ";
                if (!ValueConverter.b(attribute.Format)) {
                    xml = xml + "style=\"" + attribute.Format + "\" ";
                }
                if (!ValueConverter.b(attribute.Header)) {
                    xml = xml + "xs:type=\"" + attribute.Header + "\" ";
                }
                if (!ValueConverter.b(attribute.Infix)) {
                    xml = xml + "other=\"" + attribute.Infix + "\" ";
                }
                if (!ValueConverter.b(attribute.Extension)) {
                    xml = xml + "alias=\"" + attribute.Extension + "\" ";
                }
                if (!ValueConverter.b(attribute.Template)) {
                    xml = xml + "properties=\"" + attribute.Template + "\" ";
                }
                if (!ValueConverter.b(attribute.Label)) {
                    xml = xml + "columnsize=\"" + attribute.Label + "\" ";
                }
                if (!ValueConverter.b(attribute.LeadingText)) {
                    xml = xml + "scale=\"" + attribute.LeadingText + "\" ";
                }
                if (!ValueConverter.b(attribute.TrailingText)) {
                    xml = xml + "reference=\"" + attribute.TrailingText + "\" ";
                }
                if (!ValueConverter.b(attribute.Name)) {
                    xml = xml + "default=\"" + ValueConverter.Q(attribute.Name) + "\" ";
                }
                if (attribute.Recursive) {
                    xml = EventDispatcher.JoinPair<string, string>(xml, "key=\"true\" ", 233, 173);
                }
                if (attribute.IncludeSubfolders) {
                    xml = EventDispatcher.JoinPair<string, string>(xml, "readonly=\"true\" ", 461, 393);
                }
                if (attribute.Items != null && (attribute.Items.t() > 0)) {
                    xml = EventDispatcher.JoinPair<string, string>(xml, "values=\"", 596, 528);
                    for (int valueIndex = 0; valueIndex < attribute.Items.t(); valueIndex++) {
                        if (valueIndex > 0) {
                            xml = EventDispatcher.JoinPair<string, string>(xml, ",", 1001, 941);
                        }
                        xml = EventDispatcher.JoinPair<string, string>(xml, ValueConverter.Q((string)attribute.Items.v(valueIndex)), 154, 222);
                    }
                    xml = EventDispatcher.JoinPair<string, string>(xml, "\" ", 912, 980);
                }
                xml = xml + "required=\"" + (attribute.Quoted ? "True" : "False") + "\" ";
                xml = xml + "/>\n";
            }

            for (int index = 0; index < Outputs.t(); index++) {
                FilterOptions output = (FilterOptions)Outputs.v(index);
                // Outputs also carry group and columnsize, which FireEndElement reads back for
                // output elements.
                xml = xml + "<output name=\"" + output.Separator + "\" ";
                if (!ValueConverter.b(output.Header)) {
                    xml = xml + "xs:type=\"" + output.Header + "\" ";
                }
                if (!ValueConverter.b(output.Suffix)) {
                    xml = xml + "group=\"" + output.Suffix + "\" ";
                }
                if (!ValueConverter.b(output.Label)) {
                    xml = xml + "columnsize=\"" + output.Label + "\" ";
                }
                if (!ValueConverter.b(output.Infix)) {
                    xml = xml + "other=\"" + output.Infix + "\" ";
                }
                if (!ValueConverter.b(output.Extension)) {
                    xml = xml + "alias=\"" + output.Extension + "\" ";
                }
                xml = xml + "description=\"" + output.Prefix + "\"/>\n";
            }

            xml = xml + "</rsb:info>";
            return xml;
        }

        /// <summary>
        /// Parses the compile options.
        /// </summary>
        /// <param name="options">The options, as key=value pairs separated by semicolons.</param>
        /// <returns>Key=value pairs</returns>
        private PropertyMap<string, string> ParseCompileOptions(string options) {
            // Parses key=value pairs separated by semicolons into a map with lowered keys. When
            // ValueConverter.b(options) holds the result is null, which GetCompileOption treats as
            // having no options at all.
            if (!ValueConverter.b(options)) {
                PropertyMap<string, string> result = new PropertyMap<string, string>();
                string[] parts = (string[])ByteConverter.SplitStringArray(options, ";");

                for (int index = 0; index < parts.Length; index++) {
                    string part = parts[index];
                    if (!ValueConverter.b(part)) {
                        string key = "";
                        string value = "";

                        // Parts without = are dropped; the key is the text before the first = and
                        // the value the text after it, each passed through AssemblyNames.M.
                        // Example: A=1;b=;c gives a with 1 and b with empty text, and c is
                        // ignored.
                        int separator = ItemFilter.IndexOfChar<string>(part, '=', 904, 898);
                        if (separator > -1) {
                            key = AssemblyNames.M<string>(ByteConverter.SubstringRange(part, 0, separator), 640, 763);
                            if (separator + 1 < ConnectionBase.MeasureLength<string>(part, 757, 'ˡ')) {
                                value = AssemblyNames.M<string>(ByteConverter.SubstringFrom(part, separator + 1), 472, 419);
                            }
                            result.t(ObjectStack.ToLowerText<string>(key, 206, 243), value);
                        }
                    }
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets a compile option.
        /// </summary>
        /// <param name="name">The option name.</param>
        /// <returns>string.</returns>
        public string GetCompileOption(string name) {
            string value;
            // The name is lowered before lookup, like the keys stored by ParseCompileOptions, so
            // lookups ignore case; a null map, a name for which ValueConverter.b holds, or an
            // absent key all give null.
            if (parserState.Settings != null && !ValueConverter.b(name) && AesDecryptStream.TableHasKey<object, System.Collections.Hashtable>(parserState.Settings, ObjectStack.ToLowerText<string>(name, 132, 185), 'Ƀ', 616)) {
                value = parserState.Settings.t(ObjectStack.ToLowerText<string>(name, 361, 340));
            } else {
                value = null;
            }
            return value;
        }

        /// <summary>
        /// Gets a compile option or a default value.
        /// </summary>
        /// <param name="name">The option name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>string.</returns>
        public string GetCompileOptionOrDefault(string name, string defaultValue) {
            // Only a null lookup falls back to the default; an option set to empty text returns
            // that empty text.
            string value = GetCompileOption(name);
            return value == null ? defaultValue : value;
        }

        /// <summary>
        /// For the use of batch operations to indicate what output format should be used.
        /// </summary>
        /// <param name="mode">The mode.</param>
        public void SetMode(int mode) {
            // HandleRequest compares Mode with ModeSummary, ModeInput, ModeNamespace and
            // ModeOutput to choose which rows to emit; any other value still gets the data
            // attribute rows.
            Mode = mode;
        }

        /// <summary>
        /// Sets the filter for the attribute names to describe.
        /// </summary>
        /// <param name="filter">The filter.</param>
        public void SetNameFilter(string filter) {
            // HandleRequest passes each name with this filter to ValueConverter.dJ; the initial
            // value is *.
            NameFilter = filter;
        }

        /// <summary>
        /// Sets the methods when a value is given.
        /// </summary>
        /// <param name="methods">The methods.</param>
        public void SetMethods(string methods) {
            // Null or empty methods are ignored and the current value stays, so a caller can pass
            // an unset value without clearing Methods.
            if (methods != null && !S3FileService.S3Location.StringEquals<string, string>(methods, "", 647, 765)) {
                Methods = methods;
            }
        }

        /// <summary>
        /// Gets the methods.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetMethods() {
            return Methods;
        }
    }
}
