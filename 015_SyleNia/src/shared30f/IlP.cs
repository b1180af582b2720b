/*
 * Callbacks that keep results from the items fired at them. SchemaCallback branches on each item
 * child's info:type value: with none it adds a plain column, summary sets the title fields, data
 * adds a detailed column, and input or output adds a parameter. AttributeCallback keeps one named
 * attribute and RowCountCallback the rowcount attribute. State lives on the callback instance, so
 * results build up, or are overwritten, across every item it receives.
 */
using System;
using System.Collections;

using MelmeTro;
using MelmeTro.FeedOps.Union;

namespace shared30f
{
  /// <summary>
  /// Columns gathers ColumnInfo entries from both untyped and data items; Title and Caption stay
  /// empty until a summary item arrives.
  /// </summary>
  internal sealed class SchemaCallback : RSBCallback
  {
    public Gu Columns = new Gu();
    public Gu Parameters = new Gu();

    public string Title = "";
    public string Caption = "";


    public void FireItem(RSBItem item)
    {
      object chi = (item as AA).yy();

      // Untyped children use unprefixed keys such as columnname and datatype, while data, input
      // and output children use info:-prefixed keys.
      if ((chi as PQ).M("info:type") == null)
      {
        // column info
        ColumnInfo cinfo = new ColumnInfo();
        cinfo.Name = WG.XX((chi as PQ).xx("columnname", false));
        cinfo.DataType = (chi as PQ).xx("datatype", false);
        cinfo.Description = (chi as PQ).xx("description", false);
        cinfo.IsKey = (chi as PQ).xx("iskey", false);

        EL.M<ArrayList, object>(Columns, cinfo, 'π', 1001);
      }
      else if (vm.I<string, string>((chi as PQ).M("info:type"), "summary", 783, 870))
      {
        // table info
        Title = (chi as PQ).M("info:title");
        Caption = (chi as PQ).M("info:title");
      }
      else if (vm.I<string, string>((chi as PQ).M("info:type"), "data", 253, 148))
      {
        // Data items carry more detail than untyped column items: alias, column size, value and
        // read-only flag.
        ColumnInfo cinfo = new ColumnInfo();
        cinfo.Name = WG.XX((chi as PQ).xx("info:name", false));
        cinfo.Alias = (chi as PQ).xx("info:alias", false);
        cinfo.DataType = (chi as PQ).xx("info:datatype", false);
        cinfo.ColumnSize = (chi as PQ).xx("info:columnsize", false);
        cinfo.Description = (chi as PQ).xx("info:description", false);
        cinfo.IsKey = (chi as PQ).xx("info:iskey", false);
        cinfo.Value = (chi as PQ).xx("info:value", false);
        cinfo.IsReadOnly = (chi as PQ).xx("info:isreadonly", false);
        EL.M<ArrayList, object>(Columns, cinfo, 'Ş', 375);
      }
      else if (vm.I<string, string>((chi as PQ).M("info:type"), "input", 635, 530) || vm.I<string, string>((chi as PQ).M("info:type"), "output", 856, 817))
      {
        // input info
        ParameterInfo param = new ParameterInfo();
        param.Name = (chi as PQ).xx("info:name", false);
        param.Description = (chi as PQ).xx("info:description", false);
        param.Required = (chi as PQ).xx("info:required", false);
        param.Type = (chi as PQ).xx("info:type", false);
        param.Default = (chi as PQ).xx("info:default", false);

        // A parameter with no name is dropped; kept ones get an empty description and type and a
        // Required of "false" when those were missing.
        if (param.Name == null)
          return;
        if (param.Description == null)
          param.Description = "";
        if (param.Required == null)
          param.Required = "false";
        if (param.Type == null)
          param.Type = "";
        if (param.Description == null)
          param.Description = "";

        Parameters.Add(param);
      }
    }
  }

  internal sealed class ColumnInfo
  {
    internal static int[] Lookup;
    internal string Name = "";
    internal string Alias = "";
    internal string DataType = "";
    internal string ColumnSize = "";
    internal string Description = "";
    internal string IsKey = "";
    internal string Value = "";
    internal string IsReadOnly = "";
  }

  internal sealed class ParameterInfo
  {
    internal string Name = "";
    internal string Description = "";
    internal string Required = "";
    internal string Type = "";
    internal string Default = "";
  }

  /// <summary>
  /// Name must be set before items arrive; each item replaces Value, so after a run it holds the
  /// attribute of the last item.
  /// </summary>
  internal sealed class AttributeCallback : RSBCallback
  {
    public string Name;

    public string Value;

    public void FireItem(RSBItem item)
    {
      Value = item.GetAttr(Name);
    }
  }

  /// <summary>
  /// Holds only the last item's value and starts empty until an item is received.
  /// </summary>
  internal sealed class RowCountCallback : RSBCallback
  {
    public string RowCount = "";

    public void FireItem(RSBItem item)
    {
      RowCount = item.GetAttr("rowcount");
    }
  }
}
