/*
 * Maps case-insensitive names to lists of string values, keeping duplicates. The values hashtable
 * holds one ElementList per lowercased name. The order list records each name once, when it is
 * first added.
 */
namespace QuadeRix
{
	using System;
	using System.Collections;

	internal sealed class MultiValueMap
	{
		/// <summary>
		/// Keys are always lowercased before use, so "Host" and "host" share one list.
		/// </summary>
		private Hashtable values;
		private CertificateBody.BorderHolder order;

		public void ClearAll()
        {
            values.Clear();
            // Both the table and the name order are emptied together so they never disagree.
            order.h.TrimTo(0);
        }

        public void AddValue(string name, string value)
        {
            // A null name throws here, because ToLower is called on it.
            name = name.ToLower();
            object obj = this.GetList(name);
            // On the first value for a name, an empty list is registered and the name is appended
            // to the order. For example, AddValue("A","1") then AddValue("a","2") gives list a =
            // [1, 2], with "a" recorded once.
            if (obj == null)
            {
                obj = new ElementList();
                this.values.Add(name, obj as ElementList);
                this.order.h.Add(name);
            }
            (obj as ElementList).Add(value);
        }
        public ElementList GetRootList()
        {
            object h = this.order.h;
            return h as ElementList;
        }
        public ElementList GetList(string name)
        {
            name = name.ToLower();
            object obj = (ElementList)this.values[name];
            return (ElementList)obj;
        }
        public string GetFirst(string name)
        {
            object obj = this.GetList(name);
            string result;
            // Returns null both for an unknown name and for a name whose list is empty.
            if ((obj == null) || (((ElementList)obj).GetCount() <= 0))
            {
                result = null;
            }
            else
            {
                result = (string)((ElementList)obj).GetAt(0);
            }
            return result as string;
        }

        public override string ToString()
        {
            object obj = new TextBuffer3();
            object enumerator = NetworkHelper.GetDictionaryKeysEnumerator(this.values);
            // Writes one "name: value\r\n" line per stored value, walking names from the table
            // rather than from the order list.
            while ((enumerator as IEnumerator).MoveNext())
            {
                string text = (string)(enumerator as IEnumerator).Current;
                ArrayList list = this.GetList(text);
                for (int num = 0; num < ((ElementList)list).GetCount(); num++)
                {
                    (obj as TextBuffer3).AppendString(text + ": " + (string)((ElementList)list).GetAt(num) + "\r\n");
                }
            }
            string value = ((TextBuffer3)obj).ToText();
            return value;
        }

        public MultiValueMap()
        {
            this.order.h = new ElementList();
            this.values = new Hashtable();
        }
    }
}
