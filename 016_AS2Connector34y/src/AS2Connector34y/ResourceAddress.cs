/*
 * Holds the parts of a qualified node name and compares names against them. MatchesTarget accepts
 * a name equal, ignoring case, to Target, to Prefix, or to the path that BuildPath forms.
 */
#nullable disable
namespace AS2Connector34y;

internal sealed class ResourceAddress
{
	public string Prefix;

	public string Namespace;

	public string BasePath;

	public string Target;

	public ResourceAddress()
	{
		Prefix = "";
		Namespace = "";
		BasePath = "";
		Target = "";
	}

	public ResourceAddress(string name)
	{
		Prefix = name;
		Namespace = "";
		BasePath = "";
		Target = name;
	}

	public ResourceAddress(string namespaceName, string prefix, string basePath, string target)
	{
		Prefix = prefix;
		Namespace = namespaceName;
		BasePath = basePath;
		Target = target;
	}

	/// <summary>
	/// Joins BasePath and Prefix, adding "/" between them only when BasePath is non-empty and lacks
	/// a trailing "/": BasePath "a/b" with Prefix "c" gives "a/b/c".
	/// </summary>
	public string BuildPath()
	{
		string path = Prefix;
		if (HashDeriveBytes.GetStringLength<string>(BasePath, 'Ϛ', 'ω') > 0 && !As2Message.EndsWithToken<string, string>(BasePath, "/", 899, 978))
		{
			path = ContextHelper.JoinStrings<string, string>("/", path, 'j', '#');
		}
		path = BasePath + path;
		return path;
	}

	public bool MatchesTarget(string name)
	{
		return CertificateCodec.EqualsIgnoreCase(Target, name) || CertificateCodec.EqualsIgnoreCase(Prefix, name) || CertificateCodec.EqualsIgnoreCase(name, BuildPath());
	}
}
