using System.IO;
using MelmeTro;

namespace ZipOpsc
{
	/// <summary>
	/// The archive input of the ZipOps operations: e opens the file the "archive" input names
	/// (mapped by the context) for reading; G closes it. A missing input is an error.
	/// </summary>
	internal static class ArchiveOpener
	{
		internal static object e(RSBContext ctx, string input)
		{
			if (string.IsNullOrEmpty(input))
			{
				throw new RSBException("", "The archive input is required.");
			}
			return new ArchiveSource(ctx.MapPath(input));
		}
	}

	internal sealed class ArchiveSource : FileStream
	{
		public ArchiveSource(string path) : base(path, FileMode.Open, FileAccess.Read, FileShare.Read)
		{
		}

		public void G()
		{
			Close();
		}
	}

	/// <summary>The info text of an operation, built part by part (Append adds one).</summary>
	internal sealed class InfoBuilder
	{
		private readonly System.Text.StringBuilder text = new System.Text.StringBuilder();

		public void Append(string part)
		{
			text.Append(part);
		}

		public override string ToString()
		{
			return text.ToString();
		}
	}
}
