using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web;

namespace FenreNix
{
	internal sealed class MethodResolver
	{
		/// <summary>
		/// Returns null unless keyA XOR keyB equals 115; the name is cast to string, so a
		/// non-string T0 throws.
		/// </summary>
		internal static MethodInfo FindMethod<T0, T1>(T1 type, T0 name, Type[] types, char keyA, int keyB) where T0 : class where T1 : Type
		{
			if ((keyA ^ keyB) != 115)
			{
				return null;
			}
			return type.GetMethod((string)(object)name, types);
		}

		/// <summary>
		/// Returns null unless keyA XOR keyB equals 86; otherwise the request's HTTP verb.
		/// </summary>
		internal static string ReadHttpVerb<T0>(T0 request, short keyA, char keyB) where T0 : HttpWorkerRequest
		{
			if ((keyA ^ keyB) != 86)
			{
				return null;
			}
			return request.GetHttpVerbName();
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct ChannelPair
		{
			internal bool IsActive;
			internal DynamicTree Primary;
			internal HuffmanTree Reader;
			internal HuffmanTree Writer;
		}
	}
}
