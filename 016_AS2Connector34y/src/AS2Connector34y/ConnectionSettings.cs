/*
 * Holds per-connection settings. Some values live in private string fields and the rest in a
 * CipherTransform.TransferContext that the constructor creates and fills with defaults. The
 * accessors read and write those two stores directly, so any code holding the same context sees
 * the changes. The URL, content type, length and option C can be set here but not read back.
 */
using System.Collections;
#nullable disable
namespace AS2Connector34y;

internal sealed class ConnectionSettings
{
	private string title;

	private string optionA;

	private string optionB;

	private string optionC;

	private string optionD;

	private string optionE;

	private bool enabled;

	/// <summary>
	/// Backing store for payload, length, file name, recipient, sender, endpoint, message ID, URL,
	/// content type and profile; every other setting is a field of this class.
	/// </summary>
	private CipherTransform.TransferContext context;

	/// <summary>
	/// Every string starts as "" rather than null, the payload as ComponentBase.EmptyBytes, the
	/// length as 0, the profile as an empty SegmentArrayList and enabled as false. As a result, the
	/// string getters return non-null values until a setter stores null.
	/// </summary>
	internal ConnectionSettings()
	{
		context = new CipherTransform.TransferContext();
		object payload = ComponentBase.EmptyBytes;
		context.Payload = payload as byte[];
		int length = 0;
		context.Length = length;
		title = "";
		object fileName = "";
		context.FileName = fileName as string;
		object recipient = "";
		context.Recipient = recipient as string;
		object sender = "";
		context.Sender = sender as string;
		object endpoint = "";
		context.Endpoint = endpoint as string;
		object messageId = "";
		context.MessageId = messageId as string;
		optionA = "";
		optionB = "";
		object url = "";
		context.Url = url as string;
		optionC = "";
		optionD = "";
		object contentType = "";
		context.ContentType = contentType as string;
		optionE = "";
		enabled = false;
		object profile = new SegmentArrayList();
		context.Profile = profile as ArrayList;
	}

	/// <summary>
	/// Returns the stored array itself, so a caller that writes into it changes the settings.
	/// </summary>
	public byte[] GetKeyBytes()
	{
		object value = context.Payload;
		return (byte[])value;
	}

	/// <summary>
	/// Stores the result of CertificateCodec.CopyBytes rather than the argument directly.
	/// </summary>
	public void SetKeyBytes(byte[] value)
	{
		ConnectionSettings settings = this;
		object copy = CertificateCodec.CopyBytes(value);
		settings.context.Payload = copy as byte[];
	}

	public string Title()
	{
		object value = title;
		return (string)value;
	}

	public void SetTitle(string value)
	{
		title = value;
	}

	public string GetFileName()
	{
		object value = context.FileName;
		return value as string;
	}

	public void SetFileName(string value)
	{
		ConnectionSettings settings = this;
		object text = value;
		settings.context.FileName = text as string;
	}

	/// <summary>
	/// Profile is typed as ArrayList, so this returns null if it holds a list that is not a
	/// SegmentArrayList; the constructor and SetAttributes only store SegmentArrayList values.
	/// </summary>
	public SegmentArrayList GetAttributes()
	{
		object value = context.Profile;
		return value as SegmentArrayList;
	}

	public void SetAttributes(SegmentArrayList value)
	{
		ConnectionSettings settings = this;
		object list = value;
		settings.context.Profile = (ArrayList)list;
	}

	public string GetRecipient()
	{
		object value = context.Recipient;
		return value as string;
	}

	public void SetRecipient(string value)
	{
		ConnectionSettings settings = this;
		object text = value;
		settings.context.Recipient = text as string;
	}

	public string GetSender()
	{
		object value = context.Sender;
		return value as string;
	}

	public void SetSender(string value)
	{
		ConnectionSettings settings = this;
		object text = value;
		settings.context.Sender = text as string;
	}

	public string GetEndpoint()
	{
		object value = context.Endpoint;
		return value as string;
	}

	public void SetEndpoint(string value)
	{
		ConnectionSettings settings = this;
		object text = value;
		settings.context.Endpoint = text as string;
	}

	/// <summary>
	/// The length goes into the context; no getter here reads it back.
	/// </summary>
	public void SetLength(int value)
	{
		ConnectionSettings settings = this;
		int length = value;
		settings.context.Length = length;
	}

	public string GetMessageId()
	{
		object value = context.MessageId;
		return value as string;
	}

	public void SetMessageId(string value)
	{
		ConnectionSettings settings = this;
		object text = value;
		settings.context.MessageId = text as string;
	}

	public string GetOptionA()
	{
		object value = optionA;
		return (string)value;
	}

	public void SetOptionA(string value)
	{
		optionA = value;
	}

	public string GetOptionB()
	{
		object value = optionB;
		return value as string;
	}

	public void SetOptionB(string value)
	{
		optionB = value;
	}

	public void SetUrl(string value)
	{
		ConnectionSettings settings = this;
		object text = value;
		settings.context.Url = text as string;
	}

	public void SetOptionC(string value)
	{
		optionC = value;
	}

	public string GetOptionD()
	{
		object value = optionD;
		return (string)value;
	}

	public void SetOptionD(string value)
	{
		optionD = value;
	}

	public string GetOptionE()
	{
		object value = optionE;
		return value as string;
	}

	public void SetOptionE(string value)
	{
		optionE = value;
	}

	public void SetContentType(string value)
	{
		ConnectionSettings settings = this;
		object text = value;
		settings.context.ContentType = text as string;
	}

	public bool IsEnabled()
	{
		return enabled;
	}

	public void SetEnabled(bool value)
	{
		enabled = value;
	}
}
