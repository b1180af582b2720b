using System;
using System.Runtime.CompilerServices;
using App.Archiving;

namespace App.Archiving
{
    internal class SyncBase
    {
        /// <summary>
        /// Empty byte array
        /// </summary>
        public static byte[] EmptyBytes = new byte[0];

        /// <summary>
        /// Empty character array.
        /// </summary>
        public static char[] EmptyChars = new char[0];
        /// <summary>
        /// Empty string used instead of 'null' to avoid <c>NullPointerExceptions</c>.
        /// </summary>
        public static String EmptyString = "";

        /// <summary>
        /// Carriage return.
        /// </summary>
        public static String CarriageReturn = "\r";
        /// <summary>
        /// Line feed.
        /// </summary>
        public static String LineFeed = "\n";
        /// <summary>
        /// Carriage return followed by line feed.
        /// </summary>
        public static String NewLine = CarriageReturn + LineFeed;
        /// <summary>
        /// Separator character.
        /// </summary>
        public static String Separator = ":";

        /// <summary>
        /// Small byte array constant
        /// </summary>
        public static byte[] CrByte = new byte[1];
        /// <summary>
        /// Small byte array constant
        /// </summary>
        public static byte[] LfByte = new byte[1];
        /// <summary>
        /// Small byte array constant
        /// </summary>
        public static byte[] CrLfBytes = new byte[2];
        /// <summary>
        /// Small byte array constant
        /// </summary>
        public static byte[] DoubleCrLfBytes = new byte[4];
        /// <summary>
        /// Whether the framework is Mono
        /// </summary>
        protected static bool IsDotNetRuntime = false;

        /// <summary>
        /// Default line separator.
        /// </summary>
        public static String NewLineDefault;
        /// <summary>
        /// Bytes of the default line separator.
        /// </summary>
        public static byte[] NewLineBytes;
        /// <summary>
        /// Backslash character.
        /// </summary>
        public static String Backslash;

        /// <summary>
        /// Whether to use Platform Security API when it would select the default crypto provider.
        /// </summary>
        public static bool UsePlatformSecurity = true;

        /// <summary>
        /// Whether to use or not to use FIPS compliant crypto provider
        /// </summary>
        public static bool UseFipsCompliant = false;

	    /// <summary>
	    /// Fills the line-ending byte arrays once per process before any instance runs, so every
	    /// reader of CrByte, LfByte, CrLfBytes or DoubleCrLfBytes sees the final values.
	    /// </summary>
	    static SyncBase()
	    {
            CrByte[0] = 13;
            LfByte[0] = 10;
            CrLfBytes[0] = 13;
            CrLfBytes[1] = 10;
            DoubleCrLfBytes[0] = 13;
            DoubleCrLfBytes[1] = 10;
            DoubleCrLfBytes[2] = 13;
            DoubleCrLfBytes[3] = 10;
            NewLineDefault = NewLine;
            // NewLineDefault must already be set here, because its bytes are derived from it;
            // swapping these two lines would pass null.
            NewLineBytes = StringUtil2.js(NewLineDefault);
            Backslash = "\\";
            try
            {
                // Any failure while reading the configuration is swallowed so that a missing or
                // broken config file never stops the type from initializing.
                System.Configuration.ConfigurationSettings.GetConfig("");
            }
            catch (System.Exception)
            {
            }

            // The "Mono.Runtime" type only resolves under Mono; on that runtime IsDotNetRuntime
            // becomes true and platform security is turned off by default.
            bool isMono = (System.Type.GetType("Mono.Runtime") != null);
            if (isMono)
            {
                IsDotNetRuntime = true;
                UsePlatformSecurity = false;
            }


        }

        /// <summary>
        /// Public and unlocked; it is not read or written anywhere in these classes.
        /// </summary>
        public bool IsCanceled = false;
        /// <summary>
        /// Holds the character size mode and charset settings
        /// </summary>
        protected internal ValueBox ResultStore = new ValueBox(false);
        /// <summary>
        /// Last error from this thread
        /// </summary>
        protected internal ProviderException StoredException = null;
        /// <summary>
        /// Last error from callback thread
        /// </summary>
        protected internal ProviderException PendingFault = null;
        /// <summary>
        /// Flag telling that object is disposed
        /// </summary>
        protected internal bool IsDisposed = false;
        /// <summary>
        /// Synchronization object
        /// </summary>
        protected internal object SyncRoot = null;

