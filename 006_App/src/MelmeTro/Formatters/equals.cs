using System;
using MelmeTro;
using MelmeTro.Formatters;

namespace MelmeTro.Formatters {
	/// <summary>
	/// [rss:attr | equals(value[, ifequals][, ifnotequals])]
	/// Compares the attribute value with the first parameter value and returns true
	/// (or ifequals) if it they are equal and false (or ifnotequals) if they are not.
	/// </summary>
	public class equals : SingleValueNotNullFormatter, RSBFormatter {

		public string Info()
		{
			return @"<mirorel:info title='[rss:attr | "+this.GetType().Name+@"(value[, ifequals][, ifnotequals])]' desc='Compares the attribute value with the first parameter value and returns true (or ifequals) if it they are equal and false (or ifnotequals) if they are not.'>"+
			Core.FSTRINGNS+
			@"<input name='value' desc='The string to compare with the attribute value.' required='true' />"+
			@"<input name='ifequals' desc='The value returned if attribute value equals the value represented by the first parameter.' default= 'true' />"+
			@"<input name='ifnotequals' desc='The value returned if attribute value does not equal the value represented by the first parameter.' default= 'false' />"+
			@"<output desc='The string true/false or equals/notequals as described.'/></mirorel:info>";
		}

		public override string Format( string aval, string[] param )
		{
			// Defaults apply when the caller supplies only the comparison value; the second and
			// third parameters override them independently.
			string ret = Core.TRUE;
			string retfalse = Core.FALSE;

			if ( param.Length < 1 ) {
				throw new RSBException(this.GetType().Name, "Formatter accepts single valued parameter at least.");
			}

			if ( param.Length > 1 ) {
				ret = param[1];
			}
			if ( param.Length > 2 ) {
				retfalse = param[2];
			}

			// Ordinal, case-sensitive string equality; no trimming or numeric comparison, so "1"
			// and "1.0" are unequal.
			return aval.Equals(param[0]) ? ret : retfalse;
		}
	}
}
