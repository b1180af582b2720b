using System;
using System.IO;

namespace shared30l
{
	internal sealed class PrefixedEntry : CertificateBase
	{
		internal string Name;
		internal string Group;
		internal string Prefix;
		internal string Value;

		public PrefixedEntry(string name, string group, string prefix, string value)
		{
			this.Name = name;
			this.Group = group;
			this.Prefix = prefix;
			this.Value = value;
		}

		public PrefixedEntry()
		{
			this.Name = "";
			this.Group = "";
			this.Prefix = "";
			this.Value = "";
		}

		public string GetName()
		{
			return this.Name;
		}

		public string GetGroup()
		{
			return this.Group;
		}

		public string GetPrefix()
		{
			return this.Prefix;
		}

		public string GetValue()
		{
			return this.Value;
		}

		public bool Matches(string name)
		{
			// A prefixed name is compared against "prefix:name", so "x:id" matches only when
			// Prefix is "x"; a bare name compares against Name alone.
			if (IndexFinder.M(name, ":", 466, 387) > 0)
			{
				return StringChecks.p(name, RandomSource.JoinParts(this.Prefix, ":", this.Name, 677, 720), 186, 217);
			}
			else
			{
				return name.Equals(this.Name);
			}
		}

		/// <summary>
		/// A string argument compares by name, while another entry compares by group and name, so
		/// Prefix and Value are ignored there.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is string)
			{
				return this.Matches((string)obj);
			}
			else if (obj is PrefixedEntry)
			{
				PrefixedEntry other = (PrefixedEntry)obj;
				return StringChecks.p(this.Group, other.Group, 101, 6) && StringChecks.p(this.Name, other.Name, 945, 978);
			}
			else
			{
				return base.Equals(obj);
			}
		}

		/// <summary>
		/// Uses the base hash, so two entries that are equal by group and name may still hash
		/// differently.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			OutputBuffer buffer = new OutputBuffer();
			if (StringChecks.e(this.Prefix, 926, 1021) > 0)
			{
				buffer.nq(CryptoParameters.ConcatStrings(this.Prefix, ":", 755, 748));
			}

			// Picks single quotes when the value contains a double quote, so the quote never
			// closes the value early.
			char quote = IndexFinder.M(this.Value, "\"", 862, 783) > 0 ? '\'' : '"';

			buffer.nq(string.Concat(new object[] { this.Name, "=", quote, this.Value, quote }));

			string result = buffer.h();
			return result;
		}

		public override object Clone()
		{
			return this.MemberwiseClone();
		}

		internal static string ToUpperKey(string value, int key1, int key2)
		{
			// Spins until the two keys XOR to 36; any other pair never returns.
			while ((key2 ^ key1) != 36)
			{
			}
			return value.ToUpper();
		}

		internal static double RaisePower(double x, double y, int key1, int key2)
		{
			while ((key2 ^ key1) != 36)
			{
			}
			return Math.Pow(x, y);
		}

		internal static string NewLineText(int key1, int key2)
		{
			while ((key2 ^ key1) != 36)
			{
			}
			return Environment.NewLine;
		}

		/// <summary>
		/// Loops forever unless the keys XOR to 36 (seek check) or 37 (read check).
		/// </summary>
		internal static bool CanStreamReadOrSeek(Stream stream, int key1, int key2)
		{
			while (true)
			{
				switch (key2 ^ key1)
				{
					case 36:
						return stream.CanSeek;
					case 37:
						return stream.CanRead;
				}
			}
		}

		internal static void AllocateBlob(nsoftware.Sys.Internal.Public.CAPIBlob blob, int size, int key1, int key2)
		{
			while ((key2 ^ key1) != 90)
			{
			}
			blob.Allocate(size);
		}

		internal static void SetAppState(System.Web.HttpApplicationState state, string name, object value, int key1, int key2)
		{
			while ((key2 ^ key1) != 57)
			{
			}
			state.Set(name, value);
		}
	}

}
