using System.Text.RegularExpressions;

namespace QuadeRix
{
    /// <summary>
    /// Every handler is an empty virtual, so a listener overrides only the events it cares about
    /// and ignores the rest.
    /// </summary>
    abstract class CallbackSinkBase : IPublicTraceSink
    {
        public virtual void OnBytes(byte[] data)
        {

        }

        public virtual void OnText(string text)
        {
        }

        public virtual void OnRecord(string name, string value, string detail, bool flag)
        {
        }

        public virtual void OnLine(string line)
        {
        }

        public virtual void OnIndexed(int index, string value)
        {
        }

        public virtual void OnArray(string name, string[] values)
        {
        }

        public virtual void OnHeader(string header)
        {
        }

        public virtual void OnFooter(string footer)
        {
        }

        public virtual void OnSignal(string signal)
        {
        }

        public virtual void OnPairing(string name, string value)
        {
        }

        public virtual void OnDetailsReceived(string name, string value, string detail, bool flag)
        {
        }

		public virtual void OnReply(string name, string value)
		{}
		/// <summary>
		/// The seed and key arguments are never read. Both type arguments are cast to string, so
		/// passing anything else throws InvalidCastException.
		/// </summary>
		internal static MatchCollection MatchRegex<T0, T1>(T0 input, T1 pattern, System.Text.RegularExpressions.RegexOptions options, short seed, char key)
			where T0 : class
			where T1 : class
		{
			System.Collections.IEnumerable matches = System.Text.RegularExpressions.Regex.Matches((System.String)(System.Object)input, (System.String)(System.Object)pattern, options);
			// Regex.Matches returns a MatchCollection, so this as-cast never yields null.
			return (System.Object)matches as System.Text.RegularExpressions.MatchCollection;
		}
	}
}
