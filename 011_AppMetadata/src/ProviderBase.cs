/*
 * Holds the shared state of a provider: a synchronization object that must be non-null, a charset
 * setting kept in a ConfigState, and two exception slots that ThrowPendingErrors raises later.
 * Configuration travels as text: GetConfigValue wraps a string in a ConfigReader, and ApplyConfig
 * dispatches on the property name to either report or change a setting. The static constructor
 * completes the line-ending constants and the process-wide API switches. Subclasses extend
 * ApplyConfig, ReleaseResources, SetGuiAvailable and ReportError.
 */
using System;

namespace App.Metadata
{
    internal class ProviderBase : IDisposable
    {
        public bool isEnabled = false;
        protected internal ConfigState internalState = new ConfigState(false);
        protected internal ExceptionFormatter pendingError = null;
        protected internal ExceptionFormatter deferredError = null;
        protected internal bool disposed = false;
        protected internal Object syncRoot = null;
        protected static bool isMono = false;

        public static byte[] emptyBytes = new byte[0];
        public static char[] emptyChars = new char[0];
        public static string emptyString = "";
        public static string carriageReturn = "\r";
        public static string lineFeed = "\n";
        public static string newLine = carriageReturn + lineFeed;
        public static string colon = ":";
        /// <summary>
        /// These arrays start zeroed and receive their CR and LF values only in the static
        /// constructor.
        /// </summary>
        public static byte[] crByte = new byte[1];
        public static byte[] lfByte = new byte[1];
        public static byte[] crLfBytes = new byte[2];
        public static byte[] doubleCrLfBytes = new byte[4];	//  { 13, 10, 13, 10 };
        public static string lineTerminator = newLine;
        /// <summary>
        /// Static initializers run in textual order, so newLine and lineTerminator are already set
        /// when this runs.
        /// </summary>
        public static byte[] lineTerminatorBytes = NameMatcher.ue(lineTerminator);
        public static string backslash = "\\";
        public static bool UsePlatformSecurityApi = true;
        public static bool UseFipsCompliantApi = false;

        static ProviderBase()
        {
            try
            {
                // Any exception from this call is swallowed so that type initialization still
                // completes.
                System.Configuration.ConfigurationSettings.GetConfig( "");
            }
            catch( Exception ){}

            crByte[0] = (byte)13;
            lfByte[0] = (byte)10;
            crLfBytes[0] = (byte)13;
            crLfBytes[1] = (byte)10;
            doubleCrLfBytes[0] = (byte)13;
            doubleCrLfBytes[1] = (byte)10;
            doubleCrLfBytes[2] = (byte)13;
            doubleCrLfBytes[3] = (byte)10;

			if(Type.GetType("Mono.Runtime") != null)
			{
				isMono = true;
				UsePlatformSecurityApi = false;
			}
		}

        /// <summary>
        /// syncRoot is set first, so a null argument throws code 202 before the charset mode is
        /// touched. The mode comes from this class's GetCodePageFlag, because ThreadedProvider
        /// hides that name with a non-virtual bool method instead of overriding it.
        /// </summary>
        protected internal ProviderBase(object q)
        {
            SetSyncRoot(q);
            SetCharsetMode(GetCodePageFlag());
        }

        public void SetSyncRoot(object q)
        {
            if (q == null)
            {
                throw new ExceptionFormatter(202, "Synchronization object cannot be null.");
            }
            syncRoot = q;
        }

        protected internal virtual int GetCodePageFlag()
        {
            return ((NameMatcher.ux().CodePage == 932) ? 1 : 0);
        }

        ~ProviderBase()
        {
            try
            {
                Dispose();
            }
            catch{}
        }