        /// <summary>
        /// This method is used to initialize object
        /// </summary>
        /// <param name="syncRoot">Synchronization object</param>
        protected internal SyncBase(object syncRoot)
        {
            // The lock object has to be set first, since later calls such as RecordException or
            // ApplyGuiSetting lock on SyncRoot.
            SetSyncRoot(syncRoot);
            // Virtual call from a constructor; an override runs before the derived constructor
            // body, so it must not depend on derived fields being initialized.
            SetCount(GetCodePageFlag());
        }

        /// <summary>
        /// This method is used to change synchronization object
        /// </summary>
        /// <param name="syncRoot">A reference to an object to synchronize on</param>
        public void SetSyncRoot(object syncRoot)
        {
            // A null lock object is rejected with code 202, so Monitor.Enter on SyncRoot never
            // receives null.
            if (syncRoot == null)
            {
                throw new ProviderException(202, "Synchronization object cannot be null.");
            }
            SyncRoot = syncRoot;
        }

        /// <summary>
        /// Returns 1 when the current code page is 932, otherwise 0
        /// </summary>
        protected internal virtual int GetCodePageFlag()
        {
            // Yields 1 for code page 932 and 0 otherwise; this flag is the initial value for the
            // character size mode.
            return (StringUtil2.Km().CodePage == 932) ? 1 : (0);
        }

        /// <summary>
        /// Sets whether GUI is available
        /// </summary>
        /// <param name="value">Whether GUI is available</param>
        public virtual void ApplyGuiSetting(bool value)
        {
        }

        /// <summary>
        /// Sets character size mode to use
        /// </summary>
        /// <param name="value">Character size mode</param>
        public virtual void SetCount(int value)
        {
            ResultStore.jD(value);
        }

        /// <summary>
        /// Returns character size mode currently used
        /// </summary>
        /// <returns>Character size currently used</returns>
        public virtual int GetCount()
        {
            return (ResultStore.q());
        }

        /// <summary>
        /// Sets charset or code page
        /// </summary>
        /// <param name="value">Charset name</param>
        public virtual void SetValue(String value)
        {
            ResultStore.jF(value);
        }

        /// <summary>
        /// Returns charset or code page currently used
        /// </summary>
        /// <returns>Charset name currently used</returns>
        public virtual String GetValue()
        {
            return (ResultStore.f());
        }

