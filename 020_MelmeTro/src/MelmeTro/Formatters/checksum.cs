/*
 * Computes a GS1-128 style mod-10 check digit for a digit string, the only checksum type accepted.
 */
using System;
namespace MelmeTro.Formatters
{
    public class checksum : SingleValueNotNullFormatter, RSBFormatter
    {
        const int GS1_128 = 0;

        public string Info()
        {
            string strInfo = "<mirorel:info title='[rss:attr | checksum([type])]' desc='Returns the checksum of the attribute value and the type specified by the parameter.'>";
            strInfo += FMATHNS;
            strInfo += "<input name='type' desc='The optional checksum type to calculate the specified attribute value. Default is GS1-128.' default='GS1-128'/>";
            strInfo += "<output desc='Result of checksum the specified parameter type to the attribute value.'/>";
            strInfo += "</mirorel:info>";
            return strInfo;
        }

        public override string Format(string aval, string[] param)
        {
            if (String.IsNullOrEmpty(aval))
                return EMPTY;

            Int32 type = 0;
            if (param != null && param.Length > 0)
            {
                // The type name is matched exactly and case-sensitively; any other value throws,
                // so type always stays GS1_128.
                if (!String.Equals("GS1-128", param[0]))
                {
                    throw new RSBException("checksum", "Unknown checksum type: " + param[0] + ".");
                }
            }

            Int32 sum = 0;
            if (type == 0)
            {
                // Digits at odd positions counting from the right are weighted 3 and the rest 1;
                // for "1234" that is (4 + 2) * 3 + (3 + 1) = 22.
                for (Int32 i = aval.Length - 1; i >= 0; i -= 2)
                {
                    sum += GetParamInt32(aval.Substring(i, 1), 0);
                }
                sum *= 3;
                for (Int32 i = aval.Length - 2; i >= 0; i -= 2)
                {
                    sum += GetParamInt32(aval.Substring(i, 1), 0);
                }
                // 10 - 22 % 10 gives 8; when the sum is a multiple of 10 this step gives 10, and
                // the final % 10 turns it into 0.
                sum = 10 - (sum % 10);
            }
            return Convert.ToString(sum % 10);
        }

    }
}
