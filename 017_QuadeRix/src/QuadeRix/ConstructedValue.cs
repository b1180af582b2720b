/*
 * Base for constructed elements whose content is a run of nested child elements. Subclasses supply
 * CreateChild to make each child and WriteTo to encode. Decoding feeds the buffer to the last
 * unfinished child or to a new one, and UpdateConsumed adds up each finished child's total size
 * against the parent's length. Decoding can stop partway when the buffer runs out and go on in the
 * next call.
 */
using System.Runtime.CompilerServices;

namespace QuadeRix
{
	internal abstract class ConstructedValue : BerElement
	{
		internal ElementList Children;

		public abstract override void WriteTo(BerCodec encoder);

		protected internal abstract BerElement CreateChild();

		public ConstructedValue()
		{
			this.consumedBytes = 0;
			this.Children = new ElementList();
			// 49 is 0x31: universal tag 17 (SET) with the constructed bit.
			this.tag = 49;
		}

		public void AddChild(BerElement child)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(this.Children, child, 244, 145);
		}

		/// <summary>AddChild, as some callers name it.</summary>
		internal void A(BerElement child)
		{
			AddChild(child);
		}

		public int GetChildCount()
		{
			int result = this.Children.GetCount();
			return result;
		}

		public BerElement GetChild(int index)
		{
			object child = this.Children.GetItem(index);
			return (BerElement)child;
		}

		/// <summary>
		/// The last child is resumed if it is unfinished; the resume step relies on a new child
		/// becoming the last entry of Children.
		/// </summary>
		protected internal override int DecodeContent(byte[] buf, int pos)
		{
			while (!this.finished)
			{
				int count = this.Children.GetCount();
				BerElement child;
				if (count > 0 && !this.GetChild(count - 1).finished)
				{
					child = this.GetChild(count - 1);
				}
				else
				{
					// In indefinite form a 00 00 pair where a new child would start closes the set.
					if (this.indefinite && buf.Length > pos + 1 && this.ReadByte(buf, pos) == 0 && this.ReadByte(buf, pos + 1) == 0)
					{
						this.finished = true;
						this.contentLength = this.consumedBytes;
						pos += 2;
						continue;
					}
					child = this.CreateChild();
					SessionHandler.CollectState<System.Collections.ArrayList, object>(this.Children, child, 296, 333);
				}
				// Children skip tag checks and later take the tag actually read, so any child type
				// CreateChild returns is accepted.
				child.SetValidateOnRead(false);
				pos = child.Decode(buf, pos);
				if (!child.finished)
				{
					// The child needs more bytes, so the parent stays unfinished until a later
					// call.
					return pos;
				}
				child.CopyTagFromInput();
				// A child's full size is its header plus its content, plus 2 for the closing 00 00
				// in indefinite form. Example: 02 01 05 adds 2 + 1 = 3.
				pos = this.UpdateConsumed(child.length + child.contentLength + (child.indefinite ? 2 : 0), buf, pos);
			}
			return pos;
		}

		/// <summary>
		/// In definite form the parent finishes once the consumed bytes reach contentLength. In
		/// indefinite form only a 00 00 pair at pos finishes it, and contentLength then becomes the
		/// byte count consumed.
		/// </summary>
		protected internal int UpdateConsumed(int dataLength, byte[] buf, int pos)
		{
			this.consumedBytes += dataLength;
			int result;
			if (this.indefinite)
			{
				if (buf.Length > pos + 1 && this.ReadByte(buf, pos) == 0 && this.ReadByte(buf, pos + 1) == 0)
				{
					this.finished = true;
					this.contentLength = this.consumedBytes;
					pos += 2;
				}
			}
			else if (this.consumedBytes >= this.contentLength)
			{
				this.finished = true;
			}
			result = pos;
			return result;
		}
	}
}
