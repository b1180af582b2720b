/*
 * Holds a SEQUENCE of Pkcs12Bag items and encodes them like the other frame sets, with CreateFrame
 * supplying a fresh Pkcs12Bag. Also has registry subkey helpers and a SafeBagAttributes holder of
 * regex options and a label.
 */
using System.Text.RegularExpressions;

namespace SmtpOpsu
{
	internal sealed class SafeContentsSet : FrameStream
	{
		internal static object F<T0, T1>(T0 a, T1 name, int c, int d) where T0 : class where T1 : class { return ((Microsoft.Win32.RegistryKey)(object)a).OpenSubKey((string)(object)name); }
		/// <summary>
		/// RegistryKey.OpenSubKey returns null when the subkey does not exist, so the result needs
		/// a null check.
		/// </summary>
		internal static object OpenSubKey<T0, T1>(T0 a, T1 name, int c, int d) where T0 : class where T1 : class { return ((Microsoft.Win32.RegistryKey)(object)a).OpenSubKey((string)(object)name); }

		public SafeContentsSet()
		{
			ExpectedTag = 48;
		}

		public override void Encode(Asn1Codec writer)
		{
			object codec = new Asn1Codec();
			int index = 0;
			while (index < Frames.GetSize())
			{
				// A non-Pkcs12Bag item throws SmtpException 222.
				if (!(Frames.ItemAt(index) is Pkcs12Bag))
				{
					throw new SmtpException(222, "Type validation error in SafeContents.");
				}
				((Pkcs12Bag)Frames.ItemAt(index)).Encode((Asn1Codec)codec);
				index++;
			}
			((Asn1Codec)codec).SetIdentifier(ExpectedTag);
			writer.WriteEncoded(((Asn1Codec)codec).BuildEncoding());
		}

		protected internal override AsnElement CreateFrame()
		{
			object frame = new Pkcs12Bag();
			return (AsnElement)frame;
		}

		internal sealed class SafeBagAttributes
		{
			internal RegexOptions Options;

			internal string Label;

			internal SafeBagAttributes()
			{
			}
		}
	}
}
