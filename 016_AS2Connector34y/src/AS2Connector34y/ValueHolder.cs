/*
 * Holds one string, empty at first, which SetValue replaces with any value, null included.
 */
#region 


#endregion

namespace AS2Connector34y
{
	public class ValueHolder
	{
		protected internal string Value = "";
		public void SetValue(string value)
		{
			Value = value;
		}
	}
}
