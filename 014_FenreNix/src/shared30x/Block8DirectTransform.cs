/*
 * Runs KeyLoader's K routine as the forward block step in every mode and keeps the result of
 * KeyLoader.x in a CipherKeyState. CompareStrings is a gated string test whose outcome depends on
 * a selector-check pair.
 */
using System.Security.Cryptography;

namespace shared30x
{
    internal sealed partial class Block8DirectTransform : DirectBlockTransform
    {
        internal Block8DirectTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding):
            base(iv, 8, 8, mode, padding)
        {
            this.keyState = new CipherKeyState();
            this.keyState.amf = KeyLoader.x(key) as int[];
            multipleBlocks = true;
            reusable = true;
        }

        protected override void ProcessBlock()
        {
            KeyLoader.K(block, this.keyState.amf);
        }

        internal static bool CompareStrings<T0, T1>(
            T1 first,
            T0 second,
            int check,
            short selector)
            where T0 : class
            where T1 : class
        {
            int target;
            // Pairs whose XOR is 35 or 36 read a table entry to set target; any other pair sets 5,
            // which returns true without comparing.
            switch ((check ^ selector) - 35)
            {
            case 0:
                target = CharTables.hc[447] - 55595;
                break;
            case 1:
                target = EntryList.w[30] - 10658;
                break;
            default:
                target = 5;
                break;
            }

            switch (target)
            {
            case 1:
                // Casting to string makes == compare contents, not references; targets 8 and 9
                // give the negation, and any unlisted target gives false.
                return (string)(object)first == (string)(object)second;
            case 8:
            case 9:
                return (string)(object)first != (string)(object)second;
            case 5:
                return true;
            default:
                return false;
            }
        }
    }
}
