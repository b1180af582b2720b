/*
 * Subclass of IQA whose constructors only forward their arguments to IQA; the parameterless one
 * passes zero.
 */
namespace shared30f
{
	internal class IQB : IQA
	{
		public IQB() : base(0)
		{
		}
		public IQB(int i) : base(i)
		{
		}
		public IQB(int i, string p) : base(i, p)
		{
		}
		public IQB(string s) : base(s)
		{
		}
			#region Nested Types

			internal sealed class b
			{
				internal rd s;
				internal nY W;
				internal object E;
				internal string j;

				internal b()
				{
				}
			}

			#endregion
	}
}
