/*
 * Exception type for connection failures on a feed, built on RSBException, that can wrap an
 * existing RSBException, plus a helper that looks up a text encoding by name.
 */
using MelmeTro; 
using MelmeTro.FeedOps; 

namespace EltaFen 
{ 
	internal sealed class ConnectException : RSBException 
	{ 
		internal ConnectException(string message, string feedDescription) : base(message, feedDescription) {} 
		internal ConnectException(string message, string feedDescription, string details) : base(message, feedDescription, details) {} 
		/// <summary>
		/// Keeps the wrapped exception's details through GetDetails.
		/// </summary>
		internal ConnectException(RSBException exception) : base(Union.A<RSBException>(exception, 676, 740), ProxyChannel.GetErrorMessage<RSBException>(exception, 969, 924), exception.GetDetails()) {} 
		internal static System.Text.Encoding GetEncoding<T0>(T0 e, char d, char f) where T0 : class 
		{ 
			// Throws InvalidCastException unless e is a string at runtime.
			return System.Text.Encoding.GetEncoding((string)(object)e); 
		} 
	} 
} 
