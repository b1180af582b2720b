using System;

namespace FenreNix
{
    /// <summary>
    /// Inflater with a 64 KB window and the extended length and distance
    /// codes of the deflate64 format.
    /// </summary>
    internal sealed class LargeWindowInflater : Inflater
    {
        /// <summary>
        /// Creates a new inflater.
        /// </summary>
        public LargeWindowInflater()
        {
            // The base constructor has already run; its call of the virtual BuildTables reaches
            // the override below, which fills this inflater's tables with the extended values.
            TotalIn = 0;
            TotalOut = 0;

            Input = new BitInput();
            // A 64 KB window covers the farthest distance, 49153 plus 14 extra bits, up to 65536.
            Window = new SlidingWindow(65536);

            State = 0;
        }

        protected internal override void BuildTables()
        {
            // The last length code has base 3 with 16 extra bits, giving lengths 3 to 65538
            // instead of a fixed 258.
            int[] lengthBase =
            {
                3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31,
                35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 3
            };
            int[] lengthExtra =
            {
                0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2,
                3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 16
            };
            // Two more distance codes are added here, filling the two spare slots of the 32-entry
            // table.
            int[] distanceBase =
            {
                1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193,
                257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577,
                32769, 49153
            };
            int[] distanceExtra =
            {
                0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6,
                7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13, 14, 14
            };

            Array.Copy(lengthBase, LengthBase, lengthBase.Length);
            Array.Copy(lengthExtra, LengthExtra, lengthExtra.Length);
            Array.Copy(distanceBase, DistanceBase, distanceBase.Length);
            Array.Copy(distanceExtra, DistanceExtra, distanceExtra.Length);
        }

        internal static string K<T0>(T0 text, char key1, int key2) where T0 : class {
        	return string.Intern((string) (object) text);
        }

        /// <summary>
        /// The name of a new empty temporary file.
        /// </summary>
        internal static string t(int key1, char key2) {
        	return System.IO.Path.GetTempFileName();
        }
    }
}
