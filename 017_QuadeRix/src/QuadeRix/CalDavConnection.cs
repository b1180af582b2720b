using System;

namespace QuadeRix
{
	/// <summary>
	/// The CalDAV client component: a WebDAV connection (DavConnection) that DavSessionWrapper and
	/// StreamAdapter create, with the calendar requests and the event fields on top.
	/// </summary>
	internal class CalDavConnection : DavConnection
	{
		public CalDavConnection(object owner, object context) : base(owner, context)
		{
		}
	}
}
