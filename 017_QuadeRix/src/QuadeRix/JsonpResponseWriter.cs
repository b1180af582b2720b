using System.Web;
using System.Collections;
using MelmeTro;
namespace QuadeRix
{
	/// <summary>
	/// Create a JSONP message based on a message handler's request.
	/// </summary>
	/// 
	internal sealed class JsonpResponseWriter : JsonResponseWriter, IProgressHandler, IItemReporter
	{
		#region Content Types
		/// <summary>
		/// Standard MIME type for JSONP responses.
		/// </summary>
		/// 
		public const string JavascriptContentType = "application/javascript";
		#endregion

		#region private data members
		public ChannelInfo Record;
		private UntypedList columns;
		private ObjectTable columnTypes;
		private PdfDocument.PdfFlags wildcard;
		#endregion

		/// <summary>
		/// Serialize the values of an item as a JSON array, one value per column.
		/// If all columns (*) were requested, the item's attributes are added to the columns.
		/// </summary>
		/// 
		/// <param name="hlOp">Current message being processed.</param>
		/// <param name="item">Values to be included in the response.</param>
		/// 
		public override void AddItem(ScriptContext hlOp, ChannelInfo item)
		{
			if (!this.isFirstRecord)
			{
				this.writer.Append(",");
			}

			this.writer.Append("[");

			if (this.wildcard.enabled)
			{
				UntypedList vals = (UntypedList)item.FindChildren(null, false);

				for (int i = 0; i < vals.CountItems(); i++)
				{
					if (!NameTextHolder.ContainsValue<object, ArrayList>(
					 this.columns, vals.PeekAt(i), 'Ȯ', 557))
					{
						SessionHandler.CollectState<ArrayList, object>(
						 this.columns, 
						 vals.PeekAt(i), 444, 473
						);
					}
				}
			}

			for (int a = 0; a < this.columns.CountItems(); a++)
			{
				if (a > 0)
				{
					this.writer.Append(",");
				}

				this.writer.Append("\"");
				this.writer.Append(
				 this.EscapeJson(
				  item.GetAttributeValue(
				   (string)this.columns.PeekAt(a))
				 )
				);

				this.writer.Append("\"");
			}

			this.writer.Append("]");
			this.isFirstRecord = false;

			this.Flush(hlOp);
		}

		/// <summary>
		/// Prepare the response by resolving the operation, loading its columns
		/// and starting the callback call.
		/// </summary>
		/// 
		/// <param name="hlOp">Current message being processed.</param>
		/// 
		public override void ReadExNonRssFlag(ScriptContext hlOp)
		{
			if (this.Record == null)
			{
				this.Record = hlOp.PeekBaseItem();
			}

			if (hlOp.Format.Validity.Depth() > 0)
			{
				HelpPageBase page = (HelpPageBase)hlOp.Format.Validity.A();

				if (page != null)
				{
					this.dataOperation = page.E();
				}
			}
			else
			{
				object op = this.Record.ResolveAttribute("_opname", false);

				if (op as string != null)
				{
					this.dataOperation = (OperationInfo)hlOp.Format.Operations.Get((string)op);
				}
			}

			this.LoadColumns();
			this.writer.Append(CallbackName(hlOp.Format.O));
			this.writer.Append("({\"data\":[");
		}

		/// <summary>
		/// Close the message by writing the column names and types.
		/// </summary>
		/// 
		/// <param name="hlOp">Current message being processed.</param>
		/// 
		public override void WriteEnd(ScriptContext hlOp)
		{
			this.writer.Append("],");
			this.writer.Append("\"columnnames\":[");

			for (int i = 0; i < this.columns.CountItems(); i++)
			{
				if (i > 0)
				{
					this.writer.Append(",");
				}

				this.writer.Append("\"");
				this.writer.Append(
				 this.EscapeJson(
				  EdiHelpers.FormatAsString<object>(this.columns.PeekAt(i), 'Ȕ', 594))
				);

				this.writer.Append("\"");
			}

			this.writer.Append("],\"columntypes\":[");

			for (int i = 0; i < this.columns.CountItems(); i++)
			{
				if (i > 0)
				{
					this.writer.Append(",");
				}

				string type = "string";
				string col = (string)this.columns.PeekAt(i);

				if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.columnTypes,
				 col, 232, '³'))
				{
					type = (string)this.columnTypes.Get(col);
				}

