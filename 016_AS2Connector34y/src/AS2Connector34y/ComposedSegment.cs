/*
 * An abstract Asn1Node that holds child nodes in a SegmentArrayList and sets u to 49 in its
 * constructor. Children come either from Append or from DecodeContents, which asks the subclass's
 * CreateSegment for each new child. Decoding can stop partway: when a child's ahk is still false
 * after oc, DecodeContents returns, and a later call resumes that same last child.
 * CheckEndOfContent decides when this node's own ahk is set. When d is set, that happens on a pair
 * of zero values from V. Otherwise it happens once the child lengths summed in K reach r.
 */
using System.Collections;

namespace AS2Connector34y
{
    internal abstract class ComposedSegment : Asn1Node
    {
        private int K = 0;

        internal SegmentArrayList items = new SegmentArrayList();

        public abstract override void WriteSegment(DerCodec output);

        protected internal abstract Asn1Node CreateSegment();

        public ComposedSegment()
        {
            this.u = 49;
        }

        public void Append(Asn1Node node)
        {
            nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(items, node, 331, 312);
        }

        public int ItemCount()
        {
            int count = items.CountItems();
            return count;
        }

        public Asn1Node GetItem(int index)
        {
            object obj = (Asn1Node)items.Get(index);
            return (Asn1Node)obj;
        }

        protected internal override int DecodeContents(byte[] data, int offset)
        {
            while (!this.ahk)
            {
                int count = items.CountItems();
                Asn1Node current;
                // A new child is created when the list is empty or the last child already has ahk
                // set; otherwise the unfinished last child is resumed where it stopped.
                if (count <= 0 || this.GetItem(count - 1).ahk)
                {
                    current = this.CreateSegment();
                    nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(items, current, 200, 187);
                }
                else
                {
                    current = this.GetItem(count - 1);
                }
                current.D(false);
                offset = current.oc(data, offset);
                if (!current.ahk)
                {
                    return offset;
                }
                current.b();
                offset = this.CheckEndOfContent(current.H + current.r, data, offset);
            }
            return offset;
        }

        protected internal int CheckEndOfContent(int length, byte[] data, int offset)
        {
            this.K += length;
            if (this.d)
            {
                if (data.Length > offset + 1 && this.V(data, offset) == 0 && this.V(data, offset + 1) == 0)
                {
                    this.ahk = true;
                    offset += 2;
                }
            }
            else if (this.K >= this.r)
            {
                this.ahk = true;
            }
            return offset;
        }
    }
}
