/*
 * Carries formatter errors as an RSBException, given a message directly or one derived from a
 * wrapped inner exception.
 */
using System;
namespace Formattersu
{
	public class FormatterException : MelmeTro.RSBException
	{
		public FormatterException(string message): base("", message)
		{
		}
		public FormatterException(System.Exception innerException): base("", MelmeTro.Formatters.replace.GetExceptionMessage<System.Exception>(innerException, '\u0378', '͋'), innerException)
		{
		}
	}
}
