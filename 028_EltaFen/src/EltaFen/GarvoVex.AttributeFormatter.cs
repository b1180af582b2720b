namespace EltaFen {
    using MelmeTro;

    internal sealed class AttributeFormatter : RSBFormatter {
        /// <summary>
        /// Accepts exactly one value: more than one means an array was used where a scalar was
        /// expected, and none or a null value means the attribute is missing.
        /// </summary>
        public string Format(string[] format, string[] config) {
            if (format.Length > 1)
                throw Wu.P("rsb:evaluation", "An array was accessed as a value. Use name# to get the count, or name#1 to reference a value.", new object[0]);
            if (format.Length == 0 || format[0] == null)
                throw Wu.P("rsb:evaluation", "The value of the attribute could not be accessed: The attribute does not exist.", new object[0]);

            return format[0] as string;
        }

        public string Info() {
            return "<rsb:info title='[item.attr]' descr='Gets the value of the attribute specified.'/>";
        }
    }
}
