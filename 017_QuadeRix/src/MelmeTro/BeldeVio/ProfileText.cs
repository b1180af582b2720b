namespace MelmeTro.BeldeVio
{
	/// <summary>
	/// The text join that the engine, the ports and the pages call on Profile (the rsbProfile
	/// operation of 019_shared30l/src/MelmeTro/BeldeVio/Profile.cs).
	/// </summary>
	public partial class Profile
	{
		internal static string ToStringOf<T0, T1>(T0 first, T1 second, int key1, int key2)
		{
			return string.Concat(first, second);
		}

		internal static string l<T0, T1>(T0 first, T1 second, int key1, int key2)
		{
			return string.Concat(first, second);
		}
	}
}
