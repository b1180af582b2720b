/*
 * Plain holder of five strings, each set to an empty string by the constructor so none starts as
 * null.
 */
using BeldeVioClass = MelmeTro.BeldeVio;

namespace MelmeTro.BeldeVio
{
	// Creation and Evaluation Details
	
	internal sealed class OpDetails
	{
		public string oInfo;
		public string lName;
		public string sName;
		public string fName;
		public string fType;

		public OpDetails()
		{
			oInfo = "";
			lName = "";
			sName = "";
			fName = "";
			fType = "";
		}

	}
}
