/*
 * Lists the tables in one spreadsheet file. Exec checks that the excelfile input names an existing
 * file and calls the excelListSheets operation with that path and includecustomnames set to true.
 * FireItem collects each result that operation sends back, and Exec then pushes one output row per
 * result, using "sheet" as the table name or "customname" when "sheet" is empty. dataItems and ctx
 * are shared between Exec and FireItem.
 */
using FormulaEngine;
using MelmeTro;
using System;

namespace MelmeTro.ExceladoOps {
    /// <summary>
    /// <p><code>excelado:ListTables</code> retrieves a list of Excel 
    /// tables for ADO.NET.</p>
    /// </summary>
    
    public class ListTables : RSBOperation, RSBCallback
    {

        /// <summary>
        /// Holds the file item first, then is cleared and refilled by FireItem during each
        /// excelListSheets call, and is cleared again at the end.
        /// </summary>
        private ListWrapper<RSBItem> dataItems = new ListWrapper<RSBItem>();
        private RSBContext ctx = null;

        public void Exec(RSBContext ctx)
        {

            this.ctx = ctx;

            dataItems.Clear();

            RSBItem ri = ctx.CreateItem();

            string xlsFile = ctx.GetInput("excelfile");

            // A null or empty input throws before the file is checked.
            if (xlsFile == null || xlsFile.Equals(""))
            {
                throw new RSBException("file:name", "An excel file must be specified.");

            }

            FileEntry2 fobj = new FileEntry2(xlsFile);

            if (!fobj.ExistsOnDisk() || !fobj.IsFile())
            {
                throw new RSBException("file:name", "The excel file does not exist.");
            }

            ri = ctx.CreateItem();
            ri.SetAttr("file:fullname", xlsFile);
            string xlsName = ListTables.GetFileName(xlsFile);
            ri.SetAttr("file:name", xlsName);
            dataItems.Add(ri);

            // Files are copied out because dataItems is cleared inside the loop below.
            ListWrapper<RSBItem> fileItems = new ListWrapper<RSBItem>();
            for (int i = 0; i < dataItems.GetCount(); i++)
            {

                fileItems.Add(dataItems.ElementAt(i));
            }

            using (ListWrapperEnumerator<RSBItem> files = fileItems.CreateEnumerator())
            {
                while (files.MoveNext())
                {
                    RSBItem dri = files.Current;

                    dataItems.Clear();
                    string afile = dri.GetAttr("file:name");
                    try
                    {
                        afile = GeneralHelper.GetFileNameWithoutExtension(ctx, afile);
                    }
                    catch (System.IO.IOException)
                    {
                    }

                    ri = ctx.CreateItem();
                    ri.SetAttr("file", dri.GetAttr("file:fullname"));
                    ri.SetAttr("includecustomnames", "true");
                    // Passes this as the callback, so results arrive through FireItem into
                    // dataItems, which is enumerated next.
                    ctx.Call("excelListSheets", ri, this);
                    using (ListWrapperEnumerator<RSBItem> results = dataItems.CreateEnumerator())
                    {
                        while (results.MoveNext())
                        {
                            RSBItem resItem = results.Current;

                            String tname = resItem.GetAttr("sheet");
                            if (GeneralHelper.IsNullOrEmpty(tname))
                            {
                                tname = resItem.GetAttr("customname");
                            }
                            // Each result becomes one pushed row carrying tablename.
                            ctx.SetOutput("tablename", tname);
                            ctx.PushItem();
                        }
                    }
                }
            }

            dataItems.Clear();

        }

        /// <summary>
        /// Repeatedly cuts the text after the last backslash, then after the last slash:
        /// "C:\data\book.xlsx" gives "book.xlsx". A separator at index 0 is not cut, so
        /// "/book.xlsx" is returned unchanged.
        /// </summary>
        public static string GetFileName(string excelfile)
        {
            string fileName = excelfile;
            bool keepGoing = true;
            while (keepGoing)
            {
                keepGoing = false;
                int slashIdx = fileName.LastIndexOf("\\");
                if (slashIdx > 0)
                {
                    fileName = TextHelper.Slice(fileName, slashIdx + 1, fileName.Length);
                    keepGoing = true;
                    continue;
                }

                slashIdx = fileName.LastIndexOf("/");
                if (slashIdx > 0)
                {
                    fileName = TextHelper.Slice(fileName, slashIdx + 1, fileName.Length);
                    keepGoing = true;
                    continue;
                }

            }

            return fileName;
        }

        /// <summary>
        /// Describes the excelado namespace, the required excelfile input and the tablename output.
        /// </summary>
        public string Info()
        {
             string info = "<rsb:info                     desc='Returns a list of Excel tables for ADO.NET.'>" 
                       + "<ns prefix='excelado'         name='http://www.opsns.example/ns?ExceladoOps/v2/' />" 
                       + "<input name='excelfile'       desc='The location of the excel file.' required='true' />\r\n"
                       + "<output name='tablename'      desc='The name of the table as it will appear ADO.NET.' />" + "</rsb:info>";
            return info;
        }

        /// <summary>
        /// Copies the attributes into a new item from ctx, so stored items are separate from the
        /// ones passed in.
        /// </summary>
        public void FireItem(RSBItem item)
        {

            RSBItem outRi = ctx.CreateItem();
            GeneralHelper.CopyAttributes(item, outRi, false);
            dataItems.Add(outRi);

        }

    }
}
