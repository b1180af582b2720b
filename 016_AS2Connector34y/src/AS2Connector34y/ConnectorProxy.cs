/*
 * Wraps a DOM-mode XmlParser and exposes its current position: the current nodes, attributes and
 * children are read through count and indexed getters, and a few getters return single names and
 * values. The parser is created once in the constructor and released by Dispose. Calls that can
 * fail with ConnectorException2 rethrow it wrapped in As2Exception. Each Transfer method and
 * OnError forwards its arguments to an optional IMessageSink and does nothing when no sink was
 * given.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y
{
public class ConnectorProxy: ITransferWriter, IDisposable
{
	/// <summary>
	/// Optional and never reassigned after construction; each forwarding method checks it for null.
	/// </summary>
	private IMessageSink sink;
	/// <summary>
	/// Owns the parser; Dispose disposes it and clears the reference.
	/// </summary>
	private InsituOperationBase.HandlerHolder holder;
	
	public ConnectorProxy():this(null)
	{ }
	
	public ConnectorProxy(IMessageSink messageSink)
	{
		// Handler is cleared before the try so that, if the XmlParser constructor throws, Dispose
		// finds null and skips disposal.
		holder = new InsituOperationBase.HandlerHolder();
		holder.Handler = null;
		this.sink = messageSink;
		// A ConnectorException2 from any setup step is swallowed, so the handler can be left
		// created but only partly configured.
		try
		{
			// This proxy, as an ITransferWriter, is passed for both constructor arguments.
			holder.Handler = new XmlParser(this, this);
			holder.Handler.SetDomMode(true);
			holder.Handler.SetIgnoreBlankText(true);
			holder.Handler.SetTreeBuilding(true);
			holder.Handler.ValidateXPath("");
		}
		catch (ConnectorException2)
		{
		}
	}

	/// <summary>
	/// Safe to call twice, because the second call finds Handler already null.
	/// </summary>
	public void Dispose()
	{
		if (holder.Handler != null)
		{
			holder.Handler.Dispose();
			holder.Handler = null;
		}
	}

	public void SetOption(bool enabled)
	{
		try
		{
			holder.Handler.SetDomMode(enabled);
		}
		catch (ConnectorException2 ex)
		{
			throw new As2Exception(ex);
		}
	}

	/// <summary>
	/// The count and the two getters below it read the same current-nodes list, so valid indexes
	/// for them run from 0 to this count minus one.
	/// </summary>
	public int GetOptionCount()
	{
		int num = SystemIPHlpAPI.CountListEntries<ArrayList>(holder.Handler.GetCurrentNodes(), 514, 549);
		return num;
	}

	public string GetCharSequenceItem(int index)
	{
		// The "as string" conversion yields null for a non-string prefix, whereas the "(string)"
		// casts used elsewhere throw InvalidCastException.
		string text = ((XmlNamespaceDeclaration)XxteaEncryptTransform.GetItemAt<ArrayList>(holder.Handler.GetCurrentNodes(), index, 'Ǽ', 510)).GetPrefixName() as string;
		return text;
	}

	public string GetComparableText(int index)
	{
		string text = ((XmlNamespaceDeclaration)XxteaEncryptTransform.GetItemAt<ArrayList>(holder.Handler.GetCurrentNodes(), index, '§', 165)).GetValue() as string;
		return text;
	}

	/// <summary>
	/// Counts the current-attributes list, which is indexed by the next four getters.
	/// </summary>
	public int GetStatusCount()
	{
		int num = SystemIPHlpAPI.CountListEntries<ArrayList>(holder.Handler.GetCurrentAttributes(), 228, 195);
		return num;
	}

	public string GetCloneableItem(int index)
	{
		string text = (string)((HeaderParameter2)XxteaEncryptTransform.GetItemAt<ArrayList>(holder.Handler.GetCurrentAttributes(), index, 'ɡ', 611)).GetName();
		return text;
	}

	public string GetCloneableText(int index)
	{
		string text = ((HeaderParameter2)XxteaEncryptTransform.GetItemAt<ArrayList>(holder.Handler.GetCurrentAttributes(), index, 'ó', 241)).GetSection() as string;
		return text;
	}

	public string GetConvertibleText(int index)
	{
		string text = ((HeaderParameter2)XxteaEncryptTransform.GetItemAt<ArrayList>(holder.Handler.GetCurrentAttributes(), index, 'ʍ', 655)).GetPrefix() as string;
		return text;
	}

	public string GetEquatableText(int index)
	{
		string text = (string)((HeaderParameter2)XxteaEncryptTransform.GetItemAt<ArrayList>(holder.Handler.GetCurrentAttributes(), index, 'Ƃ', 384)).GetDnName();
		return text;
	}

	/// <summary>
	/// Counts the current-children list, which is indexed by the next four getters.
	/// </summary>
	public int GetPortCount()
	{
		int num = SystemIPHlpAPI.CountListEntries<ArrayList>(holder.Handler.GetCurrentChildren(), 345, 382);
		return num;
	}

	public string GetEquatableItem(int index)
	{
		string text = ((XmlNode2)XxteaEncryptTransform.GetItemAt<ArrayList>(holder.Handler.GetCurrentChildren(), index, '͠', 866)).GetKey() as string;
		return text;
	}

	public string GetConvertibleItem(int index)
	{
		string text = (string)((XmlNode2)XxteaEncryptTransform.GetItemAt<ArrayList>(holder.Handler.GetCurrentChildren(), index, 'Ʉ', 582)).GetNamespace();
		return text;
	}

	public string GetCloneableItemValue(int index)
	{
		string text = (string)((XmlNode2)XxteaEncryptTransform.GetItemAt<ArrayList>(holder.Handler.GetCurrentChildren(), index, '̾', 828)).GetPrefix();
		return text;
	}

	public string GetComparableItem(int index)
	{
		string text = ((XmlNode2)XxteaEncryptTransform.GetItemAt<ArrayList>(holder.Handler.GetCurrentChildren(), index, 'ǂ', 448)).GetText() as string;
		return text;
	}

	public string GetConvertibleValue()
	{
		return (string)holder.Handler.GetCurrentLocalName();
	}

	public string GetComparableValue()
	{
		return holder.Handler.GetCurrentNamespaceUri() as string;
	}

	public string GetEquatableValue()
	{
		return (string)holder.Handler.GetParentName();
	}

	public string GetObjectValue()
	{
		return holder.Handler.GetCurrentName() as string;
	}

	/// <summary>
	/// This is the same call the constructor makes with an empty string. A ConnectorException2 from
	/// it is rethrown as As2Exception.
	/// </summary>
	public void SetText(string text)
	{
		try
		{
			holder.Handler.ValidateXPath(text);
		}
		catch (ConnectorException2 ex)
		{
			throw new As2Exception(ex);
		}
	}

	public string GetEnumerableValue()
	{
		return (string)holder.Handler.GetCurrentNodeValue();
	}

	public string GetComparableName()
	{
		return (string)holder.Handler.GetCurrentValue();
	}

	public string GetEquatableName()
	{
		return holder.Handler.GetCurrentDataValue() as string;
	}

	/// <summary>
	/// A config value that is not a string comes back as null rather than as an error.
	/// </summary>
	public string QueryText(string name)
	{
		object value;
		try
		{
			value = holder.Handler.GetConfigValue(name);
		}
		catch (ConnectorException2 ex)
		{
			throw new As2Exception(ex);
		}
		return value as string;
	}

	public void SetTextValue(string text)
	{
		try
		{
			holder.Handler.Write(text);
		}
		catch (ConnectorException2 ex)
		{
			throw new As2Exception(ex);
		}
	}

	/// <summary>
	/// Virtual, so a subclass can handle the data itself instead of relying on the sink.
	/// </summary>
	public virtual void TransferBytes(byte[] data)
	{
		if (sink != null)
		{
			sink.SendBytes(data);
		}
	}

	public virtual void TransferText(string text)
	{
		if (sink != null)
		{
			sink.SendText(text);
		}
	}

	public virtual void TransferRecord(string first, string second, string third, bool flag)
	{
		if (sink != null)
		{
			sink.SendHeader(first, second, third, flag);
		}
	}

	public virtual void TransferLabel(string text)
	{
		if (sink != null)
		{
			sink.SendLine(text);
		}
	}

	public virtual void OnError(int code, string message)
	{
		if (sink != null)
		{
			sink.SendNumbered(code, message);
		}
	}

	public virtual void TransferList(string name, string[] values)
	{
		if (sink != null)
		{
			sink.SendList(name, values);
		}
	}

	public virtual void TransferName(string text)
	{
		if (sink != null)
		{
			sink.SendKey(text);
		}
	}

	public virtual void TransferValue(string text)
	{
		if (sink != null)
		{
			sink.SendValue(text);
		}
	}

	public virtual void TransferTag(string text)
	{
		if (sink != null)
		{
			sink.SendMarker(text);
		}
	}

	public virtual void TransferPair(string name, string value)
	{
		if (sink != null)
		{
			sink.SendPair(name, value);
		}
	}

	public virtual void TransferFlagged(string first, string second, string third, bool flag)
	{
		if (sink != null)
		{
			sink.SendRecord(first, second, third, flag);
		}
	}

	public virtual void TransferKey(string name, string value)
	{
		if (sink != null)
		{
			sink.SendEntry(name, value);
		}
	}

	/// <summary>
	/// Fills the buffer with non-zero random bytes only when check XOR key equals 108; otherwise
	/// the buffer is left unchanged.
	/// </summary>
	internal static void FillRandomBytes<T0>(T0 generator, byte[] buffer, short key, short check) where T0 : RandomNumberGenerator
	{
		if (((check ^ key) - 108) == 0)
		{
			generator.GetNonZeroBytes(buffer);
		}
	}

	/// <summary>
	/// Auto layout lets the runtime order the fields, so this struct cannot be passed to unmanaged
	/// code by layout.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	internal struct StateBox
	{
		internal IntegerEncoder Value;
	}
}

}
