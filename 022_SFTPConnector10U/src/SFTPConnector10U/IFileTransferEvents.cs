/*
 * Extends ITransferSink with callbacks for reply, prompt, I/O and auth codes, listed files,
 * transfer and session notices, and data blocks.
 */
using System;
namespace SFTPConnector10U {
    public interface IFileTransferEvents : ITransferSink
    {

        void OnReplyCode(int code, string text);
        
        void OnPromptReply(String prompt, int code, String reply);
        
        void AddListedFile(String name, String path, Boolean isDirectory, Int64 size, String modified);

        void OnIoCode(int code, string text);
        
        void OnAuthRequest(int code, String user, String text);
        
        void OnTransferNotice(int code, String source, String target, String text);
        
        void OnSessionNotice(int code, String name, String text);
        
        /// <summary>
        /// cancel is an array, so a handler can set its element and the caller sees the change
        /// after the callback returns.
        /// </summary>
        void OnDataBlock(int direction, String localFile, String remoteFile, Int64 offset, int length, byte[] data, Boolean[] cancel);
    }
}
