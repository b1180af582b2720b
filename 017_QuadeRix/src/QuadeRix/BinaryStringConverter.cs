/*
 * Lets a string property be converted to and from byte arrays through the component model, handing
 * each direction to EncodingHelper with a mode argument of 1. A designer or property grid asks
 * CanConvertTo or CanConvertFrom first and then calls the matching Convert method. Any value that
 * is not a string or byte[] falls through to StringConverter.
 */
namespace QuadeRix
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    internal sealed class BinaryStringConverter : StringConverter
    {
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return ((((typeof(byte[]) == destinationType) || (typeof(string) == destinationType)) || base.CanConvertTo(context, destinationType)));
        }

        /// <summary>
        /// Only string values are handled here, so a byte[] value requested as a string goes to the
        /// base converter. A string bound for byte[] is first encoded by EncodeDefault, and the
        /// resulting bytes are then passed through TransformWithKey.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if ((typeof(string) == destinationType) && (value is string))
            {
                return EncodingHelper.EncodeNumberText(1, (string) value);
            }
            if ((typeof(byte[]) == destinationType) && (value is string))
            {
                return EncodingHelper.TransformWithKey(1, EncodingHelper.EncodeDefault((string) value));
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return ((((typeof(byte[]) == sourceType) || (typeof(string) == sourceType)) || base.CanConvertFrom(context, sourceType)));
        }

        /// <summary>
        /// Only the runtime type of the value picks the helper; no destination type is involved.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                return EncodingHelper.EncodeIntWithCharset(1, (string) value);
            }
            if (value is byte[])
            {
                return EncodingHelper.ProcessWithMode(1, (byte[]) value);
            }
            return base.ConvertFrom(context, culture, value);
        }

        internal sealed class ConversionState
        {
            internal StreamWrapper Context;
            internal byte[] Bytes;
            internal string Text;
        }
    }
}
