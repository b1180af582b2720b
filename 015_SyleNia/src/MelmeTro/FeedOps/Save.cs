/*
 * Streams a feed into a file and reports the file name, the item count and the file size. Exec
 * opens the file through the context's file.service, starts a FeedFileWriter on it, and calls the
 * feed with this object as callback. FireItem writes each delivered item until the maxitems limit
 * is passed. After the call the writer is ended and the file is closed, then the outputs are set
 * and one summary item is pushed. IO and RSB errors are rethrown as RSBException under the
 * rsb:savefeed code. When the normal path did not get that far, the finally block ends the writer,
 * closes the file and restores proxy settings.
 */
using System;
using System.IO;

namespace MelmeTro.FeedOps
{
  /// <summary>
  /// Summary description for Save.
  /// </summary>
  public class Save : RSBOperation, RSBCallback
  {
    public string Info()
    {
      return "<rsb:info desc='Saves a feed to a file.'>" + 
        "<ns prefix='feed' name='http://www.melmetro.com/ns?BeldeVio/v2/'/>" + 
        "<input name=user desc='The user requesting authentication.'/>" +
        "<input name=password desc='The password to use for authentication.'/>" +
        "<input name=auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/>" +
        "<input name=authtoken desc='The authentication token to use for authentication.'/>" +
        "<input name=http_headers desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>" +
        "<input name=proxy_user desc='The proxy user requesting authentication.'/>" +
        "<input name=proxy_password desc='The proxy password to use for authentication.'/>" +
        "<input name=proxy_server desc='The proxy server to use.'/>" +
        "<input name=proxy_port desc='The proxy port to use.'/>" +
        "<input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/>" +
        "<input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/>" +
        "<input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/>" +
        "<input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/>" +
        "<input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/>" +
        "<input name=feed desc='The url of the feed to save.' required=true/>" +
        "<input name=file desc='The file that the feed will be saved to.' required='true'/>" +
        "<input name=maxitems desc='Maximum number of items to save to the file.' default='-1'/>" +
        "<output name=file desc='The name of the file that the feed was saved to.'/>" +
        "<output name=items desc='The number of items saved in the file.'/>" +
        "<output name=size desc='The size of the file.'/>" +
        "</rsb:info>";
    }

    // the number of items we saved to the file
    private int itemsSavedToFile;

    /// <summary>
    /// A value of -1 means no limit; any other value caps how many items FireItem writes.
    /// </summary>
    private long maxItems = -1;
    private RSBContext ctx;
    private FeedFileWriter writer;

    public void Exec(RSBContext ctx)
    {
      // The operation is refused outright when RSBContext.InGoogleAppEngine is set, before any
      // input is read.
      if(RSBContext.InGoogleAppEngine)
        throw new RSBException("", "Oops! This operation doesn't work in GAE platform.");

      string filename = ctx.GetInput("file");
      HttpProxySettings oldSettings = null;
      OutputFile fileObj = null;

      this.maxItems = -1;

      // The writer and the file service work with this clone, while inputs, the feed call and
      // outputs go through the caller's ctx.
      this.ctx = (RSBContext)ctx.Clone();

      try
      {
        string[] uri = { ctx.GetInput("feed") };
        if("true".Equals(ctx.GetInput("nolocal")))
          FeedOp.CheckLocalAccess(uri);

        // A missing or non-numeric maxitems falls back to -1, so the whole feed is saved.
        try { this.maxItems = Convert.ToInt64(ctx.GetInput("maxitems")); }
        catch (Exception) { this.maxItems = -1; }

        // open the file for writing
        RSBFileService fileService = (RSBFileService)this.ctx.GetService("file.service");
        fileObj = (OutputFile)fileService.OpenWrite(filename, "wf", true);

        FeedOp.ProcessFeedAuthParamInput(ctx);

        oldSettings = FeedOp.ProcessProxyParamInput(ctx);

        this.writer = new FeedFileWriter();
        this.writer.Output = fileObj;
        this.writer.Begin(this.ctx);

        // do save
        ctx.Call(ctx.GetInput("feed"), ctx.CreateItem(), this);
        // Attributes under the rsb prefix are cleared from the output item before the summary
        // outputs are set.
        ctx.GetOutputItem().ClearAttrs("rsb");
        this.writer.End(this.ctx);
        // Setting writer and fileObj to null after End and Close keeps the finally block from
        // ending or closing them a second time.
        this.writer = null;
        fileObj.Close();
        fileObj = null;
        // The size is read from the file on disk after the file has been closed.
        FileInfo fi = new FileInfo(filename);

        ctx.SetOutput("file", filename);
        // FireItem counts every delivered item, so the count is capped here: with maxitems 5 and a
        // feed of 8 items, itemsSavedToFile is 8 and items reports 5.
        ctx.SetOutput("items",
          ""
          + ((this.maxItems != -1 && itemsSavedToFile > this.maxItems) ? this.maxItems : itemsSavedToFile)
          );
        ctx.SetOutput("size", "" + fi.Length);

        ctx.PushItem("Feed " + ctx.GetInput("feed") + " saved to file " + filename, null);
      }
      catch (IOException e)
      {
        throw new RSBException("rsb:savefeed", "Could not save the feed to the file '"
          + filename + "' because of the following error." + ExceptionUtil.GetMessage(e));
      }
      catch (RSBException e)
      {
        // The message of an RSBException is kept, but the exception is rethrown under the
        // rsb:savefeed code.
        throw new RSBException("rsb:savefeed", ExceptionUtil.GetMessage(e));
      }
      finally
      {
        // writer is still set here only when an exception interrupted the normal path.
        if (this.writer != null) this.writer.End(this.ctx);
        
        if (fileObj != null)
          try { fileObj.Close(); }
          catch (IOException e)
          {
            throw new RSBException("rsb:savefeed", "Could not save the feed to the file '"
              + filename + "' because of the following error." + ExceptionUtil.GetMessage(e));
          }

        // Uses the caller's ctx, the same context the proxy inputs were applied to.
        FeedOp.RestoreProxySettings(ctx, oldSettings);
      }
    }

    public void FireItem(RSBItem item)
    {
      itemsSavedToFile++;

      // An item is written while the running count is at most maxItems: with maxItems 5 the sixth
      // item gives 5 < 6 and is dropped, and a maxItems of 0 writes nothing.
      if (!(this.maxItems != -1 && this.maxItems < itemsSavedToFile))
        this.writer.WriteItem(this.ctx, ((RSBItemImpl)item).GetData());
    }
  }
}
