/*
 * Holds one mutable string, starting empty and replaced through SetValue.
 */
namespace SFTPConnector10U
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
