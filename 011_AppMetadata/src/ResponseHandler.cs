using System;
using Microsoft.ReportingServices.DataProcessing;
using MelmeTro;

namespace App.Metadata
{
    /// <summary>
    /// Handler that writes the prepared payload straight to the response
    /// without changing it.
    /// </summary>
    sealed internal class ResponseHandler : HandlerBase, IItemWriter
    {
        /// <summary>
        /// Single items are not written by this handler.
        /// </summary>
        public void Process(RequestContext curCtx, RsbItem outValue)
        {
        }

        /// <summary>
        /// Writes a byte buffer of data to the response.
        /// </summary>
        public void WriteBody(RequestContext curCtx)
        {
            // The payload is written as one buffer; when either the stream or the payload is null
            // nothing is written and no error is raised.
            byte[] buf = curCtx.outputOptions.Payload;

            try
            {
                if (curCtx.responseStream != null && buf != null)
                {
                    curCtx.responseStream.Write(buf);
                    curCtx.responseStream.Flush();
                }
            }
            catch (System.IO.IOException ex)
            {
                // Only IO failures are wrapped into an engine error; any other exception from the
                // stream passes through unchanged.
                throw new RSBException("rsb:write_response", "The MelmeTro Engine failed to write to the response because of the following error. " + ExceptionFormatter.uL(ex));
            }
        }

        /// <summary>
        /// Writes an exception to the response.
        /// </summary>
        public void WriteError(RequestContext curCtx, RSBException ex)
        {
            try
            {
                if (curCtx.responseStream != null && ex != null)
                {
                    // The error text is prefixed with "ERROR:" so a reader of the raw response can
                    // tell it apart from a normal payload.
                    curCtx.responseStream.Write(NameMatcher.ue("ERROR:" + ExceptionFormatter.uL(ex)));
                    curCtx.responseStream.Flush();
                }
            }
            catch (System.IO.IOException ex2)
            {
                // A failure while reporting an error is raised as a new write error, so the
                // original exception is not rethrown.
                throw new RSBException("rsb:write_response", "The MelmeTro Engine failed to write to the response because of the following error. " + ExceptionFormatter.uL(ex2));
            }
        }

        /// <summary>
        /// Finishes the response; nothing is left to do.
        /// </summary>
        public void Finish(RequestContext curCtx)
        {

        }
    }
}
