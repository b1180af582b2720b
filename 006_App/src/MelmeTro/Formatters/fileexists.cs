/*
 * Formatter that returns its first parameter, or the true string, when the attribute value names
 * an existing file, and otherwise its second parameter, or the false string.
 */
using App.Archiving;

namespace MelmeTro.Formatters {
	/// <summary>
	/// [rss:attr | fileexists([ifexist][, ifnotexist])]
	/// Returns true(or ifexist) if the file exists, false(or ifnotexist) otherwise.
	/// </summary>
	public partial class fileexists : SingleValueNotNullFormatter, RSBFormatter {

		public string Info()
		{
			return @"<mirorel:info title='[rss:attr | "+this.GetType().Name+@"([ifexist][, ifnotexist])]' desc='Returns true(or ifexist) if the file exists, false(or ifnotexist) otherwise.'>"+
			Core.FPATHNS+
			@"<input name='ifexist' desc='The value returned if file exists.' default= 'true' />"+
			@"<input name='ifnotexist' desc='The value returned if file does not exists.' default= 'false' />"+
			@"<output desc='The string true/false or ifexist/ifnotexist as described.'/></mirorel:info>";
		}

		public override string Format( string aval, string[] param )
		{
			string ret = param != null && param.Length > 0 ? param[0] : Core.TRUE;
			string retfalse = param != null && param.Length > 1 ? param[1] : Core.FALSE;

			// An empty path gets the false value without any file-system check.
			if ( ExpressionUtil.IsEmpty(aval) || !ExpressionUtil.FileExists(aval) ) {
				return retfalse;
			}

			return ret;
		}
	}
}
