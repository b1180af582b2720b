/*
 * Holds one operation's metadata and turns it into documentation and request checks. Initialize
 * runs a RequestProcessor bound to this instance on a metadata script, and ParseMetadataRow stores
 * each row into the shared input, output, attribute and namespace lists and the info fields.
 * ProcessRequest then chooses an output by mode: plain-text usage, WSDL, gadget module XML, a
 * spreadsheet web-query workbook, info XML, an HTML form, or info elements filled on the context.
 * BuildRequestInfo and BuildInfoItem check incoming values against the same lists through
 * ValidateInputs. BuildInfoItem also records the namespace count and prefix that
 * GetNamespaceCursor and GetCurrentPrefix return. Once any attr row has been parsed, several
 * generators switch to an attributes-only form.
 */
using System;
using MelmeTro;

namespace App.Operations
{
internal sealed class OperationService : ServiceBase
{
  /// <summary>
  /// These values are compared against OutputFormat in ProcessRequest's default branch. 0 writes
  /// the summary row, inputs, namespaces and outputs; 1 writes inputs; 3 writes namespaces; 2
  /// writes outputs. Attribute rows are written whatever the format. DataFormat and InputFormat
  /// share the value 1.
  /// </summary>
  public static int SummaryFormat = 0;
  public static int DataFormat = 1;
  public static int InputFormat = 1;
  public static int OutputDataFormat = 3;
  public static int OutputFormatAlt = 2;

  /// <summary>
  /// BuildInfoItem resets this and adds one per declared namespace. GetNamespaceCursor returns it,
  /// so it stays 0 until BuildInfoItem has run.
  /// </summary>
  private int namespaceCount = 0;

  internal String wildcardName = "*";
  /// <summary>
  /// Filled by ParseMetadataRow. An attr row is appended to attributes, inputs and outputs as one
  /// shared object, so a change to it shows in all three lists.
  /// </summary>
  internal ObjectList inputs=null;
  internal ObjectList outputs=null;
  /// <summary>
  /// Any entry here switches GenerateServiceInfo, WriteInfoAttributes and BuildInfoXml to their
  /// attribute-only output, and makes ProcessRequest skip namespace and output rows.
  /// </summary>
  internal ObjectList attributes=null;
  /// <summary>
  /// Parallel to namespaceUris: index i in both lists comes from the same ns row, and every reader
  /// walks them by that shared index. Both are created only in the constructor, so Initialize keeps
  /// earlier entries.
  /// </summary>
  internal ObjectList namespacePrefixes=null;
  internal ObjectList namespaceUris=null;

  // the following are info vars

  public String Title="";
  internal String Link="";
  internal String OperationName="";
  internal String Keywords="";
  /// <summary>
  /// Set by BuildInfoItem to each prefix it visits. That loop runs backwards, so this ends as the
  /// first declared prefix.
  /// </summary>
  internal String currentPrefix="";
  internal String Description = "";
  internal String Style="";
  /// <summary>
  /// Stays null unless a treatas key is read. BuildInfoItem writes rss:treatas only when this is
  /// non-null.
  /// </summary>
  internal String TreatAs=null;

  internal String Url=null;
  /// <summary>
  /// Replaced only through SetMethods, and only with a non-empty value.
  /// </summary>
  internal String Methods = "";
  internal String Properties="";

  internal int OutputFormat=0;
  /// <summary>
  /// True only when the strict value equals "true", ignoring case. Any other text, such as "yes",
  /// gives false.
  /// </summary>
  internal bool IsStrict=false;
  /// <summary>
  /// When true, ProcessRequest replaces the description with the joined missingInfoMessages, even
  /// if a description was declared.
  /// </summary>
  public bool UseUsageInfo=false;

  /// <summary>
  /// Initialize replaces this with a processor bound to this instance. ParseMetadataRow reads the
  /// current row from whatever processor is held here.
  /// </summary>
  RequestProcessor parser = new RequestProcessor(null, new Object()); 

  /// <summary>
  /// Joined with a space after each sentence when UseUsageInfo is set, so the resulting text ends
  /// with a space.
  /// </summary>
  static String[] missingInfoMessages = {"This service does not define any meta-information (see the keyword rsb:info in RSBScript guide).",
"Please encourage the administrator of this service to describe the API of this service.",
"Simple meta-information not only clarifies the usage but also facilitates calling the service using software tools."
};
  
  
  public OperationService(String name) 
  {
    // The item lists start empty. The namespace lists are created only here, while Initialize
    // recreates just inputs, outputs and attributes.
    inputs = new ObjectList();
    outputs = new ObjectList();
    attributes = new ObjectList();
    namespacePrefixes = new ObjectList();
    namespaceUris = new ObjectList();
    OperationName = name;
    
  }
  
  
  // for creating the related documentation

  ExecutionLog BuildDataRow(String n, String v)
  {
    // Builds one two-cell spreadsheet row with both cells typed as strings and both values
    // XML-encoded. GenerateExcelInfoString adds one such row per parameter, directly under its
    // header row.
    ExecutionLog sbnote = new ExecutionLog();

    sbnote.sj("\n   <Row ss:AutoFitHeight='0'>");
    sbnote.sj("\n    <Cell><Data ss:Type='String'>" + WebHelpers.XmlEncode(n) + "</Data></Cell>");
    sbnote.sj("\n    <Cell><Data ss:Type='String'>" + WebHelpers.XmlEncode(v) + "</Data></Cell>");
    sbnote.sj("\n   </Row>");

    return sbnote;
  }



  /// <summary>
  /// Builds the plain-text usage page for the infocon mode. Without attr rows it lists inputs split
  /// by the required flag, then outputs. With attr rows it lists only the attributes; those rows
  /// also sit in inputs and outputs, so this avoids printing each one three times.
  /// </summary>
  private String GenerateServiceInfo()
  {
    String txt = "";

    bool hasOptional = false;
    bool hasRequired = false;

    // Required and optional inputs collect in separate buffers. Each section can then be written
    // under its own heading after the loop, keeping declaration order inside it.
    String reqStrBld = "";
    String optStrBld = "";

    txt += "\n\n Usage Info \n";
    txt += "-------------\n\n";
    txt += " " + SPad("Name") + OperationName + "\n";
    txt += " " + SPad("Description") + Description + "\n";
    txt += " " + SPad("Methods") + this.Methods + "\n";
    
    if  (attributes.ItemCount()==0)
    {
      for (int i=0;i<inputs.ItemCount();i++)
      {
        OperationAttribute ins = (OperationAttribute)(inputs.GetAt(i));
        // agd is set when the input's req value was "true"; every other input counts as optional.
        if (!ins.agd)
        {
          optStrBld += Gen(ins);
          hasOptional = true;
        }
        else
        {
          hasRequired = true;
          reqStrBld += Gen(ins);
        }
      }


      if (hasRequired)
      {
        txt += "\n Required Input Attributes ";
        txt += "\n---------------------------\n\n";
        txt += reqStrBld;
      }


      if (hasOptional)
      {
        txt += "\n Optional Input Attributes ";
        txt += "\n---------------------------\n\n";
        txt += optStrBld;
      }

      // The heading is written inside the loop when i is 0. With no outputs, neither the heading
      // nor the section appears.
      for (int i=0;i<outputs.ItemCount();i++)	  
      {
        if (i==0)
        {
          txt += "\n Output Attributes ";
          txt += "\n-------------------\n\n";	  
        }
        OperationAttribute ins = (OperationAttribute)(outputs.GetAt(i));
        txt += Gen(ins);
      }
    }
    else
    {
      // Same pattern as the outputs loop: the heading is written only when there is a first
      // attribute.
      for (int i=0;i<attributes.ItemCount();i++)	  
      {
        if (i==0)
        {
          txt += "\n Data Attributes ";
          txt += "\n-------------------\n\n";	  
        }
        OperationAttribute ins = (OperationAttribute)(attributes.GetAt(i));
        txt += Gen(ins);
      }
    }

    return txt;
  }



