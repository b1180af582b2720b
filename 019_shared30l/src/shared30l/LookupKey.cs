/*
 * Wraps an int that is either given directly or parsed from a string by ODataQueryWriter.ParseInt.
 * GetAssemblyName returns the full name and ignores both key arguments.
 */
using System.Reflection;


namespace shared30l
{
	internal sealed class LookupKey
	{
		internal int Value;

		public LookupKey ( int value )
		{

			Value = value;
		}

		public LookupKey ( string key )
		{

			Value = ParseKey ( key );

		}


		public int GetValue ()
		{
			return Value;
		}


		public static int ParseKey ( string key )
		{

			int result = ODataQueryWriter.ParseInt ( key, 630, 556 );

			return result;
		}



		internal static string GetAssemblyName ( Assembly assembly, int key1, int key2 )
		{
			return assembly.FullName;
		}


	}
}
