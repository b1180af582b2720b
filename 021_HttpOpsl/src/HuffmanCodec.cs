using System;
using System.Collections;

namespace HttpOpsl
{
    internal sealed class HuffmanCodec 
    {
        // Bit codes, stored in the same order as the characters they stand for
        private static BracketList codes;
        // Printable characters, stored in the same order as their codes
        private static BracketList characters;
        // Turns bit sequences back into characters
        private static HuffmanDecoder decoder;

        static internal bool Initialize()
        {
            if (!initialized)
            {
                initialized = true;
                codes = new BracketList();
                characters = new BracketList();

                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 1, 0, 1, 0, 0 }, 192, 'ã');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 0, 0, 0 }, 23, '4');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 0, 0, 1 }, 181, '\u0096');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 1, 0 }, 292, 'ć');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 1 }, 917, 'ζ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 1, 0, 1, 0, 1 }, 744, 'ˋ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 0, 0, 0 }, 574, 'ȝ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 0, 1, 0 }, 1001, 'ϊ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 0, 1, 0 }, 321, 'Ţ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 0, 1, 1 }, 413, 'ƾ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 0, 0, 1 }, 905, 'Ϊ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 0, 1, 1 }, 398, 'ƭ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 0, 1, 0 }, 271, 'Ĭ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 1, 0, 1, 1, 0 }, 914, 'α');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 1, 0, 1, 1, 1 }, 559, 'Ȍ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 1, 1, 0, 0, 0 }, 692, 'ʗ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 0, 0, 0, 0 }, 132, '§');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 0, 0, 0, 1 }, 515, 'Ƞ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 0, 0, 1, 0 }, 352, 'Ń');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 1, 1, 0, 0, 1 }, 561, 'Ȓ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 1, 1, 0, 1, 0 }, 561, 'Ȓ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 1, 1, 0, 1, 1 }, 225, 'Â');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 1, 1, 1, 0, 0 }, 40, '\u000B');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 1, 1, 1, 0, 1 }, 765, '˞');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 1, 1, 1, 1, 0 }, 431, 'ƌ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 1, 1, 1, 1, 1 }, 373, 'Ŗ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 0, 1, 1, 1, 0, 0 }, 800, '̃');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 0, 1, 1 }, 698, 'ʙ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0 }, 785, '̲');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 0, 0, 0, 0, 0 }, 5, '&');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 1, 1 }, 349, 'ž');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 0, 0 }, 592, 'ɳ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 1, 0 }, 819, '̐');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 0, 0, 0, 0, 1 }, 633, 'ɚ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 0, 1, 1, 1, 0, 1 }, 576, 'ɣ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 0, 1, 1, 1, 1, 0 }, 417, 'Ƃ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 0, 1, 1, 1, 1, 1 }, 672, 'ʃ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 0, 0, 0, 0, 0 }, 533, 'ȶ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 0, 0, 0, 0, 1 }, 1019, 'Ϙ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 0, 0, 0, 1, 0 }, 578, 'ɡ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 0, 0, 0, 1, 1 }, 667, 'ʸ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 0, 0, 1, 0, 0 }, 618, 'ɉ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 0, 0, 1, 0, 1 }, 715, '˨');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 0, 0, 1, 1, 0 }, 468, 'Ƿ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 0, 0, 1, 1, 1 }, 183, '\u0094');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 0, 1, 0, 0, 0 }, 461, 'Ǯ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 0, 1, 0, 0, 1 }, 282, 'Ĺ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 0, 1, 0, 1, 0 }, 1019, 'Ϙ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 0, 1, 0, 1, 1 }, 908, 'ί');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 0, 1, 1, 0, 0 }, 245, 'Ö');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 0, 1, 1, 0, 1 }, 772, '̧');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 0, 1, 1, 1, 0 }, 80, 's');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 0, 1, 1, 1, 1 }, 895, '͜');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 0, 0, 0, 0 }, 457, 'Ǫ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 0, 0, 0, 1 }, 46, '\r');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 0, 0, 1, 0 }, 990, 'Ͻ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 0, 0 }, 1006, 'ύ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 0, 0, 1, 1 }, 439, 'Ɣ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 0, 1 }, 885, '͖');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 1, 1 }, 543, 'ȼ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0 }, 968, 'ϫ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0 }, 900, 'Χ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0 }, 216, 'û');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 0, 0, 0, 1, 0 }, 315, 'Ę');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 1 }, 63, '\u001C');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 0, 0, 1, 1 }, 312, 'ě');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 0, 0, 0, 1, 1 }, 603, 'ɸ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 0, 1, 0, 0 }, 662, 'ʵ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 0, 0, 1, 0, 0 }, 338, 'ű');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 0, 1, 0, 1 }, 141, '®');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 0, 0, 1, 0, 1 }, 19, '0');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 0, 0, 1, 1, 0 }, 623, 'Ɍ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 0, 0, 1, 1, 1 }, 520, 'ȫ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 0, 1, 1, 0 }, 797, '̾');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 0, 1, 0, 0 }, 917, 'ζ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 0, 1, 0, 1 }, 967, 'Ϥ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 0, 1, 0, 0, 0 }, 534, 'ȵ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 0, 1, 0, 0, 1 }, 595, 'ɰ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 0, 1, 0, 1, 0 }, 582, 'ɥ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 0, 1, 1, 1 }, 993, 'ς');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 0, 1, 0, 1, 1 }, 91, 'x');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 0, 1, 1, 0 }, 804, '̇');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 0, 1, 1, 0, 0 }, 813, '̎');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 1, 0, 0, 0 }, 539, 'ȸ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 0, 1, 0, 0, 1 }, 257, 'Ģ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 0, 1, 1, 0, 1 }, 268, 'į');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 0, 1, 1, 1 }, 721, '˲');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 0, 0, 0 }, 361, 'Ŋ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 0, 0, 1 }, 586, 'ɩ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 0, 1, 0 }, 609, 'ɂ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 0, 1, 1 }, 434, 'Ƒ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0 }, 233, 'Ê');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0 }, 672, 'ʃ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 1 }, 475, 'Ǹ');
                SequencePipeline.AddUnique<object, ArrayList>(codes, new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 1 }, 633, 'ɚ');

                // Printable characters, in the order of their codes above
                SequencePipeline.AddUnique<object, ArrayList>(characters, ' ', 791, '̴');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '!', 402, 'Ʊ');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '"', 399, 'Ƭ');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '#', 404, 'Ʒ');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '$', 894, '͝');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '%', 882, '͑');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '&', 643, 'ʠ');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '\'', 681, 'ʊ');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '(', 766, '˝');
                SequencePipeline.AddUnique<object, ArrayList>(characters, ')', 225, 'Â');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '*', 149, '¶');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '+', 584, 'ɫ');
                SequencePipeline.AddUnique<object, ArrayList>(characters, ',', 98, 'A');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '-', 563, 'Ȑ');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '.', 103, 'D');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '/', 456, 'ǫ');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '0', 411, 'Ƹ');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '1', 880, '͓');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '2', 915, 'ΰ');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '3', 452, 'ǧ');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '4', 164, '\u0087');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '5', 86, 'u');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '6', 700, 'ʟ');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '7', 58, '\u0019');
                SequencePipeline.AddUnique<object, ArrayList>(characters, '8', 819, '̐');
                characters.Add('9');
                characters.Add(':');
                characters.Add(';');
                characters.Add('<');
                characters.Add('=');
                characters.Add('>');
                characters.Add('?');
                characters.Add('@');
                characters.Add('A');
                characters.Add('B');
                characters.Add('C');
                characters.Add('D');
                characters.Add('E');
                characters.Add('F');
                characters.Add('G');
                characters.Add('H');
                characters.Add('I');
                characters.Add('J');
                characters.Add('K');
                characters.Add('L');
                characters.Add('M');
                characters.Add('N');
                characters.Add('O');
                characters.Add('P');
                characters.Add('Q');
                characters.Add('R');
                characters.Add('S');
                characters.Add('T');
                characters.Add('U');
                characters.Add('V');
                characters.Add('W');
                characters.Add('X');
                characters.Add('Y');
                characters.Add('Z');
                characters.Add('[');
                characters.Add('\\');
                characters.Add(']');
                characters.Add('^');
                characters.Add('_');
                characters.Add('`');
                characters.Add('a');
                characters.Add('b');
                characters.Add('c');
                characters.Add('d');
                characters.Add('e');
                characters.Add('f');
                characters.Add('g');
                characters.Add('h');
                characters.Add('i');
                characters.Add('j');
                characters.Add('k');
                characters.Add('l');
                characters.Add('m');
                characters.Add('n');
                characters.Add('o');
                characters.Add('p');
                characters.Add('q');
                characters.Add('r');
                characters.Add('s');
                characters.Add('t');
                characters.Add('u');
                characters.Add('v');
                characters.Add('w');
                characters.Add('x');
                characters.Add('y');
                characters.Add('z');
                characters.Add('{');
                characters.Add('|');
                characters.Add('}');
                characters.Add('~');

                decoder = new HuffmanDecoder();
            }

            return initialized;

        }

        public static int CodeCount()
        {
            int mx = codes.GetCount();
            return mx;
        }

        // Retrieve the bit code stored at index a
        public static byte[] GetCode(int a)
        {
            byte[] retBytes = (byte[])codes.GetItem(a);
            return retBytes;

        }

        public static char GetCharacter(int a)
        {
            char retChar = (char)characters.GetItem(a);
            return retChar;

        }

        // Convert plain-text into packed code bits
        public static byte[] Encode(string a)
        {
            ByteBuffer asV = new ByteBuffer();

            int asX = 0;	// Set bit position in the current byte to zero
            byte asR = 0;	// Set current byte to zero
            int alU = 0;

            while (alU < FileReadStream.GetStringLength<string>(a, 93, 'L'))
            {
                int amI; // the index

                amI = SequencePipeline.AddUnique<object, ArrayList>(HuffmanCodec.characters, CharAccessor.m<string>(a, alU, 582, 614), 241, 'Õ');

                if (amI >= 0)
                {
                    // Copy bits of the character's code into the output
                    byte[] amT = ((byte[])HuffmanCodec.codes.GetItem(amI));

                    for (int amV = 0; amV < amT.Length; ++amV)
                    {
                        if (amT[amV] == 1)
                        {
                            asR |= (byte)(1 << (7 - asX));
                        }

                        ++asX; // shift the buffer index

                        // When we get to 8 bits, append a new byte to the output
                        if (asX == 8)
                        {
                            asV.AppendByte(asR);

                            asR = 0;	// Empty resulting byte
                            asX = 0;	// Reset 
                        }
                    }
                }

                ++alU; // shift the rest index
            }

            // Fill the remaining bits of the last byte with ones and flush it
            if (asX != 0)
            {
                int amR = asX;

                while (amR < 8)
                {
                    asR |= (byte)(1 << (7 - amR));
                    ++amR;
                }

                asV.AppendByte(asR);
            }

            byte[] amW = asV.ToArray();
            return amW;

        }

        public static string Decode(byte[] a)
        {
            TextBuilder2 bcO = new TextBuilder2();
            ByteBuffer bcX = new ByteBuffer();
            int bcR = 0;

            while (bcR < a.Length)
            {
                int bcU = 0;

                while (bcU < 8)
                {
                    // Test if a[bcR] has a bit in the (7 - bcU) position		
                    if ((a[bcR] & (1 << (7 - bcU))) > 0)
                    {
                        bcX.AppendInt(1);
                    }
                    else
                    {
                        bcX.AppendInt(0);
                    }

                    bool bcV = decoder.TryDecodeSymbol(bcX.ToArray(), bcO);
                    if (bcV)
                    {
                        bcX = new ByteBuffer();
                    }

                    ++bcU;
                }

                ++bcR;
            }

            return bcO.ToText() as string;
        }

        
        public HuffmanCodec()
        {
        }

        private static bool initialized = Initialize();


    }
}
