using System;

namespace QuadeRix
{
	/// <summary>
	/// The exception the public protocol components throw: a ConnectionException from inside a
	/// component reaches the caller as this type, with its message and the inner exception.
	/// </summary>
	public class ClientException : Exception
	{
		internal ClientException(ConnectionException ex) : base(ex.Describe(), ex)
		{
		}
	}
}
