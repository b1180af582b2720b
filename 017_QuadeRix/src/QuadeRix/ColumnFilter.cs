/*
 * Reads a filter's column name, reference name, key flag and raw text from the settings values
 * held by the base class.
 */
using MelmeTro;

namespace QuadeRix
{
    public class ColumnFilter : SettingsBase2
    {
        public ColumnFilter(string name, string text)
            : base(name, text)
        {
        }

        public ColumnFilter(SolviTiaion4 connection, string name)
            : base(connection, name)
        {
        }

        public string ColumnName()
        {
            var x = this.GetValue("column");
            // The direct cast throws if the stored value isn't a string.
            return (string)x;
        }

        public string ReferenceName()
        {
            var x = this.GetValue("ref");
            return (string)x;
        }

        public bool IsKeyEnabled()
        {
            var x = this.GetBoolValue("key", false);
            return x;
        }

        public string ToText()
        {
            var x = this.GetRawValue();
            // Unlike the casts above, a non-string raw value yields null here.
            return x as string;
        }

        public override bool CanHandle(FileLogger logger)
        {
            base.CanHandle(logger);
            var x = true;
            
            // Returns true whatever the base check reported.
            return x;
        }
    }
}
