using System;
using System.Collections;
using System.Xml;

namespace AS2Connector34y
{
	internal sealed class DateTimeEncoder : ConditionalEncoder
	{
		public DateTimeEncoder()
		{
		}

		internal static int ReadMonth(ref DateTime value, int fallback, short key)
		{
			return value.Month;
		}

		internal sealed class ValueState
		{
			internal int Index;
			internal string Name;
			internal char[] Buffer;
			internal string Text;
			internal ObjectStack Stack;
			internal XmlNode Node;
		}
	}
}
