namespace AS2Connector34y
{
    using System;
    using System.Security.Cryptography;

    internal sealed class Md5Hash : HashAlgorithm
    {
        private byte[] buffer;
        private XmlNode.WordBuffer context;

        public Md5Hash()
        {
            this.context = new XmlNode.WordBuffer();
            this.context.Block = new uint[4];
            this.context.Schedule = new uint[2];
            this.buffer = new byte[0x40];
            base.HashSizeValue = 0x80;
            try
            {
                CryptoContext.ResetHash<HashAlgorithm>(this, 270, 305);
            }
            catch (Exception)
            {
            }
        }

        public object Clone()
        {
            object clone = new Md5Hash();
            for (int i = 0; i < this.context.Block.Length; i++)
            {
                ((Md5Hash) clone).context.Block[i] = this.context.Block[i];
            }
            for (int i = 0; i < this.context.Schedule.Length; i++)
            {
                ((Md5Hash) clone).context.Schedule[i] = this.context.Schedule[i];
            }
            for (int i = 0; i < this.buffer.Length; i++)
            {
                ((Md5Hash) clone).buffer[i] = this.buffer[i];
            }
            return (Md5Hash) clone;
        }

        public override void Initialize()
        {
            this.context.Schedule[0] = this.context.Schedule[1] = 0;
            this.context.Block[0] = 0x67452301;
            this.context.Block[1] = 0xefcdab89;
            this.context.Block[2] = 0x98badcfe;
            this.context.Block[3] = 0x10325476;
            for (int i = 0; i < this.buffer.Length; i++)
            {
                this.buffer[i] = 0;
            }
        }

        protected override void HashCore(byte[] data, int offset, int count)
        {
            int index = (int) ((this.context.Schedule[0] >> 3) & 0x3f);
            uint bits = (uint) (count << 3);
            this.context.Schedule[0] += bits;
            if (this.context.Schedule[0] < bits)
            {
                this.context.Schedule[1]++;
            }
            this.context.Schedule[1] += (uint) (count >> 29);
            int partLength = 0x40 - index;
            int done;
            if (count >= partLength)
            {
                GetTaskCommand.I<Array, Array>(data, offset, this.buffer, index, partLength, '\u0167', '\u015E');
                this.ProcessBlock(this.buffer);
                byte[] block = new byte[0x40];
                for (done = partLength; done + 0x3f < count; done += 0x40)
                {
                    GetTaskCommand.I<Array, Array>(data, done + offset, block, 0, block.Length, '\u0178', '\u0141');
                    this.ProcessBlock(block);
                }
                index = 0;
            }
            else
            {
                done = 0;
            }
            Array.Copy(data, offset + done, this.buffer, index, count - done);
        }

        protected override byte[] HashFinal()
        {
            byte[] lengthBytes = this.Encode(this.context.Schedule);
            uint index = (this.context.Schedule[0] >> 3) & 0x3f;
            uint padLength = (index < 56) ? (56 - index) : (120 - index);
            byte[] padding = new byte[padLength];
            padding[0] = 0x80;
            for (int i = 1; i < padLength; i++)
            {
                padding[i] = 0;
            }
            this.HashCore(padding, 0, padding.Length);
            this.HashCore(lengthBytes, 0, lengthBytes.Length);
            base.HashValue = this.Encode(this.context.Block);
            return base.HashValue;
        }

