using System.Text.RegularExpressions;

namespace SmtpOpsu
{
	/// <summary>
	/// An attribute type identifier (the object identifier of a PKCS#12 bag attribute), with the
	/// session state record and the regex group helper called on it.
	/// </summary>
	internal sealed class GroupLookup : AsnBase
	{
		internal static Group GetGroup<T0>(T0 groups, int index, int guard1, char guard2) where T0 : GroupCollection
		{
			return groups[index];
		}

		internal sealed class GroupState
		{
			internal CertificateStore Source;
			internal IMailSessionHandler Target;
		}
	}
}
