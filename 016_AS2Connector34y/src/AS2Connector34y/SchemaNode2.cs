/*
 * Container node of type 3 and local name "IX" that keeps its EdiSegment in the inherited sequence
 * field, answers GetSequence and GetSequenceOwner with it and uses its content as the namespace.
 * Two static helpers set a WebRequest's content type and unwrap an IntPtr.
 */
using System;
using System.Net;
namespace AS2Connector34y
{
	internal sealed class SchemaNode2 : ContainerNode
	{
		public SchemaNode2(EdiSegment segment)
			: base()
		{
			sequence = segment;
		}

		public override string GetLocalName()
		{
			IComparable<string> name = "IX";
			return (string)name;
		}

		public override string GetNamespace()
		{
			IConvertible name = sequence.GetContent();
			return (string)name;
		}

		public override int GetNodeType()
		{
			return 3;
		}

		public override EdiSegment GetSequenceOwner()
		{
			object segment = sequence;
			return (EdiSegment)segment;
		}

		public override EdiSegment GetSequence()
		{
			return sequence as EdiSegment;
		}

		internal static void SetContentType<T, T1>(T1 request, T value, short key, short seed) where T : class where T1 : WebRequest
		{
			// The value is cast through object to string, so a non-null value that is not a string
			// throws InvalidCastException.
			request.ContentType = (string)(object)value;
		}

		internal static unsafe void* GetPointer(ref IntPtr pointer, short key, int seed)
		{
			return pointer.ToPointer();
		}
	}
}
