using MelmeTro;

namespace QuadeRix
{
    class AttributeValueFormatter : RSBFormatter
    {
        public string Format(string[] values, string[] args)
        {
            if (values.Length > 1)
                throw ErrorFactory2.Create("rsb:evaluation", "An array was accessed as a value. Use name# to get the count, or name#1 to reference a value.", new object[0]);

            if (values.Length <= 0 || values[0] == null)
                throw ErrorFactory2.Create("rsb:evaluation", "The value of the attribute could not be accessed: The attribute does not exist.", new object[0]);
            
            return values[0];
        }

        public string Info()
        {
            return "<rsb:info title='[item.attr]' descr='Gets the value of the attribute specified.'/>";
        }
    }
}
