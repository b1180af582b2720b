/*
 * Holds a name, a title, an ordered list of ConfigSection results and a hashtable for finding
 * sections by key. SetResults and SetLookup store the caller's list and hashtable by reference, so
 * later changes made by the caller show through here. GetResult and FindNamed cast whatever they
 * fetch to ConfigSection.
 */
using System.Collections;

namespace QuadeRix
{
    sealed class ConfigLookup : EdiNodeBase
    {

        private TextBuffer2 name;

        private TextBuffer2 title;

        private ElementList results;

        /// <summary>
        /// Stays null until SetLookup is called, because the constructor creates only the two text
        /// buffers and the result list.
        /// </summary>
        private System.Collections.Hashtable lookup;


        public ConfigLookup()
        {
            this.name = new TextBuffer2();
            this.title = new TextBuffer2();
            this.results = new ElementList();
            return;
        }

        public string GetLookupText()
        {
            string text = (string)this.name.GetText();
            return text;
        }

        public void SetName(string text)
        {
            this.name.Set(text);
            return;
        }

        public string GetDotNetLabelText()
        {
            string text = (string)this.title.GetText();
            return text;
        }

        public void SetTitle(string text)
        {
            this.title.Set(text);
            return;
        }

        public ConfigSection GetResult(int num)
        {
            // The item is cast through EdiNodeBase to ConfigSection, so a list holding any other
            // element type fails at the cast rather than returning null.
            EdiNodeBase node = (EdiNodeBase)this.results.GetItem(num);
            return (ConfigSection)node;
        }

        /// <summary>
        /// Returns the number of results.
        /// </summary>
        public int GetResultCount()
        {
            int num = this.results.GetCount();
            return num;
        }

        public void SetResults(ElementList list)
        {
            ElementList list2 = list;
            this.results = list2;
            return;
        }

        public void SetLookup(System.Collections.Hashtable hashtable)
        {
            System.Collections.Hashtable hashtable2 = hashtable;
            this.lookup = hashtable2;
            return;
        }

        public ConfigSection FindNamed(string text)
        {
            // The key search is handed to NetworkHelper.GetDictionaryValue over the hashtable
            // given to SetLookup, so SetLookup has to run first.
            EdiNodeBase node = (EdiNodeBase)NetworkHelper.GetDictionaryValue(this.lookup, text);
            return (ConfigSection)node;
        }

    }

}
