using System;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// [rss:attr | endswith(value[, iftrue][, iffalse])]: whether the attribute value ends with the
	/// parameter (the page layout adds default.rst to a tab link that ends with "/"). Also holds
	/// the byte append that Formattersu.TextBuilder calls.
	/// </summary>
	public class endswith : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			return "<rsb:info title='[rss:attr | " + GetType().Name + "(value[, iftrue][, iffalse])]' desc='Determines whether the attribute value ends with the specified parameter.'>" +
				FSTRINGNS +
				"<input name='value' desc='The string expected at the end.' required='true' />" +
				"<input name='iftrue' desc='The value returned if the attribute value ends with the parameter value.' default='true' />" +
				"<input name='iffalse' desc='The value returned if the attribute value does not end with the parameter value.' default='false' />" +
				"<output desc='The string true/false or iftrue/iffalse as described.'/>" +
				"</rsb:info>";
		}

		public override string Format(string aval, string[] param)
		{
			if (param.Length < 1)
				throw new RSBException(GetType().Name, "You must set at least one parameter.");
			return aval.EndsWith(param[0]) ? (param.Length > 1 ? param[1] : Core.TRUE) : (param.Length > 2 ? param[2] : Core.FALSE);
		}

		internal static void I<T0>(T0 builder, byte value, int key, char check)
		{
			((System.Text.StringBuilder)(object)builder).Append(value);
		}
	}
}
