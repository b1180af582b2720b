/*
 * Lists a table's columns over a CacheConnection and writes one output row per column, using a
 * fixed set of field names. Execute takes or opens the connection and picks either pseudo-column
 * loading or default-mode loading. It hands each column to WriteColumn, which copies the
 * attributes and pushes the row. A connection that Execute opened itself is closed in the finally
 * block.
 */
using System;

namespace App.Metadata {
  internal class GetTableColumnsCommand {
    public static void Execute(AdoOperationBase operation, MelmeTro.RSBContext context, string connectionString)
    {
      CacheConnection connection = null;
      System.Boolean opened = false;
      Exception error = null;
    
      try 
      {
        // A null or empty connection string uses the context's connection, which is left open;
        // opened is set only for connections opened here.
        if (connectionString == null || connectionString.Length == 0)
        {
          connection = QueryHelper.OpenConnection(context);
        }
        else
        {
          connection = QueryHelper.CreateConnection(connectionString, context);
          operation.SetConnection(connection);
          connection.Open();
          opened = true;
        }

        // True routes to GetPseudoOrTableColumns; otherwise LoadColumns runs with
        // SearchMode.Default.
        System.Boolean listPseudoColumns = MelmeTro.DortaRo.GetAsBool(context.GetInput("listpseudocolumns"));

        ItemList<MelmeTro.RSBItem> columns = null;

        if (listPseudoColumns)
        {
          columns = connection.GetPseudoOrTableColumns(context.GetInput("table"));
        }
        else
        {
          columns = connection.LoadColumns(context.GetInput("table"), MetadataTableBuilder.SearchMode.Default);
        }

        foreach (MelmeTro.RSBItem column in columns) 
        {
          WriteColumn(context, column);
        }
      }
      catch (Exception e)
      {
        throw new MelmeTro.RSBException("gettablecolumns", e.Message);
      }
      finally 
      {
        try 
        {
          if (opened && connection != null)
          {
            connection.CloseConnection();
          }
        }
        catch (Exception e)
        {   
          error = e;
        }
      }    
  
      // A close failure is reported only after the body finished without throwing.
      if (error != null)
      {
        throw new MelmeTro.RSBException("gettablecolumns", error.Message);
      }
    }

	/// <summary>
	/// Maps metadata attributes onto fixed output names, calling ToString on each, then copies
	/// every attribute matching other:* under its own name before pushing the row. The iskey lookup
	/// uses the upper-cased IsKeyAttr name, while type and info:required are passed through without
	/// ToString.
	/// </summary>
	private static void WriteColumn(MelmeTro.RSBContext context, MelmeTro.RSBItem column)
	{
	  context.SetOutput("type", column.GetAttr("type"));
	  context.SetOutput("columnname", column.GetAttr(MetadataHelper.ColumnNameAttr).ToString()); 
	  context.SetOutput("datatype", column.GetAttr(MetadataHelper.DataTypeAttr).ToString());
	  context.SetOutput("ordinal", column.GetAttr(MetadataHelper.OrdinalAttr).ToString()); 
	  context.SetOutput("iskey", column.GetAttr(MetadataHelper.IsKeyAttr.ToUpper()).ToString()); 
	  context.SetOutput("tablename", column.GetAttr(MetadataHelper.TableNameAttr).ToString());
	  context.SetOutput("columnsize", column.GetAttr(MetadataHelper.ColumnSizeAttr).ToString());
	  context.SetOutput("isnullable", column.GetAttr(MetadataHelper.IsNullableAttr).ToString());
	  context.SetOutput("isreadonly", column.GetAttr(MetadataHelper.IsReadOnlyAttr).ToString());
	  context.SetOutput("description", column.GetAttr(MetadataHelper.DescriptionAttr).ToString());
	  context.SetOutput("scale", column.GetAttr(MetadataHelper.NumericScaleAttr).ToString());
	  context.SetOutput("precision", column.GetAttr(MetadataHelper.NumericPrecisionAttr).ToString());
	  context.SetOutput("info:required", column.GetAttr("info:required"));
	  
	  //other attributes
	  string[] others = column.ListAttrs("other:*");
	  for (int i = 0; i < others.Length; ++i)
	  {
	    context.SetOutput(others[i], column.GetAttr(others[i]));
	  }

	  context.PushItem();
	}
  }
}
