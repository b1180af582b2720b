/*
 * Acts as the terminal event sink that writes out the finished response. Begin sends Response.Body
 * to Output and flushes, Fail writes the error text as UTF-8 after an "ERROR:" marker, and Raise
 * and Finish do nothing. Both writing methods skip writing when Output or their payload is null,
 * and they rethrow IOExceptions as RSBException.
 */
using MelmeTro;
using System.IO;
namespace App.Archiving
{
	internal sealed class ResponseWriter : IRequestHandler, IEventSink
	{
		public void Raise(RequestProcessor processor, AttributeCollection item)
		{
		}
		public void Begin(RequestProcessor processor)
		{
			byte[] array = processor.Response.Body;
			try
			{
				if (processor.Output != null && array != null)
				{
					processor.Output.Write(array);
					processor.Output.Flush();
				}
			}
			catch (IOException ex)
			{
				throw new RSBException("mirorel:write_response", "The MelmeTro Engine failed to write to the response because of the following error. " + ExceptionFormatter.Format(ex));
			}
		}
		public void Fail(RequestProcessor processor, RSBException error)
		{
			try
			{
				if (processor.Output != null && error != null)
				{
					processor.Output.Write(EncodingUtils.GetUtf8Bytes("ERROR:" + ExceptionFormatter.Format(error)));
					processor.Output.Flush();
				}
			}
			catch (IOException ex)
			{
				throw new RSBException("mirorel:write_response", "The MelmeTro Engine failed to write to the response because of the following error. " + ExceptionFormatter.Format(ex));
			}
		}
		public void Finish(RequestProcessor processor)
		{
		}
	}
}
