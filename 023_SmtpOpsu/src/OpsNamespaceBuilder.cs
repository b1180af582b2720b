/*
 * Builds an XML ns element whose name URI embeds the operations name and version;
 * BuildNamespaceXml uses the name as prefix and version 1.
 */
using MelmeTro;

namespace SmtpOpsu{
public class OpsNamespaceBuilder
{	private OpsNamespaceBuilder()
	{
	}
	static public string BuildNamespaceXml(string name)
	{
		return BuildNamespaceElement(name,name,1);
	}
	static public string BuildNamespaceElement(string name,string prefix,int version)
	{
		return "<ns prefix='" + prefix + "' name='http://www.opsvendor.example/ns?" + name + "Ops/v" + version + "/' />";
	}
}

}
