/*
 * Holds a logger and a CodedException together in one ParseSlot field and publishes a set of named
 * numeric status codes.
 */
namespace QuadeRix
{
	internal sealed class ReportState
	{
		private CharBuilder.ParseSlot hostPackage;

		//----------------------------------------------------------------------------
		//
		// Constructors
		//
		//----------------------------------------------------------------------------

		public ReportState()
		{
			Reset();
		}

		public void Reset()
		{
		}

		public void SetPrimary(ILogger a_logger)
		{
			ReportState tmpThis = this;

			ILogger tmpObject = a_logger;

			// SetPrimary and SetError each write one member of hostPackage and leave the other as
			// it was.
			tmpThis.hostPackage.node = tmpObject;
		}

		public void SetError(CodedException a_error)
		{
			ReportState tmpThis = this;

			CodedException tmpObject = a_error;

			tmpThis.hostPackage.extra = tmpObject;
		}

		/// <summary>
		/// These are static fields, not constants, so any code can reassign them; the numbers skip
		/// 105, 108, 110 and 114 to 116.
		/// </summary>
		public static int ArrayConstantError = 101;

		public static int TooManyArguments = 102;

		public static int MissingArguments = 103;

		public static int CancelledCode = 104;

		public static int UnexpectedOperand = 106;

		public static int UnexpectedOperator = 107;

		public static int UnrecognizedFormula = 109;

		public static int UnexpectedClosingParen = 111;

		public static int MissingFunctionName = 112;

		public static int UnexpectedComma = 113;

		public static int InconsistentArrayRows = 117;

		public static int StoppedCode = 118;
	}
}
