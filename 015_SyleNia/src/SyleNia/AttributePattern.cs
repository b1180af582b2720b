using System;
using System.IO;
using System.Text.RegularExpressions;

namespace SyleNia
{
	/// <summary>
	/// Holds one regex pattern with its option set. The public constants are the bit values that
	/// the flags constructor argument accepts.
	/// </summary>
	internal sealed class AttributePattern
	{
		public const int MultiLine = 2;

		public const int SingleLine = 1;

		public const int None = 0;

		public const int IgnoreCase = 4;

		/// <summary>
		/// Created in the constructor and holds the pattern and options that every matching call
		/// reads.
		/// </summary>
		private ProgressTracker.RegexSettings settings;

		static AttributePattern()
		{
			AsnResolverElement.RegisterResolver();
		}

		/// <summary>
		/// Uses flags 0, so the only option set is CultureInvariant.
		/// </summary>
		public AttributePattern(string pattern)
			: this(pattern, 0)
		{
		}

		/// <summary>
		/// Bits 1, 2 and 4 are tested separately, and any other bits are ignored; for example,
		/// flags 5 gives Singleline, IgnoreCase and CultureInvariant.
		/// </summary>
		public AttributePattern(string pattern, int flags)
		{
			ProgressTracker.RegexSettings current = (this.settings = new ProgressTracker.RegexSettings());
			current.Options = RegexOptions.None;
			current.Pattern = "";
			current.Options = RegexOptions.None;
			// Single-line and multi-line may be combined: with flags 3 both Singleline and
			// Multiline are set.
			if ((flags & 1) == 1)
			{
				AttributePattern self = this;
				self.settings.Options = self.settings.Options | RegexOptions.Singleline;
			}
			if ((flags & 2) == 2)
			{
				AttributePattern self = this;
				self.settings.Options = self.settings.Options | RegexOptions.Multiline;
			}
			if ((flags & 4) == 4)
			{
				AttributePattern self = this;
				self.settings.Options = self.settings.Options | RegexOptions.IgnoreCase;
			}
			current = this.settings;
			// CultureInvariant is added whatever the flags are.
			current.Options = current.Options | RegexOptions.CultureInvariant;
			current.Pattern = pattern;
		}

		public string GetPattern()
		{
			object pattern = this.settings.Pattern;
			return (string)pattern;
		}

		public bool IsMatch(string input)
		{
			// Passes the stored pattern and options to CrcCheckStream.MatchesPattern and returns
			// its result unchanged.
			bool result = CrcCheckStream.MatchesPattern<string, string>(input, this.settings.Pattern, this.settings.Options, '͐', 871);
			return result;
		}

		public MatchReader GetMatch(string input)
		{
			return new MatchReader(input, ZipOutputStream.GetMatches<string, string>(input, this.settings.Pattern, this.settings.Options, 623, 'Ȏ'));
		}

		public static string Replace(string input, string pattern, string replacement)
		{
			// Uses flags 0. When nothing matches, the input string itself is returned and
			// ReplaceAll is never called.
			AttributePattern attributePattern = new AttributePattern(pattern, 0);
			MatchReader reader = attributePattern.GetMatch(input);
			string text;
			if (!reader.HasMatch())
			{
				text = input;
			}
			else
			{
				text = reader.ReplaceAll(replacement);
			}
			return text;
		}

		internal static DateTime GetCreationTime<T0>(T0 path, short key, int check) where T0 : class
		{
			// The generic argument is cast to string; key and check are not used.
			return File.GetCreationTime((string)(object)path);
		}

		internal static string FormatNumber<T0>(ref ushort value, T0 format, int key, int check) where T0 : class
		{
			// The format argument is used as a ushort format string, and key and check are
			// ignored.
			return value.ToString((string)(object)format);
		}
	}
}
