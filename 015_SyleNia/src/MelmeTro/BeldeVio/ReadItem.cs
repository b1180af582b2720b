/*
 * Reads an item from a file on disk: Info returns the operation's description markup, and Exec
 * validates the file input, gets a format object for the context and passes it a reader over the
 * file. The file check runs before the format is chosen, so an unfindable file is reported even
 * when the format is unsupported. Any failure while opening or reading becomes one error, and
 * cleanup of the reader and stream runs afterwards.
 */
using System;
using System.IO;

using MelmeTro;

namespace MelmeTro.BeldeVio
{
  public class ReadItem : RSBOperation
  {
    public string Info()
    {
      // The markup declares file as required; Exec reads file directly, and GetFormat reads
      // format.
      return (string)(object)shared30f.mz.m<string, string, string>("<rsb:info desc='Reads an rsb item from a file.'>", shared30f.BB.c,
        "<input name=file desc='The path of the file from which to read the item.' required='true'/>" +
        "<input name=format desc='The format of the file.' values='XML,JSON,RSS,ATOM,VCARD' def='XML'/>" +
        "<input name=cardpropertyonly desc='Indicates whether to output vCard pre-defined properties only.' def='false'/>" +
        "<input name=params:* desc='Specifies parameters for a vCard properties. For example, params:tel@type=WORK.' />" +
        "<output name=* desc='The output varies depends on the file.'/>" +
        "</rsb:info>", 1006, 924);
    }

    public void Exec(RSBContext ctx)
    {
      object sLocation = ctx.GetInput("file");

      string fileName = (string)sLocation;

      // A null name is rejected here, so the file check below never receives null.
      if (fileName == null || shared30f.vm.I<string, string>(fileName, "", 15, 102))
        throw new RSBException("rsb:read", "The file name cannot be null.");
      // Making sure the file exists
      shared30f.GC _fileObject = new shared30f.GC(fileName);
      if (!(_fileObject).q())
        throw new RSBException("rsb:read", "Unable to find the file specified.");
      
      shared30f.ItemFormat drSave = shared30f.ItemFormat.GetFormat(ctx);

      shared30f.nI strm = null;
      StreamReader tr = null;
      try
      {
        strm = new shared30f.WH(fileName);
        tr = new StreamReader(strm, shared30f.Ps.m('ˬ', '˗'));
        (drSave).Read(tr);
      }
      catch (Exception e)
      {
        // Exceptions from opening the stream and from the format's Read both end up here, so a
        // malformed file is reported the same way as one that cannot be opened.
        throw new RSBException("rsb:read", "Unable to open the file.");
      }
      finally
      {
        // The reader is handled before the stream it wraps, and any exception from this cleanup is
        // discarded so it cannot replace the error thrown in the catch.
        try
        {
          if (tr != null)
            shared30f.Xe.A<TextReader>(tr, 251, 213);

          if (strm != null)
            ((shared30f.WH)strm).D();
        }
        catch (Exception e)
        { }
      }
    }
  }
}
