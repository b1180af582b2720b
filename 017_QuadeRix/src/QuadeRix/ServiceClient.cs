namespace QuadeRix
{
	internal partial class ServiceClient
	{
		internal static string ReplaceCharacters<T0>(T0 text, char oldChar, char newChar, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).Replace(oldChar, newChar);
		}
	}
}
