namespace QuadeRix
{
	internal partial class ConnectionError
	{
		/// <summary>
		/// A list of strings (parameter values, or a stack of levels). Its holders never create it,
		/// so the list is made on first use.
		/// </summary>
		internal struct ParameterStore
		{
			private StringList list;

			internal StringList t
			{
				get { return list ?? (list = new StringList()); }
			}
		}
	}
}
