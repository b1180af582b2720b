using System.IO;
using App.Archiving;

namespace MelmeTro.Formatters {
	/// <summary>
	/// [rss:attr | filectime()]
	/// Returns the creation time of a file represented by the attribute value.
	/// </summary>
	public class getfilectime : SingleValueNotNullFormatter, RSBFormatter {

		public string Info()
		{
			return @"<mirorel:info title='[rss:attr | "+this.GetType().Name+@"()]' desc='Returns the creation time of a file represented by the attribute value.'>"+
			Core.FPATHNS+
			@"<output desc='The creation time of a file.'/></mirorel:info>";
		}

		public override string Format( string aval, string[] param )
		{
			// An empty path yields an empty string instead of a file lookup.
			if ( ExpressionUtil.IsEmpty(aval) ) return Core.EMPTY;
			
			FileInfo fileinfo = new FileInfo(aval);

			// FileInfo.CreationTime is in local time; for a missing file .NET reports a fixed
			// placeholder time rather than throwing.
			DateTimeValue x = new DateTimeValue(fileinfo.CreationTime);

			// "s" is passed to DateTimeValue as the sortable date-time format.
			return x.Format("s");
		}
	}

	/// <summary>
	/// Alias so the formatter is reachable under both names.
	/// </summary>
	public class filectime : getfilectime {
	}
}
