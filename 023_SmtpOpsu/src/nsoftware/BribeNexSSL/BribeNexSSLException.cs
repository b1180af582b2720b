/*
 * Exception carrying an integer code, taken from an inner SmtpOpsW.bp when one is supplied; it
 * serializes that code and drops leading bp wrappers from its inner-exception chain.
 */
using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace nsoftware.BribeNexSSL {
[Serializable]
internal class BribeNexSSLException: SystemException
{
  [SecurityPermission(SecurityAction.Demand, SerializationFormatter=true)]
  public override void GetObjectData(SerializationInfo info, StreamingContext context)
  {
    base.GetObjectData(info,context);
    info.AddValue("code",this.code);
  }
  
  /// <summary>
  /// Walks InnerException past every consecutive SmtpOpsW.bp, returning the first other exception
  /// or null.
  /// </summary>
  private static Exception UnwrapInner(Exception inner)
  {
    while (inner != null && inner is SmtpOpsW.bp)
      inner = inner.InnerException;
    return inner;
  }
  
  /// <summary>
  /// Stays -1 unless the constructor receives a SmtpOpsW.bp.
  /// </summary>
  private int code = -1;

  public BribeNexSSLException(): base() { }

  internal BribeNexSSLException(SmtpOpsW.bp error): this(error.Eg(), error) { }
  
  public BribeNexSSLException(string message, Exception inner): base(message,UnwrapInner(inner))
  {
    if (inner != null && inner is SmtpOpsW.bp)
      this.code = ((SmtpOpsW.bp)inner).Eh();
  }
}
}
