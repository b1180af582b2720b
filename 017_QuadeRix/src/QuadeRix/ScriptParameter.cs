/*
 * Named value passed to a script, tagged with a Kind code and a type name.
 */
namespace QuadeRix
{
    using System;

    public class ScriptParameter
    {
        public const int KindNull = 0;
        public const int KindString = 1;
        public const int KindNumber = 2;
        public string Name;
        public object Value;
        public int Kind;
        public string TypeName;

        /// <summary>
        /// Kind keeps its default 0, equal to KindNull, and TypeName is "String" whatever the value
        /// is.
        /// </summary>
        public ScriptParameter(string key, object value)
        {
            this.Name = key;
            this.Value = value;
            this.TypeName = "String";
        }
    }
}
