namespace QuadeRix
{
	/// <summary>
	/// An INTEGER kept as its content bytes (a certificate's serial number, which may be longer
	/// than an int).
	/// </summary>
	internal sealed class DataReaderHelper : BerElement
	{
		public DataReaderHelper()
		{
			this.tag = 2;
		}

		/// <summary>Moves the reader to its next row; the last two arguments are not used.</summary>
		internal static bool ReadNext<T0>(T0 reader, int key1, int key2) where T0 : System.Data.Common.DbDataReader
		{
			return reader.Read();
		}
	}
}
