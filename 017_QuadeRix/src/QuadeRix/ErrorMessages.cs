/*
 * Holds fixed error-message constants and a nested mutable record that groups key buffers, element
 * blocks, a length, a position and input and output string lists.
 */
using MelmeTro;

namespace QuadeRix {
internal sealed class ErrorMessages
{
	/// <summary>
	/// Each message starts with an EEDM code, three digits and a colon, followed by readable text.
	/// </summary>
	public const string DecryptionErrorMessage = "EEDM699: Decryption Error";
	public const string SignatureErrorMessage = "EEDM604: The signature could not be verified.";
	public const string InvalidSecuritySelectionMessage = "EEDM113: Invalid \"receipt-security-selection\"";
	public const string MissingFromIdentifierMessage = "EEDM100: Missing \"from\" Common Code Identifier code";
	public const string MissingToIdentifierMessage = "EEDM101: Missing \"to\" Common Code Identifier";
	public const string MissingInputFormatMessage = "EEDM102: Missing input format";
	public const string MissingDataFileMessage = "EEDM103: Missing data file";

	internal sealed class RequestContext
	{
		internal TextBuffer2 EncryptionKey;
		internal TextBuffer2 SigningKey;
		internal TextBuffer2 DecryptionKey;
		internal ElementList PayloadBlock;
		internal ElementList HeaderBlock;
		internal ElementList FooterBlock;
		internal int Length;
		internal int Position;
		internal StringList InputStream;
		internal StringList OutputStream;

		/// <summary>
		/// Nothing is set here, so every reference field starts null and Length and Position start
		/// at zero.
		/// </summary>
		internal RequestContext()
		{
		}
	}
}

}
