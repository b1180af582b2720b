/*
 * Implements a file write: Info returns an XML descriptor of the inputs and outputs, and Exec
 * reads those inputs from the context, resolves the path, encodes the data text to bytes and
 * writes them through a stream the file service opens. Path and file-name failures are rethrown as
 * RSBException tagged file:write, and on success the path and a timestamp are set as outputs.
 */
using System;
using System.Collections;
using System.IO;

namespace MelmeTro.FileOps
{
   public class Write : RSBOperation
   {
      public string Info()
      {
         return @"<rsb:info desc='Write encoded data to a file.'><ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/><input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/><input name=file desc='The name of the file.' required=true/><input name=data desc='The data to be written to the file.' required=true/><input name=mode desc='The mode of writing.' values='truncate,append' default='truncate'/><input name=encoding desc='The encoding of the file. If none is specified the default encoding of the platform is used.' def='UTF-8'/><output name=file desc='The full path of the file written to.'/><output name=cdate desc='The modified date of the file.'/></rsb:info>";
      }

      public void Exec(RSBContext ctx)
      {
         RSBFileService fileServ = (RSBFileService)ctx.GetService("file.service");
         object file;
         try
         {
            // The mapped path is standardized and then reused as the open target, the exception
            // text and the file output.
            file = RSBUtility.StandardizePath(ctx.MapPath(ctx.GetInput("file")), "utf-8");
         }
         catch (Exception e)
         {
            throw new RSBException("file:write", RSBUtility.ToXMLString(e));
         }

         string fname;
         try
         {
            fname = fileServ.GetFileName(file as string);
         }
         catch (IOException e)
         {
            throw new RSBException("file:write", RSBUtility.ToXMLString(e));
         }
         object sMode = ctx.GetInput("mode");
         // A missing mode becomes an empty string, so neither trunc nor append is set and the open
         // gets mode "w" with trunc false.
         if (sMode == null)
         {
            sMode = "";
         }

         bool trunc = false;
         if (((string)sMode).Equals("truncate"))
         {
            trunc = true;
         }

         bool append = (((string)sMode).Equals("append")) ? true : false;

         // create a parent folder
         bool force = RSBUtility.NBool(ctx.GetInput("force"));

         IComparable value = ctx.GetInput("data");
         IEnumerable enc = RSBUtility.NString(ctx.GetInput("encoding"));

         // Flags append as "+" and force as "f"; for example, mode "append" with force true gives
         // "w+f" and trunc false.
         object mode = "w";
         if (append)
         {
            mode = (string)mode + "+";
         }

         if (force)
         {
            mode = (string)mode + "f";
         }

         // The name is validated only after every input is read, so a bad name still fails before
         // anything is opened.
         if (fname == null || fname.Equals("") || fname.Equals("."))
         {
            RSBUtility.Throw("The file name specified \"" + fname + "\" is not a valid file name.");
         }

         object data;

         try
         {
            // The bytes and stream are cast from object variables, so a non-string data or
            // encoding input fails at these casts.
            data = RSBUtility.ToBytes(RSBUtility.Str2Enc4((string)enc), (string)value);
            object w = fileServ.OpenWrite((string)file, (string)mode, trunc);
            ((Stream)w).Write((byte[])data, 0, ((byte[])data).Length);
            ((Stream)w).Close();
         }
         catch (IOException e)
         {
            RSBUtility.Throw(e, "Unable to write data to \"" + file + "\". Error: " + RSBUtility.ToXMLString(e) + ".");
         }

         ctx.SetOutput("file", file as string);
         ctx.SetOutput("cdate", RSBUtility.Now());
         ctx.PushItem("File write.", "File \"" + (string)file + "\" was created on " + RSBUtility.Now() + ".");
      }
   }
}
