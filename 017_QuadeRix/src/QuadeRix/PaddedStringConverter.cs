/*
 * Masks a string property for display: converting any string to a string yields a fixed run of
 * mask characters, and every other conversion goes to StringConverter.
 */
namespace QuadeRix
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    internal sealed class PaddedStringConverter : StringConverter
    {
        private static char maskChar = '●';

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if ((typeof(string) == destinationType) && (value is string))
            {
                // The count is fixed at 15, so "abc" and a 40-character value both display as 15
                // mask characters, which also hides the real length.
                return new string(maskChar, 15);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