  /// <summary>
  /// Builds a SpreadsheetML workbook whose web query posts parameters back to this service and
  /// refreshes on open. Parameters come first from the request element's names that do not start
  /// with @, one pair per value. Then come inputs with plain names that are required or have a
  /// default and are not already listed.
  /// </summary>
  private String GenerateExcelInfoString(InfoElement instrans,String u)
   {

    ObjectList cn = new ObjectList();
    ObjectList cnn = new ObjectList();

    // Falls back to 10 when there are no outputs. The value becomes the last column of the named
    // result range.
    int maxrows = outputs.ItemCount();

    if (maxrows==0)
      maxrows=10;

    // u is @html or @html-x, as chosen by ProcessRequest. The query URL is the current server URL,
    // then ?, then that mode.
    String iqdm = WebHelpers.GetCurrentServerUrl()+"?"+u;

    String iqtxt = "";
    // ff marks the first pair, so the &amp; separator goes only between pairs.
    bool ff = true;

    ObjectList c2 = instrans.so("*");
    for (int i=0;i<c2.ItemCount();i++)
    {
      
      String a2 = (String)c2.GetAt(i);
      // Names beginning with @ are not turned into parameters.
      if (a2.StartsWith("@"))
        continue;

      ObjectList b = instrans.sj(a2,true);

      // Each value adds its own row, so a name given twice yields two rows with the same name. The
      // post entry carries the 1-based value index: name q with two values gives q=["q1","q"] and
      // then q=["q2","q"], with quotes written as &quot;.
      for (int j=0;j<b.ItemCount();j++)
      {
        cn.Add(a2);
        cnn.Add((String)(b.GetAt(j)));

        if (!ff)
          iqtxt += "&amp;";
        String ea2 = WebHelpers.XmlEncode(a2);
        iqtxt += ea2 + "=[&quot;" + ea2 + (j+1) + "&quot;,&quot;" + ea2 + "&quot;]";
        ff=false;
      }
    }

    for (int i=0;i<inputs.ItemCount();i++)
    {
      OperationAttribute ins = (OperationAttribute) (inputs.GetAt(i));
      
      
      AttributeDefinition plain = WebHelpers.ParseNameOnly(ins.t);
      // Inputs whose name does not parse, or parses with agw or agx set, are skipped.
      if (plain==null || plain.agw || plain.agx)
      {
        continue;
      }
      
      if (!ins.agd && ins.g==null)
        continue;
      // A name already taken from the request keeps the request's value, not the input's default.
      if (cn.Contains(ins.t))
        continue;

      cn.Add(ins.t);
      // A required input without a default gets an empty value cell.
      cnn.Add(ins.g==null?"":ins.g);
      
      if (!ff)
        iqtxt += "&amp;";
      String et = WebHelpers.XmlEncode(ins.t);
      iqtxt += et + "=[&quot;" + et +"&quot;,&quot;" + et +"&quot;]";
      ff=false;
    }

    // rows is the parameter count plus 4. For example, three parameters place the named result
    // range on row 7.
    int rows = cn.ItemCount()+4;

    ExecutionLog xml = new ExecutionLog();

    xml.sj("\n<?xml version='1.0'?>");
    xml.sj("\n<?mso-application progid='Excel.Sheet'?>");
    xml.sj("\n<Workbook xmlns='urn:schemas-microsoft-com:office:spreadsheet'");
    xml.sj("\n xmlns:o='urn:schemas-microsoft-com:office:office'");
    xml.sj("\n xmlns:x='urn:schemas-microsoft-com:office:excel'");
    xml.sj("\n xmlns:ss='urn:schemas-microsoft-com:office:spreadsheet'");
    xml.sj("");
    xml.sj("\n <DocumentProperties xmlns='urn:schemas-microsoft-com:office:office'>");
    xml.sj("\n  <Author>MelmeTro Excel Generator</Author>");
    xml.sj("\n  <LastAuthor>MelmeTro Excel Generator</LastAuthor>");
    xml.sj("\n  <Created>" + WebHelpers.GetTimestamp() + "</Created>");
    xml.sj("\n  <Company>MelmeTro</Company>");
    xml.sj("\n  <Version>12.00</Version>");
    xml.sj("\n </DocumentProperties>");
    xml.sj("\n <Styles>");
    xml.sj("\n  <Style ss:ID='s82'>");
    xml.sj("\n   <Borders>");
    xml.sj("\n    <Border ss:Position='Bottom' ss:LineStyle='Continuous' ss:Weight='1' />");
    xml.sj("\n   </Borders>");
    xml.sj("\n   <Font ss:FontName='Calibri' x:Family='Swiss' ss:Size='11' ss:Color='#000000' ss:Bold='1'/>");
    xml.sj("\n  </Style>");
    xml.sj("\n  <Style ss:ID='s83'>");
    xml.sj("\n   <Borders>");
    xml.sj("\n    <Border ss:Position='Bottom' ss:LineStyle='Continuous' ss:Weight='1' />");
    xml.sj("\n   </Borders>");
    xml.sj("\n   <Font ss:FontName='Calibri' x:Family='Swiss' ss:Size='11' ss:Color='#000000' ss:Italic='1'/>");
    xml.sj("\n  </Style>");    
    xml.sj("\n </Styles>");
    xml.sj("\n");
    xml.sj("\n <Worksheet ss:Name='" + OperationName + "'>");
    xml.sj("\n  <Names>");
    xml.sj("\n   <NamedRange ss:Name='MelmeTro_Result_Range' ss:RefersTo='=" + OperationName + "!R" + rows + "C1:R" + rows + "C" + maxrows + "'/>");
    xml.sj("\n  </Names>");
    xml.sj("\n  <Table ss:ExpandedColumnCount='40' ss:ExpandedRowCount='80' x:FullColumns='1' x:FullRows='1' ss:DefaultRowHeight='15'>");

    // The header row is written once, before the first parameter, so it is row 1 and parameter i
    // lands on row i + 2. With no parameters the table has no rows.
    for (int i=0;i<cn.ItemCount();i++)
    {
      if (i==0)
      {
        xml.sj("\n   <Row ss:AutoFitHeight='0'>");
        xml.sj("\n    <Cell ss:StyleID='s82'><Data ss:Type='String'>Input Parameters</Data></Cell>");
        xml.sj("\n    <Cell ss:StyleID='s83'><Data ss:Type='String'>(Please enable data connections to retrieve data from the service.)</Data></Cell>");
        // Twenty-five extra cells in style s83 carry that style's bottom border across the header
        // row.
        for (int j=0;j<25;j++)
        {
          xml.sj("\n    <Cell ss:StyleID='s83'/>");
        }
        xml.sj("\n   </Row>");
      }
      xml.sj(BuildDataRow((String)cn.GetAt(i),(String)cnn.GetAt(i)));
    }

    xml.sj("\n  </Table>");
    xml.sj("\n  <QueryTable xmlns='urn:schemas-microsoft-com:office:excel'>");
    xml.sj("\n   <RefreshOnFileOpen/>");
    xml.sj("\n   <Name>MelmeTro_Result_Range</Name>");
    xml.sj("\n   <AutoFormatFont/>");
    xml.sj("\n   <AutoFormatPattern/>");
    xml.sj("\n   <QuerySource>");
    xml.sj("\n    <QueryType>Web</QueryType>");
    xml.sj("\n    <EnableRedirections/>");
    xml.sj("\n    <RefreshedInXl9/>");
    xml.sj("\n    <URLString x:HRef='" + iqdm + "'/>");
    xml.sj("\n    <WebPostString>" + iqtxt + "</WebPostString>");
    xml.sj("\n    <HTMLTables>");
    xml.sj("\n     <Number>1</Number>");
    xml.sj("\n    </HTMLTables>");
    xml.sj("\n    <VersionLastEdit>3</VersionLastEdit>");
    xml.sj("\n    <VersionLastRefresh>3</VersionLastRefresh>");

    // Adds one query parameter per table row. Each is named from the encoded name plus its 1-based
    // position and reads its value from column 2 of row i + 2, the row the table loop gave it. The
    // query refreshes when that cell changes.
    for (int i=0;i<cn.ItemCount();i++)
    {
      String cs = (String)cn.GetAt(i);
      xml.sj("\n    <Parameter>");
      xml.sj("\n     <Name>" + WebHelpers.XmlEncode(cs) + (i+1) + "</Name>");
      xml.sj("\n     <SQLType>Character</SQLType>");
      xml.sj("\n     <ParameterType>Formula</ParameterType>");
      xml.sj("\n     <Formula>" + OperationName + "!R" + (i+2) + "C2</Formula>");
      xml.sj("\n     <NonDefaultName/>");
      xml.sj("\n     <RefreshOnChange/>");
      xml.sj("\n    </Parameter>");
    }

    xml.sj("\n   </QuerySource>");
    xml.sj("\n  </QueryTable>");
    xml.sj("\n </Worksheet>");
    xml.sj("\n</Workbook>");

    String rt = xml.ng();

    return rt;
   }

  
  /// <summary>
  /// Builds an HTML form page with a header showing the title and description. Required inputs come
  /// first, optional ones sit in a collapsible block, and a submit button posts back to the current
  /// server URL.
  /// </summary>
  private String GenerateHtmlString()
  {
    ExecutionLog hb = new ExecutionLog(); 


    String t = Title;
    if (t==null)
      t = OperationName;

    hb.sj(VP.sj(t));
    

    hb.sj("<div data-role=\"page\">\n");
    hb.sj("  <div data-role=\"header\">\n");
    hb.sj("    <h1>").sj(t).sj("</h1>\n");
    hb.sj("  </div>\n");
    hb.sj("  <p>").sj(Description).sj("</p>\n");
    

    ExecutionLog required_hb = new ExecutionLog(); 
    ExecutionLog more_hb = new ExecutionLog(); 
    // Only inputs with plain parsed names get fields. The id uses the input's index in the full
    // list, so ids stay distinct even when some inputs are skipped.
    for (int i=0; i<inputs.ItemCount(); i++)
    {
      OperationAttribute ins = (OperationAttribute) (inputs.GetAt(i));
      
      AttributeDefinition plain = WebHelpers.ParseNameOnly(ins.t);
      if (plain!=null && !plain.agw && !plain.agx)
      {
        String st = VP.g(ins.t,("id"+i), ins.K,ins.g, ins.s, ins.age);
        
        // The required flag alone decides the section, whether or not the input has a default.
        if (ins.agd)
        {
          required_hb.sj(st);
        }
        else
        {
          more_hb.sj(st);
        }
      }
    }
    
    hb.sj("  <form action=\"" + WebHelpers.GetCurrentServerUrl()+"?@"+Constants.nn + "\" method=\"post\">\n");

    
    if (required_hb.sy()>0)
    {
      hb.sj("    <h3>Required Parameters</h3>\n");
      hb.sj(required_hb);
    }
    
    if (more_hb.sy()>0)
    {
      hb.sj("    <div data-role=\"collapsible\" data-collapsed=\"true\">\n");  
      hb.sj("      <h3>Optional Parameters</h3>\n");
      hb.sj(more_hb);
      hb.sj("</div>\n");
    }
    
    hb.sj("    <div data-role=\"fieldcontain\">\n");
    hb.sj("      <button type=\"submit\" data-theme=\"a\">Submit</button>\n");
    hb.sj("    </div>\n");
    hb.sj("  </form>\n");
    
    hb.sj(VP.sP());

    String st1 = hb.ng();
    return st1;
  }

  
  
