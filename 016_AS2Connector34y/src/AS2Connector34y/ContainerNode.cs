/*
 * Keeps an ordered, doubly linked list of child nodes for the tree types derived from it. The
 * inherited owner field is the head (returned by GetParent), tail is the last node (GetLastChild)
 * and revision is the count. AttachTo appends after the tail, and on an empty list it falls
 * through to Prepend, which makes the node both head and tail.
 */
using System.Security.Cryptography.X509Certificates;
namespace AS2Connector34y
{
	internal class ContainerNode : NodeBase
	{
		private EdiBuilder.ByteSource tail;

		internal EdiSegment sequence;

		public ContainerNode()
			: base()
		{
			owner = null;
			tail.Data = null;
			revision = 0;
		}

		public override void Reset()
		{
			base.Reset();
			owner = null;
			tail.Data = null;
			revision = 0;
		}

		public override int GetRevision()
		{
			return revision;
		}

		public override NodeBase GetParent()
		{
			return owner;
		}

		public override NodeBase GetLastChild()
		{
			return tail.Data as NodeBase;
		}

		public override int GetNodeType()
		{
			return 0;
		}

		public override void AttachTo(NodeBase node)
		{
			// Records this container on the child first, so the child's GetNextNode, its '..' step
			// and GetFullPath lead back here.
			node.SetOwner(this);
			InsertAfter(tail.Data as NodeBase, node);
		}

		public override void InsertAt(NodeBase node, int position)
		{
			node.SetOwner(this);
			// Position 1 makes the node the whole list with a count of 1; any other position
			// appends.
			bool flag = position == 1;
			if (flag)
			{
				tail.Data = node;
				owner = node;
				revision = 1;
			}
			else
			{
				AttachTo(node);
			}
		}

		private void InsertAfter(NodeBase previous, NodeBase node)
		{
			revision++;
			// Splicing needs a non-empty list. Example: with children A and B, previous is B, so
			// B's next becomes the node, and because nothing followed B the node becomes the tail.
			bool flag = owner != null && tail.Data != null && previous != null;
			if (flag)
			{
				NodeBase following = previous.GetNextSibling();
				previous.SetFirstChild(node);
				node.SetFirstChild(following);
				flag = following == null;
				if (flag)
				{
					tail.Data = node;
				}
			}
			else
			{
				Prepend(node);
			}
		}

		private void Prepend(NodeBase node)
		{
			NodeBase first = owner;
			bool flag = first == null;
			if (flag)
			{
				tail.Data = node;
				owner = tail.Data as NodeBase;
				node.SetParent(null);
				node.SetFirstChild(null);
			}
			else
			{
				node.SetFirstChild(first);
				node.SetParent(null);
				first.SetParent(node);
				owner = node;
			}
		}

		/// <summary>
		/// Returns the certificate's SerialNumber, which X509Certificate2 gives as a hexadecimal
		/// string.
		/// </summary>
		internal static string GetSerialText<T>(T certificate, char key, int seed) where T : X509Certificate2
		{
			return certificate.SerialNumber;
		}
	}
}
