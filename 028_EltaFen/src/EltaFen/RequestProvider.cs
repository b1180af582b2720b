/*
 * Exposes the incoming HTTP request under "_request" through the Channel obtained from
 * slot.State.qD(). An optional prefix before the first colon picks the source: no prefix gives a
 * direct lookup or the body, and the others are "qstring"/"querystring", "form", "server", plus
 * "auth" and "other", which serve one fixed attribute each. GetEmptyList enumerates query, form
 * and server names with their prefixes, plus "body". SetAttr accepts only "transfer", and WithKey
 * returns a fresh provider without storing the key.
 */
using MelmeTro;
using System.Collections;

using System.IO;


namespace EltaFen
{
	internal sealed class RequestProvider : AttributeAccessor
	{
		public const string ProviderName = "_request";
		
		
		private EncodingOutputStream.StateSlot slot;
		
		public RequestProvider()
		{
			slot.State = null;
			slot.State = SessionHost.W();
			
			DynamicTempName = ProviderName;
		}
		
		
		public override FeedData WithKey(string key, bool flag)
		{
			object provider = new RequestProvider();
			
			object b = provider as RequestProvider;
			
			return (FeedData)b;
		}
		
		
		
		/// <summary>
		/// Unknown prefixes, a null state and unmatched auth/other attributes all give null. So
		/// does any lookup result that is not a string, because of the final as-cast.
		/// </summary>
		public override string GetAttr(string name, bool flag)
		{
			string prefix = "";
			string attribute = name;
			
			object result = null;
			
			int i = ItemFilter.IndexOfChar<string>(name, ':', 54, 60);
			if (i != -1)
			{
				prefix = ValueConverter.G(ByteConverter.SubstringRange(name, 0, i));
				attribute = ByteConverter.SubstringFrom(name, i + 1);
			}
			
			if (slot.State != null)
			{
				object request = slot.State.qD();
				if (S3FileService.S3Location.StringEquals<string, string>(prefix, "", 650, 752))
				{
					// The body check tests the whole name, and read failures surface as an
					// RSBException tagged "_request.body".
					if (ValueConverter.i(name, "body"))
					{
						try
						{
							return (string)((Channel)request).qV();
						}
						catch (IOException e)
						{
							throw new RSBException("_request.body", EventDispatcher.JoinPair<string, string>("Could not read request body.", ArchiveException.k(e), 658, 726));
						}
					}
					result = ((Channel)request).Tq(attribute);
				}
				else if (S3FileService.S3Location.StringEquals<string, string>(prefix, "qstring", 421, 479) || S3FileService.S3Location.StringEquals<string, string>(prefix, "querystring", 855, 813))
				{
					result = ((Channel)request).Tx(attribute);
				}
				else if (S3FileService.S3Location.StringEquals<string, string>(prefix, "form", 40, 82))
				{
					result = ((Channel)request).TD(attribute);
				}
				else if (S3FileService.S3Location.StringEquals<string, string>(prefix, "server", 811, 849))
				{
					result = ((Channel)request).Tl(attribute);
				}
				else if (S3FileService.S3Location.StringEquals<string, string>(prefix, "auth", 976, 938))
				{
					if (ValueConverter.i(attribute, "isauthenticated"))
					{
						// The authentication flag is turned into text by concatenating it with "".
						result = RandomAccessFile.ConcatStrings<object, object>("", ((Channel)request).qI(), 'ǧ', 457);
					}
				}
				else if (S3FileService.S3Location.StringEquals<string, string>(prefix, "other", 929, 987))
				{
					if (ValueConverter.i(attribute, "applicationpath"))
					{
						result = string.Concat("", ((Channel)request).qh());
						
					}
				}
			}
			
			return result as string;
		}
		
		
		
		public override ObjectList GetEmptyList(string filter, bool flag)
		{
			if (filter == null)
				filter = "*";
			
			
			ObjectList a = new ObjectList();
			
			object c = "";
			
			string[] d = {"body"};
			
			if (slot.State != null)
			{
				// Each query-string name is listed as "qstring:name", e.g. "qstring:id"; form and
				// server names follow with their own prefixes, and only filter is applied.
				foreach (object z in ((Channel)slot.State.qD()).Ty())
				{
					c = EventDispatcher.JoinPair<string, string>("qstring:", (string)z, 483, 423);
					if (WildcardMatcher2.MatchCore(c as string, filter))
					{
						ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(a, (string)c, 694, 688);
					}
				}
				foreach (string field in ((Channel)slot.State.qD()).TS())
				{
					c = EventDispatcher.JoinPair<string, string>("form:", field, 431, 491);
					if (WildcardMatcher2.MatchCore(c as string, filter))
					{
						ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(a, (string)c, 822, 816);
					}
				}
				foreach (string variable in ((Channel)slot.State.qD()).qw())
				{
					c = EventDispatcher.JoinPair<string, string>("server:", variable, 411, 479);
					if (WildcardMatcher2.MatchCore(c as string, filter))
					{
						ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(a, (string)c, 105, 111);
					}
				}
				// "body" is listed last, without a prefix, and only when state exists.
				foreach (string extra in d)
				{
					if (WildcardMatcher2.MatchCore(extra, filter))
					{
						ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(a, extra, 429, 427);
					}
				}
			}
			
			return (ObjectList)a;
		}
		
		
		public override void SetAttr(string name, string value)
		{
			string prefix = "";
			string attribute = name;
			
			int i = ItemFilter.IndexOfChar<string>(name, ':', 80, 90);
			if (i != -1)
			{
				prefix = ObjectStack.ToLowerText<string>(ByteConverter.SubstringRange(name, 0, i), 674, 671);
				attribute = ByteConverter.SubstringFrom(name, i + 1);
			}
			
			
			// Only the attribute part is compared, so "transfer" works with any prefix. Every
			// other name throws, while a null state makes transfer do nothing.
			if (S3FileService.S3Location.StringEquals<string, string>(attribute, "transfer", 664, 738))
			{
				if (slot.State != null)
				{
					slot.State.qD().Tj(value);
				}
			}
			else
			{
				throw new RSBException("rsb:item", "You cannot set this attribute of the http request.");
			}

		}
	}
}