  /// <summary>
  /// Parses the metadata script m into this instance. The three item lists are replaced first, then
  /// a processor bound to this object is created and run on m. Namespace lists are not cleared, so
  /// a second call keeps the first call's prefixes. Any exception is caught and discarded, which
  /// leaves whatever rows were stored before it.
  /// </summary>
  public void Initialize(String m)
  {
    inputs = new ObjectList();
    outputs = new ObjectList();
    attributes = new ObjectList();

    try
    {
      parser = new RequestProcessor(this, this);

      parser.sI(true);
      parser.sX(m);
    }
    catch(System.Exception)
    {
    }
  }
  

  /// <summary>
  /// Dispatches on the context's mode string. infocon, wsdl, googlegadgetinfo, iqy, infoxml and the
  /// Constants.nE mode each build one text result and store it on the context. Any other mode,
  /// including none, fills the context's info elements from the metadata.
  /// </summary>
  public void ProcessRequest(RequestContext context)
  {
    if (context.aso.n != null && context.aso.n.Equals("infocon"))
    {
      String atab = GenerateServiceInfo();
      context.aso.ahf = NameComparer.sQ(atab);
    }
    else if (context.aso.n != null && context.aso.n.Equals("wsdl"))
    {
      WsdlBuilder wsd = new WsdlBuilder();
      String atab = wsd.BuildWsdl(this,context.nt());
      context.aso.ahf = NameComparer.sQ(atab);
    }
    else if (context.aso.n != null && context.aso.n.Equals("googlegadgetinfo"))
    {
      String atab = GenerateGoogleGadgetInfoString();
      
      
      // Content headers are set only when that header lookup returns non-null; the body is
      // produced either way.
      if (context.sM(ContentHeaders.g)!=null)
      {
        context.sM(ContentHeaders.g).so("Content-Type","application/xml");
      }
      context.aso.ahf = NameComparer.sQ(atab);
    }
    else if (context.aso.n != null && context.aso.n.Equals("iqy"))
    {
      // @html-x is chosen when WebHelpers.ContainsText finds Constants.K in the request.
      String u = "@html";
      if (WebHelpers.ContainsText(Constants.K,context.aso))
        u="@html-x";

      String atab = GenerateExcelInfoString(context.nt(),u);

      if (context.sM(ContentHeaders.g)!=null)
      {
        context.sM(ContentHeaders.g).so("Content-Type","application/vnd.ms-excel");
        // The attachment is named after the operation with .xml appended.
        context.sM(ContentHeaders.g).so("Content-Disposition","attachment; filename=" + OperationName + ".xml");
      }

      context.aso.ahf = NameComparer.sQ(atab);
    }
    else if (context.aso.n != null && context.aso.n.Equals("infoxml"))
    {
      String atab = BuildInfoXml();
      context.aso.ahf = NameComparer.sQ(atab);
    }
    else if (context.aso.n != null && context.aso.n.Equals(Constants.nE))
    {
      String atab = GenerateHtmlString();
      context.aso.ahf = NameComparer.sQ(atab);
    }
    else
    {

      //Handling if no info is given by the user.
      String tit = "";
      String desc = "";
      // A null or empty title falls back to the operation name. A null or empty description gets a
      // generated sentence naming the operation.
      if (Title == null || Title.Equals(""))
      {
        tit = OperationName;
      }
      else
      {
        tit = Title;
      }

      if (Description == null || Description.Equals(""))
      {
        desc = "Usage information for the operation " + OperationName + ".";  
      }
      else
      {
        desc = Description;
      }

      // This overrides even a declared description.
      if (UseUsageInfo==true)
      {
        desc="";
        for (int k = 0; k < missingInfoMessages.Length; k++)
        {
          desc += missingInfoMessages[k] + " ";
        }
      }
      // instrans gets the resolved title and description with the raw info fields. ts2 receives
      // the per-entry rows written below.
      InfoElement instrans = context.nL();
      instrans.so("rss:title", tit);
      instrans.so("rss:description", desc);
      instrans.so("info:methods", this.Methods);
      instrans.so("info:keywords",Keywords);
      instrans.so("info:url",Url);
      instrans.so("info:treatas",TreatAs);
      instrans.so("info:properties",this.Properties);

      InfoElement ts2 = context.nj();
      ts2.sg("info", global::Constants.j + "info");
      // The summary row is written only in format 0.
      if (OutputFormat == OperationService.SummaryFormat)
      {
        ts2.so("info:type","summary");
        ts2.so("info:name",tit);
        ts2.so("info:title",tit);
        ts2.so("info:description",desc);
        ts2.so("info:methods",this.Methods);
        ts2.so("info:keywords",Keywords);
        ts2.so("info:url",Url);
        ts2.so("info:treatas",TreatAs);
        ts2.so("info:properties",this.Properties);

        context.sF(ts2);
      }
      
      
      //to check if one attribute is both in 'attributes' and 'inputs'
      ObjectList cnt = new ObjectList();
      // Attribute rows are written whatever OutputFormat is.
      if (attributes.ItemCount()!=0)
      {
        for (int i=0; i<attributes.ItemCount(); i++)
        {
          ts2.sg("info:*");
          OperationAttribute ins = (OperationAttribute)(attributes.GetAt(i));      

          if (!WebHelpers.EqualsIgnoreCase(ins.t,wildcardName)) continue;

          ts2.so("info:type","data");
          ts2.so("info:name",ins.t);
          cnt.Add(ins.t);
          ts2.so("info:datatype",ins.L);
          ts2.so("info:description",ins.s);
          // Concatenating a bool gives "True" or "False", whereas info:required below writes
          // lowercase "true" or "false".
          ts2.so("info:iskey",""+ins.agf);
          ts2.so("info:isreadonly",""+ins.agg);
          ts2.so("info:properties",ins.a);
          ts2.so("info:columnsize",ins.V);
          ts2.so("info:other",ins.M);
          ts2.so("info:alias",ins.o);
          ts2.so("info:scale",ins.H);
          ts2.so("info:reference",ins.r);
          if ((ins.age!=null) && ins.age.ItemCount()>0)
          {
            ts2.sH("info:value",ins.age);
          }
          if (ins.g!=null)
          {
            ts2.so("info:default",ins.g);
          }
          else
          {
            // The cast selects the String overload for the null argument, so the default key is
            // still written.
            ts2.so("info:default",(String)null);
          }
          
          // Every pair stored from other-namespace keys in ParseMetadataRow is copied out under
          // the other: prefix.
          ObjectEnumerator others = ins.agh.sz();
          while (others.HasNext()==true)
          {
            String name = (String)others.Next();
            String value = (String)ins.agh.sj((String)name);
            ts2.so("other:"+name,value);
          }

          context.sF(ts2);   
        }
      }
      
      // Inputs appear in formats 0 and 1. Entries already written as attributes are skipped
      // through cnt.
      if (OutputFormat == OperationService.SummaryFormat || OutputFormat == OperationService.DataFormat)
      {
        for (int i=0; i<inputs.ItemCount(); i++)
        {
          ts2.sg("info:*");
          OperationAttribute ins = (OperationAttribute)(inputs.GetAt(i));

          if (!(WebHelpers.EqualsIgnoreCase(ins.t,wildcardName) && !cnt.Contains(ins.t))) continue;
          
          ts2.so("info:type","input");
          ts2.so("info:name",ins.t);
          ts2.so("info:datatype",ins.L);
          ts2.so("info:description",ins.s);
          ts2.so("info:required",(ins.agd?"true":"false"));
          // A missing group is written as an empty string, not null.
          ts2.so("info:group",ins.n!=null?ins.n:"");
          ts2.so("info:source",ins.j);
          ts2.so("info:style",ins.K);
          ts2.so("info:other",ins.M);
          ts2.so("info:alias",ins.o);
          
          if ((ins.age!=null) && ins.age.ItemCount()>0)
          {
            ts2.sH("info:value",ins.age);
          }
          if (ins.g!=null)
          {
            ts2.so("info:default",ins.g);
          }
          else
          {
            ts2.so("info:default",(String)null);
          }

          ObjectEnumerator others = ins.agh.sz();
          while (others.HasNext()==true)
          {
            String name = (String)others.Next();
            String value = (String)ins.agh.sj((String)name);
            ts2.so("other:"+name,value);
          }   
          context.sF(ts2);   
        }
      }
      
      // Namespace and output rows are written only when there are no attr rows.
      if (attributes.ItemCount() == 0)
      {

        if (OutputFormat == OperationService.SummaryFormat || OutputFormat == OperationService.OutputDataFormat) // for namespaces
        {
          for (int i=0; i<namespacePrefixes.ItemCount(); i++)
          {
            ts2.sg("info:*");
            String pr = (String)namespacePrefixes.GetAt(i);
            String ns = (String)namespaceUris.GetAt(i);
            ts2.so("info:prefix",pr);
            ts2.so("info:namespace",ns);
            ts2.so("info:type","namespace");

            context.sF(ts2);   
          }
        }


        if (OutputFormat == OperationService.SummaryFormat || OutputFormat == OperationService.OutputFormatAlt) // for output
        {
          for (int i=0; i<outputs.ItemCount(); i++)
          {
            ts2.sg("info:*");
            int k = 0;
            OperationAttribute ins = (OperationAttribute)(outputs.GetAt(i));
            
            if (!WebHelpers.EqualsIgnoreCase(ins.t,wildcardName)) continue;
            
            String pref = "";
            String t = ins.t;
            
            // A prefix written in the name wins; otherwise the first declared prefix is used. For
            // example, x:price gives prefix x and name x:price, while price with prefixes [a, b]
            // is reported as a:price.
            k = t.IndexOf(':');
            if (k!=-1)
            {
              pref = t.Substring(0,k);
              t = t.Substring((k+1));
            }
            else
            {
              if (namespacePrefixes.ItemCount() > 0)
              {
                pref = (String)namespacePrefixes.GetAt(0);
              }
            }
            
            ts2.so("info:type","output");
            ts2.so("info:name",(pref.Length==0?"":(pref+":"))+t);
            ts2.so("info:datatype",ins.L);
            ts2.so("info:description",ins.s);
            ts2.so("info:columnsize",ins.V);
            ts2.so("info:other",ins.M);
            ts2.so("info:alias",ins.o);
            
            // info:ns is looked up by exact prefix. The loop leaves j equal to the count only when
            // nothing matched, and then Constants.atf is written.
            if (!WebHelpers.IsNullOrEmpty(pref))
            {
              int j = 0;
              for (j=0; j<namespacePrefixes.ItemCount(); j++)
              {
                if (pref.Equals((String)namespacePrefixes.GetAt(j)))
                {
                  ts2.so("info:ns",(String)namespaceUris.GetAt(j));
                  break;
                }
              }
              if (j==namespacePrefixes.ItemCount())
              {
                ts2.so("info:ns",global::Constants.atf);
              }
            }
            
            
            ObjectEnumerator others = ins.agh.sz();
            while (others.HasNext()==true)
            {
              String name = (String)others.Next();
              String value = (String)ins.agh.sj((String)name);
              ts2.so("other:"+name,value);
            }   
            
            context.sF(ts2);   
          }
        }
      }
    }      
  }

