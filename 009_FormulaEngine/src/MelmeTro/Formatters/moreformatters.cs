using System;
using System.Windows.Forms;
using System.Xml.XPath;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;
using System.Management;
using System.Resources;
using Microsoft.Win32;
using Microsoft.VisualBasic;
using FormulaEngine;

namespace MelmeTro.Formatters
{
    /// <summary>
    /// Alias that inherits all behaviour from ljust.
    /// </summary>
    public class just : ljust { }
    public class pow : SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "([value])]' " +
                "desc='Returns the numeric attribute value raised to the power specified by the parameter value.'>" + Core.FMATHNS +
                "<input name='value' desc='Power to raise the attribute value to.' default='2' />" +
                "<output desc='Result of raising the attribute value to the specified power.'/></rsb:info>";
        }

        public override string Format(string aval, string[] param) {
            double power = 2.0;
            // An exponent that does not parse falls back to 2, the same as an absent one.
            if (param != null && param.Length > 0) power = GeneralHelper.ParseDoubleOr(param[0], 2.0);
            return GeneralHelper.DoubleToString(Math.Pow(GeneralHelper.ParseDoubleOr(aval, 0), power));
        }
    }
    public class or : SingleValueNotNullFormatter, MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | or(value)]' " +
                "desc='Returns the OR of two values.  The values provided on each side must be 1/0, yes/no or true/false.'>" + Core.FMATHNS +
                "<input name='value' desc='The boolean value to compare by.' required='true' />" +
                "<output desc='The binary OR of the two inputs.'/></rsb:info>";
        }

        public override string Format(string aval, string[] param) {
            if (param.Length < 1) throw new RSBException(GeneralHelper.GetTypeName(this), "You must provide at least one parameter.");
            try {
                // Each side is tested on its own. A value that fails to parse or throws counts as
                // false rather than failing the call.
                if (GeneralHelper.ParseBoolOr(aval, false)) return Core.TRUE;
            } catch (Exception) { }
            try {
                if (GeneralHelper.ParseBoolOr(param[0], false)) return Core.TRUE;
            } catch (Exception) { }
            return Core.FALSE;
        }
    }
    public class print : MelmeTro.RSBFormatter {
        public string Info() {
            return "<rsb:info title='[rss:attr | print([delim])]' " +
                "desc='Returns a string with all the values of the attribute concatenated using the specified delimiter.'>" + Core.FSTRINGNS +
                "<input name='delim' desc='Delimiter to separate values with' default=','/>" +
                "<output desc='The concatenated values.'/></rsb:info>";
        }

        public string Format(string[] values, string[] param) {
            // Unlike the single-value formatters, this one receives every attribute value and
            // rejects an empty set.
            if (values == null || values.Length < 1) throw new RSBException(GeneralHelper.GetTypeName(this), "Attribute value is required.");

            string dataDelim = ",";
            if (param != null && param.Length > 0) dataDelim = param[0];

            string ret = "";
            for (int x = 0; x < values.Length; x++) {
                // The delimiter goes between values only. For example, {"a","b","c"} with ";"
                // gives "a;b;c", and a single value is returned without a delimiter.
                ret += values[x] + (x == (values.Length - 1) ? Core.EMPTY : dataDelim);
            }
            return ret;
        }
    }
}
