/*
 * Path and string formatters that each reduce one attribute value to a single string. getfullpath
 * resolves a path through PathResolver and then makes it absolute, and fullpath is an alias that
 * inherits it unchanged. getrootpath returns the root of a path, and getlength returns the
 * character count. getcwd ignores its input and reports the process's current directory. Empty or
 * null input yields an empty string for the path formatters and the text of
 * FormatterUtil.IntToText(0) for getlength.
 */
using System;
using System.Security;
using System.IO;
using System.Web;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class getfullpath : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string x = "<mirorel:info title='[rss:attr | " + FormatterUtil.FormatterTypeName(this) + "()]' desc='Returns the absolute path for the specified path string.'><ns prefix='Path'           name='http://www.melmetro.com/formatters/path' /><output desc='The fully qualified location path.'/></mirorel:info>";
			return x;
		}

		public override string Format(string aval, string[] param)
		{
			string rv;

			if (!FormatterUtil.IsNullOrEmpty(aval))
			{
				// Resolution runs before FullPath, so whatever PathResolver maps the value to is
				// what gets made absolute.
				rv = FormatterUtil.FullPath(PathResolver.ResolvePath(aval));
			}
			else
			{
				rv = "";
			}

			return rv;

		}

		/// <summary>
		/// Returns Environment.NewLine regardless of key and check.
		/// </summary>
		internal static string GetNewLine(int key, int check)
		{
			return Environment.NewLine;
		}
	}

	public class fullpath : getfullpath
	{
		public fullpath()
		{
		}
	}

	public class getcwd : RSBFormatter
	{
		public string Info()
		{
			string x = "<mirorel:info title='[rss:attr | getcwd()]' desc='Returns the" +
			" current working directory.'><ns prefix='Path'           name='http://www.melmetro.com/formatters/path' />" +
			"<output desc='The current working directory.'/></mirorel:info>";

			return x;
		}

		/// <summary>
		/// Takes the whole value array but reads neither it nor param, so the result depends only
		/// on process state.
		/// </summary>
		public string Format(string[] aval, string[] param)
		{
			try
			{
				string rval = Environment.CurrentDirectory;
				return rval;
			}
			catch (IOException ex)
			{
				throw new RSBException(FormatterUtil.FormatterTypeName(this), "Could not get current directory: " + FormatterUtil.ExceptionMessage(ex));
			}
		}
	}

	public class getlength : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string x = "<mirorel:info title='[rss:attr | getlength()]' desc='Returns the" +
			" number of characters in the attribute value.'><ns prefix=String         name=" +
			"http://www.melmetro.com/formatters/string" + " /><output desc='The number of characters.'/></mirorel:info>";

			return x;
		}

		public override string Format(string aval, string[] param)
		{
			// Counts UTF-16 code units: "abc" gives 3, and a character outside the Basic
			// Multilingual Plane counts as 2.
			return FormatterUtil.IsNullOrEmpty(aval) ? FormatterUtil.IntToText(0) : FormatterUtil.IntToText(aval.Length);
		}

		internal static void o<T0>(T0 builder, char[] chars, int key, char check)
		{
			((System.Text.StringBuilder)(object)builder).Append(chars);
		}
	}

	public class getrootpath : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string x = "<mirorel:info title='[rss:attr | " + FormatterUtil.FormatterTypeName(this) + "()]' " + "desc='Returns the root directory for the specified path string.'><ns prefix='Path' " + "          name='http://www.melmetro.com/formatters/path' /><output desc='The root directory path.'" + "/></mirorel:info>";
			return x;
		}

		public override string Format(string aval, string[] param)
		{
			return FormatterUtil.IsNullOrEmpty(aval) ? "" : FormatterUtil.PathRoot(aval);
		}
	}

}
