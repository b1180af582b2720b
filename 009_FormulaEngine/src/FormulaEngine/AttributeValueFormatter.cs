/*
 * Returns the single value passed for an attribute. It throws an "rsb:evaluation" RSBException
 * when the attribute holds several values or is absent. Info supplies the descriptive markup for
 * the [item.attr] form.
 */
using MelmeTro;

namespace FormulaEngine
{
    internal sealed class AttributeValueFormatter : RSBFormatter
    {

        public string Format(string[] args, string[] attrs)
        {
            string valueStr;
            // More than one argument means the attribute holds an array, so the caller must ask
            // for the count or index a value instead of reading it directly.
            if (args.Length > 1)
            {
                throw new RSBException("rsb:evaluation", "Trying to access the value of an attribute which is actually an array (i.e. has multiple values).Please use attrname# to get the count of values available, or attrnames#1 to get a particular value from the array.");
            }
            else if (args.Length <= 0 || args[0] == null)
            {
                throw new RSBException("rsb:evaluation", "Trying to access the value of an attribute that does not exist.");
            }
            else
            {
                valueStr = args[0];
            }

            return valueStr;
        }

        public string Info()
        {

            string info = "<rsb:info title='[item.attr]' descr='Gets the value of the attribute specified.'/>";

            return info;
        }

        public AttributeValueFormatter()
        {

        }
    }

}
