using System;
using System.Data.Common;

using MelmeTro;



namespace SqliteOpsx
{		
// ------------------------------------------------
//	ErrorFactory
// ------------------------------------------------
	/// <summary>
	/// Static class containing utility functions for sqlite operations.
	/// </summary>
	public class ErrorFactory
	{
		/// <summary>
		/// Formats a message with the given arguments.
		/// </summary>
		/// <param name="res"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		private static String FormatMessage( String res, Object[] args )
		{
			String msg = "";
			// An empty or missing format gives an empty message instead of calling String.Format.
			if (!InputHelper.IsNullOrEmpty(res)) msg = String.Format(res,args);
			return msg;
		}
		
		/// <summary>
		/// Returns a message based on a resource name/string format, translated
		/// through the strings resources when another language is used.
		/// </summary>
		/// <param name="strings"></param>
		/// <param name="res"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		public static String FormatMessage( DbOperations.INameResolver strings, String res, Object[] args )
		{
			String theString = res;			
			// Translation is tried only when a language other than the default is set and a
			// strings source is given; otherwise res is used as it is.
			if (strings != null && LANG != DefaultLanguage) theString = strings.Resolve(LANG,theString);
			// args must not be null, as its length is read; with no arguments the text is returned
			// untouched, so braces in it need no escaping.
			if (args.Length > 0) theString = FormatMessage(theString, args);			
			return theString;
		}
		
		/// <summary>
		/// Returns a new MelmeTroException based on a resource name/string format 
		/// that must point to a value in the strings resources file.
		/// </summary>
		/// <param name="strings"></param>
		/// <param name="errCode"></param>
		/// <param name="res"></param>
		/// <param name="args"></param>
		public static RSBException CreateException( DbOperations.INameResolver strings, String errCode, String res, Object[] args  )
		{
			return CreateExceptionWithCause( strings, errCode, res, null, args );
		}
		
		/// <summary>
		/// Returns a new RSBException based on a resource name/string format 
		/// that must point to a value in the strings resources file.
		/// </summary>
		/// <param name="strings"></param>
		/// <param name="errCode"></param>
		/// <param name="res"></param>
		/// <param name="ex"></param>
		/// <param name="args"></param>
		public static RSBException CreateExceptionWithCause( DbOperations.INameResolver strings, String errCode, String res, Exception ex, Object[] args  )
		{
			String theString = FormatMessage(strings, res, args);
			RSBException rbe = new RSBException( errCode, theString, ex ); 
			// Details from the cause are attached only when there is one; the exception still
			// carries the cause even without them.
			if (ex != null) QueryParameter.SetDetails( rbe, InputHelper.ErrorDetails(ex), 766, 719 ); 
			return rbe;
		}
		
		/// <summary>
		/// Language name as defined in strings.xml file of the default lang.
		/// </summary>
		public static String DefaultLanguage = "en";
		
		/// <summary>
		/// Language name as defined in strings.xml file of the japanese.
		/// </summary>
		public static String JapaneseLanguage = "jp";
		/// <summary>
		/// LANG starts as the default language and is never changed here, so messages are not
		/// translated.
		/// </summary>
		private static String LANG = DefaultLanguage;

		// The statements call these with no strings resolver: Format gives the message, Create the
		// exception.
		public static String Format( String res, params Object[] args )
		{
			return FormatMessage( (DbOperations.INameResolver)null, res, args );
		}

		public static RSBException Create( String errCode, String res, params Object[] args )
		{
			return CreateException( null, errCode, res, args );
		}
	}	

	/// <summary>
	/// Wraps sqlite exceptions in a flexible to use type.
	/// </summary>
	public class SqliteUtilityException : RSBException
	{
		/// <summary>
		/// Creates a new instance of a SqliteUtilityException.
		/// </summary>
		/// <param name="msg">Exception message.</param>
		public SqliteUtilityException( String msg ) : base("",msg ){}

		internal static string Concatenate(string first, string second, string third, int key1, int key2)
		{
			return string.Concat(first, second, third);
		}

		internal static System.Text.Encoding GetUtf8Encoding(int key1, int key2)
		{
			return System.Text.Encoding.UTF8;
		}

		internal static byte[] EncodeToBytes(System.Text.Encoding encoding, string text, int key1, int key2)
		{
			return encoding.GetBytes(text);
		}
	}

}
