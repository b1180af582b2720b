/*
 * Builds MIME messages whose parts, made by CreatePart, are AttachmentMessage objects tied to this
 * message; two auto-layout structs hold pending step data and a word array.
 */
using System.Runtime.InteropServices;
using MelmeTro;

namespace QuadeRix
{
internal sealed class RnifRequestHandler : MimeMessage
{
 public RnifRequestHandler ( object a ) : base (null, a)
  {
  }

 protected internal override MimeEntity CreatePart ()
  {
   MimeEntity x;
   x = new AttachmentMessage (false, this);
   return x;
  }

 [StructLayout(LayoutKind.Auto)]
 internal struct PendingState
  {
   internal int StepIndex;
   internal ElementList PendingDocument;
  }

 [StructLayout(LayoutKind.Auto)]
 internal struct UintBuffer
  {
   internal uint[] Words;
  }
}
}
