using System;
using System.Collections;

using EltaFen;

using MelmeTro;
using MelmeTro.BeldeVio;

namespace EltaFen
{
  /*
   * Checks whether the rsb value contained in the attribute 'value' is equal to the 
   * value contained in the attribute 'attr'.
   */
  sealed class EqualsTag : IfKeyWord
  {

    /// <summary>
    /// Reads each binding into the inherited condition fields. Names are matched ignoring case, and
    /// a repeated name overwrites the earlier value. Any other name throws a LocatedRsbException
    /// that points at the element.
    /// </summary>
    public EqualsTag(ConfigNode block)
    {
      this.element = block;
      elseBlock = null;

      // Stays null unless a 'case' attribute is present, and the operator then stays "equals"
      // unless the value matches below.
      object caseSensitive = null;

      ListCursor nodeOfs = (ListCursor)element.bindings.i();
      while (nodeOfs.HasNext())
      {
        Cookie node = (Cookie)nodeOfs.Next();
        object key = node.GetName();
        object val = node.GetValue();

        if (ByteConverter.EqualsIgnoreCase((string)key, "attr"))
          attribute = new Formatter((string)val, element);
        else if (ByteConverter.EqualsIgnoreCase((string)key, "action"))
          action = (string)val;
        else if (ByteConverter.EqualsIgnoreCase((string)key, "item"))
          item = new Formatter((string)val, element);
        else if (ByteConverter.EqualsIgnoreCase((string)key, "value"))
          P = new Formatter((string)val, element);
        else if (ByteConverter.EqualsIgnoreCase((string)key, "case"))
          caseSensitive = (string)val;
        else
          throw new LocatedRsbException("rsb:equals", "Unknown attribute " + key + ".", element);
      }

      operatorName = "equals";
      // The case value is lowercased before the comparison, so case="Ignore" or case="INSENSITIVE"
      // selects "equalsignorecase". Any other value, such as "sensitive", leaves "equals".
      if (caseSensitive is string && (S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>((string)caseSensitive, 618, 599), "ignore", 464, 426) || S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>((string)caseSensitive, 387, 446), "insensitive", 761, 643)))
        operatorName = "equalsignorecase";

