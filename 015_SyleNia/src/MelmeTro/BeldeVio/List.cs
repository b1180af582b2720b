/*
 * Reports metadata about the engine's operations. ListOperations gathers operation mappings from
 * one of three places: the in-memory operation cache, which it builds if absent; supplied
 * connector info text or an info file; or the bridge methods of an assembly. It emits one item for
 * each mapping that passes the name and connector masks. GetInfo resolves one operation's info XML
 * from a manifest resource, the cache, an assembly or a script, then has an AttrList write its
 * attributes. GetProfile lists profile attributes and calls the list operation with sources
 * enabled, so that its FireItem callback can record which connectors and operations reference each
 * attribute.
 */
using System;
using MelmeTro.AppServer;
using System.IO;
using System.Collections;
using System.Data;
using System.Reflection;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace MelmeTro.BeldeVio {
  public class ListOperations:RSBOperation {
    /// <summary>
    /// Instance state set by each Exec call and read by DoIt; when true, every emitted item also
    /// carries rsb:source.
    /// </summary>
    bool WithSources=false;

    /// <summary>
    /// Emits one output item for a mapping, or nothing if the masks reject it. The connector is the
    /// text before the first dot of the full name, so "sqlops.Query" gives "sqlops", and a name
    /// with no dot gives an empty connector.
    /// </summary>
    private void DoIt(RSBContext ctx, OpMapping opm, string mask, string cmask) {
      string conn="";
      int i = opm.name.IndexOf(".");
      if (i != -1) 
        conn = opm.name.Substring(0, i);
      // The name mask passes if either the full name or the short name matches it.
      if (!Utils.Like(opm.name, mask) && !Utils.Like(opm.shortName, mask))
        return;
      // The connector mask accepts the connector as written, or in prefixed lowercase form with or
      // without an "ops" suffix. For example, cmask "Sql" accepts "Sql", "MelmeTro.sql" and
      // "MelmeTro.sqlops".
      if (!Utils.Like(conn, cmask) && !Utils.Like(conn, "MelmeTro."+cmask.ToString().ToLower()) && !Utils.Like(conn, "MelmeTro."+cmask.ToString().ToLower()+"ops"))
        return;

      // The mapping's info XML is parsed into an AttrList so that the description and attribute
      // values can be read from it.
      AttrList al = new AttrList(opm.name);
      al.SetXMLInfo(opm.info);

      ctx.SetOutput("rsb:name", opm.name);
      ctx.SetOutput("rsb:shortname", opm.shortName);
      ctx.SetOutput("rsb:description", al.Get("desc"));
      ctx.SetOutput("rsb:connector", conn);
      ctx.SetOutput("rsb:library", opm.library);
      // The full info is written only when the listinfo input converts to true.
      if(Utils.S2B(ctx.GetInput("listinfo"))) {
        string i2 = Utils.ICS2S(al.GetInfo());
        ctx.SetOutput("rsb:info", i2);
      }
      if(WithSources) {
        string source="";
        // Joins every non-empty attribute value, each preceded by a space: values "a", "" and "b"
        // give " a b". GetProfile.FireItem splits this string back into names.
        for(int i2=0;i2<al.aclList.Count;i2++) {
          string attr = (string)((AttrList.ON)al.aclList[i2]).value;
          if(attr!="")
            source += (string)" "+attr;
        }
        ctx.SetOutput("rsb:source", source);
      }
      ctx.PushItem("Operation: "+(string)opm.shortName, al.Get("desc"));
    }

    /// <summary>
    /// Picks its source from the inputs. With no assembly, connector_info or info_file it uses the
    /// cache. Connector info or an info file reads mappings from that text. Otherwise it enumerates
    /// the named assembly.
    /// </summary>
    public void Exec(RSBContext ctx) {
      appServer aps = (appServer)ctx.GetThis();
      object mask = ctx.GetInput("mask");
      object conn = ctx.GetInput("connector");
      object assemblyName = ctx.GetInput("assembly");
      object connectorInfo = ctx.GetInput("connector_info");
      string infoFile = (ctx.MapPath((string)ctx.GetInput("info_file")));
      // Any value of listsource, including "false", turns sources on, because only its presence is
      // tested.
      WithSources = !(ctx.GetInput("listsource")==null);

      if(assemblyName == null && connectorInfo == null && infoFile == null) {
        OpCache sopc = new OpCache(null, aps.GetuserConnectionSettings(), aps.bridgeNamespace, aps.user.roleName);
        // When the cache cannot be restored from memory, it is regenerated and then stored, so
        // later calls can reuse it.
        if(!sopc.updateFromMem()) {
          sopc.generateCache();
          sopc.cacheToMem();
        }
        foreach(object s in sopc.olist.Keys)
          DoIt(ctx, (OpMapping)sopc.olist[(string)s], (string)mask, (string)conn);
      }else if(connectorInfo!=null || infoFile!=null) {	//Fetch list of functions from a info file or the info itself
        // No connection settings are passed, so this cache holds only what the supplied text or
        // file provides. connector_info is used in preference to info_file when both are given.
        OpCache sopc= new OpCache(null, null, aps.bridgeNamespace, aps.user.roleName);

        if(connectorInfo!=null)
          sopc.updateFromString((string)connectorInfo);
        else
          sopc.updateFromFile((string)infoFile);

        foreach(object s in sopc.olist.Keys)
          DoIt(ctx, (OpMapping)sopc.olist[(string)s], (string)mask, (string)conn);
      }else {	//Fetch from the dll
        // Each method returned by GetMethods(1) is wrapped in a fresh OpMapping. Its library is
        // the loaded assembly's location, so these items pass through the same filtering and
        // output as cached mappings.
        string assembly = Server.GetAssemblyAsResource((string)assemblyName);
        BridgeMethodEnumerator bme = new BridgeMethodEnumerator(assembly, aps.bridgeNamespace);
        BridgeMethodList bml = bme.Load((string)assemblyName);
        IEnumerator e = bml.GetMethods(1).GetEnumerator();
        int c=0;
        while(e.MoveNext()) {
          OpMapping step = (OpMapping) new OpMapping();
          step.name = ((BridgeMethodList.ON) e.Current).aName;
          step.shortName = ((BridgeMethodList.ON) e.Current).cName;
          step.info = ((BridgeMethodList.ON) e.Current).GetInfo();
          step.library = bml.assembly.Location;
          DoIt(ctx, step, (string)mask, (string)conn);
          c++;
        }
      }
    }

    /// <summary>
    /// Returns the XML that describes this operation's inputs and outputs, with the shared
    /// BaseInfo.auth fragment spliced in.
    /// </summary>
    public string Info() {
      object sii = 
      @"
				<rsb:info desc='Lists the operations available to the engine or in the specified assembly.' treatas='list'>" + BaseInfo.auth + @"
                    <input name=mask desc='To select the operations listed based on name.' default='*' />
                    <input name=connector desc='To select the operations listed based on connector.' default='*' />
                    <input name=connector_info desc='The complete info of a connector.' style='multi-line'/>
                    <input name=info_file desc='The file from which to read the info.'/>
                    <input name=listinfo desc='To optionally list the entire info of the operation.' default='false' value='false, true'/>
        					  <output name=rsb:name desc='The name of the operation.'/>
        					  <output name=rsb:description desc='Brief description of what the operation does.'/>
        					  <output name=rsb:shortName desc='The alias of the operation.'/>
                    <output name=rsb:connector desc='The name of the connector.'/>
                    <output name=rsb:library desc='The library that contains this operation.'/>
                    <output name=rsb:info desc='Info of the operation.'/>
				</rsb:info>";
      return sii as string;
    }
  }

  public class GetInfo : RSBOperation {
    /// <summary>
    /// Resolves info XML for one operation, then has an AttrList write the attributes. The type
    /// input narrows the listing to inputs, outputs or namespaces; any other value keeps INFO_ALL.
    /// </summary>
    public void Exec(RSBContext ctx) {
      appServer aps = (appServer)ctx.GetThis();

      int ioType = AttrList.INFO_ALL;
      object opInfo=null;

      string name = (string)ctx.GetInput("name");
      string type = (string)ctx.GetInput("type");
      object assemblyName = ctx.GetInput("assembly");
      object opInfoXML = ctx.GetInput("info_xml");
      string infoFile = (ctx.MapPath((string)ctx.GetInput("info_file")));

      object oname=name;

      if (Utils.Like(type, "input"))
        ioType = AttrList.INFO_INPUT;
      else if (Utils.Like(type, "output"))
        ioType = AttrList.INFO_OUTPUT;
      else if (Utils.Like(type, "namespace"))
        ioType = AttrList.INFO_NAMESPACE;

      bool isresource = Utils.S2B((string)ctx.GetInput("isresource"));
      // The name is taken as a manifest resource of the executing assembly. Its text is parsed as
      // a script, and the script's operation writes the info. Any failure along the way is
      // reported as the same invalid_resource error.
      if(isresource) {	//Fetch operation info from a resource file
        Assembly assembly = Assembly.GetExecutingAssembly();
        try {
          StreamReader sr = new StreamReader(assembly.GetManifestResourceStream((string)name));
          if(sr==null)
            throw new RSBException("getinfo:invalid_resource", "The resource '"+(string)name+"' was not found or it has syntactical errors.");

          object src = sr.ReadToEnd();
          sr.Close();
          PredictiveScript sbml=new PredictiveScript(null);
          sbml.IncludeSource(null, (string)name, (string)src, null, null);
          object al2 = sbml.bml.GetOperation();
          ((AttrList)al2).name_mask = ctx.GetInput("mask");
          ((AttrList)al2).GetInfo((appServer)aps);
        }catch(Exception e) {
          throw new RSBException("getinfo:invalid_resource", "The resource '"+(string)name+"' was not found or it has syntactical errors.");
        }
      }
      else {				//Fetch operation info
        // With no info_xml, the info comes from an OpMapping. Without an assembly, the mapping is
        // looked up in a cache built from info_file, or in the shared cache.
        if(opInfoXML==null || Utils.Like((string)opInfoXML, "")) {	//Fetch info for a external script or a method
          OpCache sopc=null;
          if((string)assemblyName==null) {
            if((string)infoFile != null && (string)infoFile != "") {
              sopc = new OpCache();
              sopc.updateFromFile((string)infoFile);
            }
            else {
              sopc = new OpCache(null, aps.GetuserConnectionSettings(), aps.bridgeNamespace, aps.user.roleName);
              if(!sopc.updateFromMem()) {
                sopc.generateCache();
                sopc.cacheToMem();
              }
            }
            // The name may be replaced by a value returned from TryToGetOrCheckOpsCache before the
            // cache lookup.
            object s3 = Utils.TryToGetOrCheckOpsCache((string)name);
            if(s3!=null)
              name=(string)s3;

            // The lookup tries the "MelmeTro."-prefixed key first and falls back to the bare name.
            opInfo = (OpMapping)sopc.olist["MelmeTro."+(string)name];
            if(opInfo==null)
              opInfo = (OpMapping)sopc.olist[(string)name];
          } else {
            string assembly = Server.GetAssemblyAsResource((string)assemblyName);
            BridgeMethodEnumerator bme = new BridgeMethodEnumerator(assembly, aps.bridgeNamespace);
            // When the assembly match has a type, an instance is created and its Info method is
            // invoked by reflection to get the XML. Otherwise a library path and method name are
            // used to build a BridgeMethod.
            MethodMatch step = bme.FindMethod((string)name, 1);
            if(step != null) {
              if(step.functionType!=null) {
                opInfo=new OpMapping();
                ((OpMapping)opInfo).name = ((Type)step.functionType).FullName;
                ((OpMapping)opInfo).shortName = Utils.GetPrefix(((Type)step.functionType).FullName, 1);
                object instance = Activator.CreateInstance((Type)step.functionType);
                MethodInfo mi = ((Type)step.functionType).GetMethod("Info");
                ((OpMapping)opInfo).info = (string) mi.Invoke(instance, null);
                ((OpMapping)opInfo).library = Utils.GetFileName(((Type)step.functionType).Assembly.Location);
              } else if(step.libraryPath!=null && step.methodName!=null) {
                opInfo=new OpMapping();
                BridgeMethod m2=new BridgeMethod(step.libraryPath, step.methodName);
                // The name drops the last four characters of the library file name: "tools.dll"
                // with method "Run" gives "tools.Run".
                string s = Utils.GetFileName(step.libraryPath);
                ((OpMapping)opInfo).name = s.Substring(0, s.Length-4)+"."+step.methodName;
                ((OpMapping)opInfo).shortName = Utils.GetPrefix(((OpMapping)opInfo).name, 1);
                ((OpMapping)opInfo).info = m2.Info();
                ((OpMapping)opInfo).library = s;
              }
            }
          }
          // When no mapping is found, the name is treated as a script path and the script is
          // parsed. A script that declares no operation gets a local AttrList named after its
          // file. The early return skips the final AttrList block.
          if(opInfo==null) {
            PredictiveScript ps = null;
            try {
              ps = new PredictiveScript(ctx.MapPath((string)name));
              ps.InitScript();
            }catch(Exception e) {
              throw new RSBException("rsb:getinfo", "Could not get the Info for the script '"+name+"' because of the following error. "+e.Message);
            }
            if(ps is PredictiveScript && ((PredictiveScript)ps).bml != null) {
              opInfo = ((PredictiveScript)ps).bml.GetOperation();
              if((AttrList)opInfo==null) {
                opInfo = new AttrList(Utils.GetFileName(ctx.MapPath((string)name)));
                ((AttrList)opInfo).isLocalScript = true;
              }
              ((AttrList)opInfo).ioType = ioType;
              ((AttrList)opInfo).name_mask = ctx.GetInput("mask");
              ((AttrList)opInfo).GetInfo((appServer)aps);
              return;
            }else {
              throw new RSBException("getinfo:invalid_script", "The script '"+name+"' was not found or it has syntactical errors.");
            }
          } else {
            // With a mapping found, the library file becomes the AttrList name and the mapping's
            // info becomes the XML to parse.
            oname = ((OpMapping)opInfo).library;
            opInfoXML = ((OpMapping)opInfo).info;
          }
        }
        // Reached both for caller-supplied info_xml, where the name input is kept as the AttrList
        // name, and for resolved mappings.
        object t=new AttrList((string)oname);
        ((AttrList)t).ioType = ioType;
        ((AttrList)t).name_mask = ctx.GetInput("mask");
        ((AttrList)t).SetXMLInfo((string)opInfoXML);
        ((AttrList)t).GetInfo((appServer)aps);
      }
    }

    public string Info() {
      object i = 
        @"
				<rsb:info desc='Gets the usage information for an operation.' treatas='list'>" + BaseInfo.infoAuth + @"
					<input name=name desc='Name of the operation.' required='true'/>
                    <input name=info_xml desc='If info_xml is specified the operation simply generates a feed out of it.' default='' style='multi-line'/>
                    <input name=info_file desc='If info_file (contains info of the entire connector) is specified the named operation is searched and its info is retrieved.'/>
                    <input name=type desc='The type of attributes to list.' default=all value='all, input, output, namespace'/>
                    <input name=mask desc='List only the attributes whose name matches to the specified mask.' default='*'/>
					      <input name=assembly desc='The name of the assembly to probe for the specified operation.'/>
                    <output name=name desc='The name of the input or output attribute.'/>
                    <output name=type desc='The type of the attribute - input or output.'/>
                    <output name=description desc='Brief text describing the attribute.'/>
                    <output name=source desc='An optional profile element from which the input value may be read.'/>
                    <output name=required desc='If the attribute is required or not - only for input attributes.'/>
                    <output name=default desc='The default for an input attribute if specified.'/>
                    <output name=group desc='The group to which an attribute belongs. Useful for grouping a set of input attributes.'/>
                    <output name=value# desc='The values that an attribute will accept. It is specified only for attributes that are an enumeration.'/>
                    <output name=style desc='The preferred display style for an input attribute. This is to help in designing forms based on inputs to the operation.'/>
                    <output name=ns desc='The namespace the output attribute belongs to.'/>
				</rsb:info>";
      return (string)i;
    }

  }


  public class GetProfile:RSBOperation, RSBCallback {
    public string Info() {
      object i = 
        @"
				<rsb:info desc='Shows the attributes held in the profile.'>
                     " + BaseInfo.auth + @"
					<input name=mask desc='The pattern to use to filter profile attributes.' default='*'/>
                    <input name=source desc='The profile to be listed. Options are set and missing.' default='set'/>
					<output name=name desc='The name of the profile attribute.'/>
                    <output name=value desc='The current value of the profile attribute.'/>
                    <output name=connector# desc='The connectors that use this profile entry.'/>
                    <output name=operation# desc='The operations that use this profile entry.'/>
				</rsb:info>";
      return (string)i;
    }

    /// <summary>
    /// Collects every profile entry by name, then calls the list operation so that FireItem can
    /// attach referencing connectors and operations. Afterwards it writes one item for each entry
    /// whose name matches the mask.
    /// </summary>
    public void Exec(RSBContext ctx) {
      appServer aps = (appServer)ctx.GetThis();
      object mask = ctx.GetInput("mask"), source = ctx.GetInput("source");

      IUsrProfile iup=aps.LoadProfile(appServer.PTYPE_BOTH);

      // Reset on each call because the list is instance state that FireItem also fills.
      profileList = new SortedList();
      ArrayList al = ((fProfile)iup).GetNames("*");
      for(int i=0; i<al.Count; i++) {
        ON n=new ON();
        object s=al[i];
        n.n=(string)s;
        n.v=((fProfile)iup).GetValue((string)s);
        profileList.Add((object)s, n);
      }
      // The call passes this object as the callback, so FireItem runs for each listed operation
      // before the output loop below.
      ctx.Call("rsbListOperations?listsource=true", null, this, null);
      // "missing" switches the output to names that operations reference but the profile lacks;
      // their value stays empty.
      if((string)source == "missing")
        profileList = new SortedList(opList);

      foreach(string s in profileList.Keys) {
        if (Utils.Like((string)s, (string)mask)) {
          ON n = (ON)profileList[s];
          ctx.SetOutput("name", n.n);
          ctx.SetOutput("value", n.v);

          for(int i=0; i<n.connectors.Count; i++)
            ctx.SetOutput("connector#", (string)n.connectors[i]);
          for(int i=0; i<n.operations.Count; i++)
            ctx.SetOutput("operation#", (string)n.operations[i]);

          ctx.PushItem();
        }
      }
    } 

    /// <summary>
    /// Profile entries keyed by attribute name. FireItem adds connector and operation references to
    /// these.
    /// </summary>
    SortedList profileList = new SortedList();
    /// <summary>
    /// Names referenced by operation sources but absent from the profile, filled only by FireItem.
    /// </summary>
    SortedList opList = new SortedList();
    /// <summary>
    /// One entry per attribute name. connectors and operations grow in step, one pair per
    /// referencing operation, so repeats are kept.
    /// </summary>
    private sealed class ON {
      public ArrayList connectors = (ArrayList) new ArrayList();
      public ArrayList operations = (ArrayList) new ArrayList();
      public string v = "";
      public string n = "";
      public ON() {
      }
    }

    /// <summary>
    /// Splits an item's rsb:source string into names. Each name is credited to its profile entry,
    /// or otherwise to an opList entry, which is created the first time that name appears.
    /// </summary>
    public void FireItem(RSBItem item) {
      object ti = item.GetAttr("rsb:source");
      if((string)ti != null) {
        ArrayList al = Utils.PF((string)ti, null);
        for(int i=0;i<(((object)al as IList).Count);i++) {
          object on = (ON)profileList[(string)((IList)al)[i]];
          if (on == null) {
            on = (object)(ON)opList[(string)((IList)al)[i]];
            if (on == null) {
              on = new ON();
              opList.Add((string)((IList)al)[i], on);
            }
          }
          ((ON)on).n = (string)((IList)al)[i];
          ((ArrayList)((ON)on).connectors).Add(item.GetAttr("rsb:connector"));
          ((ArrayList)((ON)on).operations).Add(item.GetAttr("rsb:shortname"));
        }
      }
    }
  }
}
