using System;
using System.Windows.Forms;

namespace SyleNia
{
	internal sealed class DateHelper : SecureRecord
	{
		public DateHelper()
		{
		}

		static DateHelper()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static DateTime NormalizeDate(ref DateTime value, short key1, char key2)
		{
			switch (key2 ^ key1)
			{
				case 85:
					return value.Date;
				case 86:
					return value.ToUniversalTime();
				default:
					return default(DateTime);
			}
		}

		internal static bool IsMessageLoopRunning(int key1, int key2)
		{
			if ((key2 ^ key1) == 116)
			{
				return Application.MessageLoop;
			}
			return false;
		}

		internal static long ParseLong<T>(T value, int fromBase, short key1, char key2) where T : class
		{
			if ((key1 ^ key2) == 110)
			{
				return Convert.ToInt64((string)(object)value, fromBase);
			}
			return 6L;
		}

		internal sealed class Record
		{
			internal bool IsActive;
			internal int Index;
			internal int Length;
			internal string Name;
			internal long StartTicks;
			internal long EndTicks;
			internal byte[] Payload;
			internal byte[] Checksum;

			internal Record()
			{
			}
		}
	}
}
