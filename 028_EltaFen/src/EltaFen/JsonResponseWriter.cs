/*
 * Builds a JSON document of the form {"items":[...]}, optionally wrapped in parentheses, and sends
 * it to the response in pieces rather than all at once. BeginResponse writes the opening text and
 * sets the attachment file name. Each WriteItem or WriteError call appends one object to the
 * shared text buffer and flushes it through WriteResponseBody. EndResponse closes the array and
 * the outer object. The calls must come in that order, since only the first and last calls write
 * the enclosing brackets, and EscapeJson quotes every name and value.
 */
using System;
using System.Collections;

using MelmeTro;

namespace EltaFen
{
	/// <summary>
	/// Writes items and errors as a JSON document to the response.
	/// </summary>
	internal class JsonResponseWriter : EntryCollection, FeedBase
	{

		public const String JsonContentType
			= "application/json;charset=utf-8";

		private bool      extended = false;
		protected internal TextBuffer writer;
		/// <summary>
		/// Holds the separator written before each object. It is empty before the first item and
		/// becomes ",\n" after WriteItem, so no leading comma appears.
		/// </summary>
		private Utf8StringValue.ContentHolder next;
		internal ObjectList itemList;

		public JsonResponseWriter()
		{
			next = new Utf8StringValue.ContentHolder();
			extended = false;
			next.Content = "";
			writer  = new TextBuffer();
		
		}
		/// <summary>
		/// Writes the item's attribute names and values as JSON pairs. Attributes that fail the
		/// StreamInfo test below are skipped.
		/// </summary>
		private void PumpOverItem(FeedData item)
		{
			ObjectList al = (ObjectList)item.yF(null, false);
			if (al.t() > 0)
			{
				FeedRequest.SortList<System.Collections.ArrayList>(al, 395, 'ǧ');
			}
			for (int i = 0; i < al.t(); i++) 
			{
				String nm = (String)al.v(i);
				Object to = ValueConverter.bj(nm);
				if (!(to is StreamInfo &&
					(((StreamInfo)to).Source == null ||
					!S3FileService.S3Location.StringEquals<string, string>(((StreamInfo)to).Source, "rss", 1008, 906) ||
					!extended)))
					continue;

				if (i > 0)
					writer.Append(",");
				
				writer.Append("\"" + EscapeJson(nm)+"\":");
				
				ObjectList values = (ObjectList)item.yw(nm, true);
				// A single value is written as a plain string. Any other count becomes an array:
				// two values give ["a","b"], and zero values give [].
				if (values.t() == 1)
				{
					writer.Append("\"" + EscapeJson((String) values.v(0))+"\"");
				}
				else
				{
					writer.Append("[");
					for (int ndx = 0; ndx < values.t(); ndx++) 
					{	if (ndx > 0)
						writer.Append(",");
						writer.Append("\"" + EscapeJson((String) values.v(ndx))+"\"");
					}
					writer.Append("]");
				}
			}
		}
	
		public virtual void WriteItem(BusContext ctx, FeedData item) 
		{
			writer.Append(next.Content+"{");
			PumpOverItem(item);

			writer.Append("}");			// finish the element here, and the array at the end
			next.Content = ",\n";
			WriteResponseBody(ctx);				// and write it
		}

		public virtual void EndResponse(BusContext ctx)
		{
			// The addparen option closes the parenthesis that BeginResponse opened.
			if (ValueConverter.X("addparen", ctx.Options)) 
				writer.Append("]})");
			else
				writer.Append("]}");

			WriteResponseBody(ctx);
		}

		protected internal void WriteResponseBody(BusContext ctx)
		{
			try 
			{
				// Converts the buffered text to bytes and sends it when the context has a source.
				// The buffer is then cleared, so each call sends only what was appended since the
				// previous flush. Any failure is rethrown as an RSBException that carries the
				// original error's text.
				byte[] bytes =
					CertificateCodec.EncodeAsciiBytes(AesCounter.FormatValue<object>(writer, 190, 251));

				if (ctx.Source != null)
				{
					ctx.Source.e(bytes);
					ctx.Source.U();
				}
				writer.SetLength(0);
			}
			catch (Exception e)
			{
				 String s = "Unable to write JSON to the response." +
							"The write failed because of the following error." +
							ArchiveException.k(e);
				throw new RSBException("rsb:json_repsonse", s);
			}
		}
	
