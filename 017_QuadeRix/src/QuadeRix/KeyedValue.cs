/*
 * Holds three strings, the second kept in a CDataMySqlProvider.ProviderInfo's Value. They are set
 * by a constructor and read through getters; the default constructor makes all three empty, and
 * Clone makes a member-wise copy.
 */
using System.Text;
using MelmeTro;


namespace QuadeRix
{
	internal sealed class KeyedValue : EdiNodeBase
	{
		private string third;

		private string first;

		private CDataMySqlProvider.ProviderInfo second = new CDataMySqlProvider.ProviderInfo();

		public KeyedValue()
		{
			this.first = "";
			this.second.Value = "";
			this.third = "";
		}



		public KeyedValue(string firstValue, string secondValue, string thirdValue)
		{
			this.first = firstValue;
			this.second.Value = secondValue;
			this.third = thirdValue;
		}



		public string GetFirstValue()
		{
			return this.first;
		}



		public string GetSecondValue()
		{
			return this.second.Value;
		}



		public string GetThirdValue()
		{
			return this.third;
		}



		public override object Clone()
		{
			return this.MemberwiseClone();
		}



		/// <summary>
		/// Encodes the whole char array with the given Encoding; the key and check arguments do not
		/// affect the result.
		/// </summary>
		internal static byte[] EncodeText<T0>(T0 encoding, char[] chars, char key, char check) where T0 : Encoding
		{
			return encoding.GetBytes(chars);
		}
	}
}
