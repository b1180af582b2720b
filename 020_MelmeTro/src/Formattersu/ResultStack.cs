/*
 * Implements a last-in-first-out stack stored in an ArrayList inside a Holder, with its own item
 * count. ParseAt uses one instance for expression nodes and another for boxed int operator codes.
 */
using System.Collections;

namespace Formattersu
{
    internal sealed class ResultStack {
        private int count;
        private MelmeTro.Formatters.googlemeter.Holder holder;

        public ResultStack() {
            holder = new MelmeTro.Formatters.googlemeter.Holder();
            holder.Items = new ArrayList();
            count = 0;
        }

        public void Push(object item) {
            MelmeTro.FeedFormatters.glinechart.AddItem<ArrayList, object>(holder.Items, item, 648, 723);
            count++;
        }

        /// <summary>
        /// Reads and then removes the item at count - 1, the one pushed last. count stays in step
        /// with the list only as long as Push and Pop are the only code that changes it.
        /// </summary>
        public object Pop() {
            object item = MelmeTro.ItemFormatters.tojsonlist.GetListItem<ArrayList>(holder.Items, count - 1, 461, 487);
            MelmeTro.Formatters.split.RemoveItemAt<ArrayList>(holder.Items, count - 1, 44, 79);
            count--;
            return item;
        }

        public int GetDepth() {
            int x = count;
            return x;
        }
    }
}
