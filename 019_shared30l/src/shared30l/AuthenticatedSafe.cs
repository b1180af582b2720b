/*
 * Encodes and decodes an ASN.1 SEQUENCE with tag 48 that holds a Version value, a ContentChoice
 * and an optional EncryptedData. The optional part is written only while it is enabled. Decoding
 * reads a duplicate of the input in that same fixed order and treats the optional part as present
 * when the next tag read equals 48. Two static pass-throughs return a directory's subdirectories
 * and an assembly description.
 */
using System;
using System.IO;
using System.Reflection;

namespace shared30l
{
	internal sealed class AuthenticatedSafe : Asn1Object
	{
		internal ApplicationStateAccessor Version = new ApplicationStateAccessor();

		internal ContentChoice Content3 = new ContentChoice();

		internal EncryptedData Extensions = new EncryptedData();

		public AuthenticatedSafe()
		{
			base.Tag = 48;
		}

		public override void Encode(AsnStream output)
		{
			AsnStream stream = new AsnStream();
			this.Version.Encode(stream);
			this.Content3.Encode(stream);
			if (this.Extensions.IsEnabled())
			{
				this.Extensions.Encode(stream);
			}
			stream.SetTag(base.Tag);
			output.WriteRaw(stream.BuildBytes(), stream.GetDefiniteMode(), stream.GetBytesWritten(), stream.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream input)
		{
			AsnStream stream = input.Duplicate();
			this.CheckTagExact(stream);
			this.Version.DecodeFrom(stream);
			this.Content3.DecodeFrom(stream);
			// EncryptedData also sets its own tag to 48, so any further SEQUENCE at this point is
			// taken to be Extensions.
			if (stream.TryReadRawInt() == 48)
			{
				this.Extensions.SetEnabled(true);
				this.Extensions.DecodeFrom(stream);
			}
			else
			{
				this.Extensions.SetEnabled(false);
			}
			stream.ReadEndOfContents();
		}

		internal static DirectoryInfo[] GetSubdirectories(DirectoryInfo directory, int keyA, int keyB)
		{
			return directory.GetDirectories();
		}

		internal static string GetDescription(AssemblyDescriptionAttribute attribute, int keyA, int keyB)
		{
			return attribute.Description;
		}
	}
}
