/*
 * Declares the same twelve callback signatures as IListingSink; since neither inherits the other,
 * a value typed as one cannot be used where the other is expected unless its class implements
 * both.
 */
using System;
namespace SFTPConnector10U {
    public interface IRemoteOps
    {
        void OnWriteBytes(Byte[] data);

        void OnWriteText(string text);

        void OnRename(String source, String target, String flags, Boolean overwrite);
        
        void OnMakeDirectory(String path);

        void WriteValue(int code, String value);
        
        void OnSetAttributes(String path, String[] attributes);
        
        void OnRemove(String path);

        void OnOpenHandle(string path);

        void OnClose(String path);
        
        void OnLink(String source, String target);

        void OnCopy(String source, string target, string flags, Boolean overwrite);

        void OnSymlink(String source, String target);
    }
}