  // Google Gadget Constants
  private String GenerateGoogleGadgetInfoString()
  {

    // Builds gadget module XML with a fixed size, author and icon preferences, and one UserPref
    // per input. A url Content element points back at the current server URL with a fixed mode
    // suffix.
    String gheight = "600";
    String gwidth = "800";
    
    String gauthor = "MelmeTro Gadget Generator";
    String gauthorEmail = "info@publisher.example";
    String gscrolling = "true";
    String gicon = "http://publisher.example/favicon.ico";
    String gtitle_url = "http://www.publisher.example";
    
    
    String ast = "";
    String redirecturl = WebHelpers.GetCurrentServerUrl();
    redirecturl +="?@igoogle";
    
    //Adding custom title.
    
    ast+="<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";
    ast+="\n\t<Module>";
    ast+="\n\t\t<ModulePrefs title=\"" + Title + "\"";
    ast+="\n\t\t\t title_url=\"" + gtitle_url + "\"";
    ast+="\n\t\t\t height=\"" + gheight + "\"";
    ast+="\n\t\t\t width=\"" + gwidth + "\"";
    ast+="\n\t\t\t author=\"" + gauthor + "\"";
    ast+="\n\t\t\t author_email=\"" + gauthorEmail + "\"";
    ast+="\n\t\t\t scrolling=\"" + gscrolling + "\">";
    ast+="\n\t\t\t<Icon>" + gicon + "</Icon>";
    ast+="\n\t\t</ModulePrefs>";

    for (int i=0; i<inputs.ItemCount(); i++)
    {
      OperationAttribute ins = (OperationAttribute) (inputs.GetAt(i));
      
      // Inputs with allowed values become enum preferences with one EnumValue each; all others are
      // strings. For example, values a,b give datatype enum and two EnumValue children.
      String dtype="string";
      String req="false";
      String vals = "";
      
      if (ins.agd)
      {
        req="true";
      }
      
      if ((ins.age!=null) && ins.age.ItemCount()>0)
      {
        for (int j=0; j<ins.age.ItemCount(); j++)
        {
          vals += "\n\t\t\t<EnumValue value=\"" + ins.age.GetAt(j) + "\"/>";
        }
        dtype="enum";
      }

      ast+="\n\t\t<UserPref name=\"" + ins.t + "\" display_name=\"" + ins.s + "\"";
      ast+=" datatype=\"" + dtype + "\"";
      // A missing default concatenates as an empty string, giving default_value="".
      ast+=" default_value=\"" + ins.g + "\"";
      // The closing quote of required is added by the branch that follows. That branch also
      // chooses between a self-closing tag and one that wraps the EnumValue children.
      ast+=" required=\"" + req;    
      
      if (vals.Length > 0)
      {
        ast+="\">" + vals + "\n\t\t</UserPref>";    
      }
      else
      {
        ast += "\"/>";
      }
   
    }

    
    ast+="\n\t\t<Content preferred_width=\"" + gwidth + "\" preferred_height=\"" + gheight + "\" type=\"url\" href=\"" + redirecturl + "\"/>";
    ast+="\n\t</Module>";


    return ast;
  }

  public void OnBinaryData(byte[] bs)
  {
    //NOP
  }
  
  public void OnText(String s)
  {
    //NOP
  }
  
