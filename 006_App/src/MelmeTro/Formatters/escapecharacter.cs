/*
 * Formatter that puts the escape character before each lone occurrence of the character to escape.
 * It uses only the first character of each of its two required parameters.
 */
using MelmeTro;

namespace MelmeTro.Formatters {
	/// <summary>
	/// [rss:attr | escapecharacter(toescape, escapewith)]
	/// Escapes toescape with escapewith.
	/// </summary>
	public class escapecharacter : SingleValueNotNullFormatter, RSBFormatter {

		public string Info()
		{
			return @"<mirorel:info title='[rss:attr | "+this.GetType().Name+@"(toescape, escapewith)]' desc='Escapes toescape with escapewith.'>"+
			Core.FHTMLNS+
			@"<input name='toescape' desc='The character to escape.' required='true' />"+
			@"<input name='escapewith' desc='The character to escape the character.' required='true' />"+
			@"<output desc='The escaped string.'/></mirorel:info>";
		}

		public override string Format( string value, string[] param )
		{
			if (param.Length < 2 ) {
				throw new RSBException(this.GetType().Name, "You passed an incorrect number of arguments to "+this.GetType().Name);
			}
			// Empty parameters are rejected because the code reads their first character.
			if (param[0].Length == 0 || param[1].Length == 0) {
				throw new RSBException(this.GetType().Name, "You passed incorrect arguments to "+this.GetType().Name);
			}

			string ret = Core.EMPTY;
			char toescape = param[0][0], escapec = param[1][0];
			for (int i=0; i<value.Length; i++) {
				if (value[i]==toescape) {
					if (i+1 < value.Length)	{
						// A doubled occurrence is taken as already escaped and written once
						// without the escape character. With ' and \, "a'b''c'" becomes
						// "a\'b'c\'".
						if (value[i + 1] != toescape) {
							ret += escapec;
							ret += value[i];
						}
						else {
							ret += value[i];
							i++;
						}
					}
					else {
						ret += escapec;
						ret += value[i];
					}
				} else {
					ret += value[i];
				}
			}
			return ret;
		}
	}
}
