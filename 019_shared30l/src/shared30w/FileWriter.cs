/*
 * Opens a file for writing as a StreamWriterBase and adds a generic float conversion helper. Every
 * constructor chains down to the path, append and share overload, which alone opens the stream.
 * The helper runs a table-driven state machine around Convert.ToSingle.
 */
using System;
using System.IO;

namespace shared30w
{
    internal sealed class FileWriter : StreamWriterBase
    {
        /// <summary>
        /// Resolves the location through i() and never appends.
        /// </summary>
        internal FileWriter(FileLocation location) : this(location.i(), false)
        {
        }

        /// <summary>
        /// Uses z() rather than i() to turn the location into a path.
        /// </summary>
        internal FileWriter(FileLocation location, bool append) : this(location.z(), append)
        {
        }

        internal FileWriter(string path) : this(path, false)
        {
        }

        /// <summary>
        /// Defaults to FileShare.None, so no other handle can open the file while this writer holds
        /// it.
        /// </summary>
        internal FileWriter(string path, bool append) : this(path, append, System.IO.FileShare.None)
        {
        }

        internal FileWriter(string path, bool append, System.IO.FileShare share)
        {
            try
            {
                // Append keeps existing content and writes at its end; Create truncates an
                // existing file or makes a new one. The opened stream is stored in p.
                p = FileLocation.e(path, append ? System.IO.FileMode.Append : System.IO.FileMode.Create, System.IO.FileAccess.Write, share);
            }
            catch (System.Exception ex)
            {
                // Any failure is rethrown as IOException with the original as inner exception, so
                // callers need only catch IOException.
                throw new System.IO.IOException(ErrorMessages.w<System.Exception>(ex, 686, 705), ex);
            }
        }

        internal static float ConvertToFloat<T0>(T0 input, int seed, char key)
        {
            float result = default(float);
            int parity = default(int);
            int round = 0;
            byte[] byteLookup = ByteLookup.ik;
            byte[] byteTable = ByteTable2.iF;
            char[] charTable = CharTable.@is;
            int[] intTable = IntTable.iC;
            char[] charLookup = CharLookup.im;
            // Execution starts at state 7, which resets round and moves to state 5.
            int state = 7;
            while (true)
            {
                switch (state)
                {
                    case 0:
                    case 2:
                        // A null input yields 0; an input with no float conversion throws.
                        result = System.Convert.ToSingle((object)input);
                        state = 9;
                        break;
                    case 1:
                    case 4:
                    case 6:
                        state = charLookup[286] - 55402;
                        break;
                    case 3:
                        return result;
                    case 5:
                        {
                            int mixed = key ^ seed;
                            int offset = 55;
                            // Writes the static IntTable.iC array, so each call changes state
                            // shared by all callers.
                            IntTable.iC[459] = IntTable.iC[459] * Constants.w[84] & 58;
                            if ((mixed - offset ^ round) == 0)
                            {
                                state = charTable[69] - 23923;
                            }
                            else
                            {
                                state = byteTable[351] / 2;
                            }
                            break;
                        }
                    case 7:
                        round = 0;
                        state = 5;
                        break;
                    case 9:
                        round++;
                        // parity becomes key*key+key, a product of consecutive integers and so
                        // always even (key 3 gives 12), which makes state 10 take the return
                        // branch.
                        parity = key * key;
                        parity = key + parity;
                        state = charLookup[282] - 23787;
                        break;
                    case 10:
                        state = parity % 2 != 0 ? 5 : 3;
                        break;
                    case 11:
                        result = 0.28379416f;
                        state = intTable[19] - 2433;
                        break;
                    default:
                        state = byteLookup[40] - 53;
                        break;
                }
            }
        }
    }
}
