/*
 * Computes the difference between a date taken from the attribute value and a comparison date,
 * which defaults to now, in a unit chosen by name. Format reads up to three optional parameters:
 * the interval (default Minute), the comparison date and an input format. It maps the interval
 * name to a unit code from 0 to 4, passes that code to Between and returns the result as text. Any
 * exception is rethrown as an RSBException tagged with this formatter's type name.
 */
using System;
using System.Xml.XPath;
using MelmeTro;
using Formattersu;
namespace MelmeTro.Formatters {
public class datediff : SingleValueNotNullFormatter, RSBFormatter {
		public string Info() {
		string info = $@"<mirorel:info title='[rss:attr | {FormatterUtil.GetTypeName(this)}([interval][, value][, inputformat])]' desc='Returns the difference (in units specified by the first parameter) between now and the date specified by the second parameter.'><ns prefix='Date'           name=http://www.vendor.example/formatters/date /><input name='interval' desc='The optional interval you want the result in. Specify day, hour, minute, second, or millisecond.' default='Minute' values='Day,Hour,Minute,Second,Millisecond'/><input name='value' desc='The optional string representation of the date to compare with attribute value. Default is now.'/><input name='inputformat' desc='The optional input format specifier. Default is autodetected.'/><output desc='The difference between the two dates.'/></mirorel:info>";
		return (info);
	}
		public override string  Format(string aval, string[] param) {
		try {
			string interval = "Minute";
			string inputFormat = null;
			core.RSBDateTime compareDate = core.RSBDateTime.Now();
			if (param != null) {
				if (param.Length > 0) {
					interval = FormatterUtil.ConvertToString(param[0], "Minute");
				}
				// The input format in param[2] is read before param[1] is parsed, so the
				// comparison date is parsed with that format and not with null.
				if (param.Length > 2) {
					inputFormat = param[2];
				}
				if (param.Length > 1) {
					compareDate = core.RSBDateTime.Parse(param[1], inputFormat);
				}
			}
			interval = arraymedian.ToLowerText<string>(interval, '\u0313', ';');
			// If the interval matches none of the five names, for example "week", unit stays -1
			// and Between still receives -1.
			int unit = -1;
			if (base64decode.AreEqual<string, string>(interval, "day", 5, 119)) {
				unit = 0;
			} else {
				if (base64decode.AreEqual<string, string>(interval, "hour", 883, 769)) {
					unit = 1;
				} else {
					if (base64decode.AreEqual<string, string>(interval, "minute", 141, 255)) {
						unit = 2;
					} else {
						if (base64decode.AreEqual<string, string>(interval, "second", 213, 167)) {
							unit = 3;
						} else {
							if (base64decode.AreEqual<string, string>(interval, "millisecond", 700, 718)) {
								unit = 4;
							}
						}
					}
				}
			}
			// The same inputFormat is used to read the attribute value as was used for the
			// comparison date.
			core.RSBDateTime date = FormatterUtil.ConvertToDate(aval, core.RSBDateTime.Now(), inputFormat);
			string result = FormatterUtil.ToText(date.Between(compareDate, unit));
			return (result);
		} catch (Exception exc) {
			throw new RSBException(FormatterUtil.GetTypeName(this), FormatterUtil.GetInnerException(exc));
		}
	}
}
}
