/*
 * Subclass of IQA whose constructors forward their arguments unchanged to IQA.
 */
using System.Runtime.InteropServices;

namespace shared30f
{
	internal class IQK : IQA
	{
		public IQK(int i) : base(i)
		{
		}
		public IQK(int i, string s) : base(i, s)
		{
		}
		public IQK(string s) : base(s)
		{
		}

		#region Nested Types

		internal sealed class I
		{
			internal object k;

			internal I()
			{
			}
		}

		/// <summary>
		/// Auto layout lets the runtime reorder these fields, so no fixed memory layout is
		/// promised.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct e
		{
			internal HY s;
			internal bool W;
		}

		#endregion
	}
}