        /// <summary>
        /// Sets error value
        /// </summary>
        /// <param name="error">Exception</param>
        public virtual void RecordException(Exception error)
        {
            // Monitor.Enter with lockTaken ensures Exit only runs when the lock was actually
            // acquired, even if Enter throws.
            bool lockTaken = false;
            System.Object lockObject = null;
            try
            {
                lockObject = SyncRoot;
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                // Passing null clears the stored error; a non-null error is kept only when none is
                // stored yet, so the first error wins until it is thrown or cleared.
                if (error == null)
                {
                    StoredException = null;
                }
                else
                {
                    if (StoredException == null)
                    {
                        // Other exception types are wrapped so that ThrowPending always throws a
                        // ProviderException.
                        StoredException = (error is ProviderException) ? ((ProviderException)error) : new ProviderException(error);
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        /// <summary>
        /// Checks if error is set and throws exception
        /// </summary>
        protected internal void ThrowPending()
        {
            bool lockTaken = false;
            System.Object lockObject = null;
            try
            {
                lockObject = SyncRoot;
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                // The finally clears the error while it is thrown, so each stored error is thrown
                // only once; StoredException takes priority, and PendingFault is thrown only on a
                // later call.
                if (StoredException != null)
                {
                    try
                    {
                        throw StoredException;
                    }
                    finally
                    {
                        StoredException = null;
                    }
                }
                if (PendingFault != null)
                {
                    try
                    {
                        throw PendingFault;
                    }
                    finally
                    {
                        PendingFault = null;
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        /// <summary>
        /// This method is used to configure just the base class with parameters as specified in <see cref="ApplyConfigString(String)"/>
        /// </summary>
        /// <param name="config">Parameter</param>
        /// <returns>Current value when the setting is queried, otherwise an empty string.</returns>
        protected internal virtual String ApplyConfig(ConfigReader config)
        {
            // Each branch handles one property; when the reader reports a query, the current value
            // is returned as text instead of being changed.
            if (config.jD("UsePlatformSecurityAPI"))
            {
                if (config.Kj())
                {
                    return SyncBase.EmptyString + UsePlatformSecurity;
                }
                UsePlatformSecurity = config.KA();
            }
            else
            {
                if (config.jD("UseManagedSecurityAPI"))
                {
                    if (config.Kj())
                    {
                        return SyncBase.EmptyString + (!UsePlatformSecurity);
                    }
                    // UseManagedSecurityAPI is the inverse view of UsePlatformSecurity: setting it
                    // true turns platform security off.
                    UsePlatformSecurity = !config.KA();
                }
                else
                {
                    if (config.jD("UseFIPSCompliantAPI"))
                    {
                        if (config.Kj())
                        {
                            return SyncBase.EmptyString + UseFipsCompliant;
                        }
                        UseFipsCompliant = config.KA();
                        // The static flag and the security provider are updated together so both
                        // reflect the same FIPS choice; note these settings are static and affect
                        // all instances.
                        SecurityProvider.jI(UseFipsCompliant);
                    }
                    else
                    {
                        if (config.jD("CryptoProvider"))
                        {
                            if (config.Kj())
                            {
                                return SecurityProvider.jp().jR();
                            }
                            SecurityProvider.jB(config.Ku());
                        }
                        else
                        {
                            // "charset" and "encoding" are two names for the same setting.
                            if (config.jD("charset") || config.jD("encoding"))
                            {
                                if (config.Kj())
                                {
                                    return GetValue();
                                }
                                SetValue(config.KT());
                            }
                            else
                            {
                                if (config.jD("charsetmode"))
                                {
                                    if (config.Kj())
                                    {
                                        return SyncBase.EmptyString + GetCount();
                                    }
                                    SetCount(config.Kw());
                                }
                                else
                                {
                                    // Any name not matched above fails with code 202 and the
                                    // offending name in the message.
                                    throw new ProviderException(202, "Unknown config property name \"" + config.KK() + "\".");
                                }
                            }
                        }
                    }
                }
            }
            // An empty string is returned after any successful set.
            return SyncBase.EmptyString;
        }

        /// <summary>
        /// This method is used to configure this object with parameters e.g. (Property=value).
        /// </summary>
        /// <param name="config">Configuration string</param>
        /// <returns>Result of the configuration</returns>
        public String ApplyConfigString(String config)
        {
            return (ApplyConfig(new ConfigReader(config)));
        }

        /// <summary>
        /// This method is used to report the result of an error, or "OK" when error is null
        /// </summary>
        /// <param name="error">Error or null</param>
        public void ReportError(ProviderException error)
        {
            if (error != null)
            {
                // A null error reports code 0 with "OK"; otherwise the error's code and message
                // are forwarded to OnResult.
                OnResult(error.Km(), error.Kj());
            }
            else
            {
                OnResult(0, "OK");
            }
        }

        /// <summary>
        /// This method is called with the result of every transaction
        /// </summary>
        /// <param name="code">Result code of transaction</param>
        /// <param name="message">Result message</param>
        public virtual void OnResult(int code, String message)
        {
        }

        /// <summary>
        /// Determines the order of two strings in a case-sensitive lexicographic order
        /// </summary>
        /// <param name="first">First string</param>
        /// <param name="second">Second string</param>
        /// <returns>Comparation result</returns>
        public virtual int CompareCase(String first, String second)
        {
            // Throws if first is null; a null second sorts before any string.
            return (first.CompareTo(second));
        }

        /// <summary>
        /// Determines the order of two strings in a case-insensitive lexicographic order
        /// </summary>
        /// <param name="first">First string</param>
        /// <param name="second">Second string</param>
        /// <returns>Comparation result</returns>
        public virtual int CompareIgnoreCase(String first, String second)
        {
            // ToLower uses the current culture, so the order can differ between cultures.
            return (first.ToLower().CompareTo(second.ToLower()));
        }

        /// <summary>
        /// Determines the order of two strings in a case-sensitive lexicographic order
        /// </summary>
        /// <param name="first">First string</param>
        /// <param name="second">Second string</param>
        /// <param name="length">Up to this index</param>
        public virtual int CompareFirstChars(String first, String second, int length)
        {
            // Each side is cut to at most length characters, so shorter strings are compared
            // whole; for "abcdef" and "abcxyz" with length 3, both become "abc" and the result is
            // 0.
            int firstLength = System.Math.Min(first.Length, length);
            int secondLength = System.Math.Min(second.Length, length);
            int result = StringUtil2.E(first, 0, firstLength).CompareTo(StringUtil2.E(second, 0, secondLength));
            return result;
        }
    }

}
