/*
 * Replaces one address in the comma-separated trusted-IP list kept in the app_settings table, then
 * echoes the new address as the output item. Exec first compares the raw and new addresses with
 * TextHelper2.Matches; when that succeeds it only echoes the address. Otherwise it opens a store
 * and reads the Application section to find the row whose encoded name matches "trustedip". It
 * rewrites that list through ReplaceAddress and writes it back with a parameterized UPDATE. Pause
 * and Resume bracket all store work, and any failure is rethrown as an RSBException tagged
 * UpdateAllowedIP.
 */
using System;

using MelmeTro;
using QuadeRix;

namespace MelmeTro.AppOps
{
	public class UpdateAllowedIP : RSBOperation
	{

		public void Exec(RSBContext ctx)
		{
			object obj5 = ctx.GetInput("rawipaddress");
			object obj1 = ctx.GetInput("ipaddress");

			if (TextHelper2.Matches<string, string>((string)obj5, (string)obj1, 364, 347))
			{
				ctx.SetOutput("ipaddress", ((string)obj1));
				ctx.PushItem();
			}
			else
			{
				object obj7 = DbHelper.CreateStore(ctx);
				try
				{
					((IJobScheduler)obj7).Pause();

					object obj9 = null;

					object obj2 = "SELECT name, value FROM app_settings where section = 'Application'";
					object obj4 = ((IJobScheduler)obj7).ScheduleJob((string)obj2, null);
					if (obj4 != null)
					{
						try
						{
							// The loop stops at the first trustedip row with a non-null value, and
							// rows with empty names are skipped.
							while (obj4 is DataResult && ((DataResult)obj4).Read())
							{
								object name = EdiHelpers.FormatAsString<object>(((DataResult)obj4).GetValue(0), 'ɓ', 533);

								object value = ((DataResult)obj4).GetValue(1);
								if (!FileUtils.IsNullOrEmpty((string)name) && TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>((string)name, 'ə', 578), "trustedip", 684, 667))
								{
									if (value != null)
									{
										obj9 = EdiHelpers.FormatAsString<object>(value, 'ɻ', 573);
										break;
									}
								}
							}
						}
						finally
						{
							((DataResult)obj4).Close();
						}
					}

					object obj10 = null;
					// With no stored list, obj10 stays null and the UPDATE below sends a null
					// value.
					if (!FileUtils.IsNullOrEmpty((string)obj9))
					{
						obj10 = this.ReplaceAddress(((string)obj9), ((string)obj5), ((string)obj1));
					}
					obj2 = "UPDATE app_settings SET section='Application', value=@value WHERE name=@name";


					object obj8 = new ListWrapper<ScriptParameter>();
					((ListWrapper<ScriptParameter>)obj8).Add(new ScriptParameter("value", (string)obj10));
					((ListWrapper<ScriptParameter>)obj8).Add(new ScriptParameter("name", "trustedip"));

					((IJobScheduler)obj7).ScheduleTask(((string)obj2), ((ListWrapper<ScriptParameter>)obj8));

					ctx.SetOutput("ipaddress", ((string)obj1));
					ctx.PushItem();
				}
				catch (Exception e)
				{
					object ex = e;
					throw new RSBException("UpdateAllowedIP", ProtocolException.GetMessage((Exception)ex));
				}
				finally
				{
					((IJobScheduler)obj7).Resume();
				}
			}
		}

		/// <summary>
		/// Rebuilds the list entry by entry. An entry matching old becomes address, an entry
		/// matching address raises an RSBException, and any other entry is kept. The separator
		/// starts empty and becomes a comma after the first appended entry, so three kept entries
		/// a, b, c give "a,b,c" with no leading comma. An empty or unsplittable list yields an
		/// empty string.
		/// </summary>
		private string ReplaceAddress(string value, string old, string address)
		{
			object obj1 = new TextBuilder();

			Array arr = FileUtils.SplitByString(((string)value), true, ",");
			if (arr != null && ((string[])arr).Length > 0)
			{
				string _ = "";

				for ( int index=0 ; index < ((string[])arr).Length ; index++ )
				{
					object obj3 = null;
					if (TextHelper2.Matches<string, string>(old, ((string[])arr)[index], 895, 840))
					{
						obj3 = address;
					}
					else if (!TextHelper2.Matches<string, string>(address, ((string[])arr)[index], 27, 44))
					{
						obj3 = ((string[])arr)[index];
					}
					else
					{
						throw new RSBException("UpdateAllowedIP", TransferPump.ReplaceText<string, string, string>("The IP \"", address, "\" already exist.", 'Ƙ', 'Ɠ'));
					}
					if (obj3 != null)
					{
						((TextBuilder)obj1).Append( _ ).Append( ((string)obj3) );
						_ = ",";
					}
				}
			}

			object result = ((TextBuilder)obj1).ToString();

			return (string)result;
		}


		public string Info()
		{
			return "<rsb:info desc='Update the IP address.'><input name='rawipaddress' description='The raw IP address to be updated.' required='true'/><input name='ipaddress' description='The IP address.' required='true'/></rsb:info>";
		}
	}
}