				this.writer.Append("\"");
				this.writer.Append(
				 this.EscapeJson(type)
				);

				this.writer.Append("\"");
			}

			this.writer.Append("]})");

			this.Flush(hlOp);
		}

		/// <summary>
		/// Write an exception to the response.
		/// </summary>
		/// <param name="hlOp">Current message being processed.</param>
		/// <param name="ex">Exception to be serialized in the response.</param>
		/// 
		public override void WriteError(ScriptContext hlOp, RSBException ex)
		{
			this.writer.Append(CallbackName(hlOp.Format.O));
			this.writer.Append("(");
			base.WriteError(hlOp, ex);
			this.writer.Append(")");

			this.Flush(hlOp);
		}

		/// <summary>
		/// Reduce a callback name to the characters of a script identifier path
		/// (letters, digits, '_', '$' and '.').
		/// </summary>
		/// <param name="name">Requested callback name.</param>
		/// <returns>Callback name limited to identifier characters.</returns>
		/// 
		private static string CallbackName(string name)
		{
			if (name == null)
			{
				return name;
			}

			TextBuilder bld = new TextBuilder();

			for (int i = 0; i < name.Length; i++)
			{
				char c = name[i];

				if (char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '.')
				{
					bld.Append(c);
				}
			}

			return bld.ToString();
		}

		/// <summary>
		/// Load the column names and types of the current operation.
		/// </summary>
		/// 
		private void LoadColumns()
		{
			if (this.dataOperation != null)
			{
				UntypedList fields = new UntypedList();

				if (this.dataOperation.Attributes != null && this.dataOperation.Attributes.CountItems() > 0)
				{
					fields = this.dataOperation.Attributes;
				}
				else if (this.dataOperation.Outputs != null)
				{
					fields = this.dataOperation.Outputs;
				}

				for (int i = 0; i < fields.CountItems(); i++)
				{
					ConnectionOptions field = (ConnectionOptions)fields.PeekAt(i);
					string col = TransferEventsBase.EncodeValue<string>(field.domain, 'û', 224);

					if (TextHelper2.Matches<string, string>(col, "*", 490, 477))
					{
						this.wildcard.enabled = true;
					}
					else
					{
						SessionHandler.CollectState<ArrayList, object>(
						 this.columns, 
						 col, 743, 642
						);

						if (field.certificateSubject != null && 
						 EncodeStream.GetStringLength<string>(field.certificateSubject, 534, 545) > 0)
						{
							this.columnTypes.Set(col, field.certificateSubject);
						}
					}
				}

				if (this.Record.GetChildren().CountItems() > 0)
				{
					ChannelInfo first = (ChannelInfo)this.Record.GetChildren().GetAt(0);
					UntypedList ctypes = (UntypedList)first.FindChildList("prov:*@type");

					if (ctypes.CountItems() > 0)
					{
						ListClearer.ClearList<ArrayList>(this.columns, '\u009B', 'È');

						for (int i = 0; i < ctypes.CountItems(); i++)
						{
							string typeAttr = (string)ctypes.GetAt(i);

							string name = TextCodec.Substring(
							 typeAttr, 5, 
							 EncodeStream.GetStringLength<string>(typeAttr, 292, 275) - 5
							);

							SessionHandler.CollectState<ArrayList, object>(
							 this.columns, 
							 name, 
							 342, 307
							);

							if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(
							 this.columnTypes, name, 883, '̨'))
							{
								this.columnTypes.Set(name, first.GetAttributeValue(typeAttr));
							}
						}
					}
				}
			}
		}

		public JsonpResponseWriter()
		{
			this.wildcard = new PdfDocument.PdfFlags();
			this.Record = null;
			this.dataOperation = null;
			this.wildcard.enabled = false;
			this.columns = new UntypedList();
			this.columnTypes = new ObjectTable();
			this.isFirstRecord = true;
		}
	}
}
