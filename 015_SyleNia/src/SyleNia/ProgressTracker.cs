/*
 * Converts a running count into a whole-number percentage of a stored total. The last percentage
 * is cached in the shared state field, with -1 meaning none has been worked out yet. A new tracker
 * and Reset both clear the total and restore -1, and SetTotal must come before GetPercent can give
 * a real value.
 */
#pragma warning disable 1591

namespace SyleNia {
	using System;
	using System.Configuration.Install;
	using System.Windows.Forms;
	using System.Net.Sockets;
	using System.Text.RegularExpressions;
	using System.Security.Cryptography;
	using System.ServiceProcess;

	internal sealed class ProgressTracker {
		internal long total;
		private ZipWriterFacade.WriterState state;

		public void SetTotal( long a )
		{
			this.total = a;
		}

		public void Reset()
		{
			this.total = 0;
			this.state.E = -1;
		}

		internal int GetPercent( long a )
		{
			// If total or a is not positive, the cached value comes back unchanged, which is -1
			// after Reset.
			if ( ( this.total > 0 ) && ( a > 0 ) ) {
				// Integer division truncates: total 400 and a 100 give 25, and 1 of 3 gives 33; a
				// larger than total gives more than 100.
				this.state.E = (int)( ( 100 * a ) / this.total );
			}

			return this.state.E;
		}
		public ProgressTracker()
        {
            this.state = new ZipWriterFacade.WriterState();
			this.total = 0;
			this.state.E = -1;
        }
		static ProgressTracker() {
			AsnResolverElement.RegisterResolver();
		}
        internal static string[] GetValueArray<T0,T1>(T1 collection, T0 name, short keyA, char keyB) where T0 : class where T1 : System.Collections.Specialized.NameValueCollection {
            // GetValues returns null when the name is absent, and the cast on name throws unless
            // it is a string.
            System.Array values = collection.GetValues((string)(object)name);
            return (string[])(object)values;
        }
		internal sealed class RegexSettings {
			internal RegexOptions Options;
			internal string Pattern;
		}
    }
}
