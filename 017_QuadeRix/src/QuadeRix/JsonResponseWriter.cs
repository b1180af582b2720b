using System;
using System.Web;
using System.Collections;
using MelmeTro;
namespace QuadeRix
{
	/// <summary>
	/// Create a JSON message based on a message handler's request.
	/// </summary>
	/// 
	internal class JsonResponseWriter : IProgressHandler, IItemReporter
	{
		#region Content Types
		/// <summary>
		/// Standard MIME type for JSON responses.
		/// </summary>
		/// 
		public const string JsonContentType = "application/json;charset=utf-8";
		#endregion

		#region private data members
		private bool excludeNonRss;
		protected internal TextBuilder writer;
		private CDataMySqlProvider.ProviderInfo separator;
		internal OperationInfo dataOperation;
		internal bool isFirstRecord;
		#endregion

		#region Private Methods

		/// <summary>
		/// Write the attributes of an item as JSON members.
		/// </summary>
		/// <param name="v">Item whose attributes are written.</param>
		/// 
		private void WriteValues(ChannelInfo v)
		{
			UntypedList names = (UntypedList)v.FindChildren(null, false);

			if (names.CountItems() > 0)
			{
				BlockWriter.SortList<ArrayList>(names, 31, 43);
			}

			bool written = false;

			for (int index = 0; index < names.CountItems(); index++)
			{
				string tag = (string)names.GetAt(index);
				ColumnReader column = (ColumnReader)RsbUtilities.ParseUri(tag);

				if (column != null && (column.LocalName == null || !TextHelper2.Matches<string, string>(
				 column.LocalName, "rss", 54, 1) || !this.excludeNonRss))
				{
					if (written)
					{
						this.writer.Append(",");
					}

					written = true;

					this.writer.Append(
					 "\"" + 
					 EscapeJson(tag) + "\":"
					);

					UntypedList elements = (UntypedList)v.FindValues(tag, true);

					if (elements.CountItems() == 1)
					{
						this.writer.Append(
						 "\"" + 
						 EscapeJson((string)elements.GetAt(0)) + 
						 "\""
						);
					}
					else
					{
						this.writer.Append("[");

						for (int pos = 0; pos < elements.CountItems(); pos++)
						{
							if (pos != 0)
							{
								this.writer.Append(",");
							}

							this.writer.Append(
							 "\"" + 
							 EscapeJson((string)elements.GetAt(pos)) + "\""
							);
						}

						this.writer.Append("]");
					}
				}
			}
		}
		#endregion

		#region IItemReporter members
		/// <summary>
		/// Write the next item to the response.
		/// </summary>
		/// <param name="hlOp">Current message being processed.</param>
		/// <param name="item">Next item to be written to the response.</param>
		/// 
		public virtual void AddItem(ScriptContext hlOp, ChannelInfo item)
		{
			this.writer.Append(this.separator.Value + "{");
			this.WriteValues(item);
			this.writer.Append("}");
			this.separator.Value = ",\n";
			this.Flush(hlOp);
		}

		/// <summary>
		/// Close the message that signifies the end of the response.
		/// </summary>
		/// <param name="hlOp">Current message being processed.</param>
		/// 
		public virtual void WriteEnd(ScriptContext hlOp)
		{
			if (RsbUtilities.ContainsLine("addparen", hlOp.Format))
			{
				this.writer.Append("]})");
			}
			else
			{
				this.writer.Append("]}");
			}

			this.Flush(hlOp);
		}

