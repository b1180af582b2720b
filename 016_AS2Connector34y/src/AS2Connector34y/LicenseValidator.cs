/*
 * Works out the license edition from licenseData, which CheckEc2License fills. It writes a banner
 * into licenseText[0] and a partner limit into partnerLimit[0], because the single-element arrays
 * act as out parameters. It then counts partner configurations in the data directory and throws
 * RSBException when there are too many. For the free edition under an HTTP context, it also checks
 * that the host's SERVER_SOFTWARE has a fixed prefix.
 */
using System;
using System.Security.Cryptography;
using MelmeTro;
using AS2Connector34y;

namespace AS2Connector34y;

public class LicenseValidator
{
	public static void CheckLicense(RSBContext context)
	{
		// Throwaway arrays are passed, so only the exceptions matter to this caller.
		ValidateLicense(context, new string[1], new int[1]);
	}
	
	//Checks Validity Of License and Gives Partner Limit.
	public static void ValidateLicense(RSBContext context, string[] licenseText, int[] partnerLimit)
	{
		var licenseMark = 'C';
		string partnerWord = "PARTNER";
		string partnerName = "trading partner";
		var licenseData = new byte[1][];
		LicenseChecker.CheckEc2License(licenseText, licenseData, context);

		// IsExpiredLicense always returns false, so this branch is not taken.
		if (LicenseChecker.IsExpiredLicense())
		{
			licenseText[0] = "[TIME-LIMITED-BETA]";
			partnerLimit[0] = 999;
		}
		else if (LicenseUtil.Q(licenseData[0][5]))
		{
			// When LicenseUtil.Q returns true for byte 5, the limit is 10.
			partnerLimit[0] = 10;
			licenseText[0] = XxteaEncryptTransform.JoinValues<object, object, object>("[30 DAY TRIAL VERSION - ", LicenseUtil.SS(licenseData[0]), " DAYS LEFT]", 308, 333);
		}
		else if (licenseData[0][6] != (byte)licenseMark)
		{
			// Limit 0 marks the free edition, which allows at most one partner. The same result
			// applies below when byte 7, 8 or 9 is not an ASCII digit (48 to 57).
			partnerLimit[0] = 0;
			licenseText[0] = MatchReader.JoinOrReplace<string, string, string>("[FREE SINGLE ", partnerWord, " VERSION]", 132, 196);
		}
		else if (licenseData[0][7] < 48 || licenseData[0][7] > 57)
		{
			partnerLimit[0] = 0;
			licenseText[0] = MatchReader.JoinOrReplace<string, string, string>("[FREE SINGLE ", partnerWord, " VERSION]", 388, 452);
		}
		else if (licenseData[0][8] < 48 || licenseData[0][8] > 57)
		{
			partnerLimit[0] = 0;
			licenseText[0] = MatchReader.JoinOrReplace<string, string, string>("[FREE SINGLE ", partnerWord, " VERSION]", 955, 1019);
		}
		else if (licenseData[0][9] < 48 || licenseData[0][9] > 57)
		{
			partnerLimit[0] = 0;
			licenseText[0] = MatchReader.JoinOrReplace<string, string, string>("[FREE SINGLE ", partnerWord, " VERSION]", 994, 930);
		}
		else
		{
			// Bytes 7 to 9 are read as three decimal digits; for example, '0','2','5' give 0*100 +
			// 2*10 + 5 = 25.
			partnerLimit[0] = 100 * (licenseData[0][7] - 48) + 10 * (licenseData[0][8] - 48) + (licenseData[0][9] - 48);
		}

		// A limit of 999 or more skips counting.
		if (partnerLimit[0] < 999)
		{
			var withinLimit = false;

			try
			{
				var dataDirectory = MelmeTro.As2connectorOps.Util.GetDataDirectory(context);
				if (!(dataDirectory is string && HashDeriveBytes.GetStringLength<string>((string)dataDirectory, 'æ', 'õ') != 0))
				{
					// This exception is caught below, leaving withinLimit false, so it is reported
					// as the partner-limit error.
					throw new RSBException("License", "The data directory was not found for this application.");
				}

				var partnerCount = 0;
				if (FileHelper.i((string)dataDirectory))
				{
					var directories = FileHelper.y((string)dataDirectory, "*");
					var index = 0;
				
					while (index < ((string[])directories).Length)
					{
						var configPath = FileHelper.L(((string[])directories)[index], "partner.cfg");
						if (FileHelper.V((string)configPath))
						{
							// Counts each directory entry whose partner.cfg path passes
							// FileHelper.V.
							partnerCount++;
						}

						index++;
					}
				}

				// With limit 0, up to one partner passes; otherwise the count must not exceed the
				// limit.
				withinLimit = partnerLimit[0] == 0 ? partnerCount <= 1 : partnerCount <= partnerLimit[0];
			}
			catch (Exception)
			{
			}

			// Any failure during counting also ends up here, because withinLimit stays false.
			if (!withinLimit)
			{
				if (partnerLimit[0] == 0)
				{
					throw new RSBException("License", MatchReader.JoinOrReplace<string, string, string>("The configuration has more than one ", partnerName, " which is not supported.", 452, 388));
				}

				var message = MatchReader.JoinOrReplace<string, string, string>("Only {0} ", partnerName, "/s are supported in this version. Please contact sales@melmetro.com to enable support for more host configurations.", 1006, 942);
				throw new RSBException("License", FileHelper.cc(message, new string[] { FileHelper.RS(partnerLimit[0]) }));
			}
		}

		// The server check applies only to limit 0 when an HTTP context exists.
		if (partnerLimit[0] != 0 || DsaRawKey.GetHttpContext(835, 849) == null)
		{
			return;
		}

		bool isEmbeddedServer;
		try
		{
			isEmbeddedServer = DsaRawKey.GetHttpContext(408, 394).Request.ServerVariables.Get("SERVER_SOFTWARE").StartsWith("MelmeTro AppServer");
		}
		catch
		{
			// A failure to read the header counts as the embedded server, so it does not reject.
			isEmbeddedServer = true;
		}

		if (!isEmbeddedServer)
		{
			throw new RSBException("License", "This version of the MelmeTro AS2 Connector only works with the embedded server. To host the MelmeTro AS2 Connector in another environment, please upgrade your license.");
		}
	}

	/// <summary>
	/// Returns algorithm.BlockSize when value XOR key equals 51, and otherwise returns value
	/// itself; for example, value 51 and key 0 give BlockSize.
	/// </summary>
	internal static int GetCipherBlockSize<T0>(T0 algorithm, int value, short key) where T0 : SymmetricAlgorithm
	{
		var blockSize = 0;
		switch ((value ^ key) - 51)
		{
		case 0:
			blockSize = algorithm.BlockSize;
			break;
		default:
			blockSize = value;
			break;
		}

		return blockSize;
	}
}
