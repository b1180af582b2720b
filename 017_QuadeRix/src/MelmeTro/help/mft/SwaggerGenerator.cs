using System;
using System.Text;
using QuadeRix;

namespace MelmeTro.help.mft.pg_apiintromft_rst
{
	/// <summary>
	/// The format=swagger writer of the REST API ($swagger): a Swagger 2.0 document of the
	/// resources and actions that DataServices lists, one item each (odata:table with its columns,
	/// or odata:type "action" with its parameters).
	/// </summary>
	internal sealed class SwaggerGenerator : ODataResponseWriter
	{
		private StringBuilder paths = new StringBuilder();
		private StringBuilder definitions = new StringBuilder();

		public SwaggerGenerator()
		{
		}

		protected internal override bool UseJson()
		{
			return true;
		}

		public override void AddItem(ScriptContext context, ChannelInfo item)
		{
			if (RsbUtilities.EqualsIgnoreCase(item.GetAttr("odata:type"), "action"))
			{
				AddAction(item);
			}
			else if (!FileUtils.IsNullOrEmpty(item.GetAttr("odata:table")))
			{
				AddResource(item);
			}
		}

		public override void WriteEnd(ScriptContext context)
		{
			string title = FileUtils.IsNullOrEmpty(containerName) ? "IxsaRen" : containerName;
			textWriter.Append("{\"swagger\":\"2.0\",\"info\":{\"title\":\"").Append(StringEscape.EscapeString(title)).Append("\",\"version\":\"1.0\"}");
			string link = context.PeekBaseItem() == null ? null : context.PeekBaseItem().GetAttr("odata:link");
			Uri baseUri;
			if (!FileUtils.IsNullOrEmpty(link) && Uri.TryCreate(link, UriKind.Absolute, out baseUri))
			{
				textWriter.Append(",\"host\":\"").Append(StringEscape.EscapeString(baseUri.Authority)).Append("\"");
				textWriter.Append(",\"basePath\":\"").Append(StringEscape.EscapeString(baseUri.AbsolutePath.TrimEnd('/'))).Append("\"");
				textWriter.Append(",\"schemes\":[\"").Append(baseUri.Scheme).Append("\"]");
			}
			textWriter.Append(",\"produces\":[\"application/json\"]");
			textWriter.Append(",\"paths\":{").Append(paths.ToString()).Append("}");
			textWriter.Append(",\"definitions\":{").Append(definitions.ToString()).Append("}}");
			FlushResponse(context);
		}

