/*
 * Represents a namespace declaration as a namespace value plus a prefix name, with the name kept
 * in the f field of an AppLockSettings holder. XmlNode2.FindValue matches declarations on either
 * part. Equals compares a declaration against plain strings, and ToString renders the pair as
 * attribute text.
 */
using System.Runtime.InteropServices;
#nullable disable
namespace AS2Connector34y;

internal sealed class XmlNamespaceDeclaration : EdiNodeBase
{
	[StructLayout(LayoutKind.Auto)]
	internal struct Span
	{
		internal int Start;

		internal int Length;
	}

	private string value;

	public XmlNamespaceDeclaration()
		: this("", "")
	{
	}

	/// <summary>
	/// This field is initialized before either constructor body runs, so the constructor can assign
	/// its f field.
	/// </summary>
	private MelmeTro.As2connectorOps.AppLock.AppLockSettings prefix = new MelmeTro.As2connectorOps.AppLock.AppLockSettings();

	public XmlNamespaceDeclaration(string namespaceValue, string prefixName)
	{
		value = namespaceValue;
		object name = prefixName;
		prefix.f = name as string;
	}

	public string GetValue()
	{
		object result = value;
		return result as string;
	}

	public string GetPrefixName()
	{
		object result = prefix.f;
		return result as string;
	}

	/// <summary>
	/// When StringIndexer.b finds ":" past position 0 in a string, both that string and value are
	/// joined behind the prefix and ":" and then compared. Any other string must equal value
	/// exactly, and non-strings go to the base comparison.
	/// </summary>
	public override bool Equals(object other)
	{
		if (other is string)
		{
			string text = (string)other;
			bool result;
			if (StringIndexer.b<string, string>(text, ":", 1021, 986) > 0)
			{
				result = ConnectorBase.AreEqual<string, string>(MatchReader.JoinOrReplace<string, string, string>(prefix.f, ":", text, 520, 584), MatchReader.JoinOrReplace<string, string, string>(prefix.f, ":", value, 455, 391), 417, 'Ƙ');
			}
			else
			{
				result = text.Equals(value);
			}
			return result;
		}
		return base.Equals(other);
	}

	public override int GetHashCode()
	{
		int hash = base.GetHashCode();
		return hash;
	}

	public override string ToString()
	{
		object buffer = new TextBuffer();
		(buffer as TextBuffer).AppendText("");
		if (!ConnectorBase.AreEqual<string, string>(prefix.f, "xmlns", 311, 'Ď'))
		{
			((TextBuffer)buffer).AppendText(ContextHelper.JoinStrings<string, string>(":", prefix.f, 'ˏ', 'ʆ'));
		}
		(buffer as TextBuffer).AppendText(MatchReader.JoinOrReplace<string, string, string>("=\"", value, "\"", 954, 1018));
		object text = ((TextBuffer)buffer).ToText();
		return text as string;
	}

	/// <summary>
	/// MemberwiseClone shares the prefix holder, so changing f on the clone also changes it on the
	/// original.
	/// </summary>
	public override object Clone()
	{
		object copy = MemberwiseClone();
		return copy;
	}
}
