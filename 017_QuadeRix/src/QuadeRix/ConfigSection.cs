/*
 * Represents one node of a configuration tree: value, label, sort key and path text, rank, order
 * and depth numbers, the IsMandatory flag, and a NodeState holding an index, child sections and
 * value items. Reset sets the same starting numbers and flag as the constructor, empties the four
 * buffers and passes both lists to clearing calls, so one instance can be reused. Children and
 * values are appended through SessionHandler.CollectState and read back by position. An index
 * outside the list yields null instead of throwing.
 */
using System.Collections;

namespace QuadeRix
{
    sealed class ConfigSection : EdiNodeBase
    {

        /// <summary>
        /// Keeps the section's index in k, child sections in E and value items in V. The new
        /// modifier hides a base member of the same name, so code reaching this object as
        /// EdiNodeBase sees the base member, not this one.
        /// </summary>
        private new NodeStorage.NodeState Delimiter;

        private TextBuffer2 valueText;

        private TextBuffer2 labelText;

        private TextBuffer2 sortKey;

        /// <summary>
        /// Rank, order and depth start at 1 in both the constructor and Reset, and their setters
        /// accept any int without checks.
        /// </summary>
        private int rank;

        private int order;

        private int depth;

        private TextBuffer2 pathText;


        public ConfigSection()
        {
            this.Delimiter = new NodeStorage.NodeState();
            this.valueText = new TextBuffer2();
            this.labelText = new TextBuffer2();
            this.sortKey = new TextBuffer2();
            this.pathText = new TextBuffer2();
            // Both lists must exist before AddChild, AddValue or any count or get method runs,
            // since those use them directly.
            object values = new ElementList();
            this.Delimiter.V = (ElementList)values;
            object items = new ElementList();
            this.Delimiter.E = (ElementList)items;
            this.order = 1;
            int num = 1;
            this.Delimiter.k = num;
            this.IsMandatory = false;
            this.rank = 1;
            this.depth = 1;
            return;
        }

        public void Reset()
        {
            this.order = 1;
            ConfigSection section = this;
            int num = 1;
            section.Delimiter.k = num;
            this.IsMandatory = false;
            this.rank = 1;
            this.depth = 1;
            this.valueText.Reset();
            this.labelText.Reset();
            this.sortKey.Reset();
            this.pathText.Reset();
            // Children go through ListClearer while values use the list's own Clear, so both
            // collections are handled before the section is reused.
            ListClearer.ClearList<ArrayList>(this.Delimiter.E, 'r', '!');
            this.Delimiter.V.Clear();
            return;
        }

        public string GetPathText()
        {
            string text = (string)this.pathText.GetText();
            return text;
        }

        public void SetPathText(string text)
        {
            this.pathText.Set(text);
            return;
        }

        public string GetValueText()
        {
            string text = (string)this.valueText.GetText();
            return text;
        }

        public void SetValueText(string text)
        {
            this.valueText.Set(text);
            return;
        }

        public string GetLabelText()
        {
            string text = (string)this.labelText.GetText();
            return text;
        }

        public void SetLabelText(string text)
        {
            this.labelText.Set(text);
            return;
        }

        public string GetSortKey()
        {
            string text = (string)this.sortKey.GetText();
            return text;
        }

        public void SetSortKey(string text)
        {
            this.sortKey.Set(text);
            return;
        }

        public bool GetFlag()
        {
            bool flag = this.IsMandatory;
            return flag;
        }

        public void SetFlag(bool flag)
        {
            this.IsMandatory = flag;
            return;
        }

        public void ParseFlag(string text)
        {
            TextBuffer2 buffer = new TextBuffer2();
            buffer.Set(text);
            buffer.X();
            buffer.z();
            // Only two outcomes are accepted. After the buffer's X and z calls, "yes" sets
            // IsMandatory true and "0" sets it false. Text such as "maybe" matches neither group
            // and throws ConnectionException with code 202, leaving the flag as it was.
            bool flag = !buffer.dn("1") && !buffer.dn("yes") && !buffer.dn("true");
            if (!flag)
            {
                this.IsMandatory = true;
            }
            else
            {
                flag = !buffer.dn("0") && !buffer.dn("no") && !buffer.dn("false");
                if (!flag)
                {
                    this.IsMandatory = false;
                }
                else
                {
                    throw new ConnectionException(202, "Error parsing boolean value.");
                }
            }
            return;
        }

        public int GetRank()
        {
            int num = this.rank;
            return num;
        }

        public void SetRank(int num)
        {
            this.rank = num;
            return;
        }

        /// <summary>
        /// Returns the value stored by SetOrder.
        /// </summary>
        public int GetOsMajorVersion()
        {
            int num = this.order;
            return num;
        }

        public void SetOrder(int num)
        {
            this.order = num;
            return;
        }

        public int GetIndex()
        {
            int num = this.Delimiter.k;
            return num;
        }

        public void SetIndex(int num)
        {
            ConfigSection section = this;
            int num2 = num;
            section.Delimiter.k = num2;
            return;
        }

        /// <summary>
        /// Returns the value stored by SetDepth.
        /// </summary>
        public int GetFrameworkLabel()
        {
            int num = this.depth;
            return num;
        }

        public void SetDepth(int num)
        {
            this.depth = num;
            return;
        }

        public bool HasItems()
        {
            // Counts E, the child sections, not V, so a section holding only values reports false
            // here.
            int num = this.Delimiter.E.GetCount();
            bool flag = num > 0;
            return flag;
        }

        public int CountItems()
        {
            int num = this.Delimiter.E.GetCount();
            return num;
        }

        public ConfigSection GetSection(int num)
        {
            EdiNodeBase node;
            // Rejects negative positions and any position equal to or past the count, e.g. 3 when
            // CountItems is 3, returning null, which callers must handle.
            bool flag = num >= 0 && num < this.Delimiter.E.GetCount();
            if (!flag)
            {
                node = null;
            }
            else
            {
                node = (EdiNodeBase)this.Delimiter.E.GetItem(num);
            }
            return (ConfigSection)node;
        }

        public void AddChild(ConfigSection child)
        {
            // Appends the child to E. Adding a child also resets pathText, so any path set earlier
            // is lost and must be set again afterwards.
            SessionHandler.CollectState<ArrayList, object>(this.Delimiter.E, child, 274, 375);
            this.pathText.Reset();
            return;
        }

        public void AddValue(ValueItem value)
        {
            // Unlike AddChild, adding a value leaves pathText as it is.
            SessionHandler.CollectState<ArrayList, object>(this.Delimiter.V, value, 125, 24);
            return;
        }

        public int CountValues()
        {
            int num = this.Delimiter.V.GetCount();
            return num;
        }

        public ValueItem GetValue(int num)
        {
            EdiNodeBase node;
            // Uses the same bounds rule as GetSection, here against the value list V.
            bool flag = num >= 0 && num < this.Delimiter.V.GetCount();
            if (!flag)
            {
                node = null;
            }
            else
            {
                node = (EdiNodeBase)this.Delimiter.V.GetItem(num);
            }
            return (ValueItem)node;
        }

    }
}
