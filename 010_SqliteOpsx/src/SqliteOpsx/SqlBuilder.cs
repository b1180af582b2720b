using System.Text;

namespace SqliteOpsx
{
    /// <summary>
    /// Builds SQL text; Append adds a value and returns the builder, GetLength gives the length
    /// so far.
    /// </summary>
    public class SqlBuilder
    {
        private StringBuilder text;

        public SqlBuilder()
        {
            text = new StringBuilder();
        }

        public SqlBuilder(string value)
        {
            text = new StringBuilder(value);
        }

        public SqlBuilder Append(object value)
        {
            text.Append(value);
            return this;
        }

        public int GetLength()
        {
            return text.Length;
        }

        public void SetLength(int length)
        {
            text.Length = length;
        }

        public override string ToString()
        {
            return text.ToString();
        }
    }
}
