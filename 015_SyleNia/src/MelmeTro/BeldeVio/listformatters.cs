/*
 * Lists formatters with their usage details, pushing one output item per formatter. Without an
 * assembly input, Exec reads a descriptor list from OpCache, calling generateCache and cacheToMem
 * first when updateFromMem returns false. It then renders each descriptor whose name or short name
 * matches the mask. With an assembly input, Exec loads that library and walks its attribute, item
 * and feed lists, and ChaseFormatter turns each entry into a descriptor. RenderFormatter filters
 * every descriptor by fType and writes its outputs, so Exec must set fType, and fKind for library
 * entries, before the helpers run.
 */
using System;
using System.IO;
using System.Collections;
using MelmeTro;
namespace MelmeTro.BeldeVio {
public class ListFormatters : RSBOperation
{
 /// <summary>
 /// The requested type, compared with each descriptor's lowercased type; "all" lets every type
 /// through.
 /// </summary>
 public string fType;
 /// <summary>
 /// Type label given to descriptors built by ChaseFormatter; Exec sets it before walking each list.
 /// </summary>
 private string fKind;
 public string Info() {
  return "<rsb:info desc='Lists the formatters, and their usage information if available.'>"+
                     "<rsb:group name='data'/>" +
                     "<rsb:event type='input' default_xml='true' default_json='true'/>" +
                     "<rsb:event type='output' default_xml='true' default_json='true'/>"+
					"<input name=assembly desc='The name of the assembly to probe for formatters.'/>"+
                    "<input name=mask desc='The pattern to use to list formatters.' default='*'/>"+
                    "<input name=type desc='The type of formatters to list.' values='attribute, item, feed, all' default='all'/>"+
					"<output name=rsb:name desc='The name of the formatter.'/>"+
                    "<output name=rsb:shortname desc='An alias for the formatter if available.'/>"+
                    "<output name=rsb:type desc='The type of the formatter.'/>"+
					"<output name=rsb:description desc='Brief description of what the formatter does.'/>"+
                    "<output name=rsb:output desc='The output of the formatter.'/>"+
                    "<output name=rsb:module desc='The module name of the formatter.'/>"+
                    "<output name=rsb:group desc='The category of the formatter.'/>"+
                    "<output name=rsb:library desc='The library that contains the formatter.'/>"+
                    "<output name=rsb:input_name# desc='The name of the input parameter.'/>"+
                    "<output name=rsb:input_desc# desc='A short description of the input parameter.'/>"+
                    "<output name=rsb:input_required# desc='Whether the input parameter is required or not.'/>"+
				"</rsb:info>";
 }
 /// <summary>
 /// Parses d.info into a FormatterRsbInfo, writes its fields as outputs and pushes one item.
 /// </summary>
 private void RenderFormatter(RSBContext ctx, Descriptor d)
 {
  string name = d.name;
  FormatterRsbInfo fdi = new FormatterRsbInfo(name);
  RsbContext rbc = (RsbContext)ctx;
  // For example, type "Item" passes when fType is "item" or "all" but not "feed". A null fType
  // matches neither test, so every descriptor is skipped.
  if (!(fType == "all" || fType == d.type.ToLower()))
    return;
  fdi.updateFromMem(d.info);
  ctx.SetOutput("rsb:name", name);
  ctx.SetOutput("rsb:shortname", Util.ExtractShortName(name, 2));
  ctx.SetOutput("rsb:description", fdi.GetDescription());
  ctx.SetOutput("rsb:usage", fdi.usage);
  // Only the first group is output.
  if (fdi.GetGroups().Count > 0)
    ctx.SetOutput("rsb:group", (string)fdi.GetGroups()[0]);
  ctx.SetOutput("rsb:type", d.type);
  // Input outputs are indexed by i; the allowed values are joined with ", ", so ["a","b"] becomes
  // "a, b".
  for (int i=0;i<fdi.inputs.Count;i++)
  {
    InputEntry ie = (InputEntry)fdi.inputs[i];
    ArrayList arr = ie.values;
    string s = "";
    for (int j=0;j<arr.Count;j++)
    {
      if (j != 0) s += ", ";
      s += (string)arr[j];
    }
    ctx.SetOutput("rsb:input_name", ie.name, i);
    ctx.SetOutput("rsb:input_desc", ie.desc, i);
    // Concatenating with "" turns the value into text, and a null becomes "".
    ctx.SetOutput("rsb:input_required", ""+ie.required, i);
    ctx.SetOutput("rsb:input_values", ""+s, i);
    ctx.SetOutput("rsb:input_default", ""+ie.defaultValue, i);
  }
  for (int i=0;i<fdi.outputs.Count;i++)
  {
    InputEntry oe = (InputEntry)fdi.outputs[i];
    ctx.SetOutput("rsb:output", oe.desc);
  }
  ctx.SetOutput("rsb:library", d.containingAssemblyFile);
  // With no usage text, the item label falls back to "Formatter " plus the name.
  if (fdi.usage == "")
    ctx.PushItem("Formatter " + name, null);
  else
    ctx.PushItem(fdi.usage, null);
 }

