/*
 * Serves the request log from the app_requests table as an OData-style query. Exec reads the
 * selection, filter, paging and ordering attributes from the context's meta item. When the context
 * asks for a count, it first counts matching rows using the filter alone, then runs the full query
 * and writes the rows together with that count. The inherited Initialize and Database members
 * supply the connection both queries use, and any query failure is rethrown as an RSBException.
 */
using MelmeTro;
using QuadeRix;
using System;

namespace MelmeTro.AppOps
{
	public class GetRequestLogs : DatabaseSchemaBuilder, RSBOperation
	{
		
		public void Exec(RSBContext a)
		{
			try
			{
				Initialize(a);
				// Type hints for the timestamp, id and bytes columns are handed to both CountRows
				// and WriteRows together with the parsed filter values.
				object obj = new TypedTable<string, string>();
				((TypedTable<string, string>)obj).Put("timestamp", "datetime");
				((TypedTable<string, string>)obj).Put("id", "int");
				((TypedTable<string, string>)obj).Put("bytes", "long");
				object metaItem = a.GetMetaItem();
				// When no ordering is requested, the newest requests come first.
				if (FileUtils.IsNullOrEmpty((metaItem as RSBItem).GetAttr("odata:orderby")))
				{
					(metaItem as RSBItem).SetAttr("odata:orderby", "timestamp desc");
				}
				object obj2 = (metaItem as RSBItem).GetAttr("odata:select");
				// Only a missing select attribute becomes "*"; an empty string is passed on
				// unchanged.
				if ((string)obj2 == null)
				{
					obj2 = "*";
				}
				object obj3 = (metaItem as RSBItem).GetAttr("odata:filter");
				object obj4 = (metaItem as RSBItem).GetAttr("odata:top");
				object arg = (metaItem as RSBItem).GetAttr("odata:skip");
				object arg2 = (metaItem as RSBItem).GetAttr("odata:orderby");
				object obj5 = FileUtils.DefaultIfEmpty((metaItem as RSBItem).GetAttr("odata:navigation"), "requests");
				object a2 = DbHelper.ReadKeyList(metaItem as RSBItem);
				// -1 stands for "no count requested" and is what OutputRowsWithCount receives when
				// HasCountMeta is false.
				int num = -1;
				if (DbHelper.HasCountMeta(a))
				{
					try
					{
						// The count query takes only the filter, with top, skip, ordering and
						// selection left null, so it counts every matching row and not just one
						// page.
						object a3 = ODataQueryBuilder.Parse("app_requests/$count", "app_requests", null, obj3 as string, null, null, null, null);
						object arg3 = ((ODataQueryBuilder)a3).Query.GetSql();
						num = DbHelper.CountRows(Database, arg3 as string, ((ODataQueryBuilder)a3).Columns, ((ODataQueryBuilder)a3).FilterValues, (TypedTable<string, string>)obj);
					}
					catch (Exception ex)
					{
						Exception value = ex;
						throw new RSBException("GetRequestLogs", ProtocolException.GetMessage((Exception)(object)value));
					}
				}
				try
				{
					// The navigation path has already defaulted to "requests". The key list read
					// from the meta item goes only to this query, not to the count.
					object a4 = ODataQueryBuilder.Parse(FileUtils.FirstNonEmpty(obj5 as string, "requests", "app_requests"), "app_requests", (string)obj2, (string)obj3, obj4 as string, (string)arg, arg2 as string, (TypedList<string>)a2);
					object arg4 = ((ODataQueryBuilder)a4).Query.GetSql();
					DbHelper.WriteRows(Database, ((ODataQueryBuilder)a4).Columns, (a4 as ODataQueryBuilder).FilterValues, (TypedTable<string, string>)obj);
					DbHelper.OutputRowsWithCount(a, Database.Query(arg4 as string), num);
				}
				catch (Exception ex3)
				{
					Exception value = ex3;
					throw new RSBException("GetRequestLogs", ProtocolException.GetMessage((Exception)value));
				}
			}
			finally
			{
				Database.GetAutoCommit();
			}
		}
		
		public string Info()
		{
			return "<rsb:info desc='Gets the request log.'><output name='id' description='The Id of the request.'/><output name='url' description='The URL of the request.'/><output name='timestamp' description='The time when the request was handled.'/><output name='method' description='The HTTP method.'/><output name='user' description='The user.'/><output name='remoteip' description='The remote IP address from the request.'/><output name='script' description='The remote script.'/><output name='bytes' description='The size of the request.'/></rsb:info>";
		}
	}
}
