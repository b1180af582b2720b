using System.IO;
using App.Archiving;

namespace MelmeTro.Formatters {
	/// <summary>
	/// [rss:attr | filesize()]
	/// Returns the file size from the path represented by attribute value.
	/// </summary>
	public class getfilesize : SingleValueNotNullFormatter, RSBFormatter {

		public string Info()
		{
			return @"<mirorel:info title='[rss:attr | "+this.GetType().Name+@"()]' desc='Returns the file size from the path represented by attribute value.'>"+
			Core.FPATHNS+
			@"<output desc='The size of the file.'/></mirorel:info>";
		}

		public override string Format( string aval, string[] param )
		{
			if ( ExpressionUtil.IsEmpty(aval) ) return Core.EMPTY;
			
			FileInfo fileinfo = new FileInfo(aval);

			// Size in bytes; FileInfo.Length throws when the file does not exist.
			return ""+fileinfo.Length;
		}
	}

	/// <summary>
	/// Alias so the formatter is reachable under both names.
	/// </summary>
	public class filesize : getfilesize {
	}
}