 /// <summary>
 /// The library name is the lowercased file name of the assembly that holds g.TypeName, and the
 /// type comes from fKind.
 /// </summary>
 private void ChaseFormatter(RSBContext ctx, FormatterEntry g)
 {
  string s = g.ListAttributes();
  string lib = Path.GetFileName(Type.GetType(g.TypeName).Assembly.Location).ToLower();
  Descriptor d = new Descriptor();
  d.name = g.name;
  // The stored short name uses g.MyIndex, while RenderFormatter outputs one built with 2.
  d.shortname = Util.ExtractShortName(g.name, g.MyIndex);
  d.info = s;
  d.type = fKind;
  d.containingAssemblyFile = lib;
  RenderFormatter(ctx, d);
 }
 public void Exec(RSBContext ctx) {
  RsbContext c = (RsbContext)ctx;
  string mask = ctx.GetInput("mask");
  string arname = ctx.GetInput("assembly");
  fType = ctx.GetInput("type");
  RootNode rn = (RootNode)c.GetRoot();
  if (arname == null)
  {
   OpCache oc = new OpCache(null, rn.GetConfigPath(), rn.MyFileName, rn.Settings.AppRoot);
   if (!oc.updateFromMem()) { oc.generateCache(); oc.cacheToMem(); }
   foreach (string p in oc.elist.GetKeyList())
   {
    Descriptor d = (Descriptor)oc.elist[p];
    if (Util.strmatch(d.name, mask) || Util.strmatch(d.shortname, mask))
    {
      // Clears the item's rsb attributes before each render in this loop.
      ctx.GetOutputItem().ClearAttrs("rsb");
      RenderFormatter(ctx, d);
    }
   }
  }
  else
  {
   // The assembly's directory and the root's file name are used to load the library.
   string arl = Path.GetDirectoryName(arname);
   Instance ci = new Instance(arl, rn.MyFileName);
   FormatterLibrary d = (FormatterLibrary)ci.Load(arname);
   // Each list is walked only for "all" or its own type: GetL(2) is labelled Attribute, GetL(3)
   // Item and GetL(4) Feed.
   if (fType == "all" || fType == "attribute")
   {
    fKind = "Attribute";
    foreach (FormatterEntry ce in d.GetL(2)) { ChaseFormatter(ctx, ce); }
   }
   if (fType == "all" || fType == "item")
   {
    fKind = "Item";
    foreach (FormatterEntry ce in d.GetL(3)) { ChaseFormatter(ctx, ce); }
   }
   if (fType == "all" || fType == "feed")
   {
    fKind = "Feed";
    foreach (FormatterEntry ce in d.GetL(4)) { ChaseFormatter(ctx, ce); }
   }
  }
 }
}
}
