/*
 * Parses and reports how empty and null values are treated when reading, updating and inserting.
 * Each mode is a single bit packed into one int: insert modes in the low byte, update modes in the
 * second byte and read modes in the third. ParseNullMode and ParseEmptyMode read a comma-separated
 * list, fill every group left unset with their own default, and reject a group given more than one
 * mode. ReadMode, UpdateMode and InsertMode turn each group back into its name.
 */
namespace App.Archiving
{
	using System;
	using System.Data.Common;
	using System.Data.OleDb;
	using System.Transactions;
	using System.Windows.Forms;

	using MelmeTro;

	internal class ModeFlags
	{
		public static string UpdateToNull = "UPDATETONULL";

		public static string UpdateToEmpty = "UPDATETOEMPTY";

		public static string IgnoreInUpdate = "IGNOREINUPDATE";

		public static string InsertAsNull = "INSERTASNULL";

		public static string InsertAsEmpty = "INSERTASEMPTY";

		public static string IgnoreInInsert = "IGNOREININSERT";

		public static string ReadAsNull = "READASNULL";

		public static string ReadAsEmpty = "READASEMPTY";

		/// <summary>
		/// Both maps must stay in step: modeBits turns an upper-case name into its bit, and
		/// modeNames turns that bit back into the name.
		/// </summary>
		private static ScriptMap<string, int> modeBits = new ScriptMap<string, int>();

		private static ScriptMap<int, string> modeNames = new ScriptMap<int, string>();

		/// <summary>
		/// 65793 is 65536 + 256 + 1, that is ReadAsNull, UpdateToNull and InsertAsNull.
		/// EmptyDefault's 131586 is 131072 + 512 + 2, the three empty modes.
		/// </summary>
		public static ModeFlags NullDefault = new ModeFlags(65793);

		public static ModeFlags EmptyDefault = new ModeFlags(131586);

		internal int bits;

		static ModeFlags()
		{
			modeBits.mR(ReadAsNull, 65536);
			modeBits.mR(ReadAsEmpty, 131072);
			modeBits.mR(UpdateToNull, 256);
			modeBits.mR(UpdateToEmpty, 512);
			modeBits.mR(IgnoreInUpdate, 1024);
			modeBits.mR(InsertAsNull, 1);
			modeBits.mR(InsertAsEmpty, 2);
			modeBits.mR(IgnoreInInsert, 4);
			modeNames.mR(65536, ReadAsNull);
			modeNames.mR(131072, ReadAsEmpty);
			modeNames.mR(256, UpdateToNull);
			modeNames.mR(512, UpdateToEmpty);
			modeNames.mR(1024, IgnoreInUpdate);
			modeNames.mR(1, InsertAsNull);
			modeNames.mR(2, InsertAsEmpty);
			modeNames.mR(4, IgnoreInInsert);
		}

		private ModeFlags(int bits)
		{
			this.bits = bits;
		}

		public static ModeFlags ParseEmptyMode(string modes)
		{
			ModeFlags result;
			// A null or empty string yields the shared default instance rather than a new one.
			if (modes == null || modes.Length <= 0)
			{
				result = EmptyDefault;
			}
			else
			{
				string text = modes;

				int[] defaults = new int[]
				{
					modeBits.mA(ReadAsEmpty),
					modeBits.mA(UpdateToEmpty),
					modeBits.mA(InsertAsEmpty)
				};
				result = Create(text, defaults);
			}
			return result;
		}

		public static ModeFlags ParseNullMode(string modes)
		{
			ModeFlags result;
			if (modes == null || modes.Length <= 0)
			{
				result = NullDefault;
			}
			else
			{
				string text = modes;

				int[] defaults = new int[]
				{
					modeBits.mA(ReadAsNull),
					modeBits.mA(ModeFlags.UpdateToNull),
					modeBits.mA(InsertAsNull)
				};
				result = Create(text, defaults);
			}
			return result;
		}

		/// <summary>
		/// Example with the null defaults: "ReadAsEmpty,IgnoreInUpdate" sets 131072 | 1024. The
		/// insert group is empty, so InsertAsNull (1) is added, giving 132097.
		/// </summary>
		private static ModeFlags Create(string modes, int[] defaults)
		{
			ModeFlags flags = new ModeFlags(0);
			flags.ParseModes(modes);
			int readBits = flags.ReadBits();
			int updateBits;
			int insertBits;
			ModeFlags result;
			if (readBits == 0)
			{
				flags.bits |= defaults[0];
			}
			else if (CountBits(readBits) > 1)
			{
				throw new Exception("Only one value can be specified. Possible values are ReadAsNull and ReadAsEmpty.");
			}
			updateBits = flags.UpdateBits();
			if (updateBits == 0)
			{
				flags.bits |= defaults[1];
			}
			else if (CountBits(updateBits) > 1)
			{
				throw new Exception("Only one value can be specified. Possible values are UpdateToNull, UpdateToEmpty and IgnoreInUpdate.");
			}
			insertBits = flags.InsertBits();
			if (insertBits == 0)
			{
				flags.bits |= defaults[2];
			}
			else if (CountBits(insertBits) > 1)
			{
				throw new Exception("Only one value can be specified. Possible values are InsertAsNull, InsertAsEmpty and IgnoreInInsert.");
			}
			result = flags;
			return result;
		}

		private static int CountBits(int value)
		{
			// Each pass clears the lowest set bit, so the loop runs once per set bit: 6 becomes 4,
			// then 0, counting 2.
			int count = 0;
			while (value != 0)
			{
				count++;
				value &= value - 1;
			}
			int result;
			result = count;
			return result;
		}

		/// <summary>
		/// Bits are OR-ed into the existing value and never cleared, so repeated calls accumulate.
		/// </summary>
		public void ParseModes(string modes)
		{
			string[] parts = ExpressionUtil.O(modes, true, ",");
			string mode;
			string[] array = parts;
			for (int i = 0; i < array.Length; i++)
			{
				mode = array[i];
				AddMode(mode);
			}
		}

		private void AddMode(string mode)
		{
			// Names are upper-cased first, so matching is case-insensitive; an unknown name
			// throws.
			string key = mode.ToUpper();
			bool known = modeBits.ContainsKey(key);
			if (!known)
			{
				throw new Exception("Unknown mode encountered: [" + mode + "].");
			}
			bits |= modeBits.mA(key);
		}

		private int ReadBits()
		{
			int result = bits >> 16 & 255;
			return result;
		}

		private int UpdateBits()
		{
			int result = bits >> 8 & 255;
			return result;
		}

		private int InsertBits()
		{
			int result = bits & 255;
			return result;
		}

		public string ReadMode()
		{
			// 16711680 masks the third byte, which holds the read group. With exactly one bit set,
			// the result is that mode's name.
			string result = modeNames.mA(bits & 16711680);
			return result;
		}

		public string UpdateMode()
		{
			string result = modeNames.mA(bits & 65280);
			return result;
		}

		public string InsertMode()
		{
			string result = modeNames.mA(bits & 255);
			return result;
		}
	}
}
