/*
 * An octet-string element type that carries a long-formatting helper and a three-field record.
 */
namespace QuadeRix
{
	internal sealed class ObjectToString : OctetString2
	{
		public ObjectToString()
		{
		}

		internal static string ToStringValue<T0>(ref long value, T0 format, short key1, char key2) where T0 : class
		{
			// The format is cast to string, so any other type throws InvalidCastException.
			return value.ToString((string)(object)format);
		}

		internal sealed class ConversionState
		{
			internal ConversionState()
			{
			}

			internal UntypedList Spec;

			internal JsonNode Node;

			internal string Name;
		}
	}
}
