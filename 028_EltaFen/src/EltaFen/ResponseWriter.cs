/*
 * Writes a context's prepared packet, or an error message, straight to the context's output and
 * flushes it. ProcessResponse and FinishResponse do nothing, so all output comes from WriteBody
 * and WriteError.
 */
using System.IO;

using MelmeTro;
using RSSBus.Config;


namespace EltaFen
{
    sealed internal class ResponseWriter : IResponseWriter, IItemContainer
    {
        public void ProcessResponse(BusContext context, FeedData data)
        {
        }

        public void WriteBody(BusContext context)
        {
            byte[] responseBytes = context.Options.Packet;

            try
            {
                // Nothing is written when the output or the packet is null; an IO failure is
                // rethrown as an RSBException carrying the original message.
                if (context.Source != null && responseBytes != null)
                {
                    context.Source.Write(responseBytes);
                    context.Source.Flush();
                }
            }
            catch(IOException e)
            {
                throw new RSBException("rsb:write_response", "The RSSBus Engine failed to write to the response because of the following error. " + e.Message);
            }
        }

        public void WriteError(BusContext context, RSBException ex)
        {
            try
            {
                if (context.Source != null && ex != null)
                {
                    // The message is prefixed with "ERROR:" and encoded to bytes before writing; a
                    // null exception writes nothing.
                    context.Source.Write(CertificateCodec.EncodeDefaultBytes("ERROR:" + ex.Message));
                    context.Source.Flush();
                }
            }
            catch (IOException e)
            {
                throw new RSBException("rsb:write_response", "The RSSBus Engine failed to write to the response because of the following error. " + e.Message);
            }
        }

        public void FinishResponse(BusContext context)
        {
        }
    }
}
