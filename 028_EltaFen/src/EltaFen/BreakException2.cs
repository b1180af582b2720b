/*
 * Exception thrown by BreakStatement.Execute, carrying code rsb:break, a fixed message and the
 * statement's location through LocatedRsbException.
 */
using System;

using EltaFen;

namespace EltaFen
{
	internal sealed class BreakException2 : LocatedRsbException
	{
		public BreakException2(ConfigNode node) : base("rsb:break", "rsb:break can only be used within a loop or call.", node)
		{
		}

		internal static AppDomain CurrentAppDomain(int key1, short key2)
		{
			return AppDomain.CurrentDomain;
		}
	}
}