  /// <summary>
  /// Stores one metadata row according to its element name. info fills the operation fields; input,
  /// attr and output each build an OperationAttribute; ns adds a prefix and URI pair. Key names are
  /// lowercased and mostly matched by prefix, so desc, description and Descr set the same field,
  /// and the first matching branch wins for each key. Values keep their case.
  /// </summary>
  public void ParseMetadataRow(String path, String elementName, String text, bool flag)
  {
    Element row = parser.cna;
    if (elementName.Equals("info"))
    {
      for (int i=0;i<row.clt.ItemCount();i++)
      {
        NameValueItem rp = (NameValueItem)(row.clt.GetAt(i));
        String name = rp.ng().ToLower();
        String value = rp.nn();
        
        if (name.StartsWith("desc"))
        {
          Description = value;
        }
        else if (name.StartsWith("url"))
        {
          Url = value;
        }
        else if (name.StartsWith("title"))
        {
          Title = value;
        }
        else if (name.StartsWith("style"))
        {
          Style = value;
        }
        else if (name.Equals("link"))
        {
          Link = value;
        }
        else if (ReadModeOptions.su(name,"strict"))
        {
          String st = value;
          IsStrict = st.ToLower().Equals("true");
        }
        else if (ReadModeOptions.su(name,"treatas"))
        {
          TreatAs = value;
        }
        else if (ReadModeOptions.su(name,"keywords"))
        {
          Keywords = value;
        }
        else if (name.StartsWith("prop"))
        {
          this.Properties = value;
        }
      }
    }
    else if (elementName.Equals("input"))
    {
      OperationAttribute lin = new OperationAttribute();
      for (int i=0;i<row.clt.ItemCount();i++)
      {
        NameValueItem rp = (NameValueItem)(row.clt.GetAt(i));
        String name = rp.ng().ToLower();
        String value = rp.nn();
        String ns = rp.ns().ToLower();

        // Keys in the other namespace are checked first, so other:desc goes into the extra pairs
        // rather than the description.
        if (ns.Equals("other"))
        {
          lin.agh.sQ(name,value);
        }
        else if (name.StartsWith("desc"))
        {
          lin.s = value;
        }
        else if (name.StartsWith("nam"))
        {
          lin.t = value;
        }
        else if (name.StartsWith("req"))
        {
          String st = value;
          // Required is true only for "true" in any case; "yes" or "1" give false.
          lin.agd = st.ToLower().Equals("true");
        }
        else if (name.StartsWith("def"))
        {
          lin.g = value;
        }
        else if ((name.StartsWith("type")) && ns.Equals("xs"))
        {
          lin.L = value;
        }
        else if (name.StartsWith("value"))
        {
          String st = value;
          // Allowed values are split on commas and each one trimmed, so "asc, desc " becomes asc
          // and desc. Later checks compare against these exactly, including case.
          lin.age = WebHelpers.SplitTokens(st,",");
          for (int j=0; j<lin.age.ItemCount(); j++)
          {
            String t = (String)lin.age.GetAt(j);
            lin.age.SetAt(t.Trim(),j);
          }
        }
        else if (name.StartsWith("style"))
        {
          lin.K = value;
        }
        else if (name.Equals("source") || name.Equals("src"))
        {
          lin.j = value;
          AttributeDefinition sourceName = WebHelpers.ParseNameOnly(lin.j);
          if (sourceName!=null && sourceName.agw==false && sourceName.agx==false)
          {
            lin.j = sourceName.n;
          }
          else
          {
            lin.j = null;
          }
        }
        else if (name.Equals("group"))
        {
          lin.n = value;
        }
        else if (name.StartsWith("key"))
        {
          String st = value;
          lin.agf = st.ToLower().Equals("true");
        }
        else if (name.StartsWith("prop"))
        {
          lin.a = value;
        }
        else if (name.StartsWith("other"))
        {
          lin.M = value;
        }
        else if (name.StartsWith("alias"))
        {
          lin.o = value;
        }
      }
      // The input is appended even when the row had no name key.
      inputs.AppendItem(lin);   
    }
    else if (elementName.Equals("attr"))
    {
      OperationAttribute onl = new OperationAttribute();
      for (int i=0;i<row.clt.ItemCount();i++)
      {
        NameValueItem rp = (NameValueItem)(row.clt.GetAt(i));
        String name = rp.ng().ToLower();
        String ns = rp.ns().ToLower();
        String value = rp.nn();
        
        if (ns.Equals("other"))
        {
          onl.agh.sQ(name,value);
        }
        else if (name.StartsWith("desc"))
        {
          onl.s = value;
        }
        else if (name.StartsWith("nam"))
        {
          onl.t = value;
        }
        else if (name.StartsWith("style"))
        {
          onl.K = value;
        }
        else if ((name.StartsWith("type")) && ns.Equals("xs"))
        {
          onl.L = value;
        }
        else if (name.StartsWith("value"))
        {
          String st = value;
          onl.age = WebHelpers.SplitTokens(st,",");
          for (int j=0; j<onl.age.ItemCount(); j++)
          {
            String t = (String)onl.age.GetAt(j);
            onl.age.SetAt(t.Trim(),j);
          }
        }
        else if (name.StartsWith("key"))
        {
          String st = value;
          onl.agf = st.ToLower().Equals("true");
        }
        else if (name.StartsWith("readonly"))
        {
          String st = value;
          onl.agg = st.ToLower().Equals("true");
        }
        else if (name.StartsWith("prop"))
        {
          onl.a = value;
        }
        else if (ReadModeOptions.su(name,"columnsize"))
        {
          onl.V = value;
        }
        else if (ReadModeOptions.su(name,"decimaldigits") || ReadModeOptions.su(name,"numericscale") || ReadModeOptions.su(name,"scale"))
        {
          onl.H = value;
        }
        else if (name.StartsWith("other"))
        {
          onl.M = value;
        }
        else if (name.StartsWith("alias"))
        {
          onl.o = value;
        }
        else if (name.StartsWith("reference"))
        {
          onl.r = value;
        }
      }
      // One object goes into all three lists, so an attr counts as an input, an output and an
      // attribute. ProcessRequest uses cnt so it does not list the attr twice.
      attributes.AppendItem(onl);   
      inputs.AppendItem(onl);   
      outputs.AppendItem(onl);   
    }
    else if (elementName.Equals("ns"))
    {
      NamespaceDeclaration ltm = new NamespaceDeclaration();
      for (int i=0;i<row.clt.ItemCount();i++)
      {
        NameValueItem rp = (NameValueItem)(row.clt.GetAt(i));
        String name = rp.ng().ToLower();
        String value = rp.nn();
        
        if (name.StartsWith("pref"))
        {
          ltm.g = value;
        }
        else if (name.StartsWith("name"))
        {
          ltm.n = value;
        }
      }
      ltm.X(ltm.g, ltm.n);
      // A row without a pref key adds nothing, which keeps the two namespace lists the same
      // length.
      if (ltm.g != null)
      {
        namespacePrefixes.AppendItem(ltm.g);
        namespaceUris.AppendItem(ltm.n);
      }
    }
    else if (elementName.Equals("output"))
    {
      OperationAttribute lou = new OperationAttribute();
      for (int i=0;i<row.clt.ItemCount();i++)
      {
        NameValueItem rp = (NameValueItem)(row.clt.GetAt(i));
        String name = rp.ng().ToLower();
        String ns = rp.ns().ToLower();
        String value = rp.nn();
        
        if (ns.Equals("other"))
        {
          lou.agh.sQ(name,value);
        }
        else if (name.StartsWith("desc"))
        {
          lou.s = value;
        }
        else if (name.Equals("name"))
        {
          lou.t = value;
        }
        else if ((name.StartsWith("type")) && ns.Equals("xs"))
        {
          lou.L = value;
        }
        else if (name.Equals("group"))
        {
          lou.n = value;
        }
        else if (ReadModeOptions.su(name,"columnsize"))
        {
          lou.V = value;
        }
        else if (name.StartsWith("other"))
        {
          lou.M = value;
        }
        else if (name.StartsWith("alias"))
        {
          lou.o = value;
        }
      }
      outputs.AppendItem(lou);   
    }
  }
  
  /// <summary>
  /// These handlers are left empty; everything this class keeps is stored in ParseMetadataRow.
  /// </summary>
  public void OnEndElement(String name)
  {
  }
  
  public void OnError(int code, String message)
  {
  }
  
  public void OnStartElement(String name, String[] attributeList)
  {
  }
  
  public void OnComment(String text)
  {
  }
  
  public void OnInstruction(String text)
  {
  }
  
  public void OnWhitespace(String text)
  {
  }
  
  public void OnAttribute(String name, String value)
  {
  }
  
  

  public void OnEndMetadataRow(String path, String elementName, String text, bool flag)
  {
  }
  

  public void OnNamespace(String prefix, String uri)
  {
  }


  /// <summary>
  /// Formats one entry for the usage text: the padded name and description, then optional
  /// allowed-values and default lines indented by an empty pad. For example, values a,b print as
  /// "Allowed Values : a, b".
  /// </summary>
  String Gen(OperationAttribute li)
  {
    String txt = "";

    txt += " " + SPad(li.t) + li.s + "\n";
    if (li.age!=null&&li.age.ItemCount()>0)
    {
      txt += " " + SPad("") + " Allowed Values : ";
      for (int j=0; j<li.age.ItemCount(); j++)
      {
        if (j!=0) txt += ", ";
        txt += (String)li.age.GetAt(j);
      }
      txt += "\n";
    }
    
    if (li.g!=null)
    {
      txt += " " + SPad("") + " Default : " + li.g + "\n";
    }
    
    return txt;
  }
  
  /// <summary>
  /// Left-aligns s in a 20-character field and adds " : ". "Name" becomes Name, 16 spaces, then " :
  /// ". Longer strings are not cut, so that line's column shifts right.
  /// </summary>
  String SPad(String s)
  {
    String tl = "{0,-20}";
    
    return (String.Format(tl,s) + " : ");
  }


  /// <summary>
  /// Returns what BuildInfoItem last set, or an empty string before it has run.
  /// </summary>
  public String GetCurrentPrefix()
  {
    String sbp = currentPrefix;

    return sbp;
  }


