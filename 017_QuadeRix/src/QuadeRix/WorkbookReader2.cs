/*
 * Reads the workbook part, bound to "xl/workbook.xml", as XML events, recording each sheet's name
 * and id and whether the 1904 date system is on. Both results fill in as OnElementStart runs, so
 * GetSheetId and Is1904 reflect only the elements parsed so far.
 */
using System;
using System.Collections;

namespace QuadeRix
{
	internal sealed class WorkbookReader2 : XmlReaderBase
	{
		private PdfDocument.PdfFlags flags;

		public WorkbookReader2(TransferHandlerBase a, object b) : base(a, b)
		{
			this.flags = new PdfDocument.PdfFlags();
			this.flags.enabled = false;
			base.owner.BindTarget("xl/workbook.xml");
			this.sheets = new Hashtable();
		}

		/// <summary>
		/// Throws ConnectionException 553 for an empty name or one not in the table. The name goes
		/// through EnumParser.I here and when stored, so lookup and storage use the same key form.
		/// </summary>
		public string GetSheetId(string a)
		{
			bool flag = EncodingHelper.IsNullOrEmpty(a);
			if (flag)
			{
				throw new ConnectionException(553, "You must specify a sheet name");
			}
			string key = EnumParser.I<string>(a, 271, 262);
			flag = (this.sheets == null || !SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.sheets, key, 335, 'Ĕ'));
			if (flag)
			{
				throw new ConnectionException(553, "Sheet not exist: " + a);
			}
			return (string)NetworkHelper.GetDictionaryValue((IDictionary)this.sheets, key);
		}

		public override void OnElementStart(string a, string b, string c, bool f)
		{
			bool flag = TextHelper2.Matches<string, string>(b, "sheet", 8, 63);
			if (flag)
			{
				string name = this.connection.GetAttributeValueByName("name");
				string id = this.connection.GetAttributeValueByName("id");
				// Sheets with a missing or empty name attribute are not recorded.
				flag = (name != null && EncodeStream.GetStringLength<string>(name, 3, 52) > 0);
				if (flag)
				{
					NetworkHelper.SetDictionaryValue((IDictionary)this.sheets, EnumParser.I<string>(name, 919, 926), id);
				}
			}
			else
			{
				flag = TextHelper2.Matches<string, string>(b, "workbookPr", 668, 683);
				if (flag)
				{
					// The 1904 date system is enabled only when date1904 equals "1" or "true". It stays off
					// otherwise.
					flag = TextHelper2.Matches<string, string>("1", this.connection.GetAttributeValueByName("date1904"), 431, 408) || "true".Equals(this.connection.GetAttributeValueByName("date1904"));
					if (flag)
					{
						// Once set, the flag is never cleared by later elements.
						this.flags.enabled = true;
					}
				}
			}
		}

		public bool Is1904()
		{
			bool result = this.flags.enabled;
			return result;
		}

		internal sealed class CallbackState
		{
			internal object Value;

			internal bool IsComplete;

			internal AsyncCallback Callback;

			internal CallbackState()
			{
			}
		}
	}
}
