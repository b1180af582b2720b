using System;

namespace shared30l
{

	/// <summary>
	/// Contains information about an HTTP header
	/// </summary>
	internal sealed class NameValuePair3 : CertificateBase
	{
		/// <summary>
		/// Instantiate the header instance
		/// </summary>
		public NameValuePair3() : this ( "", "" )
		{

		}
		private string headerName = "";
		private string headerValue = "";

		/// <summary>
		/// Instantiate the header instance
		/// </summary>
		/// <param name="name">A string header name.</param>
		/// <param name="value">A string header value.</param>
		public NameValuePair3 ( string name, string value )
		{
			headerName = name;
			headerValue = value;
		}

		/// <summary>
		/// Sets the header name.
		/// </summary>
		/// <param name="name">A string header name.</param>
		public void SetName ( string name )
		{
			headerName = name;
		}

		/// <summary>
		/// Gets the header name.
		/// </summary>
		/// <returns>A string header name.</returns>
		public string GetName()
		{
			string result = headerName;
			return result;
		}

		/// <summary>
		/// Sets the value of the header.
		/// </summary>
		/// <param name="value">A string header value.</param>
		public void SetValue ( string value )
		{
			headerValue = value;
		}

		/// <summary>
		/// Gets the value of the header.
		/// </summary>
		/// <returns>A string header value.</returns>
		public string GetValue()
		{
			string result = headerValue;
			return result;
		}

		/// <summary>
		/// Appends text to the value of the header, separated by a space.
		/// </summary>
		/// <param name="value">A string header value.</param>
		public void AppendValue ( string value )
		{
			// The space is only inserted when a value already exists, so appending to an empty
			// value adds no leading space.
			if ( StringChecks.e ( headerValue, 944, 979 ) > 0 )
			{
				headerValue = CryptoParameters.ConcatStrings ( headerValue, " ", 960, 991 );
			}
			headerValue += value;
		}

		/// <summary>
		/// Checks if the provided header name matches this header (case-insensitive)
		/// </summary>
		/// <param name="name">The name to check</param>
		/// <returns>True if the provided name matches the header name, else false</returns>
		public bool MatchesName ( string name )
		{
			// The name comparison is handled by the matcher, so it does not depend on exact case
			// in this class.
			bool result = AttributeNameMatcher.rr ( name, headerName );
			return result;
		}

		// PACKAGE METHODS

		internal static bool AreSameDelegate ( Delegate first, Delegate second, int key1, int key2 )
		{
			return first == second;
		}
	}
}
