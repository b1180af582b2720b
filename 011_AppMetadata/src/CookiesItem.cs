using System;

using MelmeTro;

namespace App.Metadata
{
	/// <summary>
	/// This class represents a read-only RSBItem that acts as a proxy to
	/// any RSBMessage implementation that can expose the RSBMessage.HTTPHEADERS,
	/// RSBMessage.COOKIES, or RSBMessage.ABOUT.
	/// </summary>
	internal sealed class CookiesItem : UnsupportedItem
	{
		public string nameFilter = "*";

		/// <summary>
		/// Request data that belongs to this proxy RSBItem instance.
		/// </summary>
		private ServerPath requestData = null;
		
		/// <summary>
		/// The Data Access Layer class through which to obtain the underlying
		/// cookies of the RSBMessage.
		/// </summary>
		/// <param name="context">The Data Access Layer class.</param>
		public CookiesItem(RequestContext context)
		{
			DynamicTempName = CookiesItem.CookiesTempName;
			requestData = AppContext.Nu();
			this.context = context;
		}
		
		private RequestContext context = null;
		
		/// <summary>
		/// Creates a clone of the COOKIES proxy with the given name filter.
		/// </summary>
		public override RsbItem CopyMatching(string name, bool recurse)
		{
			CookiesItem copy = new CookiesItem(context);
			copy.nameFilter = name;
			RsbItem item = copy;
			return item;
		}
		
		/// <summary>
		/// Gets the string value of a cookie without a namespace prefix.
		/// </summary>
		/// <param name="name">The attribute name.</param>
		/// <param name="recurse">Whether or not to check this element's children.</param>
		/// <returns>The value of the cookie, or an empty string if it is not available.</returns>
		public override string GetAttr(string name, bool recurse)
		{
			string prefix = "";
			string localName = name;
			string value = "";
			int colon = name.IndexOf(":");
			if (colon != -1)
			{
				prefix = StringHelper.L(name, 0, colon).ToLower();
				localName = StringHelper.uS(name, colon + 1);
			}
			// Prefixed names always give "", since cookies are looked up only by their unqualified
			// name.
			if (prefix.Length <= 0)
			{
				// A missing cookie gives "" instead of null, so CountValues on this proxy counts
				// even absent cookies as 1.
				if (requestData.u().u(localName) != null)
				{
					value = requestData.u().u(localName);
				}
			}
			return value;
		}
		
		/// <summary>
		/// Not supported; returns an empty list.
		/// </summary>
		public override ObjectList GetMatchingNames(string name, bool recurse)
		{
			ObjectList names = new ObjectList();
			return names;
		}
		
		/// <summary>
		/// Not supported
		/// </summary>
		public override void SetAttribute(string name, string value)
		{
		}
		
		/// <summary>
		/// The item ID.
		/// </summary>
		public static string CookiesTempName = "_cookies";
	}
}