  public String GetDescription()
  {
    String sbdesc = Description;

    return sbdesc;
  }


  /// <summary>
  /// Returns the live list, so a caller that changes it changes this service's inputs.
  /// </summary>
  public ObjectList GetInputs()
  {
    ObjectList sbIns = inputs;

    return sbIns;
  }


  public ObjectList GetNamespaceUris()
  {
    ObjectList sbAIns = namespaceUris;

    return sbAIns;
  }


  public ObjectList GetOutputs()
  {
    ObjectList sbOut = outputs;

    return sbOut;
  }


  public ObjectList GetNamespacePrefixes()
  {
    ObjectList astv = namespacePrefixes;

    return astv;
  }


  /// <summary>
  /// The number of namespaces BuildInfoItem declared on its last run, or 0 before any run.
  /// </summary>
  public int GetNamespaceCursor()
  {
    int aw4 = namespaceCount;
    return aw4;
  }


  /// <summary>
  /// Collects attribute values for a request into a new info element and checks them, then
  /// validates the inputs and sets title, description and link on the request element. Values can
  /// come from a posted OData, Atom or JSON body, from path arguments for key attributes, or from
  /// input. Any violation throws RSBException with rsb:info_check.
  /// </summary>
  public InfoElement BuildRequestInfo(InfoElement input, RequestContext context)
  {
    InfoElement instrans = context.nL();
    InfoElement postdata = context.sH("_postdata");
    postdata.sL(true);
    InfoElement dhp = new InfoElement("pathinfo_item");

    // Path arguments parsed from odata:path go into dhp. When any are found, a Constants.nM line
    // is added to the context.
    bool hasPath = WebHelpers.ParseCallArguments(instrans.sK("odata:path",false), dhp);
    if (hasPath)
    {
      WebHelpers.AppendLine(Constants.nM, context.aso);
    }
    bool isEncoded = false;


    // The body text is tried as odata postdata, then atom, then json. Only JSON text is flagged as
    // encoded for the binding.
    String postText = instrans.sK("odata:postdata",false);
    if (postText==null)
      postText = instrans.sK("atom:postdata",false);
    if (postText==null)
    {
      postText = instrans.sK("json:postdata",false);
      isEncoded = (postText!=null);
    }

    if (postText!=null)
    {
      WebHelpers.ApplyODataBinding(context, postdata,postText, isEncoded);
      WebHelpers.AppendLine(Constants.nM, context.aso);
    }

    // A fresh element that receives only values that passed the checks; it is the return value.
    InfoElement info = new InfoElement("info_item");
    ObjectList pval = new ObjectList();

    for (int i=0; i<attributes.ItemCount(); i++)
    {
      OperationAttribute inl = (OperationAttribute)(attributes.GetAt(i));

      AttributeDefinition plain = WebHelpers.ParseNameOnly(inl.t);
      // An attribute name that does not parse stops the request at once.
      if (plain==null)
        throw new RSBException("rsb:info_check", "Info could not be processed. An invalid attribute name '" + inl.t + "' was used.");

      // Key attributes are recorded so that a lone key can fall back to the path default later.
      if (inl.agf)
      {
        pval.Add(plain.n);
      }
      
      if (plain.agw==false && plain.agx==false)
      {

         // Lookup order is the posted body under the first name form, then under the second, then
         // the path argument for keys, then input under each form.
         String val = postdata.sK(plain.n,false);
         if (val==null)
           val = postdata.sK(plain.s,false);
         if (val==null && inl.agf)
           val = dhp.sV(plain.n);

          // The single-value check applies to input even when the value already came from the
          // body.
          int nval = input.sL(plain.n,true);

          if (nval>1)
            throw new RSBException("rsb:info_check", "The data table " + OperationName + " expects a single value for the attribute '" + inl.t + "'. More than one value was provided.");
      
          if (val==null)
            val = input.sV(plain.n);
          if (val==null)
            val = input.sV(plain.s);
          
          if (val!=null)
          {
            // The loop stops at the first exact, case-sensitive match, so reaching the end means
            // no match. With allowed values asc and desc, the value ASC throws and lists "asc,
            // desc".
            if (inl.age!=null && inl.age.ItemCount()>0)
            {
              int j =0;
              String allowedValues = "";
              for (j=0; j<inl.age.ItemCount(); j++)
              {
                if (j!=0) allowedValues += ", ";
                allowedValues += (String)inl.age.GetAt(j);
                if (val.Equals(((String)(inl.age.GetAt(j)))))
                {
                  break;
                }
              }

              if (j==inl.age.ItemCount())
              {
                  throw new RSBException("rsb:info_check", "The data table " + OperationName + " expects one of the following as a value for the attribute '" + inl.t + "'. The eligible values are: " + allowedValues);
              }
            }
          }
          // The value is stored even when it is null.
          info.sH(plain.n,val);
      }
      else
      if (plain.agw==true)
      {
        // For this name form all values are read as a list. A required attribute with none throws,
        // and each value is checked against the allowed list.
        ObjectList vals = input.sj(plain.s,true);

        if (inl.agd==true && (vals==null || vals.ItemCount()==0))
        {
          throw new RSBException("rsb:info_check", "The attribute '" + inl.t + "' is required by '" + OperationName + "'.");
        }

        if (vals!=null)
        {

          for (int j=0; j<vals.ItemCount(); j++)
          {
            String val = (String)(vals.ItemAt(j));

            if (inl.age!=null && inl.age.ItemCount()>0)
            {
              int k = 0;
              String allowedValues = "";
              for (k=0; k<inl.age.ItemCount(); k++)
              {
                if (k!=0) allowedValues += ", ";
                allowedValues += (String)inl.age.GetAt(k);
                if (val.Equals(((String)(inl.age.GetAt(k)))))
                {
                  break;
                }
              }
              if (k==inl.age.ItemCount())
              {
                throw new RSBException("rsb:info_check", "The operation " + OperationName + " expects one of the following as a value for the attribute '" + inl.t + "'. The eligible values are: " + allowedValues);
              }
            }
          }
        }
        info.sH(plain.s,vals);
      }
      else
      {
        // A name that parses with neither of these flags in the expected state is rejected here,
        // while ValidateInputs accepts such names and matches request names for them.
        throw new RSBException("rsb:info_check", "Info could not be processed. An invalid attribute name '" + inl.t + "' was used.");
      }
    }          
    
    // When there is exactly one key attribute and it got no value, it takes the path's
    // _defaultVALUE entry.
    if (pval.ItemCount()==1 && info.sV((String)(pval.GetAt(0)))==null)
    {
      info.sH((String)(pval.GetAt(0)),dhp.sK("_defaultVALUE",false));
    }
    
    // Inputs are validated into the same info element after the attributes, with no source text,
    // so source lookups are not attempted.
    ValidateInputs(info,input,null);

    instrans.sH("_opname",OperationName);

    // A non-empty Title takes precedence over the operation name for rss:title.
    if ((Title.Length > 0))
    {
      instrans.so("rss:title",Title);
    }
    else
    {
      instrans.so("rss:title",OperationName);
    }
    instrans.so("rss:description",Description);
    // rss:link is set only when that lookup returns 0: the declared Link first, otherwise the
    // server URL with ?@html.
    if (instrans.sM("rss:link")==0)
    {
      if (Link.Length>0)
      {
        instrans.so("rss:link",Link);
      }
      else
      {
        String fq = WebHelpers.GetCurrentServerUrl() + "?@html";
        if (fq.Length>0)
        {
          instrans.so("rss:link",fq);
        }
      }
    }

    return info;
  }
  

