/*
 * Collects an operation's metadata from a parsed definition and renders it for clients in several
 * formats, and also checks request values against that metadata. ParseDefinition runs a
 * DefinitionParser with this object as handler, and OnElement fills the Inputs, Outputs and
 * Attributes lists and the paired namespace prefix and URI lists. HandleRequest reads
 * outputOptions.N and produces one of these: a usage text, a WSDL, a gadget module, a spreadsheet
 * web query, an info XML, an HTML form, or a stream of info records on the output item.
 * BuildPostDataResponse and BuildOperationElement validate request values through update, gather
 * them into a new "info_item", and set the rss title, description and link on the context item.
 * Every method reads the lists that ParseDefinition fills, so the definition has to be parsed
 * before any output is built.
 */
using System;
namespace App.Metadata {
internal sealed class OperationExporter : OperationBase
{
/// <summary>
/// Counter that BuildOperationElement resets and raises once per registered namespace; GetSortIndex
/// returns its value from the last such call.
/// </summary>
private int tableRecs = 0;
/// <summary>
/// Pattern used as the name filter in getIQYString (FindNames) and in every record loop of
/// HandleRequest (MatchesIgnoreCase).
/// </summary>
internal string WildcardToken = "*";
internal ObjectList Inputs = null;// list of Info objects
internal ObjectList Outputs = null;// list of Info objects
internal ObjectList Attributes = null;// list of Info objects

/// <summary>
/// NamespacePrefixes and NamespaceUris are parallel lists, and index i of one belongs with index i
/// of the other. OnElement adds to both together, so they keep the same length, and every reader
/// looks them up by the same index.
/// </summary>
internal ObjectList NamespacePrefixes = null;// list of strings
internal ObjectList NamespaceUris = null;// list of strings
public string Title = "";// result title
internal string LinkUrl = "";// link to some additional information
internal string OperationName = "";// operation or method
internal string Keywords = "";
/// <summary>
/// Set by BuildOperationElement while it registers namespaces and returned by GetPrefix.
/// </summary>
internal string CurrentPrefix = "";
internal string Description = "";// result description
internal string Style = "";
/// <summary>
/// Unlike the other text fields this starts as null; BuildOperationElement writes rss:treatas only
/// when it is non-null and the root item has no such attribute yet.
/// </summary>
internal string TreatAs = null;
internal string Url = null;
internal string SupportedMethods = "";// method type operation, table
internal string PropertiesText = "";// operation properties
/// <summary>
/// Compared against ModeSummary, ModeInputs, ModeOutputs and ModeAttributes in HandleRequest to
/// choose which info records are emitted; the default 0 equals ModeSummary, which emits every kind.
/// </summary>
internal int ExportMode = 0;
/// <summary>
/// Set from an "info" element's strict attribute, and true only when the value equals "true"
/// ignoring case.
/// </summary>
internal bool IsStrict = false;
/// <summary>
/// When true, HandleRequest replaces the description in its record output with the joined
/// EmptyInfoMessages.
/// </summary>
public bool UseRsbInfoText = false;

/// <summary>
/// OnElement reads the current node from this parser's cpa, so ParseDefinition replaces it with a
/// parser bound to this object before parsing starts.
/// </summary>
private DefinitionParser _sp = new DefinitionParser(null,new Object()  );

    /// <summary>
    /// Creates every list empty so that all rendering methods can loop over them before a
    /// definition is parsed. ParseDefinition later replaces Inputs, Outputs and Attributes but
    /// keeps the namespace lists built here.
    /// </summary>
    public OperationExporter(string name) : base() {
          Inputs = new ObjectList();
          Outputs = new ObjectList();
          Attributes = new ObjectList();
          NamespacePrefixes = new ObjectList();
          NamespaceUris = new ObjectList();
          OperationName = name;
      }

/// <summary>
/// Builds one spreadsheet row with two string cells, the name and the value, both XML-escaped.
/// getIQYString writes one such row per query parameter, below the header row.
/// </summary>
private TextBuilder getTableInfo(string c, string d) {
       TextBuilder t = new TextBuilder();

       t.uk("\n   <Row ss:AutoFitHeight='0'>");
       t.uk("\n    <Cell><Data ss:Type='String'>" + WebUtils.XmlEscape(c) + "</Data></Cell>");
       t.uk("\n    <Cell><Data ss:Type='String'>" + WebUtils.XmlEscape(d) + "</Data></Cell>");
       t.uk("\n   </Row>");

       return t;
}

