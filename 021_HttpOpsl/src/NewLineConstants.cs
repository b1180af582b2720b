using System;

namespace	HttpOpsl
{
	public class NewLineConstants
	{
		public static byte[] EmptyBytes;
		
		public static char[] EmptyChars;
		
		public static string EmptyString;
		
		public static string CarriageReturn;
		
		public static string LineFeed;
		
		public static string Colon;
		
		public static string NewLine;
		
		public static byte[] CrByte;
		
		public static byte[] LfByte;
		
		public static byte[] SpaceByte;
		
		public static byte[] TabByte;
		
		public static byte[] CrLfBytes;
		
		public static byte[] CrLfPairBytes;
		
		public static string Backslash;
		
		public static string DefaultSeparator;
		
		public static byte[] SeparatorParts;
		
		public static string VersionTag;
		
		public static string ReadResourceText()
		{
			object text = TextHelpers.GetNewLine('Ĉ', 'ķ');
			
			return text as string;
		}
		
		public static string BuildVersionTag()
		{
			string tag = "DN" + 
			CertificateStore2.b<Version>(OtherPrimeInfosEncoder.GetEnvironmentVersion('Ţ', 345), 163, 184);
			
			return tag;
		}
		
		static NewLineConstants()
		{
			EmptyBytes = new byte[]{
			};
			
			EmptyChars = new char[]{
			};
			
			EmptyString = "";
			
			CarriageReturn = Mgf1Generator.E<object, object>("", '\r', 106, '/');
			
			LineFeed = Mgf1Generator.E<object, object>("", '\n', 195, '\u0086');
			
			Colon = Mgf1Generator.E<object, object>("", ':', 205, '\u0088');
			
			NewLine = FeedbackTransformBase.JoinParts<string, string>(CarriageReturn, LineFeed, 'ϫ', 1012);
			
			byte[] _array = new byte[1];
			
			_array[0] = 13;
			
			CrByte = _array;
			
			byte[] _array1 = new byte[1];
			
			_array1[0] = 10;
			
			LfByte = _array1;
			
			byte[] _array2 = new byte[1];
			
			_array2[0] = 32;
			
			SpaceByte = _array2;
			
			byte[] _array3 = new byte[1];
			
			_array3[0] = 9;
			
			TabByte = _array3;
			
			byte[] _array4 = new byte[2];
			
			_array4[0] = 13;
			
			_array4[1] = 10;
			
			CrLfBytes = _array4;
			
			CrLfPairBytes = new byte[]{13,10,13,10};
			
			Backslash = "\\";
			
			DefaultSeparator = ReadResourceText();
			
			SeparatorParts = EncodingHelper.EncodeDefault(DefaultSeparator);
			
			VersionTag = BuildVersionTag();
			
			try
			{
				System.Configuration.ConfigurationSettings.GetConfig("");
			}
			catch(System.Exception)
			{
			}
		}
	}
}
