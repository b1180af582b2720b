using System.IO;
using App.Archiving;

namespace MelmeTro.Formatters {
	/// <summary>
	/// [rss:attr | filemtime()]
	/// Returns the last modification time of a file represented by the
	/// attribute value.
	/// </summary>
	public class getfilemtime : SingleValueNotNullFormatter, RSBFormatter {

		public string Info()
		{
			return @"<mirorel:info title='[rss:attr | "+this.GetType().Name+@"()]' desc='Returns the last modification time of a file represented by the attribute value.'>"+
			Core.FPATHNS+
			@"<output desc='The last modification time of a file.'/></mirorel:info>";
		}

		public override string Format( string aval, string[] param )
		{
			if ( ExpressionUtil.IsEmpty(aval) ) return Core.EMPTY;

			FileInfo fileinfo = new FileInfo(aval);
			// LastWriteTime is in local time; for a missing file .NET returns a fixed placeholder
			// time rather than throwing.
			DateTimeValue x = new DateTimeValue(fileinfo.LastWriteTime);

			// "s" is passed to DateTimeValue as the sortable date-time format.
			return x.Format("s");
		}
	}

	/// <summary>
	/// Alias so the formatter is reachable under both names.
	/// </summary>
	public class filemtime : getfilemtime {
	}
}
