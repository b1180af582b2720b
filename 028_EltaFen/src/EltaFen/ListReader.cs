/*
 * Subclass of ag that passes both constructor arguments straight to its base.
 */
#pragma warning disable
namespace EltaFen
{
	using System.Data.Common;
	internal sealed class ListReader : ag
	{
		public ListReader(object first, object second) : base(first, second)
		{
		}
	}
}
#pragma warning restore
