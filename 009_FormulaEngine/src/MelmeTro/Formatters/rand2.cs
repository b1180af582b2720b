/*
 * Returns a pseudo-random double in [0, 1) as a string. With no argument the seed comes from the
 * clock; with an integer seed the result is the same on every call for that seed.
 */
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class rand2 : function, RSBFormatter
	{
		public string Info()
		{
			string sXML = @"<mirorel:info title='RAND ( [ seed ] )' desc='Returns a pseudo-random float value from 0 through 1, exclusive.'>"+FSQLMATH+@"<input name='seed' desc='Optional integer expression that gives the seed value. If seed is not specified, a seed value at random will be assigned.' /><output desc='The random number generated.' xs:type='double'/></mirorel:info>";
            return sXML;
		}

		public override string Format(string[] param)
		{
			// Without a seed, the value depends on the current millisecond.
			if (param.Length == 0)
				return NumericHelper.NextRandom() + "";

			// Getting the argument
			int[] pInt = new int[1];
			if (!NumericHelper.TryParseInt(param[0], pInt))
			{
				NumericHelper.ThrowCastToInt("RAND", param[0]);
			}

			// Arguments after the first are ignored.
			return NumericHelper.RandomFromSeed(pInt[0]) + "";
		}
	}
}
