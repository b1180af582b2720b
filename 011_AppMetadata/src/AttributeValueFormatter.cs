/*
 * Returns the single value of an attribute to a script expression, raising an rsb:evaluation
 * RSBException when the attribute has several values or none. The several-values check runs first.
 * So ["a","b"] reports an array, [] or [null] reports a missing attribute, and ["x"] returns "x".
 */
namespace App.Metadata
{
	using MelmeTro;

	internal sealed class AttributeValueFormatter : RSBFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
            bool single = values.Length <= 1;
			if (single == false)
			{
                throw new RSBException("rsb:evaluation", "Trying to access the value of an attribute which is actually an array (i.e. has multiple values)." +
                                                         "Please use attrname# to get the count of values available, or attrnames#1 to get a particular value from the array.");
			}

            bool missing = values.Length == 0 || values[0] == null;
			if (missing == true)
			{
				throw new RSBException("rsb:evaluation", "Trying to access the value of an attribute that does not exist.");
			}

			string value = values[0];
			return value;
		}

		public string Info()
		{
            string info = "<rsb:info title='[item.attr]' descr='Gets the value of the attribute specified.'/>";
            return info;
		}
	}
}
