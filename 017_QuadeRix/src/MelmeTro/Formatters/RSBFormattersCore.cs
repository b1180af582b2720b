/*
 * Holds shared constants for formatter descriptors and two abstract bases that let a formatter
 * written for one value be called with an array of values. The constants are namespace-declaration
 * fragments for each formatter group, plus literal true, false and empty strings; FSTRINGNS and
 * FFORMATNS hold the same text. Each base's array Format checks the count, delegates to the
 * subclass's abstract Format, and wraps any exception, including those from its own checks, in an
 * RSBException named after the formatter.
 */
using System;
using MelmeTro;
using System.IO;
using System.Web;
using QuadeRix;


namespace MelmeTro.Formatters
{
	public class Core
	{
		public const string FPATHNS = @"<ns prefix='Path'           name=http://www.vendor.example/formatters/path />";
		public const string FDATENS = @"<ns prefix='Date'           name=http://www.vendor.example/formatters/date />";
		public const string FHTMLNS = @"<ns prefix=HTML             name=http://www.vendor.example/formatters/html />";
		public const string FMISCNS = @"<ns prefix=Miscellaneous    name=http://www.vendor.example/formatters/misc />";
		public const string FMATHNS = @"<ns prefix=Math             name=http://www.vendor.example/formatters/math />";	
		public const string FSTRINGNS = @"<ns prefix=String         name=http://www.vendor.example/formatters/string />";
		public const string FFORMATNS =	@"<ns prefix=String         name=http://www.vendor.example/formatters/string />";
		public const string FGRAPHICSNS = @"<ns prefix='Graphic'    name='http://www.vendor.example/formatters/graphics' />";
		public const string FJSON = @"<ns prefix='JSON'             name='http://www.vendor.example/formatters/json' />";
		  public const string CHARTNS = @"<ns prefix='Chart'          name='http://www.vendor.example/ns?GChartFormatter/v1'/>";
		public const string FEEDFORMATTERS = @"<ns prefix='Feed' name='http://www.vendor.example/ns?FeedFormatter/v1'/>";
		public const string TRUE = "true";
		public const string FALSE = "false";
		public const string EMPTY = "";
	}
	
	public abstract class SingleValueFormatter
	{
		public abstract string Format(string aval, string[] param);

		/// <summary>
		/// Accepts exactly one element; a null element is passed on to the subclass. Because the
		/// catch also covers the checks, their RSBException is wrapped again, keeping the message
		/// through FileUtils.ExceptionMessage. A null array fails on Length and is wrapped the same
		/// way.
		/// </summary>
		public string Format(string[] aval, string[] param)
		{
			string result;
			try
			{
				if (aval.Length > 1)
				{
					throw new RSBException(FileUtils.ToStringOrBlank(this), "This formatter accepts only single valued attributes.");
				}
				if (aval.Length < 1)
				{
					throw new RSBException(FileUtils.ToStringOrBlank(this), "Attribute value is required.");
				}
				result = Format(aval[0], param);
			}
			catch (Exception ex)
			{
				throw new RSBException(FileUtils.ToStringOrBlank(this), FileUtils.ExceptionMessage(ex));
			}
			return result;
		}
	}
}
namespace MelmeTro.Formatters
{
	public abstract class SingleValueNotNullFormatter
	{
		public abstract string Format(string aval, string[] param);
		/// <summary>
		/// Works like SingleValueFormatter.Format but also rejects a single null element, so the
		/// subclass's Format is only reached with a non-null value.
		/// </summary>
		public string Format(string[] aval, string[] param)
		{
			string result;
			try
			{
				if (aval.Length > 1)
				{
					throw new RSBException(FileUtils.ToStringOrBlank(this), "This formatter accepts only single valued attributes.");
				}
				if (aval.Length < 1 || aval[0] == null)
				{
					throw new RSBException(FileUtils.ToStringOrBlank(this), "The attribute does not exist. This formatter cannot be called with non-existent attributes.");
				}
				result = Format(aval[0], param);
			}
			catch (Exception ex)
			{
				throw new RSBException(FileUtils.ToStringOrBlank(this), FileUtils.ExceptionMessage(ex));
			}
			return result;
		}
	}
}
