/*
 * Exposes the HTTP response under "_response" through the object SessionHost.W() returns at
 * construction. Writes go through its qj() side. Reads support only "redirect" and "buffer",
 * whatever the prefix. Writes support a "header:" prefix for response headers, plus the
 * statuscode, statusdescription, redirect, writefile and buffer attributes. Every write is skipped
 * when the state is null. GetEmptyList always lists the same four names.
 */
using MelmeTro;
using EltaFen;
using System;
using System.Collections;

using System.Web;


namespace EltaFen
{
	internal sealed class ResponseProvider : AttributeAccessor
	{
		public const string ProviderName = "_response";
		
		public string Key;
		
		private EncodingOutputStream.StateSlot slot;
		
		public ResponseProvider(BusContext conn)
		{
			this.Key = "*";
			WorkingAttributes = null;
			
			slot.State = null;
			WorkingAttributes = conn;
			slot.State = SessionHost.W();
			
			DynamicTempName = ProviderName;
		}
		
		
		public override FeedData WithKey(string key, bool flag)
		{
			AttributeAccessor provider = new ResponseProvider(WorkingAttributes);
			
			(provider as ResponseProvider).Key = key;
			
			
			object a = (object)provider as ResponseProvider;
			return (FeedData)a;
		}
		
		
		public override string GetAttr(string name, bool flag)
		{
			object prefix = "";
			
			string attribute = name;
			object result = null;
			
			
			int separator = ItemFilter.IndexOfChar<string>(name, ':', 185, 179);
			if (separator != -1)
			{
				prefix = ObjectStack.ToLowerText<string>(ByteConverter.SubstringRange(name, 0, separator), 597, 616);
				attribute = ByteConverter.SubstringFrom(name, separator + 1);
			}
			
			
			// The prefix is not consulted, so "x:redirect" and "redirect" read the same value.
			if (S3FileService.S3Location.StringEquals<string, string>(attribute, "redirect", 340, 302))
			{
				if (slot.State != null)
				{
					result = slot.State.qj().TN();
				}
			}
			else if (S3FileService.S3Location.StringEquals<string, string>(attribute, "buffer", 647, 765))
			{
				if (slot.State != null)
				{
					result = string.Concat("", slot.State.qj().TD());
				}
			}
			
			return (string)result;
		}
		
		
		public override ObjectList GetEmptyList(string filter, bool flag)
		{
			if (filter == null)
				filter = "*";
			
			
			ObjectList list = new ObjectList();
			
			
			
			
			
			
			// The filter argument does not narrow this fixed list.
			string[] names = {"writefile", "header", "redirect", "statuscode"};
			foreach (string entry in names)
			{
				ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(list, entry, 636, 634);
			}
			
			return (ObjectList)list;
		}
		
		
		public override void SetAttr(string name, string value)
		{
			string prefix = "";
			string attribute = name;
			
			int separator = ItemFilter.IndexOfChar<string>(name, ':', 364, 358);
			if (separator != -1)
			{
				prefix = ObjectStack.ToLowerText<string>(ByteConverter.SubstringRange(name, 0, separator), 216, 229);
				attribute = ByteConverter.SubstringFrom(name, separator + 1);
			}
			
			// The header check is separate from the chain below, so "header:statuscode" both sets
			// a header and sets the status code.
			if (S3FileService.S3Location.StringEquals<string, string>(prefix, "header", 530, 616))
			{
				if (slot.State != null)
				{
					slot.State.qj().ly(attribute, value);
				}
			}
			
			if (S3FileService.S3Location.StringEquals<string, string>(attribute, "statuscode", 100, 30))
			{
				if (slot.State != null)
				{
					// The value is parsed as a long and narrowed to int; e.g. "404" sets status
					// 404.
					slot.State.qj().TN((int)UriInfo.ReadAsLong<string>(value, 620, 'ɬ'));
				}
			}
			else if (S3FileService.S3Location.StringEquals<string, string>(attribute, "statusdescription", 611, 537))
			{
				if (slot.State != null)
				{
					slot.State.qj().TM(value);
				}
			}
			else if (S3FileService.S3Location.StringEquals<string, string>(attribute, "redirect", 446, 452))
			{
				if (slot.State != null)
				{
					// An IOException during redirect or writefile is rethrown as an RSBException
					// named after the attribute.
					try
					{
						slot.State.qj().TA(value);
					}
					catch (System.IO.IOException e)
					{
						throw new RSBException("_response.redirect", EventDispatcher.JoinPair<string, string>("Could not redirect.", ArchiveException.k(e), 765, 697));
					}
				}
			}
			else if (S3FileService.S3Location.StringEquals<string, string>(attribute, "writefile", 605, 551))
			{
				if (slot.State != null)
				{
					// writefile first resolves value against the bus context through
					// ValueConverter.dV, then passes the result on as the path.
					object path = ValueConverter.dV(WorkingAttributes, value);
					try
					{
						slot.State.qj().TI(path as string);
					}
					catch (System.IO.IOException e)
					{
						throw new RSBException("_response.writefile", EventDispatcher.JoinPair<string, string>("Could not write the file to response.", ArchiveException.k(e), 219, 159));
					}
				}
			}
			else if (attribute.Equals("buffer"))
			{
				if (slot.State != null)
				{
					// Unlike the other branches, "buffer" is matched with string.Equals, and its
					// value is converted through GetAsBool.
					slot.State.qj().Th(MelmeTro.DortaRo.GetAsBool(value));
				}
			}
			
		}
		
	}
}
