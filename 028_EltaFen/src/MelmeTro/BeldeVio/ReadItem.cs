/*
 * Provides an operation that reads one item from a file. Info returns markup describing its inputs
 * (file, format, cardpropertyonly, params:*) and its outputs. Exec checks the path, opens the file
 * and passes a text reader to the object ContentWriter.b builds from the context.
 */
using System;
using MelmeTro;
using System.IO;
using QuadeRix;

namespace MelmeTro.BeldeVio
{
    /// <summary>
    /// Operation that reads an item from a file.
    /// </summary>
    public class ReadItem : RSBOperation
    {
        public string Info()
        {
            string info = string.Concat("<rsb:info desc='Reads an rsb item from a file.'>", ProfileHelper.RsbNamespaceDecl, "<input name=file desc='The path of the file from which to read the item.' required='true'/><input name=format desc='The format of the file.' values='XML,JSON,RSS,ATOM,VCARD' def='XML'/><input name=cardpropertyonly desc='Indicates whether to output vCard pre-defined properties only.' def='false'/><input name=params:* desc='Specifies parameters for a vCard properties. For example, params:tel@type=WORK.' /><output name=* desc='The output varies depends on the file.'/></rsb:info>");
            return info;
        }

        /// <summary>
        /// Reads an item from a file in the requested format.
        /// </summary>
        public void Exec(RSBContext ctx)
        {
            string filepath = ctx.GetInput("file");
            // A null or empty path is rejected before the file system is touched.
            if (filepath == null || filepath == "")
            {
                throw new RSBException("rsb:read", "The file name cannot be null.");
            }

            FileInfoWrapper file = new FileInfoWrapper(filepath);
            if (!file.Exists())
            {
                throw new RSBException("rsb:read", "Unable to find the file specified.");
            }

            // Built before the file is opened, so a failure here is not reported as "Unable to
            // open the file".
            ContentWriter reader = ContentWriter.b(ctx);
            FileReadStream fs = null;
            StreamReader rd = null;
            try
            {
                fs = new FileReadStream(filepath);
                rd = new StreamReader((Stream)fs, RsaKeyBase2.GetEncoding(12, '~'));
                reader.ReadCard(rd);
            }
            catch (Exception)
            {
                throw new RSBException("rsb:read", "Unable to open the file.");
            }
            finally
            {
                // Closes the reader before the stream. Close errors are swallowed so they cannot
                // replace the result or exception of the try block.
                try
                {
                    if (rd != null)
                    {
                        rd.Close();
                    }
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
