/*
 * Implements YEAR: the argument is converted to a DateTime, a failure returns #VALUE, and the
 * result is MailClient.DateFromParts applied to the date by reference with two fixed arguments. A
 * static generic helper h is also defined here; it casts its first argument to
 * DSACryptoServiceProvider and signs a hash with it.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;

namespace QuadeRix
{
	internal sealed class YearFunction : ScalarFunction
	{
		internal sealed class CallState {
			internal CertificateRecord Settings;
			internal RnifMessage Source;
			internal ElementList Target;
		}
		/// <summary>Signs a hash with the named hash algorithm; the last two arguments are not used.</summary>
		internal static byte[] h<T0, T1>(T0 dsa, byte[] hash, T1 hashName, char check1, int check2)
		{
			// The double cast through object lets any T0 and T1 compile, but at run time dsa must
			// be a DSACryptoServiceProvider and hashName a string, or an InvalidCastException is
			// thrown.
			return ((System.Security.Cryptography.DSACryptoServiceProvider)(object)dsa).SignHash(hash, (string)(object)hashName);
		}

        public YearFunction()
        {
        }

        #region overrides

        public override object Evaluate(object[] Functions, bool strict)
        {
            DateTime[] dates = new DateTime[1];
            if (!CellValueConverter.TryGetDateTime(Functions[0], dates, strict, true))
            {
                return ExcelError.Value;
            }

            return MailClient.DateFromParts(ref dates[0], 'T', 59);
        }

        public override int GetMinArgs()
        {
            return 1; // 1 argument
        }

        public override int GetMaxArgs()
        {
            return 1;
        }

        public override string GetName()
        {
            return "YEAR";
        }

        #endregion

	}
}
