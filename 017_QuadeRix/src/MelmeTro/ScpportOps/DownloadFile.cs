namespace MelmeTro.ScpportOps
{
	/// <summary>
	/// Holds the string helper that the engine's writers call; the SCP download operation itself
	/// is the other part of this class, in DownloadFileOp.cs.
	/// </summary>
	public partial class DownloadFile
	{
		/// <summary>
		/// The parts joined in order, a null part as empty; the last two arguments are ignored.
		/// </summary>
		internal static string JoinStrings(string[] parts, int key1, int key2)
		{
			return string.Concat(parts);
		}
	}
}
