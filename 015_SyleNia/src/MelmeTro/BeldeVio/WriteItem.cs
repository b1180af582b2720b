/*
 * Writes the current item to a file. Exec reads the file and overwrite inputs and rejects an empty
 * path, or an existing file when overwrite is false. It then takes an RSBItemSorter from the
 * context and lets that sorter write through a UTF-8 StreamWriter. Info returns the XML
 * description of these inputs and the output.
 */
using System;
using System.Text;
using MelmeTro.FeedOps;
using System.IO;
namespace MelmeTro.BeldeVio
{
    /// <summary>
    /// This operation writes a RSB item to a file.
    /// </summary>
    public class WriteItem : RSBOperation
    {
        public string Info()
        {
            return "<rsb:info desc='Reads an rsb item from a file.'>" +
                Constants.COMMONINPUTS+
                "<input name=file desc='The path of the file to write the item to.' required='true'/>" +
                "<input name=overwrite desc='Determines whether to overwrite the file if exists.' def='true' />" +
                "<input name=format desc='The format of the file to output.' values='XML,JSON,RSS,ATOM,VCARD' def='XML'/>" +
                "<input name=prefix desc='The prefix used to filter the attributes.' def='*'/>" +
                "<input name=cardpropertyonly desc='Indicates whether to output vCard pre-defined properties only.' def='false'/>" +
                "<output name=file desc='The path of the file.'/>" +
                "</rsb:info>";
        }
        public void Exec(RSBContext ctx)
        {
            String file = ctx.GetInput("file");
            if (String.IsNullOrEmpty(file))
                throw new RSBException("rsb:read", "The file name cannot be null.");
            // Convert.ToBoolean yields false for a null input and throws on text other than true
            // or false.
            bool overwrite = Convert.ToBoolean(ctx.GetInput("overwrite"));
            FileInfo fi = new FileInfo(file);
            if (fi.Exists && !overwrite)
                throw new RSBException("rsb:write", "File exists and overwrite is set to false.");
            //create the output formatter
            RSBItemSorter op = RSBItemSorter.GetSorter(ctx);
            //write the output
            FileStream fs = null;
            StreamWriter sr = null;
            try
            {
                // FileMode.Create creates the file or truncates an existing one.
                fs = new FileStream(file as String, FileMode.Create);
                sr = new StreamWriter(fs, Encoding.UTF8);
                op.Sort(sr);
                sr.Flush();
            }catch(Exception ex)
            {
                // Any failure while opening or writing, including one raised inside Sort, is
                // replaced by this RSBException.
                throw new RSBException("rsb:read", "Unable to open the file.");
            }
            finally
            {
                // Errors while closing are swallowed, so they cannot replace an exception that is
                // already propagating.
                try
                {
                    if (sr != null)
                        sr.Close();
                    if (fs != null)
                        fs.Close();
                }catch(Exception exe){}
            }
        }
    }
}
