using System;
using MelmeTro;
using App.Archiving;

namespace MelmeTro.Formatters {
	/// <summary>
	/// [rss:attr | expandtabs([width])]
	/// Replaces all tab characters found in the attribute value, using spaces. If
	/// the tabsize specified by the parameter is not given, a default tab size of
	/// 8 characters is used.
	/// </summary>
	public class expandtabs : SingleValueNotNullFormatter, RSBFormatter {

		public string Info()
		{
			return @"<mirorel:info title='[rss:attr | "+this.GetType().Name+@"([width])]' desc='Replaces all tab characters found in the attribute value, using spaces. If the tabsize specified by the parameter is not given, a default tab size of 8 characters is used.'>"+
			Core.FSTRINGNS+
			@"<input name='width' desc='The tab width, defaults to 8 if not specified.' default='8' />"+
			@"<output desc='The original string value, but with tabs replaced by space characters.'/></mirorel:info>";
		}

		public override string Format( string aval, string[] param )
		{
			int width = 8;

			if ( param != null && param.Length > 0 ) {
				// A non-numeric width falls back to 8; a zero or negative width builds an empty
				// string, so tabs are removed.
				width = ExpressionUtil.ToInt(param[0], 8);
			}

			string s = Core.EMPTY;
			
			for (int i=0; i<width; i++) {
				s += " ";
			}

			// Each tab becomes a fixed run of spaces, not padding to the next tab stop.
			return aval.Replace("\t", s);
		}
	}
}
