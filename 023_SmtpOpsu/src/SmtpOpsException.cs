/*
 * Exception for SMTP operations that keeps the SmtpException error code (default -1), serializes
 * it under "code", and unwraps nested SmtpExceptions from the inner chain.
 */
using System;
using MelmeTro;
namespace SmtpOpsu{

internal class SmtpOpsException : System.SystemException
{
	internal static int CountMatches<T0>(T0 a, char c, int d) where T0 : System.Text.RegularExpressions.MatchCollection { return a.Count; }
	
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
		public override void  GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("code", code);
		}
		private static Exception RemoveChainedEx(Exception x)
		{
			// Skips every leading SmtpException layer: an SmtpException wrapping an SmtpException
			// wrapping an IOException yields the IOException, and an all-SMTP chain yields null.
			while (x != null && x is SmtpException)
				x = x.InnerException;
			return x;
		}
		public SmtpOpsException() : base (){}
		internal SmtpOpsException(SmtpException ex):this(ex.GetDescription(), ex) {}
		public SmtpOpsException(String message, Exception ex):base (message, RemoveChainedEx(ex)){
            if (ex != null && ex is SmtpException) {
				code = ((SmtpException)ex).GetErrorCode ();
			}
		}
		
		private int code = -1;
}
}
