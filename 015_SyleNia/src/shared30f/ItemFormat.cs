/*
 * Defines the shared shape of the item formats and chooses one from an operation's format input.
 * GetFormat checks the input against XML, JSON, RSS, ATOM and VCARD, builds a new instance for the
 * match, calls Prepare and only then attaches the context, so Prepare cannot rely on GetContext.
 * Any other input raises a format error. Subclasses implement Read, Write and Prepare and share
 * the Error, Items, Columns, Parameters and Text fields.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using MelmeTro;

namespace shared30f
{
  // This class models the generic format object
  internal abstract class ItemFormat
  {
    /// <summary>
    /// GetFormat does not return these shared instances; it builds a fresh object on each call, so
    /// a context attached to one result never reaches another.
    /// </summary>
    public static ItemFormat Xml = new IlK();
    public static ItemFormat Json = new IlB();
    public static ItemFormat Atom = new IIl();
    public static ItemFormat Rss = new Ilz();
    public static ItemFormat VCard = new IIQ();

    internal RSBContext GetContext()
    {
      RSBContext ctx = _ctx;
      return ctx;
    }
    private RSBContext _ctx = null;

    /// <summary>
    /// Fails when SetContext has not run; a format returned by GetFormat always has a context,
    /// because GetFormat rejects a null one.
    /// </summary>
    protected internal void CheckContext()
    {
      RSBContext ctx = GetContext();
      if (ctx == null)
        throw new RSBException("rsb:context", "Cannot retrieve the execution context.");
    }

    internal void SetContext(RSBContext ctx)
    {
      _ctx = ctx;
    }

    internal System.Exception Error;
    internal WQ Items;
    internal WQ Columns;
    internal Gv Parameters;
    internal string Text;

    public abstract void Read(StreamReader tr);
    public abstract void Write(StreamWriter sr);
    public abstract void Prepare();

    // Get the corrsponding format object
    public static ItemFormat GetFormat(RSBContext ctx)
    {
      if (ctx == null)
        throw new RSBException("rsb:context", "The context cannot be null.");

      object format = ctx.GetInput("format");
      object SR = null;

      format = ov.K<string>(format as string, 601, 537);

      if (vm.I<string, string>(format as string, "XML", 205, 164))
        SR = new IlK();
      else if (vm.I<string, string>(format as string, "JSON", 329, 288))
        SR = new IlB();
      else if (vm.I<string, string>(format as string, "RSS", 320, 297))
        SR = new Ilz();
      else if (vm.I<string, string>(format as string, "ATOM", 303, 326))
        SR = new IIl();
      else if (vm.I<string, string>((string)format, "VCARD", 172, 197))
        SR = new IIQ();

      // Reached when no branch matched, so SR is still null.
      if (SR as ItemFormat == null)
        throw new RSBException("rsb:format", "Unable to read the item from the file. The format of the file is not supported.");

      (SR as ItemFormat).Prepare();
      (SR as ItemFormat).SetContext(ctx);

      return (ItemFormat)SR;
    }
  }
}
