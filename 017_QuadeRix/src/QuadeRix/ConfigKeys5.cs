/*
 * Names the lowercase keys under which port settings are stored, including the autosend and
 * autoreceive flags that the automation pass reads. ConvertToChars casts its argument to string
 * and returns its characters.
 */
namespace QuadeRix
{
/// <summary>
/// Keys of the port settings.
/// </summary>
public class ConfigKeys5
{
	public const int FlagOne = 1;
	public const int FlagTwo = 2;
	public const string UserKey = "user";
	public const string PasswordKey = "password";
	public const string OtherKey = "other";
	public const string AutoSendKey = "autosend";
	public const string AutoReceiveKey = "autoreceive";
	public const string ReceiveIntervalKey = "receiveinterval";
	public const string LocalFileSchemeKey = "localfilescheme";
	public const string LastQueryTimestampKey = "lastquerytimestamp";
	public const string BatchResultsKey = "batchresults";
	public const string RootElementKey = "rootelement";

	public ConfigKeys5 ()
	{
	}

	internal static char[] ConvertToChars<T0> (T0 text, short tag1, short tag2) where T0 : class
	{
		// Throws InvalidCastException when text is not a string.
		return ((string)(object)text).ToCharArray();
	}

  }
}
