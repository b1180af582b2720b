/*
 * Supplies static constant strings and byte arrays, plus helpers for the platform newline and a
 * runtime version tag. Field initializers run in declaration order, so any entry built from other
 * entries must stay below them.
 */
using System;
using System.Configuration;

namespace FormulaEngine
{
	internal class Constants
	{
		/// <summary>
		/// Runs the configuration lookup once, after the field initializers. Any exception it
		/// throws is swallowed, so type initialization still completes.
		/// </summary>
		static Constants()
		{
			try
			{
				ConfigurationSettings.GetConfig("");
			}
			catch (Exception)
			{
			}
		}

		public static string GetNewLine()
		{
			string result = Environment.NewLine;
			return result;
		}

		public static string GetRuntimeTag()
		{
			// Example: a runtime whose Environment.Version is 4.0 yields "DN4".
			string result = "DN" + Environment.Version.Major;
			return result;
		}

		public static byte[] EmptyBytes = new byte[0];

		public static char[] EmptyChars = new char[0];

		public static string EmptyString = "";

		public static string CarriageReturn = '\r'.ToString();

		public static string LineFeed = '\n'.ToString();

		public static string Colon = ':'.ToString();

		public static string CrLfText = Constants.CarriageReturn + Constants.LineFeed;

		public static byte[] CrByte = new byte[]
		{
			13
		};

		public static byte[] LfByte = new byte[]
		{
			10
		};

		public static byte[] SpaceByte = new byte[]
		{
			32
		};

		public static byte[] TabByte = new byte[]
		{
			9
		};

		public static byte[] CrLfBytes = new byte[]
		{
			13,
			10
		};

		public static byte[] DoubleCrLfBytes = new byte[]
		{
			13,
			10,
			13,
			10
		};

		public static string BackslashText = "\\";

		public static string NewLine = Constants.GetNewLine();

		/// <summary>
		/// Encodes NewLine with Encoding.Default through TextHelper.GetDefaultBytes.
		/// </summary>
		public static byte[] NewLineBytes = TextHelper.GetDefaultBytes(Constants.NewLine);

		public static string RuntimeVersionTag = Constants.GetRuntimeTag();
	}
}
