/*
 * Defines BusConnection, a TarEntry subclass whose constructors pass their arguments straight to
 * the base, and a static helper that runs a state loop to return the collection's enumerator or
 * null. Each next state comes from seed, salt, a counter, constants or shared lookup-table
 * entries.
 */
namespace EltaFen
{
	internal sealed class BusConnection:TarEntry
	{
		public BusConnection(){}

		/// Constructor calls base with message
		public BusConnection(string msg) : base(msg){}

		public BusConnection(string mess, string errorCode) : base(mess, errorCode){}

		public BusConnection(string message, StreamAdapter2 stream) : base(message, stream){}

        /// <summary>
        /// Loops until state 9 returns result: states 2 and 8 set result to
        /// collection.GetEnumerator(), while states 0 and 10 clear it to null.
        /// </summary>
        internal static System.Collections.IEnumerator EnumerateItems<T0>(T0 collection, short seed, char salt) where T0 : System.Data.InternalDataCollectionBase
        {
            object result = null;
            int counter = 0;
            int state = 1;
            while (true)
            {
                switch (state)
                {
                    case 0:
                    case 10:
                        result = null;
                        state = 4;
                        continue;
                    case 1:
                        // Subtraction binds tighter than XOR, so state 8 follows only when ((seed
                        // ^ salt) - 112) ^ counter is zero; otherwise a table entry picks the next
                        // state.
                        state = ((seed ^ salt) - 112 ^ counter) == 0 ? 8 : FileWriteStream.SharedChars[252] - 11376;
                        continue;
                    case 2:
                    case 8:
                        result = collection.GetEnumerator();
                        state = BlockTransformBase.E[89];
                        continue;
                    case 3:
                        counter = 0;
                        state = 1;
                        continue;
                    case 4:
                        counter++;
                        int limit = 849;
                        int offset = 245;
                        // With these constants 849 / 3 - 245 = 38, so 283 < 38 is false and state
                        // 9 returns the current result.
                        if (283 < limit / 3 - offset) state = ByteTableSy.Sy[356] - 113; else state = 9;
                        continue;
                    case 5:
                    case 7:
                        state = 1;
                        continue;
                    case 9:
                        return (System.Collections.IEnumerator)result;
                    default:
                        state = ConditionalHandler.SharedKey[8] - 118;
                        continue;
                }
            }
        }
    }
}
