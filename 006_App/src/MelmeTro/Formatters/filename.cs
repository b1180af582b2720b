using System.IO;
using App.Archiving;

namespace MelmeTro.Formatters {
	/// <summary>
	/// [rss:attr | filename()]
	/// Returns the file name from the path represented by attribute value.
	/// </summary>
	public class getfilename : SingleValueNotNullFormatter, RSBFormatter {

		public string Info()
		{
			return @"<mirorel:info title='[rss:attr | "+this.GetType().Name+@"()]' desc='Returns the file name from the path represented by attribute value.'>"+
			Core.FPATHNS+
			@"<output desc='The name of the file, including the file extension.'/></mirorel:info>";
		}

		public override string Format( string aval, string[] param )
		{
			// Both empty and null-marked values yield an empty string.
			if (  ExpressionUtil.IsEmpty(aval) || ExpressionUtil.IsNull(aval) ) return Core.EMPTY;
			
			// Returns the part after the last directory separator, including the extension.
			return Path.GetFileName(aval);
		}
	}

	/// <summary>
	/// Alias so the formatter is reachable under both names.
	/// </summary>
	public class filename : getfilename {
	}
}
