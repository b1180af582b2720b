/*
 * Models one cross-reference entry for an object number, in the PDF sense: its type (free, normal
 * or compressed) plus two numeric fields whose meaning depends on that type. It renders the entry
 * three ways: a text record line, a binary row with caller-chosen field widths, and a JSON-like
 * debug string.
 */
using System.Runtime.InteropServices;
using MelmeTro.ScpportOps;

namespace QuadeRix
{
    internal sealed class XRefEntry
    {
        // Fields
        public const int Free = 0;
        public const int Normal = 1;
        public const int Compressed = 2;
        public int ObjectNumber = 0;
        public long Offset = 0L;
        public int Generation = 65535;
        public int EntryType = 1;

        [StructLayout(LayoutKind.Auto)]
        internal struct WordBuffer
        {
            internal uint[] Words;
        }

        // Methods
        public XRefEntry(int objectNumber, long offset, int generation, int entryType)
        {
            this.ObjectNumber = objectNumber;
            Offset = offset;
            Generation = generation;
            EntryType = entryType;
        }

        public bool IsFree()
        {
            return EntryType == 0;
        }

        public bool IsCompressed()
        {
            return EntryType == 2;
        }

        /// <summary>
        /// Joins the offset (width 10), a space, the generation (width 5), a space, then "f" for
        /// free entries or "n" for every other type, compressed included, and ends with CRLF.
        /// </summary>
        public string ToRecordLine()
        {
            return DownloadFile.JoinStrings(new string[] 
			{
				ValueConverter.ToPaddedString(Offset, 10), 
				" ", 
				ValueConverter.ToPaddedString((long)Generation, 5), 
				" ", 
				IsFree() ? "f" : "n", 
				"\r\n"
			}, 840, 887) as string;
        }

        /// <summary>
        /// Appends type, then offset, then generation, each at its given width. A width of zero or
        /// less omits that field, so widths 0, 4, 2 emit only offset and generation.
        /// </summary>
        public byte[] ToBytes(int typeWidth, int offsetWidth, int generationWidth)
        {
            ByteBuffer5 buffer = new ByteBuffer5();
            if (typeWidth > 0)
            {
                buffer.Append(EncodingHelper.GetBigEndianBytes(EntryType, typeWidth));
            }
            if (offsetWidth > 0)
            {
                buffer.Append(EncodingHelper.GetBigEndianBytes(Offset, offsetWidth));
            }
            if (generationWidth > 0)
            {
                buffer.Append(EncodingHelper.GetBigEndianBytes(Generation, generationWidth));
            }
            return (byte[])buffer.ToArray();
        }

        /// <summary>
        /// Labels the two numeric fields by type: a free entry's Offset appears as "next", and a
        /// compressed entry's Offset and Generation appear as "objectStream" and "index".
        /// </summary>
        public override string ToString()
        {
            TextBuffer3 text = new TextBuffer3();
            text.AppendString("{\"objectNumber\": ").AppendObject(this.ObjectNumber);
            if (IsFree())
            {
                text.AppendString(", \"xType\": ").AppendString("\"FREE\"");
                text.AppendString(", \"next\": ").AppendObject(Offset);
                text.AppendString(", \"generation\": ").AppendObject(Generation);
            }
            else
            {
                // Any type other than 0 or 2 falls through to the normal branch.
                if (IsCompressed())
                {
                    text.AppendString(", \"xType\": ").AppendString("\"COMPRESSED\"");
                    text.AppendString(", \"objectStream\": ").AppendObject(Offset);
                    text.AppendString(", \"index\": ").AppendObject(Generation);
                }
                else
                {
                    text.AppendString(", \"xType\": ").AppendString("\"NORMAL\"");
                    text.AppendString(", \"offset\": ").AppendObject(Offset);
                    text.AppendString(", \"generation\": ").AppendObject(Generation);
                }
            }
            text.AppendString("}");
            return (string)text.ToText();
        }
    }

}
