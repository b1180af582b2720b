/*
 * Holds two flags for expression evaluation, each with a getter and a setter; a new instance
 * preserves errors and does not ignore blanks until a caller changes them.
 */
namespace App.Archiving
{
	/// <summary>
	///  Options used when an expression is evaluated.
	/// </summary>
	internal sealed class EvalOptions
	{
		public EvalOptions()
		{
		}

		public bool GetPreserveErrors()
		{
			return mPreserveErrors;
		}

		public void SetPreserveErrors(bool value)
		{
			mPreserveErrors = value;
		}

		public bool GetIgnoreBlanks()
		{
			return mIgnoreBlanks;
		}

		public void SetIgnoreBlanks(bool value)
		{
			mIgnoreBlanks = value;
		}

		private bool mPreserveErrors = true;

		private bool mIgnoreBlanks = false;
	}
}
