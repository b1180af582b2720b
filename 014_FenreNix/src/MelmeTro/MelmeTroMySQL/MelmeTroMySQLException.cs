/*
 * Wraps database errors in a serializable exception that keeps a numeric error code, which stays
 * -1 unless a MySQLException supplied one and travels through serialization under the key "code".
 */
using System;
using System.Runtime.Serialization;
using MelmeTroMySQLShared;
using System.Security.Permissions;

namespace MelmeTro.MelmeTroMySQL {

[Serializable]
public class MelmeTroMySQLException:SystemException
{
	private int _code = -1;

	protected MelmeTroMySQLException(SerializationInfo info, StreamingContext context):base(info, context)
	{
				_code = (int)info.GetValue("code", typeof(int));
			}

	[SecurityPermission(SecurityAction.Demand, SerializationFormatter=true)]
	public override void GetObjectData(SerializationInfo info, StreamingContext context)
	{
				base.GetObjectData(info, context);
		info.AddValue("code", _code);
			}

	private static Exception UnwrapInnerException(Exception exception)
	{
				// Strips each nested MySQLException layer, so the stored inner exception is the
				// first other cause, or null if the chain ends.
				while (exception != null && exception is MySQLException)
			exception = exception.InnerException;
		return exception;
	}

	public MelmeTroMySQLException()
	{
			}

	public MelmeTroMySQLException(string message):this(message, null)
	{
			}

	 internal MelmeTroMySQLException(MySQLException innerException):this(innerException.Message, innerException)
	{
			}

	public MelmeTroMySQLException(string message, Exception innerException):base(message, UnwrapInnerException(innerException))
	{
				// The code is read from the argument before unwrapping, so the outermost
				// MySQLException's code is kept.
				if (innerException != null && innerException is MySQLException)
			_code = ((MySQLException)innerException).GetErrorCode();
			}

	public int Code
	{
		 get {
						return _code;
					}
	}

	public int GetErrorCode()
	{
				return _code;
			}

}

} // MelmeTro.MelmeTroMySQL