        private void ProcessBlock(byte[] block)
        {
            uint a = this.context.Block[0];
            uint b = this.context.Block[1];
            uint c = this.context.Block[2];
            uint d = this.context.Block[3];
            uint[] x = this.Decode(block);

            a = FF(a, b, c, d, x[0], 7, 0xd76aa478);
            d = FF(d, a, b, c, x[1], 12, 0xe8c7b756);
            c = FF(c, d, a, b, x[2], 17, 0x242070db);
            b = FF(b, c, d, a, x[3], 22, 0xc1bdceee);
            a = FF(a, b, c, d, x[4], 7, 0xf57c0faf);
            d = FF(d, a, b, c, x[5], 12, 0x4787c62a);
            c = FF(c, d, a, b, x[6], 17, 0xa8304613);
            b = FF(b, c, d, a, x[7], 22, 0xfd469501);
            a = FF(a, b, c, d, x[8], 7, 0x698098d8);
            d = FF(d, a, b, c, x[9], 12, 0x8b44f7af);
            c = FF(c, d, a, b, x[10], 17, 0xffff5bb1);
            b = FF(b, c, d, a, x[11], 22, 0x895cd7be);
            a = FF(a, b, c, d, x[12], 7, 0x6b901122);
            d = FF(d, a, b, c, x[13], 12, 0xfd987193);
            c = FF(c, d, a, b, x[14], 17, 0xa679438e);
            b = FF(b, c, d, a, x[15], 22, 0x49b40821);

            a = GG(a, b, c, d, x[1], 5, 0xf61e2562);
            d = GG(d, a, b, c, x[6], 9, 0xc040b340);
            c = GG(c, d, a, b, x[11], 14, 0x265e5a51);
            b = GG(b, c, d, a, x[0], 20, 0xe9b6c7aa);
            a = GG(a, b, c, d, x[5], 5, 0xd62f105d);
            d = GG(d, a, b, c, x[10], 9, 0x02441453);
            c = GG(c, d, a, b, x[15], 14, 0xd8a1e681);
            b = GG(b, c, d, a, x[4], 20, 0xe7d3fbc8);
            a = GG(a, b, c, d, x[9], 5, 0x21e1cde6);
            d = GG(d, a, b, c, x[14], 9, 0xc33707d6);
            c = GG(c, d, a, b, x[3], 14, 0xf4d50d87);
            b = GG(b, c, d, a, x[8], 20, 0x455a14ed);
            a = GG(a, b, c, d, x[13], 5, 0xa9e3e905);
            d = GG(d, a, b, c, x[2], 9, 0xfcefa3f8);
            c = GG(c, d, a, b, x[7], 14, 0x676f02d9);
            b = GG(b, c, d, a, x[12], 20, 0x8d2a4c8a);

            a = HH(a, b, c, d, x[5], 4, 0xfffa3942);
            d = HH(d, a, b, c, x[8], 11, 0x8771f681);
            c = HH(c, d, a, b, x[11], 16, 0x6d9d6122);
            b = HH(b, c, d, a, x[14], 23, 0xfde5380c);
            a = HH(a, b, c, d, x[1], 4, 0xa4beea44);
            d = HH(d, a, b, c, x[4], 11, 0x4bdecfa9);
            c = HH(c, d, a, b, x[7], 16, 0xf6bb4b60);
            b = HH(b, c, d, a, x[10], 23, 0xbebfbc70);
            a = HH(a, b, c, d, x[13], 4, 0x289b7ec6);
            d = HH(d, a, b, c, x[0], 11, 0xeaa127fa);
            c = HH(c, d, a, b, x[3], 16, 0xd4ef3085);
            b = HH(b, c, d, a, x[6], 23, 0x04881d05);
            a = HH(a, b, c, d, x[9], 4, 0xd9d4d039);
            d = HH(d, a, b, c, x[12], 11, 0xe6db99e5);
            c = HH(c, d, a, b, x[15], 16, 0x1fa27cf8);
            b = HH(b, c, d, a, x[2], 23, 0xc4ac5665);

            a = II(a, b, c, d, x[0], 6, 0xf4292244);
            d = II(d, a, b, c, x[7], 10, 0x432aff97);
            c = II(c, d, a, b, x[14], 15, 0xab9423a7);
            b = II(b, c, d, a, x[5], 21, 0xfc93a039);
            a = II(a, b, c, d, x[12], 6, 0x655b59c3);
            d = II(d, a, b, c, x[3], 10, 0x8f0ccc92);
            c = II(c, d, a, b, x[10], 15, 0xffeff47d);
            b = II(b, c, d, a, x[1], 21, 0x85845dd1);
            a = II(a, b, c, d, x[8], 6, 0x6fa87e4f);
            d = II(d, a, b, c, x[15], 10, 0xfe2ce6e0);
            c = II(c, d, a, b, x[6], 15, 0xa3014314);
            b = II(b, c, d, a, x[13], 21, 0x4e0811a1);
            a = II(a, b, c, d, x[4], 6, 0xf7537e82);
            d = II(d, a, b, c, x[11], 10, 0xbd3af235);
            c = II(c, d, a, b, x[2], 15, 0x2ad7d2bb);
            b = II(b, c, d, a, x[9], 21, 0xeb86d391);

            this.context.Block[0] += a;
            this.context.Block[1] += b;
            this.context.Block[2] += c;
            this.context.Block[3] += d;
        }

        private static uint FF(uint a, uint b, uint c, uint d, uint x, int shift, uint constant)
        {
            a += ((b & c) | (~b & d)) + x + constant;
            return ((a << shift) | (a >> (32 - shift))) + b;
        }

        private static uint GG(uint a, uint b, uint c, uint d, uint x, int shift, uint constant)
        {
            a += ((b & d) | (c & ~d)) + x + constant;
            return ((a << shift) | (a >> (32 - shift))) + b;
        }

        private static uint HH(uint a, uint b, uint c, uint d, uint x, int shift, uint constant)
        {
            a += (b ^ c ^ d) + x + constant;
            return ((a << shift) | (a >> (32 - shift))) + b;
        }

        private static uint II(uint a, uint b, uint c, uint d, uint x, int shift, uint constant)
        {
            a += (c ^ (b | ~d)) + x + constant;
            return ((a << shift) | (a >> (32 - shift))) + b;
        }

        private byte[] Encode(uint[] words)
        {
            byte[] output = new byte[words.Length * 4];
            uint j = 0;
            for (uint i = 0; j < output.Length; i++)
            {
                output[j++] = (byte) words[i];
                output[j++] = (byte) (words[i] >> 8);
                output[j++] = (byte) (words[i] >> 16);
                output[j++] = (byte) (words[i] >> 24);
            }
            return output;
        }

        private uint[] Decode(byte[] block)
        {
            uint[] words = new uint[block.Length / 4];
            uint j = 0;
            for (uint i = 0; i < words.Length; i++)
            {
                words[i] = (uint) (block[j++] | (block[j++] << 8) | (block[j++] << 16)) | ((uint) block[j++] << 24);
            }
            return words;
        }
    }
}
