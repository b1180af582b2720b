/*
 * Maps attributes onto the HTTP session reached through slot.State.qN() under "_session". Reads
 * and writes lower-case the attribute name and throw an RSBException when no session is
 * associated. GetEmptyList returns an empty list in that case instead. Listings match session
 * names against both filter and Key, which WithKey sets on a fresh provider.
 */
using MelmeTro;
using System.Collections;
using System.Web;


namespace EltaFen
{
	internal sealed class SessionProvider : AttributeAccessor
	{
		public const string ProviderName = "_session";
		public string Key;
		private EncodingOutputStream.StateSlot slot;
		
		public SessionProvider()
		{
			Key = "*";
			slot.State = null;
			slot.State = SessionHost.W();
			DynamicTempName = ProviderName;
		}
		
		
		public override FeedData WithKey(string key, bool flag)
		{
			object a = new SessionProvider();
			
			(a as SessionProvider).Key = key;
			
			
			object b = a as SessionProvider;
			return (FeedData)b;
		}
		
		
		public override string GetAttr(string name, bool flag)
		{
			object a = null;
			
			if (slot.State != null && slot.State.qN() != null)
			{
				// Example: reading "UserId" looks up "userid", the same key SetAttr("UserId", ...)
				// stores under.
				a = slot.State.qN().TU(ObjectStack.ToLowerText<string>(name, 582, 635));
			}
			else
			{
				throw new RSBException("rsb:session", "An http session is not associated with the current request.");
			}
			
			return (string)a;
		}
		
		
		
		public override ObjectList GetEmptyList(string filter, bool flag)
		{
			ObjectList a = new ObjectList();
			
			
			if (filter == null)
				filter = "*";
			
			
			if (slot.State != null && slot.State.qN() != null)
			{
				string[] names;
				
				
				names = slot.State.qN().TM();
				for (int b = 0, count = names.Length; b < count; b++)
				{
					// Session names are tested as returned, without lower-casing.
					if (WildcardMatcher2.MatchCore(names[b], filter) && WildcardMatcher2.MatchCore(names[b], Key))
					{
						ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(a, names[b], 764, 762);
					}
				}
				
			}
			
			return (ObjectList)a;
		}
		
		
		public override void SetAttr(string name, string value)
		{
			if (slot.State != null && slot.State.qN() != null)
			{
				slot.State.qN().lT(ObjectStack.ToLowerText<string>(name, 370, 335), value);
			}
			else
			{
				throw new RSBException("rsb:session", "An http session is not associated with the current request.");
			}
		}

	}
}
