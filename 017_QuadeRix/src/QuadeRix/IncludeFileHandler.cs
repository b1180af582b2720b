/*
 * Copies a file's raw bytes into the script output where an include element stands. The file or
 * document attribute is parsed once. At run time its value is evaluated and resolved, either as a
 * '~' full path or against the working directory. The file is then opened through
 * RoutingFileService and streamed out in fixed-size chunks. The second constructor builds a
 * handler without a node, and Compile emits an RSBIncludecKeyWord.Exec call with the file
 * expression and a working-directory call.
 */
namespace QuadeRix 
{
  internal sealed class IncludeFileHandler : ISyntaxVisitor 
  {
    private FormatParser fileExpr;
    private string workingDirectory = null;
    private RsaTokenKeyReader.RsaTokenState state = new RsaTokenKeyReader.RsaTokenState();

    public IncludeFileHandler(XPathNode node) 
    {
      state.Reader = node;
      // The scope's jjp value becomes the base for relative file names.
      workingDirectory = state.Reader.scope.jjp;
      ListCursor cursor = (ListCursor)state.Reader.Namespaces.GetIterator();
      while (cursor.HasNext()) 
      {
        ServerEntry attribute = (ServerEntry)cursor.Next();
        string name = attribute.GetKey();
        string value = attribute.GetExtra();
        bool isFile = TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(name, 'ɇ', 604), "file", 985, 993) || TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(name, 'Ś', 321), "document", 352, 344);
        if (isFile) 
        {
          fileExpr = new FormatParser(value, state.Reader);
        }
        else 
        {
          throw new RsbScriptException("rsb:includec", TransferPump.ReplaceText<string, string, string>("Unknown attribute ", name, ".", 'Ϙ', 'ϓ'), state.Reader);
        }
      }
    }

    public void WriteTo(ScriptContext context) 
    {
      context.Finish();
      context.SetLevel(state.Reader.Position);
      CopyFileContents(this, context);
    }

    public static void CopyFileContents(IncludeFileHandler handler, ScriptContext context) 
    {
      // With no output source, the file expression is not evaluated and nothing is written.
      InputStream output = (InputStream)context.GetConfigSource();
      if (output != null) 
      {
        string file = handler.fileExpr == null ? null : handler.fileExpr.EvaluateRequired(context);
        try 
        {
          // A null or empty file name writes nothing and raises no error.
          if (file != null && !TextHelper2.Matches<string, string>(file, "", 628, 579)) 
          {
            string directory = handler.workingDirectory;
            // A name containing '~' is resolved as a full path and ignores the working directory.
            // Otherwise it is resolved against the working directory when one is set.
            if (SocketSupport.IndexOfChar<string>(file, '~', 688, 758) != -1) 
            {
              file = RsbUtilities.ResolveFullPath(context, file);
            }
            else if (directory != null) 
            {
              file = RsbUtilities.ResolvePath(context, directory, file);
            }
            TextHelper2 info = RsbUtilities.ResolveLocalItem(context, file) as TextHelper2;
            file = info.PrimaryText;
            InputStream input = null;
            try 
            {
              RoutingFileService service = new RoutingFileService(context);
              input = (InputStream)((MelmeTro.RSBFileService)service).Open(file, "r", false);
              byte[] buffer = new byte[10240];
              int count;
              while ((count = input.ReadInto(buffer, 0, 10240)) > 0) 
              {
                // Only the bytes actually read are written: a final read of 3000 bytes sends 3000
                // bytes, not the whole 10240-byte buffer.
                output.uOW(DataCodec.SliceBytes(buffer, 0, count));
              }
            }
            finally 
            {
              // Close failures are swallowed so they cannot replace the copy's own outcome.
              try 
              {
                if (input != null) 
                {
                  input.CloseStream();
                }
              }
              catch (System.Exception) 
              {
              }
            }
          }
        }
        catch (System.Exception ex) 
        {
          // Any failure during resolution, opening or copying is rethrown with the file name in
          // the message.
          throw new RsbScriptException("rsb:includec", MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("Could not include file ", file, ". ", ProtocolException.GetMessage(ex), 'ŭ', 329), handler.state.Reader);
        }
      }
    }

    public IncludeFileHandler(string file, string directory) 
    {
      if (file != null) 
      {
        fileExpr = new FormatParser(file, (XPathNode)null);
      }
      workingDirectory = directory;
    }

    public void Compile(CodeWriter writer) 
    {
      // Handlers built without a node have no field reference to write.
      if (state.Reader != null) 
      {
        writer.WriteFieldReference(state.Reader).NewLine();
      }
      CodeWriter call = writer.Write("RSBIncludecKeyWord").Write(".Exec(");
      string keyword = "RSBIncludecKeyWord";
      object[] arguments = new object[2];
      arguments[0] = fileExpr;
      arguments[1] = "getWorkingDirectory()";
      call.q(keyword, arguments).Write(", ").S().Write(")").EndStatement();
    }
  }
}
