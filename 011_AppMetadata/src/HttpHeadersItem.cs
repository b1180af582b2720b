using System;

using MelmeTro;

namespace App.Metadata
{
	/// <summary>
	/// This class represents a read-only RSBItem that acts as a proxy to
	/// any RSBMessage implementation that can expose the RSBMessage.HTTPHEADERS,
	/// RSBMessage.COOKIES, or RSBMessage.ABOUT.
	/// </summary>
	internal sealed class HttpHeadersItem : UnsupportedItem
	{
		private RequestContext context = null;
		
		/// <summary>
		/// HTTP Request headers that will be returned inside this proxy.
		/// </summary>
		private ServerPath headers = null;
		public string nameFilter = "*";

		/// <summary>
		/// The Data Access Layer class through which to obtain the underlying
		/// HTTPHeaders of the RSBMessage.
		/// </summary>
		/// <param name="context">The Data Access Layer class.</param>
		public HttpHeadersItem(RequestContext context)
		{
			this.context = context;
			// The tag is replaced so that error messages from the base proxy name this item.
			DynamicTempName = HttpHeadersItem.HttpHeadersTempName;
			headers = AppContext.Nu();
		}

		/// <summary>
		/// Creates a clone of the HTTPHEADERS proxy, but only with a subset of
		/// the message headers.
		/// </summary>
		public override RsbItem CopyMatching(string name, bool recurse)
		{
			HttpHeadersItem copy = new HttpHeadersItem(context);
			// The copy shares the context and filters by name instead of copying values.
			copy.nameFilter = name;
			RsbItem item = copy;
			return item;
		}
		
		/// <summary>
		/// Gets the value of the named request header.
		/// </summary>
		public override string GetAttr(string name, bool recurse)
		{
			string value;
			if (headers != null)
			{
				value = headers.u().N(name);
			}
			else
			{
				value = null;
			}
			return value;
		}
		
		/// <summary>
		/// Gets the names of the request headers that match both the selector and the name filter.
		/// </summary>
		public override ObjectList GetMatchingNames(string name, bool recurse)
		{
			if (name == null)
			{
				name = "*";
			}
			ObjectList names = new ObjectList();
			if (headers != null)
			{
				string[] headerNames = headers.u().o();
				for (int i = 0; i < headerNames.Length; i++)
				{
					string header = headerNames[i];
					// A header must match both the selector and the filter set by CopyMatching.
					if (GlobMatcher.uS(header, name) && GlobMatcher.uS(header, nameFilter))
					{
						names.Add((object)header);
					}
				}
			}
			return names;
		}
		
		public override void SetAttribute(string name, string value)
		{
			// Setting Content-Type also updates the output options, with the name compared
			// case-insensitively, besides writing the header.
			if (name.ToLower().Equals("content-type"))
			{
				context.outputOptions.k = value;
			}
			if (headers != null)
			{
				headers.N().q(name, value);
			}
		}
		
		/// <summary>
		/// The tag name of the RSBItem object.
		/// </summary>
		public static string HttpHeadersTempName = "_httpheaders";
	}
}
