/*
 * Keeps the workbook's shared strings in order, along with a map from text to index. When writing,
 * GetOrAddIndex hands out each text's position and adds unseen texts to the end. When reading,
 * OnBegin and OnEnd collect the text of t elements outside rPh runs into _buffer and commit it at
 * each closing si. GetLastText writes the list back as an sst document.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace QuadeRix
{
    /// <summary>
    /// The define the class to parse and format the sharedStrings.xml
    /// </summary>
    internal sealed class SharedStringTable : SessionBase4
    {
        /// <summary>
        /// These two values go into position; RichText marks being inside an rPh element, where t
        /// text is skipped.
        /// </summary>
        public const int PlainText = 0;
        public const int RichText = 1;

        private ElementList strings = null;
        private string _buffer;
        private int depth;
        private int position;
        private SafeDictionary<String, int> indexMap;

        public SharedStringTable()
        {
            this.strings = null;
            depth = 0;
            _buffer = "";
            position = PlainText;
            this.strings = new ElementList();
            indexMap = new SafeDictionary<String, int>();
        }

        public String GetString(int i)
        {
            return (String)strings.GetItem(i);
        }

        public int GetOrAddIndex(String s)
        {
            // depth counts every call, hits included, and is reset to 0 by Reset.
            this.depth += 1;
            //Index the shared strings when adding.
            if (indexMap.ContainsKey(s))
            {
                return indexMap.GetItem(s);
            }
            else
            {
                // The new index is the count before the add, so indices are zero-based positions;
                // for example, the third distinct string gets 2.
                int index = this.strings.GetCount();
                indexMap.SetItem(s, index);
                SessionHandler.CollectState<ArrayList, object>(strings, s, 286, 379);
                return index;
            }
        }

        public void AddString(String s)
        {
            // Stored text is unescaped first, so a later GetOrAddIndex on the plain text finds it.
            // For repeated text, the map is set to the later index while the list keeps both
            // copies.
            String ms = (String)ExcelFormatting.UnescapeXml(s);
            int index = this.strings.GetCount();
            SessionHandler.CollectState<ArrayList, object>(strings, ms, 25, 124);
            indexMap.SetItem(ms, index);
        }

        public new String GetLastText()
        {
            TextBuffer3 stb = new TextBuffer3();
            stb.AppendString("<sst xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"");
            // uniqueCount is the list length. Each string is escaped and written as plain si and t
            // elements, so run formatting is not written back.
            stb.AppendString(ExcelFormatting.Format(" uniqueCount=\"{0}\">", strings.GetCount()));

            for (int i = 0; i < strings.GetCount(); i++)
            {
                stb.AppendString("<si><t>");
                stb.AppendString(ExcelFormatting.EscapeXml((String)strings.GetItem(i)));
                stb.AppendString("</t></si>");
            }

            stb.AppendString("</sst>");

            return stb.ToText();
        }

        public void Reset()
        {
            // position is not reset here.
            ListClearer.ClearList<ArrayList>(this.strings, 'N', '\u001D');
            this.indexMap.Clear();
            this.depth = 0;
            this._buffer = "";
        }

        /// <summary>
        /// Event Handler for start tag is detected
        /// </summary>
        protected internal override void OnBegin(String prefix, String localName, String qName, bool attrs)
        {
            if (TextHelper2.Matches<string, string>(localName, "rPh", 88, 111))
            {
                position = RichText;
            }
        }

        /// <summary>
        /// Event handler for end tag is detected
        /// </summary>
        protected internal override void OnEnd(String prefix, String localName, String qName, bool attrs)
        {
            // The text of every t element ended outside rPh is appended, and the closing si
            // commits it as one string. For example, an si holding runs with t "Ab" and t "c"
            // becomes "Abc".
            if (TextHelper2.Matches<string, string>(localName, "si", 339, 356))
            {
                AddString(_buffer);
                _buffer = "";
            }
            else if (TextHelper2.Matches<string, string>(localName, "rPh", 325, 370))
            {
                position = PlainText;
            }
            else if (TextHelper2.Matches<string, string>(localName, "t", 557, 538) && position != RichText)
            {
                _buffer += base.GetLastText();
            }
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct ParseState
        {
            internal IKeyWriter context;
            internal string elementName;
            internal string typeName;
            internal InputStream styleInfo;
            internal bool isOpen;
            internal ByteBuffer6 formula;
            internal FormulaDetails formulaInfo;
            internal int rowIndex;
            internal int columnIndex;
            internal bool hasFormula;
        }
        /// <summary>
        /// Stores value, cast to string, in entry.szDeviceType.
        /// </summary>
        internal static void SetDeviceType<T0, T1>(T1 entry, T0 value, char key, int seed) where T0 : class where T1 : nsoftware.Sys.Internal.Public.RASENTRY { entry.szDeviceType = (string)(object)value; }
    }
}