		private void AddResource(ChannelInfo item)
		{
			string table = item.GetAttr("odata:table");
			string methods = item.GetAttr("odata:methods") ?? "";
			string reference = "{\"$ref\":\"#/definitions/" + StringEscape.EscapeString(table) + "\"}";
			string body = "{\"name\":\"body\",\"in\":\"body\",\"required\":true,\"schema\":" + reference + "}";
			if (paths.Length > 0)
			{
				paths.Append(",");
			}
			paths.Append("\"/").Append(StringEscape.EscapeString(table)).Append("\":{");
			paths.Append("\"get\":{\"tags\":[\"").Append(StringEscape.EscapeString(table)).Append("\"],\"responses\":{\"200\":{\"description\":\"OK\",\"schema\":{\"type\":\"object\",\"properties\":{\"value\":{\"type\":\"array\",\"items\":").Append(reference).Append("}}}}}}");
			if (methods.IndexOf("post", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				paths.Append(",\"post\":{\"parameters\":[").Append(body).Append("],\"responses\":{\"201\":{\"description\":\"Created\",\"schema\":").Append(reference).Append("}}}");
			}
			if (methods.IndexOf("put", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				paths.Append(",\"put\":{\"parameters\":[").Append(body).Append("],\"responses\":{\"200\":{\"description\":\"OK\"}}}");
			}
			if (methods.IndexOf("delete", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				paths.Append(",\"delete\":{\"responses\":{\"204\":{\"description\":\"No Content\"}}}");
			}
			paths.Append("}");

			UntypedList columns = item.FindValues("odata:cname", false);
			StringBuilder properties = new StringBuilder();
			StringBuilder required = new StringBuilder();
			for (int i = 0; columns != null && i < columns.CountItems(); i++)
			{
				string column = RsbUtilities.GetPartAfterColon((string)columns.PeekAt(i));
				if (properties.Length > 0)
				{
					properties.Append(",");
				}
				properties.Append("\"").Append(StringEscape.EscapeString(column)).Append("\":{").Append(SchemaType(ValueAt(item, "odata:cdatatype", i), ValueAt(item, "odata:csize", i)));
				string description = ValueAt(item, "odata:cdescription", i);
				if (!FileUtils.IsNullOrEmpty(description))
				{
					properties.Append(",\"description\":\"").Append(StringEscape.EscapeString(description)).Append("\"");
				}
				properties.Append("}");
				if (RsbUtilities.EqualsIgnoreCase(ValueAt(item, "odata:iskey", i), "true"))
				{
					required.Append(required.Length > 0 ? "," : "").Append("\"").Append(StringEscape.EscapeString(column)).Append("\"");
				}
			}
			if (definitions.Length > 0)
			{
				definitions.Append(",");
			}
			definitions.Append("\"").Append(StringEscape.EscapeString(table)).Append("\":{\"type\":\"object\",\"properties\":{").Append(properties.ToString()).Append("}");
			if (required.Length > 0)
			{
				definitions.Append(",\"required\":[").Append(required.ToString()).Append("]");
			}
			definitions.Append("}");
		}

		private void AddAction(ChannelInfo item)
		{
			string action = item.GetAttr("odata:action");
			UntypedList names = item.FindValues("odata:pname", false);
			StringBuilder parameters = new StringBuilder();
			for (int i = 0; names != null && i < names.CountItems(); i++)
			{
				if (RsbUtilities.EqualsIgnoreCase(ValueAt(item, "odata:pmode", i), "output"))
				{
					continue;
				}
				if (parameters.Length > 0)
				{
					parameters.Append(",");
				}
				parameters.Append("{\"name\":\"").Append(StringEscape.EscapeString((string)names.PeekAt(i))).Append("\",\"in\":\"formData\",\"type\":\"string\"");
				parameters.Append(",\"required\":").Append(RsbUtilities.EqualsIgnoreCase(ValueAt(item, "odata:prequired", i), "true") ? "true" : "false");
				string description = ValueAt(item, "odata:pdescription", i);
				if (!FileUtils.IsNullOrEmpty(description))
				{
					parameters.Append(",\"description\":\"").Append(StringEscape.EscapeString(description)).Append("\"");
				}
				parameters.Append("}");
			}
			if (paths.Length > 0)
			{
				paths.Append(",");
			}
			paths.Append("\"/").Append(StringEscape.EscapeString(action)).Append("\":{\"post\":{");
			string summary = item.GetAttr("odata:description");
			if (!FileUtils.IsNullOrEmpty(summary))
			{
				paths.Append("\"summary\":\"").Append(StringEscape.EscapeString(summary)).Append("\",");
			}
			paths.Append("\"consumes\":[\"application/x-www-form-urlencoded\"],\"parameters\":[").Append(parameters.ToString()).Append("],\"responses\":{\"200\":{\"description\":\"OK\"}}}}");
		}

		private static string ValueAt(ChannelInfo item, string name, int index)
		{
			UntypedList values = item.FindValues(name, false);
			return values != null && index < values.CountItems() ? values.PeekAt(index) as string : null;
		}

		/// <summary>
		/// The Swagger type of a column, from the same data type names the $metadata writer maps.
		/// </summary>
		private static string SchemaType(string dataType, string size)
		{
			string type = (dataType ?? "").Trim().ToLowerInvariant();
			switch (type)
			{
				case "date":
					return "\"type\":\"string\",\"format\":\"date\"";
				case "datetime":
					return "\"type\":\"string\",\"format\":\"date-time\"";
				case "int":
				case "integer":
					return "\"type\":\"integer\",\"format\":\"int32\"";
				case "double":
					return "\"type\":\"number\",\"format\":\"double\"";
				case "decimal":
					return "\"type\":\"number\"";
				case "bool":
				case "boolean":
					return "\"type\":\"boolean\"";
			}
			int length;
			return int.TryParse(size, out length) ? "\"type\":\"string\",\"maxLength\":" + length : "\"type\":\"string\"";
		}
	}
}