  /// <summary>
  /// Checks each declared input against the request values in input and writes accepted values into
  /// info, throwing RSBException on any violation. A plain name takes one value and falls back to a
  /// source lookup, then to the default. The agw form takes a list. The remaining form walks every
  /// request name obtained from input for the entry.
  /// </summary>
  private void ValidateInputs(InfoElement info, InfoElement input, String xml)
  {
    for (int i=0; i<inputs.ItemCount(); i++)
    {
      OperationAttribute inl = (OperationAttribute)(inputs.GetAt(i));

      AttributeDefinition plain = WebHelpers.ParseNameOnly(inl.t);
      // The same rejection as in BuildRequestInfo: an unparsable input name ends validation
      // immediately.
      if (plain==null)
        throw new RSBException("rsb:info_check", "Info could not be processed. An invalid attribute name '" + inl.t + "' was used.");


      if (plain.agw==false && plain.agx==false)
      {
        // Counts the values under this name: none leaves it unset, one is checked and stored, and
        // more than one throws.
        int nval = input.sL(plain.s,true);
        
        bool set = false;
        
        if (nval <= 0)
        {
          set = false;
        }
        else if (nval == 1)
        {
          set = true;
          String value = input.sV(plain.s);

          if (inl.age!=null && inl.age.ItemCount()>0)
          {
            int k = 0;
            String allowedValues = "";
            for (k=0; k<inl.age.ItemCount(); k++)
            {
              if (k!=0) allowedValues += ", ";
              allowedValues += (String)inl.age.GetAt(k);
              if (value.Equals(((String)(inl.age.GetAt(k)))))
              {
                break;
              }
            }
            if (k==inl.age.ItemCount())
            {
              throw new RSBException("rsb:info_check", "The operation " + OperationName + " expects one of the following as a value for the attribute '" + inl.t + "'. The eligible values are: " + allowedValues);
            }
          }

          info.sH(plain.s,input.sV(plain.s));
        }
        else if (nval > 1)
        {
          throw new RSBException("rsb:info_check", "The operation " + OperationName + " expects a single value for the attribute '" + inl.t + "'. More than one value was provided.");

        }
		
		// A source lookup runs only when no value was supplied and xml text is present.
		// BuildRequestInfo passes null, so only the call from BuildInfoItem can reach it.
		if (!set && (!WebHelpers.IsNullOrEmpty(inl.j))) {
			String val = null;
			if (val==null && xml!=null) {
				UrlResolver ffr = new UrlResolver(xml);
				val = ffr.so(inl.j);
			}
			if (val!=null)
			{
				info.sH(plain.s,val);
				set = true;
			}
		}

        // Fallbacks run in order: request value, source, default. A required input throws only
        // when all three are missing. For example, a required input with default 10 and no value
        // gets 10 and passes.
        if (set==false && inl.g!=null)
        {
          info.sH(plain.s,inl.g);
          set = true;
        }
        if (inl.agd==true && set==false)
        {
          throw new RSBException("rsb:info_check", "The attribute '" + inl.t + "' is required by '" + OperationName + "'.");
        }
      }
      else
      if (plain.agw==true)
      {
        // The list form stores the whole value list, which may be null when nothing was sent and
        // the input is optional.
        ObjectList vals = input.sj(plain.s,true);

        if (inl.agd==true && (vals==null || vals.ItemCount()==0))
        {
          throw new RSBException("rsb:info_check", "The attribute '" + inl.t + "' is required by '" + OperationName + "'.");
        }

        if (vals!=null)
        {

          for (int j=0; j<vals.ItemCount(); j++)
          {
            String val = (String)(vals.ItemAt(j));

            if (inl.age!=null && inl.age.ItemCount()>0)
            {
              int k = 0;
              String allowedValues = "";
              for (k=0; k<inl.age.ItemCount(); k++)
              {
                if (k!=0) allowedValues += ", ";
                allowedValues += (String)inl.age.GetAt(k);
                if (val.Equals(((String)(inl.age.GetAt(k)))))
                {
                  break;
                }
              }
              if (k==inl.age.ItemCount())
              {
                throw new RSBException("rsb:info_check", "The operation " + OperationName + " expects one of the following as a value for the attribute '" + inl.t + "'. The eligible values are: " + allowedValues);
              }
            }
          }
        }
        info.sH(plain.s,vals);
      }
      else
      {

        // names may be empty. Then only a required entry throws, and nothing is stored.
        ObjectList names = input.sa(inl.t,true);

        if (inl.agd==true && names.ItemCount()==0)
        {
          throw new RSBException("rsb:info_check", "Atleast one attribute matching '" + inl.t + "' is required to call the operation '" + OperationName + "'.");
        }

        for (int j=0; j<names.ItemCount(); j++)
        {
          String nameVal = (String)(names.GetAt(j));
          ObjectList vals = input.sj(nameVal,true);

          if (vals!=null)
          {
            for (int k=0; k<vals.ItemCount(); k++)
            {
              String val = (String)(vals.ItemAt(k));

              if (inl.age!=null && inl.age.ItemCount()>0)
              {
                int l = 0;
                String allowedValues = "";
                for (l=0; l<inl.age.ItemCount(); l++)
                {
                  // This branch joins the eligible values with newlines instead of commas.
                  allowedValues += ((String)inl.age.GetAt(l)) + "\n";
                  if (val.Equals(((String)(inl.age.GetAt(l)))))
                  {
                    break;
                  }
                }
                if (l==inl.age.ItemCount())
                {
                  throw new RSBException("rsb:info_check", "The operation " + OperationName + " expects one of the following as a value for the attribute '" + inl.t + "'. The eligible values are: " + allowedValues);
                }
              }
            }
          }
          info.sH(nameVal,vals);
        }
      }
    }
  }

  
  /// <summary>
  /// Validates inputs from instrans into a new info element, passing the context text for source
  /// lookups. It then sets title, description, link and treatas on the request element and passes
  /// every namespace prefix and URI to fil.
  /// </summary>
  public InfoElement BuildInfoItem(InfoElement instrans, RequestContext context)
  {
    InfoElement fil = context.nj();
    InfoElement req = context.nL();
    String dat = context.aso.w;

    InfoElement info = new InfoElement("info_item");

    ValidateInputs(info, instrans, dat);


    req.sH("_opname",OperationName);

    if ((Title.Length > 0))
    {
      req.so("rss:title",Title);
    }
    else
    {
      req.so("rss:title",OperationName);
    }

    req.so("rss:description",Description);


    // Same link fallback as BuildRequestInfo: an existing rss:link is kept, otherwise Link,
    // otherwise the server URL with ?@html.
    if (req.sM("rss:link")==0)
    {
      if (Link.Length>0)
      {
        req.so("rss:link",Link);
      }
      else
      {
        String fq = WebHelpers.GetCurrentServerUrl() + "?@html";
        if (fq.Length>0)
        {
          req.so("rss:link",fq);
        }
      }
    }

    if (req.sM("rss:treatas")==0 && TreatAs!=null)
    {
      req.so("rss:treatas",TreatAs);
    }

    namespaceCount = 0;

    // The loop runs from the last prefix to the first, so currentPrefix ends as the first declared
    // prefix and namespaceCount as the total. For example, prefixes [a, b] are visited as b then
    // a, leaving a and 2.
    for (int i=namespacePrefixes.ItemCount()-1; i>=0 && i<namespacePrefixes.ItemCount(); i--)
    {
      String prefix = (String)(namespacePrefixes.GetAt(i));
      String nsUri = (String)(namespaceUris.GetAt(i));

      fil.sg(prefix,nsUri);
      fil.sE(prefix);
      
      currentPrefix = prefix;

      namespaceCount++;
    }

    return info;
  }
  
  
  /// <summary>
  /// Writes the operation's metadata onto scnode as parallel lists: index i in every input list
  /// belongs to inputs[i], and likewise for outputs or attributes. Without attr rows it writes
  /// prefixes, inputs and outputs; with attr rows, only the attribute lists.
  /// </summary>
  public void WriteInfoAttributes(InfoElement scnode)
  {
    scnode.sH("info:operation",OperationName);
    scnode.sH("info:operation@title",Title);
    scnode.sH("info:operation@description",Description);
    scnode.sH("info:operation@methods",this.Methods);

    if (attributes.ItemCount()==0)
    {
      ObjectList ppe = new ObjectList();
      ObjectList ppeu = new ObjectList();
      for (int i=0; i<namespacePrefixes.ItemCount(); i++)
      {
        String pr = (String)(namespacePrefixes.GetAt(i));
        String ns = (String)(namespaceUris.GetAt(i));
        ppe.Add(pr);
        ppeu.Add(ns);
      }

      scnode.sH("info:prefix",ppe);
      scnode.sH("info:prefix@ns",ppeu);
      
      
      ObjectList atr1 = new ObjectList();
      ObjectList atr1a = new ObjectList();
      ObjectList atr2 = new ObjectList();
      ObjectList atr3 = new ObjectList();
      ObjectList atr3b = new ObjectList();
      ObjectList atr4 = new ObjectList();
      ObjectList atrf = new ObjectList();
      ObjectList atrfs = new ObjectList();
      ObjectList atrk = new ObjectList();
      ObjectList atrks = new ObjectList();
      ObjectList attreq = new ObjectList();
      ObjectList atrreq = new ObjectList();

      for (int i=0; i<inputs.ItemCount(); i++)
      {
        OperationAttribute il = (OperationAttribute)(inputs.GetAt(i));


        atr1.Add(il.t);
        atr1a.Add(il.s);
        // A missing default is written as an empty string and flagged "true" in nulldefault.
        if (il.g==null)
        {
          atr2.Add("");
          attreq.Add("true");
        }
        else
        {
          atr2.Add(il.g);
          attreq.Add("false");
        }
        atr3.Add(il.j);
        atr3b.Add(il.K);
        atr4.Add(il.n);

        atrf.Add(il.L);
        atrfs.Add(il.M);
        atrk.Add(il.o);


        // key uses lowercase true and false, while required concatenates the bool and so gives
        // "True" or "False".
        atrks.Add(il.agf?"true":"false");

        atrreq.Add(""+il.agd);
      }
      
      scnode.sH("info:input@name",atr1);
      scnode.sH("info:input@description",atr1a);
      scnode.sH("info:input@default",atr2);
      scnode.sH("info:input@nulldefault",attreq);
      scnode.sH("info:input@source",atr3);
      scnode.sH("info:input@style",atr3b);
      scnode.sH("info:input@group",atr4);

      scnode.sH("info:input@ds:type",atrf);
      scnode.sH("info:input@other",atrfs);
      scnode.sH("info:input@alias",atrk);
      
      scnode.sH("info:input@key",atrks);
      scnode.sH("info:input@required",atrreq);


      ObjectList atr5 = new ObjectList();
      ObjectList atr6 = new ObjectList();
      ObjectList atr7 = new ObjectList();
      ObjectList atr8 = new ObjectList();
      ObjectList atr9 = new ObjectList();
      for (int i=0; i<outputs.ItemCount(); i++)
      {
        OperationAttribute oul = (OperationAttribute)(outputs.GetAt(i));

        atr5.Add(oul.t);
        atr6.Add(oul.s);
        atr7.Add(oul.L);
        atr8.Add(oul.M);
        atr9.Add(oul.o);
      }


      // Output names go under the bare info:output key, with the other details as @ lists of
      // matching length.
      scnode.sH("info:output",atr5);
      scnode.sH("info:output@description",atr6);
      scnode.sH("info:output@datatype",atr7);
      scnode.sH("info:output@other",atr8);
      scnode.sH("info:output@alias",atr9);
    }
    else
    {
      ObjectList atr1 = new ObjectList();
      ObjectList atr6 = new ObjectList();
      ObjectList atr7 = new ObjectList();
      ObjectList atr8 = new ObjectList();
      ObjectList atr9 = new ObjectList();
      ObjectList atrk = new ObjectList();
      ObjectList atrks = new ObjectList();
      ObjectList attreq = new ObjectList();


      for (int i=0; i<attributes.ItemCount(); i++)
      {
        OperationAttribute onl = (OperationAttribute)(attributes.GetAt(i));

        atr1.Add(onl.t);
        atr6.Add(onl.s);
        atr7.Add(onl.K);
        atr8.Add(onl.L);
        atr9.Add(onl.M);
        atrk.Add(onl.o);

        atrks.Add(onl.agf?"true":"false");
        // In this branch attreq holds the readonly flags.
        attreq.Add(onl.agg?"true":"false");

      }
      scnode.sH("info:attr@name",atr1);
      scnode.sH("info:attr@description",atr6);
      scnode.sH("info:attr@style",atr7);
      scnode.sH("info:attr@xs:type",atr8);
      scnode.sH("info:attr@other",atr9);
      scnode.sH("info:attr@alias",atrk);

      scnode.sH("info:attr@key",atrks);
      scnode.sH("info:attr@readonly",attreq);
    }
  }


