/*
 * Sets a web request's content type, but only when the two key arguments XOR to 86; otherwise
 * nothing changes.
 */
using System.Net;

namespace FenreNix
{
	internal sealed class ContentTypeWriter
	{
		public bool IsPending;

		internal static void ApplyContentType<_E0, _E1>(_E0 request, _E1 contentType, int keyA, char keyB) where _E0 : WebRequest where _E1 : class
		{
			if ((keyB ^ keyA) - 86 != 0)
			{
				return;
			}
			request.ContentType = (string)(object)contentType;
		}
	}
}