		public virtual void WriteError(BusContext ctx, RSBException e) 
		{
			writer.Append(next.Content+"{");
			writer.Append("\""+EscapeJson("rsb:ecode") + "\":\"" +
						EscapeJson(MelmeTro.FeedOps.Union.A<RSBException>(e, 468, 404)) +"\",");
			writer.Append("\""+EscapeJson("rsb:emessage") + "\":\"" +
						EscapeJson(ProxyChannel.GetErrorMessage<RSBException>(e, 720, 645))+"\"");
			if (!ValueConverter.b(ContentTypeHandler.GetErrorDetails<RSBException>(e, 'ň', 342)))
				writer.Append(",\"" + EscapeJson("rsb:edetails") + "\":\"" +
						   EscapeJson(ContentTypeHandler.GetErrorDetails<RSBException>(e, 'δ', 938)) + "\"");


			writer.Append("}");			// finish the element here, and the array at the end
			WriteResponseBody(ctx);				// and write it
		}

	 
		protected internal String EscapeJson(String str) 
		{
			String res;
			char b, c='\0';

			// Null or empty input yields an empty string.
			if (str==null || str.Length <= 0) 
			{
				res = "";
			} 
			else 
			{
				TextBuffer sb = new TextBuffer();
				int i;
				int len = str.Length;
		
				for (i = 0;  i < len;  i += 1) 
				{
					// Keeps the previous character so that "</" is written as "<\/", for example
					// "</script>" becomes "<\/script>".
					b = c;
					c = str[i];
					switch (c) 
					{
						case '\\':
						case '"':
							sb.Append('\\');
							sb.Append(c);
							break;
						case '/':
							if (b == '<') 
							{
								sb.Append('\\');
							}
							sb.Append(c);
							break;
						case '\b':
							sb.Append("\\b");
							break;
						case '\t':
							sb.Append("\\t");
							break;
						case '\n':
							sb.Append("\\n");
							break;
						case '\f':
							sb.Append("\\f");
							break;
						case '\r':
							sb.Append("\\r");
							break;
						default:
							if (c < ' ' || (c >= '\u0080' && c < '\u00a0')||
								(c >= '\u2000' && c < '\u2100')) 
							{
								String s = "000" + ValueConverter.bs(CertificateCodec.IntToBytesWidth(c, 4));
								sb.Append("\\u" + s.Substring(s.Length - 4));
							} 
							else 
							{
								sb.Append(c);
							}  
							break;
					}
				}
				
				res = sb.ToString();
			}

			return res;
		}

		/// <summary>
		/// Starts the JSON document and sets the attachment file name from the
		/// title of the current item.
		/// </summary>
		public virtual void BeginResponse(BusContext ctx) 
		{
			// The ex_non_rss option sets the extended flag, which PumpOverItem checks when
			// deciding which attributes to write.
			if (ValueConverter.X("ex_non_rss", ctx.Options))
			{
				extended = true;
			}

			String filename = "rssbus.json";
			
			// The file name comes from the rss:title of the current item, so "News" gives
			// "News.json". Without a title it stays "rssbus.json".
			FeedData l_metadata = ctx.PeekItem() as FeedData;
			String l_s = l_metadata.o("rss:title") as String;
			if (l_s != null) 
			{
				filename = l_s + ".json";
			}
			// The Content-Disposition header is set only when FindItem("") returns an item.
			if (ctx.FindItem("") != null)
			{
				ctx.FindItem("").yO("Content-Disposition",
					"attachment; filename=" + filename);
			}
			
			if (ValueConverter.X("addparen", ctx.Options)) 
			{
				writer.Append("({\"items\":[");
			} 
			else 
			{
				writer.Append("{\"items\":[");
			}
		}
	}
}
