using System;
using System.Collections;
using System.Collections.Generic;
using QuadeRix;

namespace MelmeTro.AppOps
{
    /// <summary>
    /// Lists the published endpoints with their connection and table taken from each script's info.
    /// </summary>
    public class GetAPI : RSBOperation
    {
        public string Info()
        {
            string info = "<rsb:info desc='Gets the API.'>" +
                                "<output name='name' description='The name of the API endpoint.'/>" +
                                "<output name='connection' description='The connection name for the API.'/>" +
                                "<output name='table' description='The table name for the API.'/>" +
                                "<output name='script' description='The script definition for the API.'/>" +
                                "</rsb:info>";

            return info;
        }

        public void Exec( RSBContext cx )
        {
            try {

                object dbh = DbHelper.OpenDefaultConnection();

                // The second condition compares two equal literals, so this branch is taken
                // whenever the comparison returns true.
                if (dbh == null || FileUtils.EqualsIgnoreCase("Port", "Port"))
                {

                    #region Read File system

                    // The table is keyed by base name, so two files that share a base name keep
                    // only the last one.
                    Hashtable files = new ObjectTable();

                    object dir = new FileInfoWrapper(cx.MapPath("~/api/"));

                    if ((dir as FileInfoWrapper).Exists())
                    {
                        object filesystem = null;
                        filesystem = FileUtils.SplitString((dir as FileInfoWrapper).GetFullName(), "*.*");
                        if (filesystem != null)
                        {
                            foreach (var file in (filesystem as string[]))
                            {
                                (files as ObjectTable).Set(FileUtils.GetBaseName(file), file);
                            }
                        }


                    }

                    // The API scripts compiled into the library (MelmeTro.api.ports_rsd ...) stand
                    // for the files of ~/api/ that are not there.
                    foreach (Type type in typeof(GetAPI).Assembly.GetTypes())
                    {
                        if (type.Namespace == "MelmeTro.api" && (type.Name.EndsWith("_rsd") || type.Name.EndsWith("_rsb")) && typeof(HelpPageBase).IsAssignableFrom(type))
                        {
                            string name = type.Name.Substring(0, type.Name.Length - 4);
                            if ((files as ObjectTable).Get(name) == null)
                                (files as ObjectTable).Set(name, cx.MapPath("~/api/" + name + "." + type.Name.Substring(type.Name.Length - 3)));
                        }
                    }
                    //Get List of Files
                    object af = (files as ObjectTable).KeyList();
                    while ((af as ListCursor).HasNext())
                    {
                        string name = (string)(af as ListCursor).Next();
                        DefineAPI(cx, name as string, (string)(files as ObjectTable).Get(name as string));
                    }

                    #endregion End Read File system

                    if (dbh != null)
                        (dbh as BusDbConnector).GetAutoCommit();

                }
                else{


                    try
                    {
                        object reader = (dbh as BusDbConnector)
                            .Query("SELECT name FROM app_scripts");

                        if (reader is DataResult)
                        {

                            int i, col = -1;
                            // Finds the index of the column labelled "name"; the query fails if
                            // that column is absent.
                            for (i = 0; i < (reader as DataResult).GetFieldCount(); ++i)
                            {
                                object name = (reader as DataResult).GetStringValue(i);
                                if (TextCodec.EqualsIgnoreCase(name as string, "name"))
                                {
                                    col = i;
                                    break;
                                }
                            }
                            if( col < 0)
                                throw new RSBException("GetAPI", "Can't find Name column in query result");

                            while ((reader as DataResult).Read())
                            {
                                string name = FileUtils.GetBaseName((reader as DataResult).GetFieldName(col));

                                DefineAPI(cx, name, "database://" + (reader as DataResult).GetFieldName(col));
                            }

                        }


                    }
                    finally
                    {
                        (dbh as BusDbConnector).GetAutoCommit();
                    }

                }//dbh not null


            }
            catch (Exception e)
            {
                throw new RSBException("getAPI", ExceptionMessageReader.GetExceptionMessage<Exception>(e, 806, 885));
            }

        }//Exe


        /// <summary>
        /// Always pushes exactly one item; connection and table default to empty when no info is
        /// returned.
        /// </summary>
        private static void DefineAPI(RSBContext cx, string name, string preposition)
        {
            cx.SetOutput("name", name);
            cx.SetOutput("script", preposition as string);

            cx.SetOutput("connection", "");
            cx.SetOutput("table", "");

            if (!string.IsNullOrEmpty(preposition))
            {
                RSBItem item = cx.CreateItem();
                item.SetAttr("name", preposition as String);
                object info = cx.GetFeed(new MelmeTro.BeldeVio.GetInfo(), item);
                // Only the first info item is read.
                if(info is RSBItem[] && (info as RSBItem[]).Length >= 1)
                {
                    cx.SetOutput("connection", FileUtils.DefaultIfEmpty((info as RSBItem[])[0].GetAttr("info:connection"), ""));
                    cx.SetOutput("table", FileUtils.DefaultIfEmpty((info as RSBItem[])[0].GetAttr("info:title"), ""));
                }
            }

            cx.PushItem();
        }

    }
}