    /// <summary>
    /// Builds a plain-text usage summary. Each labelled line is padded by INFO, and each
    /// parameter's text comes from getInfoString.
    /// </summary>
    private string getUsageString() {
        string sb = "";

        bool hasOptional = false;
        bool hasRequired = false;

        string inputstrOptional ="";
        string inputstrRequired="";

        sb += "\n\n Usage Info \n";
        sb += "-------------\n\n";
        sb += " " + INFO("Name") + OperationName + "\n";
        sb += " " + INFO("Description") + Description + "\n";
        sb += " " + INFO("Methods") + this.SupportedMethods + "\n";

        // With no attr elements, inputs are split into required and optional groups and outputs
        // are listed after them. Otherwise only Attributes are listed, because OnElement adds each
        // attr entry to Inputs and Outputs as well.
        if(this.Attributes.GetCount()==0)
        {
        for(int i=0; i<this.Inputs.GetCount(); i++) {
            ParameterInfo ai = (ParameterInfo)this.Inputs.GetAt(i);
            // aie is filled from a "req..." attribute of an input element; false puts the input in
            // the optional group.
            if(!ai.aie) {
                inputstrOptional += this.getInfoString(ai);
                hasOptional = true;
            } else {
                hasRequired = true;
                inputstrRequired += this.getInfoString(ai);
            }
        }

        if(hasRequired) {
            sb += "\n Required Input Attributes ";
            sb += "\n---------------------------\n\n";

            sb += inputstrRequired;
        }

        if(hasOptional) {
            sb += "\n Optional Input Attributes ";
            sb += "\n---------------------------\n\n";

            sb += inputstrOptional;
        }

        // OUTPUT...

        for(int i=0; i<this.Outputs.GetCount(); i++) {

            // The output heading is written once, before the first output; with no outputs there
            // is no heading.
            if(i == 0) {
                sb += "\n Output Attributes ";
                sb += "\n-------------------\n\n";
            }
            ParameterInfo ai = (ParameterInfo)this.Outputs.GetAt(i);
            sb += this.getInfoString(ai);
        }
        }
        else
        {
             for (int i = 0; (i < this.Attributes.GetCount()); i = (i + 1))
            {
                if ((i == 0))
                {
                    sb = (sb + "\n Data Attributes ");
                    sb = (sb + "\n-------------------\n\n");
                }

                ParameterInfo rssinfoitem = ((ParameterInfo)(this.Attributes.GetAt(i)));
                sb = (sb + this.getInfoString(rssinfoitem));
            }
        }

        return sb;
    }


// search parameters..
private string getIQYString(RsbItem hm, string type) {
        // Builds an XML spreadsheet workbook whose query table posts back to the current URL with
        // type as its query string. ars and vals are parallel lists of parameter names and values;
        // entry i becomes worksheet row i+2, below the header row, and query parameter i reads its
        // value from column 2 of that row.
        ObjectList ars = new ObjectList();
        ObjectList vals = new ObjectList();

        // len becomes the last column of the named result range; with no outputs it falls back to
        // 10 columns.
        int len = this.Outputs.GetCount();

        if(len == 0) len = 10;

        // type is "@html" or "@html-x", as chosen by HandleRequest.
        string req = WebUtils.GetCurrentUrl() + "?" + type;
        string postData = "";
        
       bool firstParam = true;

       // First pass: every name in the request item that matches WildcardToken, with each of its
       // values.
       ObjectList ps = hm.FindNames(WildcardToken);

       // client specified params...        
        for(int i=0; i<ps.GetCount(); i++) {
            string psi = (string)ps.GetAt(i);

            // Names beginning with "@" are left out of the query.
            if(psi.StartsWith("@"))
               continue;

            // Each value of a multi-valued name gets its own row and its own post pair. For name
            // "city" with two values the post text gains city=[&quot;city1&quot;,&quot;city&quot;]
            // and then the same with city2.
            ObjectList pvs = hm.GetValues(psi, true);

            for(int ii=0; ii<pvs.GetCount(); ii++) {
                ars.Add(psi);
                vals.Add((string)pvs.GetAt(ii));

                // The pairs are joined with an escaped ampersand, because the post string is
                // embedded in XML text.
                if(firstParam == false) {
                    postData += "&amp;";
                    }

                string psiX = WebUtils.XmlEscape(psi);
                postData += (psiX + "=[&quot;" + psiX + (ii + 1) + "&quot;,&quot;" + psiX + "&quot;]");

                firstParam = false;
            }
        }

       for(int i=0; i<this.Inputs.GetCount(); i++) {
            ParameterInfo ai = (ParameterInfo)this.Inputs.GetAt(i);
            
            // Second pass over declared inputs: any input whose parsed name is null, or has
            // IsEnabled or IsValid set, is skipped.
            ParseState hmai = WebUtils.ParseQualifiedName(ai.o);
            
            if(hmai == null || hmai.IsEnabled || hmai.IsValid)
                continue;

            // An input is added only when aie is true or it has a q value, and only if the first
            // pass has not already added that name. Its cell value is q, or "" when q is null.
            if(ai.aie || ai.q != null) {
                if(ars.Contains(ai.o))
                    continue;

                ars.Add(ai.o);

                vals.Add(ai.q == null ? "" : ai.q);

                if(firstParam == false) {
                    postData += "&amp;";
                    }

                string aoX = WebUtils.XmlEscape(ai.o);
                postData += (aoX + "=[&quot;" + aoX + "&quot;,&quot;" + aoX + "&quot;]");


                firstParam = false;
            }


       }

       // The named range sits on row colnum, four rows below the count of parameter rows. For
       // example, 3 parameters give row 7 and the range R7C1:R7C{len}.
       int colnum = ars.GetCount() + 4;

       TextBuilder ox = new TextBuilder();

       ox.uk("\n<?xml version='1.0'?>");
       ox.uk("\n<?mso-application progid='Excel.Sheet'?>");
       ox.uk("\n<Workbook xmlns='urn:schemas-microsoft-com:office:spreadsheet'");
   	   ox.uk("\n xmlns:o='urn:schemas-microsoft-com:office:office'");
       ox.uk("\n xmlns:x='urn:schemas-microsoft-com:office:excel'");
       ox.uk("\n xmlns:ss='urn:schemas-microsoft-com:office:spreadsheet'");
       ox.uk("");
       ox.uk("\n <DocumentProperties xmlns='urn:schemas-microsoft-com:office:office'>");
       ox.uk("\n  <Author>MelmeTro Excel Generator</Author>");
       ox.uk("\n  <LastAuthor>MelmeTro Excel Generator</LastAuthor>");
       ox.uk("\n  <Created>" + WebUtils.GetTimestamp() + "</Created>");
       ox.uk("\n  <Company>MelmeTro</Company>");
       ox.uk("\n  <Version>12.00</Version>");
       ox.uk("\n </DocumentProperties>");

       ox.uk("\n <Styles>");
       ox.uk("\n  <Style ss:ID='s82'>");
       ox.uk("\n   <Borders>");
       ox.uk("\n    <Border ss:Position='Bottom' ss:LineStyle='Continuous' ss:Weight='1' />");
       ox.uk("\n   </Borders>");
       ox.uk("\n   <Font ss:FontName='Calibri' x:Family='Swiss' ss:Size='11' ss:Color='#000000' ss:Bold='1'/>");
       ox.uk("\n  </Style>");
       ox.uk("\n  <Style ss:ID='s83'>");
       ox.uk("\n   <Borders>");
       ox.uk("\n    <Border ss:Position='Bottom' ss:LineStyle='Continuous' ss:Weight='1' />");
       ox.uk("\n   </Borders>");
       ox.uk("\n   <Font ss:FontName='Calibri' x:Family='Swiss' ss:Size='11' ss:Color='#000000' ss:Italic='1'/>");
       ox.uk("\n  </Style>");
       ox.uk("\n </Styles>");
       ox.uk("\n");

       // The worksheet takes OperationName as its name, and both the named range and the parameter
       // formulas refer to the sheet by that name.
       ox.uk("\n <Worksheet ss:Name='" + OperationName + "'>");
       ox.uk("\n  <Names>");
       ox.uk("\n   <NamedRange ss:Name='MelmeTro_Result_Range' ss:RefersTo='="+OperationName+"!R" + colnum + "C1:R" + colnum + "C" + len + "'/>");
       ox.uk("\n  </Names>");
       ox.uk("\n  <Table ss:ExpandedColumnCount='40' ss:ExpandedRowCount='80' x:FullColumns='1' x:FullRows='1' ss:DefaultRowHeight='15'>");

       // The styled header row is written once, just before the first parameter row; with no
       // parameters the table has no rows.
       for(int i=0; i<ars.GetCount(); i++) {
          if(i==0) {
             ox.uk("\n   <Row ss:AutoFitHeight='0'>");
             ox.uk("\n    <Cell ss:StyleID='s82'><Data ss:Type='String'>Input Parameters</Data></Cell>");
             ox.uk("\n    <Cell ss:StyleID='s83'><Data ss:Type='String'>(Please enable data connections to retrieve data from the service.)</Data></Cell>");
             // Adds 25 empty cells with the italic style, so the header styling runs across the
             // row.
             for(int ii=0; ii<25; ii++)
               ox.uk("\n    <Cell ss:StyleID='s83'/>");
             ox.uk("\n   </Row>");
          }
          ox.uk(this.getTableInfo((string)ars.GetAt(i), (string)vals.GetAt(i)));
       }

       ox.uk("\n  </Table>");
       ox.uk("\n  <QueryTable xmlns='urn:schemas-microsoft-com:office:excel'>");
       ox.uk("\n   <RefreshOnFileOpen/>");
       ox.uk("\n   <Name>MelmeTro_Result_Range</Name>");
       ox.uk("\n   <AutoFormatFont/>");
       ox.uk("\n   <AutoFormatPattern/>");
       ox.uk("\n   <QuerySource>");
       ox.uk("\n    <QueryType>Web</QueryType>");
       ox.uk("\n    <EnableRedirections/>");
       ox.uk("\n    <RefreshedInXl9/>");
       // The query posts postData to req, and the first HTML table of the response fills the named
       // range.
       ox.uk("\n    <URLString x:HRef='" + req + "'/>");
       ox.uk("\n    <WebPostString>" + postData + "</WebPostString>");
       ox.uk("\n    <HTMLTables>");
       ox.uk("\n     <Number>1</Number>");
       ox.uk("\n    </HTMLTables>");
       ox.uk("\n    <VersionLastEdit>3</VersionLastEdit>");
       ox.uk("\n    <VersionLastRefresh>3</VersionLastRefresh>");

       // Parameter i is bound by formula to column 2 of row i+2, which is the row that
       // getTableInfo wrote for the same index of ars.
       for(int i=0; i<ars.GetCount(); i++) {
           string nm = (string)ars.GetAt(i);
           ox.uk("\n    <Parameter>");
           ox.uk("\n     <Name>" + WebUtils.XmlEscape(nm) + (i + 1) + "</Name>");
           ox.uk("\n     <SQLType>Character</SQLType>");
           ox.uk("\n     <ParameterType>Formula</ParameterType>");
           ox.uk("\n     <Formula>" + OperationName+"!R" + (i + 2) + "C2</Formula>");
           ox.uk("\n     <NonDefaultName/>");
           ox.uk("\n     <RefreshOnChange/>");
           ox.uk("\n    </Parameter>");
       }

       ox.uk("\n   </QuerySource>");
       ox.uk("\n  </QueryTable>");
       ox.uk("\n </Worksheet>");
       ox.uk("\n</Workbook>");

      string result = ox.Nq();

      return result;
}

/// <summary>
/// Builds an HTML page with a form for the inputs. Required fields go under a heading and optional
/// ones inside a collapsible block. The form posts to the current URL.
/// </summary>
private string getHTMLPage() {
    TextBuilder sb = new TextBuilder();

    string title = Title;

    // Title starts as "" and not null, so the fallback to OperationName applies only when Title
    // has been set to null.
    if(title == null)
        title = OperationName;

    sb.uk(FeedWriter.BuildPageHeader(title));

    sb.uk("<div data-role=\"page\">\n  <div data-role=\"header\">\n");

    sb.uk("    <h1>").uk(title).uk("</h1>\n");

    sb.uk("  </div>\n");
    sb.uk("  <p>").uk(Description).uk("</p>\n");

    TextBuilder required = new TextBuilder();
    TextBuilder optional = new TextBuilder();

    for(int i=0; i<this.Inputs.GetCount(); i++) {
        ParameterInfo ai = (ParameterInfo)this.Inputs.GetAt(i);
            
        // The same filter as in getIQYString: only inputs whose parsed name is non-null and has
        // neither IsEnabled nor IsValid set get a form field.
        ParseState hmai = WebUtils.ParseQualifiedName(ai.o);
         
        if(hmai == null || hmai.IsEnabled || hmai.IsValid)
          continue;

        // The field id uses the index into Inputs, so ids stay distinct even when some inputs are
        // skipped.
        string inp = FeedWriter.BuildFormField(ai.o, "id" + i, ai.a, ai.q, ai.u, ai.aif);

        if(ai.aie) {
            required.uk(inp);
        } else {
            optional.uk(inp);
        }
    }

    // The form action is the current URL with "?@" followed by ExportConstants.NN.
    sb.uk("  <form action=\"").uk(WebUtils.GetCurrentUrl() + "?@" + ExportConstants.NN).uk("\" method=\"post\">\n");

    if(required.ux() > 0) {
        sb.uk("    <h3>Required Parameters</h3>\n");
        sb.uk(required);
    }

    if(optional.ux() > 0) {
        sb.uk("    <div data-role=\"collapsible\" data-collapsed=\"true\">\n      <h3>Optional Parameters</h3>\n");
        sb.uk(optional);
        sb.uk("</div>\n");
    }

    sb.uk("    <div data-role=\"fieldcontain\">\n      <button type=\"submit\" data-theme=\"a\">Submit</button>\n    </div>\n  </form>\n");
    sb.uk(FeedWriter.BuildPageFooter());

    string g = sb.Nq();

    return g;
}

/// <summary>
/// Reparses a definition from yml. Inputs, Outputs and Attributes are reset first, but the
/// namespace lists are not, so a second parse adds to the prefixes from the first. Any exception
/// stops parsing quietly, and the lists keep whatever OnElement had added up to that point.
/// </summary>
public void ParseDefinition(string yml) {
     Inputs = new ObjectList();
     Outputs = new ObjectList();
     Attributes = new ObjectList();

    try {
        // The parser must be stored in _sp before up runs, because the OnElement callbacks read
        // the current node through _sp.
        _sp = new DefinitionParser(this,this);

       _sp.uS( true);

       _sp.up(yml);
    } catch (System.Exception ) {
    }
}

/// <summary>
/// Chooses the output by outputOptions.N. Text formats are wrapped by NameMatcher.ue and placed in
/// outputOptions.ajg. Any unmatched value, including null, falls to the last branch, which emits
/// info records through context.ProcessItem.
/// </summary>
public void HandleRequest(RequestContext context) {

    // handle info request...
    if(context.outputOptions.N != null && context.outputOptions.N.Equals("infocon")) {
        // The usage text returns early; every other format is one branch of the if-else chain
        // below.
        string msg = this.getUsageString();

        context.outputOptions.ajg = NameMatcher.ue(msg);
        return;
    }
  
    if(context.outputOptions.N != null && context.outputOptions.N.Equals("wsdl")) {
        // create a wsdl definition
        WsdlBuilder wsdlproc = new WsdlBuilder();

        // The WSDL is built from this operation and the current input item.
        string wsdl = wsdlproc.BuildWsdl(this,context.PeekInput());

        context.outputOptions.ajg = NameMatcher.ue(wsdl);

    } else if(context.outputOptions.N != null && context.outputOptions.N.Equals("googlegadgetinfo")) {
        string gadget = this.getGadget();

        // The headers item may be absent; the content type is set only when it exists.
        if(context.FindItem(HttpHeadersItem.HttpHeadersTempName) != null) {
            context.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Content-Type","application/xml");
        }

        context.outputOptions.ajg = NameMatcher.ue(gadget);

    } else if(context.outputOptions.N != null && context.outputOptions.N.Equals("iqy")) {
        // The query's type is "@html" unless outputOptions contains the tabbed line
        // ExportConstants.a, in which case it is "@html-x".
        string secRequired = "@html";

        if(WebUtils.ContainsTabbedLine(ExportConstants.a,context.outputOptions))
           secRequired = "@html-x";

        string iqy = this.getIQYString(context.PeekInput(),secRequired);

        if(context.FindItem(HttpHeadersItem.HttpHeadersTempName) != null) {
          context.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Content-Type","application/vnd.ms-excel");
          // The download is named after the operation, for example "Orders.xml" for an operation
          // named Orders.
          context.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Content-Disposition","attachment; filename=" + OperationName + ".xml");
        }

        context.outputOptions.ajg = NameMatcher.ue(iqy);

    } else if(context.outputOptions.N != null && context.outputOptions.N.Equals("infoxml")) {
        string xml = this.BuildInfoXml();

        context.outputOptions.ajg = NameMatcher.ue(xml);
    } else if(context.outputOptions.N != null && context.outputOptions.N.Equals(ExportConstants.Nc)) {

        string html = this.getHTMLPage();

        context.outputOptions.ajg = NameMatcher.ue(html);

    }  else {
        // Record output starts here: the title falls back to OperationName and the description to
        // a generated sentence whenever the field is null or empty.
        string op_title = "";
        string op_description = "";

        if(this.Title != null && !this.Title.Equals("")) {
            op_title = this.Title;
        } else {
            op_title = OperationName;
        }

        if(this.Description != null && !this.Description.Equals("")) {
            op_description = this.Description;
        } else {
            op_description = "Usage information for the operation " + this.OperationName + ".";
        }

       // Each of the three messages is followed by one space, so the text ends with a trailing
       // space.
       if(this.UseRsbInfoText) {
           op_description = "";
           for(int i=0; i<OperationExporter.EmptyInfoMessages.Length; i++) {
               op_description += (OperationExporter.EmptyInfoMessages[i] + " ");
           }
       }

// rss element...

        RsbItem rootel = context.PeekItem();

        // The root item gets the operation-level rss and info attributes once, whatever ExportMode
        // is set to.
        rootel.SetAttribute("rss:title", op_title);
        rootel.SetAttribute("rss:description", op_description);

        rootel.SetAttribute("info:methods",this.SupportedMethods);
        rootel.SetAttribute("info:keywords",this.Keywords);
        rootel.SetAttribute("info:url",this.Url);
        rootel.SetAttribute("info:treatas",this.TreatAs);
        rootel.SetAttribute("info:properties",this.PropertiesText);

// operation element...
        RsbItem opel = context.PeekOutput();

        // opel is reused for every record. Each loop clears its "info:" attributes, sets fresh
        // ones and calls ProcessItem, so each call emits the item as it stands at that moment.
        opel.AddNamespace("info","" + EngineHost.NamespaceRoot + "info");

        // Summary mode emits an extra first record of type "summary" that carries the
        // operation-level values.
        if(this.ExportMode == OperationExporter.ModeSummary) {
            opel.SetAttribute("info:type","summary");
            opel.SetAttribute("info:name",op_title);
            opel.SetAttribute("info:title",op_title);

            opel.SetAttribute("info:description",op_description);
            opel.SetAttribute("info:methods",this.SupportedMethods);
            opel.SetAttribute("info:keywords",this.Keywords);
            opel.SetAttribute("info:url",this.Url);
            opel.SetAttribute("info:treatas",this.TreatAs);
            opel.SetAttribute("info:properties",this.PropertiesText);

            context.ProcessItem(opel);
        }

        // Collects the names emitted as data records, so that the inputs loop can skip the same
        // entries, which OnElement also placed in Inputs.
        ObjectList dataDone = new ObjectList();

        // Data records for attr entries are emitted in every ExportMode.
        if(this.Attributes.GetCount() != 0)
        {
            for (int i = 0; (i < this.Attributes.GetCount()); i = (i + 1))
            {
                opel.RemoveAttributes("info:*");

                ParameterInfo rssinfoitem = ((ParameterInfo)(this.Attributes.GetAt(i)));

                // Entries whose name does not match WildcardToken, ignoring case, are skipped and
                // produce no record.
                if(!WebUtils.MatchesIgnoreCase(rssinfoitem.o, WildcardToken)) {
                    continue;
                }

                opel.SetAttribute("info:type","data");
                opel.SetAttribute("info:name",rssinfoitem.o);

                dataDone.Add(rssinfoitem.o);

                opel.SetAttribute("info:datatype",rssinfoitem.J);
                opel.SetAttribute("info:description",rssinfoitem.u);
                // string.Concat of a bool gives "True" or "False".
                opel.SetAttribute("info:iskey",string.Concat(rssinfoitem.aig));
                opel.SetAttribute("info:isreadonly",string.Concat(rssinfoitem.aih));

                opel.SetAttribute("info:properties",rssinfoitem.W);

                opel.SetAttribute("info:columnsize",rssinfoitem.H);
                opel.SetAttribute("info:other",rssinfoitem.L);
                opel.SetAttribute("info:alias",rssinfoitem.f);
                opel.SetAttribute("info:scale",rssinfoitem.v);
                opel.SetAttribute("info:reference",rssinfoitem.Y);

                if(rssinfoitem.aif != null && rssinfoitem.aif.GetCount() > 0)
                    opel.SetValues("info:value",rssinfoitem.aif);

                // info:default is set explicitly to null when there is no q value.
                if(rssinfoitem.q != null)
                   opel.SetAttribute("info:default",rssinfoitem.q);
                else
                   opel.SetAttribute("info:default",(string)null);

                // aii holds the attributes that carried the "other" prefix in the definition,
                // keyed by local name; each becomes an "other:"-prefixed attribute on the record.
                ObjectEnumerator aienum = rssinfoitem.aii.uZ();

                while (aienum.HasNext()) {
                    string aiSr = (string)aienum.NextItem();

                    string aikS = (string)rssinfoitem.aii.uk(aiSr);

                    opel.SetAttribute("other:" + aiSr,aikS);
                 }

                context.ProcessItem(opel);
            }
        }

       // Input records appear only in summary mode and in ModeInputs, which ModeDefault also
       // equals. Names already in dataDone are skipped.
       if(this.ExportMode == OperationExporter.ModeSummary || this.ExportMode == OperationExporter.ModeInputs) {
        for (int i = 0; (i < this.Inputs.GetCount()); i = (i + 1))
        {
            opel.RemoveAttributes("info:*");

           ParameterInfo rssinfoitem = ((ParameterInfo)(this.Inputs.GetAt(i)));

            if(!WebUtils.MatchesIgnoreCase(rssinfoitem.o, WildcardToken) || dataDone.Contains(rssinfoitem.o)) 
             {
                continue;
             }

            opel.SetAttribute("info:type","input");
            opel.SetAttribute("info:name",rssinfoitem.o);
            opel.SetAttribute("info:datatype",rssinfoitem.J);

            opel.SetAttribute("info:description",rssinfoitem.u);
            // Required is written in lowercase here, unlike the "True"/"False" produced by
            // string.Concat elsewhere.
            opel.SetAttribute("info:required",rssinfoitem.aie ? "true" : "false");
            opel.SetAttribute("info:group",rssinfoitem.N == null ? "" : rssinfoitem.N);
            opel.SetAttribute("info:source",rssinfoitem.k);
            opel.SetAttribute("info:style",rssinfoitem.a);
            opel.SetAttribute("info:other",rssinfoitem.L);
            opel.SetAttribute("info:alias",rssinfoitem.f);

            if(rssinfoitem.aif != null && rssinfoitem.aif.GetCount() > 0)
                    opel.SetValues("info:value",rssinfoitem.aif);

            if(rssinfoitem.q != null)
                opel.SetAttribute("info:default",rssinfoitem.q);
            else
                opel.SetAttribute("info:default",(string)null);

            ObjectEnumerator aienum = rssinfoitem.aii.uZ();

            while (aienum.HasNext()) {
                string aiSr = (string)aienum.NextItem();

                string aikS = (string)rssinfoitem.aii.uk(aiSr);

                opel.SetAttribute("other:" + aiSr,aikS);
            }

            context.ProcessItem(opel);

        }
       }

       // Namespace and output records are emitted only when the definition has no attr elements.
       if(this.Attributes.GetCount() ==0)
       {
        // Each declared namespace becomes a record of type "namespace" that carries its prefix and
        // URI.
        if(this.ExportMode == OperationExporter.ModeSummary || this.ExportMode == OperationExporter.ModeAttributes) {
         for (int i = 0; (i < this.NamespacePrefixes.GetCount()); i = (i + 1))
         {
             opel.RemoveAttributes("info:*");

             string nsPrefix = (string)this.NamespacePrefixes.GetAt(i);
             string nsUri = (string)this.NamespaceUris.GetAt(i);

             opel.SetAttribute("info:prefix",nsPrefix);
             opel.SetAttribute("info:namespace",nsUri);
             opel.SetAttribute("info:type","namespace");

             context.ProcessItem(opel);
         }
        }

        if(this.ExportMode == OperationExporter.ModeSummary || this.ExportMode == OperationExporter.ModeOutputs) {
         for (int i = 0; (i < this.Outputs.GetCount()); i = (i + 1))
         {
             // The output name is split at its first colon. For example, "geo:lat" gives prefix
             // "geo" and name "lat". A name without a colon takes the first declared prefix, so
             // "lat" with prefixes [x] is emitted as "x:lat".
             int ind = 0;
             opel.RemoveAttributes("info:*");

            ParameterInfo rssinfoitem = ((ParameterInfo)(this.Outputs.GetAt(i)));

             if(!WebUtils.MatchesIgnoreCase(rssinfoitem.o, WildcardToken))
                 continue;
    
             string opns = "";
             string opname = rssinfoitem.o;

           if((ind = rssinfoitem.o.IndexOf(':'))!= -1) {
                   opns = rssinfoitem.o.Substring(0,ind);
                   opname = rssinfoitem.o.Substring(ind+1);
             } else {
                  if(NamespacePrefixes.GetCount()>0) 
                      opns = (string)this.NamespacePrefixes.GetAt(0);
             }

            opel.SetAttribute("info:type","output");
            opel.SetAttribute("info:name", opns.Length == 0 ? opname : opns + ":" + opname);
            opel.SetAttribute("info:datatype",rssinfoitem.J);
            opel.SetAttribute("info:description",rssinfoitem.u);
            opel.SetAttribute("info:columnsize",rssinfoitem.H);
            opel.SetAttribute("info:other",rssinfoitem.L);
            opel.SetAttribute("info:alias",rssinfoitem.f);

           // The URI for info:ns is found by matching the prefix in the paired lists. If no prefix
           // matches, the loop ends with xi equal to the count and EngineHost.AnonymousNamespace
           // is used instead.
           if (!WebUtils.IsNullOrEmpty(opns)) {
              int xi = 0;

              for(xi=0; xi < this.NamespacePrefixes.GetCount(); xi++) {
                  if(opns.Equals((string)this.NamespacePrefixes.GetAt(xi))) {
                           opel.SetAttribute("info:ns",(string)this.NamespaceUris.GetAt(xi));
                           break;
                  }
              }

              if(xi == this.NamespacePrefixes.GetCount()) {// not found, go with default
                   opel.SetAttribute("info:ns",EngineHost.AnonymousNamespace);
              }
           }

            ObjectEnumerator aienum = rssinfoitem.aii.uZ();

         while (aienum.HasNext()) {
           string aiSr = (string) aienum.NextItem();

           string aikS = (string) rssinfoitem.aii.uk(aiSr);

           opel.SetAttribute("other:" + aiSr,aikS);
         }
                 
         // The output record is emitted only after the "other:" attributes have been copied onto
         // opel.
         context.ProcessItem(opel);
         }
        }
       }
    }
}

/// <summary>
/// Builds an XML gadget module. Its preferences come from the inputs: required is set from aie, the
/// default value comes from q, and any allowed values make the preference an enum.
/// </summary>
private string getGadget() {
        string height = "600";
        string width = "800";
        string submitter = "MelmeTro Gadget Generator";
        string submitter_email = "info@vendor.example";
        string scrolling = "true";

     string icon = "http://www.vendor.example/favicon.ico";
     string titleurl = "http://www.vendor.example";

    string g = "";

    // The gadget's content URL points back to the current URL with a fixed query string.
    string reqqstr = WebUtils.GetCurrentUrl();
           reqqstr += "?@igoogle";

    g += "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";

    g += "\n\t<Module>";
    g += "\n\t\t<ModulePrefs title=\"" + this.Title + "\"";
    g += "\n\t\t\t title_url=\"" + titleurl + "\"";
    g += "\n\t\t\t height=\"" + height + "\"";
    g += "\n\t\t\t width=\"" + width + "\"";
    g += "\n\t\t\t author=\"" + submitter + "\"";
    g += "\n\t\t\t author_email=\"" + submitter_email + "\"";
    g += "\n\t\t\t scrolling=\"" + scrolling + "\">";
    g += "\n\t\t\t<Icon>" + icon + "</Icon>";
    g += "\n\t\t</ModulePrefs>";

    for (int i = 0; i < this.Inputs.GetCount(); i++) {
            ParameterInfo ai = (ParameterInfo)this.Inputs.GetAt(i);
            string datatypename = "string";
            string required = "false";
            string strvalues = "";

            // Each preference is "string" and not required unless the input says otherwise.
            if(ai.aie) required = "true";

            // Each allowed value becomes an EnumValue child, and the datatype switches to "enum".
            if(ai.aif!= null && ai.aif.GetCount()>0) {
              for(int j = 0; j < ai.aif.GetCount(); j++) {
                 strvalues += "\n\t\t\t<EnumValue value=\"" + ai.aif.GetAt(j) + "\"/>";
              }
            datatypename = "enum";
            }

            g += "\n\t\t<UserPref name=\"" + ai.o + "\" display_name=\"" + ai.u + "\"";
            g += " datatype=\"" + datatypename + "\"";
            g += " default_value=\"" + ai.q + "\"";
            g += " required=\"" + required;

            // A preference with enum values gets a closing tag around its children; any other
            // preference is a self-closing tag.
            if(strvalues.Length > 0) {
                  g += "\">" + strvalues + "\n\t\t</UserPref>";
            } else {
                  g += "\"/>";
            }
    }

    g += "\n\t\t<Content preferred_width=\"" + width + "\" preferred_height=\"" + height + "\" type=\"url\" href=\"" + reqqstr + "\"/>";

    g += "\n\t</Module>";

    return g;
}

/// <summary>
/// The parser calls these handlers too, but all metadata is read in OnElement, so these bodies are
/// empty.
/// </summary>
public void OnBinary(byte[] data) {}
public void OnText(string text) {}

// called by the parser for each element within the metadata
// sections of the operation description...
public void OnElement(string name, string elname, string path, bool isFileBased) {
    // Called by the parser for each element; hmse is the parser's current node, and its attributes
    // are read by lowercase local name. Most names match by prefix, so for example "desc" and
    // "description" both set the description, and the first matching branch in the chain wins.
    XmlNode hmse = this._sp.cpa;

    // An "info" element sets operation-level fields only and adds nothing to the lists.
    if(elname.Equals("info")) {
    for(int q=0; q<hmse.Attributes.GetCount(); q++) {
         XmlAttribute hmse_element_q = (XmlAttribute)hmse.Attributes.GetAt(q);

         string nm = hmse_element_q.GetLocalName().ToLower();
         string value = hmse_element_q.GetValue();

          if(nm.StartsWith("desc")) {
                 this.Description = value;
            } else if(nm.StartsWith("url")) {
                 this.Url = value;
            } else if(nm.StartsWith("title")) {
                 this.Title = value;
            } else if(nm.StartsWith("style")) {
                 this.Style = value;
            } else if(nm.Equals("link")) {
                 this.LinkUrl = value;
            } else if(StringHelper.ut(nm,"strict")) {
                 string v = value;
                 // Only a value equal to "true", ignoring case, gives true; any other text gives
                 // false.
                 this.IsStrict = v.ToLower().Equals("true") ? true : false;
            } else if(StringHelper.ut(nm,"treatas")) {
                 this.TreatAs = value;
            } else if(StringHelper.ut(nm,"keywords")) {
                 this.Keywords = value;
            } else if(nm.StartsWith("prop")) {
                 this.PropertiesText = value;
              }
        }
    } else if(elname.Equals("input")) {
       // Each "input" element builds one entry and appends it to Inputs.
       ParameterInfo ai = new ParameterInfo();

        for(int q=0; q<hmse.Attributes.GetCount(); q++) {
            XmlAttribute hmse_element_q = (XmlAttribute)hmse.Attributes.GetAt(q);

            string nm = hmse_element_q.GetLocalName().ToLower();
            string value = hmse_element_q.GetValue();
            string nspace = hmse_element_q.GetPrefix().ToLower();

            // Attributes with the "other" prefix are tested first, so they go into aii even when
            // their local name would match another branch.
            if(nspace.Equals("other")) {
              ai.aii.ue(nm, value);
            } else if(nm.StartsWith("desc")) {
                 ai.u = value;
            } else if(nm.StartsWith("nam")) {
                 ai.o = value;
            } else if(nm.StartsWith("req")) {
                 string v = value;
                 ai.aie = v.ToLower().Equals("true") ? true : false;
            } else if(nm.StartsWith("def")) {
                 ai.q = value;
            } else if(nm.StartsWith("type") && nspace.Equals("xs")) {
                 ai.J = value;
            } else if(nm.StartsWith("value")) {
                 string strvals = value;

                 // Allowed values are split on commas and each is trimmed. For example, "a, b ,c"
                 // gives "a", "b" and "c", and these are then matched exactly during validation.
                 ai.aif = WebUtils.SplitOnSeparators(strvals,",");

                 for(int j=0; j < ai.aif.GetCount(); j++) {
                    string vv = (string)ai.aif.GetAt(j);
                    ai.aif.ReplaceAt(vv.Trim(),j);
                 }

            } else if(nm.StartsWith("style")) {
                 ai.a = value;
            } else if(nm.Equals("source") || nm.Equals("src") ) {
                 ai.k = value;

                 // The source is kept as the parsed Link only when the parsed name has neither
                 // IsEnabled nor IsValid set; otherwise k is set to null.
                 ParseState itm = WebUtils.ParseQualifiedName(ai.k);

                 if(itm != null && !itm.IsEnabled && !itm.IsValid) {
                     ai.k = itm.Link;
                 } else {
                     ai.k = null;
                 }

            } else if(nm.Equals("group")) {
                 ai.N = value;
            } else if(nm.StartsWith("key")) {
                 string v = value;
                 ai.aig = v.ToLower().Equals("true") ? true : false;
              } else if(nm.StartsWith("prop")) {
                 ai.W = value;
              } else if(nm.StartsWith("other")) {
                 ai.L = value;
              } else if(nm.StartsWith("alias")) {
                 ai.f = value;
              }
        }

        this.Inputs.AddItem(ai);

    } else if(elname.Equals("attr")) {// define an attribute

       // An "attr" element takes a wider set of attributes than an input does, including readonly,
       // columnsize, scale and reference.
       ParameterInfo ai = new ParameterInfo();

        for(int q=0; q<hmse.Attributes.GetCount(); q++) {
            XmlAttribute hmse_element_q = (XmlAttribute)hmse.Attributes.GetAt(q);

            string nm = hmse_element_q.GetLocalName().ToLower();
            string nspace = hmse_element_q.GetPrefix().ToLower();
            string value = hmse_element_q.GetValue();

            if(nspace.Equals("other")) {
              ai.aii.ue(nm, value);
            } else if(nm.StartsWith("desc")) {
                 ai.u = value;
            } else if(nm.StartsWith("nam")) {
                 ai.o = value;
            } else if(nm.StartsWith("style")) {
                 ai.a = value;
            } else if(nm.StartsWith("type") && nspace.Equals("xs")) {
                 ai.J = value;
            } else if(nm.StartsWith("value")) {
                 string strvals = value;

                 ai.aif = WebUtils.SplitOnSeparators(strvals,",");

                 for(int j=0; j < ai.aif.GetCount(); j++) {
                    string vv = (string)ai.aif.GetAt(j);
                    ai.aif.ReplaceAt(vv.Trim(),j);
                 }
            } else if(nm.StartsWith("key")) {
                 string v = value;
                 ai.aig = v.ToLower().Equals("true") ? true : false;
            } else if(nm.StartsWith("readonly")) {
                    string v = value;
                    ai.aih = v.ToLower().Equals("true") ? true : false;
            } else if(nm.StartsWith("prop")) {
                 ai.W = value;
            } else if(StringHelper.ut(nm,"columnsize")) {
                 ai.H = value;
            } else if(StringHelper.ut(nm,"decimaldigits") || StringHelper.ut(nm,"numericscale") || StringHelper.ut(nm,"scale")) {
                 ai.v = value;
            } else if(nm.StartsWith("other")) {
                 ai.L = value;
            } else if(nm.StartsWith("alias")) {
                ai.f = value;
            } else if(nm.StartsWith("reference")) {
                ai.Y = value;
             }
        }

        // The same entry object is added to all three lists, so it is listed, validated and
        // exported as an attribute, an input and an output at once.
        Attributes.AddItem(ai);
        Inputs.AddItem(ai);
        Outputs.AddItem(ai);

    }
    else if(elname.Equals("ns")) {
        // An "ns" element gives a prefix from a "pref..." attribute and a URI from a "name..."
        // attribute.
        XmlNamespaceDeclaration pathel = new XmlNamespaceDeclaration();

        for(int q=0; q<hmse.Attributes.GetCount(); q++) {
                XmlAttribute hmse_element_q = (XmlAttribute)hmse.Attributes.GetAt(q);

                string nm = hmse_element_q.GetLocalName().ToLower();
                string value = hmse_element_q.GetValue();

                if(nm.StartsWith("pref")) {
                    pathel.Prefix = value;
                } else if(nm.StartsWith("name")) {
                    pathel.Uri = value;
                }
         }

         pathel.BuildDeclaration(pathel.Prefix,pathel.Uri);

         // The pair is stored only when a prefix was given, which keeps the two namespace lists
         // the same length.
         if(pathel.Prefix != null) {
           this.NamespacePrefixes.AddItem(pathel.Prefix);
           this.NamespaceUris.AddItem(pathel.Uri);
         }
    }
    else if(elname.Equals("output")) {

       // Each "output" element builds one entry for Outputs.
       ParameterInfo ai = new ParameterInfo();

        for(int q=0; q<hmse.Attributes.GetCount(); q++) {
            XmlAttribute hmse_element_q = (XmlAttribute)hmse.Attributes.GetAt(q);

            string nm = hmse_element_q.GetLocalName().ToLower();
            string nspace = hmse_element_q.GetPrefix().ToLower();
            string value = hmse_element_q.GetValue();

            if(nspace.Equals("other")) {
              ai.aii.ue(nm, value);
            } else if(nm.StartsWith("desc")) {
                 ai.u = value;
            } else if(nm.Equals("name")) {
                 // An output's name must be spelled exactly "name", while inputs and attrs accept
                 // any attribute starting with "nam".
                 ai.o = value;
            } else if(nm.StartsWith("type") && nspace.Equals("xs")) {
                 ai.J = value;
            } else if(nm.Equals("group")) {
                 ai.N = value;
            }  else if(StringHelper.ut(nm,"columnsize")) {
                 ai.H = value;
            } else if(nm.StartsWith("other")) {
                 ai.L = value;
            } else if(nm.StartsWith("alias")) {
                 ai.f = value;
             }
        }
         Outputs.AddItem(ai);
    }
}
/// <summary>
/// Handlers the parser requires; they take no action.
/// </summary>
public void OnComment(string text) {}
public void OnProcessingInstruction(int kind, string text) {}
public void OnDeclaration(string name, string[] values) {}
public void OnWhitespace(string text) {}
public void OnDocType(string text) {}
public void OnCData(string text) {}
public void OnPrefixMapping(string prefix, string uri) {}
public void OnStartTag(string name, string elname, string path, bool isFileBased) {}
public void OnEndTag(string name, string elname) {}


/// <summary>
/// Formats one parameter for the usage text: its padded name and description, then optional lines
/// for the allowed values and the default, each indented under an empty padded label.
/// </summary>
private string getInfoString(ParameterInfo ai) {
    string s = "";

    s += " " + INFO(ai.o) + ai.u + "\n";

    if(ai.aif != null && ai.aif.GetCount() > 0) {
        s += " " + INFO("") + " Allowed Values : ";

        for(int i=0; i<ai.aif.GetCount(); i++) {
           if(i != 0) {
               s += ", ";
           }
           s += (string)ai.aif.GetAt(i);
        }

       s += "\n";
    }

    if(ai.q != null) {
        s += " " + INFO("") + " Default : " + ai.q + "\n";
    }

    return s;
}

/// <summary>
/// Left-aligns a label in 20 characters and adds " : ". For example, "Name" becomes "Name" plus 16
/// spaces and " : "; a label longer than 20 characters is not cut.
/// </summary>
private string INFO(string K) {
        string s = "{0,-20}";
        string d = "" + string.Format(s,K) + " : ";

        return d;
}

/// <summary>
/// Returns the prefix that the last BuildOperationElement call left in CurrentPrefix, or "" before
/// any call.
/// </summary>
public string GetPrefix() {
       string paramName = CurrentPrefix;
       return paramName;
}

public string GetDescription() {
       string paramName = Description;
       return paramName;
}

/// <summary>
/// These getters return the live lists and not copies, so changes made by a caller show up in this
/// object.
/// </summary>
public ObjectList GetInputs() {
        ObjectList ars = this.Inputs;
        return ars;
}

public ObjectList GetNamespaceUris() {
        ObjectList ars = this.NamespaceUris;
        return ars;
}

public ObjectList GetOutputs() {
        ObjectList ars = this.Outputs;
        return ars;
}

public ObjectList GetNamespacePrefixes() {
        ObjectList ars = this.NamespacePrefixes;
        return ars;
}

/// <summary>
/// Returns the namespace count that BuildOperationElement last recorded, or 0 before any call.
/// </summary>
public int GetSortIndex() {
       int num = this.tableRecs;
       return num;
}

/// <summary>
/// Rebuilds the values of the attr entries from the request. It first applies any post data to the
/// "_postdata" item, then looks up each attribute, checks it, and copies it into outel. Finally
/// update adds the inputs, and the context item gets its rss fields. The first check that fails
/// throws an RSBException.
/// </summary>
public RsbItem BuildPostDataResponse(RsbItem reqel, RequestContext ctx) {
    RsbItem ctxel = ctx.PeekItem();
    RsbItem envel = ctx.GetOrAddItem("_postdata");

    // Lookups on the post data item are case sensitive.
    envel.SetCaseSensitive(true);

    RsbItem reqel_pathinfo_item = new RsbItem("pathinfo_item");

    // Path arguments are parsed into a separate item; when parsing succeeds, ExportConstants.NL is
    // added to the output options.
    bool cv = WebUtils.ParseCallArguments(ctxel.GetFirstValue("odata:path", false),reqel_pathinfo_item);

    if(cv == true) {
      WebUtils.AppendTabbedLine(ExportConstants.NL,ctx.outputOptions);
    }
    
    bool xmlpostdata = false;

    // has a post
    string postdataS = ctxel.GetFirstValue("odata:postdata", false);

    // Post data is looked up under the odata, atom and json keys in that order. xmlpostdata
    // becomes true only when the value was found under "json:postdata".
    if(postdataS == null)
        postdataS = ctxel.GetFirstValue("atom:postdata", false);

    if(postdataS == null) {
        postdataS = ctxel.GetFirstValue("json:postdata", false);
        xmlpostdata = postdataS==null ? false : true;
    }
    
     if(postdataS != null) {
            WebUtils.ApplyPostData(ctx,envel,postdataS,xmlpostdata);

            WebUtils.AppendTabbedLine(ExportConstants.NL,ctx.outputOptions);
     }

    // reconstruct request...
    RsbItem outel = new RsbItem("info_item");

    // Collects the Link of every attribute marked as a key; aig is filled from a "key..."
    // attribute.
    ObjectList onlyone = new ObjectList();

    for(int i=0; i<this.Attributes.GetCount(); i++) {
            ParameterInfo ai = (ParameterInfo)this.Attributes.GetAt(i);

            ParseState itm = WebUtils.ParseQualifiedName(ai.o);

            // An attribute name that cannot be parsed stops the whole request.
            if(itm == null) {
                    throw new MelmeTro.RSBException("rsb:info_check","Info could not be processed. An invalid attribute name '" + ai.o + "' was used.");
            }

            if(ai.aig) {
                onlyone.Add(itm.Link);
            }

            // Single-valued case. The value is taken from the first source that has one: the post
            // data by Link, the post data by ErrorMessage, the path arguments (key attributes
            // only), the request by Link, and the request by ErrorMessage.
            if(!itm.IsEnabled && !itm.IsValid) {

                    string qsOV = envel.GetFirstValue(itm.Link, false);

             if(qsOV == null)
                    qsOV = envel.GetFirstValue(itm.ErrorMessage, false);

              if(qsOV == null && ai.aig) {
                     qsOV = reqel_pathinfo_item.GetAttribute(itm.Link);
              }
                     // This check runs whichever source supplied the value: two or more request
                     // values under Link throw, even if the post data already gave a value.
                     int vSize = reqel.CountValues(itm.Link,true);

                     if(vSize > 1) {
                          throw new MelmeTro.RSBException("rsb:info_check","The data table " + this.OperationName + " expects a single value for the attribute '" + ai.o + "'. More than one value was provided.");
                     }

              // look for it in the request...
              if(qsOV == null) {
                 qsOV = reqel.GetAttribute(itm.Link);
              }

              if(qsOV == null) {
                 qsOV = reqel.GetAttribute(itm.ErrorMessage);
              }

              // When allowed values exist, ccD gathers them until a match is found; if none
              // matches, j equals the count and the message lists them all. For example, values
              // a,b,c and input "x" give "a, b, c".
              if(qsOV != null) {
                      if(ai.aif != null && ai.aif.GetCount() > 0) {
                         int j;
                         string ccD = "";

                         for(j=0; j < ai.aif.GetCount(); j++) {
                           if(j != 0) {
                               ccD += ", ";
                           }
                           ccD += (string)ai.aif.GetAt(j);

                           if(qsOV.Equals((string)ai.aif.GetAt(j))) {
                                  break;
                           }
                         }

                         if(j == ai.aif.GetCount()) {
                           throw new MelmeTro.RSBException("rsb:info_check","The data table " + this.OperationName + " expects one of the following as a value for the attribute '" + ai.o + "'. The eligible values are: " + ccD);
                         }
                      }
              }
              // This is written even when no value was found, which stores a null under Link.
              outel.ReplaceAttribute(itm.Link,qsOV);
            } else if(itm.IsEnabled) {
                  // Multi-valued case: every request value under ErrorMessage is checked against
                  // the allowed values, and the whole list is copied.
                  ObjectList qsOV = reqel.GetValues(itm.ErrorMessage,true);

                  if(ai.aie == true && (qsOV == null || qsOV.GetCount() == 0)) {
                          throw new MelmeTro.RSBException("rsb:info_check","The attribute '" + ai.o + "' is required by '" + this.OperationName + "'.");
                  }

                  if(qsOV != null) {

                          for(int j=0; j < qsOV.GetCount(); j++) {
                            string av = (string)qsOV.GetItem(j);

                            if(ai.aif != null && ai.aif.GetCount() > 0) {

                                    int l;
                                    string ccD = "";

                                     for(l=0; l < ai.aif.GetCount(); l++) {
                                       if(l != 0) {
                                        ccD += ", ";
                                       }
                                       ccD += (string)ai.aif.GetAt(l);
                                       if(av.Equals((string)ai.aif.GetAt(l))) {
                                              break;
                                       }
                                     }

                                     if(l == ai.aif.GetCount()) {
                                       throw new MelmeTro.RSBException("rsb:info_check","The operation " + this.OperationName + " expects one of the following as a value for the attribute '" + ai.o + "'. The eligible values are: " + ccD);
                                     }
                          }
                        }
                  }

                  outel.SetValues(itm.ErrorMessage,qsOV);
            } else {
              throw new MelmeTro.RSBException("rsb:info_check","Info could not be processed. An invalid attribute name '" + ai.o + "' was used.");
            }
       }

    // When exactly one key attribute exists and it is still empty, it takes the "_defaultVALUE" of
    // the path arguments.
    if(onlyone.GetCount() == 1
       && outel.GetAttribute((string)onlyone.GetAt(0)) == null) {
            outel.ReplaceAttribute((string)onlyone.GetAt(0), reqel_pathinfo_item.GetFirstValue("_defaultVALUE", false));
    }

    // update info...
     update(outel,reqel,null);

// a.. operation name
     ctxel.ReplaceAttribute("_opname", this.OperationName);

// b.. statements..
    if(Title.Length > 0) {
       // An empty Title falls back to OperationName. A null Title would throw at the Length check
       // just above.
       ctxel.SetAttribute("rss:title", Title);
    } else {
       ctxel.SetAttribute("rss:title", this.OperationName);
    }

    ctxel.SetAttribute("rss:description", Description);

    // An rss:link already present is kept. Otherwise the link is LinkUrl, or, when LinkUrl is
    // empty, the current URL with "?@html".
    if(ctxel.CountAttrValues("rss:link") == 0) {
      if(LinkUrl.Length > 0) {
       ctxel.SetAttribute("rss:link", LinkUrl);
      } else {
       string fullPath = WebUtils.GetCurrentUrl() + "?@html";

       if(fullPath.Length > 0) {
         ctxel.SetAttribute("rss:link", fullPath);
       }
      }
    }

    return outel;
}

/// <summary>
/// Copies each declared input from req into outel and checks it. How it is handled depends on the
/// parsed name: the single-valued case, the IsEnabled multi-valued case, or a pattern that can
/// match several request names. encryptedParams is passed as null by BuildPostDataResponse.
/// </summary>
private void update(RsbItem outel, RsbItem req, string encryptedParams) {
  for(int i=0; i < this.Inputs.GetCount(); i++) {
    ParameterInfo ai = (ParameterInfo)this.Inputs.GetAt(i);

    ParseState itm = WebUtils.ParseQualifiedName(ai.o);

    if(itm == null) {
      throw new MelmeTro.RSBException("rsb:info_check","Info could not be processed. An invalid attribute name '" + ai.o + "' was used.");
    }

    // Single-valued case: exactly one value is checked and copied, no value moves on to the
    // fallbacks below, and more than one value throws.
    if(!itm.IsEnabled && !itm.IsValid) {
        int rvs = req.CountValues(itm.ErrorMessage,true);

        bool valueSet = false;

        // valueSet records whether outel already holds a value, which decides whether the source,
        // default and required steps run.
        if(rvs <= 0) {// nothing passed.. any defaults ?
            valueSet = false;
        } else if(rvs == 1) {
            valueSet = true;

            string av = (string)req.GetAttribute(itm.ErrorMessage);

            if(ai.aif != null && ai.aif.GetCount() > 0) {

                int l;
                string ccD = "";

                for(l=0; l < ai.aif.GetCount(); l++) {
                    if (l != 0) {
                        ccD += ", ";
                    }

                    ccD += (string)ai.aif.GetAt(l);

                    if(av.Equals((string)ai.aif.GetAt(l))) {
                        break;
                    }
                }

                if(l == ai.aif.GetCount()) {
                    throw new MelmeTro.RSBException("rsb:info_check","The operation " + this.OperationName + " expects one of the following as a value for the attribute '" + ai.o + "'. The eligible values are: " + ccD);
                }
           }

           outel.ReplaceAttribute(itm.ErrorMessage, (string)req.GetAttribute(itm.ErrorMessage));
        } else { /* we cannot have multiple values for the same attribute for this category */
              // Reached only with a count above one, so this always throws.
              if(rvs > 1) {
                  throw new MelmeTro.RSBException("rsb:info_check","The operation " + this.OperationName + " expects a single value for the attribute '" + ai.o + "'. More than one value was provided.");
              }
        }

// 1 check the attribute source..
    if(!valueSet && !WebUtils.IsNullOrEmpty(ai.k)) {
         // The source fallback runs only when a source is declared and encryptedParams is
         // non-null; FieldResolver looks up the source name in it.
         string vv = null;

         if(vv == null && encryptedParams != null) {
          FieldResolver fd = new FieldResolver(encryptedParams);
          vv = fd.uf(ai.k);
         }

         if(vv != null) {
            outel.ReplaceAttribute(itm.ErrorMessage,vv);
            valueSet = true;
         }
    }

//2 check attribute 'default' value from operations file...
   if(!valueSet && ai.q != null) {
       // Next the declared default q is used, so a request value or a source value always takes
       // precedence over it.
       outel.ReplaceAttribute(itm.ErrorMessage,ai.q);
       valueSet = true;
   }

//3 throw exception..
   if(ai.aie && !valueSet) {
        // A required input with no value from the request, the source or the default stops the
        // request.
        throw new MelmeTro.RSBException("rsb:info_check","The attribute '" + ai.o + "' is required by '" + this.OperationName + "'.");
   }
  } else if(itm.IsEnabled) {

   // IsEnabled case: all values under ErrorMessage are checked and copied, and a required input
   // needs at least one.
   ObjectList rvs = req.GetValues(itm.ErrorMessage,true);

          if(ai.aie == true && (rvs == null || rvs.GetCount() == 0)) {
                  throw new MelmeTro.RSBException("rsb:info_check","The attribute '" + ai.o + "' is required by '" + this.OperationName + "'.");
          }

          if(rvs != null) {
// verify..
          for(int j=0; j < rvs.GetCount(); j++) {
            string av = (string)rvs.GetItem(j);

            if(ai.aif != null && ai.aif.GetCount() > 0) {

                    int l;
                    string ccD = "";

                     for(l=0; l < ai.aif.GetCount(); l++) {
                       if(l !=0) {
                        ccD += ", ";
                       }
                       ccD += (string)ai.aif.GetAt(l);
                       if(av.Equals((string)ai.aif.GetAt(l))) {
                              break;
                       }
                     }

                     if(l == ai.aif.GetCount()) {
                       throw new MelmeTro.RSBException("rsb:info_check","The operation " + this.OperationName + " expects one of the following as a value for the attribute '" + ai.o + "'. The eligible values are: " + ccD);
                     }
          }
        }
          }

          outel.SetValues(itm.ErrorMessage,rvs);
    } else {// must be 'attr' prefix stuff there..
// 'attr:2:attrname := values'

          ObjectList rvs = req.GetMatchingNames(ai.o,true);

          // Pattern case: every request name that matches the input's name is copied with its
          // values, and a required input needs at least one match.
          if(ai.aie == true && rvs.GetCount() == 0) {
                  throw new MelmeTro.RSBException("rsb:info_check","Atleast one attribute matching '" + ai.o + "' is required to call the operation '" + this.OperationName + "'.");
          }

          for(int j=0; j < rvs.GetCount(); j++) {
              string rvsS = (string) rvs.GetAt(j);

              ObjectList values = req.GetValues(rvsS,true);

              if(values != null) {
// verify..
                  for(int k=0; k < values.GetCount(); k++) {
                    string av = (string)values.GetItem(k);

                    if(ai.aif != null && ai.aif.GetCount() > 0) {

                            int l;
                            string ccD = "";

                        for(l=0; l < ai.aif.GetCount(); l++) {
                          // In this case the list of eligible values is separated by newlines, not
                          // commas, so "a", "b" give "a\nb\n" in the message.
                          ccD += (string)ai.aif.GetAt(l) + "\n";
                          if(av.Equals((string)ai.aif.GetAt(l))) {
                                break;
                          }
                        }

                        if(l == ai.aif.GetCount()) {
                          throw new MelmeTro.RSBException("rsb:info_check","The operation " + this.OperationName + " expects one of the following as a value for the attribute '" + ai.o + "'. The eligible values are: " + ccD);
                        }
                    }
                  }
               }

               outel.SetValues(rvsS,values);
          }
   }
  }
}

/// <summary>
/// Prepares the request for running the operation. It validates inputs with update into a new
/// "info_item", using outputOptions.M as the source for declared sources, then sets the rss fields
/// on the root item and registers every namespace on the output item. It returns the validated
/// values.
/// </summary>
public RsbItem BuildOperationElement(RsbItem reqel, RequestContext ctx) {
    // operation element...
    RsbItem opel = ctx.PeekOutput();
    RsbItem rootel = ctx.PeekItem();
    string encryptedParams = ctx.outputOptions.M;

// insert binding variables...
    RsbItem pathel2 = new RsbItem("info_item");

// update output goes to 'pathel2'
    update(pathel2,reqel,encryptedParams);

// operation name
    rootel.ReplaceAttribute("_opname", this.OperationName);

    // Like BuildPostDataResponse, an empty Title falls back to OperationName.
    if(this.Title.Length > 0) {
        rootel.SetAttribute("rss:title", Title);
    } else {
        rootel.SetAttribute("rss:title", this.OperationName);
    }

    rootel.SetAttribute("rss:description", Description);

    if(rootel.CountAttrValues("rss:link") == 0) {
      if(LinkUrl.Length > 0) {
       rootel.SetAttribute("rss:link", LinkUrl);
      } else {
       string fullPath = WebUtils.GetCurrentUrl() + "?@html";

       if(fullPath.Length > 0) {
         rootel.SetAttribute("rss:link", fullPath);
       }
      }
    }

    // An rss:treatas already on the root item is kept.
    if(rootel.CountAttrValues("rss:treatas") == 0 && TreatAs!=null) {
         rootel.SetAttribute("rss:treatas", TreatAs);
    }

    tableRecs = 0;

    // Namespaces are registered from last to first, so CurrentPrefix ends as the first declared
    // prefix and tableRecs as the count. For example, prefixes [a,b] register b and then a,
    // leaving "a" and 2.
    for(int i=this.NamespacePrefixes.GetCount()-1; i >= 0 && i<this.NamespacePrefixes.GetCount(); i--) {
        string prefix = (string)this.NamespacePrefixes.GetAt(i);
        string ns = (string)this.NamespaceUris.GetAt(i);

        opel.AddNamespace(prefix,ns);
        opel.AddNamespacePrefix(prefix);

        this.CurrentPrefix = prefix;
        tableRecs++;
    }

    return pathel2;
}

public void WriteInfoElements(RsbItem respel) {

   // request info..
       respel.ReplaceAttribute("info:operation",this.OperationName);
       // The title, description and methods are stored as sub-attributes of info:operation.
       respel.ReplaceAttribute("info:operation@title",Title);
       respel.ReplaceAttribute("info:operation@description",Description);
       respel.ReplaceAttribute("info:operation@methods",this.SupportedMethods);

  /* we need this to build the content translators */
   if (this.Attributes.GetCount() == 0) {
       // Without attr elements, namespaces, inputs and outputs are written as parallel
       // multi-valued attributes, where index i of each list describes the same entry.
       ObjectList iX = new ObjectList();
       ObjectList iname = new ObjectList();

       for(int i=0; i<this.NamespacePrefixes.GetCount(); i++) {
         String prefix = (String)this.NamespacePrefixes.GetAt(i);
         String name = (String)this.NamespaceUris.GetAt(i);

         iX.Add(prefix);
         iname.Add(name);
       }

       respel.SetValues("info:prefix",iX);
       respel.SetValues("info:prefix@ns",iname);

       ObjectList xi = new ObjectList();
       ObjectList into = new ObjectList();
       ObjectList defaultA = new ObjectList();
       ObjectList sources = new ObjectList();
       ObjectList styles = new ObjectList();
       ObjectList groups = new ObjectList();
       ObjectList xitype = new ObjectList();
       ObjectList other = new ObjectList();
       ObjectList alias = new ObjectList();

       ObjectList rqu = new ObjectList();
       ObjectList required = new ObjectList();
       ObjectList nulldefault = new ObjectList();

       for(int i=0; i<this.Inputs.GetCount(); i++) {
            ParameterInfo ai = (ParameterInfo)this.Inputs.GetAt(i);

            xi.Add(ai.o);
            into.Add(ai.u);

            // A missing default is written as "" with nulldefault "true", which keeps it apart
            // from an explicit empty default.
            if(ai.q == null) {
               defaultA.Add("");
               nulldefault.Add("true");
            } else {
               defaultA.Add(ai.q);
               nulldefault.Add("false");
            }

            sources.Add(ai.k);
            styles.Add(ai.a);
            groups.Add(ai.N);
            xitype.Add(ai.J);
            other.Add(ai.L);
            alias.Add(ai.f);
            rqu.Add(ai.aig ? "true": "false");

            // required comes from string.Concat of a bool and so reads "True"/"False", while key
            // uses lowercase.
            required.Add(string.Concat(ai.aie));
        }

        respel.SetValues("info:input@name",xi);
        respel.SetValues("info:input@description",into);
        respel.SetValues("info:input@default",defaultA);
        respel.SetValues("info:input@nulldefault",nulldefault);
        respel.SetValues("info:input@source",sources);
        respel.SetValues("info:input@style",styles);
        respel.SetValues("info:input@group",groups);
        respel.SetValues("info:input@ds:type",xitype);
        respel.SetValues("info:input@other",other);
        respel.SetValues("info:input@alias",alias);
        respel.SetValues("info:input@key",rqu);
        respel.SetValues("info:input@required",required);

        ObjectList oxi = new ObjectList();
        ObjectList oint = new ObjectList();
        ObjectList oxtype = new ObjectList();
        ObjectList oother = new ObjectList();
        ObjectList oalias = new ObjectList();

        // Output lists carry name, description, type, other and alias, in the order of Outputs.
        for(int i=0; i<this.Outputs.GetCount(); i++) {
            ParameterInfo ai = (ParameterInfo)this.Outputs.GetAt(i);

            oxi.Add(ai.o);
            oint.Add(ai.u);
            oxtype.Add(ai.J);
            oother.Add(ai.L);
            oalias.Add(ai.f);
        }

        respel.SetValues("info:output",oxi);
        respel.SetValues("info:output@description",oint);
        respel.SetValues("info:output@datatype",oxtype);
        respel.SetValues("info:output@other",oother);
        respel.SetValues("info:output@alias",oalias);
      } else {

        // With attr elements, only Attributes are written, including their key and readonly flags
        // in lowercase.
        ObjectList iX = new ObjectList();
        ObjectList name = new ObjectList();
        ObjectList styles = new ObjectList();
        ObjectList xitype = new ObjectList();
        ObjectList other = new ObjectList();
        ObjectList alias = new ObjectList();

        ObjectList rqu = new ObjectList();
        ObjectList roo = new ObjectList();

        for(int i=0; i<this.Attributes.GetCount(); i++) {
            ParameterInfo ai = (ParameterInfo)this.Attributes.GetAt(i);

            iX.Add(ai.o);
            name.Add(ai.u);
            styles.Add(ai.a);
            xitype.Add(ai.J);
            other.Add(ai.L);
            alias.Add(ai.f);

            rqu.Add(ai.aig ? "true": "false");
            roo.Add(ai.aih ? "true" : "false");
        }

        respel.SetValues("info:attr@name",iX);
        respel.SetValues("info:attr@description",name);
        respel.SetValues("info:attr@style",styles);
        respel.SetValues("info:attr@xs:type",xitype);
        respel.SetValues("info:attr@other",other);
        respel.SetValues("info:attr@alias",alias);
        respel.SetValues("info:attr@key",rqu);
        respel.SetValues("info:attr@readonly",roo);
     }
}

/// <summary>
/// Rebuilds an XML definition text from the parsed metadata. Without attr elements it has ns, input
/// and output elements; otherwise it has only attr elements. Optional attributes are written only
/// when they are non-empty.
/// </summary>
public string BuildInfoXml() {

 string sb = "";

   // The operation-level title, methods and description are written into the root tag as they are
   // stored.
   sb = "<info xmlns:rsb=\"" + EngineHost.NamespaceRoot + "\" ";
   sb += "xmlns:xs=\"http://www.w3.org/2001/XMLSchema-instance\" ";
   sb += "title=\"" + this.Title + "\"";
   sb += " methods=\"" + this.SupportedMethods + "\"";
   sb += " description=\"" + GetDescription() + "\">\n";

  /* we need this to build the content translators */
   if (this.Attributes.GetCount() == 0) {

    for(int i=0; i<this.NamespacePrefixes.GetCount(); i++) {
        String prefix = (String)this.NamespacePrefixes.GetAt(i);
        String name = (String)this.NamespaceUris.GetAt(i);

        sb += "<ns prefix=\"" + prefix + "\" name=\"" + name + "\"/>\n";
    }

    // For inputs, only the description and the default are XML-escaped; allowed values are joined
    // with plain commas.
    for(int i=0; i<this.Inputs.GetCount(); i++) {
        ParameterInfo ai = (ParameterInfo)this.Inputs.GetAt(i);

        sb += "<input name=\"" + ai.o + "\" ";
        sb += "description=\"" + WebUtils.XmlEscape(ai.u) + "\" ";

        if(!WebUtils.IsNullOrEmpty(ai.q)) {
           sb += "default=\"" + WebUtils.XmlEscape(ai.q) + "\" ";
        }

        if(!WebUtils.IsNullOrEmpty(ai.k)) {
           sb += "source=\"" + ai.k + "\" ";
        }

        if(!WebUtils.IsNullOrEmpty(ai.a)) {
           sb += "style=\"" + ai.a + "\" ";
        }

        if(!WebUtils.IsNullOrEmpty(ai.N)) {
           sb += "group=\"" + ai.N + "\" ";
        }

        if(!WebUtils.IsNullOrEmpty(ai.J)) {
           sb += "xs:type=\"" + ai.J + "\" ";
        }

        if(!WebUtils.IsNullOrEmpty(ai.L)) {
           sb += "other=\"" + ai.L + "\" ";
        }

        if(!WebUtils.IsNullOrEmpty(ai.f)) {
           sb += "alias=\"" + ai.f + "\" ";
        }

        if(ai.aig) {
           sb += "key=\"true\" ";
        }

        // values
       if(ai.aif != null && ai.aif.GetCount() > 0) {
           sb += "values=\"";
           for(int j=0; j<ai.aif.GetCount(); j++) {
             if(j != 0) {
                        sb += ",";
                   }
                   sb += (string)ai.aif.GetAt(j);
           }
           sb += "\" ";
       }

      // The bool is written as "True" or "False".
      sb += "required=\"" + ai.aie + "\" ";
      sb += "/>\n";
   }

    for(int i=0; i<this.Outputs.GetCount(); i++) {
     ParameterInfo ai = (ParameterInfo)this.Outputs.GetAt(i);

     sb += "<output name=\"" + ai.o + "\" ";

    if(!WebUtils.IsNullOrEmpty(ai.J)) {
      sb += "xs:type=\"" + ai.J + "\" ";
    }

    if(!WebUtils.IsNullOrEmpty(ai.L)) {
       sb += "other=\"" + ai.L + "\" ";
    }

     if(!WebUtils.IsNullOrEmpty(ai.f)) {
      sb += "alias=\"" + ai.f + "\" ";
     }

     sb += "description=\"" + ai.u + "\"/>\n";
    }

   } else {

   // For attr elements, the name, the description and each allowed value are XML-escaped.
   for(int i=0; i<this.Attributes.GetCount(); i++) {
     ParameterInfo ai = (ParameterInfo)this.Attributes.GetAt(i);

     sb += "<attr name=\"" + WebUtils.XmlEscape(ai.o) + "\" ";
     sb += "description=\"" + WebUtils.XmlEscape(ai.u) + "\" ";

     if(!WebUtils.IsNullOrEmpty(ai.a)) {
      sb += "style=\"" + ai.a + "\" ";
     }

     if(!WebUtils.IsNullOrEmpty(ai.J)) {
        sb += "xs:type=\"" + ai.J + "\" ";
     }

     if(!WebUtils.IsNullOrEmpty(ai.L)) {
       sb += "other=\"" + ai.L + "\" ";
     }

     if(!WebUtils.IsNullOrEmpty(ai.f)) {
       sb += "alias=\"" + ai.f + "\" ";
     }

     if(ai.aig) {
      sb += "key=\"true\" ";
     }

     // values
      if(ai.aif != null && ai.aif.GetCount() > 0) {
           sb += "values=\"";
           for(int j=0; j<ai.aif.GetCount(); j++) {
             if(j != 0) {
                        sb += ",";
                   }
                   sb += WebUtils.XmlEscape((string)ai.aif.GetAt(j));
           }
           sb += "\" ";
       }

        sb += "/>\n";
      }
   }

     sb += "</info>";

     string gg = sb;
     return gg;
}

/// <summary>
/// ExportMode values: ModeSummary 0, ModeInputs 1 (also ModeDefault), ModeOutputs 2, ModeAttributes
/// 3.
/// </summary>
public static int ModeSummary = 0;
/// <summary>
/// The three sentences that HandleRequest joins into the description when UseRsbInfoText is true.
/// </summary>
private static String[] EmptyInfoMessages = {
  "This service does not define any meta-information (see the keyword rsb:info in RSBScript guide).",
  "Please encourage the administrator of this service to describe the API of this service.",
  "Simple meta-information not only clarifies the usage but also facilitates calling the service using software tools."};

    public static int ModeInputs = 1;
    public static int ModeDefault = 1;
    public static int ModeAttributes = 3;
    public static int ModeOutputs = 2;

    /// <summary>
    /// A null or empty argument leaves SupportedMethods unchanged.
    /// </summary>
    public void SetMethods(string m) {
        bool eko = m == null || m.Equals("");
        if(!eko) {
           SupportedMethods = m;
        }
    }


}
}
