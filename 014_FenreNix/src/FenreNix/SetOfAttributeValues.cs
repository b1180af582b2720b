namespace FenreNix
{
	/// <summary>
	/// An ASN.1 SET OF attributes, kept as its encoded contents.
	/// </summary>
	internal sealed class SetOfAttributeValues : AsnElement
	{
		public SetOfAttributeValues() {
			Tag = 49;
		}

		internal static bool ValueEndsWith<T0, T1>(T0 text, T1 suffix, int key1, char key2) where T0 : class where T1 : class {
			return ((string) (object) text).EndsWith((string) (object) suffix);
		}
	}
}