		/// <summary>
		/// Write the buffered response to the client.
		/// </summary>
		/// <param name="msg">Current message being processed.</param>
		/// 
		protected internal void Flush(ScriptContext msg)
		{
			try
			{
				byte[] buffer = DataCodec.EncodeDefaultAlt(EdiHelpers.FormatAsString<object>(this.writer, 'Ż', 317));

				if (msg.configSource != null)
				{
					msg.configSource.uOW(buffer);
					msg.configSource.FlushOut();
				}

				this.writer.SetLength(0);
			}
			catch (Exception lpEx)
			{
				throw new RSBException(
				 "rsb:json_repsonse", 
				 "Unable to write JSON to the response." +
				 "The write failed because of the " +
				 "following error." + 
				 ProtocolException.GetMessage(lpEx)
				);
			}
		}
		#endregion
		/// <summary>
		/// Serialize an exception in JSON format, including its code, message and details.
		/// </summary>
		/// <param name="msg">Current message being processed.</param>
		/// <param name="ex">MelmeTro exception to serialize.</param>
		/// 
		public virtual void WriteError(ScriptContext msg, RSBException ex)
		{
			this.writer.Append(this.separator.Value + "{");

			this.writer.Append(
			 "\"" + EscapeJson("rsb:ecode") 
			 + "\":\"" + EscapeJson(ConnectionEventSink2.ComposeErrorText<RSBException>(
			  ex, 326, 328)) + "\","
			);

			this.writer.Append(
			 "\"" + EscapeJson("rsb:emessage") 
			 + "\":\"" + EscapeJson(TarArchiveComponent.GetExceptionMessage<RSBException>(
			  ex, 897, 904)) + "\"");

			if (!RsbUtilities.IsNullOrEmpty(
			 ConnectionEventSink2.ComposeErrorText<RSBException>(ex, 591, 576)))
			{
				this.writer.Append(
				 ",\"" + 
				 EscapeJson("rsb:edetails") 
				 + "\":\"" + EscapeJson(ConnectionEventSink2.ComposeErrorText<RSBException>(
				  ex, 221, 210)) + "\""
				);
			}

			this.writer.Append("}");
			this.Flush(msg);
		}

		/// <summary>
		/// Serialize a value to make it safe for JSON use.
		/// </summary>
		/// <param name="apValue">Source string to be escaped.</param>
		/// <returns>Escaped JSON value.</returns>
		/// 
		protected internal string EscapeJson(string apValue)
		{
			if (apValue == null || EncodeStream.GetStringLength<string>(apValue, 509, 458) <= 0)
			{
				return "";
			}

			char c = '\0';
			char prev;
			TextBuilder bld = new TextBuilder();

			for (int i = 0; i < apValue.Length; i++)
			{
				prev = c;
				c = DotStuffedReader.CharAt<string>(apValue, i, '\u008B', 155);

				switch (c)
				{
				case '"':
				case '\\':
					bld.Append('\\').Append(c);
					break;
				case '/':
					if (prev == '<')
					{
						bld.Append('\\');
					}

					bld.Append(c);
					break;
				case '\b':
					bld.Append("\\b");
					break;
				case '\t':
					bld.Append("\\t");
					break;
				case '\n':
					bld.Append("\\n");
					break;
				case '\f':
					bld.Append("\\f");
					break;
				case '\r':
					bld.Append("\\r");
					break;
				default:
					bool printable = c >= ' ' && (c < 128 || c >= 160) && (c < 8192 || c >= 8448);

					if (!printable)
					{
						string t = 
						 "000" + 
						 RsbUtilities.BytesToString(
						 DataCodec.EncodeIntBigEndian(c, 4));

						bld.Append(
						 "\\u" + 
						 TextCodec.TailOfString(
						 t, 
						 EncodeStream.GetStringLength<string>(t, 922, 941) - 4));
					}
					else
					{
						bld.Append(c);
					}

					break;
				}
			}

			return bld.ToString();
		}

		/// <summary>
		/// Prepare the response: read the ex_non_rss flag, set the attachment file name
		/// and start the items array.
		/// </summary>
		/// 
		/// <param name="hlOp">Current message being processed.</param>
		/// 
		public virtual void ReadExNonRssFlag(ScriptContext hlOp)
		{
			if (RsbUtilities.ContainsLine("ex_non_rss", hlOp.Format))
			{
				this.excludeNonRss = true;
			}

			string filename = "melmetro.json";

			ChannelInfo schemainfo = (ChannelInfo)hlOp.PeekBaseItem();
			object title = schemainfo.GetAttributeValue("rss:title#1");

			if (title as string != null)
			{
				filename = (string)title + ".json";
			}

			if (hlOp.LookupItem(HttpHeaderItem.HttpHeaderName) != null)
			{
				hlOp.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Disposition", 
				 "attachment; filename=" + filename);
			}

			if (RsbUtilities.ContainsLine("addparen", hlOp.Format))
			{
				this.writer.Append("({\"items\":[");
			}
			else
			{
				this.writer.Append("{\"items\":[");
			}
		}

		public JsonResponseWriter()
		{
			this.separator = new CDataMySqlProvider.ProviderInfo();
			this.excludeNonRss = false;
			this.separator.Value = "";
			this.writer = new TextBuilder();
		}
	}
}
