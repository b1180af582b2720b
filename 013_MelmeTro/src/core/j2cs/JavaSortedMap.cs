/*
 * Adds no members; it is a key-sorted JavaTreeMap under another name.
 */
namespace MelmeTro.core.j2cs
{
	internal class JavaSortedMap: JavaTreeMap
	{
	}
}