  /// <summary>
  /// Builds the infoxml document by string concatenation. An info root carries title, methods and
  /// description, followed by ns, input and output elements, or only attr elements when attr rows
  /// exist. Empty optional fields are left out, and allowed values are joined with commas.
  /// </summary>
  public String BuildInfoXml()
  {
    String sc = "";
    
    sc = "<info xmlns:rsb=\"" + global::Constants.j + "\" ";
    sc += "xmlns:xs=\"http://www.w3.org/2001/XMLSchema-instance\" ";
    sc = sc + "title=\"" + Title + "\"";
    sc = sc + " methods=\"" + this.Methods + "\"";
    sc = sc + " description=\"" + GetDescription() + "\">\n";

    if  (attributes.ItemCount()==0)
    {
      for (int i=0;i<namespacePrefixes.ItemCount();i++)
      {
        
        String prefix = (String)(namespacePrefixes.GetAt(i));
        String ns = (String)(namespaceUris.GetAt(i));
        
        sc += "<ns prefix=\"" + prefix + "\" name=\"" + ns + "\"/>\n";
        
      }
      
      for (int i=0;i<inputs.ItemCount();i++)
      {
        OperationAttribute oul = (OperationAttribute)(inputs.GetAt(i));
        
        sc = sc + "<input name=\"" + oul.t + "\" ";
        sc = sc + "description=\"" + WebHelpers.XmlEncode(oul.s) + "\" ";

        // Optional attributes are written only when non-empty, so a reader sees an absent
        // attribute rather than an empty one.
        if (!WebHelpers.IsNullOrEmpty(oul.g))
        {
          sc = sc + "default=\"" + WebHelpers.XmlEncode(oul.g) + "\" ";
        }
        
        if (!WebHelpers.IsNullOrEmpty(oul.j))
        {
          sc = sc + "source=\"" + oul.j + "\" ";
        }
        
        if (!WebHelpers.IsNullOrEmpty(oul.K))
        {
          sc = sc + "style=\"" + oul.K + "\" ";
        }


        if (!WebHelpers.IsNullOrEmpty(oul.n))
        {
          sc = sc + "group=\"" + oul.n + "\" ";
        }
        
        if (!WebHelpers.IsNullOrEmpty(oul.L))
        {
          sc = sc + "xs:type=\"" + oul.L + "\" ";
        }
        
        if (!WebHelpers.IsNullOrEmpty(oul.M))
        {
          sc = sc + "other=\"" + oul.M + "\" ";
        }
        
        if (!WebHelpers.IsNullOrEmpty(oul.o))
        {
          sc = sc + "alias=\"" + oul.o + "\" ";
        }
        
        if (oul.agf)
        {
          sc += "key=\"true\" ";
        }
        
        if ((oul.age!=null) && (oul.age.ItemCount()>0))
        {
          sc += "values=\"";

          for (int j=0; j<oul.age.ItemCount(); j++)
          {
            if (j!=0)
              sc+="," ;
              
            sc += (String)oul.age.GetAt(j);
          }
          sc += "\" ";
        }
        
        // Concatenating the bool writes required="True" or required="False".
        sc += "required=\"" + oul.agd + "\" ";
        
        sc += "/>\n";

      }

      for (int i=0;i<outputs.ItemCount();i++)
      {
        OperationAttribute oul = (OperationAttribute)(outputs.GetAt(i));
        
        sc = sc + "<output name=\"" + oul.t + "\" ";
        if (!WebHelpers.IsNullOrEmpty(oul.L))
        {
          sc = sc + "xs:type=\"" + oul.L + "\" ";
        }
        
        if (!WebHelpers.IsNullOrEmpty(oul.M))
        {
          sc = sc + "other=\"" + oul.M + "\" ";
        }
        
        if (!WebHelpers.IsNullOrEmpty(oul.o))
        {
          sc = sc + "alias=\"" + oul.o + "\" ";
        }
        
        sc = sc + "description=\"" + oul.s + "\"/>\n";
      }

    }
    else
    {
      // In attribute mode each attr element carries its own key flag and values, with names and
      // values XML-encoded.
      for (int i=0;i<attributes.ItemCount();i++)
      {
        OperationAttribute onl = (OperationAttribute)(attributes.GetAt(i));
        
        sc = sc + "<attr name=\"" + WebHelpers.XmlEncode(onl.t) + "\" ";
        sc = sc + "description=\"" + WebHelpers.XmlEncode(onl.s) + "\" ";
        
        if (!WebHelpers.IsNullOrEmpty(onl.K))
        {
          sc = sc + "style=\"" + onl.K + "\" ";
        }
        
        if (!WebHelpers.IsNullOrEmpty(onl.L))
        {
          sc = sc + "xs:type=\"" + onl.L + "\" ";
        }
        
        if (!WebHelpers.IsNullOrEmpty(onl.M))
        {
          sc = sc + "other=\"" + onl.M + "\" ";
        }
        
        if (!WebHelpers.IsNullOrEmpty(onl.o))
        {
          sc = sc + "alias=\"" + onl.o + "\" ";
        }

        if (onl.agf)
        {
          sc += "key=\"true\" ";
        }

        if ((onl.age!=null) && (onl.age.ItemCount()>0))
        {
          sc += "values=\"";

          for (int j=0; j<onl.age.ItemCount(); j++)
          {
            if (j!=0)
              sc+="," ;
            sc += WebHelpers.XmlEncode((String)onl.age.GetAt(j));
          }
          sc += "\" ";
        }


        sc += "/>\n";
      }
    }

    sc += "</info>";

    String v9 = sc;

    return v9;
  }
  
  /// <summary>
  /// A null or empty m is ignored, so Methods keeps its current value, which starts empty.
  /// </summary>
  public void SetMethods(String m)
  {
    bool e = m==null || m.Equals("");
    
    if (e==false)
    {
      this.Methods = m;
    }
  }
} 
}
