/*
 * Sets the inherited static fields J, M and k to 0, 1 and 2.
 */
namespace AS2Connector30w
{
	internal sealed class DO : kP
	{
		static DO()
		{
			DO.J = 0;
			DO.M = 1;
			DO.k = 2;
		}
	}
}
