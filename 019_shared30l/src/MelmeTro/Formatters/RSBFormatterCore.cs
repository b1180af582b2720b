/*
 * Gathers shared pieces for formatters. Core holds namespace declaration fragments that Info
 * strings splice into their rsb:info markup, plus the result strings formatters return. The two
 * abstract bases turn the array-of-values call into a single-value call. Each rejects more than
 * one value, checks that a value is present, and hands it to the subclass's Format(String,
 * String[]). Every exception, from their own checks or from the subclass, is rethrown as an
 * RSBException named after the provider.
 */
using System;


using MelmeTro.Framework;
using MelmeTro.Providers;

namespace MelmeTro.Formatters
{
  public class Core
  {
    public const String FPATHNS = "<ns prefix='Path'           name=http://www.melmetro.com/formatters/path />";
    public const String FDATENS = "<ns prefix='Date'           name=http://www.melmetro.com/formatters/date />";
    public const String FHTMLNS = @"<ns prefix=HTML             name=http://www.melmetro.com/formatters/html />";
    public const String FMISCNS = @"<ns prefix=Miscellaneous    name=http://www.melmetro.com/formatters/misc />";
    public const String FMATHNS = @"<ns prefix=Math             name=http://www.melmetro.com/formatters/math />";
    public const String FSTRINGNS = @"<ns prefix=String         name=http://www.melmetro.com/formatters/string />";
    /// <summary>
    /// FFORMATNS holds the same prefix and name text as FSTRINGNS, so both constants declare one
    /// namespace.
    /// </summary>
    public const String FFORMATNS = @"<ns prefix=String         name=http://www.melmetro.com/formatters/string />";
    public const String FGRAPHICSNS = @"<ns prefix='Graphic'    name='http://www.melmetro.com/formatters/graphics' />";
    public const String FJSON = @"<ns prefix='JSON'             name='http://www.melmetro.com/formatters/json' />";
    public const String CHARTNS = @"<ns prefix='Chart'          name='http://www.melmetro.com/ns?GChartFormatter/v1'/>";
    public const String FEEDFORMATTERS = @"<ns prefix='Feed' name='http://www.melmetro.com/ns?FeedFormatter/v1'/>";


    /// <summary>
    /// Yes/no formatters return these lowercase strings, as isuserinrole does.
    /// </summary>
    public const String TRUE = "true";
    public const String FALSE = "false";
    public const String EMPTY = "";
  }

  public abstract class SingleValueFormatter
  {
    public String Format(String[] aval, String[] param)
    {
      try
      {
        // Example: {"a","b"} fails here and {} fails the next check, while {null} passes and hands
        // null to the subclass.
        if (aval.Length > 1)
          throw new RSBException(RSBProviders.GetProviderName(this), "This formatter accepts only single valued attributes.");

        if (aval.Length < 1)
          throw new RSBException(RSBProviders.GetProviderName(this), "Attribute value is required.");

        return Format(aval[0], param);
      }
      catch (Exception e)
      {
        // This catch also takes the RSBExceptions thrown just above, so their messages are passed
        // through FormatSimpleException again rather than rethrown as they are.
        throw new RSBException(RSBProviders.GetProviderName(this), RSBProviders.FormatSimpleException(e));
      }
    }

    public abstract String Format(String aval, String[] param);
  }

  public abstract class SingleValueNotNullFormatter
  {
    public String Format(String[] aval, String[] param)
    {
      try
      {
        if (aval.Length > 1)
          throw new RSBException(RSBProviders.GetProviderName(this), "This formatter accepts only single valued attributes.");

        // Unlike SingleValueFormatter, a null first value is rejected here as well, so subclasses
        // can call string methods on aval without their own null check.
        if (aval.Length < 1 || aval[0] == null)
          throw new RSBException(RSBProviders.GetProviderName(this), "The attribute does not exist. This formatter cannot be called with non-existent attributes.");
        return Format(aval[0], param);
      }
      catch (Exception e)
      {
        throw new RSBException(RSBProviders.GetProviderName(this), RSBProviders.FormatSimpleException(e));
      }
    }
    public abstract String Format(String aval, String[] param);
  }
}