        /// <summary>
        /// ReleaseResources gets true only on the first call. disposed is set in finally, so an
        /// object whose release throws still counts as disposed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                ReleaseResources(!disposed);
            }
            finally
            {
                disposed = true;
            }
        }

        public virtual void ReleaseResources( bool q )
        {
        }

		public virtual void SetGuiAvailable(bool q)
        {
        }

        public virtual void SetCharsetMode(int q)
        {
            internalState.uL( q );
        }

        public virtual int GetCharsetMode()
        {
            int q = internalState.ux();
            return q;
        }

        public virtual void SetCharset(string q)
        {
			internalState.uf( q );
		}

        public virtual string GetCharset()
        {
			String q = internalState.uZ();
			return q;
		}

        /// <summary>
        /// A null argument clears the pending error. Otherwise only the first error is kept until
        /// it is cleared, and an exception that is not an ExceptionFormatter is wrapped in one.
        /// </summary>
        public virtual void SetError(System.Exception q)
        {
            if (q == null)
            {
                pendingError = null;
            }
            else if (pendingError == null)
            {
                pendingError = (q is ExceptionFormatter) ? (ExceptionFormatter)q : new ExceptionFormatter(q);
            }
        }

        /// <summary>
        /// At most one error leaves per call. pendingError is thrown first and cleared in finally,
        /// so deferredError is thrown only by a later call that finds no pending error.
        /// </summary>
        protected internal void ThrowPendingErrors()
        {
            if( pendingError !=  null )
            {
                try
                {
                    throw pendingError;
                }
                finally
                {
                    pendingError = null;
                }
            }

            if( deferredError !=  null )
            {
                try
                {
                    throw deferredError;
                }
                finally
                {
                    deferredError = null;
                }
            }
        }

        /// <summary>
        /// Every known name follows one shape. When q.ux() holds, the current value is returned as
        /// text, for example "True" for a bool flag. Otherwise a value from q replaces it and the
        /// empty string is returned. "charset" and "encoding" share one setting, and any other name
        /// throws code 202.
        /// </summary>
        protected internal virtual string ApplyConfig(ConfigReader q)
        {
            if(q.uL("UsePlatformSecurityAPI"))
			{
				if( q.ux() )
				{
                    return (emptyString + UsePlatformSecurityApi);
				}
				UsePlatformSecurityApi = q.NN();
				return emptyString;
			}
			else if( q.uL("UseFIPSCompliantAPI") )
			{
				if( q.ux() )
				{
                    return (emptyString + UseFipsCompliantApi);
				}
				UseFipsCompliantApi = q.NN();
				return emptyString;
			}
			else if( q.uL( "charset" ) || q.uL( "encoding" ) )
			{
				if( q.ux() )
				{
					return GetCharset();
				}
				SetCharset(q.Nu());
				return emptyString;
			}
			else if( q.uL( "charsetmode" ) )
			{
				if( q.ux() )
				{
					return (emptyString + GetCharsetMode());
				}
				SetCharsetMode(q.Nc());
				return emptyString;
			}
            else
            {
                throw new ExceptionFormatter(202, "Unknown config property name \"" + q.uZ() + "\".");
            }
        }

		public string GetConfigValue( string q )
		{
			return ApplyConfig( new ConfigReader(q) );
		}

        /// <summary>
        /// A null error is reported as code 0 with "OK". The overload that receives it does nothing
        /// here.
        /// </summary>
        public void ReportError(ExceptionFormatter q)
        {
            if (q != null)
            {
                ReportError(q.ux(), q.uZ());
            }
            else
            {
                ReportError(0, "OK");
            }
        }

        public virtual void ReportError(int q, string u)
        {
            return;
        }

        public virtual int CompareCase(string q, string u) 
        {
			int a = q.CompareTo(u);
            return a;
        }

		public virtual int CompareCaseInsensitive(string q, string u)
        {
			int a = q.ToLower().CompareTo(u.ToLower());
			return a;
        }

		/// <summary>
		/// Only up to N leading characters take part. For "abcdef", "ab" and N 3, the lengths
		/// become 3 and 2 before the NameMatcher.e results are compared.
		/// </summary>
		public virtual int CompareLeadingChars(string q, string u, int N)
        {
			int a = Math.Min(q.Length, N);
			int c = Math.Min(u.Length, N);
            int L = NameMatcher.e(q, 0, a).CompareTo(NameMatcher.e(u, 0, c));			
			return L;
        }
	} // *** Final of Class ProviderBase ***
}
