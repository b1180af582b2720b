/*
 * Implements a set of named value formatters. Each one pairs an Info method, which returns an
 * rsb:info markup block describing its syntax, inputs and output, with a Format method that turns
 * attribute values and string parameters into a result string. The array formatters take the whole
 * value array, convert each element through DortaRo and render numeric results with
 * DortaRo.BuildUpString. The single-value formatters override Format(string, string[]). For those
 * built on SingleValueFormatter, the array overload checks for exactly one element and passes it
 * on. Parameters arrive by position in param, and a missing required one raises RSBException.
 */
using MelmeTro;
using System;
using System.Collections;

namespace MelmeTro.Formatters
{
	public class allownull : SingleValueFormatter, RSBFormatter
	{
		public override string Format(string aval, string[] param)
		{
			// The value is returned unchanged in both branches, so a null attribute stays null.
			if (aval == null)
			{
				return null;
			}
			return aval;
		}

		public string Info()
		{
string desc = @"<rsb:info title='[rss:attr | allownull()]' desc='Returns NULL if the attribute does not exist or the value if it does.'><ns prefix=String         name=http://www.vendor.example/formatters/string /><output desc='Returns NULL if the attribute does not exist or the value if it does.'/></rsb:info>";
			return desc;
		}
	}

	public class and : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
string desc = @"<rsb:info title='[rss:attr | and(value)]' desc='Returns the AND of two values.  The values provided on each side must be 1/0, yes/no or true/false.'><ns prefix=Math             name=http://www.vendor.example/formatters/math /><input name='value' desc='The boolean value to compare by.' required='true' /><output desc='The binary AND of the two inputs.'/></rsb:info>";
			return desc;
		}

		public override string Format(string aval, string[] param)
		{
			// aval is the first operand and param[0] is the second, so one parameter is required.
			if (param.Length < 1)
			{
				throw new RSBException(GetType().Name, "You must provide one parameter.");
			}

			// The checks short-circuit: the first operand that is not true, or whose conversion
			// throws, yields "false", and the second operand is then never read.
			try
			{
				if (!DortaRo.GetAsBool(aval, false))
				{
					return "false";
				}
			}
			catch (Exception ex)
			{
				return "false";
			}

			// "true" is reached only when both conversions succeed and both give true.
			try
			{
				if (!DortaRo.GetAsBool(param[0], false))
				{
					return "false";
				}
			}
			catch (Exception ex)
			{
				return "false";
			}
			return "true";
		}

		internal static bool AreEqualObjects<T0, T1>(T0 first, T1 second, char key, int check)
		{
			return object.Equals(first, second);
		}
	}

	public class arrayaverage : RSBFormatter
	{
		public string Info()
		{
string desc = @"<rsb:info title='[rss:attr | arrayaverage]' desc='Returns the average of the attribute array elements.'><ns prefix=String         name=http://www.vendor.example/formatters/string /><output desc='A double value.'/></rsb:info>";
			return desc;
		}

		public string Format(string[] aval, string[] param)
		{
			double d = 0;
			// Each element is converted with GetAsDouble using 0 as the fallback argument. For
			// example, {"2","4","6"} sums to 12 and divides by 3 to give 4.
			for (int i = 0; i < aval.Length; i++)
			{
				d = d + (double)DortaRo.GetAsDouble(aval[i], 0);
			}
			// An empty array skips the loop and divides 0.0 by 0.0, which is NaN in double
			// arithmetic.
			double result = d / (double)aval.Length;
			string t = DortaRo.BuildUpString(result);
			return t;
		}
	}

	public class arrayfind : RSBFormatter
	{
		public string Info()
		{
string desc = @"<rsb:info title='[rss:attr | arrayfind(substring)]' desc='Returns the index at which the string is found in the attribute array. The index is 1 based.'><ns prefix=String         name=http://www.vendor.example/formatters/string /><input name='searchstring' desc='The string to search for in the original value.' required='true' /><output desc='The index at which the string is found.  If the string is not found, -1 is returned.'/></rsb:info>";
			return desc;
		}

		public string Format(string[] aval, string[] param)
		{
			if (param.Length < 1)
			{
				throw new RSBException(GetType().Name, "You must set one parameter.");
			}
			int d = 0;
			string result = null;
			// The scan runs from the front, so the first match wins, and null elements are
			// skipped. string.Equals compares ordinally and case-sensitively. For example,
			// {"a","b","b"} searched for "b" gives "2", and no match gives "-1".
			while (d < aval.Length)
			{
				if (aval[d] != null && aval[d].Equals(param[0]))
				{
					result = (d + 1).ToString();
					return result;
				}
				d++;
			}
			result = (-1).ToString();
			return result;
		}
	}

	public class arraymax : RSBFormatter
	{
		public string Info()
		{
string desc = @"<rsb:info title='[rss:attr | arraysum]' desc='Returns the maximum value of the attribute array elements.'><ns prefix=String         name=http://www.vendor.example/formatters/string /><output desc='A double value.'/></rsb:info>";
			return desc;
		}

		public string Format(string[] aval, string[] param)
		{
			double d = 0;
			for (int i = 0; i < aval.Length; i++)
			{
				double asDouble = (double)DortaRo.GetAsDouble(aval[i], 0);
				// Seeding with the first element rather than keeping 0 lets all-negative arrays
				// work: {-5,-2} gives -2. An empty array skips the loop and gives 0.
				if (i == 0)
				{
					d = asDouble;
				}
				else
				{
					d = Math.Max(d, asDouble);
				}
			}

			string result = DortaRo.BuildUpString(d);
			return result;
		}
	}

	/// <summary>
	/// Inherits Info and Format from arrayaverage unchanged.
	/// </summary>
	public class arraymean : arrayaverage
	{

	}

	public class arraymedian : RSBFormatter
	{
		public string Info()
		{
string desc = @"<rsb:info title='[rss:attr | arraymedian]' desc='Returns the median of the attribute array elements.'><ns prefix=String         name=http://www.vendor.example/formatters/string /><output desc='A double value.'/></rsb:info>";
			return desc;
		}

		public string Format(string[] aval, string[] param)
		{
			double result = 0;
			double[] array = new double[aval.Length];
			for (int d = 0; aval != null && d < aval.Length; d++)
			{
				array[d] = (double)DortaRo.GetAsDouble(aval[d], 0);
			}
			// The numeric sort orders the values so the middle position picked below is the
			// median.
			Array.Sort<double>(array);
			// Example: sorted {1,3,8} gives the middle element 3, and sorted {1,3,5,9} gives
			// (3+5)/2 = 4. An empty array gives 0.
			if (array.Length % 2 == 1)
			{
				int num = (array.Length - 1) / 2;
				result = array[num];
			}
			else if (array.Length > 0)
			{
				int num = (array.Length) / 2;
				result = (array[num - 1] + array[num]) / 2;
			}
			string result2 = DortaRo.BuildUpString(result);
			return result2;
		}

		internal static string ToLowerText<T0>(T0 text, char key, char check) where T0 : class
		{
			return ((string)(object)text).ToLower();
		}
	}

	public class arraymin : RSBFormatter
	{
		public string Info()
		{
string desc = @"<rsb:info title='[rss:attr | arraysum]' desc='Returns the minimum value of the attribute array elements.'><ns prefix=String         name=http://www.vendor.example/formatters/string /><output desc='A double value.'/></rsb:info>";
			return desc;
		}

		public string Format(string[] aval, string[] param)
		{
			double d = 0;
			for (int i = 0; i < aval.Length; i++)
			{
				double asDouble = (double)DortaRo.GetAsDouble(aval[i], 0);
				// Seeding from the first element means {3,7} gives 3 rather than the initial 0. An
				// empty array still gives 0.
				if (i == 0)
				{
					d = asDouble;
				}
				else
				{
					d = Math.Min(d, asDouble);
				}
			}

			string t = DortaRo.BuildUpString((double)d);
			return t;
		}
	}

	public class arraymode : RSBFormatter
	{
		public string Info()
		{
string desc = @"<rsb:info title='[rss:attr | arraymode([index])]' desc='Returns the mode of the attribute array elements.'><ns prefix=String         name=http://www.vendor.example/formatters/string /><input name='index' desc='The index of modes.' required='1' /><output desc='Return the mode value when the mode exist in the array, or return an empty.'/></rsb:info>";
			return desc;
		}

		public string Format(string[] aval, string[] param)
		{
			// num is a 1-based position among the sorted modes and defaults to 1. A parameter
			// value below 1 is raised to 1.
			int num = 1;
			if (param != null && param.Length > 0)
			{
				num = DortaRo.GetAsInt(param[0], 1);
				num = ((num >= 1) ? num : 1);
			}
			Hashtable hashtable = new Hashtable();
			int num2 = 0;
			// Counts occurrences per string, treating null as "", while num2 tracks the highest
			// count seen. Counts are stored boxed in the Hashtable and read back through ToString
			// and GetAsInt.
			for (int i = 0; aval != null && i < aval.Length; i++)
			{
				string text = aval[i] ?? "";
				int num3 = 1;
				if (hashtable.ContainsKey(text))
				{
					num3 = DortaRo.GetAsInt(hashtable[text].ToString(), 0) + 1;
				}
				hashtable[text] = num3;
				if (num3 > num2)
				{
					num2 = num3;
				}
			}
			ArrayList arrayList = new ArrayList();
			var hashtableEnumerator = hashtable.GetEnumerator();
			// Collects every key whose count equals the maximum. Hashtable enumeration order is
			// unspecified, so the candidates are converted to doubles and sorted before indexing.
			while (hashtableEnumerator.MoveNext())
			{
				string text2 = (string)hashtableEnumerator.Key;
				if (num2 == DortaRo.GetAsInt(hashtable[text2].ToString(), 0))
				{
					arrayList.Add(text2);
				}
			}
			double[] array = new double[arrayList.Count];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = (double)DortaRo.GetAsDouble((string)arrayList[i], 0);
			}
			Array.Sort<double>(array);
			// The result is empty when every element is distinct, because the key count then
			// equals the array length, or when num exceeds the number of modes. For example,
			// {"3","1","3","1","2"} has modes {1,3}: index 1 gives 1, index 2 gives 3 and index 3
			// gives "".
			string result = ((hashtable.Count != aval.Length) && array.Length >= num) ? DortaRo.BuildUpString(array[num - 1]) : "";
			return result;
		}
	}

	public class arraysum : RSBFormatter
	{
		public string Info()
		{
string desc = @"<rsb:info title='[rss:attr | arraysum]' desc='Returns the sum of the attribute array elements.'><ns prefix=String         name=http://www.vendor.example/formatters/string /><output desc='A double value.'/></rsb:info>";
			return desc;
		}

		public string Format(string[] aval, string[] param)
		{
			double d = 0;
			// The values are summed in order after conversion, so {"1.5","2.5"} gives 4, and an
			// empty array gives 0.
			for (int i = 0; i < aval.Length; i++)
			{
				d = d + (double)DortaRo.GetAsDouble(aval[i], 0);
			}
			string result = DortaRo.BuildUpString(d);
			return result;
		}

		internal static Version GetRuntimeVersion(int key, char check)
		{
			return Environment.Version;
		}
	}

	public class azurelink : SingleValueFormatter, RSBFormatter
	{
		public string Info()
		{
string desc = @"<rsb:info title='[ rss:attr | azurelink(sharedkey, account, container, blob [, contenttype]) ]' desc='Retrieves the link required for Azure.'><ns prefix=Miscellaneous    name=http://www.vendor.example/formatters/misc /><input name=sharedkey   desc='The shared key used to access Azure.' required=true /><input name=account     desc='The account used to access Azure.' required=true /><input name=container   desc='The name of the container.' required=true /><input name=blob        desc='The name of the blob.' required=true /><input name=contenttype desc='The optional content type of the file.' /><output desc='The link required for Azure.'/></rsb:info>";
			return desc;
		}

		public override string Format(string aval, string[] param)
		{
			// Parameters are positional: shared key, account, container, blob, then an optional
			// content type.
			if (param.Length < 4)
			{
				throw new RSBException("missingparameters", "You must provide at least a shared key, account, container, and blob name in order to retrieve a link.");
			}
			string link = "mscs://" + param[1] + ".blob.core.windows.net/" + param[2] + "/" + param[3] + "?SharedKey=" + DortaRo.Escape(param[0]);
			if (param.Length > 4)
			{
				// A content type is appended as a second query argument only when a fifth
				// parameter exists; further parameters are ignored.
				link = link + "&contentType=" + DortaRo.Escape(param[4]);
			}

			return link;
		}
	}

	public class base64decode : SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
string desc = @"<rsb:info title = '[rss:attr | base64decode()]' desc='Converts the attribute value to a base 64 decoded string.'><ns prefix=String         name=http://www.vendor.example/formatters/string /><output desc='The result of base 64 decoding.'/></rsb:info>";
			return desc;
		}

		public override string Format(string aval, string[] param)
		{
			string result;
			// A value that GetAsString maps to null yields an empty string instead of being passed
			// to DecodeBase64.
			if (DortaRo.GetAsString(aval, null) == null)
			{
				result = "";
			}
			else
			{
				result = DortaRo.DecodeBase64(aval);
			}
			return result;
		}

		internal static bool AreEqual<T0, T1>(T0 first, T1 second, int key, int check) where T0 : class where T1 : class
		{
			return string.Equals((string)(object)first, (string)(object)second);
		}
	}
}
