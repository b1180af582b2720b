/*
 * Read-only attribute item for a query. GetAttr answers "_hashcode" with a per-instance key. Every
 * other name goes to the attribute source set up in the constructor, together with a query derived
 * from the statement, the two indexes, the parameters and the connection.
 */
namespace App.Archiving
{
	using System;
	using System.Data.Common;
	using System.Data.OleDb;
	using System.Transactions;
	using System.Windows.Forms;

	using MelmeTro;

	public class QueryItem : RSBBasicItem
	{
		private QueryStatement statement = null;

		private ParamList<ParamDescriptor> parameters = null;

		private ConnectionHandle connection = null;

		private mp attributeSource = null;

		public ScriptMap<string, ParamList<RSBItem>> PrimaryIndex = new ScriptMap<string, ParamList<RSBItem>>();

		public ScriptMap<string, ParamList<RSBItem>> SecondaryIndex = new ScriptMap<string, ParamList<RSBItem>>();

		/// <summary>
		/// A new 32-digit hex GUID per instance, so every QueryItem reports a distinct "_hashcode".
		/// </summary>
		public string CacheKey = IdGenerator.NewId();

		internal QueryItem(QueryStatement statement, ParamList<ParamDescriptor> parameters, ConnectionHandle connection)
		{
			this.parameters = parameters;
			this.statement = statement;
			this.connection = connection;
			attributeSource = jR.l().B();
		}

		public QueryStatement GetQuery()
		{
			return this.statement;
		}

		public string GetAttr(string name)
		{
			QueryStatement query = this.statement;
			string value = "";
			SelectTemplate template;
			string result;
			if (name.Equals("_hashcode"))
			{
				result = CacheKey;
			}
			else
			{
				// When statement.p() is set, a new template keeps its act and acs but lists the
				// single column "*".
				if (this.statement != null && this.statement.p() != null)
				{
					template = new SelectTemplate();
					template.act = this.statement.p().act;
					template.acs = this.statement.p().acs;
					template.acr.Add(new QueryParameter("*"));
					query = QueryStatement.l(template);
				}
				// A statement with mK() set is reparsed from its Q text and takes precedence. If
				// parsing throws, the previous query is kept.
				if (this.statement != null && this.statement.mK() != null)
				{
					try
					{
						query = QueryStatement.c(this.statement.mK().Q);
					}
					catch (Exception)
					{
					}
				}
				// Without an attribute source the result is an empty string, not null.
				if (attributeSource != null)
				{
					value = attributeSource.GetAttr(name, new RequestContext(query, this.SecondaryIndex, PrimaryIndex, parameters, connection));
				}
				result = value;
			}
			return result;
		}

		public string SetAttr(string name, string value)
		{
			string result = null;
			return result;
		}

		public string[] ListAttrs()
		{
			ParamList<string> names = attributeSource.ListAttrs();
			string[] result = names.mI(typeof(string));
			return result;
		}

		public string GetName()
		{
			string name = RequestProcessor.QueryItemName;
			return name;
		}
	}
}
