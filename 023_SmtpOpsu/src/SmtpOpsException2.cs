/*
 * Exception for this operation's errors, built on RSBException with an empty first argument; the
 * second constructor keeps the inner exception as the cause. HasKey checks only whether the
 * Hashtable contains the key.
 */
using MelmeTro;
using System;
using System.Collections;

namespace SmtpOpsu
{
	public class SmtpOpsException2 : MelmeTro.RSBException
	{
		public SmtpOpsException2(String a) : base("", a) 
		{
		}

		public SmtpOpsException2(System.Exception a) : base("", CryptoHelper.GetExceptionMessage<System.Exception>(a, 337, 310), a)
		{
		}

		internal static bool HasKey<T0, T1>(T0 a, T1 b, int c, int d) where T0 : Hashtable
		{
			return a.ContainsKey(b);
		}

	}

}
