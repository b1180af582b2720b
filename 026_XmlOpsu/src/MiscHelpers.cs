/*
 * Thin static forwarders to ArrayList.Insert, the HttpWebRequest Accept header setter and the SSL
 * filter's SaveExtra, which receives the count by reference.
 */
using System.Collections;

namespace XmlOpsu 
{
	internal sealed class MiscHelpers : CertificateSignatureBlock 
	{
		public MiscHelpers() { }
		/// <summary>
		/// ArrayList.Insert accepts an index from 0 through Count. An index equal to Count appends
		/// the item; any other value throws ArgumentOutOfRangeException.
		/// </summary>
		internal static void InsertItem(System.Collections.ArrayList list, int index, 
			object item, int key1, int key2) 
		{
			list.Insert(index, item);
		}
		internal static void SetAccept(System.Net.HttpWebRequest request, string accept, int key1, 
			int key2) 
		{
			request.Accept = accept;
		}
		internal static void SaveExtraData(byte[] buffer, 
			nsoftware.Sys.Internal.Public.SecBuffer[] buffers, ref int count, int key1, 
			int key2) 
		{
			nsoftware.Sys.Internal.Public.SSLSockFilter.SaveExtra(buffer, buffers, ref count);
		}
	}
}
