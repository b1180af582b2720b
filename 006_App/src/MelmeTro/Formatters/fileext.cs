using System.IO;
using App.Archiving;

namespace MelmeTro.Formatters {
	/// <summary>
	/// [rss:attr | fileext()]
	/// Returns the file extension from the path represented by attribute value.
	/// </summary>
	public class getfileext : SingleValueNotNullFormatter, RSBFormatter {

		public string Info()
		{
			return @"<mirorel:info title='[rss:attr | "+this.GetType().Name+@"()]' desc='Returns the file extension from the path represented by attribute value.'>"+
			Core.FPATHNS+
			@"<output desc=""The extension of the file, ie '.htm'.""/></mirorel:info>";
		}

		public override string Format( string aval, string[] param )
		{
			// An empty path yields an empty string.
			if ( ExpressionUtil.IsEmpty(aval) ) return Core.EMPTY;

			// Returns the extension including the dot, or an empty string when the name has none.
			return Path.GetExtension(aval);
		}
	}

	/// <summary>
	/// Alias so the formatter is reachable under both names.
	/// </summary>
	public class fileext : getfileext {
	}
}
