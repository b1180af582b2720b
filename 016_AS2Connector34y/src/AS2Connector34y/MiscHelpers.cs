#region Using directives

using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text.RegularExpressions;

using MelmeTro;
#endregion

namespace AS2Connector34y
{

/// <summary>
///  Helper methods for the profile operations.
/// </summary>
internal sealed class MiscHelpers
{

	/// <summary>
	///  Returns an RSBException with the given error and message, adding the prefix.
	/// </summary>
	/// <param name='error'> The error code </param>
	/// <param name='msg'> The message </param>
	/// <returns> An RSBException for the error </returns>
	public static RSBException CreateProtocolException(string error, string msg)
	{
	// Every code gets the "a2p:" prefix, e.g. "SetSelf" becomes "a2p:SetSelf".
	return new RSBException( ( "a2p:" + error), msg);
	} //Error

	/// <summary>
	///  Returns the file path, mapped against the base directory when only the mapped path is found.
	/// </summary>
	/// <param name='baseDir'> The directory used to map a relative path. </param>
	/// <param name='file'> The file to resolve. </param>
	/// <returns> The resolved file path. </returns>
	public static string ResolvePath(string baseDir, string file)
	{
	// Empty input is returned as is, with no lookup.
	if (QuadeRix.FileUtils.IsNullOrEmpty(file))
		return file;

		// The joined path is used only when the file is not found as given but is found under
		// baseDir; any error during the check keeps the original path.
		try
		{
			if (!QuadeRix.FileUtils.FileExists(file))
				if (QuadeRix.FileUtils.FileExists(QuadeRix.FileUtils.CombineRelativePath(baseDir, file)))
					file = QuadeRix.FileUtils.CombineRelativePath(baseDir, file);
		}
		catch (Exception) {}

		return file;
	} //ResolvePath

	internal static void ApplySocketOption<T0>(T0 socket, SocketOptionLevel level, SocketOptionName name, int value, char key1, short key2) where T0 : Socket
	{
		socket.SetSocketOption(level, name, value);
	}

	internal static bool PollSocket<T0>(T0 socket, int microSeconds, SelectMode mode, int key1, short key2) where T0 : Socket
	{
		return socket.Poll(microSeconds, mode);
	}

	internal static Match GetMatchAt<T0>(T0 matches, int index, char key1, char key2) where T0 : MatchCollection
	{
		return matches[index];
	}

	internal static ProcessStartInfo GetProcessStartInfo<T0>(T0 process, short key1, int key2) where T0 : Process
	{
		return process.StartInfo;
	}

} //MiscHelpers

}
