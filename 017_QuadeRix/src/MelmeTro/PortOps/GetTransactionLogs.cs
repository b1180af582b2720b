/*
 * Serves transaction rows from the app_transactions table by turning the request's OData options
 * into SQL, with an optional total count. Exec reads the select, filter, top, skip, order and
 * navigation attributes from the meta item. When count metadata is requested it first runs a count
 * query built from the filter alone, then runs the main query unless top is zero or less. Query
 * errors are rethrown as RSBException, and the database's auto-commit is read in a finally block.
 */
using System;
using QuadeRix;

namespace MelmeTro.PortOps
{
	public class GetTransactionLogs : TransactionTable, RSBOperation
	{
		/// <summary>Parses a number; false when the text is none. The last two arguments are not used.</summary>
		internal static bool TryParseFloat<T0>(T0 text, ref float value, int key1, int key2) where T0 : class
		{
			return float.TryParse((string)(object)text, out value);
		}

		public string Info()
		{
			return @"<rsb:info desc='Gets the transaction log.'>" +
              "<output name='portid' description='The id of the port.'/>" +
								"<output name='messageid' description='The message Id.'/>" +
								"<output name='direction' description='The direction of the file transaction.'/>" +
								"<output name='status' description='The status of the transaction.'/>" +
								"<output name='filename' description='The name of the file being transferred.'/>" +
								"<output name='filePath' description='The full path to the file that was sent or received.'/>" +
								"<output name='timestamp' description='The time that the file was sent or received.'/>" +
								"<output name='etag' description='The ETag for the file being transferred. This is only available when using AS2 restart.'/>" +
             							"</rsb:info>";
		}

		/// <summary>
		/// Gets the transaction log.<para/>
		/// </summary>
		public void Exec(RSBContext context)
		{
			try
			{
				Initialize(context);

				// Marks these columns to be compared as dates and numbers rather than text; the
				// same map goes to both the count and the row query.
				var columnTypes = new TypedTable<string, string>();
				columnTypes.Put("timestamp", "datetime");
				columnTypes.Put("filesize", "int");

				RSBItem item = context.GetMetaItem();

				// The default order is written back on the meta item before odorderby is read, so
				// rows come newest first unless the caller set an order.
				if (FileUtils.IsNullOrEmpty(item.GetAttr("odata:orderby")))
					item.SetAttr("odata:orderby", "timestamp desc");

				var odselect = item.GetAttr("odata:select");
				// Only a missing select becomes *; an empty string is passed on as given.
				if (odselect is null)
					odselect = "*";

				var odfilter = item.GetAttr("odata:filter");
				var odtop = item.GetAttr("odata:top");
				var odskip = item.GetAttr("odata:skip");
				var odorderby = item.GetAttr("odata:orderby");
				var odnav = FileUtils.DefaultIfEmpty(item.GetAttr("odata:navigation"), "transactions");
				var od = DbHelper.ReadKeyList(item);

				// A value of -1 means no count was made; both the row output and the top-zero
				// branch check it.
				var fc = -1;
				if (DbHelper.HasCountMeta(context))
				{
					try
					{
						var subscalecount = ODataQueryBuilder.Parse("app_transactions/$count", "app_transactions", null, odfilter, null, null, null, null);
						var odc = subscalecount.Query.GetSql();
						fc = DbHelper.CountRows(Database, odc, subscalecount.Columns, subscalecount.FilterValues, columnTypes);
					}
					catch (Exception ex)
					{
						throw new RSBException("GetTransactionLogs", ProtocolException.GetMessage(ex));
					}
				}

				try
				{
					// Top defaults to 1 here, so the query runs unless top is given as zero or
					// less. In that case no rows are read, and only a count item is pushed, if a
					// count was made.
					if (FileUtils.ParseIntOrDefault(odtop, 1) > 0)
					{
						var tablesql = FileUtils.FirstNonEmpty(odnav, "transactions", "app_transactions");
						var subscale = ODataQueryBuilder.Parse(tablesql, "app_transactions", odselect, odfilter, odtop, odskip, odorderby, od);
						var sql = subscale.Query.GetSql();

						DbHelper.WriteRows(Database, subscale.Columns, subscale.FilterValues, columnTypes);

						DbHelper.OutputRowsWithCount(context, Database.Query(sql), fc);
					}
					else
					{
						if (fc > -1)
						{
							context.SetOutput("count", "" + fc);
							context.PushItem();
						}
					}
				}
				catch (Exception ex)
				{
					throw new RSBException("GetTransactionLogs", ProtocolException.GetMessage(ex));
				}
			}
			finally
			{
				// Runs whether or not either query failed.
				Database.GetAutoCommit();
			}
		}

		internal sealed class LogHolder
		{
			internal RsbConnection2 Connection;
		}
	}
}
