using System.Collections;

namespace SqliteOpsx
{
    /// <summary>
    /// An ordered list of values, such as the parameters of a command or the arguments of a
    /// function call.
    /// </summary>
    public class ArgumentList : ArrayList
    {
        public ArgumentList()
        {
        }

        public ArgumentList(ICollection items) : base(items)
        {
        }

        public int Size()
        {
            return Count;
        }

        public int GetCount()
        {
            return Count;
        }

        public object Get(int index)
        {
            return this[index];
        }

        public object GetItem(int index)
        {
            return this[index];
        }
    }
}
