using System.IO;

namespace SmtpOpsu
{
	/// <summary>
	/// Reads another stream through a buffer.
	/// </summary>
	internal sealed class BufferedReadStream : StreamWrapper2
	{
		/// <summary>Whether the macOS Security framework (the native trust evaluation) is at hand.</summary>
		internal static bool E(int c, int d)
		{
			return Directory.Exists("/System/Library/Frameworks/Security.framework");
		}

		internal BufferedReadStream(Stream inner) : base(new BufferedStream(inner))
		{
		}

		/// <summary>
		/// The larger of two positions (the last space or tab a header line can break at).
		/// </summary>
		internal static int F(int first, int second, int guard1, int guard2)
		{
			return System.Math.Max(first, second);
		}
	}
}
