/*
 * Extends ITransferSink with callbacks for reply, prompt and I/O codes, errors, messages, lines,
 * named data, payloads and an end notice, plus signed and verify callbacks that pass an accept
 * array.
 */
using System;
namespace SFTPConnector10U {
    public interface IFileSink : ITransferSink
    {

        void OnReplyCode(int code, String text);
        
        void OnPromptReply(String prompt, int code, String reply);

        void OnIoCode(int code, string text);
        
        void OnError(int code, String text);
        
        void OnMessage(String text);
        
        void OnData(String name, Byte[] data);
        
        /// <summary>
        /// Because accept is an array, a handler can set its elements and the caller reads the
        /// change after the call returns; OnVerify uses the same pattern.
        /// </summary>
        void OnSigned(String name, String value, Byte[] data, Boolean[] accept);

        void OnLine(string text);

        void OnVerify(String name, String value, Byte[] data, Boolean[] accept);
        
        void OnPayload(String name, String value, Byte[] data);
        
        void OnEnd(String text);
    }
}
