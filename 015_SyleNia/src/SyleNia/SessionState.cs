/*
 * Holds an integer value together with an IsSet flag that starts false.
 */
namespace SyleNia
{
	internal sealed class SessionState
	{
		internal int Value;
		internal bool IsSet;
		internal SessionState(int a)
		{
			Value = a;
			IsSet = false;
		}
		static SessionState()
		{
			AsnResolverElement.RegisterResolver();
		}
	}
}
