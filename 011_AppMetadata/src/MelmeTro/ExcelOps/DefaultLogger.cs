/*
 * Writes log messages to a file through Utility.WriteEncodedFile, doing nothing when no file name
 * is set and writing an empty string for a null message. Any write exception is rethrown as
 * CalcException with CalcEngine.OperationCode121 and the original exception's message.
 */
using System;
using App.Metadata;

namespace MelmeTro.ExcelOps
{
	namespace calc
	{
		public class DefaultLogger : CalcOptions
		{
			private string logFile;
			private RSBContext context = null;

			public DefaultLogger(RSBContext ctx, string logfile)
			{
				context = ctx;
				logFile = logfile;
			}

			public void Log(string message)
			{
				if (((logFile == null) || (logFile.Length <= 0)))
				{
					return;
				}
				if (message == null)
				{
					message = "";
				}
				try
				{
					Utility.WriteEncodedFile(context, message, logFile, true);
				}
				catch (Exception exception)
				{
					throw new CalcException(CalcEngine.OperationCode121, Utility.GetExceptionMessage(exception));
				}
			}
		}
	}
}
