/*
 * Base ASN.1 element that holds a tag and raw content bytes; subclasses override Encode and
 * DecodeFrom and reuse the tag-check helpers here. GetEncoded runs Encode into a fresh AsnStream
 * and records the byte count. DecodeBytes wraps a byte array in an AsnStream and hands it to
 * DecodeFrom. The base decoder reads the content first, then compares the stream's header with Tag
 * and throws ServiceException code 222 on a mismatch. The region at the end holds small static
 * wrappers over framework calls.
 */
using System;
using System.Collections;

namespace shared30l {
  /// <summary>
  /// This class implements the abstract ASN type
  /// </summary>
  internal class Asn1Object {
    public const int ErrorCode = 222;
    internal int Tag = 5;
    public void SetTag(int tag) { Tag = tag; }
    internal byte[] Content = new byte[0];
    internal bool ValidateTag = true;
    public void SetValidateTag(bool validate) { ValidateTag = validate; }
    internal int EncodedLength = 0;
    internal bool Enabled = true;
    public void SetEnabled(bool enabled) { Enabled = enabled; }
    public bool IsEnabled() { return Enabled; }
    public virtual void Encode(AsnStream stream) {
      stream.WriteRawBytes(Content, Tag);
    }

    public void DecodeBytes(byte[] data) {
      DecodeFrom(new AsnStream(data));
    }

    public virtual void DecodeFrom(AsnStream stream) {
      int header = stream.TryReadRawInt();
      Content = stream.ReadContentBytes();
      // Asn1Untagged turns ValidateTag off and instead takes its tag from the stream after this
      // read.
      if (ValidateTag)
        CheckTagIgnoringClass(stream);
    }

    public byte[] GetEncoded() {
      AsnStream stream = new AsnStream();
      Encode(stream);
      byte[] bytes = stream.BuildBytes();
      // EncodedLength is refreshed on every GetEncoded call from the stream's count taken after
      // BuildBytes.
      EncodedLength = stream.GetBytesWritten();
      return bytes;
    }    

    protected internal void CheckTagIgnoringClass(AsnStream stream) {      
      // Bit 0x20 is cleared on both sides before comparing, so header 0x30 against Tag 0x10 gives
      // 0x10 on both and passes, while header 0x04 against Tag 0x02 throws; the message reports
      // stream.GetTag(), not the masked header.
      int header = stream.GetHeader() & ~0x20;
      if (header != (Tag&~0x20)) {
        throw new ServiceException(222, ObjectConcatenator.ConcatObjects(new object[] { "ASN type mismatch. Expected: ", Tag, " Found: ", stream.GetTag() }, 376, 270));        
      }
    }

    protected internal void CheckTagExact(AsnStream stream) {
      if (stream.GetTag() != Tag) {
        throw new ServiceException(222, ObjectConcatenator.ConcatObjects(new object[] { "ASN type mismatch. Expected: ", Tag, " Found: ", stream.GetTag() }, 150, 224));
      }
    }

    protected internal void ReadTag(AsnStream stream) {
      Tag = stream.GetHeader();
    }
    #region Win32API
    internal static int AddOrIndexOf(System.Collections.ArrayList list, object item, int key1, int key2) {
      // When key1 XOR key2 equals 13 the item is only looked up and its index returned (-1 if
      // absent); any other pair appends it and returns its new index.
      if ((key2 ^ key1) == 13)
        return list.IndexOf(item);
      int index = list.Add(item);
      return index;
    }
        internal static char GetCharAt(string text, int index, int key1, int key2)
        {
            char c = text[index];
            return c;
        }
        internal static void InitializeArray(Array array, RuntimeFieldHandle field, int key1, int key2) {
      System.Runtime.CompilerServices.RuntimeHelpers.InitializeArray(array, field);
    }
        internal static string GetContentType(System.Net.WebRequest request, int key1, int key2) {
            string contentType = request.ContentType;
            return contentType;
        }
        internal static System.Diagnostics.StackFrame GetStackFrame(System.Diagnostics.StackTrace trace, int index, int key1, int key2) {
            System.Diagnostics.StackFrame frame = trace.GetFrame(index);
            return frame;
        }
        #endregion
    }
}
