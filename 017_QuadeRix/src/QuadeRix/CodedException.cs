using System;
using System.Runtime.InteropServices;

namespace QuadeRix
{
	/// <summary>
	/// This exception provides a mechanism to add an error code to an exception. This can then be used to display a meaningful error message.
	/// </summary>
	internal sealed class CodedException : System.Exception
	{
		private int errorNumber;

		/// <summary>
		/// The code is fixed once built; GetErrorCode returns it and the message comes from the
		/// base exception.
		/// </summary>
		public CodedException(int code, string msg) : base(msg)
		{
			CodedException tmpThis = this;

			int tmpInt = code;

			tmpThis.errorNumber = tmpInt;
		}

		public string GetDescription()
		{
			string retVal = ExceptionMessageReader.GetExceptionMessage<System.Exception>(this, 962, 913) as string;

			return retVal;
		}

		public int GetErrorCode()
		{
			int code = this.errorNumber;

			return code;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct Segment
		{
			internal byte[] Bytes;
			internal ushort Offset;
		}
	}
}