      // This runs after the loop, so attribute order does not matter; 'item' and 'action' stay
      // optional.
      if (attribute == null || P == null)
        throw new LocatedRsbException("rsb:equals", "Attribute 'attr' and 'value' must be specified for rsb:equals.", element);
    }

  }

  /*
   * Checks whether the rsb value in the attribute attr is not null or empty.
   */
  sealed class NotNullTag : IfKeyWord
  {

    /// <summary>
    /// Parses the same way as EqualsTag but has no 'value' or 'case', so those names are rejected
    /// as unknown.
    /// </summary>
    public NotNullTag(ConfigNode block)
    {
      this.element = block;
      elseBlock = null;

      ListCursor nodeOfs = (ListCursor)element.bindings.i();
      while (nodeOfs.HasNext())
      {
        Cookie node = (Cookie)nodeOfs.Next();
        object key = node.GetName();
        object val = node.GetValue();

        if (ByteConverter.EqualsIgnoreCase((string)key, "attr"))
          attribute = new Formatter((string)val, element);
        else if (ByteConverter.EqualsIgnoreCase((string)key, "action"))
          action = (string)val;
        else if (ByteConverter.EqualsIgnoreCase((string)key, "item"))
          item = new Formatter((string)val, element);
        else
          throw new LocatedRsbException("rsb:notnull", "Unknown attribute " + key + ".", element);
      }

      this.operatorName = "notnull";
      // Either 'attr' or 'item' is enough, and construction fails only when both are absent.
      if (this.attribute == null && this.item == null)
        throw new LocatedRsbException("rsb:notnull", "Attribute 'attr' must be specified for rsb:notnull.", element);
    }

  }

  /*
   * Checks whether the rsb value contained in the attribute 'value' is not equal to the value contained in the 
   * attribute 'attr'.
   */
  sealed class NotEqualsTag : IfKeyWord
  {

    /// <summary>
    /// Parses like EqualsTag without 'case', so this operator has no case-insensitive form.
    /// </summary>
    public NotEqualsTag(ConfigNode block)
    {
      this.element = block;
      elseBlock = null;

      ListCursor nodeOfs = (ListCursor)element.bindings.i();
      while (nodeOfs.HasNext())
      {
        Cookie node = (Cookie)nodeOfs.Next();
        object key = node.GetName();
        object val = node.GetValue();

        if (ByteConverter.EqualsIgnoreCase((string)key, "attr"))
          attribute = new Formatter((string)val, element);
        else if (ByteConverter.EqualsIgnoreCase((string)key, "value"))
          P = new Formatter((string)val, element);
        else if (ByteConverter.EqualsIgnoreCase((string)key, "item"))
          item = new Formatter((string)val, element);
        else if (ByteConverter.EqualsIgnoreCase((string)key, "action"))
          action = (string)val;
        else
          throw new LocatedRsbException("rsb:notequals", "Unknown attribute " + key + ".", element);
      }

      operatorName = "notequals";
      // Unlike the null checks, both 'attr' and 'value' are required here, and 'item' alone does
      // not satisfy the check.
      if (attribute == null || P == null)
        throw new LocatedRsbException("rsb:notequals", "Attribute 'attr' and 'value' must be specified for rsb:notequal.", element);
    }

  }

  /*
   * Checks whether the rsb value in the attribute attr is null or empty.
   */
  sealed class NullTag : IfKeyWord
  {

    public NullTag(ConfigNode block)
    {
      this.element = block;
      elseBlock = null;

      ListCursor nodeOfs = (ListCursor)element.bindings.i();
      while (nodeOfs.HasNext())
      {
        Cookie node = (Cookie)nodeOfs.Next();
        object key = node.GetName();
        object val = node.GetValue();

        if (ByteConverter.EqualsIgnoreCase((string)key, "attr"))
          attribute = new Formatter((string)val, element);
        else if (ByteConverter.EqualsIgnoreCase((string)key, "action"))
          action = (string)val;
        else if (ByteConverter.EqualsIgnoreCase((string)key, "item"))
          item = new Formatter((string)val, element);
        else
          throw new LocatedRsbException("rsb:notexist", "Unknown attribute " + key + ".", element);
      }

      operatorName = "null";
      // As in NotNullTag, an 'item' attribute given without 'attr' is accepted.
      if (attribute == null && item == null)
        throw new LocatedRsbException("rsb:null", "Attribute 'attr' must be specified for rsb:null.", element);
    }

  }

  /*
   * Copies the contents of the file specified in the attribute 'file' (or 'document') into the current output.
   */
  sealed class IncludeCompiledTag : ExecutableNode
  {

    /// <summary>
    /// A new instance is created in each constructor, so tags never share parsed state.
    /// </summary>
    private CompilerState.IncludeState C;
    public IncludeCompiledTag(ConfigNode block)
    {
      C = new CompilerState.IncludeState();

      C.r = null;

      C.y = block;
      C.r = C.y.source.anb;

      ListCursor cursor = (ListCursor)C.y.bindings.i();

      while (cursor.HasNext())
      {
        Cookie node = (Cookie)cursor.Next();
        string a = node.GetName() as string;
        object val = node.GetValue();

        // Names are lowercased and then prefix-matched, so "File", "filename" or "DocumentPath"
        // all set the file formatter, and any other name throws.
        if (CertificateCodec2.StartsWithText<string, string>(ObjectStack.ToLowerText<string>(a, 865, 860), "file", 840, 838) || CertificateCodec2.StartsWithText<string, string>(ObjectStack.ToLowerText<string>(a, 641, 700), "document", 526, 512))
          C.K = new Formatter((string)val, C.y);

        else
          throw new LocatedRsbException("rsb:includec", "Unknown attribute " + a + ".", C.y);

      }

    }

    public void WriteInclude(BusContext context)
    {
      context.NotifyListener();
      context.SetLevel(C.y.lineNumber);
      IncludeCompiledTag.IncludeFileContent(this, context);
    }

    public static void IncludeFileContent(IncludeCompiledTag tag, BusContext context)
    {
      // Output is written only when the current scope is a StreamAdapter2. For any other scope the
      // tag silently produces nothing.
      object obj = context.GetScope();
      bool test = obj as StreamAdapter2 == null;
      if (test)
        return;
      // The file name is evaluated on each call, so it can depend on runtime values. A null
      // formatter or an empty result skips the copy without error.
      object file = tag.C.K == null ? null : tag.C.K.EvaluateRuntime(context);
      try
      {
        if (file != null && (string)file != "")
        {
          object base2 = tag.C.r;
          // A name containing '~' goes through mB.dV with the context. Otherwise, when a base
          // string is held, mB.W is applied with it. With neither, the name is used as given.
          if (ItemFilter.IndexOfChar<string>((string)file, '~', 81, 91) != -1)
            file = mB.dV(context, (string)file);
          else if (base2 is string)
            file = mB.W(context, (string)base2, (string)file);

          object value = null;
          try
          {
            value = (StreamAdapter2)((RSBFileService)new FileServiceRouter(context)).Open((string)file, "r", false);
            // Copies in 10240-byte chunks, and CopyBytesRange passes on only the num bytes read. A
            // 25000-byte file is therefore written as 10240, 10240 and 4720 bytes.
            byte[] array = new byte[10240];
            int num;
            while ((num = ((StreamAdapter2)value).Read(array, 0, 10240)) > 0)
              ((StreamAdapter2)obj).Write(CertificateCodec.CopyBytesRange(array, 0, num));
          }
          finally
          {
            try
            {
              // value is still null if Open threw. Close failures are swallowed so they cannot
              // replace an exception from the open or the copy.
              if ((StreamAdapter2)value != null)
                ((StreamAdapter2)value).Close();
            }
            catch (System.Exception) { }
          }
        }
      }
      catch (System.Exception ex)
      {
        // Any failure, including one while opening, is rethrown with the file name and the inner
        // message, located at the tag's block.
        throw new LocatedRsbException("rsb:includec", "Could not include file " + file + ". " + ArchiveException.k(ex), tag.C.y);
      }
    }

    /// <summary>
    /// Builds a tag without a config block, so WriteScript writes no location comment. The second
    /// argument is stored in the slot where the block constructor keeps its base.
    /// </summary>
    public IncludeCompiledTag(string file, string encoding)
    {
      C = new CompilerState.IncludeState();

      C.r = null;
      if (file != null)
        C.K = new Formatter(file, (ConfigNode)null);
      C.r = encoding;
    }

    public void WriteScript(CodeWriter sb)
    {
      if (C.y != null)
        sb.WriteLocationComment(C.y).NewLine();

      // Emits one statement that calls RSBIncludecKeyWord.Exec with the file formatter and the
      // literal "getWorkingDirectory()".
      sb.Write("RSBIncludecKeyWord").Write(".Exec(").WriteCall("RSBIncludecKeyWord", new object[]
      {
        C.K,
                "getWorkingDirectory()"
      }).Write(", ").Pop().Write(")")
        .EndStatement();
    }

  }

  /*
   * Includes and runs the script specified in the attribute 'file' (or 'document') in the current location.
   */
  sealed class IncludeTag : ExecutableNode
  {

    /// <summary>
    /// Its runtime value names the script to include; it stays null when no 'file' or 'document'
    /// attribute was given.
    /// </summary>
    private Formatter file;
    /// <summary>
    /// Set only by resolvelocal="true". It makes LoadScript use basePath as the module and triggers
    /// loading at construction.
    /// </summary>
    private bool resolveLocal;
    /// <summary>
    /// A non-null language turns WriteInclude and RunIncludedScript into no-ops.
    /// </summary>
    private string language;
    /// <summary>
    /// Base used to resolve relative paths, taken from the block's source or from the third
    /// constructor argument.
    /// </summary>
    private string basePath;
    /// <summary>
    /// Grouped state read by LoadScript, LoadFileText and WriteScript. Both constructors create its
    /// table before any lookup.
    /// </summary>
    private CookiesProvider.CookieState state;

    public IncludeTag(ConfigNode block)
    {
      state = new CookiesProvider.CookieState();

      resolveLocal = false;
      this.language = null;
      state.P = false;
      this.basePath = null;

      state.o = block;
      this.basePath = state.o.source.anb;

      state.i = new ArgumentTable();

      ListCursor node = (ListCursor)state.o.bindings.i();

      while (node.HasNext())
      {
        Cookie key = (Cookie)node.Next();
        object keystr = key.GetName();
        object objstr = key.GetValue();

        // 'file' and 'document' are lowercased before the prefix match, but 'resolvelocal' and
        // 'language' are matched as written. So "ResolveLocal" is rejected as unknown.
        if (CertificateCodec2.StartsWithText<string, string>(ObjectStack.ToLowerText<string>(keystr as string, 119, 74), "file", 671, 657) || CertificateCodec2.StartsWithText<string, string>(ObjectStack.ToLowerText<string>(keystr as string, 687, 658), "document", 925, 915))
          file = new Formatter((string)objstr, state.o);

        else if (CertificateCodec2.StartsWithText<string, string>((string)keystr, "resolvelocal", 950, 952))
        {
          // Only a value equal to "true", ignoring case, sets the flag; any other value leaves it
          // false.
          if (S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>((string)objstr, 284, 289), "true", 981, 943))
            resolveLocal = true;
        }

        else if (CertificateCodec2.StartsWithText<string, string>(keystr as string, "language", 587, 581))
          language = (string)objstr;

        else
          throw new LocatedRsbException("rsb:include", "Unknown attribute " + keystr + ".", state.o);
      }

      // When a language is given, a missing or empty file is an error at construction time.
      if (this.language != null && (file == null || S3FileService.S3Location.StringEquals<string, string>(AesCounter.FormatValue<object>(file, 875, 814), "", 132, 254)))
        throw new LocatedRsbException("rsb:include", "The file to be included must be specified when language is set.", state.o);
      // With resolvelocal="true" and no language, the script is loaded now with no context, and
      // its root node is stored on the parent block's tag.
      if (resolveLocal && this.language == null && file != null)
      {
        ExecutableNode root = LoadScript(null, file.ToString()).GetRootNode();
        state.o.GetParent().tag = (TemplateResult)(object)root;
      }

    }

    public void WriteInclude(BusContext context)
    {
      if (this.language != null)
        return;

      context.NotifyListener();
      context.SetLevel(state.o.lineNumber);
      RunIncludedScript(this, context);
    }

    public static void RunIncludedScript(IncludeTag tag, BusContext context)
    {
      if (tag.language != null)
        return;
      // Evaluated on each run, so separate runs may include different scripts. A null formatter or
      // an empty path yields no script, and nothing is rendered.
      CompiledScript script = tag.file == null ? null : tag.LoadScript(context, tag.file.EvaluateRuntime(context));
      if (script != null)
      {
        // When the check on context.Options.I returns more than 200, the include is refused with a
        // circular reference error before anything renders.
        if (context.Options.I.Q() > 200)
          throw new LocatedRsbException("rsb:include", "Unable to include file because scripts circular references.", tag.state.o);
        context.Options.I.W(script);
        try
        {
          script.Render(context);
        }
        finally
        {
          // Runs even when Render throws, which pairs it with the W call made before rendering.
          context.Options.I.t();
        }
      }
    }

    public string GetLanguage()
    {
      return (string)this.language;
    }

    public string LoadFileText()
    {
      // Resolves through mB.W against basePath, and that result is the key for the stored text, so
      // each path is read only once per tag.
      string path = mB.W(null, this.basePath, AesCounter.FormatValue<object>(file, 686, 747));
      string text;
      if (AesDecryptStream.TableHasKey<object, System.Collections.Hashtable>(state.i, path, '\u010D', 294))
        text = (string)state.i.X(path);
      else
      {
        object content = null;
        try
        {
          content = mB.dd(null, path);
        }
        catch (RSBException ex)
        {
          // Only RSBException is wrapped here; other exceptions from mB.dd propagate unchanged.
          throw new LocatedRsbException("rsb:include", EventDispatcher.JoinPair<string, string>("Unable to read the file specified in include.", ArchiveException.k(ex), 539, 607), state.o);
        }
        state.i.p(path, (string)content);
        text = (content as string);
      }
      return text;
    }

    private CompiledScript LoadScript(BusContext context, string path)
    {
      try
      {
        // key keeps the unresolved path, so the cache lookup happens before any '~' or base
        // resolution.
        string sourcePath = path;
        string key = path;
        if (AesDecryptStream.TableHasKey<object, System.Collections.Hashtable>(state.i, key, '\u00AE', 133))
          return (CompiledScript)state.i.X(key);

        // A null or empty path falls through to the final return null.
        if (path != null && !S3FileService.S3Location.StringEquals<string, string>(path, "", 896, 1018))
        {
          object base2 = basePath;
          if (ItemFilter.IndexOfChar<string>(path, '~', 72, 66) != -1)
            path = sourcePath = mB.dV(context, path);
          else if (base2 is string)
            path = mB.W(context, (string)base2, path);

          string fullpath = path;
          // The module comes from mB.bD on the resolved path, and basePath replaces it when
          // resolveLocal is set.
          string module = mB.bD(path);
          if (resolveLocal)
            module = (string)base2;

          object obj = null;
          // Only the string constructor sets this flag. When it is set, a renderer is looked up by
          // a class path and class name built from the path. Any RSBException leaves obj null, so
          // the file is parsed instead.
          if (state.P)
          {
            try
            {
              string value = mB.bY(path);
              if (mB.b(value))
                value = path;

              string cs2 = CodeWriter.ToClassPath(value as string)+"."+CodeWriter.GetClassName(value as string);
              obj = context.GetRenderer(cs2);
              FileExecutor.InitializeFile(context, (CompiledScript)obj, basePath, sourcePath);
            }
            catch (RSBException) { }
          }
          if (obj == null || obj is CompiledScript == false)
          {
            // Fallback parse. When a block exists, the parsed root is appended under it and its
            // parent is set, so the included tree hangs off this tag.
            ScriptXmlHandler fr = new ScriptXmlHandler((string)fullpath, (string)module);
            fr.ParseScriptFile();
            obj = fr;

            if (state.o != null)
            {
              state.o.AppendChild(fr.RootElement);
              fr.RootElement.SetParent(state.o);
            }
          }

          // Only CompiledScript results are cached under the unresolved key and returned; anything
          // else falls through to null.
          if (obj is CompiledScript)
          {
            state.i.p(key, (CompiledScript)obj);
            return (CompiledScript)obj;
          }
        }

      }
      catch (System.Exception ex)
      {
        // path may already be resolved at this point, so the message can show the resolved path
        // rather than the one given.
        throw new LocatedRsbException("rsb:include", "Could not include file " + path + ". " + ArchiveException.k(ex), state.o);
      }
      return null;
    }

    /// <summary>
    /// Has no config block, so nothing is attached to a tree and no location comment is written.
    /// basePath takes the third argument.
    /// </summary>
    public IncludeTag(string file, string lang, string enc)
    {
      state = new CookiesProvider.CookieState();

      state.i = new ArgumentTable();
      resolveLocal = false;
      this.language = null;

      state.P = false;
      this.basePath = null;
      // Overrides the false set just above, which turns on the precompiled renderer lookup in
      // LoadScript.
      state.P = true;

      resolveLocal = false;
      if (file != null)
        this.file = new Formatter(file, (ConfigNode)null);
      this.language = lang;
      this.basePath = enc;
    }

    public void WriteScript(CodeWriter sb)
    {
      if (state.o != null)
        sb.WriteLocationComment(state.o).NewLine();

      // Emits a call that passes the file formatter, the language and the literal
      // "getWorkingDirectory()". Unlike WriteInclude, it does not skip when a language is set.
      sb.Write("RSBIncludeKeyWord").Write(".Exec(").WriteCall("RSBIncludeKeyWord", new object[]
{
                file,
                this.language,
                "getWorkingDirectory()"
      }).Write(", ").Pop().Write(")")
        .EndStatement();
    }

  }

}
