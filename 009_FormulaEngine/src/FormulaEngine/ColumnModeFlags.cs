/*
 * Packs one read, one update and one insert mode into an int, one byte per part: the insert modes
 * use bits 0x1 to 0x4, the update modes 0x100 to 0x400, and the read modes 0x10000 to 0x20000.
 * ParseNull and ParseEmpty turn a comma-separated list of mode names into flags. A part the text
 * leaves out gets the null or empty default, and naming two modes for one part is rejected. The
 * Get methods map each part's single bit back to its name through the reverse table.
 */
using System;

namespace FormulaEngine
{
    /// <summary>
    /// How null or empty values are read, updated and inserted.
    /// </summary>
    internal class ColumnModeFlags
    {
        public static string UpdateToNull = "UPDATETONULL";
        public static string UpdateToEmpty = "UPDATETOEMPTY";
        public static string IgnoreInUpdate = "IGNOREINUPDATE";
        public static string InsertAsNull = "INSERTASNULL";
        public static string InsertAsEmpty = "INSERTASEMPTY";
        public static string IgnoreInInsert = "IGNOREININSERT";
        public static string ReadAsNull = "READASNULL";
        public static string ReadAsEmpty = "READASEMPTY";
        private static GenericTable<string, int> modeValues = new GenericTable<string, int>();
        private static GenericTable<int, string> modeNames = new GenericTable<int, string>();
        /// <summary>
        /// By the tables below, 0x10101 is ReadAsNull, UpdateToNull and InsertAsNull, and 0x20202
        /// is the three Empty modes.
        /// </summary>
        public static ColumnModeFlags NullDefault = new ColumnModeFlags(0x10101);
        public static ColumnModeFlags EmptyDefault = new ColumnModeFlags(0x20202);
        internal int flags;

        /// <summary>
        /// Fills both directions of the name-to-bit mapping. The name keys are uppercase because
        /// AddMode uppercases its input before the lookup.
        /// </summary>
        static ColumnModeFlags()
        {
            modeValues.Exchange(ReadAsNull, 0x10000);
            modeValues.Exchange(ReadAsEmpty, 0x20000);
            modeValues.Exchange(UpdateToNull, 0x100);
            modeValues.Exchange(UpdateToEmpty, 0x200);
            modeValues.Exchange(IgnoreInUpdate, 0x400);
            modeValues.Exchange(InsertAsNull, 0x1);
            modeValues.Exchange(InsertAsEmpty, 0x2);
            modeValues.Exchange(IgnoreInInsert, 0x4);
            modeNames.Exchange(0x10000, ReadAsNull);
            modeNames.Exchange(0x20000, ReadAsEmpty);
            modeNames.Exchange(0x100, UpdateToNull);
            modeNames.Exchange(0x200, UpdateToEmpty);
            modeNames.Exchange(0x400, IgnoreInUpdate);
            modeNames.Exchange(0x1, InsertAsNull);
            modeNames.Exchange(0x2, InsertAsEmpty);
            modeNames.Exchange(0x4, IgnoreInInsert);
        }

        private ColumnModeFlags(int flags)
        {
            this.flags = flags;
        }

        public static ColumnModeFlags ParseEmpty(string value)
        {
            // Null or empty text returns the shared default instance rather than a new one.
            if (value == null || value.Length == 0)
                return EmptyDefault;

            int[] defaults = new int[3];
            defaults[0] = modeValues.Lookup(ReadAsEmpty);
            defaults[1] = modeValues.Lookup(UpdateToEmpty);
            defaults[2] = modeValues.Lookup(InsertAsEmpty);
            return Create(value, defaults);
        }

        public static ColumnModeFlags ParseNull(string value)
        {
            if (value == null || value.Length == 0)
                return NullDefault;

            int[] defaults = new int[3];
            defaults[0] = modeValues.Lookup(ReadAsNull);
            defaults[1] = modeValues.Lookup(UpdateToNull);
            defaults[2] = modeValues.Lookup(InsertAsNull);
            return Create(value, defaults);
        }

        /// <summary>
        /// Example: ParseNull("ReadAsEmpty, IgnoreInInsert") sets 0x20004. The update bits are then
        /// 0, so UpdateToNull's 0x100 is added, giving 0x20104. "InsertAsNull,InsertAsEmpty" leaves
        /// two insert bits and throws. Naming the same mode twice sets one bit and is accepted.
        /// </summary>
        private static ColumnModeFlags Create(string value, int[] defaults)
        {
            ColumnModeFlags mode = new ColumnModeFlags(0);
            mode.Parse(value);

            int readBits = mode.ReadBits();
            if (readBits == 0)
                mode.flags |= defaults[0];
            else if (CountBits(readBits) > 1)
                throw new Exception("Only one value can be specified. Possible values are ReadAsNull and ReadAsEmpty.");

            int updateBits = mode.UpdateBits();
            if (updateBits == 0)
                mode.flags |= defaults[1];
            else if (CountBits(updateBits) > 1)
                throw new Exception("Only one value can be specified. Possible values are UpdateToNull, UpdateToEmpty and IgnoreInUpdate.");

            int insertBits = mode.InsertBits();
            if (insertBits == 0)
                mode.flags |= defaults[2];
            else if (CountBits(insertBits) > 1)
                throw new Exception("Only one value can be specified. Possible values are InsertAsNull, InsertAsEmpty and IgnoreInInsert.");

            return mode;
        }

        /// <summary>
        /// Each pass clears the lowest set bit, so the loop runs once per set bit. Example: 0x3
        /// becomes 0x2, then 0, giving a count of 2.
        /// </summary>
        private static int CountBits(int value)
        {
            int count = 0;
            while (value != 0)
            {
                count++;
                value &= value - 1;
            }
            return count;
        }

        public void Parse(string value)
        {
            string[] modes = GeneralHelper.SplitTrimmedWith(value, true, ",");
            foreach (string mode in modes)
                this.AddMode(mode);
        }

        private void AddMode(string mode)
        {
            string key = mode.ToUpper();
            // An unknown name throws with the text as written, before any bit is set.
            if (!modeValues.ContainsKey(key))
                throw new Exception("Unknown mode encountered: [" + mode + "].");
            flags |= modeValues.Lookup(key);
        }

        private int ReadBits()
        {
            // In C# shifting binds tighter than &, so this is (flags >> 16) & 0xFF.
            return flags >> 16 & 0xFF;
        }

        private int UpdateBits()
        {
            return flags >> 8 & 0xFF;
        }

        private int InsertBits()
        {
            return flags & 0xFF;
        }

        public string GetReadMode()
        {
            // Masks the part in place, so the key matches the table values, such as 0x20000 for
            // ReadAsEmpty.
            return modeNames.Lookup(flags & 0xFF0000);
        }

        public string GetUpdateMode()
        {
            return modeNames.Lookup(flags & 0xFF00);
        }

        public string GetInsertMode()
        {
            return modeNames.Lookup(flags & 0xFF);
        }
    }
}
