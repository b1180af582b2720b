/*
 * Returns an attribute's single value as a string, or throws an rsb:evaluation RSBException when
 * the input holds more than one value or its only value is null; Info supplies the '[item.attr]'
 * description markup.
 */
using MelmeTro;

namespace shared30l
{
	/// <summary>
	/// Formatter that gets the value of a single attribute from an item.
	/// </summary>
	sealed class AttributeValueFormatter : RSBFormatter
	{
		public string Format( string[]  values,  string[]  args ) {
			string  result;

// Two or more values means an array attribute, so the message points callers to the # and #1 forms
// instead.
if( values.Length > 1 )
  {
  throw new MelmeTro.RSBException( "rsb:evaluation", "Trying to access the value of an attribute which is actually an array (i.e. has multiple values)." + "Please use attrname# to get the count of values available, or attrnames#1 to get a particular value from the array." );
}

if( values[0] == null )
{
throw new MelmeTro.RSBException( "rsb:evaluation", "Trying to access the value of an attribute that does not exist." );
}

result = values[0];

return result;
	}

		public string Info() {
			string  info = "<rsb:info title='[item.attr]' descr='Gets the value of the attribute specified.'/>";

return info;
	}
	}
}
