/*
 * A text-valued element with no behaviour of its own. SafeBagCodec decodes one and compares its
 * text with known identifiers.
 */
using System.Runtime.InteropServices;

namespace SyleNia
{
    internal sealed class SystemHelpers : AsnTextElement {
        public SystemHelpers() {
        }
        [StructLayout(LayoutKind.Auto)]
        internal struct HeaderState {
            internal ILogSink Store;
            internal string Label;
            internal bool IsPresent;
            internal int Length;
            internal bool IsCritical;
        }
    }
}
