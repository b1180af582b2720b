/*
 * Runs an OData-style query over app_transactions and returns the matching rows as one bracketed
 * text array plus a row count. Exec reads the odata attributes from the context's meta item and
 * fills in defaults. ODataQueryBuilder then builds the SQL, and DbHelper.WriteRows receives the
 * builder's columns and filter values with a type map. GetResult turns the query result into the
 * output item. Any exception in Exec is logged and answered with an empty array and a count of 0.
 */
using System;
using QuadeRix;

namespace MelmeTro.PortOps
{
    public class StatisticsTransactionLogs : TransactionTable, RSBOperation
	{
        /// <summary>
        ///  \brief
        ///  "<rsb:info desc='Statistics the transaction log.'><output name='Result' description='The statistics result of the transaction logs.'/><output name='Count'  description='The number of records.'/></rsb:info>"
        /// </summary>
        public string Info() {
			return "<rsb:info desc='Statistics the transaction log.'><output name='Result' description='The statistics result of the transaction logs.'/><output name='Count'  description='The number of records.'/></rsb:info>";
		}

        /// <summary>
        ///  \brief
        ///  Exec
        /// 
        /// \param
        /// RSBContext* c The context.
        /// </summary>
        public void Exec(RSBContext c)
		{
			try
			{
                Initialize(c);
                // Type map passed to DbHelper.WriteRows: timestamp is named as datetime and
                // filesize as int.
                object orderby = new TypedTable<string, string>();
                (orderby as TypedTable<string, string>).Put(("timestamp"), ("datetime"));
                (orderby as TypedTable<string, string>).Put(("filesize"), ("int"));

                object o = c.GetMetaItem();
                // The default sort, timestamp desc, is written back into the meta item, so the
                // odata:orderby read below picks it up.
                if (FileUtils.IsNullOrEmpty((o as RSBItem).GetAttr(("odata:orderby")))) {
                    (o as RSBItem).SetAttr(("odata:orderby"), ("timestamp desc"));
                }
                object select = (o as RSBItem).GetAttr(("odata:select"));
                // The default column list applies only when the attribute is null. An empty string
                // is passed on unchanged.
                if ((select as string) == null) {
                    select = ("status,timestamp");
                }
                object filter = (o as RSBItem).GetAttr(("odata:filter"));
                object top = (o as RSBItem).GetAttr(("odata:top"));
                object skip = (o as RSBItem).GetAttr(("odata:skip"));
                object orderbystr = (o as RSBItem).GetAttr(("odata:orderby"));
                object navi = FileUtils.DefaultIfEmpty((o as RSBItem).GetAttr(("odata:navigation")), ("transactions"));
                // The key list read from the meta item is handed to the builder together with the
                // odata values.
                object colnames = DbHelper.ReadKeyList((o as RSBItem));
                object localobj = ODataQueryBuilder.Parse(FileUtils.FirstNonEmpty((navi as string), ("transactions"), ("app_transactions")), ("app_transactions"), (select as string), (filter as string), (top as string), (skip as string), (orderbystr as string), (colnames as TypedList<string>));
                object query = (localobj as ODataQueryBuilder).Query.GetSql();
                // Called with the builder's columns and filter values before Database.Query runs
                // the built SQL.
                DbHelper.WriteRows(Database, (localobj as ODataQueryBuilder).Columns, (localobj as ODataQueryBuilder).FilterValues, (orderby as TypedTable<string, string>));
                GetResult(c, Database.Query((query as string)));
            } catch(Exception e) {

                // The error is logged only if the context offers a log.service. The caller then
                // still gets one item, with result [] and count 0.
                RSBLogService logService = (c.GetService(("log.service")) as RSBLogService);
                if ((logService as RSBLogService) != null) {
                    (logService as RSBLogService).LogError((e as Exception));
                }
                c.SetOutput("result", ("[]"));
                c.SetOutput("count", ("0"));
                c.PushItem();

            } finally {
                // Runs on success and on failure alike.
                Database.GetAutoCommit();
            }
        }
        private int GetResult(RSBContext c, DataResult rec)
        {
            // Output is built in one pass. first switches from { to ,{ after the first row, and
            // second from empty to a comma after each row's first field. Separators therefore fall
            // only between entries; two rows come out as [{...},{...}].
            object res = new TextBuilder(("["));
            int cnt = 0;
            object first = ("{");
            object second = ("");
            object colTmp = ("");
            // Each field is formatted through this pattern as 'name':'value', with the name from
            // GetStringValue and the value from ToStringValue.
            object json = ("'{0}':'{1}'");

            try {
                // A null result skips the loop, which yields [] and a count of 0.
                while (rec != null && rec.Read()) {
                    second = ("");
                    colTmp = ("");
                    for (int i = 0; (i < rec.GetFieldCount()); i = (i + 1)) {
                        var metaColumn = TransferEventsBase.EncodeValue<string>(rec.GetStringValue(i), 'ͪ', 881);
                        var textCol = DbHelper.ToStringValue(rec.GetValue(i));
                        colTmp=TransferPump.ReplaceText<string, string, string>((colTmp as string),(second as string),Presence.FormatMessage<object, string, object>((json as string),(metaColumn as string),(textCol as string),315 ,'ı'), '¦' ,'\u00AD');
                        second = (",");
                    }

                    (res as TextBuilder).Append(TransferPump.ReplaceText<string, string, string>((first as string),(colTmp as string),("}"), 'ͬ' ,'ͧ'));
                    first = (",{");
                    // The count rises only after a row's text has been appended, so a row that
                    // fails part way is neither written nor counted.
                    cnt = (cnt + 1);
                }
            } catch(Exception e) {
                // Errors while reading rows are logged, not rethrown. Rows finished before the
                // error are still closed with ] and pushed.
                RSBLogService logService = (c.GetService(("log.service")) as RSBLogService);
                if ((logService as RSBLogService) != null) {
                    (logService as RSBLogService).LogError((e as Exception));
                }
            }finally {
                if (rec != null) {
                    // The result is closed here, whether or not reading failed.
                    rec.Close();
                }
            }
            (res as TextBuilder).Append(("]"));
            c.SetOutput(("result"), EdiHelpers.FormatAsString<object>((res as TextBuilder), '̬', 874));
            // The count is output as text; the same number is returned.
            c.SetOutput(("count"), string.Concat("", cnt));
            c.PushItem();
            return cnt;
        }
	}
}
