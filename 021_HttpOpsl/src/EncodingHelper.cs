using System;
using System.Collections;
using System.Text;

namespace HttpOpsl
{
	public class EncodingHelper : NewLineConstants
	{
		public static string[] SplitWithOptions(string text, string separators, bool trim, bool keepEmpty)
		{
			bool hasText = text != null && FileReadStream.GetStringLength<string>(text, 430, 'ƿ') != 0;
			if(!hasText)
			return new string[0];
			
			char[] chars = (char[])(object)BufferedStage.ConvertToChars<string>(text, 1000, 939);
			
			char[] delimiters = (char[])(object)BufferedStage.ConvertToChars<string>(separators, 175, 236);
			
			ArrayList parts = new ObjectList();
			
			int start = 0;
			
			for(int pos = 0; pos < chars.Length; pos++)
			{
				for(int d = 0; d < delimiters.Length; d++)
				{
					if(chars[pos] != delimiters[d])
					continue;
					
					int from = start;
					
					int to = pos;
					
					if(trim)
					{
						while(from < to && NameSequenceCodec.IsWhiteSpaceFlag(chars[from], 711, 703))
						++from;
						
						while(from < to && NameSequenceCodec.IsWhiteSpaceFlag(chars[to - 1], 1001, 913))
						--to;
					}
					
					if(from != to || keepEmpty)
					SequencePipeline.AddUnique<object, ArrayList>(parts, SubstringRange(text, from, to), 850, 'ͱ');
					
					start = pos + 1;
					break;
				}
			}
			
			if(start < FileReadStream.GetStringLength<string>(text, 246, 'ç'))
			((ObjectList)parts).Add(SubstringFrom(text, start));
			
			return (string[])((ObjectList)parts).ToArray(typeof(string));
		}
		
		public static string[] SplitWithFlag(string text, string separators, bool trim)
		{
			object parts = SplitWithOptions(text, separators, trim, false);
			return parts as string[];
		}
		
		public static string[] SplitText(string text, string separators)
		{
			Array parts = SplitWithFlag(text, separators, false);
			return (string[])(object)parts;
		}
		
		public static string ReadSubstring(TextBuilder builder, int start, int end)
		{
			IEquatable<string> part = builder.Substring(start, end - start);
			return (string)(object)part;
		}
		
		public static string SubstringFrom(string text, int start)
		{
			object part = FirewallSettings.ExtractSubstring<string>(text, start, 'ƌ', 'Ư');
			return part as string;
		}
		
		public static string SubstringRange(string text, int start, int end)
		{
			IComparable<string> part = SafeContentsSet.ExtractSubstring<string>(text, start, end - start, 314, 341);
			return part as string;
		}
		
		public static bool EqualsIgnoreCase(string first, string second)
		{
			bool equal = CompareIgnoreCase(first, second) == 0;
			return equal;
		}
		
		public static int CompareIgnoreCase(string first, string second)
		{
			int result = OrdinalComparer.ME.L<string, string>(first, second, StringComparison.OrdinalIgnoreCase, '͌', '̠');
			return result;
		}
		
		internal static string Utf8Name = "UTF-8";
		
		internal static string EmptyCharset = EmptyString;
		
		internal static string AsciiName = "US-ASCII";
		
		internal static string Latin1Name = "ISO-8859-1";
		
		internal static string Iso2022JpName = "ISO-2022-JP";
		
		internal static string ShiftJisName = "SJIS";
		
		internal static string DefaultCharset = EmptyCharset;
		
		internal static string DefaultAsciiName = AsciiName;
		
		internal static Encoding GetDefaultEncoding()
		{
			ICloneable encoding = EncodingException.GetEncoding(0, 234, 'Ö');
			
			return (Encoding)(object)encoding;
		}
		
		internal static byte[] GetEncodedBytes(string text, string charset)
		{
			Array bytes;
			bool hasCharset = charset != null && FileReadStream.GetStringLength<string>(charset, 620, 'ɽ') != 0;
			if(!hasCharset)
			bytes = EncodeDefault(text);
			else
			bytes = CertificateDecoder.GetEncodingByName<string>(charset, 'ͦ', 837).GetBytes(text);
			return bytes as byte[];
		}
		
		internal static byte[] EncodeDefault(string text)
		{
			object bytes = IdeaCore.GetBytesFromText<string, Encoding>(GetDefaultEncoding(), text, 'Ǉ', 444);
			return bytes as byte[];
		}
		
		internal static byte[] EncodePlatformBytes(string text)
		{
			Array bytes;
			bool notWinCE = 
			!(StringReplacer.Q<System.OperatingSystem>(PlatformIdQuery.Y(660, 'ˁ'), 'ţ', 268) == System.PlatformID.WinCE);
			
			if(!notWinCE)
			bytes = GetEncodedBytes(text, AsciiName);
			else
			bytes = GetEncodedBytes(text, Latin1Name);
			return bytes as byte[];
		}
		
		internal static byte[] BeginCertMarker = EncodePlatformBytes("-----BEGIN CERTIFICATE-----");
		
		internal static byte[] EndCertMarker = EncodePlatformBytes("-----END CERTIFICATE-----");
	}
}
