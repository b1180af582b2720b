using System;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Web;
using MelmeTro;

namespace QuadeRix
{
	internal sealed class As2Helper
	{
		public const string NamespaceDeclaration = "<ns prefix='as2' name='http://www.melmetro.com/ns?As2Ops/v2/'/>";

		public const string Prefix = "as2";

		public const string GetLicensedFeaturesOperation = "as2GetLicensedFeatures";

		public const string OperationPrefix = "as2";

		public const string FromHeader = "AS2-From";

		public const string ToHeader = "AS2-To";

		public static RSBException CreateException(string code, string message) 
		{
			return new RSBException(code, message);
		}

		public static string ParseHeaders(HttpRequest request)
		{
			TextBuilder builder = new TextBuilder();
			string[] array = PgpEncryptionProcessor.GetAllKeys<NameValueCollection>(MelmeTro.api.profile_rsd.GetHeaders<HttpRequest>(request, 513, 545), '^', 33) as string[];

			if (array != null)
			{
				for (int i = 0; i < array.Length; i++)
				{
					string text = array[i];

					builder.Append(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(text, ":", CertificateStore4.GetNameValue<string, NameValueCollection>(MelmeTro.api.profile_rsd.GetHeaders<HttpRequest>(request, 531, 563), text, 887, 793), "\r\n", 'õ', 209));
				}
			}

			return builder.ToString();
		}

		public static byte[] ComputeMd5Hash(byte[] data, int offset, int count)
		{
			if (data == null || data.Length < offset + count)
			{
				return null;
			}

			byte[] array;
			try
			{
				IDisposable disposable = SocketConnectionBase.CreateHashAlgorithm<string>("MD5", 367, 'Ň');
				array = MelmeTro.FileOps.Receive.ComputeHashOf<HashAlgorithm>(disposable as HashAlgorithm, data, offset, count, '£', 'î') as byte[];
			}
			catch (Exception)
			{
				array = null;
			}
			return array;
		}

		public static void WriteOutputFiles(RSBContext context, string directory, string fileName, string messageId, bool isAsync)
		{
			if (!(FileUtils.IsNullOrEmpty(directory) || FileUtils.IsNullOrEmpty(fileName) || FileUtils.IsNullOrEmpty(messageId)))
			{
				if (TextHelper2.Matches<string, string>(messageId, "<", 615, 607))
				{
					messageId = TextCodec.TailOfString(messageId, 1);
				}
				if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(messageId, ">", 468, 'ǉ'))
				{
					messageId = TextCodec.Substring(messageId, 0, EncodeStream.GetStringLength<string>(messageId, 96, 87) - 1);
				}
				string[] array = FileUtils.SplitString(directory, PathAndCryptoSupport.JoinPaths<string, string>(FileUtils.GetFileName3(context, fileName), ".*", 440, 415));
				if (array != null)
				{
					for (int j = 0; j < array.Length; j++)
					{
						string text = array[j];
						FileUtils.CopyFileIfNewer(text, FileUtils.CombineRelativePath(directory, TransferPump.ReplaceText<string, string, string>(messageId, FileUtils.ToStringOrEmpty(text), isAsync ? "_asyn" : "", 'Ζ', 'Ν')));
					}
				}
			}
		}

		public static void DeleteMatchingFiles(AS2Port port, string messageId)
		{
			if (!(FileUtils.IsNullOrEmpty(messageId) || FileUtils.IsNullOrEmpty(port.GetRestartPath()) || !FileUtils.FileExists(port.GetRestartPath())))
			{
				try
				{
					foreach (string text in new string[] { "", ".*" })
					{
						string[] array = FileUtils.SplitString(port.GetRestartPath(), PathAndCryptoSupport.JoinPaths<string, string>(messageId, text, 663, 688));
						if (array != null)
						{
							for (int j = 0; j < array.Length; j++)
							{
								try
								{
									FileUtils.DeleteDirectory(array[j]);
								}
								catch (Exception)
								{
								}
							}
						}
					}
					object obj = FileUtils.CombineRelativePath(port.GetRestartPath(), FileUtils.FirstNonEmpty(messageId, "==", ""));
					if (FileUtils.FileExists(obj as string))
					{
						FileUtils.DeleteDirectory(obj as string);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		public static void DeleteFilenameFile(RSBContext context, string directory, string fileName)
		{
			try
			{
				if (!(context == null || FileUtils.IsNullOrEmpty(fileName) || !FileUtils.FileExists(directory) || !FileUtils.IsDirectory(directory)))
				{
					As2Connector.SendTextContent(context, FileUtils.CombineRelativePath(directory, PathAndCryptoSupport.JoinPaths<string, string>(FileUtils.GetFileName3(context, fileName), ".filename", 147, 180)), "", false);
				}
			}
			catch (Exception)
			{
			}
		}

		public static void DeleteAttachmentFile(RSBContext context, string directory, string fileName)
		{
			try
			{
				if (!(context == null || FileUtils.IsNullOrEmpty(fileName) || !FileUtils.FileExists(directory) || !FileUtils.IsDirectory(directory)))
				{
					As2Connector.SendTextContent(context, FileUtils.CombineRelativePath(directory, PathAndCryptoSupport.JoinPaths<string, string>(FileUtils.GetFileName3(context, fileName), ".attachment", 646, 673)), "", false);
				}
			}
			catch (Exception)
			{
			}
		}

		public static string NormalizeEmailAddress(string address)
		{
			if (FileUtils.IsNullOrEmpty(address))
			{
				return address;
			}
			int atIndex = ConnectionHandlerBase2.FindTextIndex<string, string>(address, "@", 833, 809);

			string text = ((atIndex > -1) ? TextCodec.Substring(address, 0, atIndex) : "");

			string domain = address;
			if (EncodeStream.GetStringLength<string>(address, 115, 68) > atIndex + 1)
			{
				domain = TextCodec.TailOfString(address, atIndex + 1);
			}
			char[] array = new char[]
			{
				'(', ')', '<', '>', '@', ' ', ',', ';', ':', '\\',
				'"', '.', '[', ']'
			};

			domain = As2Connector.ReplaceChars(domain, array);
			domain = As2Connector.SanitizeFileName(domain);

			text = As2Connector.ReplaceChars(text, array);
			text = As2Connector.SanitizeFileName(text);

			object obj = TransferPump.ReplaceText<string, string, string>(text, "@", domain, 'ː', '˛');

			return obj as string;
		}
	}

}
