/*
 * Exposes HTTP headers as attributes under "_httpheaders", using the object SessionHost.W()
 * returns at construction. Reads and listings go through SourceValue.qD(), and writes go through
 * SourceValue.qj(). When that object is null, reads return null, listings are empty and header
 * writes are skipped. WithKey copies the provider with a KeyFilter that, together with the filter
 * argument, narrows GetEmptyList.
 */
using MelmeTro;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Web;
namespace EltaFen
{
	internal sealed class HttpHeadersProvider : AttributeAccessor
	{
		public const string ProviderName = "_httpheaders";
		public string KeyFilter;
	
		public HttpHeadersProvider(BusContext conn)
		{
			PrimaryAttributes = null;
			SourceValue = null;
			this.KeyFilter = "*";
			
			PrimaryAttributes = conn;
			
			DynamicTempName = ProviderName;
			SourceValue = SessionHost.W();
		}
		
		
		public override FeedData WithKey(string key, bool flag)
		{
			object provider = new HttpHeadersProvider(PrimaryAttributes);
			
			(provider as HttpHeadersProvider).KeyFilter = key;
			
			object a = (HttpHeadersProvider)provider;
			return (FeedData)a;
		}
		
		
		public override string GetAttr(string name, bool flag)
		{
			object a;
			if (SourceValue != null)
			{
				a = SourceValue.qD().Ty(name);
			}
			else
			{
				a = null;
			}
			return (string)a;
		}
		
		
		public override ObjectList GetEmptyList(string filter, bool flag)
		{
			ObjectList a = new ObjectList();
			if (filter == null)
				filter = "*";
			
			
			if (SourceValue != null)
			{

				foreach (string header in SourceValue.qD().qB())
				{
					// A header is listed only when it matches both patterns; KeyFilter defaults to
					// "*".
					if (WildcardMatcher2.MatchCore(header, filter) && WildcardMatcher2.MatchCore(header, this.KeyFilter))
						ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(a, header, 947, 949);
				}
			}
			
			return (ObjectList)a;
		}
		
		
		public override void SetAttr(string name, string value)
		{
			// A content-type write is also stored in the bus context's Options.v, and is still
			// passed on as a header below.
			if (ObjectStack.ToLowerText<string>(name, 513, 572).Equals("content-type", StringComparison.CurrentCultureIgnoreCase))
			{
				PrimaryAttributes.Options.v = value;
				
			}
			if (SourceValue != null)
				SourceValue.qj().ly(name, value);
		}
		
		
		[StructLayout(LayoutKind.Auto)]
		internal struct HeaderPair
		{
			internal EntryReference name;
			internal EntryReference value;
		}
		
		
		internal sealed class HttpContextHolder
		{
			internal HttpContext context;
		}
		
	}
}
