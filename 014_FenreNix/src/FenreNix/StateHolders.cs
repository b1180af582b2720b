namespace FenreNix
{
	/// <summary>
	/// Holders of state that the DSA key specifications and the PPMd encoder keep.
	/// </summary>
	internal sealed class StateHolders
	{
		/// <summary>
		/// The three states (read, write, sync) of a DSA key specification.
		/// </summary>
		internal sealed class KeyHolder
		{
			internal IStateTriple States;
		}

		/// <summary>
		/// The PPMd settings: Order the model order, MemorySize the memory size in MB, Model the model.
		/// </summary>
		internal sealed class PpmdSettings
		{
			internal int Order;

			internal int MemorySize;

			internal PpmdModel Model;
		}
	}
}
