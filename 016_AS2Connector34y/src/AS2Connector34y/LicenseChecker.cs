/*
 * Checks whether the context's "_profile" item marks the license as "ec2", and if so requires an
 * "ec2nodeid" from the "_about" item. It then passes the node id, together with the caller's
 * arrays, to AddressToUint.B. Its helpers run a reflection or marshalling call only when the XOR
 * of two arguments equals a fixed value.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using MelmeTro;

namespace AS2Connector34y;

internal sealed class LicenseChecker
{
	public static void CheckEc2License(string[] licenseText, byte[][] licenseData, RSBContext context)
	{
		// This value is kept when the context is null or the license type is not "ec2".
		object nodeId = LicenseUtil.hT();
		if (context != null)
		{
			RSBLanguageService rSBLanguageService = (RSBLanguageService)context.GetService("language.service");
			RSBItem rSBItem = rSBLanguageService.GetItem("_profile");
			object licenseType = rSBItem.GetAttr("license_type_global");
			if (licenseType is string && ConnectorBase.AreEqual<string, string>(GetTaskCommand.TransformString<string>((string)licenseType, 'ƅ', 'Ƽ'), "ec2", 779, '̲'))
			{
				rSBItem = rSBLanguageService.GetItem("_about");
				nodeId = rSBItem.GetAttr("ec2nodeid");
				// A missing, non-string or empty node id stops validation with an RSBException.
				if (!(nodeId is string) || HashDeriveBytes.GetStringLength<string>((string)nodeId, 'Ý', 'Î') == 0)
				{
					throw new RSBException("rsb:license", "No EC2 instance id was found for this machine.");
				}
			}
		}
		// A non-string node id reaches this call as null.
		AddressToUint.B(0, null, new int[1], licenseText, licenseData, true, nodeId as string);
	}

	internal static bool IsExpiredLicense()
	{
		return false;
	}

	/// <summary>
	/// Returns null, without reading the field, unless key XOR check equals 73. The two helpers
	/// below gate the same way, with 82 and 27.
	/// </summary>
	internal static object GetFieldValue<T0, T1>(T1 field, T0 target, char key, short check) where T1 : FieldInfo
	{
		object result = null;
		if ((key ^ check) - 73 == 0)
		{
			result = field.GetValue(target);
		}
		return result;
	}

	internal static void CopyToUnmanaged(char[] source, int startIndex, nint destination, int length, short key, short check)
	{
		if ((check ^ key) - 82 == 0)
		{
			Marshal.Copy(source, startIndex, destination, length);
		}
	}

	internal static string PtrToAnsiString(nint pointer, char key, int check)
	{
		string text = null;
		if ((check ^ key) - 27 == 0)
		{
			text = Marshal.PtrToStringAnsi(pointer);
		}
		return text;
	}
}
